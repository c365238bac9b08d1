using System.IO;
using Accountmanager.Platforms;

namespace Accountmanager.Tests;

/// <summary>
/// The jobs of the main window, through the same methods its buttons call.
/// </summary>
public class WindowTests : AppFilesTest
{
    [Fact]
    public void Start_registers_builtins_less_removed_then_custom_platforms_and_migrates()
    {
        // The upper-case id still removes the built-in "steam", so removal matches ids regardless
        // of case.
        var settings = new AppSettings { RemovedBuiltInPlatformIds = { "STEAM" } };
        settings.CustomPlatforms.Add(new CustomPlatformDefinition { Id = "custom1", DisplayName = "My Game", SearchPattern = "MyGame" });
        // This definition duplicates the now built-in Epic platform, so start-up drops it and
        // moves its account to "epic".
        settings.CustomPlatforms.Add(new CustomPlatformDefinition { Id = "custom2", DisplayName = "Epic Games", SearchPattern = "Epic" });
        settings.Save();
        AccountStore.Save(new List<Account> { new() { Id = 1, Platform = "custom2" } });

        using var form = new Form1();

        Assert.Null(form.Registry.Get("steam"));
        Assert.Null(form.Registry.Get("custom2"));
        Assert.IsType<CustomPlatform>(form.Registry.Get("custom1"));
        // Built-ins keep their fixed order ahead of custom platforms, and custom platforms come
        // last.
        Assert.Equal(new[] { "riot", "valorant", "amazon" }, form.Registry.All.Take(3).Select(p => p.Id));
        Assert.Equal("custom1", form.Registry.All.Last().Id);
        Assert.Equal("Epic Games ist jetzt eingebaut - ein Account ist umgezogen.", form.MigrationSummary);
        Assert.Equal("epic", AccountStore.Load().Single().Platform);
    }

    [Fact]
    public void Custom_platform_is_added_found_started_and_removed()
    {
        // The random suffix keeps path detection from matching any other install folder.
        var pattern = "AmGame" + Guid.NewGuid().ToString("N").Substring(0, 6);
        var dir = Path.Combine("/Program Files", pattern);
        var made = Support.FirstMissingFolder(dir);
        try
        {
            Directory.CreateDirectory(dir);
            var exe = Support.InstallClient(dir, pattern + ".exe");
            using var form = new Form1();

            // A blank pattern is rejected and stores nothing, so the next valid add still gets
            // "custom1".
            Assert.NotNull(form.AddCustomPlatform("My Game", " "));
            var added = form.AddCustomPlatform("My Game", pattern);
            Assert.Null(added);
            var platform = form.Registry.Get("custom1")!;
            Assert.Equal("My Game", AppSettings.Load().CustomPlatforms.Single().DisplayName);
            Assert.Equal(exe, form.ResolvePath(platform));
            using (var process = platform.StartClient(exe)) process!.WaitForExit();
            // Each log line holds the exe name, the arguments (empty here) and the working
            // directory.
            Assert.Equal(new[] { $"{pattern}.exe||{dir}" }, Support.WaitForLog(Path.Combine(dir, "client.log"), 1));

            form.RemovePlatform(platform);
            // Removing a built-in only records its id, while removing a custom platform deletes
            // its definition.
            form.RemovePlatform(form.Registry.Get("riot")!);
            Assert.Null(form.Registry.Get("custom1"));
            Assert.Null(form.Registry.Get("riot"));
            var saved = AppSettings.Load();
            Assert.Empty(saved.CustomPlatforms);
            Assert.Equal(new[] { "riot" }, saved.RemovedBuiltInPlatformIds);
        }
        finally { Directory.Delete(made, true); }
    }

    [Fact]
    public void Path_override_wins_over_detection()
    {
        using (var form = new Form1())
            Assert.Null(form.ResolvePath(form.Registry.Get("xbox")!));

        // The override is written to disk, so a newly opened window picks it up.
        new AppSettings().SetPlatformPathOverride("xbox", "/games/xbox.exe");
        using var reopened = new Form1();
        Assert.Equal("/games/xbox.exe", reopened.ResolvePath(reopened.Registry.Get("xbox")!));
    }

    [Fact]
    public void Accounts_are_stored_with_the_next_id_and_a_corrupt_file_gives_none()
    {
        using (var form = new Form1())
        {
            var riot = form.Registry.Get("riot")!;
            // A blank name is rejected without using up an id, so the stored ids start at 1.
            Assert.NotNull(form.AddAccount(riot, " ", "EUW", "euw", "", ""));
            Assert.Null(form.AddAccount(riot, "Faker", "KR1", "kr", "faker", "pw"));
            Assert.Null(form.AddAccount(riot, "Caps", "EUW", "euw", "", ""));
        }

        var stored = AccountStore.Load();
        Assert.Equal(new[] { 1, 2 }, stored.Select(a => a.Id));
        Assert.Equal(new[] { "riot", "KR1", "kr", "faker", "pw" },
            new[] { stored[0].Platform, stored[0].Tag, stored[0].Region, stored[0].Username, stored[0].Password });
        Assert.NotEqual("", stored[0].Created);

        // A corrupt file loads as an empty list instead of throwing.
        File.WriteAllText(Support.AppFile("accounts.json"), "[ { broken");
        Assert.Empty(AccountStore.Load());
    }

    [Fact]
    public void Logo_is_copied_beside_the_exe_and_kept_in_the_settings()
    {
        using var tmp = new TempDir();
        var picked = tmp.File("pictures/league.png", 16);
        using var form = new Form1();

        form.SetLogo(form.Registry.Get("riot")!, picked);

        Assert.Equal("PlatformIcons/riot.png", AppSettings.Load().GetPlatformIconPath("riot"));
        Assert.Equal(16, new FileInfo(Support.AppFile("PlatformIcons/riot.png")).Length);
    }

    [Fact]
    public void Statistics_open_the_default_league_page_in_the_browser()
    {
        using var tmp = new TempDir();
        var browser = Path.Combine(tmp.Path, "explorer.exe");
        File.Copy(Path.Combine(Support.StubsDir, "explorer.exe"), browser);
        Support.MakeExecutable(browser);
        var path = Environment.GetEnvironmentVariable("PATH");
        // PATH is process-wide, so the stub browser is put first and the old value is restored in
        // finally.
        Environment.SetEnvironmentVariable("PATH", tmp.Path + ":" + path);
        try
        {
            using var form = new Form1();
            var url = form.OpenStats(new Account { Platform = "riot", Name = "Hide on bush", Tag = "KR1", Region = "kr" });

            // The space is encoded as %20, and name and tag are joined with "-".
            Assert.Equal("https://op.gg/lol/summoners/kr/Hide%20on%20bush-KR1", url);
            Assert.Equal(new[] { url }, Support.WaitForLog(Path.Combine(tmp.Path, "browser.log"), 1));
            // Without a tag and region no page is opened.
            Assert.Null(form.OpenStats(new Account { Platform = "riot", Name = "Faker" }));
        }
        finally { Environment.SetEnvironmentVariable("PATH", path); }
    }
}
