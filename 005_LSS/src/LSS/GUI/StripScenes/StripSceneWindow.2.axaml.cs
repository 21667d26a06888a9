/*
 * Handles the strip scene editor window's keyboard shortcuts and toolbar buttons: saving, undo and
 * redo, an animation clipboard, deleting, importing and exporting animations as .ptscene files,
 * dock layouts, help, about and header tabs. Most handlers take the global write lock from
 * LockManager before touching AppContext, so reads and edits of the edited scene don't overlap
 * other work. Edits are built as MultiCommand2 batches, usually opened by clearing the selected
 * animation point (-1) and frame (Unassigned), and run through WindowContext.ExecuteCommand so
 * each batch is one command. Copy and cut store a clone in the copiedAnimation field, and paste
 * clones that clone again before adding it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Themes.Fluent;
using Avalonia.VisualTree;
using DynamicData;
using LSS.Data.Scenes.StripScene;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;
using NP.Utilities;
using Newtonsoft.Json;
using Spectra;

namespace LSS.GUI.StripScenes;

public partial class StripSceneWindow : LSSWindow
{
    /// <summary>
    /// The whole handler runs under the write lock. Fixed shortcuts are checked first, then
    /// animation library shortcuts, then selection group shortcuts; the first match handles the
    /// key.
    /// </summary>
    protected override void OnLSSKeyDown(KeyEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();
        
        // Either Control or Meta counts as the Ctrl modifier for every shortcut below.
        var ctrl = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
        var shift = e.KeyModifiers.HasFlag(KeyModifiers.Shift);
        var alt = e.KeyModifiers.HasFlag(KeyModifiers.Alt);
        var key = e.Key;

        // Ctrl+S is matched here first, so it calls OnSave.
        if (ctrl && key == Key.S)
        {
            OnSave();
            e.Handled = true;
            return;
        }

        if (ctrl && key == Key.Y)
        {
            WindowContext.Redo();
            e.Handled = true;
            return;
        }

        if (ctrl && key == Key.Z)
        {
            WindowContext.Undo();
            e.Handled = true;
            return;
        }

        if (ctrl && key == Key.S)
        {
            Save();
            e.Handled = true;
            return;
        }

        // Clipboard and delete keys act only when the editor pane is hovered or some strip is
        // selected; otherwise the method returns with e.Handled left false.
        if (ctrl && key == Key.C)
        {
            if (!stripSceneEditorDockWindow.UC.IsHovered && !AppContext.IsSomeStripSelected) return;

            OnCopy();
            e.Handled = true;
            return;
        }

        if (ctrl && key == Key.X)
        {
            if (!stripSceneEditorDockWindow.UC.IsHovered && !AppContext.IsSomeStripSelected) return;

            OnCut();
            e.Handled = true;
            return;
        }

        if (ctrl && key == Key.V)
        {
            if (!stripSceneEditorDockWindow.UC.IsHovered && !AppContext.IsSomeStripSelected) return;

            OnPaste();
            e.Handled = true;
            return;
        }

        if (key == Key.Delete)
        {
            if (!stripSceneEditorDockWindow.UC.IsHovered && !AppContext.IsSomeStripSelected) return;

            OnDelete();
            e.Handled = true;
            return;
        }

        // Match returns the library entry whose shortcut fits this key and these modifiers, or
        // null when none does.
        var result = AppContext.Library.Match(key, ctrl, shift, alt);

        if (result != null)
        {
            var strips = AppContext.WEStrips;
            var sceneAddr = AppContext.SceneForEditAddr;
            
            var selStrips = AppContext.SelStripIndexes;

            // With no selected strips there is nothing to apply the animation to, and the key
            // stays unhandled.
            if (selStrips.Count == 0) return;
            
            var cmd = new MultiCommand2(
                new SelectAnimPointAction(-1),
                new SelectAnimFrameAction(StripFrameKey.Unassigned),
                true,
                $"Add animation for strip");


            // Each selected strip gets its own animation instance, so later edits to one strip
            // don't touch another.
            foreach (var stripInd in AppContext.SelStripIndexes)
            {
                var strip = strips.LEDStrips[stripInd];
                var anim = result.Animation;
                
                StripAnimation copy = null;

                // Digital animations can't go on analog strips, so those strips are skipped.
                // Example: with one analog and one digital strip selected and a digital library
                // animation, only the digital strip gets a command.
                if (anim.IsDigital && strip.IsAnalog)
                    continue;

                // Analog animations placed on digital strips are converted first; every other case
                // clones the library animation.
                if (anim.IsAnalog && strip.IsDigital)
                {
                    var casted = anim as AnalogAnim;
                    copy = casted.ConvertToDigital();
                }
                else
                    copy = anim.Clone();

                cmd.Commands.Add(new ChangeStripSceneAnimAction(
                    new StripAddress(sceneAddr, stripInd),
                    copy, ""));

            }

            // When every selected strip was skipped, only the two selection-clearing actions are
            // in the batch, so nothing is executed.
            if (cmd.Commands.Count != 0)
                WindowContext.ExecuteCommand(cmd, true);

            return;
        }

        var result1 = AppContext.WESelectionGroups.GetGroupByShortcut(
            key, ctrl, shift, alt);

        if (result1 != null)
        {
            // The group's position in Groups is what GroupSelectAction records.
            var idx = AppContext.WESelectionGroups.Groups.IndexOf(result1);

            // The batch unselects all strips before selecting the group's strips, so the group
            // replaces the selection.
            var cmd = new MultiCommand2(
                new SelectAnimPointAction(-1), new SelectAnimFrameAction(StripFrameKey.Unassigned),
                new UnselectAllStripsAction(),
                new GroupSelectAction(idx),
                true,
                "Select selection group");

            // Groups store strip ids; each id is turned into the strip's current index in
            // LEDStrips, which SelectStripAction takes.
            foreach (var stripID in result1.StripIDs)
            {
                var strip = AppContext.WEStrips.FindStripById(stripID);
                var index = AppContext.WEStrips.LEDStrips.IndexOf(strip);
                cmd.AddCommand(new SelectStripAction(index));
            }

            WindowContext.ExecuteCommand(cmd, false);
        }
    }

    private void alwaysReplaceAnimButton_Checked(object? sender, RoutedEventArgs e)
    {
        OnAlwaysReplaceAnimation();
    }

    private void alwaysAskToReplaceAnimButton_Checked(object? sender, RoutedEventArgs e)
    {
        OnAlwaysAskToReplaceAnimation();
    }

    /// <summary>
    /// Reads one .ptscene file into a separate scene through StripSceneFactory, then turns each of
    /// its animations into a ChangeStripSceneAnimAction on the edited scene, executed as one batch.
    /// </summary>
    private async void OnImport()
    {
        var saveFilePickerOptions = new FilePickerOpenOptions
        {
            AllowMultiple = false,
            FileTypeFilter = PreferredFileDialogFileTypes.GetInmportExportPTScene(),
            Title = "Import animation(s) from .ptscene file"
        };

        var fileNames = await this.StorageProvider.OpenFilePickerAsync(saveFilePickerOptions);

        // A cancelled picker gives null or an empty list.
        if ((fileNames == null) || (fileNames.Count == 0))
            return;

        var fileName = fileNames[0].Path.LocalPath;

        if (!File.Exists(fileName)) 
            return;


        using (var _ = LockManager.Instance.WriteLock())
        {
            
            try
            {
                var fac = new StripSceneFactory();
                var text = await File.ReadAllTextAsync(fileName);

                // The file is loaded with an empty command channel collection and a fresh
                // missing-appearances description.
                var ch = await fac.LoadAsync(
                    text,
                    new CommandChannelsCollection(0, null),
                    new MissingAppearancesDescription(), true);

                var guy = fac.GetLoadedScene();

                // The loaded scene is given index 0, as the exported scene is in OnExport.
                guy.SetIndex(0);

                MultiCommand2 cmd = new MultiCommand2();
                cmd.SetContext(AppContext);

                var addr = AppContext.SceneForEditAddr;

                // The loaded scene stays locked as root while its animations are read into
                // commands and is unlocked before the batch runs.
                guy.LockAsRoot();

                foreach (var anim in guy.Animations)
                {
                    // Each imported animation is applied to the workspace strip whose id is the
                    // animation's Id (its strip id, as the export wrote it) in the edited scene.
                    cmd.Commands.Add(new ChangeStripSceneAnimAction(
                        new StripAddress(
                            addr, AppContext.WEStrips.IndexOfId(anim.Id)), anim, ""));
                }

                guy.Unlock();

                // The strip selection is cleared before the import batch runs.
                AppContext.ClearSelectedStrips();
                this.WindowContext.ExecuteCommand(cmd, true);
            }
            catch (Exception ex)
            {
                // Any failure while reading, parsing or building commands lands here;
                // ExecuteCommand is the try block's last step, so a failure before it executes
                // nothing.
                await MessageBox.ShowAsync(this, ErrorMessage.CantLoadStripAnims(ex), "Can't load animations");
            }
        }
    }

    /// <summary>
    /// OnImport is async void, so this handler returns at the import's first await.
    /// </summary>
    private async void importButton_OnClick(object? sender, RoutedEventArgs args)
    {
        HideTemporaryTopPanel();
        OnImport();
    }

    /// <summary>
    /// Writes the animations of the selected strips into a new scene holding only them, serialized
    /// to JSON in a file the user picks.
    /// </summary>
    private async void OnExport()
    {
        var selAnimsIds = new List<int>();

        HashSet<int> selStrips;
        
        using (LockManager.Instance.ReadLock())
        {
            // Selected strip indexes become strip ids, because GetAnimationForStrip looks
            // animations up by strip id; the set drops repeats.
            selStrips = new HashSet<int>(
                AppContext.SelStripIndexes.Select(_ => AppContext.WEStrips.LEDStrips[_].Id));
        }

        var scene = (StripScene2)AppContext.SceneForEdit;

        var anims = selStrips.Select(_ => scene.GetAnimationForStrip(_)).Where(
            _ => _ != null);

        foreach (var anim in anims)
        {
            if (anim != null)
                selAnimsIds.Add(anim.Id);
        }

        // The folder of the last export, kept in the editor preferences, becomes the picker's
        // start folder when one is stored.
        var prefLocation = StripSceneEditorPreferences.Single.ExportAnimationDialogLocation;

        var saveFilePickerOptions = new FilePickerSaveOptions
        {
            Title = "Export animations to .ptscene file",
            DefaultExtension = ".ptscene",
            FileTypeChoices = PreferredFileDialogFileTypes.GetSaveStripSceneAnimsType(),
            SuggestedFileName = $"StripAnims_{System.DateTime.Now:yyyy-MM-dd_hh-mm-ss}"
        };

        if (prefLocation != null)
            saveFilePickerOptions.SuggestedStartLocation = await StorageProvider.TryGetFolderFromPathAsync(prefLocation);

        var file = await this.StorageProvider.SaveFilePickerAsync(saveFilePickerOptions);
        var fileName = file?.Path.LocalPath;

        if (fileName == null)
            return;

        // The path goes on the recent list before the file is written.
        AppContext.AddRecentStripSceneAnimationFile(fileName);

        try
        {
            using (LockManager.Instance.ReadLock())
            {
                // The same AntiWatchIgnoreObj is given to the temporary scene and to its
                // serialization.
                var antiwatch = new AntiWatchIgnoreObj();

                // All four AddingFilter locks are held while the temporary scene is built and
                // serialized, and released when the using blocks end.
                using (StripScene.AddingFilter.Lock())
                using (StripAnimationsWorkspace.AddingFilter.Lock())
                using (StripCommand.AddingFilter.Lock())
                using (StripSceneEditorWindowContext.AddingFilter.Lock())
                {
                    var guy = new StripScene(antiWoof: antiwatch);
                    guy.SetIndex(0);

                    foreach (var animId in selAnimsIds)
                        guy.AddAnimation(scene.GetAnimationForStrip(animId));

                    var serModel = guy.GetSerializeModel(antiwatch);

                    var jsonText = serModel.Serialize();
                    await File.WriteAllTextAsync(fileName, jsonText);
                }
            }

            // The export folder is stored and preferences saved only after the file is written; a
            // failure goes to the message box instead.
            StripSceneEditorPreferences.Single.ExportAnimationDialogLocation =
                System.IO.Path.GetDirectoryName(fileName);

            StripSceneEditorPreferences.Single.Save();
        }
        catch (Exception ex)
        {
            await MessageBox.ShowAsync(this, ErrorMessage.CantSaveStripAnims(ex), "Can't save animations");
        }
    }

    private async void exportButton_OnClick(object? sender, RoutedEventArgs args)
    {
        HideTemporaryTopPanel();
        OnExport();
    }

    /// <summary>
    /// Adds an empty animation of the strip's kind to the first selected strip. It returns early
    /// when AppContext reports a strip animation selected.
    /// </summary>
    private void OnAddAnimation()
    {
        using var _ = LockManager.Instance.WriteLock();

        if (AppContext.IsAnyStripAnimationSelected) return;

        HideTemporaryTopPanel();
        var selected = AppContext.SelStripIndexes;

        // Only the first selected index is used; the list must not be empty here.
        var index = selected[0];
        var strips = AppContext.WEStrips;
        var strip = strips.LEDStrips[index];

        var sceneAddr = AppContext.SceneForEditAddr;

        // Analog strips get an empty analog animation, and then its frame (index, 0) is selected;
        // digital strips get an empty digital animation with no frame selected.
        if (strip.IsAnalog)
        {
            WindowContext.ExecuteCommand(new MultiCommand2(
                new SelectAnimPointAction(-1),
                new SelectAnimFrameAction(StripFrameKey.Unassigned),
                new ChangeStripSceneAnimAction(
                    new StripAddress(sceneAddr,
                        index),
                    AnalogAnim.GenerateEmptyAnim(), ""),
                new SelectAnimFrameAction(new StripFrameKey(index, 0)),
                true,
                "Add analog animation"), true);
        }
        else
            WindowContext.ExecuteCommand(new MultiCommand2(
                new SelectAnimPointAction(-1),
                new SelectAnimFrameAction(StripFrameKey.Unassigned),
                new ChangeStripSceneAnimAction(
                    new StripAddress(sceneAddr,
                        index),
                    DigitalAnim.GenerateEmptyAnim(), ""),
                true,
                "Add digital animation"), true);
    }

    private void addAnimationButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnAddAnimation();
    }

    /// <summary>
    /// When the settings pane is hovered, deletion goes to its strip animation control and needs a
    /// selected strip; otherwise whole animations are removed from the selected strips.
    /// </summary>
    private void OnDelete()
    {
        if (this.stripSceneSettingsDockWindow.UC.IsHovered)
        {
            if (!AppContext.IsSomeStripSelected)
                return;

            this.stripSceneSettingsDockWindow.UC.stripAnimUC.OnDeleteClick();
            return;
        }

        OnDeleteAnimationClick();
    }

    /// <summary>
    /// Removes the animation of every selected strip by giving its workspace layer a null
    /// animation. The removals sit inside one outer batch with the selection-clearing actions.
    /// </summary>
    private void OnDeleteAnimationClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        
        if (AppContext.IsNoStripAnimationSelected) return;

        HideTemporaryTopPanel();

        var scene = (StripScene2)AppContext.SceneForEdit;
        var strips = AppContext.WEStrips;

        if (AppContext.SelStripIndexes.Count == 0)
            return;

        var cmd = new MultiCommand2();

        foreach (var index in AppContext.SelStripIndexes)
        {
            var strip = strips.LEDStrips[index];
            var animation = scene.GetAnimationForStrip(strip.Id);

            // The strip's animation is found as a layer in the application workspace, and that
            // layer is what the change action targets.
            var workspace =
                ApplicationHost.GetInstance().Context.Workspace.FindLayer(animation);

            cmd.AddCommand(new ChangeStripSceneAnimAction(workspace, null, ""));
        }

        this.WindowContext.ExecuteCommand(
            new MultiCommand2(
                new SelectAnimPointAction(-1),
                new SelectAnimFrameAction(StripFrameKey.Unassigned),
                cmd,
                true,
                "Remove Animation"), true);
    }

    private void deleteAnimationButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnDeleteAnimationClick();
    }

    /// <summary>
    /// Same routing as OnDelete: the hovered settings pane cuts from its own control, otherwise
    /// whole animations are cut.
    /// </summary>
    private void OnCut()
    {
        if (this.stripSceneSettingsDockWindow.UC.IsHovered)
        {
            if (!AppContext.IsSomeStripSelected)
                return;

            this.stripSceneSettingsDockWindow.UC.stripAnimUC.OnCutClick();
            return;
        }

        OnCutAnimationClick();
    }

    /// <summary>
    /// Cut stores a clone of the selected animation in copiedAnimation and then removes the
    /// animations of all selected strips, the same way OnDeleteAnimationClick does.
    /// </summary>
    private void OnCutAnimationClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        
        HideTemporaryTopPanel();

        if (AppContext.SelStripAnim == null) return;

        // The clone is taken before the selected-strip check, so with an animation selected but no
        // strip indexes the clipboard is filled and nothing is removed.
        copiedAnimation = AppContext.SelStripAnim.Clone();

        var scene = (StripScene2)AppContext.SceneForEdit;
        var strips = AppContext.WEStrips;

        if (AppContext.SelStripIndexes.Count == 0)
            return;

        var cmd = new MultiCommand2();

        foreach (var index in AppContext.SelStripIndexes)
        {
            var strip = strips.LEDStrips[index];
            var animation = scene.GetAnimationForStrip(strip.Id);

            var workspace =
                ApplicationHost.GetInstance().Context.Workspace.FindLayer(animation);

            cmd.AddCommand(new ChangeStripSceneAnimAction(workspace, null, ""));
        }

        this.WindowContext.ExecuteCommand(
            new MultiCommand2(
                new SelectAnimPointAction(-1),
                new SelectAnimFrameAction(StripFrameKey.Unassigned),
                cmd,
                true,
                "Cut Animation"), true);

        // Controls are refreshed after the cut so they reflect the new clipboard and scene.
        UpdateControls();
    }

    /// <summary>
    /// Same routing as OnDelete and OnCut: the hovered settings pane copies from its own control.
    /// </summary>
    private void OnCopy()
    {
        if (this.stripSceneSettingsDockWindow.UC.IsHovered)
        {
            if (!AppContext.IsSomeStripSelected)
                return;

            this.stripSceneSettingsDockWindow.UC.stripAnimUC.OnCopyClick();
            return;
        }

        OnCopyAnimationClick();
    }

    /// <summary>
    /// Copy stores a clone of the selected animation, so later edits to the strip don't change the
    /// clipboard.
    /// </summary>
    private void OnCopyAnimationClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        
        HideTemporaryTopPanel();

        if (AppContext.SelStripAnim == null) return;

        copiedAnimation = AppContext.SelStripAnim.Clone();

        UpdateControls();
    }

    private void copyButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnCopyAnimationClick();
    }

    private async void OnPaste()
    {
        OnPasteAnimationClick();
    }

    private void OnPasteAnimationClick()
    {
        // With nothing copied, paste does nothing.
        if (copiedAnimation == null) return;

        AddAnimationsToStripScene(copiedAnimation);
    }

    /// <summary>
    /// The clipboard animation is cloned again on every paste, so repeated pastes never share an
    /// instance. Whether existing animations are replaced follows the current replacing mode.
    /// </summary>
    private async void AddAnimationsToStripScene(StripAnimation animation)
    {
        // The write lock covers only the hiding of the top panel; AddAnimations runs after the
        // lock is released.
        using (LockManager.Instance.WriteLock())
            HideTemporaryTopPanel();

        // AddAnimations replaces or splits as the window's replacing and splitting modes say.
        AddAnimations(animation.Clone());
    }

    private void pasteButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnPaste();
    }

    /// <summary>
    /// Restores the window's default dock layout.
    /// </summary>
    private void OnReset()
    {
        using var _ = LockManager.Instance.WriteLock();
        
        HideTemporaryTopPanel();
        this.ResetWindowLayout();
    }

    private void resetWindowLayoutButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnReset();
    }

    /// <summary>
    /// Each of the four layout handlers hides the top panel and restores the dock windows from the
    /// default docking file named layout1 to layout4.
    /// </summary>
    private void OnLayout1()
    {
        using var d = LockManager.Instance.WriteLock();
        
        this.HideTemporaryTopPanel();

        var mgr = DockAttachedProperties.GetTheDockManager(this);
        var path = this.GetDefaultDockingSystemPath("layout1");

        this.RestoreDockWindowsFromFile(path, false);
    }

    private void windowLayoutButton1_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout1();
    }

    private void OnLayout2()
    {
        using var _ = LockManager.Instance.WriteLock();
        
        HideTemporaryTopPanel();

        var mgr = DockAttachedProperties.GetTheDockManager(this);
        var path = GetDefaultDockingSystemPath("layout2");

        this.RestoreDockWindowsFromFile(path, false);
    }

    private void windowLayoutButton2_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout2();
    }

    private void OnLayout3()
    {
        using var _ = LockManager.Instance.WriteLock();
        
        HideTemporaryTopPanel();

        var mgr = DockAttachedProperties.GetTheDockManager(this);
        var path = GetDefaultDockingSystemPath("layout3");

        this.RestoreDockWindowsFromFile(path, false);
    }

    private void windowLayoutButton3_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout3();
    }

    private void OnLayout4()
    {
        using var _ = LockManager.Instance.WriteLock();
        
        HideTemporaryTopPanel();

        var mgr = DockAttachedProperties.GetTheDockManager(this);
        var path = GetDefaultDockingSystemPath("layout4");

        this.RestoreDockWindowsFromFile(path, false);
    }

    private void windowLayoutButton4_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout4();
    }

    private void OnAboutClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        
        HideTemporaryTopPanel();
        this.ShowAboutWindow();
    }

    private void aboutButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnAboutClick();
    }

    /// <summary>
    /// Opens the strip scene help page at a relative docs path through GUIUtils.OpenUrl, with this
    /// window passed along.
    /// </summary>
    private void OnHelpClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        
        HideTemporaryTopPanel();
        
        var url = "docs/stripscene/index.html";
        GUIUtils.OpenUrl(url, this);
    }

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnHelpClick();
    }

    /// <summary>
    /// Save only sets the saved flag.
    /// </summary>
    private void Save()
    {
        saved = true;
    }
    
    /// <summary>
    /// Executes SelectHeaderTabAction only when the tab control exists, a tab is selected (not -1)
    /// and the index differs from the context's, so a selection already matching the context runs
    /// no command.
    /// </summary>
    private void headerTabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();
            
        if (headerTabControl == null) return;
        
        var newSelInd = this.headerTabControl.SelectedIndex;

        if (newSelInd == -1) return;

        var prevSelInd = this.WindowContext.SelectedTabIndex;

        if (prevSelInd == newSelInd) return;
        
        WindowContext.ExecuteCommand(new SelectHeaderTabAction(newSelInd), true);
    }

    private void showTopPanelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        // The flag is flipped first, and OnTopPanelShowButtonPressed then acts on its new value.
        using var _ = LockManager.Instance.WriteLock();
        
        AppContext.IsTopPanelForStripSceneWindowShown = !
            AppContext.IsTopPanelForStripSceneWindowShown;
        OnTopPanelShowButtonPressed();
    }
}
