namespace Accountmanager;

/// <summary>
/// Persisted account record. Every string defaults to empty rather than null, so a stored record
/// that omits a field comes back with "" (or "riot" for Platform).
/// </summary>
public class Account
{
    public int Id { get; set; }

    // Welche Plattform: "riot", "steam" oder "valorant"
    public string Platform { get; set; } = "riot";

    // Spielname ohne Tag bzw. Steam-Persona-Name
    public string Name { get; set; } = "";

    // Riot-Tag (z. B. "EUW") / für Steam: Steam-ID (64)
    public string Tag { get; set; } = "";

    // Login-Daten (Steam) bzw. im Riot-Client-Modus optional hinterlegt
    public string Username { get; set; } = "";
    public string Password { get; set; } = "";

    // Optional: Region (euw, na, eune, …) – wichtig für korrektes Session-Backup
    public string Region { get; set; } = "";

    // Datum der Erstellung
    public string Created { get; set; } = "";

    // Gesicherte Session
    public string Session { get; set; } = "";
    public string SessionCaptured { get; set; } = "";
}
