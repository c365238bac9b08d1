using System.IO;
using Accountmanager.Platforms;
using Microsoft.Win32;

namespace Accountmanager.Tests;

public class LauncherDetectionTests
{
    private static LauncherPlatform Launcher(string id) => new(BuiltInPlatforms.Launchers.Single(l => l.Id == id));

    private static string Unix(string? path) => path?.Replace('\\', '/') ?? "(null)";

    [Fact]
    public void Probe_finds_the_newest_versioned_client()
    {
        var app = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Discord", "app-0.0.999");
        var made = Support.FirstMissingFolder(app);
        try
        {
            Directory.CreateDirectory(app);
            File.WriteAllText(Path.Combine(app, "Discord.exe"), "");
            Assert.Equal(Path.Combine(app, "Discord.exe"), Launcher("discord").DetectInstallPath());
        }
        finally { Directory.Delete(made, true); }
    }

    [Fact]
    public void Registry_folder_names_the_install_folder()
    {
        using var tmp = new TempDir();
        var exe = tmp.File("ts3client_win64.exe");
        var made = Support.FirstMissingKey(@"Software\TeamSpeak 3 Client");
        using (var key = Registry.CurrentUser.CreateSubKey(@"Software\TeamSpeak 3 Client"))
            key.SetValue("", tmp.Path);
        try { Assert.Equal(Unix(exe), Unix(Launcher("teamspeak").DetectInstallPath())); }
        finally { Registry.CurrentUser.DeleteSubKeyTree(made); }
    }

    [Fact]
    public void Folder_with_an_environment_variable_is_expanded()
    {
        using var tmp = new TempDir();
        var exe = tmp.File("Amazon Games/App/Amazon Games.exe");
        Environment.SetEnvironmentVariable("LocalAppData", tmp.Path);
        try { Assert.Equal(exe, Unix(Launcher("amazon").DetectInstallPath())); }
        finally { Environment.SetEnvironmentVariable("LocalAppData", null); }
    }

    [Fact]
    public void Uninstall_entry_gives_its_icon_or_its_install_location()
    {
        using var tmp = new TempDir();
        var icon = tmp.File("bnet/Battle.net.exe");
        var located = tmp.File("hoyo/launcher.exe");
        const string uninstall = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        var made = Support.FirstMissingKey(uninstall + @"\AmTestBnet");
        using (var key = Registry.CurrentUser.CreateSubKey(uninstall + @"\AmTestBnet"))
        {
            key.SetValue("DisplayName", "Battle.net");
            key.SetValue("DisplayIcon", $"\"{icon}\",0");
        }
        using (var key = Registry.CurrentUser.CreateSubKey(uninstall + @"\AmTestHoyo"))
        {
            key.SetValue("DisplayName", "HoYoPlay 1.0");
            key.SetValue("InstallLocation", Path.GetDirectoryName(located)!);
        }
        try
        {
            Assert.Equal(icon, Unix(Launcher("battlenet").DetectInstallPath()));
            Assert.Equal(located, Unix(Launcher("hoyoplay").DetectInstallPath()));
        }
        finally
        {
            Registry.CurrentUser.DeleteSubKeyTree(uninstall + @"\AmTestHoyo");
            Registry.CurrentUser.DeleteSubKeyTree(made);
        }
    }

    [Fact]
    public void Store_package_is_started_through_the_apps_folder()
    {
        const string packages = @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages";
        const string package = packages + @"\Microsoft.GamingApp_2410.1001.5.0_x64__8wekyb3d8bbwe";
        var made = Support.FirstMissingKey(package);
        Registry.CurrentUser.CreateSubKey(package).Dispose();
        try
        {
            Assert.Equal(@"shell:AppsFolder\Microsoft.GamingApp_8wekyb3d8bbwe!Microsoft.Xbox.App",
                Launcher("xbox").DetectInstallPath());
        }
        finally { Registry.CurrentUser.DeleteSubKeyTree(made); }
    }

    [Fact]
    public void StartClient_passes_launch_arguments_only_to_their_file()
    {
        using var tmp = new TempDir();
        var discord = Launcher("discord");
        using (var update = discord.StartClient(Support.InstallClient(tmp.Path, "Update.exe"))) update?.WaitForExit();
        using (var app = discord.StartClient(Support.InstallClient(tmp.Path, "Discord.exe"))) app?.WaitForExit();

        Assert.Equal(new[] { $"Update.exe|--processStart Discord.exe|{tmp.Path}", $"Discord.exe||{tmp.Path}" },
            Support.WaitForLog(Path.Combine(tmp.Path, "client.log"), 2));
    }
}
