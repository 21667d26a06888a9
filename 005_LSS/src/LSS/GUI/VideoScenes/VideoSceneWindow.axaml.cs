/*
 * Handles the video scene window's button clicks and header tab changes. Most handlers hold the
 * LockManager write lock for their whole body and first hide the temporary top panel. They then
 * restore a named docking layout from file, open a help page or the about window, toggle the top
 * panel flag, or forward a tab choice as a command. The three layout handlers differ only in the
 * name passed to GetDefaultDockingSystemPath.
 */
using System;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;
using NP.Ava.Visuals.Behaviors;

namespace LSS.GUI.VideoScenes;

public partial class VideoSceneWindow : LSSWindow
{
    void resetWindowLayoutButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnReset();
    }

    void OnLayout1()
    {
        // The lock is released only when the method returns, so hiding the panel and restoring the
        // layout run under one lock.
        using var _ = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        var manager = NP.Ava.UniDock.DockAttachedProperties.GetTheDockManager(this);
        var path = GetDefaultDockingSystemPath("layout1");

        RestoreDockWindowsFromFile(path, false);
    }


    void windowLayoutButton1_OnClick(object sender, RoutedEventArgs args)
    {
        OnLayout1();
    }

    void OnLayout2()
    {
        using var _ = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();
    
        var manager = NP.Ava.UniDock.DockAttachedProperties.GetTheDockManager(this);
        var path = GetDefaultDockingSystemPath("layout2");

        RestoreDockWindowsFromFile(path, false);
    }

    void windowLayoutButton2_OnClick(object sender, RoutedEventArgs args)
    {
        OnLayout2();
    }

    void OnLayout3()
    {
        using var _ = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();
    
        var manager = NP.Ava.UniDock.DockAttachedProperties.GetTheDockManager(this);
        var path = GetDefaultDockingSystemPath("layout3");

        RestoreDockWindowsFromFile(path, false);
    }

    void windowLayoutButton3_OnClick(object sender, RoutedEventArgs args)
    {
        OnLayout3();
    }

    void OnAboutClick()
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        this.ShowAboutWindow();
    }

    void aboutButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnAboutClick();
    }

    void OnHelpClick()
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        // The help and menu buttons open different pages under the same relative docs folder.
        string url = "docs/videoscene/index.html";
        GUIUtils.OpenUrl(url, this);
    }

    void menuButton_OnClick(object sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        string url = "docs/videoscene/menu/index.html";
        GUIUtils.OpenUrl(url, this);
    }

    void helpButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnHelpClick();
    }

    /// <summary>
    /// Only raises the saved flag; nothing is written here.
    /// </summary>
    void Save()
    {
        saved = true;
    }

    void headerTabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();
    
        // Returns early while headerTabControl is not set.
        if (headerTabControl == null)
            return;

        int selectedIndex = headerTabControl.SelectedIndex;

        // An index of -1 means no tab is selected, so there is nothing to forward.
        if (selectedIndex == -1)
            return;

        int windowSelectedTabIndex = this.WindowContext.SelectedTabIndex;

        // Skips a selection that already matches the window context, say both at 2, so no command
        // is issued.
        if (windowSelectedTabIndex == selectedIndex)
            return;

        this.WindowContext.ExecuteCommand(
            new SelectHeaderTabAction(selectedIndex),
            true);
    }

    void showTopPanelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();

        // The shared flag is flipped before the notification, so OnTopPanelShowButtonPressed sees
        // the new value.
        AppContext.IsTopPanelForVideoSceneWindowShown = 
           !AppContext.IsTopPanelForVideoSceneWindowShown;

        this.OnTopPanelShowButtonPressed();
    }

}
