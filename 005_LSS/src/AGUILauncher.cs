using System;
using Avalonia.Threading;

/// <summary>
/// The GUI's launcher: its housekeeper runs work on the UI thread.
/// </summary>
public static class AGUILauncher
{
    public static class HouseKeeper
    {
        /// <summary>
        /// Runs the action on the UI thread: at once when called there, else waiting for it.
        /// </summary>
        public static void SafeInvoke(Action action)
        {
            if (Dispatcher.UIThread.CheckAccess())
                action();
            else
                Dispatcher.UIThread.Invoke(action);
        }
    }
}
