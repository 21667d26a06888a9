/*
 * Handles the main window's toolbar and menu actions: removing unused scenes, editing the
 * background, switching dock layouts, full screen and edit mode, and opening the about, help and
 * feedback views. Each button handler delegates to an On…Click method, and most of those hold the
 * LockManager write lock for the whole action and hide the temporary top panel first. It also
 * throttles preview redraws with a stopwatch and a System.Timers timer whose callback posts the
 * redraw back through UiDispatcher. It pushes scene changes out to the bank preview and the show
 * timelines, and builds "Bank N", "Show N" and scene names from the largest trailing number
 * already in use.
 */
using System.Timers;
using Avalonia.Controls.Primitives;
using LSS.Data;
using FenbeRa.SystemUtils;
using MsBox.Avalonia.Enums;

namespace LSS.GUI.MainWindow;

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Styling;
using FenbeRa.GUIUtils;
using MsBox.Avalonia;
using NP.Ava.UniDock;

public partial class MainWindow : LSSWindow
{
    #region Event Handlers

    /// <summary>
    /// Gathers undoable steps into one CompositeCommand run under the SceneSelector, so the whole
    /// cleanup runs through ExecuteCommand as a single action labelled "Remove unused scenes".
    /// </summary>
    private void OnRemoveUnusedScenesButtonClick()
    {
        // The using declaration keeps the write lock held until the method returns, after
        // ExecuteCommand has run.
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        // Mapping: for each bank (in order) store a list of scene indices (in descending order)
        var sceneRanges = new List<SceneAddress>();
        var banks = AppContext.WEBanks.Banks;

        for (int bankIndex = 0; bankIndex < banks.Count; bankIndex++)
        {
            SceneBank bank = banks[bankIndex];

            // Each bank's scenes are added from the last index down to 0, so within a bank the
            // list runs in descending index order.
            for (int sceneIndex = bank.Scenes.Count - 1; sceneIndex >= 0; sceneIndex--)
            {
                sceneRanges.Add(new SceneAddress(sceneIndex, bankIndex));
            }
        }

        // Drop scenes used by shows.
        var shows = AppContext.WEShows.Shows;

        foreach (Show show in shows)
        {
            foreach (TimelineEvent drawItem in show.Timeline.GetClips())
            {
                if (drawItem.Effect is SceneEffect sceneEffect)
                {
                    var sceneAddress = sceneEffect.SceneAddress;

                    // The index moves forward only when nothing was removed, so every duplicate
                    // entry matching the address is dropped, not just the first.
                    for (int bankIndex = 0; bankIndex < sceneRanges.Count;)
                    {
                        if (sceneAddress == sceneRanges[bankIndex])
                        {
                            sceneRanges.RemoveAt(bankIndex);
                        }
                        else
                        {
                            bankIndex++;
                        }
                    }
                }
            }
        }

        // Shift amounts are worked out here, before the remove command is added, so they count
        // against scene positions as they are before removal.
        var compoundMessage = new CompositeCommand();

        // Shift the scene indexes used by shows.
        foreach (Show show in shows)
        {
            var replacements = new Dictionary<int, int>();

            for (int i = 0; i < show.Timeline.GetClips().Count; i++)
            {
                TimelineEvent item = show.Timeline.GetClips()[i];

                if (item.Effect is SceneEffect sceneEffect)
                {
                    var scene = sceneEffect.SceneAddress;

                    // Counts the unused scenes below this clip's scene in the same bank. For
                    // example, if slots 1 and 3 of bank 0 are unused and a clip points at slot 4,
                    // unusedBefore is 2, and replacements maps the clip's index to 2.
                    int unusedBefore = 0;

                    foreach (var unusedAddr in sceneRanges)
                    {
                        if (unusedAddr.BankSlot == scene.BankSlot && unusedAddr.SceneSlot < scene.SceneSlot)
                        {
                            unusedBefore++;
                        }
                    }

                    if (unusedBefore > 0)
                    {
                        replacements.Add(i, unusedBefore);
                    }
                }
            }

            // A show gets a DecreaseSceneIndexesAction only if at least one of its clips needs
            // shifting. The selection comes from TryGetSelection, and its return value is not
            // checked.
            if (replacements.Count > 0)
            {
                ShowSelection objectId = ShowSelection.Empty;
                Timeline.TryGetSelection(out objectId, show.Timeline);

                compoundMessage.AddCommand(new DecreaseSceneIndexesAction(objectId, replacements));
            }
        }

        // Delete all unused scenes
        compoundMessage.AddCommand(CommandFactory.CreateRemoveScenesCommand(sceneRanges));

        // One SceneIndexCommand is added for every removed address, after the bulk remove command.
        foreach (var sceneAddress in sceneRanges)
        {
            compoundMessage.AddCommand(new SceneIndexCommand(sceneAddress));
        }

        this.WindowContext.ExecuteCommand(new CompositeCommand(
            new SceneSelector(-1, 0, false, true, false),
            compoundMessage, true, "Remove unused scenes"), true);
    }

    private void removeUnusedScenesButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnRemoveUnusedScenesButtonClick();
    }

    private void OnBackgroundClick()
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        // Opens the background layer in a multi-scene dialog, then marks the workspace as changed.
        var backgroundWindow = new MultiScenes.MultiSceneWindow(AppContext.WELayers.Background, "Background");
        backgroundWindow.OpenDialog(this);
        this.WindowContext.ChangesDetected = true;
    }

    private void backgroundButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnBackgroundClick();
    }

    private void OnResetClick()
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        this.ResetWindowLayout();
    }

    private void resetWindowLayoutButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnResetClick();
    }

    private void OnLayout1Click()
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        var controller = DockAttachedProperties.GetTheDockManager(this);
        // The layout file comes from the default docking path with the "layout1" sub-name. The
        // other two layout handlers differ only in that sub-name.
        string? layoutFileFullPath = GetDefaultDockingSystemPath(subName: "layout1");

        RestoreDockWindowsFromFile(layoutFileFullPath);
    }

    private void windowLayoutButton1_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout1Click();
    }

    private void OnLayout2Click()
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        var controller = DockAttachedProperties.GetTheDockManager(this);
        string? layoutFileFullPath = GetDefaultDockingSystemPath(subName: "layout2");

        RestoreDockWindowsFromFile(layoutFileFullPath);
    }

    private void windowLayoutButton2_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout2Click();
    }

    private void OnLayout3Click()
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        var controller = DockAttachedProperties.GetTheDockManager(this);
        string? layoutFileFullPath = GetDefaultDockingSystemPath(subName: "layout3");

        RestoreDockWindowsFromFile(layoutFileFullPath);
    }

    private void windowLayoutButton3_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout3Click();
    }

    /// <summary>
    /// Called when the layout changes. It refreshes the controls and then sets whether the default
    /// rendering context is frozen from whether the video preview dock window is open.
    /// </summary>
    protected override void OnLayoutChanged()
    {
        using var _ = LockManager.Instance.WriteLock();

        UpdateControls();

        // Changes a clone and assigns it back as DefaultRC, rather than changing the current
        // shared instance in place.
        var renderingContext = AppContext.RenderingMachine.DefaultRC.Clone();

        renderingContext.IsFrozen = videoPreviewDockWindow?.IsOpened ?? false;

        AppContext.RenderingMachine.DefaultRC = renderingContext;
    }

    private async void fullscreenButton_OnClick(object? sender, RoutedEventArgs args)
    {
        try
        {
            // From full screen the window returns to Normal and the top bars come back. From any
            // other state, Maximized included, it goes to full screen and the bars are hidden.
            switch (AppContext.LSVWindow.WindowState)
            {
                case WindowState.FullScreen:
                    AppContext.IsMainTopBarsVisible = true;
                    AppContext.LSVWindow.WindowState = WindowState.Normal;
                    break;
                case WindowState.Maximized:
                    AppContext.IsMainTopBarsVisible = false;
                    AppContext.LSVWindow.WindowState = WindowState.FullScreen;
                    break;
                default:
                    AppContext.IsMainTopBarsVisible = false;
                    AppContext.LSVWindow.WindowState = WindowState.FullScreen;
                    break;
            }
        }
        catch (Exception ex)
        {
            // An exception from changing the window state is shown in a dialog. The handler is
            // async void, so nothing above it could catch it.
            await DisplayExceptionDialog(exception: ex);
        }
    }

    private void ToggleEditMode()
    {
        using var _ = LockManager.Instance.WriteLock();

        // Leaving edit mode hides the top bars, shows the grid and renders a new preview for every
        // show, clearing any cached preview image first.
        if (AppContext.EditMode)
        {
            AppContext.EditMode = false;
            AppContext.IsMainTopBarsVisible = false;
            AppContext.ShowsGrid = true;

            foreach (Show show in AppContext.WEShows.Shows)
            {
                if (show.PreviewImage != null)
                {
                    show.ClearPreviewImage();
                }

                show.RenderPreview(true);
            }
        }
        else
        {
            AppContext.EditMode = true;
            AppContext.IsMainTopBarsVisible = true;
            AppContext.ShowsGrid = false;

            // Entering edit mode refreshes the shows panel's controls, if that dock window exists.
            if (this.showsDockWindow != null)
            {
                this.showsDockWindow.ShowsUC.UpdateControls();
            }
        }
    }

    private async void editModeButton_OnClick(object? sender, RoutedEventArgs args)
    {
        try
        {
            // Every branch turns edit mode off and then sets the window state and top bars the
            // same way fullscreenButton_OnClick does.
            switch (AppContext.LSVWindow.WindowState)
            {
                case WindowState.FullScreen:
                    AppContext.EditMode = false;
                    AppContext.IsMainTopBarsVisible = true;
                    AppContext.LSVWindow.WindowState = WindowState.Normal;
                    break;
                case WindowState.Maximized:
                    AppContext.EditMode = false;
                    AppContext.IsMainTopBarsVisible = false;
                    AppContext.LSVWindow.WindowState = WindowState.FullScreen;
                    break;
                default:
                    AppContext.EditMode = false;
                    AppContext.IsMainTopBarsVisible = false;
                    AppContext.LSVWindow.WindowState = WindowState.FullScreen;
                    break;
            }
        }
        catch (Exception ex)
        {
            await DisplayExceptionDialog(exception: ex);
        }
    }

    private void OnAboutClick()
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        this.ShowAboutWindow();
    }

    private void aboutButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnAboutClick();
    }

    private void OnHelpClick()
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        const string aboutUrl = @"index.html";

        // Opens the relative page "index.html" through GUIUtils.OpenUrl, with this window passed
        // along.
        GUIUtils.OpenUrl(aboutUrl, this);
    }

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnHelpClick();
    }

    private void OnFeedbackClick()
    {
        using var _ = LockManager.Instance.WriteLock();

        this.HideTemporaryTopPanel();

        this.ShowFeedbackWindow();
    }

    private void feedbackButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnFeedbackClick();
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Redraws only the active timeline, and only if it exists and is visible.
    /// </summary>
    public void RedrawTimeline()
    {
        TimelineUC? activeTimeline = this.MainWindowModel.ActiveTimelineUC;

        if (activeTimeline != null && activeTimeline.IsVisible)
        {
            activeTimeline.Redraw();
        }
    }

    /// <summary>
    /// Throttles redraws. The first call starts the stopwatch. Calls that arrive less than
    /// redrawPreviewMinDelay milliseconds after the last restart return without drawing. Otherwise
    /// the visible previews are redrawn at once and the stopwatch restarts.
    /// </summary>
    public void RedrawPreviews() // for PreviewUC & VideoPreviewUC
    {
        if (redrawPreviewStopwatch.IsRunning == false)
        {
            redrawPreviewStopwatch.Start();
        }

        if (redrawPreviewStopwatch.ElapsedMilliseconds < redrawPreviewMinDelay)
        {
            return;
        }

        // The timer is stopped before the immediate redraw. Starting it again at the end lets its
        // callback do one more redraw after its interval, which picks up changes from calls that
        // were dropped.
        redrawPreviewTimer.Stop();
        redrawPreviewStopwatch.Restart();

        if (this.PreviewUC != null && this.PreviewUC.IsVisible)
        {
            this.PreviewUC.Redraw();
        }

        if (this.VideoPreviewUC != null && this.VideoPreviewUC.IsVisible)
        {
            this.VideoPreviewUC.Redraw();
        }

        if (redrawPreviewTimer != null)
        {
            redrawPreviewTimer = new Timer();
            redrawPreviewTimer.Interval = 100;

            redrawPreviewTimer.Elapsed += redrawPreviewTimer_Elapsed;
        }

        redrawPreviewTimer.Start();
    }

    #endregion

     #region Private Methods

    #region Timer Call-backs

    /// <summary>
    /// Runs on a timer thread, so the work is posted through UiDispatcher.PostWrite and reaches the
    /// window through ApplicationController rather than through this.
    /// </summary>
    private static void redrawPreviewTimer_Elapsed(object sender, ElapsedEventArgs e)
    {
        UiDispatcher.PostWrite((object state) =>
        {
            var mainWindow = ApplicationController.GetInstance().Context.MainWindow;
            if (mainWindow == null)
            {
                return;
            }

            // Stops the timer so that only one trailing redraw happens for each start.
            mainWindow.redrawPreviewTimer.Stop();

            if (mainWindow.PreviewUC != null && mainWindow.PreviewUC.IsVisible)
            {
                mainWindow.PreviewUC.Redraw();
            }

            if (mainWindow.VideoPreviewUC != null && mainWindow.VideoPreviewUC.IsVisible)
            {
                mainWindow.VideoPreviewUC.Redraw();
            }
        }, null);
    }

    #endregion

    /// <summary>
    /// Brings the changed scene's previews up to date. It clears and rebuilds the scene's own
    /// preview when the banks view exists, and when the shows view exists it resets the preview of
    /// each timeline clip that shows this scene and then redraws that timeline.
    /// </summary>
    public override void OnScenePreview(SceneAddress sceneAddr)
    {
        var scene = AppContext.Workspace.FindSceneByAddress(sceneAddr);

        if (this.BanksUC != null)
        {
            var banks = AppContext.Workspace.WEBanks.Banks;
            var bank = banks[sceneAddr.BankSlot];
            var renderScene = bank.Scenes[sceneAddr.SceneIndex];

            if (renderScene.PreviewImage != null)
            {
                renderScene.ClearPreviews();
            }

            renderScene.UpdateScenePreview(true);
        }

        if (this.ShowsUC != null)
        {
            var shows = AppContext.Workspace.WEShows.Shows;

            foreach (var m in shows)
            {
                TimelineUC? uc = AppContext.GetTimelineUCByTimeline(m.Timeline);
                if (uc != null)
                {
                    foreach (var item in m.Timeline.GetClips())
                    {
                        if (item.Effect is SceneEffect effect)
                        {
                            // Compares references, so only clips holding the exact scene object
                            // found by FindSceneByAddress are reset.
                            if ((object)effect.Scene == scene)
                            {
                                uc.ResetPreview(item);
                            }
                        }
                    }

                    uc.Redraw();
                }
            }
        }
    }

    /// <summary>
    /// Wraps the change as a ChangeSceneAction described as "Change &lt;new name&gt;" and runs it
    /// through the application controller.
    /// </summary>
    public override void OnSceneChanged(SceneAddress sceneAddr, SceneItem origScene, SceneItem newScene)
    {
        var delta = new ChangeSceneAction(
            sceneAddr,
            origScene, newScene,
            false,
            description: string.Format("Change {0}", newScene.Name));

        var w = ApplicationController.GetInstance();
        w.ExecuteSimpleCommand(delta, true);
    }

    /// <summary>
    /// Takes the largest trailing number among bank names that start with "Bank" in any letter
    /// case, and adds one. For example, "Bank 3", "Bank 7" and "Main 9" give "Bank 8". With no
    /// matching names the result is "Bank 1".
    /// </summary>
    public string GenerateUniqueBankName()
    {
        int bankIndex = 0;

        foreach (var bank in AppContext.WEBanks.Banks)
        {
            if (Regex.IsMatch(bank.Name, @"^Bank", RegexOptions.IgnoreCase)  == false)
            {
                continue;
            }

            int? number = GetSuffixNumber(bank.Name);
            if (number != null && bankIndex < number)
            {
                bankIndex = number.Value;
            }
        }

        return $"Bank {bankIndex + 1}";
    }

    /// <summary>
    /// Looks only at the selected bank. Numbers are shared across Scene, Strip scene, Video scene
    /// and Multi scene names, so "Scene 2" and "Video scene 5" with the prefix "Scene " give "Scene
    /// 6". The prefix is joined to the number as it stands, with no space added.
    /// </summary>
    public string GenerateUniqueSceneName(string preffixName)
    {
        int sceneIndex = 0;

        foreach (var scene in AppContext.SelectedBank.Scenes)
        {
            if (Regex.IsMatch(scene.Name, @"^(Scene|Strip scene|Video scene|Multi scene)", RegexOptions.IgnoreCase) == false)
            {
                continue;
            }

            int? number = GetSuffixNumber(scene.Name);
            if (number != null && sceneIndex < number)
            {
                sceneIndex = number.Value;
            }
        }

        return $"{preffixName}{sceneIndex + 1}";
    }

    /// <summary>
    /// Works like GenerateUniqueBankName, but over show names that start with "Show".
    /// </summary>
    public string GenerateUniqueShowName()
    {
        int showIndex = 0;

        foreach (var show in AppContext.WEShows.Shows)
        {
            if (Regex.IsMatch(show.Name, @"^Show", RegexOptions.IgnoreCase) == false)
            {
                continue;
            }

            int? number = GetSuffixNumber(show.Name);
            if (number != null && showIndex < number)
            {
                showIndex = number.Value;
            }
        }

        return $"Show {showIndex + 1}";
    }

    /// <summary>
    /// Returns the run of digits at the end of the string, or null when the string is null or
    /// empty, has no trailing digits, or the digits overflow Int32. For example, "Bank 12" gives 12
    /// and "Bank 12a" gives null.
    /// </summary>
    private static int? GetSuffixNumber(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return null;
        }

        Match match = Regex.Match(input, @"(\d+)$");

        if (match.Success)
        {
            if (Int32.TryParse(match.Value, out int number))
            {
                return number;
            }
        }

        return null;
    }

    private async Task<ButtonResult> ShowQuestionDialogToSave()
    {
        // Asks whether to save, with the buttons labelled Save, Don't Save and Cancel, and returns
        // the button the user picked.
        var buttonResult = await DialogHelper.DisplayMessageBox(
            this,
            "Question",
            "Save workspace ?",
            ButtonEnum.YesNoCancel,
            new[] { "Save", "Don't Save", "Cancel" },
            2);

        return buttonResult;
    }

    /// <summary>
    /// Shows the overlay while a dialog window is open over the main window.
    /// OnActivateByClosingDialogWindow hides it again.
    /// </summary>
    public override void OnUnactivateByOpeningDialogWindow()
    {
        this.inactiveOverlay.IsVisible = true;
    }

    public override void OnActivateByClosingDialogWindow()
    {
        this.inactiveOverlay.IsVisible = false;
    }

    #endregion
}
