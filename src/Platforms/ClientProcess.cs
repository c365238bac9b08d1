using System.Diagnostics;
using System.IO;

namespace Accountmanager.Platforms;

/// <summary>
/// Startet die Exe eines Clients mit Befehlszeile in ihrem eigenen Ordner (Riot Client, Steam).
/// </summary>
internal static class ClientProcess
{
    public static Process? Start(string installPath, string arguments) =>
        Process.Start(new ProcessStartInfo
        {
            FileName = installPath,
            Arguments = arguments,
            UseShellExecute = false,
            WorkingDirectory = Path.GetDirectoryName(installPath)
        });
}
