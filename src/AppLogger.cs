using System;
using System.IO;

namespace Accountmanager;

/// <summary>
/// Cheap file logger used to debug WebView2-side behaviour (clipboard permission,
/// etc.) where the C# code does not see what is happening inside the embedded
/// Chromium. Writes to debug.log next to the executable; safe to call from any
/// thread because writes are serialized and failures are swallowed.
/// </summary>
public static class AppLogger
{
    /// <summary>
    /// Shared by Reset and Log so a truncate and an append never interleave within this process.
    /// </summary>
    private static readonly object _lock = new();
    private static readonly string LogPath = Path.Combine(
        System.Windows.Forms.Application.StartupPath, "debug.log");

    /// <summary>
    /// Truncates the log. Call once at startup so the file does not grow
    /// unbounded across runs.
    /// </summary>
    public static void Reset()
    {
        try
        {
            lock (_lock)
            {
                // Exceptions here are caught silently, so a locked or read-only log only skips the
                // reset.
                File.WriteAllText(LogPath, "");
            }
        }
        catch { }
    }

    public static void Log(string message)
    {
        try
        {
            lock (_lock)
            {
                // The timestamp uses local time with milliseconds, so entries from different
                // threads can be ordered by time.
                File.AppendAllText(LogPath,
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {message}{Environment.NewLine}");
            }
        }
        catch
        {
            // Logging must never break the app.
        }
    }

    public static void LogException(string context, Exception ex)
    {
        Log($"!!! EXCEPTION in {context}: {ex.GetType().FullName}: {ex.Message}{Environment.NewLine}{ex.StackTrace}");
        // Only one level of inner exception is logged; deeper causes are dropped.
        if (ex.InnerException != null)
        {
            Log($"    Inner: {ex.InnerException.GetType().FullName}: {ex.InnerException.Message}{Environment.NewLine}{ex.InnerException.StackTrace}");
        }
    }
}
