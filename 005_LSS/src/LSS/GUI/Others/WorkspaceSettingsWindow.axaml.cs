/*
 * A modal dialog for editing workspace view settings. Reset loads the defaults from ViewSettings
 * into the controls. OK copies the control values into AppContext.WESettings while holding the
 * write lock, marks the main window as changed, and queues a SettingsChangeNotice only when the
 * scene size or the preview opacity changed. Cancel closes without writing anything.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using LSS.GUI.MainWindow;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;

namespace LSS.GUI.Others;

public partial class WorkspaceSettingsWindow : LSSWindow
{
    public WorkspaceSettingsWindow()
    {
        Init();
        InitializeComponent();
    }

    public override bool AllowSavingWindowsGeometries => false;
    public override RootDockGroup RootDockGroup => null;

    protected override Task<bool> OnClosing()
    {
        return Task.FromResult(true);
    }

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var autolock = LockManager.Instance.WriteLock();

        GUIUtils.OpenUrl("docs/misc/workspacesettings/index.html", this);
    }

    private void resetButton_OnClick(object? sender, RoutedEventArgs e)
    {
        using var autolock = LockManager.Instance.WriteLock();

        // Reset changes only the controls, and nothing is stored until OK is pressed.
        saveWindowPositionCheckbox.IsChecked = ViewSettings.DefaultSaveWindowPosition;
        sceneWidthNumberUpDown.Value = ViewSettings.DefaultSceneWidth;
        sceneHeightNumberUpDown.Value = ViewSettings.DefaultSceneHeight;
        lineHeightNumberUpDown.Value = ViewSettings.DefaultTrackHeight;
        displayBlackDotsCheckbox.IsChecked = ViewSettings.DefaultDisplayBlackDots;
        // The opacity is stored as a fraction but shown as a percentage, so a default of 0.5
        // appears as 50.
        videoScenePreviewNumberUpDown.Value = (decimal)(ViewSettings.DefaultPreviewOpacity * 100f);
    }

    private void okButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var reloadScene = false;
            // The null-forgiving reads expect every control to hold a value, because an empty one
            // would throw here.
            var saveWindowPosition = saveWindowPositionCheckbox.IsChecked!.Value;
            // The cast truncates any fractional part, so 1280.7 becomes 1280.
            var sceneWidth = (int)sceneWidthNumberUpDown.Value!.Value;
            var sceneHeight = (int)sceneHeightNumberUpDown.Value!.Value;
            var lineHeight = (int)lineHeightNumberUpDown.Value!.Value;
            var displayBlackDots = displayBlackDotsCheckbox.IsChecked!.Value;
            // This turns the percentage back into a fraction, so 50 becomes 0.5.
            var videoScenePreviewOpacity = (float)videoScenePreviewNumberUpDown.Value!.Value / 100;

            var wesettings = AppContext.WESettings;

            wesettings.SaveWindowPosition = saveWindowPosition;

            // Only width, height and opacity changes set reloadScene, while track height and black
            // dots are written without a reload.
            if (wesettings.SceneWidth != sceneWidth)
            {
                wesettings.SceneWidth = sceneWidth;
                reloadScene = true;
            }

            if (wesettings.SceneHeight != sceneHeight)
            {
                wesettings.SceneHeight = sceneHeight;
                reloadScene = true;
            }

            wesettings.TrackHeight = lineHeight;

            if (wesettings.VideoScenePreviewOpacity != videoScenePreviewOpacity)
            {
                wesettings.VideoScenePreviewOpacity = videoScenePreviewOpacity;
                reloadScene = true;
            }

            wesettings.DisplayBlackDots = displayBlackDots;

            var owner = ApplicationController.GetInstance().Context.MainOpenedWindow;

            // The geometry is taken from the main window, not from this dialog, at the moment OK
            // is pressed.
            if (wesettings.SaveWindowPosition)
            {
                owner.RememberOrigPositionAndSize();
                wesettings.WindowPosition = new Point(owner.Position.X, owner.Position.Y);
                wesettings.WindowSize = owner.ClientSize;
            }

            // The workspace is flagged as changed even when no value differs.
            owner.WindowContext.ChangesDetected = true;

            if (reloadScene)
                ApplicationController.GetInstance().TaskMachine.AddTask(new SettingsChangeNotice());
        }

        // The dialog closes only after the lock is released.
        Close();
    }

    private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        Close();
    }
}
