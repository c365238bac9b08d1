using System.Diagnostics;

namespace Accountmanager.Platforms;

/// <summary>
/// Ein Spiel, das über den gemeinsamen Riot Client angemeldet und gestartet wird.
/// </summary>
public abstract class RiotGamePlatform : IGamePlatform
{
    private readonly RiotClientEngine _riot;
    private readonly string _product;

    protected RiotGamePlatform(RiotClientEngine riot, string id, string iconClass, string product)
    {
        _riot = riot;
        Id = id;
        IconClass = iconClass;
        _product = product;
    }

    public string Id { get; }
    public string DisplayName => BuiltInPlatforms.DisplayNameOf(Id);
    public string IconClass { get; }
    public string? IconImagePath => null;

    /// <summary>Riot-ID (Name#Tag) und Region.</summary>
    public bool UsesRegion => true;
    public bool UsesTag => true;
    public LoginMethod LoginMethod => LoginMethod.Session;

    /// <summary>League und Valorant teilen sich die Session des Riot Clients.</summary>
    public string SessionScope => "riot";

    public string? DetectInstallPath() => _riot.DetectInstallPath();
    public Process? StartClient(string installPath) => _riot.Start(installPath, _product);
    public Task<LoginOutcome> LoginAsync(LoginRequest request) => _riot.LoginAsync(request, _product);
}
