/*
 * Handles the strip scene window's toolbar buttons and keyboard shortcuts: import and export,
 * adding, deleting, cutting, copying and pasting strip animations, restoring window layouts, about
 * and help, header tab selection and the top panel toggle. Most handlers take the write lock from
 * LockManager.Instance for their whole body and hide the temporary top panel first. Scene edits
 * are not applied directly; they are built as a CompositeCommand and passed to
 * WindowContext.ExecuteCommand, usually led by ChangeIndexCommand(-1) and a CommandTarget for the
 * modify-strip-animation window, with one AnimationChange per selected strip index. The
 * copiedAnimation field is the clipboard: copy and cut fill it, and paste reads it, converting
 * between analog and digital so each target strip gets a matching kind. A key press is checked
 * first against fixed editing shortcuts, then against library animation shortcuts, and only then
 * against selection group shortcuts.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia;
using Avalonia.Media;
using LSS.Data.Scenes.StripScene;
using FenbeRa.Tasks;
using LSSPublic.MainApp.Data.ModelTemplates;
using NP.Ava.UniDock;
using static LSSPublic.SceneWindowUtils;
using static FenbeRa.GUIUtils.GUIUtils;
using static FenbeRa.WindowTabControlUtils;
using static FenbeRa.StripSceneWindowTabUtils;
using static LSSPublic.CentralReactiveCollection;
using static LSS.GUI.StripScenes.StripSceneWindow;
using ReactiveUI;
using FenbeRa;
using FenbeRa.SystemUtils;
using FenbeRa.CustomUserControls.Pseudo2D;
using FenbeRa.WindowContext;
using LSS.GUI.Layout;
using LSS.GUI.LSSMainWindow;
using System.Reactive.Linq;
using Avalonia.Input;
using Avalonia.Input.Platform;
using Avalonia.Markup.Xaml;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Avalonia.Collections;
using Avalonia.Threading;
using LSSPublic;
using FenbeRa.GUIUtils;
using System.Collections.Generic;
using LSS.Data;
using LSS.Data.Template;
using LSS.GUI.LSSMainWindow.ViewModels;
using LSS.GUI.StripScenes.Commands;
using FenbeRa.LSSObject;
using FenbeRa.Signal;
using LSSPublic.LSSData.LSSMove.Workspaces;
using LSSPublic.MainApp.Data.WorkspaceData;
using MsBox.Avalonia.Models;
using Avalonia.Controls.Primitives;
using DynamicData;
using LSS.Data.Scenes.StripScene.Panels;

namespace LSS.GUI.StripScenes;

public partial class StripSceneWindow : LSSWindow
{
    private async void importButton_OnClick(object sender, RoutedEventArgs args)
    {
        await OnImportClickAsync();
    }

    /// <summary>
    /// Asks for an export target through OnExportClickAsync, and a null result ends the method with
    /// no status message at all.
    /// </summary>
    private async void OnExport()
    {
        string? file = await OnExportClickAsync();

        if (file == null)
            return;

        // Posted before the export is awaited, so the status bar shows progress while the export
        // runs.
        OnStatusBarMessageTextRequested(new ObservableResult<string>($"Export to {file} is in progress..."));
        // Exports the edited scene together with the workspace strips and strip types; the lambda
        // posts the success message and runs only if the export utility calls it.
        bool ret = await LSSPublic.LSSDataUtils.ExportStripSceneAndWaitAsync(AppContext.SceneForEdit!, file,
           AppContext.WEStrips, AppContext.WEStripTypes, () =>
           OnStatusBarMessageTextRequested(new ObservableResult<string>($"Exported to {file} successfully")));

        // A false return posts an error message in place of the progress text.
        if (ret == false)
        {
            OnStatusBarMessageTextRequested(new ObservableResult<string>($"Error exporting to {file}"));
        }
    }

    private async void exportButton_OnClick(object sender, RoutedEventArgs args)
    {
       await OnExportClickAsync();
    }

    /// <summary>
    /// Adds an empty animation to the first selected strip only, under the write lock. A digital
    /// strip gets DigitalAnim.GenerateEmptyAnim(); an analog strip gets
    /// AnalogAnim.GenerateEmptyAnim() plus an extra CommandTarget for frame (stripIndex, 0).
    /// </summary>
    private void OnAddAnimation()
    {
        // Declared outside the try so the finally block can release it; the null check covers
        // WriteLock throwing before assignment.
        FenbeRa.SystemUtils.DisposableLock2? @lock = null;
        try
        {
            @lock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

            // Adding is refused while any strip animation is selected; this return still passes
            // through finally and releases the lock.
            if (AppContext.IsAnyStripAnimationSelected)
            {
                return;
            }

            HideTemporaryTopPanel();
            IReadOnlyList<int> selectedStrips = AppContext.SelStripIndexes;
            if (selectedStrips.Count == 0)
            {
                return;
            }
            // Only index 0 of the selection is used, so a selection of [4, 1] adds an animation to
            // strip 4 alone.
            int stripIndex = selectedStrips[0];

            LedStrip strip = AppContext.WEStrips.LEDStrips[stripIndex];
            // The null-forgiving operator assumes a scene is open for editing.
            SceneAddress sceneAddress = AppContext.SceneForEditAddr!;

            if (strip.IsAnalog == false)
            {
                WindowContext!.ExecuteCommand(
                    new CompositeCommand(new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.ModifyStripAnimationWindow),
                    new AnimationChange(new StripPosition(sceneAddress, stripIndex), DigitalAnim.GenerateEmptyAnim(), ""),
                    true, "Add digital animation"), true);
            }
            else
            {
                // The analog branch also targets the strip's first frame, so strip 3 adds a
                // CommandTarget for FrameAddress(3, 0) after the AnimationChange.
                WindowContext!.ExecuteCommand(
                    new CompositeCommand(new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.ModifyStripAnimationWindow),
                    new AnimationChange(new StripPosition(sceneAddress, stripIndex), AnalogAnim.GenerateEmptyAnim(), ""),
                    new CommandTarget(new FrameAddress(stripIndex, 0)),
                    true, "Add analog animation"), true);
            } // if (strip.IsAnalog == false)
        }
        finally
        {
            @lock?.Dispose();
        }
    }

    private void addAnimationButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnAddAnimation();
    }

    /// <summary>
    /// Removes animation(s)
    /// </summary>
    private void OnDelete()
    {
        // When the pointer is over the settings dock window, delete goes to its strip animation
        // control and needs a strip selection; otherwise it removes the scene animations of the
        // selected strips.
        if (stripSceneSettingsDockWindow.UC.IsHovered)
        {
            if (!AppContext.IsSomeStripSelected)
                return;
            stripSceneSettingsDockWindow.UC.stripAnimUC.OnDeleteClick();
        }
        else
        {
            OnDeleteAnimationClick();    
        }
        
    }

    /// <summary>
    /// Removes the animation of every selected strip in one composite command, under the write
    /// lock. Each strip contributes an AnimationChange with null as the new animation, placed at
    /// the address of its existing animation.
    /// </summary>
    private void OnDeleteAnimationClick()
    {
        DisposableLock2? @lock = null;
        try
        {
            @lock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

            // Nothing is removed when no strip animation is selected.
            if (AppContext.IsNoStripAnimationSelected)
            {
                return;
            }

            HideTemporaryTopPanel();

            // A hard cast, so a scene for edit that is not a LedStripScene throws
            // InvalidCastException here.
            LedStripScene scene = (LedStripScene)AppContext.SceneForEdit!;

            if (AppContext.SelStripIndexes.Count == 0)
                return;

            CompositeCommand compositeName = 
                new CompositeCommand();

            foreach (int selStrip in AppContext.SelStripIndexes)
            {
                LedStrip strip = AppContext.WEStrips.LEDStrips[selStrip];
                // The animation is found by the strip's Id, and its workspace address, not the
                // selection index, is where the null change is applied.
                StripAnimation? sceneAnim = scene.FindAnimationByStripId(strip.Id);
                StripPosition animAddress = ApplicationController.GetInstance().Context.Workspace.GetAddressForObject(sceneAnim!);
                compositeName.AddCommand(
                        new AnimationChange(animAddress, null, ""));
            }

            // The per-strip changes stay inside their own composite, which is nested in the outer
            // one after the index change and window target.
            WindowContext!.ExecuteCommand(
                new CompositeCommand(new ChangeIndexCommand(-1),
                new CommandTarget(FrameAddress.ModifyStripAnimationWindow), compositeName, true, "Remove Animation"), true);
        }
        finally
        {
            @lock?.Dispose();
        }
    }

    private void deleteAnimationButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnDeleteAnimationClick();
    }


    /// <summary>
    /// Uses the same hover routing as delete and copy: the settings control handles the cut when
    /// hovered, otherwise the scene animations are cut.
    /// </summary>
    private void OnCut()
    {
        if (stripSceneSettingsDockWindow.UC.IsHovered)
        {
            if (!AppContext.IsSomeStripSelected)
                return;
            stripSceneSettingsDockWindow.UC.stripAnimUC.OnCutClick();
        }
        else
        {
            OnCutAnimationClick();
        }
        
    }

    /// <summary>
    /// Copies the selected animation into copiedAnimation, then removes the animation of every
    /// selected strip exactly as delete does, and refreshes the controls afterwards.
    /// </summary>
    private void OnCutAnimationClick()
    {
        FenbeRa.SystemUtils.DisposableLock2? @lock = null;
        try
        {
            @lock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

            HideTemporaryTopPanel();

            if (AppContext.SelStripAnim == null)
                return;

            // The clone is taken before the removal command runs, so the clipboard still holds the
            // animation once it is gone from the scene.
            copiedAnimation = AppContext.SelStripAnim.Clone();

            LedStripScene scene = (LedStripScene)AppContext.SceneForEdit!;

            // The clipboard is already filled at this point, so with no strips selected a cut
            // behaves as a copy and removes nothing.
            if (AppContext.SelStripIndexes.Count == 0)
                return;

            CompositeCommand compositeName =
                new CompositeCommand();

            foreach (int selStrip in AppContext.SelStripIndexes)
            {
                LedStrip strip = AppContext.WEStrips.LEDStrips[selStrip];
                StripAnimation? sceneAnim = scene.FindAnimationByStripId(strip.Id);
                StripPosition animAddress = ApplicationController.GetInstance().Context.Workspace.GetAddressForObject(sceneAnim!);
                compositeName.AddCommand(
                        new AnimationChange(animAddress, null, ""));
            }

            WindowContext!.ExecuteCommand(
                new CompositeCommand(new ChangeIndexCommand(-1),
                new CommandTarget(FrameAddress.ModifyStripAnimationWindow), compositeName, true, "Cut Animation"), true);

            UpdateControls();
        }
        finally
        {
            @lock?.Dispose();
        }
    }

    /// <summary>
    /// Same hover routing as delete and cut, applied to copying.
    /// </summary>
    private void OnCopy()
    {
        if (stripSceneSettingsDockWindow.UC.IsHovered)
        {
            if (!AppContext.IsSomeStripSelected)
                return;
            stripSceneSettingsDockWindow.UC.stripAnimUC.OnCopyClick();
        }
        else
        {
            OnCopyAnimationClick();          
        }
        
    }

    /// <summary>
    /// Copying only clones the selected animation into copiedAnimation; the scene does not change,
    /// so no command goes through WindowContext.
    /// </summary>
    private void OnCopyAnimationClick()
    {
        // The using declaration releases the lock at the end of the method, early returns
        // included.
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        if (AppContext.SelStripAnim == null)
            return;

        copiedAnimation = AppContext.SelStripAnim.Clone();

        UpdateControls();
    }

    private void copyButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnCopyAnimationClick();
    }

    /// <summary>
    /// Pastes copiedAnimation after reloading the window's workspace and scene from the loaded
    /// workspace's main scene. The using declaration keeps the write lock until the method body
    /// finishes, which is after the short delay.
    /// </summary>
    private async void OnPaste()
    {
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        if (copiedAnimation == null)
            return;

        // Both the workspace and its main scene are assumed present, as the null-forgiving
        // operators show.
        EditorWorkspace = ApplicationController.GetInstance().workspaceLoadViewModel.Context.Workspace;
        SceneForEdit = this.EditorWorkspace!.MainScene!;
        // Yields to the UI loop for a couple of milliseconds before the paste is built.
        await Task.Delay(2);


        // AddAnimationsToStripScene returns at its own first await, so its commands are built
        // after this method has finished and released its lock.
        OnPasteAnimationClick();
    }

    private void OnPasteAnimationClick()
    {
        if (copiedAnimation == null)
            return;
        AddAnimationsToStripScene(copiedAnimation);
    }

    /// <summary>
    /// For each selected strip, builds an AnimationChange that replaces the strip's existing
    /// animation at that animation's workspace address or, when the strip has none, places it at
    /// (scene address, strip index). All changes are executed together in one nested composite.
    /// </summary>
    private async void AddAnimationsToStripScene(StripAnimation animation)
    {
        // A soft cast: when the scene for edit is not a LedStripScene, nothing is pasted.
        LedStripScene? scene = AppContext.SceneForEdit as LedStripScene;
        if (scene == null)
            return;
        var ws = ApplicationController.GetInstance().Context.Workspace;

        // Waits before reading the scene address and the selection.
        await Task.Delay(10);

        SceneAddress sceneAddress = AppContext.SceneForEditAddr!;

        CompositeCommand? compositeName =
            new CompositeCommand();

        foreach (int selStrip in AppContext.SelStripIndexes)
        {
            LedStrip strip = AppContext.WEStrips.LEDStrips[selStrip];

            Console.WriteLine($"Strip index:{selStrip} name: {strip.Name} isAnalog: {strip.IsAnalog}");

            StripAnimation? prevAnimation = 
                scene.FindAnimationByStripId(strip.Id);

            // The lookup here only feeds the console log; the replace-or-create choice is made
            // again further down.
            if (prevAnimation != null)
            {
                var s = ws!.GetAddressForObject(prevAnimation);
                Console.WriteLine($"Prev animation found and addrind {s}");
            }
            else
            {
                Console.WriteLine($"Prev animation not found");
            }

            StripAnimation? animToUse = null;

            //digital to digital and analog to analog
            if (animation.IsDigital == true && strip.IsDigital == true ||
                animation.IsAnalog == true && strip.IsAnalog == true)
            {
                animToUse = animation.Clone();
            }
            else if (animation.IsAnalog == true && strip.IsDigital == true)
            {
                AnalogAnim animAsAnimalog =
                    (AnalogAnim)animation;
                animToUse = animAsAnimalog.ConvertToDigital();
            }
            else if (animation.IsDigital == true && strip.IsAnalog == true)
            {
                DigitalAnim animAsDigital =
                    (DigitalAnim)animation;
                animToUse = animAsDigital.ConvertToAnalog();
            }


            Console.WriteLine("No events for animation");

            // An existing animation is replaced at its own address; otherwise a new position is
            // made from the scene address and the selection index.
            if (prevAnimation != null)
            {
                StripPosition prevAnimationAddr = 
                    ws!.GetAddressForObject(prevAnimation);

                compositeName.AddCommand(
                        new AnimationChange(prevAnimationAddr, animToUse, ""));
            }
            else
            {
                compositeName.AddCommand(
                    new AnimationChange(new StripPosition(sceneAddress, selStrip), animToUse, ""));  
            }
        }

        // Each loop pass adds one change, so the command runs only when at least one strip is
        // selected.
        if (compositeName.Commands.Count > 0)
        {
            WindowContext!.ExecuteCommand(
           new CompositeCommand(new ChangeIndexCommand(-1),
           new CommandTarget(FrameAddress.ModifyStripAnimationWindow),
           compositeName, true, "Paste Animation"), true);
        }

        
    }
    private void pasteButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnPaste();
    }

    /// <summary>
    /// Restores the window layout under the write lock, after hiding the temporary top panel.
    /// </summary>
    private void OnReset()
    {
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        ResetWindowLayout();
    }

    private void resetWindowLayoutButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnReset();
    }

    /// <summary>
    /// Loads the dock layout stored under the default docking path for the name "layout1". The
    /// other three layout methods differ only in the name they pass.
    /// </summary>
    private void OnLayout1()
    {
        string windowLayoutFilePath;
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        var dockMan = DockAttachedProperties.GetTheDockManager(this)!;
        string path1 = GetDefaultDockingSystemPath("layout1");
        windowLayoutFilePath = path1;
        // The window layout file path is passed to RestoreDockWindowsFromFile with false as its
        // second argument.
        RestoreDockWindowsFromFile(windowLayoutFilePath, false);
    }

    private void windowLayoutButton1_OnClick(object sender, RoutedEventArgs args)
    {
        OnLayout1();
    }

    /// <summary>
    /// Same as OnLayout1, using the "layout2" path.
    /// </summary>
    private void OnLayout2()
    {
        string windowLayoutFilePath;
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        var dockMan = DockAttachedProperties.GetTheDockManager(this)!;
        string path2 = GetDefaultDockingSystemPath("layout2");
        windowLayoutFilePath = path2;
        RestoreDockWindowsFromFile(windowLayoutFilePath, false);
    }

    private void windowLayoutButton2_OnClick(object sender, RoutedEventArgs args)
    {
        OnLayout2();
    }

    /// <summary>
    /// Same as OnLayout1, using the "layout3" path.
    /// </summary>
    private void OnLayout3()
    {
        string windowLayoutFilePath;
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        var dockMan = DockAttachedProperties.GetTheDockManager(this)!;
        string path3 = GetDefaultDockingSystemPath("layout3");
        windowLayoutFilePath = path3;
        RestoreDockWindowsFromFile(windowLayoutFilePath, false);
    }

    private void windowLayoutButton3_OnClick(object sender, RoutedEventArgs args)
    {
        OnLayout3();
    }

    /// <summary>
    /// Same as OnLayout1, using the "layout4" path.
    /// </summary>
    private void OnLayout4()
    {
        string windowLayoutFilePath;
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        var dockMan = DockAttachedProperties.GetTheDockManager(this)!;
        string path4 = GetDefaultDockingSystemPath("layout4");
        windowLayoutFilePath = path4;
        RestoreDockWindowsFromFile(windowLayoutFilePath, false);
    }

    private void windowLayoutButton4_OnClick(object sender, RoutedEventArgs args)
    {
        OnLayout4();
    }



    /// <summary>
    /// Shows the about window after hiding the temporary top panel.
    /// </summary>
    private void OnAboutClick()
    {
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        ShowAboutWindow();
    }

    private void aboutButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnAboutClick();
    }

    /// <summary>
    /// Opens the strip scene help page through GUIUtils.OpenUrl, passing this window with the
    /// relative path.
    /// </summary>
    private void OnHelpClick()
    {
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        string docFile = "docs/stripscene/index.html";
        GUIUtils.OpenUrl(docFile, this);
    }

    private void helpButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnHelpClick();
    }

    /// <summary>
    /// Only sets the saved flag; nothing is written to disk here.
    /// </summary>
    private void Save()
    {
        saved = true;
    }

    /// <summary>
    /// Turns a user tab change into a SelectHeaderTabAction command. It returns when the control is
    /// not yet set, when the index is -1 (no selection), or when the index already matches
    /// WindowContext.SelectedTabIndex, so selecting the current tab issues no command.
    /// </summary>
    private void headerTabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        if (headerTabControl == null)
            return;

        int newIndex = headerTabControl.SelectedIndex;

        if (newIndex == -1)
            return;

        int currentIndex = WindowContext.SelectedTabIndex;
        if (currentIndex == newIndex)
            return;

        this.WindowContext!.ExecuteCommand(new SelectHeaderTabAction(newIndex), true);
    }

    /// <summary>
    /// Handles shortcuts under the write lock. Meta counts as Control, so the Command key works on
    /// macOS as well. Keys not handled by the editing shortcuts go on to the library and selection
    /// group lookups.
    /// </summary>
    protected override void OnLSSKeyDown(KeyEventArgs e)
    {
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        Key inputKey;
        bool ctrlDown = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
        bool shiftDown = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
        bool altDown = e.KeyModifiers.HasFlag(KeyModifiers.Alt);
        inputKey = e.Key;
        // Ctrl+S is checked first, so this branch calls OnSave.
        if (ctrlDown && inputKey == Key.S)
        {
            OnSave();
            e.Handled = true;
        }
        else if (ctrlDown && inputKey == Key.Y)
        {
            WindowContext.Redo();
            e.Handled = true;
        }
        else if (ctrlDown && inputKey == Key.Z)
        {
            WindowContext.Undo();
            e.Handled = true;
        }
        else if (ctrlDown && inputKey == Key.S)
        {
            Save();
            e.Handled = true;
        }
        else if (ctrlDown && inputKey == Key.C)
        {
            // When the editor is not hovered and no strip is selected, the method returns with the
            // key unhandled, which also skips the library and group shortcut lookups.
            if (stripSceneEditorDockWindow.UC.IsHovered == false &&
                AppContext.IsSomeStripSelected == false)
                return;
            OnCopy();
            e.Handled = true;
        }
        else if (ctrlDown && inputKey == Key.X)
        {
            if (stripSceneEditorDockWindow.UC.IsHovered == false &&
                AppContext.IsSomeStripSelected == false)
                return;
            OnCut();
            e.Handled = true;
        }
        else if (ctrlDown && inputKey == Key.V)
        {
            if (stripSceneEditorDockWindow.UC.IsHovered == false &&
                 AppContext.IsSomeStripSelected == false)
                return;
            OnPaste();
            e.Handled = true;
        }
        else if (inputKey == Key.Delete)
        {
            if (stripSceneEditorDockWindow.UC.IsHovered == false &&
                AppContext.IsSomeStripSelected == false)
                return;
            OnDelete();
            e.Handled = true;
        }

        // Only keys not consumed above reach the shortcut tables.
        if (e.Handled)
            return;

        // Looks up a library animation bound to this key and modifier combination.
        LibraryAnimation? sc =
            AppContext.Library.GetShortcutInfo(inputKey, ctrlDown, shiftDown, altDown);

        if (sc != null)
        {
            StripCollection strips =
                    AppContext.WEStrips;

            SceneAddress sceneAddress = AppContext.SceneForEditAddr!;

            IReadOnlyList<int> selStrips = AppContext.SelStripIndexes;

            if (selStrips.Count == 0)
                return;

            // Unlike paste, the index change and window target are built into the same composite
            // that receives the per-strip changes.
            CompositeCommand compositeName =
                new CompositeCommand(new ChangeIndexCommand(-1),
                new CommandTarget(FrameAddress.ModifyStripAnimationWindow), true, "Add animation for strip");

            foreach (int stripIndex in AppContext.SelStripIndexes)
            {
                LedStrip strip = strips.LEDStrips[stripIndex];
                StripAnimation animation = sc.Animation;
                StripAnimation? animToUse = null;

                // A digital library animation is skipped on analog strips, so those strips get no
                // change.
                if (animation.IsDigital == true && strip.IsAnalog == true)
                    continue;
                // An analog animation is converted for digital strips; every other combination
                // gets a clone.
                if (animation.IsAnalog == true && strip.IsDigital == true)
                {
                    AnalogAnim animAsAnimalog =
                        (AnalogAnim)animation;
                    animToUse = animAsAnimalog.ConvertToDigital();
                }
                else
                {
                    animToUse = animation.Clone();
                }

                compositeName.Commands.Add(
                    new AnimationChange(new StripPosition(sceneAddress, stripIndex), animToUse, ""));
            }

            if (compositeName.Commands.Count > 0)
            {
                WindowContext!.ExecuteCommand(compositeName, true);
            }
        }
        else
        {
            // Checked only when no library animation is bound to the key.
            SelectionGroup? group =
                AppContext.WESelectionGroups.GetGroupByShortcut(inputKey, ctrlDown, shiftDown, altDown);

            if (group != null)
            {
                int groupIndex =
                    AppContext.WESelectionGroups.Groups.IndexOf(group);

                // Clears the current selection, selects the group, then adds one AddStripOperation
                // per strip in the group.
                CompositeCommand comp = new CompositeCommand(new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.ModifyStripAnimationWindow),
                    new ClearSelectionCommand(),
                    new SelectSelectionGroupAction(groupIndex), true,
                    "Select selection group");

                foreach (int stripId in group.StripIDs)
                {
                    LedStrip? strip = AppContext.WEStrips.GetLEDStrip(stripId);
                    // Group members are stored as strip IDs and mapped to their positions in
                    // LEDStrips for the add operations.
                    int index = AppContext.WEStrips.LEDStrips.IndexOf(strip);
                    comp.AddCommand(
                        new AddStripOperation(index));
                }

                // This call passes false as the second argument, where the animation edits above
                // pass true.
                this.WindowContext.ExecuteCommand(comp, false);
            }
        }
    }

    private void showTopPanelButton_OnClick(object sender, RoutedEventArgs args)
    {
        using var _ = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();

        // Flips the shown flag before notifying, so the handler sees the new state.
        AppContext.IsTopPanelForStripSceneWindowShown =
            !AppContext.IsTopPanelForStripSceneWindowShown;

        OnTopPanelShowButtonPressed();
    }
}
