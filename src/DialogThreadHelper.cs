using System;
using System.Threading;
using System.Windows.Forms;

namespace Accountmanager;

/// <summary>
/// Generic helper that runs any modal WinForms dialog (FolderBrowserDialog,
/// OpenFileDialog, custom pickers, etc.) on a dedicated STA thread.
///
/// The owner is passed as a Win32WindowHandle holding the raw HWND, so no Control
/// is accessed from the dialog thread.
/// </summary>
public static class DialogThreadHelper
{
    /// <summary>
    /// Invokes the supplied dialog delegate on a fresh STA thread, passes the
    /// owner as a raw HWND, joins the thread, and returns the dialog's result.
    /// </summary>
    public static T? RunOnSta<T>(nint ownerHandle, Func<IWin32Window, T?> dialogAction)
    {
        // This stays default when the delegate throws, because the exception is only logged, so
        // callers cannot tell a failure from a cancel.
        T? result = default;
        var thread = new Thread(() =>
        {
            try
            {
                result = dialogAction(new Win32WindowHandle(ownerHandle));
            }
            catch (Exception ex)
            {
                AppLogger.LogException("DialogThreadHelper.RunOnSta", ex);
            }
        });
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        // Join makes the assignment from the worker thread visible here and keeps the call
        // synchronous for the caller.
        thread.Join();
        return result;
    }

    private sealed class Win32WindowHandle : IWin32Window
    {
        public nint Handle { get; }
        public Win32WindowHandle(nint handle) => Handle = handle;
    }
}
