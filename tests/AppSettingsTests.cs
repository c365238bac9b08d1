using System.IO;

namespace Accountmanager.Tests;

public class AppSettingsTests : AppFilesTest
{
    [Fact]
    public void BuildStatsUrl_escapes_values_and_refuses_what_it_cannot_build()
    {
        var settings = new AppSettings();

        // Default template, values escaped so they cannot add path segments.
        Assert.Equal("https://op.gg/lol/summoners/euw/a%2Fb%20c-EUW", settings.BuildStatsUrl("riot", "a/b c", "EUW", "euw"));
        Assert.Equal("https://tracker.gg/valorant/profile/riot/Jett%23EU1/overview",
            settings.BuildStatsUrl("valorant", "Jett", "EU1", null));
        // A value the template uses is missing.
        Assert.Null(settings.BuildStatsUrl("riot", "Faker", "KR1", ""));
        // No template at all, and a pinned empty one that hides the default.
        Assert.Null(settings.BuildStatsUrl("epic", "x", "y", "z"));
        settings.SetPlatformStatsUrl("riot", "  ");
        Assert.Null(settings.BuildStatsUrl("riot", "Faker", "KR1", "kr"));
        // Only web links get through.
        settings.SetPlatformStatsUrl("custom1", "file:///tmp/{name}");
        Assert.Null(settings.BuildStatsUrl("custom1", "Faker", null, null));
    }

    [Fact]
    public void Settings_survive_a_round_trip_through_settings_json()
    {
        var settings = AppSettings.Load();
        settings.SetPlatformPathOverride("steam", "/games/steam.exe");
        settings.SetPlatformPathOverride("epic", "/games/epic.exe");
        settings.SetPlatformPathOverride("epic", null);
        settings.SetPlatformIconPath("riot", "PlatformIcons/riot.png");
        settings.SetPlatformStatsUrl("steam", " https://steamcommunity.com/profiles/{tag} ");
        settings.SetClipboardChain(false);

        var loaded = AppSettings.Load();
        Assert.Equal("/games/steam.exe", loaded.GetPlatformPathOverride("steam"));
        Assert.Null(loaded.GetPlatformPathOverride("epic"));
        Assert.Equal("PlatformIcons/riot.png", loaded.GetPlatformIconPath("riot"));
        Assert.Equal("https://steamcommunity.com/profiles/{tag}", loaded.GetPlatformStatsUrl("steam"));
        Assert.False(loaded.ClipboardChain);

        // A corrupt file gives the defaults.
        File.WriteAllText(Support.AppFile("settings.json"), "{ not json");
        Assert.True(AppSettings.Load().ClipboardChain);
        Assert.Empty(AppSettings.Load().PlatformPaths);
    }
}
