/*
 * Adapts a user-defined platform to IGamePlatform with launch support only. LoginMethod is None,
 * region and tag are unused, and LoginAsync returns a failed outcome whose message says the client
 * was started. The install path comes from CustomPlatformDetector using the definition's search
 * pattern and is cached per instance.
 */
using System.Diagnostics;
using System.IO;

namespace Accountmanager.Platforms;

/// <summary>
/// Vom Nutzer hinzugefügte Plattform. Kein Auto-Login — der Client startet,
/// Login bleibt beim Nutzer.
/// </summary>
public sealed class CustomPlatform : IGamePlatform
{
    private readonly AppSettings _settings;
    private readonly CustomPlatformDefinition _def;
    private string? _cachedPath;

    public CustomPlatform(Control owner, AppSettings settings, CustomPlatformDefinition def)
    {
        _settings = settings;
        _def = def;
    }

    public string Id => _def.Id;
    public string DisplayName => _def.DisplayName;
    public string IconClass => "fas fa-rocket";
    public string? IconImagePath => _settings.GetPlatformIconPath(_def.Id);
    public bool UsesRegion => false;
    public bool UsesTag => false;
    public LoginMethod LoginMethod => LoginMethod.None;

    public string SessionScope => "";

    public string? DetectInstallPath()
    {
        // The cached path is reused only while the file still exists. If a new search then returns
        // null, null is returned but the stale cache is left as it is.
        if (!string.IsNullOrEmpty(_cachedPath) && File.Exists(_cachedPath)) return _cachedPath;
        var found = CustomPlatformDetector.TryFind(_def.SearchPattern);
        if (found != null) _cachedPath = found;
        return found;
    }

    /// <summary>
    /// The working directory is the exe's own folder. The null-forgiving ! assumes Process.Start
    /// yields a process.
    /// </summary>
    public Process StartClient(string installPath) =>
        Process.Start(new ProcessStartInfo
        {
            FileName = installPath,
            UseShellExecute = true,
            WorkingDirectory = Path.GetDirectoryName(installPath)
        })!;

    public Task<LoginOutcome> LoginAsync(LoginRequest request) =>
        Task.FromResult(LoginOutcome.Fail(
            $"Für {DisplayName} gibt es keinen verlässlichen Auto-Login. Der Client wurde gestartet."));
}
