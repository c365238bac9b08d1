/*
 * Holds the fixed catalogue of built-in platforms. Create turns it into IGamePlatform modules:
 * League of Legends and Valorant wrap the same Riot client engine, Steam gets the owner control,
 * and each launcher definition becomes a generic LauncherPlatform. Names joins the three fixed ids
 * with the launcher ids so that DisplayNameOf can resolve any built-in id to its label, ignoring
 * case. An unknown id comes back unchanged as its own label.
 */
using Microsoft.Win32;

namespace Accountmanager.Platforms;

/// <summary>
/// Baut die eingebauten Plattform-Module.
/// </summary>
public static class BuiltInPlatforms
{
    /// <summary>Lokaler Anzeigename einer eingebauten Plattform (für Netzwerk-/Disconnect-Anzeige usw.).</summary>
    public static string DisplayNameOf(string id) =>
        Names.GetValueOrDefault(id, id);

    /// <summary>
    /// This is a lazy iterator, so each enumeration builds fresh module objects. The order is
    /// fixed: riot, valorant, steam, then the launchers in list order.
    /// </summary>
    public static IEnumerable<IGamePlatform> Create(RiotClientEngine riot, Control owner)
    {
        // Both Riot modules get the same engine instance, so they share whatever state it holds.
        yield return new RiotPlatform(riot);
        yield return new ValorantPlatform(riot);
        yield return new SteamPlatform(owner);
        foreach (var def in Launchers)
            yield return new LauncherPlatform(def);
    }

    /// <summary>Eingebaute Launcher-Definitionen.</summary>
    public static IReadOnlyList<LauncherDefinition> Launchers { get; } =
    [
        new LauncherDefinition
        {
            // Entries are in alphabetical id order. Roblox sets only a Probe and Xbox only a
            // StoreApp id, with no Exes or Folders. Folder strings keep %VAR% placeholders, and
            // each RegistryFolders entry puts a value name after the '|' (the TeamSpeak entry
            // leaves it empty). The Discord, FACEIT, itch.io and Roblox probes pass
            // NewestVersioned a base folder, a subfolder pattern and an exe name. Roblox tries the
            // LocalAppData tree first and falls back to Program Files (x86) through ??.
            // LaunchArgumentsFor ties the --processStart arguments to Discord's Update.exe
            // bootstrapper.
            Id = "amazon", DisplayName = "Amazon Games", IconClass = "fa-brands fa-amazon",
            Exes = ["Amazon Games.exe"],
            Folders = [@"%LocalAppData%\Amazon Games\App"],
            UninstallNames = ["Amazon Games"]
        },
        new LauncherDefinition
        {
            Id = "battlenet", DisplayName = "Battle.net", IconClass = "fa-brands fa-battle-net",
            Exes = ["Battle.net Launcher.exe", "Battle.net.exe"],
            Folders = [@"%ProgramFiles(x86)%\Battle.net", @"%ProgramFiles%\Battle.net"],
            UninstallNames = ["Battle.net"]
        },
        new LauncherDefinition
        {
            Id = "discord", DisplayName = "Discord", IconClass = "fa-brands fa-discord",
            // Pfad-Kandidat reiner Bootstrapper — erst die app-<Version>\ darunter ist
            // der laufende Client
            Exes = ["Update.exe"],
            Folders = [@"%LocalAppData%\Discord"],
            Probe = () => InstalledPrograms.NewestVersioned(
                Path.Combine(LocalAppData, "Discord"), "app-*", "Discord.exe"),
            LaunchArgumentsFor = "Update.exe",
            LaunchArguments = "--processStart Discord.exe"
        },
        new LauncherDefinition
        {
            Id = "ea", DisplayName = "EA app", IconClass = "fas fa-e",
            Exes = [@"EALauncher.exe", @"EA Desktop\EALauncher.exe", "EADesktop.exe"],
            Folders = [@"%ProgramFiles%\Electronic Arts\EA Desktop\EA Desktop"],
            UninstallNames = ["EA app"]
        },
        new LauncherDefinition
        {
            Id = "epic", DisplayName = "Epic Games", IconClass = "fas fa-shield",
            Exes = [@"Launcher\Portal\Binaries\Win64\EpicGamesLauncher.exe",
                    @"Launcher\Portal\Binaries\Win32\EpicGamesLauncher.exe"],
            Folders = [@"%ProgramFiles%\Epic Games", @"%ProgramFiles(x86)%\Epic Games"],
            UninstallNames = ["Epic Games Launcher"]
        },
        new LauncherDefinition
        {
            Id = "faceit", DisplayName = "FACEIT", IconClass = "fas fa-bullseye",
            Exes = ["FACEIT.exe"],
            Folders = [@"%LocalAppData%\FACEIT"],
            UninstallNames = ["FACEIT"],
            Probe = () => InstalledPrograms.NewestVersioned(
                Path.Combine(LocalAppData, "FACEIT"), "app-*", "FACEIT.exe")
        },
        new LauncherDefinition
        {
            Id = "gog", DisplayName = "GOG Galaxy", IconClass = "fas fa-compact-disc",
            Exes = ["GalaxyClient.exe"],
            RegistryFolders = [@"HKLM\SOFTWARE\WOW6432Node\GOG.com\GalaxyClient\paths|client"],
            Folders = [@"%ProgramFiles(x86)%\GOG Galaxy"],
            UninstallNames = ["GOG GALAXY"]
        },
        new LauncherDefinition
        {
            Id = "hoyoplay", DisplayName = "HoYoPlay", IconClass = "fas fa-dragon",
            Exes = ["launcher.exe"],
            Folders = [@"%ProgramFiles%\HoYoPlay"],
            UninstallNames = ["HoYoPlay"]
        },
        new LauncherDefinition
        {
            Id = "itchio", DisplayName = "itch.io", IconClass = "fa-brands fa-itch-io",
            Exes = ["itch.exe"],
            Folders = [@"%LocalAppData%\itch"],
            UninstallNames = ["itch"],
            Probe = () => InstalledPrograms.NewestVersioned(
                Path.Combine(LocalAppData, "itch"), "app-*", "itch.exe")
        },
        new LauncherDefinition
        {
            Id = "minecraft", DisplayName = "Minecraft", IconClass = "fas fa-cube",
            Exes = ["MinecraftLauncher.exe"],
            Folders = [@"%ProgramFiles(x86)%\Minecraft Launcher", @"%ProgramFiles(x86)%\Minecraft"],
            StoreApp = "Microsoft.4297127D64EC6_8wekyb3d8bbwe!Minecraft"
        },
        new LauncherDefinition
        {
            Id = "roblox", DisplayName = "Roblox", IconClass = "fas fa-cubes",
            Probe = () => InstalledPrograms.NewestVersioned(
                       Path.Combine(LocalAppData, @"Roblox\Versions"),
                       "version-*", "RobloxPlayerBeta.exe")
                   ?? InstalledPrograms.NewestVersioned(
                       Environment.ExpandEnvironmentVariables(@"%ProgramFiles(x86)%\Roblox\Versions"),
                       "version-*", "RobloxPlayerBeta.exe")
        },
        new LauncherDefinition
        {
            Id = "rockstar", DisplayName = "Rockstar Games", IconClass = "fas fa-star",
            Exes = ["LauncherPatcher.exe", "Launcher.exe"],
            RegistryFolders = [@"HKLM\SOFTWARE\WOW6432Node\Rockstar Games\Launcher|InstallFolder"],
            Folders = [@"%ProgramFiles%\Rockstar Games\Launcher"],
            UninstallNames = ["Rockstar Games Launcher"]
        },
        new LauncherDefinition
        {
            Id = "teamspeak", DisplayName = "TeamSpeak", IconClass = "fa-brands fa-teamspeak",
            Exes = ["TeamSpeak.exe", "ts3client_win64.exe", "ts3client_win32.exe"],
            RegistryFolders = [@"HKCU\Software\TeamSpeak 3 Client|"],
            Folders =
            [
                @"%ProgramFiles%\TeamSpeak", @"%LocalAppData%\Programs\TeamSpeak",
                @"%ProgramFiles%\TeamSpeak 3 Client", @"%LocalAppData%\TeamSpeak 3 Client"
            ],
            UninstallNames = ["TeamSpeak"]
        },
        new LauncherDefinition
        {
            Id = "ubisoft", DisplayName = "Ubisoft Connect", IconClass = "fas fa-hurricane",
            Exes = ["UbisoftConnect.exe", "upc.exe"],
            RegistryFolders = [@"HKLM\SOFTWARE\WOW6432Node\Ubisoft\Launcher|InstallDir"],
            Folders = [@"%ProgramFiles(x86)%\Ubisoft\Ubisoft Game Launcher"],
            UninstallNames = ["Ubisoft Connect", "Uplay"]
        },
        new LauncherDefinition
        {
            Id = "xbox", DisplayName = "Xbox", IconClass = "fa-brands fa-xbox",
            StoreApp = "Microsoft.GamingApp_8wekyb3d8bbwe!Microsoft.Xbox.App"
        },
    ];

    /// <summary>
    /// The Probe lambdas read this only when they run. Because of that, it does no harm that static
    /// initializers run in textual order and fill this field after Launchers. A direct use inside
    /// the Launchers initializer would see null.
    /// </summary>
    private static readonly string LocalAppData =
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

    /// <summary>
    /// This comes after Launchers in textual order, so Concat sees the complete list. ToDictionary
    /// throws on a duplicate key under the ignore-case comparer, which would make the whole type
    /// fail to initialize. A launcher id must therefore differ from riot, valorant, steam and every
    /// other launcher id. For example, "EPIC" maps to "Epic Games".
    /// </summary>
    private static readonly Dictionary<string, string> Names =
        new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["riot"] = "League of Legends",
            ["valorant"] = "Valorant",
            ["steam"] = "Steam",
        }
        .Concat(Launchers.Select(l => new KeyValuePair<string, string>(l.Id, l.DisplayName)))
        .ToDictionary(p => p.Key, p => p.Value, StringComparer.OrdinalIgnoreCase);
}
