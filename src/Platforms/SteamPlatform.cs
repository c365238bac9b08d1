using System.Diagnostics;

namespace Accountmanager.Platforms;

/// <summary>
/// Steam: Anmeldung mit Benutzername und Passwort über die Befehlszeile des Clients.
/// </summary>
public sealed class SteamPlatform : IGamePlatform
{
    private readonly LauncherPlatform _client = new(new LauncherDefinition
    {
        Id = "steam", DisplayName = "Steam", IconClass = "fa-brands fa-steam",
        Exes = ["steam.exe"],
        RegistryFolders = [@"HKCU\Software\Valve\Steam|SteamPath"],
        Folders = [@"%ProgramFiles(x86)%\Steam"],
        UninstallNames = ["Steam"]
    });

    /// <summary>
    /// Takes the owner as CustomPlatform does; the sign-in runs on the command line and shows nothing itself.
    /// </summary>
    public SteamPlatform(Control owner) { }

    public string Id => _client.Id;
    public string DisplayName => _client.DisplayName;
    public string IconClass => _client.IconClass;
    public string? IconImagePath => null;
    public bool UsesRegion => false;

    /// <summary>Das Tag hält die Steam-ID (64).</summary>
    public bool UsesTag => true;
    public LoginMethod LoginMethod => LoginMethod.Credentials;
    public string SessionScope => "";

    public string? DetectInstallPath() => _client.DetectInstallPath();
    public Process? StartClient(string installPath) => _client.StartClient(installPath);

    /// <summary>
    /// Beendet ein laufendes Steam (steam.exe -shutdown) und startet es mit -login neu.
    /// </summary>
    public async Task<LoginOutcome> LoginAsync(LoginRequest request)
    {
        var account = request.Account;
        if (string.IsNullOrEmpty(account.Username) || string.IsNullOrEmpty(account.Password))
            return LoginOutcome.Fail("Für die Steam-Anmeldung fehlen Benutzername oder Passwort.");

        request.Ct.ThrowIfCancellationRequested();
        request.Report(1, 2, "Steam beenden", "steam.exe -shutdown");
        using (var shutdown = ClientProcess.Start(request.InstallPath, "-shutdown"))
            await Task.Run(() => shutdown?.WaitForExit(30000), request.Ct);
        // Der Befehl endet vor dem laufenden Steam; erst wenn es weg ist, nimmt ein Neustart -login an.
        for (var i = 0; i < 30 && Process.GetProcessesByName("steam").Length > 0; i++)
            await Task.Delay(500, request.Ct);

        request.Ct.ThrowIfCancellationRequested();
        request.Report(2, 2, "Steam starten", $"Anmeldung als {account.Username}");
        ClientProcess.Start(request.InstallPath, $"-login {Quote(account.Username)} {Quote(account.Password)}");
        return LoginOutcome.Success($"Steam startet mit {account.Username}.");
    }

    private static string Quote(string value) => "\"" + value.Replace("\"", "\\\"") + "\"";
}
