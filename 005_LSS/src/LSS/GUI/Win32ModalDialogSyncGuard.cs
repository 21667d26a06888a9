using System;
using System.Runtime.InteropServices;
using Avalonia.Controls;

namespace LSS.GUI;

/// <summary>
/// Keeps the owner of a modal dialog (and another window, when given) disabled on Windows while
/// the dialog is open, and enables and activates the owner again once the dialog closes or the
/// guard is disposed, whichever comes first. The callers create it on Windows only.
/// </summary>
public sealed class Win32ModalDialogSyncGuard : IDisposable
{
    private readonly Window dialog;
    private readonly Window? owner;
    private readonly Window? otherWindow;
    private bool released;

    public Win32ModalDialogSyncGuard(Window dialog, Window? owner, Window? otherWindow = null)
    {
        this.dialog = dialog;
        this.owner = owner;
        this.otherWindow = otherWindow;

        SetEnabled(owner, false);
        SetEnabled(otherWindow, false);
        dialog.Closed += Dialog_Closed;
    }

    private void Dialog_Closed(object? sender, EventArgs e) => Dispose();

    public void Dispose()
    {
        if (released)
            return;
        released = true;

        dialog.Closed -= Dialog_Closed;
        SetEnabled(otherWindow, true);
        SetEnabled(owner, true);
        owner?.Activate();
    }

    private static void SetEnabled(Window? window, bool enable)
    {
        if (window == null || !OperatingSystem.IsWindows())
            return;

        var handle = window.TryGetPlatformHandle();
        if (handle != null)
            EnableWindow(handle.Handle, enable);
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool EnableWindow(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool bEnable);
}
