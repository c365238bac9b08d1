using System.IO;
using Accountmanager.Platforms;
using static Accountmanager.Platforms.CustomPlatformMigration;

namespace Accountmanager.Tests;

public class CustomPlatformTests : AppFilesTest
{
    [Fact]
    public void Detector_chooses_the_best_exe_and_passes_over_setups_and_uninstallers()
    {
        var pattern = "AmGame" + Guid.NewGuid().ToString("N").Substring(0, 6);
        var dir = Path.Combine("/Program Files", "Studio " + pattern);
        var made = Support.FirstMissingFolder(dir);
        try
        {
            Directory.CreateDirectory(dir);
            File.WriteAllBytes(Path.Combine(dir, "setup" + pattern + ".exe"), new byte[500]);
            File.WriteAllBytes(Path.Combine(dir, "unins" + pattern + ".exe"), new byte[500]);
            File.WriteAllBytes(Path.Combine(dir, "helper.exe"), new byte[900]);
            Directory.CreateDirectory(Path.Combine(dir, "a", "b", "c"));
            File.WriteAllBytes(Path.Combine(dir, "a", "b", "c", pattern + ".exe"), new byte[1]);
            Directory.CreateDirectory(Path.Combine(dir, "bin"));
            var best = Path.Combine(dir, "bin", pattern + "Launcher.exe");
            File.WriteAllBytes(best, new byte[10]);

            Assert.Equal(best, CustomPlatformDetector.TryFind(pattern.ToLowerInvariant()));
            Assert.Null(CustomPlatformDetector.TryFind(" "));
        }
        finally { Directory.Delete(made, true); }
    }

    [Fact]
    public void Migration_moves_accounts_path_stats_and_logo_and_keeps_what_has_no_builtin()
    {
        var settings = new AppSettings();
        settings.CustomPlatforms.Add(new CustomPlatformDefinition { Id = "custom1", DisplayName = "Battle-Net", SearchPattern = "Battle" });
        settings.CustomPlatforms.Add(new CustomPlatformDefinition { Id = "custom2", DisplayName = "Steam", SearchPattern = "Steam" });
        settings.CustomPlatforms.Add(new CustomPlatformDefinition { Id = "custom3", DisplayName = "My Game", SearchPattern = "MyGame" });
        settings.PlatformPaths["custom1"] = "/games/bnet.exe";
        settings.PlatformStatsUrls["custom1"] = "https://example.org/{name}";
        settings.PlatformIconPaths["custom1"] = "PlatformIcons/custom1.png";
        Directory.CreateDirectory(Support.AppFile("PlatformIcons"));
        File.WriteAllText(Support.AppFile("PlatformIcons/custom1.png"), "logo");
        var accounts = new List<Account>
        {
            new() { Platform = "custom1" }, new() { Platform = "CUSTOM1" }, new() { Platform = "custom2" }
        };
        // The built-in Steam was removed, so the custom Steam entry has nowhere to go.
        var registry = new PlatformRegistry();
        registry.Register(new LauncherPlatform(BuiltInPlatforms.Launchers.Single(l => l.Id == "battlenet")));

        var moved = Run(settings, accounts, registry);

        Assert.Equal(new[] { new Moved("Battle.net", 2) }, moved);
        Assert.Equal(new[] { "battlenet", "battlenet", "custom2" }, accounts.Select(a => a.Platform));
        Assert.Equal(new[] { "custom2", "custom3" }, settings.CustomPlatforms.Select(c => c.Id));
        Assert.Equal("/games/bnet.exe", settings.GetPlatformPathOverride("battlenet"));
        Assert.Equal("https://example.org/{name}", settings.GetPlatformStatsUrl("battlenet"));
        Assert.Equal("PlatformIcons/battlenet.png", settings.GetPlatformIconPath("battlenet"));
        Assert.Equal("logo", File.ReadAllText(Support.AppFile("PlatformIcons/battlenet.png")));
        Assert.False(File.Exists(Support.AppFile("PlatformIcons/custom1.png")));
        Assert.Null(settings.GetPlatformPathOverride("custom1"));
        Assert.Equal(new[] { "custom2", "custom3" }, AppSettings.Load().CustomPlatforms.Select(c => c.Id));
    }

    [Theory]
    [InlineData("", null)]
    [InlineData("Steam:0", "Steam ist jetzt eingebaut - dein eigener Eintrag dafür ist weg.")]
    [InlineData("Steam:0,Xbox:0", "Steam und Xbox sind jetzt eingebaut - deine eigenen Einträge dafür sind weg.")]
    [InlineData("Steam:1", "Steam ist jetzt eingebaut - ein Account ist umgezogen.")]
    [InlineData("Steam:3,Xbox:0,Discord:2", "Steam, Xbox und Discord sind jetzt eingebaut - 5 Accounts sind umgezogen.")]
    public void Summary_words_platforms_and_accounts(string moves, string? expected)
    {
        var moved = moves.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
            .Select(m => m.Split(':')).Select(m => new Moved(m[0], int.Parse(m[1]))).ToList();
        Assert.Equal(expected, Summary(moved));
    }
}
