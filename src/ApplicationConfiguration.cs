namespace Accountmanager;

/// <summary>
/// The SDK generates this class only for .NET 6 and later; this is its plain net48 form.
/// </summary>
internal static class ApplicationConfiguration
{
    public static void Initialize()
    {
        Application.EnableVisualStyles();
        Application.SetCompatibleTextRenderingDefault(false);
    }
}
