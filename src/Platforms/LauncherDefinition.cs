namespace Accountmanager.Platforms;

/// <summary>
/// Ein Launcher, den Account Manager startet, aber nicht anmeldet, samt den Angaben,
/// wo er installiert sein kann.
/// </summary>
public sealed class LauncherDefinition
{
    public required string Id { get; init; }
    public required string DisplayName { get; init; }
    public required string IconClass { get; init; }

    /// <summary>Dateinamen nach Vorrang.</summary>
    public string[] Exes { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Registry-Angaben „Schlüssel" oder „Schlüssel|Wert" (HKLM oder HKCU) für den
    /// Ordner, in dem das Programm installiert ist.
    /// </summary>
    public string[] RegistryFolders { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Folder candidates, environment variables allowed; a "%ProgramFiles%" start is also tried
    /// under "%ProgramW6432%".
    /// </summary>
    public string[] Folders { get; init; } = Array.Empty<string>();

    /// <summary>
    /// Anfänge der Anzeigenamen laut Windows' Deinstallations-Liste.
    /// </summary>
    public string[] UninstallNames { get; init; } = Array.Empty<string>();

    /// <summary>
    /// AppsFolder-Kennung der Store-Ausgabe: Paketfamilie, `!App` dahinter.
    /// </summary>
    public string? StoreApp { get; init; }

    /// <summary>
    /// Passed only when the started file is LaunchArgumentsFor.
    /// </summary>
    public string? LaunchArguments { get; init; }

    /// <summary>Dateiname, dem LaunchArguments gilt.</summary>
    public string? LaunchArgumentsFor { get; init; }

    /// <summary>Liefert einen Pfad aus Prozess oder Dienst, falls bekannt.</summary>
    public Func<string?>? Probe { get; init; }
}
