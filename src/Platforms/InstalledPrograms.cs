using Microsoft.Win32;

namespace Accountmanager.Platforms;

/// <summary>
/// Windows' eigene Liste der installierten Programme (Uninstall-Schlüssel der Registry)
/// und weitere Registry-Angaben, aus denen sich Installationsordner ablesen lassen.
/// </summary>
public static class InstalledPrograms
{
    public sealed record Entry(string DisplayName, string InstallLocation, string DisplayIcon);

    private static readonly string[] UninstallKeys =
    {
        @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall",
        @"SOFTWARE\WOW6432Node\Microsoft\Windows\CurrentVersion\Uninstall",
    };

    /// <summary>
    /// Guards the snapshot so concurrent searches read the registry once.
    /// </summary>
    private static readonly object Gate = new();
    private static List<Entry>? _snapshot;
    private static DateTime _snapshotTaken;

    public static IReadOnlyList<Entry> UninstallEntries()
    {
        lock (Gate)
        {
            // Die Liste 30 Sekunden lang wiederverwenden, statt die Schlüssel bei
            // jeder Suche neu zu lesen
            if (_snapshot != null && DateTime.UtcNow - _snapshotTaken < TimeSpan.FromSeconds(30))
                return _snapshot;

            var result = new List<Entry>();
            // Both hives and both views are read; one program can therefore appear more than once.
            foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser })
                foreach (var path in UninstallKeys)
                {
                    try
                    {
                        // The 64-bit view is forced so a 32-bit process does not get redirected to
                        // WOW6432Node and read the same key twice.
                        using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
                        using var subKey = baseKey.OpenSubKey(path);
                        if (subKey == null) continue;

                        foreach (var name in subKey.GetSubKeyNames())
                        {
                            using var entry = subKey.OpenSubKey(name);
                            // Entries without a non-empty DisplayName are skipped; missing paths
                            // become "".
                            if (entry?.GetValue("DisplayName") is not string displayName
                                || displayName.Length == 0) continue;
                            result.Add(new Entry(
                                displayName.Trim(),
                                CleanPath(entry.GetValue("InstallLocation") as string),
                                CleanPath(entry.GetValue("DisplayIcon") as string)));
                        }
                    }
                    catch (Exception ex) { AppLogger.Log($"InstalledPrograms: {hive}\\{path}: {ex.Message}"); }
                }
            // The snapshot is kept even if some keys failed to read, so those stay missing for up
            // to 30 seconds.
            _snapshot = result;
            _snapshotTaken = DateTime.UtcNow;
            return result;
        }
    }

    /// <summary>Einträge, deren Anzeigename mit einem der Muster beginnt.</summary>
    public static IEnumerable<Entry> FindUninstall(IEnumerable<string> displayNames)
        => UninstallEntries().Where(e =>
            displayNames.Any(n => e.DisplayName.StartsWith(n, StringComparison.OrdinalIgnoreCase)));

    /// <summary>
    /// Ein Ordner laut Registry.
    /// "Spec": "HKLM\\SOFTWARE\\...\\App Path|Path" - HKLM oder HKCU, Wertname
    /// nach dem ersten `|` (ohne Angabe = Standardwert).
    /// </summary>
    public static string? RegistryFolder(string spec)
    {
        try
        {
            // "HKCU\Software\X|InstallDir" gives key "Software\X" and value "InstallDir"; without
            // "|" the value name is "", the default value.
            var cut = spec.IndexOf('|');
            var keyPath = cut < 0 ? spec : spec[..cut];
            var valueName = cut < 0 ? "" : spec[(cut + 1)..];

            RegistryHive hive;
            if (keyPath.StartsWith(@"HKLM\", StringComparison.OrdinalIgnoreCase)) hive = RegistryHive.LocalMachine;
            else if (keyPath.StartsWith(@"HKCU\", StringComparison.OrdinalIgnoreCase)) hive = RegistryHive.CurrentUser;
            else return null;

            using var baseKey = RegistryKey.OpenBaseKey(hive, RegistryView.Registry64);
            // Cuts the 5 characters of "HKLM\" or "HKCU\".
            using var key = baseKey.OpenSubKey(keyPath[5..]);
            var path = CleanPath(key?.GetValue(valueName) as string);
            return path.Length > 0 ? path : null;
        }
        catch (Exception ex) { AppLogger.Log($"InstalledPrograms.RegistryFolder({spec}): {ex.Message}"); return null; }
    }

    /// <summary>
    /// Ob ein Store-Paket der Paketfamilie (`Name_Herausgeber-Hash`) für den Benutzer
    /// registriert ist: HKCU\...\Classes\Local Settings\Software\Microsoft\Windows\
    /// CurrentVersion\AppModel\Repository\Packages.
    /// </summary>
    public static bool HasStorePackage(string packageFamilyName)
    {
        // "Foo.Bar_8wekyb3d8bbwe" gives name "Foo.Bar_" and publisher "__8wekyb3d8bbwe"; no "_" or
        // one at position 0 means false.
        var cut = packageFamilyName.LastIndexOf('_');
        if (cut <= 0) return false;
        var name = packageFamilyName[..cut] + "_";
        var publisher = "__" + packageFamilyName[(cut + 1)..];

        try
        {
            using var classes = Registry.CurrentUser.OpenSubKey(
                @"Software\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\Repository\Packages");
            // Package key names carry version and architecture between name and publisher, so only
            // start and end are compared.
            return classes is not null
                && classes.GetSubKeyNames().Any(n =>
                    n.StartsWith(name, StringComparison.OrdinalIgnoreCase)
                    && n.EndsWith(publisher, StringComparison.OrdinalIgnoreCase));
        }
        catch (Exception ex) { AppLogger.Log($"InstalledPrograms.HasStorePackage({packageFamilyName}): {ex.Message}"); return false; }
    }

    /// <summary>
    /// Durchsucht die Versionsordner unter <paramref name="root"/> (neuester zuerst)
    /// nach <paramref name="exeName"/>.
    /// </summary>
    public static string? NewestVersioned(string root, string subdirPattern, string exeName)
    {
        try
        {
            if (!Directory.Exists(root)) return null;
            // Newest by last write time, not by parsed version number; folders without the exe are
            // passed over.
            return new DirectoryInfo(root).GetDirectories(subdirPattern)
                .OrderByDescending(d => d.LastWriteTimeUtc)
                .Select(d => Path.Combine(d.FullName, exeName))
                .FirstOrDefault(File.Exists);
        }
        catch (Exception ex) { AppLogger.Log($"InstalledPrograms.NewestVersioned({root}): {ex.Message}"); return null; }
    }

    /// <summary>
    /// Faltet die Umgebungsvariablen auf. Läuft die App als 32-Bit-Prozess unter
    /// 64-Bit-Windows, zeigt `%ProgramFiles%` auf `Program Files (x86)` - deshalb
    /// kommt zusätzlich derselbe Ordner unter `%ProgramW6432%`.
    /// </summary>
    public static IEnumerable<string> ExpandFolder(string folder)
    {
        yield return Environment.ExpandEnvironmentVariables(folder);
        if (folder.StartsWith(@"%ProgramFiles%", StringComparison.OrdinalIgnoreCase))
            yield return Environment.ExpandEnvironmentVariables(@"%ProgramW6432%" + folder[@"%ProgramFiles%".Length..]);
    }

    /// <summary>Die Verweise im Eintrag kommen roh mit Anführungszeichen, Symbolindex und Schrägstrichen.</summary>
    private static string CleanPath(string? raw)
    {
        if (string.IsNullOrWhiteSpace(raw)) return "";
        var path = raw.Trim();

        // Symbolverweise hängen als "Pfad,2" am Ende die Nummer an
        var comma = path.LastIndexOf(',');
        // Only a numeric tail is cut, so a comma inside a folder name stays.
        if (comma > 0 && int.TryParse(path[(comma + 1)..].Trim(), out _))
            path = path[..comma];

        // Quotes are trimmed after the index is cut, since the index follows the closing quote.
        return path.Trim().Trim('"').Replace('/', '\\');
    }

}
