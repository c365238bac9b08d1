using System.Diagnostics;

namespace Accountmanager.Platforms;

/// <summary>
/// Für Launcher, die Account Manager nur startet, aber nicht anmeldet.
/// </summary>
public sealed class LauncherPlatform : IGamePlatform
{
    /// <summary>
    /// Launcher data this platform only reads.
    /// </summary>
    private readonly LauncherDefinition _def;
    /// <summary>
    /// Last found path; a store path is reused without a file check because it is no file.
    /// </summary>
    private string? _cachedPath;

    /// <summary>Präfix für Store-Apps, die über den AppsFolder gestartet werden.</summary>
    private const string StorePrefix = "shell:AppsFolder\\";

    public LauncherPlatform(LauncherDefinition def) => _def = def;

    public string Id => _def.Id;
    public string DisplayName => _def.DisplayName;
    public string IconClass => _def.IconClass;
    public string? IconImagePath => null;

    public bool UsesRegion => false;
    public bool UsesTag => false;
    public LoginMethod LoginMethod => LoginMethod.None;
    public string SessionScope => "";

    // ----- Erkennung: Probe -> Registry -> Ordner -> Uninstall -> Store -------

    public string? DetectInstallPath()
    {
        // Gemerkter Pfad zuerst, aber nur solange er noch stimmt (entfernt -> neu suchen)
        if (!string.IsNullOrEmpty(_cachedPath) && (IsStorePath(_cachedPath) || File.Exists(_cachedPath)))
            return _cachedPath;
        // Any failure clears the cache, so the next call searches again.
        try { _cachedPath = Detect(); }
        catch (Exception ex) { AppLogger.Log($"LauncherPlatform({Id}).DetectInstallPath: {ex.Message}"); _cachedPath = null; }
        return _cachedPath;
    }

    private string? Detect()
    {
        // The probe wins only if it points to an existing file.
        if (_def.Probe?.Invoke() is { } probed && File.Exists(probed))
            return probed;

        foreach (var spec in _def.RegistryFolders)
        {
            var folder = InstalledPrograms.RegistryFolder(spec);
            if (folder == null) continue;
            if (InFolder(folder) is { } exe) return exe;
        }
        foreach (var candidate in _def.Folders.SelectMany(InstalledPrograms.ExpandFolder))
            if (InFolder(candidate) is { } exe) return exe;

        if (_def.UninstallNames.Length > 0)
        {
            // Das Symbol des Deinstallationseintrags zählt nur, wenn es einer der
            // erwarteten Launcher-Dateinamen ist; sonst wird der Installationsordner durchsucht
            var wanted = _def.Exes.Select(Path.GetFileName).ToArray();
            foreach (var entry in InstalledPrograms.FindUninstall(_def.UninstallNames))
            {
                if (entry.DisplayIcon.Length > 0 && File.Exists(entry.DisplayIcon)
                    && wanted.Contains(Path.GetFileName(entry.DisplayIcon), StringComparer.OrdinalIgnoreCase))
                    return entry.DisplayIcon;
                if (entry.InstallLocation.Length > 0 && InFolder(entry.InstallLocation) is { } exe)
                    return exe;
            }
        }

        // Zuletzt der Store: ist die Paketfamilie für den Benutzer registriert, wird
        // die App über den AppsFolder gestartet
        if (_def.StoreApp is { } store
            && InstalledPrograms.HasStorePackage(store.Split('!', 2)[0]))
            return StorePrefix + store;

        // Null means not installed; the caller gets null again and the next call searches anew.
        return null;
    }

    /// <summary>Der erste Launcher-Dateiname, den der Ordner hat - sonst null.</summary>
    private string? InFolder(string folder)
        => !Directory.Exists(folder) ? null
         : _def.Exes.Select(exe => Path.Combine(folder, exe)).FirstOrDefault(File.Exists);

    private static bool IsStorePath(string path) => path.StartsWith(StorePrefix, StringComparison.OrdinalIgnoreCase);

    public Process? StartClient(string installPath)
    {
        // Shell execute is needed so "shell:AppsFolder\..." can be opened.
        var psi = new ProcessStartInfo { FileName = installPath, UseShellExecute = true };
        if (!IsStorePath(installPath))
        {
            // Store paths get no working directory or arguments.
            psi.WorkingDirectory = Path.GetDirectoryName(installPath);

            // Arguments go only to the named file, since another found exe may not accept them.
            if (_def.LaunchArguments != null
                && string.Equals(Path.GetFileName(installPath), _def.LaunchArgumentsFor,
                                 StringComparison.OrdinalIgnoreCase))
                psi.Arguments = _def.LaunchArguments;
        }
        return Process.Start(psi);
    }

    /// <summary>
    /// Kein Auto-Login: meldet nur, dass der Client gestartet wurde.
    /// </summary>
    public Task<LoginOutcome> LoginAsync(LoginRequest request)
        => Task.FromResult(LoginOutcome.Fail(
            $"Für {DisplayName} gibt es keinen verlässlichen Auto-Login. Der Client wurde gestartet."));
}
