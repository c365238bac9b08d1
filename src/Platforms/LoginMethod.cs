namespace Accountmanager.Platforms;

/// <summary>
/// Wie eine Plattform einen Account anmeldet.
/// </summary>
public enum LoginMethod
{
    /// <summary>Kein Auto-Login: das Fenster startet den Client, der Nutzer meldet sich an.</summary>
    None,

    /// <summary>Eine gesicherte Riot-Client-Session wird zurückgeschrieben.</summary>
    Session,

    /// <summary>Benutzername und Passwort gehen an den Client.</summary>
    Credentials,
}
