using System;
using Avalonia.Controls;
using Avalonia.Threading;

/// <summary>
/// Held while a system file dialog is open over a window (the callers create it on Windows
/// only): a Win+D (show desktop) minimizes the owner together with the dialog, so the guard
/// remembers the owner's state and, once the dialog is closed and the guard disposed, brings a
/// minimized owner back to that state (after stateRestoreDelay when one is given).
/// </summary>
public sealed class Win32WinDMinimizeOwnerGuard : IDisposable
{
    private readonly Window window;
    private readonly WindowState stateBefore;
    private readonly TimeSpan? stateRestoreDelay;

    public Win32WinDMinimizeOwnerGuard(Window window, TimeSpan? stateRestoreDelay = null)
    {
        this.window = window;
        this.stateRestoreDelay = stateRestoreDelay;
        this.stateBefore = window.WindowState == WindowState.Minimized ? WindowState.Normal : window.WindowState;
    }

    public void Dispose()
    {
        if (this.window.WindowState != WindowState.Minimized)
            return;
        if (this.stateRestoreDelay is TimeSpan delay)
            DispatcherTimer.RunOnce(() => this.window.WindowState = this.stateBefore, delay);
        else
            this.window.WindowState = this.stateBefore;
    }
}
