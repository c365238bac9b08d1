using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace Accountmanager.Platforms;

/// <summary>
/// Der Riot Client, den League of Legends und Valorant teilen: er wird wie ein Launcher gefunden,
/// eine gesicherte Session wird in seine Datei zurückgeschrieben und das Spiel darüber gestartet.
/// </summary>
public sealed class RiotClientEngine
{
    private const string ClientExe = "RiotClientServices.exe";

    private readonly LauncherPlatform _client = new(new LauncherDefinition
    {
        Id = "riotclient", DisplayName = "Riot Client", IconClass = "fas fa-fist-raised",
        Exes = [ClientExe],
        Folders = [@"C:\Riot Games\Riot Client"],
        Probe = FromInstallsFile
    });

    /// <summary>
    /// Hier hält der Riot Client die Anmeldung, wenn „Angemeldet bleiben" gewählt wurde.
    /// </summary>
    public string SessionFile { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "Riot Games", "Riot Client", "Data", "RiotGamesPrivateSettings.yaml");

    public string? DetectInstallPath() => _client.DetectInstallPath();

    /// <summary>
    /// %ProgramData%\Riot Games\RiotClientInstalls.json nennt den Client (rc_default, rc_live, …);
    /// der erste Eintrag, der auf eine vorhandene Datei zeigt, gilt.
    /// </summary>
    private static string? FromInstallsFile()
    {
        var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
            "Riot Games", "RiotClientInstalls.json");
        if (!File.Exists(file)) return null;
        using var doc = JsonDocument.Parse(File.ReadAllText(file));
        return doc.RootElement.EnumerateObject()
            .Where(p => p.Value.ValueKind == JsonValueKind.String)
            .Select(p => p.Value.GetString())
            .FirstOrDefault(File.Exists);
    }

    public Process? Start(string installPath, string product) =>
        ClientProcess.Start(installPath, $"--launch-product={product} --launch-patchline=live");

    /// <summary>
    /// Mit Session: Client beenden, Session schreiben, Spiel starten. Ohne: Client starten,
    /// der Nutzer meldet sich dort an und sichert danach die Session.
    /// </summary>
    public async Task<LoginOutcome> LoginAsync(LoginRequest request, string product)
    {
        if (string.IsNullOrEmpty(request.Session))
        {
            Start(request.InstallPath, product);
            return LoginOutcome.CaptureNeeded(
                $"Für {request.Account.Name} ist keine Session gesichert. Melde dich im Riot Client mit " +
                "„Angemeldet bleiben\" an und klicke danach auf „Session speichern\".");
        }

        const int total = 3;
        request.Ct.ThrowIfCancellationRequested();
        request.Report(1, total, "Riot Client beenden", "Laufender Client wird geschlossen");
        await Task.Run(StopClient, request.Ct);

        request.Ct.ThrowIfCancellationRequested();
        request.Report(2, total, "Session schreiben", SessionFile);
        Directory.CreateDirectory(Path.GetDirectoryName(SessionFile)!);
        File.WriteAllText(SessionFile, request.Session);

        request.Ct.ThrowIfCancellationRequested();
        request.Report(3, total, "Riot Client starten", product);
        Start(request.InstallPath, product);
        return LoginOutcome.Success($"{request.Account.Name} ist angemeldet, der Riot Client startet.");
    }

    private static void StopClient()
    {
        foreach (var process in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(ClientExe)))
        {
            using (process)
            {
                try
                {
                    process.Kill();
                    process.WaitForExit(5000);
                }
                catch (Exception ex) { AppLogger.Log($"RiotClientEngine.StopClient: {ex.Message}"); }
            }
        }
    }

    /// <summary>
    /// Liest die Session des angemeldeten Riot Clients in den Account; ohne Datei bleibt er unverändert.
    /// </summary>
    public LoginOutcome CaptureSession(Account account)
    {
        if (!File.Exists(SessionFile))
            return LoginOutcome.Fail(
                "Keine Riot-Client-Session gefunden. Melde dich zuerst im Riot Client mit „Angemeldet bleiben\" an.");
        account.Session = File.ReadAllText(SessionFile);
        account.SessionCaptured = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        return LoginOutcome.Success($"Session für {account.Name} gespeichert.");
    }
}
