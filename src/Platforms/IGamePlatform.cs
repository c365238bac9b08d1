using System.Diagnostics;

namespace Accountmanager.Platforms;

/// <summary>
/// Eine Plattform, die Account Manager findet, startet und gegebenenfalls anmeldet.
/// </summary>
public interface IGamePlatform
{
    string Id { get; }
    string DisplayName { get; }
    string IconClass { get; }

    /// <summary>Eigenes Logo relativ zum Programmordner, sonst null.</summary>
    string? IconImagePath { get; }

    bool UsesRegion { get; }
    bool UsesTag { get; }
    LoginMethod LoginMethod { get; }

    /// <summary>
    /// Plattformen mit derselben Kennung teilen sich eine Session; leer heißt: keine Session.
    /// </summary>
    string SessionScope { get; }

    string? DetectInstallPath();
    Process? StartClient(string installPath);
    Task<LoginOutcome> LoginAsync(LoginRequest request);
}
