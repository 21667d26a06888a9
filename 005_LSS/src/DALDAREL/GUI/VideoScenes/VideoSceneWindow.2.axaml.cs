/*
 * Toolbar and tab handlers for the video scene window. Layout buttons restore a saved docking
 * arrangement, the about, help and menu buttons show the about window or open a help page, the
 * header tab control forwards a tab change as a command, and a toggle flips the top panel flag.
 * Every handler except Save holds the shared LockManager write lock for its whole body, and most
 * hide the temporary top panel before acting.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa.SystemUtils;
using FenbeRa.GUIUtils;
using NP.Ava.UniDock;

namespace LSS.GUI.VideoScenes;

public partial class VideoSceneWindow : DALDARELWindow
{
    private void OnLayout1()
    {
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
            var dockManager = NP.Ava.UniDock.DockAttachedProperties.GetTheDockManager(this);
            // The layout name picks which stored docking file is restored; OnLayout2 and OnLayout3
            // differ from this method only in that name.
            var layoutPath = GetDefaultDockingSystemPath("layout1");
            RestoreDockWindowsFromFile(layoutPath, false);
        }
    }

    private void windowLayoutButton1_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout1();
    }

    private void OnLayout2()
    {
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
            var dockManager = NP.Ava.UniDock.DockAttachedProperties.GetTheDockManager(this);
            var layoutPath = GetDefaultDockingSystemPath("layout2");
            RestoreDockWindowsFromFile(layoutPath, false);
        }
    }

    private void windowLayoutButton2_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout2();
    }

    private void OnLayout3()
    {
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
            var dockManager = NP.Ava.UniDock.DockAttachedProperties.GetTheDockManager(this);
            var layoutPath = GetDefaultDockingSystemPath("layout3");
            RestoreDockWindowsFromFile(layoutPath, false);
        }
    }

    private void windowLayoutButton3_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout3();
    }

    private void OnAboutClick()
    {
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
            ShowAboutWindow();
        }
    }

    private void aboutButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnAboutClick();
    }

    private void OnHelpClick()
    {
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
            // A relative help path, opened through GUIUtils with this window passed along.
            var help = "docs/videoscene/index.html";
            GUIUtils.OpenUrl(help, this);
        }
    }

    private void menuButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
            var help = "docs/videoscene/menu/index.html";
            GUIUtils.OpenUrl(help, this);
        }
    }

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnHelpClick();
    }

    private void Save()
    {
        // Only sets the saved flag; nothing is written here.
        saved = true;
    }

    private void headerTabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            // Returns early when the tab control is absent, so the handler does nothing.
            if (headerTabControl is null)
                return;

            var headerIndex = headerTabControl.SelectedIndex;

            // An index of -1 means no header tab is selected, so there is nothing to forward.
            if (headerIndex == -1)
                return;

            var selectedIndex = this.WindowContext.SelectedTabIndex;

            // Matching indices issue nothing: header index 2 with context index 2 returns here
            // without a command.
            if (selectedIndex == headerIndex)
                return;

            this.WindowContext.ExecuteCommand(new SelectHeaderTabAction(headerIndex), true);
        }
    }

    private void showTopPanelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The shared flag is flipped before OnTopPanelShowButtonPressed runs, so that call
            // sees the new value.
            AppContext.IsTopPanelForVideoSceneWindowShown = !AppContext.IsTopPanelForVideoSceneWindowShown;
            OnTopPanelShowButtonPressed();
        }
    }
}
