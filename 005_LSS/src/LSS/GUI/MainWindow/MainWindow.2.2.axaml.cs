using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Markup.Xaml;
using MsBox.Avalonia.Windows;
using NP.Ava.UniDock;
using NP.Utilities;
using LSS.GUI.Commands;
using LSS.GUI.StartupCommands;
using FenbeRa.SystemUtils;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace LSS.GUI.MainWindow;

[SuppressMessage("Usage", "CA2214:Do not call overridable methods in constructors")]
public partial class MainWindow : LSSWindow
{
    private void CloseOtherWindows(object? sender, WindowClosingEventArgs e)
    {
        Window window;

        List<Window> otherWindows = new List<Window>();

        foreach (var existingWindow in ApplicationController.GetInstance().Context!.Desktop!.Windows)
        {
            window = existingWindow;

            if (window == this)
                continue;
            
            if(window.GetType() != typeof(MsBoxWindow))
                otherWindows.Add(window);
        }

        foreach (var window1 in otherWindows)
        {
            window1.Close();
        }
    }

    private void OnWorkspaceResetRequested(object state)
    {
        InitEmptyWorkspace();
    }

    private void OnWorkspaceResetTimerElapsed(object state)
    {
        InitEmptyWorkspace();
    }

    private void RebuildOpenRecentMenuLocked()
    {
        using (LockManager.Instance.WriteLock())
        {
            this.RebuildOpenRecentNativeMenuItems();
        }
    }
}
