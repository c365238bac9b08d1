/*
 * Starts the app. It resets the log, records OS and runtime details, and hooks logging for
 * unhandled exceptions from the AppDomain, the UI thread and unobserved tasks. It then runs Form1
 * on the STA thread. An exception escaping Application.Run is logged and rethrown, so the
 * clean-exit line is written only when the form loop ends normally.
 */
namespace Accountmanager;

static class Program
{
    [STAThread]
    static void Main()
    {
        AppLogger.Reset();
        AppLogger.Log("=== App start ===");
        AppLogger.Log($"OS: {Environment.OSVersion}, CLR: {Environment.Version}, 64-bit: {Environment.Is64BitProcess}");

        // Record unhandled exceptions from every source in the log.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
            AppLogger.LogException("AppDomain.UnhandledException", e.ExceptionObject as Exception ?? new Exception(e.ExceptionObject?.ToString() ?? "unknown"));
        Application.ThreadException += (_, e) =>
            AppLogger.LogException("Application.ThreadException", e.Exception);
        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            AppLogger.LogException("TaskScheduler.UnobservedTaskException", e.Exception);
            // Marking the exception as observed stops it from escalating further after it is
            // logged.
            e.SetObserved();
        };

        ApplicationConfiguration.Initialize();
        try
        {
            Application.Run(new Form1());
        }
        catch (Exception ex)
        {
            AppLogger.LogException("Application.Run", ex);
            throw;
        }
        AppLogger.Log("=== App exit (clean) ===");
    }
}
