using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Accountmanager.Tests;

/// <summary>A temporary folder, removed again on Dispose.</summary>
internal sealed class TempDir : IDisposable
{
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "am-" + Guid.NewGuid().ToString("N"));

    public TempDir() => Directory.CreateDirectory(Path);

    public string File(string relative, int size = 1)
    {
        var file = System.IO.Path.Combine(Path, relative);
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file)!);
        System.IO.File.WriteAllBytes(file, new byte[size]);
        return file;
    }

    public void Dispose() => Directory.Delete(Path, true);
}

/// <summary>
/// Base of tests that touch the files beside the exe (which under the test host is the host's
/// folder): each starts as a first run and leaves nothing behind.
/// </summary>
public abstract class AppFilesTest : IDisposable
{
    protected AppFilesTest() => Support.ResetAppFiles();

    public void Dispose() => Support.ResetAppFiles();
}

internal static class Support
{
    public static string StubsDir => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "stubs");

    public static string AppFile(string name) => Path.Combine(Application.StartupPath, name);

    /// <summary>Removes what the program keeps beside its exe, so each test starts as a first run.</summary>
    public static void ResetAppFiles()
    {
        File.Delete(AppFile("settings.json"));
        File.Delete(AppFile("accounts.json"));
        if (Directory.Exists(AppFile("PlatformIcons"))) Directory.Delete(AppFile("PlatformIcons"), true);
    }

    /// <summary>Copies the client stand-in into <paramref name="dir"/> under a client's file name.</summary>
    public static string InstallClient(string dir, string fileName)
    {
        var target = Path.Combine(dir, fileName);
        File.Copy(Path.Combine(StubsDir, "client.sh"), target, overwrite: true);
        MakeExecutable(target);
        return target;
    }

    public static void MakeExecutable(string file) => Process.Start("chmod", $"+x \"{file}\"")!.WaitForExit();

    /// <summary>The outermost folder of <paramref name="dir"/> not there yet: what a test that makes it removes.</summary>
    public static string FirstMissingFolder(string dir)
    {
        while (!Directory.Exists(Path.GetDirectoryName(dir))) dir = Path.GetDirectoryName(dir)!;
        return dir;
    }

    /// <summary>The outermost key of <paramref name="path"/> under HKCU not there yet.</summary>
    public static string FirstMissingKey(string path)
    {
        var parts = path.Split('\\');
        for (var i = 1; i < parts.Length; i++)
        {
            using var key = Registry.CurrentUser.OpenSubKey(string.Join("\\", parts.Take(i)));
            if (key == null) return string.Join("\\", parts.Take(i));
        }
        return path;
    }

    /// <summary>Waits until the stand-in's log has <paramref name="count"/> lines.</summary>
    public static string[] WaitForLog(string log, int count)
    {
        for (var i = 0; i < 100 && (!File.Exists(log) || File.ReadAllLines(log).Length < count); i++)
            Thread.Sleep(100);
        return File.Exists(log) ? File.ReadAllLines(log) : Array.Empty<string>();
    }
}
