using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace Accountmanager;

/// <summary>
/// Custom image picker that replaces the Windows Shell IFileDialog for icon selection.
/// Returns the full path of the chosen image; copying it anywhere remains the
/// responsibility of the caller.
/// </summary>
public static class CustomFilePicker
{
    /// <summary>
    /// Public entry: shows the picker on a dedicated STA thread and returns the
    /// result via a closure variable.
    /// </summary>
    public static string? PickImageFile(IWin32Window owner, string title)
    {
        // Capture the owner's HWND before crossing the thread boundary, then wrap it
        // in a lightweight IWin32Window inside the STA thread so no Control is
        // touched from the wrong thread.
        var ownerHandle = owner.Handle;
        // Written only by the worker thread; reading it after Join makes the write visible.
        string? picked = null;

        AppLogger.Log("CustomFilePicker: launching dedicated STA thread for dialog...");
        var thread = new Thread(() =>
        {
            try
            {
                picked = PickImageFileCore(new Win32WindowHandle(ownerHandle), title);
            }
            catch (Exception ex)
            {
                AppLogger.LogException("CustomFilePicker.WorkerThread", ex);
            }
        });
        // The apartment must be set before Start; the shell folder dialog needs STA.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // This blocks the calling thread until both dialogs close, so the caller's message loop
        // does not run meanwhile.
        thread.Join();

        AppLogger.Log($"CustomFilePicker: worker thread finished, result='{picked ?? "(null)"}'");
        return picked;
    }

    private static readonly string[] ImageExtensions = new[]
    {
        ".png", ".jpg", ".jpeg", ".ico"
    };

    private static string? PickImageFileCore(IWin32Window owner, string title)
    {
        AppLogger.Log("CustomFilePicker: opening FolderBrowserDialog...");

        using var folderDialog = new FolderBrowserDialog
        {
            Description = "Ordner mit dem Bild auswählen",
            SelectedPath = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)
        };

        var result = folderDialog.ShowDialog(owner);
        AppLogger.Log($"CustomFilePicker: FolderBrowserDialog closed, result={result}, path={folderDialog.SelectedPath}");
        // Cancel or close at the folder step ends the pick with null.
        if (result != DialogResult.OK) return null;

        string[] matchedFiles;
        try
        {
            AppLogger.Log($"CustomFilePicker: enumerating files in '{folderDialog.SelectedPath}'...");
            // The extension match is case-insensitive through ToLowerInvariant. GetFiles is not
            // recursive, so subfolders are ignored.
            matchedFiles = Directory.GetFiles(folderDialog.SelectedPath)
                .Where(f => ImageExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .OrderBy(f => Path.GetFileName(f), StringComparer.OrdinalIgnoreCase)
                .ToArray();
            AppLogger.Log($"CustomFilePicker: found {matchedFiles.Length} matching image file(s).");
        }
        catch (Exception ex)
        {
            AppLogger.LogException("CustomFilePicker.Directory.GetFiles", ex);
            MessageBox.Show("Ordner konnte nicht gelesen werden:\n" + ex.Message, "Fehler",
                MessageBoxButtons.OK, MessageBoxIcon.Error);
            return null;
        }

        // This handles an empty folder so the list never opens without a selection.
        if (matchedFiles.Length == 0)
        {
            MessageBox.Show("Keine Bilddateien (.png, .jpg, .jpeg, .ico) in diesem Ordner gefunden.",
                "Keine Bilder gefunden",
                MessageBoxButtons.OK, MessageBoxIcon.Information);
            return null;
        }

        AppLogger.Log("CustomFilePicker: building picker form...");

        using var pickForm = new Form
        {
            Text = title,
            Width = 420,
            Height = 380,
            StartPosition = FormStartPosition.CenterParent,
            FormBorderStyle = FormBorderStyle.FixedDialog,
            MinimizeBox = false,
            MaximizeBox = false,
            ShowInTaskbar = false
        };

        var listBox = new ListBox
        {
            Dock = DockStyle.Fill,
            DrawMode = DrawMode.Normal
        };

        foreach (var file in matchedFiles)
        {
            listBox.Items.Add(Path.GetFileName(file));
        }
        // Safe because at least one match exists; this preselects the first file so OK works
        // without a click.
        listBox.SelectedIndex = 0;

        var buttonPanel = new FlowLayoutPanel
        {
            Dock = DockStyle.Bottom,
            Height = 45,
            FlowDirection = FlowDirection.RightToLeft,
            Padding = new Padding(8)
        };

        var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Width = 90 };
        var cancelButton = new Button { Text = "Abbrechen", DialogResult = DialogResult.Cancel, Width = 90 };

        buttonPanel.Controls.Add(okButton);
        buttonPanel.Controls.Add(cancelButton);
        // The fill-docked list is added before the bottom-docked panel; the later control docks
        // first, so the panel keeps its height.
        pickForm.Controls.Add(listBox);
        pickForm.Controls.Add(buttonPanel);
        pickForm.AcceptButton = okButton;
        pickForm.CancelButton = cancelButton;

        listBox.DoubleClick += (s, e) =>
        {
            if (listBox.SelectedIndex >= 0)
                pickForm.DialogResult = DialogResult.OK;
        };

        AppLogger.Log("CustomFilePicker: showing picker form...");
        var pickerResult = pickForm.ShowDialog(owner);
        AppLogger.Log($"CustomFilePicker: picker form closed, result={pickerResult}, selectedIndex={listBox.SelectedIndex}");

        if (pickerResult == DialogResult.OK && listBox.SelectedIndex >= 0)
        {
            // The list items were added in the same order as matchedFiles, so the index maps
            // directly to the full path.
            var chosenFile = matchedFiles[listBox.SelectedIndex];
            AppLogger.Log($"CustomFilePicker: chosen file = '{chosenFile}'");
            return chosenFile;
        }

        return null;
    }

    /// <summary>
    /// Minimal IWin32Window wrapper that stores a raw HWND so we can move the owner
    /// information across threads without touching any Control state.
    /// </summary>
    private sealed class Win32WindowHandle : IWin32Window
    {
        public IntPtr Handle { get; }
        public Win32WindowHandle(IntPtr handle) => Handle = handle;
    }
}
