/*
 * TryFind walks the ready fixed drives and each existing Program Files root on them. In every root
 * it looks at top-level folders whose names contain the pattern. The first folder for which
 * FindBestExe returns an exe wins, so drive and directory enumeration order decides between
 * several matches. Any error makes the lookup return null rather than throw.
 */
namespace Accountmanager.Platforms;

/// <summary>
/// Durchsucht alle fixen Laufwerke nach „Program Files" / „Program Files (x86)" nach einem
/// Unterordner, dessen Name das Muster enthält (Groß-/Kleinschreibung egal), und darin nach
/// der wahrscheinlichsten Exe — Deinstaller, Setups, Redistributables und Crashhandler werden ausgeschlossen.
/// </summary>
public static class CustomPlatformDetector
{
    public static string? TryFind(string searchPattern)
    {
        // A blank pattern would match every folder through Contains, so it is rejected up front.
        if (string.IsNullOrWhiteSpace(searchPattern)) return null;
        try
        {
            var roots = DriveInfo.GetDrives()
                .Where(d => d.IsReady && d.DriveType == DriveType.Fixed)
                .SelectMany(d => new[]
                {
                    Path.Combine(d.Name, "Program Files"),
                    Path.Combine(d.Name, "Program Files (x86)")
                })
                .Where(Directory.Exists);
            foreach (var root in roots)
            {
                DirectoryInfo[] matching;
                try
                {
                    matching = new DirectoryInfo(root).GetDirectories()
                        .Where(d => d.Name.Contains(searchPattern, StringComparison.OrdinalIgnoreCase))
                        .ToArray();
                }
                catch { continue; }
                foreach (var dir in matching)
                {
                    var exe = FindBestExe(dir, searchPattern);
                    if (exe != null) return exe;
                }
            }
        }
        catch { }
        return null;
    }

    private static string? FindBestExe(DirectoryInfo dir, string searchPattern)
    {
        try
        {
            // AllDirectories lists the whole tree before the depth filter trims it. An access
            // error anywhere inside the tree lands in the catch and drops the folder.
            var candidates = dir.GetFiles("*.exe", SearchOption.AllDirectories)
                .Where(f => IsLikelyDepth(dir, f))
                .Where(f => !NoisePrefixes.Any(n =>
                    f.Name.StartsWith(n, StringComparison.OrdinalIgnoreCase)))
                .ToList();
            if (candidates.Count == 0) return null;
            // Candidates are ranked by name score, and ties go to the larger file. With pattern
            // "My Game", MyGame.exe scores 100, MyGameLauncher.exe scores 50 and helper.exe scores
            // 0.
            return candidates
                .OrderByDescending(f => NameSimilarity(f.Name, searchPattern))
                .ThenByDescending(f => f.Length)
                .First().FullName;
        }
        catch { return null; }
    }

    private static bool IsLikelyDepth(DirectoryInfo root, FileInfo file)
    {
        // maximal 2 Ebenen tief unter dem gefundenen Ordner (Ordner selbst = Ebene 0)
        var rel = Path.GetRelativePath(root.FullName, file.DirectoryName ?? root.FullName);
        // For dir\bin\x64\a.exe the relative path "bin\x64" has two parts and is kept. For
        // dir\a\b\c\x.exe it has three parts and is dropped.
        return (rel == "." ? 0 : rel.Split(Path.DirectorySeparatorChar).Length) <= 2;
    }

    private static int NameSimilarity(string fileName, string searchPattern)
    {
        var baseName = Path.GetFileNameWithoutExtension(fileName).Replace(" ", "").ToLowerInvariant();
        var pattern = searchPattern.Replace(" ", "").ToLowerInvariant();
        if (baseName == pattern) return 100;
        if (baseName.Contains(pattern) || pattern.Contains(baseName)) return 50;
        return 0;
    }

    private static readonly string[] NoisePrefixes =
    {
        "unins", "setup", "vcredist", "crashpad", "crashreport", "vc_redist"
    };
}
