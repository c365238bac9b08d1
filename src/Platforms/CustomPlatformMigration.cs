namespace Accountmanager.Platforms;

/// <summary>
/// Holt eigene Plattform-Einträge in die eingebaute Implementierung, sobald die App
/// das System selbst kann.
///
/// Das Kriterium ist der Anzeigename, genauer der rausgefilterte Buchstaben-/Ziffern-
/// Kern: „Riot Games", „Riot-Games" und „riotgames" sind derselbe Kern. Wer sich die
/// Plattform ursprünglich mit einem anderen Namen angelegt hat (z. B. „venetr"), den
/// holt diese Liste nicht - Absicht.
/// </summary>
public static class CustomPlatformMigration
{
    /// <summary>
    /// Normalisierter Anzeigename -> Id der eingebauten Plattform. Armut ist hier die
    /// Sicherheitsregel, nicht ein Versehen: was hier fehlt, bleibt eine eigene
    /// Plattform, und Accounts anderer Spiele werden nie übernommen.
    /// </summary>
    private static readonly Dictionary<string, string> Aliases = new(StringComparer.Ordinal)
    {
        ["amazon"] = "amazon", ["amazongames"] = "amazon",
        ["battlenet"] = "battlenet", ["bnet"] = "battlenet", ["blizzard"] = "battlenet", ["blizzardbattlenet"] = "battlenet",
        ["discord"] = "discord",
        ["ea"] = "ea", ["eaapp"] = "ea", ["eadesktop"] = "ea", ["electronicarts"] = "ea",
        ["epic"] = "epic", ["epicgames"] = "epic", ["epicgameslauncher"] = "epic", ["epiclauncher"] = "epic",
        ["faceit"] = "faceit",
        ["gog"] = "gog", ["goggalaxy"] = "gog", ["galaxy"] = "gog",
        ["hoyoplay"] = "hoyoplay", ["hoyo"] = "hoyoplay", ["hoyoverse"] = "hoyoplay", ["mihoyo"] = "hoyoplay",
        ["itch"] = "itchio", ["itchio"] = "itchio",
        ["minecraft"] = "minecraft", ["minecraftlauncher"] = "minecraft",
        ["roblox"] = "roblox",
        ["rockstar"] = "rockstar", ["rockstargames"] = "rockstar", ["rockstargameslauncher"] = "rockstar", ["rgl"] = "rockstar",
        ["teamspeak"] = "teamspeak", ["teamspeak3"] = "teamspeak", ["teamspeak5"] = "teamspeak", ["teamspeak6"] = "teamspeak", ["ts3"] = "teamspeak",
        ["ubisoft"] = "ubisoft", ["ubisoftconnect"] = "ubisoft", ["uplay"] = "ubisoft",
        ["xbox"] = "xbox", ["xboxapp"] = "xbox",
        ["steam"] = "steam",
        ["riot"] = "riot", ["riotclient"] = "riot", ["league"] = "riot", ["leagueoflegends"] = "riot", ["lol"] = "riot",
        ["valorant"] = "valorant", ["valo"] = "valorant",
    };

    /// <summary>
    /// One moved custom platform: the built-in's display name and how many accounts changed over.
    /// </summary>
    public sealed record Moved(string DisplayName, int Accounts);

    /// <summary>
    /// Moves custom platforms whose name matches an alias onto the built-in; returns the moves in
    /// list order, empty if none.
    /// </summary>
    public static IReadOnlyList<Moved> Run(AppSettings settings, List<Account> accounts, PlatformRegistry registry)
    {
        var moved = new List<Moved>();

        // ToList: gleich entfernen wir Einträge aus der Liste, über die wir gehen
        foreach (var def in settings.CustomPlatforms.ToList())
        {
            // A name that normalizes to nothing, e.g. "---", yields "" and finds no alias, so the
            // entry stays custom.
            if (!Aliases.TryGetValue(Normalize(def.DisplayName), out var builtinId)) continue;
            // Selbe Kennung: dann ist es gar keine eigene Plattform, sondern ein alter
            // Eintrag auf die eingebaute
            if (string.Equals(def.Id, builtinId, StringComparison.OrdinalIgnoreCase)) continue;

            // Without a registered built-in the accounts would point at an id nobody serves, so
            // the entry is kept as it is.
            var builtin = registry.Get(builtinId);
            if (builtin == null) continue;

            int n = 0;
            // Matching ignores case, so accounts saved as "MyRiot" and "myriot" both move with a
            // custom id "myriot".
            foreach (var acc in accounts.Where(a => string.Equals(a.Platform, def.Id, StringComparison.OrdinalIgnoreCase)))
            {
                acc.Platform = builtinId;
                n++;
            }

            // Settings move before the custom entry is removed and unregistered, while the old id
            // still finds its path, URL and logo.
            TakeOverSettings(settings, def.Id, builtinId);
            // Removes every entry with this id, including duplicates; a later duplicate in the
            // copied list then moves its remaining accounts, usually none, and is reported again.
            settings.CustomPlatforms.RemoveAll(c => c.Id == def.Id);
            registry.Unregister(def.Id);

            // Reported under the built-in's name, so two custom entries that both map to "riot"
            // appear twice in the summary.
            moved.Add(new Moved(builtin.DisplayName, n));
            AppLogger.Log($"Migration: eigene Plattform '{def.DisplayName}' ({def.Id}) -> {builtinId}, {n} Account(s)");
        }

        // Saves only when something moved; accounts are changed in the passed list and not saved
        // here.
        if (moved.Count > 0) settings.Save();
        return moved;
    }

    /// <summary>
    /// Der einzige Satz, den die App dazu sagt; null, wenn nichts umgezogen ist.
    /// </summary>
    public static string? Summary(IReadOnlyList<Moved> moved)
    {
        if (moved.Count == 0) return null;

        // Three moves A, B, C give "A, B und C"; one gives just its name.
        var platforms = moved.Count == 1
            ? moved[0].DisplayName
            : string.Join(", ", moved.Take(moved.Count - 1).Select(m => m.DisplayName)) + " und " + moved[^1].DisplayName;
        var accounts = moved.Sum(m => m.Accounts);
        var steht = moved.Count == 1 ? "ist jetzt eingebaut" : "sind jetzt eingebaut";
        // The count decides the wording, e.g. two platforms with 3 and 2 accounts give "5 Accounts
        // sind umgezogen."
        var folge = accounts switch
        {
            0 => moved.Count == 1 ? "dein eigener Eintrag dafür ist weg." : "deine eigenen Einträge dafür sind weg.",
            1 => "ein Account ist umgezogen.",
            _ => $"{accounts} Accounts sind umgezogen.",
        };
        return $"{platforms} {steht} - {folge}";
    }

    /// <summary>
    /// Einstellungen hängen an der Plattform-Id: steht der Pfad nur unter der alten,
    /// findet ihn die eingebaute nicht. Hat die eingebaute selbst schon einen Wert,
    /// gewinnt der. Hat sie schon ein Logo, wird das Logo des alten Eintrags gelöscht.
    /// </summary>
    private static void TakeOverSettings(AppSettings settings, string oldId, string newId)
    {
        var oldPath = settings.GetPlatformPathOverride(oldId);
        if (oldPath != null && settings.GetPlatformPathOverride(newId) == null)
            settings.PlatformPaths[newId] = oldPath;
        // The old key is removed even when the built-in kept its own value, so nothing stays under
        // an id that no longer exists.
        settings.PlatformPaths.Remove(oldId);

        var oldUrl = settings.GetPlatformStatsUrl(oldId);
        if (!string.IsNullOrWhiteSpace(oldUrl) && string.IsNullOrWhiteSpace(settings.GetPlatformStatsUrl(newId)))
            settings.PlatformStatsUrls[newId] = oldUrl;
        settings.PlatformStatsUrls.Remove(oldId);

        MoveIcon(settings, oldId, newId);
        // Dropped even when moving the file failed; the failure is only logged.
        settings.PlatformIconPaths.Remove(oldId);
    }

    private static void MoveIcon(AppSettings settings, string oldId, string newId)
    {
        var rel = settings.GetPlatformIconPath(oldId);
        if (rel == null) return;

        try
        {
            var baseDir = Application.StartupPath;
            var oldFile = Path.Combine(baseDir, rel);
            if (!File.Exists(oldFile)) return;

            // Hat die eingebaute selbst ein Logo, gewinnt das - dann fliegt die alte
            // Datei weg, statt im Datenverzeichnis liegenzubleiben
            if (settings.GetPlatformIconPath(newId) != null) { File.Delete(oldFile); return; }

            // Keeps the old extension, e.g. "PlatformIcons/custom1.png" becomes
            // "PlatformIcons/riot.png".
            var newRel = "PlatformIcons/" + newId + Path.GetExtension(rel);
            var newFile = Path.Combine(baseDir, newRel);
            Directory.CreateDirectory(Path.GetDirectoryName(newFile)!);
            // Overwrites a leftover file of that name that the settings do not reference.
            File.Move(oldFile, newFile, overwrite: true);
            settings.PlatformIconPaths[newId] = newRel;
        }
        catch (Exception ex) { AppLogger.Log($"Migration: Icon {oldId} -> {newId}: {ex.Message}"); }
    }

    /// <summary>
    /// Keeps only letters and digits, lower-cased: "Riot-Games" becomes "riotgames".
    /// </summary>
    private static string Normalize(string name)
        => new string(name.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
}
