/*
 * Handles the main window's actions for scenes, banks and shows: adding, removing, editing and
 * renaming them, opening settings and command dialogs, exporting and importing them as zip
 * archives, and rendering video scenes or shows to a file. Each sender/args click handler only
 * forwards to a parameterless method, and each of those takes the LockManager write lock for its
 * whole run; most also hide the temporary top panel first. Changes to the model go through
 * WindowContext.ExecuteCommand or ExecuteCommand, often as a CompositeCommand that takes a
 * selection snapshot first and then runs selection, insert or remove steps in order. Export writes
 * the item with VelsaNixBinaryWriter to a fixed file in the data path's temp folder and zips it.
 * Import extracts archive entries into that folder, reads them back with VelsaNixBinaryReader and
 * stops after the first one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using LSS;
using LSS.Data;
using LSS.Data.Scenes.MultiScenes;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.StartupCommands;
using LSS.GUI;
using LSS.GUI.ClickableTrees;
using LSS.GUI.Controls;
using LSS.GUI.MainWindow;
using LSS.GUI.Mapping;
using LSS.GUI.MultiScenes;
using LSS.GUI.Others;
using LSS.GUI.SceneEffects;
using LSS.GUI.Scenes;
using LSS.GUI.SDCards;
using LSS.GUI.StartupCommands;
using LSS.GUI.StripScenes;
using LSS.GUI.Timelines;
using LSS.GUI.Tools;
using LSS.GUI.VideoScenes;
using LSS.GUI.Widgets.CommandsList;
using LSS.Rendering;
using LSS.Service;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Spectra;
using SolmeliaLSS.RenderEngine;
using ApplicationException = System.ApplicationException;
using Button = Avalonia.Controls.Button;
using Color = Avalonia.Media.Color;
using Control = Avalonia.Controls.Control;
using Ellipse = Avalonia.Controls.Shapes.Ellipse;
using Rectangle = System.Drawing.Rectangle;

namespace LSS.GUI.MainWindow;

public partial class MainWindow : LSSWindow
{
    /// <summary>
    /// Appends a new LED strip scene with a unique name to the selected bank and selects it, as one
    /// composite command.
    /// </summary>
    private void OnAddStripSceneClick()
    {
        // The write lock lives until the method returns, so the scene list cannot change between
        // reading Scenes.Count and building the command.
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
     
        // GenerateUniqueSceneName receives only the prefix and returns the full name for the new
        // scene.
        var currentScene = new LedStripScene
        {
            Name = GenerateUniqueSceneName("Strip Scene ")
        };

        // Scenes.Count is read twice while the command is built, before the insert runs, so both
        // reads give the same value: the new scene's index. For example, a bank holding 4 scenes
        // gets the new scene at index 4, and SceneSelector then selects index 4. The snapshot
        // comes first so it records the selection before the selector changes it. The description
        // string is empty.
        WindowContext.ExecuteCommand(
            new CompositeCommand(
                CommandFactory.CreateSelectionSnapshot(),
                new InsertSceneCommand(new SceneAddress(AppContext.SelectedBank.Scenes.Count, AppContext.SelBankIndex), currentScene),
                new SceneSelector(AppContext.SelectedBank.Scenes.Count, 0, false, true, false),
                true,
                ""), true);
    }

    private void addStripScene_OnClick(object sender, RoutedEventArgs args)
    {
        OnAddStripSceneClick();
    }

    /// <summary>
    /// Same flow as adding a strip scene, but it creates a VideoScene with the "Video Scene " name
    /// prefix.
    /// </summary>
    private void OnAddVideoSceneClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
     
        var currentScene = new VideoScene()
        {
            Name = GenerateUniqueSceneName("Video Scene ")
        };

        WindowContext.ExecuteCommand(
            new CompositeCommand(
                CommandFactory.CreateSelectionSnapshot(),
                new InsertSceneCommand(new SceneAddress(AppContext.SelectedBank.Scenes.Count, AppContext.SelBankIndex), currentScene),
                new SceneSelector(AppContext.SelectedBank.Scenes.Count, 0, false, true, false),
                true,
                ""), true);
    }

    private void addVideoScene_OnClick(object sender, RoutedEventArgs args)
    {
        OnAddVideoSceneClick();
    }


/// <summary>
/// Same flow as adding a strip scene, but it creates a MultiScene with the "Multi Scene " name
/// prefix.
/// </summary>
private void OnAddMultiSceneClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        var currentScene = new MultiScene()
        {
            Name = GenerateUniqueSceneName("Multi Scene ")
        };

        WindowContext.ExecuteCommand(
            new CompositeCommand(
                CommandFactory.CreateSelectionSnapshot(),
                new InsertSceneCommand(new SceneAddress(AppContext.SelectedBank.Scenes.Count, AppContext.SelBankIndex), currentScene),
                new SceneSelector(AppContext.SelectedBank.Scenes.Count, 0, false, true, false),
                true,
                ""), true);
    }


    private void addMultiSceneButton_OnClick(object sender, RoutedEventArgs args)
    {
      OnAddMultiSceneClick();
    }

    /// <summary>
    /// Removes the selected scene from the selected bank through a composite command whose
    /// description includes the scene's name.
    /// </summary>
    private void OnRemoveSceneClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        // An index of -1 means no scene is selected, so the method does nothing.
        if (AppContext.SelSceneIndex == -1)
            return;

        // SelSceneIndex and the scene name are read while the command is built, before any step
        // runs. The steps then run in this order: snapshot the scene at that address, clear the
        // selection with SceneSelector(-1, ...), remove the scene, and apply SceneIndexCommand
        // with the old index.
        WindowContext.ExecuteCommand(
            new CompositeCommand(
                CommandFactory.CreateSceneRemovalSnapshot(new SceneAddress(AppContext.SelSceneIndex, AppContext.SelBankIndex)),
                new SceneSelector(-1, 0, false, true, false),
                CommandFactory.CreateRemoveSceneCommand(new SceneAddress(AppContext.SelSceneIndex, AppContext.SelBankIndex)),
                new SceneIndexCommand(AppContext.SelSceneIndex),
                true,
                "Remove " + AppContext.SelectedBank.Scenes[AppContext.SelSceneIndex].Name), true);
    }

    private void removeSceneButton_OnClick(object sender, RoutedEventArgs args)
    {
      OnRemoveSceneClick();
    }

    /// <summary>
    /// Opens the editor window that matches the runtime type of the last selected scene. Scene
    /// types other than the three handled here open nothing.
    /// </summary>
    private void OnEditSceneClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        if (AppContext.SelSceneIndex == -1)
            return;

        // The guard above checks SelSceneIndex, but the window is built from LastSelectedScene.
        SceneItem scene = AppContext.LastSelectedScene;

        // Type patterns pick the window. In each case the window's SceneSaved event is routed to
        // SceneWindow_Saved, which applies the edit.
        switch (scene)
        {
            case LedStripScene:
            {
                var sceneWindow = new StripSceneWindow(scene as LedStripScene);
                sceneWindow.OpenDialog(this, true);
                // The SceneSaved handler is attached after OpenDialog has been called.
                sceneWindow.SceneSaved += SceneWindow_Saved;

                break;
            }
            case VideoScene:
            {
                var sceneWindow = new VideoSceneWindow(scene as VideoScene);
                sceneWindow.OpenDialog(this, true);
                sceneWindow.SceneSaved += SceneWindow_Saved;

                break;
            }
            case MultiScene:
            {
                var sceneWindow = new MultiSceneWindow(scene as MultiScene,
                    "Multi scene");
                sceneWindow.OpenDialog(this, true);
                sceneWindow.SceneSaved += SceneWindow_Saved;

                break;
            }
        }
    }

    private void editSceneButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnEditSceneClick();
    }

    /// <summary>
    /// Receives the scene address together with the original and edited scene from an editor
    /// window, and passes them to OnSceneChanged while holding the write lock.
    /// </summary>
    private void SceneWindow_Saved(SceneAddress sceneAddress,
        SceneItem origScene, SceneItem newScene)
    {
        using var _ = LockManager.Instance.WriteLock();

        OnSceneChanged(sceneAddress, origScene, newScene);
    } 

    /// <summary>
    /// Toggles playback of the selected show's timeline. It does nothing when no show is selected
    /// or when no timeline control is found for the show's timeline.
    /// </summary>
    private void PlayPauseShow()
    {
        Show? show = AppContext.SelectedShow;
        if (show == null)
            return;

        // Looks up the TimelineUC that belongs to the show's timeline. The result can be null, and
        // the null-conditional call below then skips playback.
        TimelineUC? timeline = AppContext.GetTimelineUCFromID(show.Timeline);

        timeline?.PlayPause();
    }

    /// <summary>
    /// Starts playback from the highlighted position on the selected show's timeline, with the same
    /// null handling as PlayPauseShow.
    /// </summary>
    private void PlayFromShow()
    {
        Show? show = AppContext.SelectedShow;
        if (show == null)
            return;

        TimelineUC? timeline = AppContext.GetTimelineUCFromID(show.Timeline);

        timeline?.PlayFromHighlight();
    }

    /// <summary>
    /// Returns true only when a show is selected, its timeline control is found, and that control's
    /// Stop reports true. Otherwise it returns false.
    /// </summary>
    private bool StopShow()
    {
        Show? show = AppContext.SelectedShow;
        if (show == null)
            return false;

        TimelineUC timeline = AppContext.GetTimelineUCFromID(show.Timeline);
        // The comparison with true turns the nullable result of ?. into a plain bool, so a missing
        // control gives false.
        return timeline?.Stop() == true; 
    }

    /// <summary>
    /// The three play/stop click methods only wrap the helpers above in the write lock. The bool
    /// returned by StopShow is discarded.
    /// </summary>
    private void OnPlayPauseShowClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        PlayPauseShow();
    }

    private void OnPlayFromShowClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        PlayFromShow();
    }

    private void OnStopShowClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        StopShow();
    }

    /// <summary>
    /// Creates a show with a unique name, pads its timeline with tracks and inserts it as the newly
    /// selected show.
    /// </summary>
    private void OnAddShowClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        // Tracks are appended until the timeline's track count reaches the value returned by
        // Timeline.GetMinorVersion(). If the show already has that many tracks or more, none are
        // added.
        var newShow = new Show(GenerateUniqueShowName());
      
        while (newShow.Timeline.GetTracks().Count < Timeline.GetMinorVersion())
            newShow.Timeline.AppendTrack();

        // Both the show and scene selections are cleared before the insert. WEShows.Count is read
        // while the command is built, before InsertShowAction runs, so the final ShowSelector gets
        // the show count from before the insert.
        WindowContext.ExecuteCommand(
            new CompositeCommand(
                CommandFactory.CreateSelectionSnapshot(),
                new ShowSelector(-1),
                new SceneSelector(-1, 0, false, true, false),
                new InsertShowAction(newShow),
                new ShowSelector(AppContext.WEShows.Count),
                true,
                ""), true);
    }

    private void addShowButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnAddShowClick();
    }
    
   /// <summary>
   /// Handles a confirmed bank rename from a name dialog. The dialog's object is the SceneBank, and
   /// its position in WEBanks.Banks becomes the index passed to RenameBankCommand.
   /// </summary>
   private void ChangeBankNameDialog_NameChanged(string name, object obj)
    {
        using var _ = LockManager.Instance.WriteLock();
        var bank = obj as SceneBank;

        // IndexOf returns -1 when the bank is not in the list, and that value is passed on
        // unchanged.
        int  index = AppContext.WEBanks.Banks.IndexOf(bank);

        WindowContext.ExecuteCommand(
            new RenameBankCommand(index, name), true); 
    }

   /// <summary>
   /// Opens a rename dialog for the selected show. The show travels through the dialog as its
   /// object argument, so ChangeShowNameDialog_NameChanged can find it again.
   /// </summary>
   private void OnRenameShowClick()
   {
       using var _ = LockManager.Instance.WriteLock();
       HideTemporaryTopPanel();
       Show? show = AppContext.SelectedShow;

       if (show == null)
           return;

       int index = AppContext.WEShows.IndexOf(show);

       var dlg = new EditNameDialog("Rename Show",
           show.Name, show);

       dlg.TargetNameConfirmed += ChangeShowNameDialog_NameChanged;
       // The dialog is shown over AppContext.LastOpenedWindow and is centred afterwards.
       dlg.ShowDialogWithGuard(AppContext.LastOpenedWindow);
       CenterDialogInParent(dlg);
   }

    private void renameShowButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnRenameShowClick();
    }

    /// <summary>
    /// Resolves the confirmed show back to its index in WEShows and applies RenameShowAction there.
    /// IndexOf gives -1 if the show is no longer in the list.
    /// </summary>
    private void ChangeShowNameDialog_NameChanged(string name, object obj)
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        var show = obj as Show;

        int  index = AppContext.WEShows.IndexOf(show);

        WindowContext.ExecuteCommand(
            new RenameShowAction(index, name), true);
    }

    /// <summary>
    /// Removes the selected show, but only when a TimelineUC exists for its timeline. If none
    /// exists, nothing is stopped or removed.
    /// </summary>
    private void OnRemoveShowClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        if (AppContext.SelShowIndex == -1)
            return;

        Show? show = AppContext.SelectedShow;

        TimelineUC timelineUC =
            ApplicationController.GetInstance().Context.GetTimelineUCFromID(show.Timeline);

        if (timelineUC != null)
        {
            TimelinePlayer timelinePlayer =
                ApplicationController.GetInstance().Context.GetTimelinePlayerFromID(show.Timeline);

            // The show's timeline player is stopped before the show is removed.
            timelinePlayer.Stop(0L);

            Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;

            int index = workspace.WEShows.IndexOf(show);

            int newSelIndex = -1;

            // Chooses which show is selected after removal. Removing the only show selects nothing
            // (-1). Removing index 0 keeps index 0, which then holds the next show. Any other
            // index selects the show before it. For example, with 3 shows, removing index 2
            // selects index 1.
            if (workspace.WEShows.Shows.Count == 1)
                newSelIndex = -1;
            else
                newSelIndex = index == 0 ? 0 : index - 1;

            // Steps run in order: selection snapshot, removal snapshot at the index, clear show
            // and scene selection, remove the show, select newSelIndex, and reset the timeline
            // selection to ShowSelection.Empty.
            WindowContext.ExecuteCommand(
                new CompositeCommand(
                    CommandFactory.CreateSelectionSnapshot(),
                    CommandFactory.CreateShowRemovalSnapshot(index),
                    new ShowSelector(-1),
                    new SceneSelector(-1, 0, false, true, false),
                    new RemoveShowAction(index),
                    new ShowSelector(newSelIndex),
                    new SelectTimelineCommand(ShowSelection.Empty),
                    true,
                    "Remove " + show.Name), true);
        }
    }

    private void removeShowButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnRemoveShowClick();
    }

    /// <summary>
    /// Opens the mapping dialog and then marks the workspace as changed, whatever was done in the
    /// dialog.
    /// </summary>
    private void OnMappingClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        var mappingDlg = new MappingWindow();

        mappingDlg.OpenDialog(this, true);

        // ChangesDetected is set unconditionally, even if nothing was changed.
        WindowContext.ChangesDetected = true;
    }

    private void mappingButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnMappingClick();
    }

    /// <summary>
    /// Opens the controls dialog and then marks the workspace as changed.
    /// </summary>
    private void OnControlsClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        var controlsDialog = new ControlsWindow();

        controlsDialog.OpenDialog(this, true);

        WindowContext.ChangesDetected = true;
    }

    private void controlsButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnControlsClick();
    }

    /// <summary>
    /// Opens the start-commands dialog for the last selected scene and marks the workspace as
    /// changed afterwards. No selection guard is applied here.
    /// </summary>
    private void SceneStartCommandsClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
     
        var ssc_dlg = new SceneStartCommandsWindow(AppContext.LastSelectedScene);

        ssc_dlg.OpenDialog(this, true);

        WindowContext.ChangesDetected = true;
    }

    private void sceneStartCommandsButton_OnClick(object sender, RoutedEventArgs args)
    {
        SceneStartCommandsClick();
    }

    /// <summary>
    /// Opens the end-commands dialog for the last selected scene and marks the workspace as changed
    /// afterwards.
    /// </summary>
    private void SceneEndCommandsClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        var sec_dlg = new SceneEndCommandsWindow(AppContext.LastSelectedScene);

        sec_dlg.OpenDialog(this, true);

        WindowContext.ChangesDetected = true;
    }

    private void sceneEndCommandsButton_OnClick(object sender, RoutedEventArgs args)
    {
        SceneEndCommandsClick();
    }

    /// <summary>
    /// Opens the startup-commands dialog and marks the workspace as changed afterwards.
    /// </summary>
    private void OnStartupCommandsClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
     
        var scd = new StartupCommandsWindow();

        scd.OpenDialog(this, true);

        WindowContext.ChangesDetected = true;
    }

    private void statupCommandsButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnStartupCommandsClick();
    }

    /// <summary>
    /// Opens workspace settings. Unlike most dialogs here, it does not set ChangesDetected.
    /// </summary>
    private void OnWorkspaceSettingsClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        var settings = new WorkspaceSettingsWindow();

        settings.OpenDialog(this, true);
    }

    private void workspaceSettingsButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnWorkspaceSettingsClick();
    }

    /// <summary>
    /// Opens software settings without setting ChangesDetected.
    /// </summary>
    private void OnSoftwareSettingsClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        var settings = new SoftwareSettingsWindow();

        settings.OpenDialog(this, true);
    }

    private void softwareSettingsButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnSoftwareSettingsClick();
    }


    /// <summary>
    /// Opens the SPI settings dialog and marks the workspace as changed afterwards.
    /// </summary>
    private void OnLssSpiSettingsClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        var settings = new LSSSPISettingsWindow();

        settings.OpenDialog(this, true);

        WindowContext.ChangesDetected = true;
    }

    private void lssSpiSettingsButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnLssSpiSettingsClick();
    }

    /// <summary>
    /// Edits the workspace's foreground layer with the multi-scene editor, titled "Foreground", and
    /// marks the workspace as changed afterwards. No SceneSaved handler is attached here.
    /// </summary>
    private void OnForegroundClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        var scd = new MultiSceneWindow(AppContext.WELayers.Foreground,
            "Foreground");

        scd.OpenDialog(this, true);

        WindowContext.ChangesDetected = true;
    }

    private void foregroundButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnForegroundClick();
    }

    /// <summary>
    /// Opens the SD card window. Only its Saved event marks the workspace as changed, so closing
    /// without saving leaves ChangesDetected as it was.
    /// </summary>
    private void OnExportToSDCardClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        var exportSDCardWindow = new SDCardWindow();

        exportSDCardWindow.OpenDialog(this, true);
        // The Saved handler is attached after OpenDialog has been called.
        exportSDCardWindow.Saved += ExportSDCardWindow_Saved;
    }

    private void ExportSDCardWindow_Saved()
    {
        using var _ = LockManager.Instance.WriteLock();
        WindowContext.ChangesDetected = true;
    }

    private void exportToSDCardButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnExportToSDCardClick();
    }

    /// <summary>
    /// Exports the selected scene as a zip archive chosen through a save dialog.
    /// </summary>
    private async void OnExportSceneClick()
    {
        // Because the method is async, this lock is released only when the whole method finishes,
        // after the awaited dialog and the file writing.
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
     
        if (AppContext.SelSceneIndex == -1)
            return;

        // Sets the dialog context to the last opened window for as long as the method runs.
        using var dlgCtx = new WindowContextSetter(AppContext.LastOpenedWindow);
        FileDialogFilter filter = new FileDialogFilter();
        filter.Name = "LSS Scene Files";
        filter.Extensions = new List<string> { LSS.Settings.LSSSceneFilesExtension };

        List<FileDialogFilter> filters = new List<FileDialogFilter> { filter };
        var scene = AppContext.SelectedBank.Scenes[AppContext.SelSceneIndex];

        // The remembered path supplies both the start directory and, when its name matches the
        // scene, the suggested file name.
        string? lastPath = AppSettings.Instance.LastUsedExportPath;

        string? directory = null;
        if (!string.IsNullOrEmpty(lastPath))
            directory = Path.GetDirectoryName(lastPath);
        
        // Works out the suggested file name. For example, a remembered path "D:/out/Intro.x" gives
        // directory "D:/out". For a scene named "Intro" the suggestion is "Intro.x"; for "Outro"
        // it is "Outro." plus the scene-file extension. If no path is remembered, the directory
        // stays null and the name is built from the scene.
        if (!string.IsNullOrEmpty(lastPath))
        {
            var f = Path.GetFileNameWithoutExtension(lastPath);
            if (f == scene.Name)
            {
                lastPath = Path.GetFileName(lastPath);
            }
            else
            {
                lastPath = scene.Name + "." + LSS.Settings.LSSSceneFilesExtension;
            }
        }
        else
        {
            lastPath = scene.Name + "." + LSS.Settings.LSSSceneFilesExtension;
        }
            

        // A null result means the dialog was cancelled, and nothing is written.
        string? path = await MainWindowContext.TheMainWindow.ExecSaveFileDialog(
            dlgCtx, "Export Scene", directory, lastPath, filters);

        if (path != null)
        {
            HideTemporaryTopPanel();
         
            string directoryName = Path.GetDirectoryName(path);
            // Only the directory of the chosen file is stored for the next export or import.
            AppSettings.Instance.LastUsedExportPath = directoryName;

            // The scene is first serialized to a fixed file, temp/sceneexport under the data path.
            // Any old copy is removed before writing.
            string tempPath = SystemGlobals.DataPath;
            tempPath = Path.Combine(tempPath, "temp");
            string bankFile = Path.Combine(tempPath, "sceneexport");
            LSS.Settings.EnsureDirectoryExists(tempPath);
            LSS.Settings.EnsureFileNotExists(bankFile);

            // VelsaNixBinaryWriter writes the scene to the temporary file.
            var binaryFormatter = new VelsaNixBinaryWriter(bankFile);
            binaryFormatter.SaveScene(scene);

            string fileName = path;

            // FileMode.Create replaces any existing file at the chosen path. The archive then gets
            // a single entry holding the serialized scene.
            using (FileStream zipToOpen = new FileStream(fileName, FileMode.Create))
            {
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
                {
                    // The entry is named "wiscenebank" for scenes, banks and shows alike.
                    archive.CreateEntryFromFile(bankFile, "wiscenebank");
                }
            }
        }
    }

    private void exportSceneButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnExportSceneClick();
    }


    /// <summary>
    /// Exports the selected bank the same way as a scene: suggested name from the bank name,
    /// serialized to temp/bankexport, then zipped as one "wiscenebank" entry.
    /// </summary>
    private async void OnExportBankClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
     
        using var dlgCtx = new WindowContextSetter(AppContext.LastOpenedWindow);
        FileDialogFilter filter = new FileDialogFilter();
        filter.Name = "LSS Bank Files";
        filter.Extensions = new List<string> { LSS.Settings.LSSBankFilesExtension };

        List<FileDialogFilter> filters = new List<FileDialogFilter> { filter };
        var bank = AppContext.SelectedBank;
        string? lastPath = AppSettings.Instance.LastUsedExportPath;
        string? directory = null;
        if (!string.IsNullOrEmpty(lastPath))
            directory = Path.GetDirectoryName(lastPath);

        if (!string.IsNullOrEmpty(lastPath))
        {
            var f = Path.GetFileNameWithoutExtension(lastPath);
            // Keeps the remembered file name only when it matches the bank's name. Otherwise the
            // name is built from the bank name and the bank-file extension.
            if (f == bank.Name)
            {
                lastPath = Path.GetFileName(lastPath);
            }
            else
            {
                lastPath = bank.Name + "." + LSS.Settings.LSSBankFilesExtension;
            }
        }
        else
        {
            lastPath = bank.Name + "." + LSS.Settings.LSSBankFilesExtension;
        }

        string? path = await MainWindowContext.TheMainWindow.ExecSaveFileDialog(
            dlgCtx, "Export Bank", directory, lastPath, filters);

        if (path != null)
        {
            HideTemporaryTopPanel();
         
            string directoryName = Path.GetDirectoryName(path);
            AppSettings.Instance.LastUsedExportPath = directoryName;

            string tempPath = SystemGlobals.DataPath;
            tempPath = Path.Combine(tempPath, "temp");
            string bankFile = Path.Combine(tempPath, "bankexport");
            LSS.Settings.EnsureDirectoryExists(tempPath);
            LSS.Settings.EnsureFileNotExists(bankFile);

            var binaryFormatter = new VelsaNixBinaryWriter(bankFile);
            binaryFormatter.SaveBank(bank);

            string fileName = path;

            using (FileStream zipToOpen = new FileStream(fileName, FileMode.Create))
            {
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
                {
                    archive.CreateEntryFromFile(bankFile, "wiscenebank");
                }
            }
        }
    }

    private void exportBankButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnExportBankClick();
    }

    /// <summary>
    /// Exports the selected show. It returns early when no show is selected, then follows the same
    /// flow, serializing to temp/showexport.
    /// </summary>
    private async void OnExportShowClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
     
        Show? show = AppContext.SelectedShow;

        if (show == null)
            return;

        using var dlgCtx = new WindowContextSetter(AppContext.LastOpenedWindow);

        FileDialogFilter filter = new FileDialogFilter();
        filter.Name = "LSS Show Files";
        filter.Extensions = new List<string> { LSS.Settings.LSSShowFilesExtension };
        List<FileDialogFilter> filters = new List<FileDialogFilter> { filter };

        string? lastPath = AppSettings.Instance.LastUsedExportPath;

        string? directory = null;
        if (!string.IsNullOrEmpty(lastPath))
            directory = Path.GetDirectoryName(lastPath);
        if (!string.IsNullOrEmpty(lastPath))
        {
            var f = Path.GetFileNameWithoutExtension(lastPath);
            if (f == show.Name)
            {
                lastPath = Path.GetFileName(lastPath);
            }
            else
            {
                lastPath = show.Name + "." + LSS.Settings.LSSShowFilesExtension;
            }
        }
        else
        {
            lastPath = show.Name + "." + LSS.Settings.LSSShowFilesExtension;
        }

        string? path = await MainWindowContext.TheMainWindow.ExecSaveFileDialog(
            dlgCtx, "Export Show", directory, lastPath, filters);

        if (path != null)
        {
            HideTemporaryTopPanel();
            string directoryName = Path.GetDirectoryName(path);
            AppSettings.Instance.LastUsedExportPath = directoryName;

            string tempPath = SystemGlobals.DataPath;
            tempPath = Path.Combine(tempPath, "temp");
            string showFile = Path.Combine(tempPath, "showexport");
            LSS.Settings.EnsureDirectoryExists(tempPath);
            LSS.Settings.EnsureFileNotExists(showFile);

            var binaryFormatter = new VelsaNixBinaryWriter(showFile);
            binaryFormatter.SaveShow(show);

            string fileName = path;

            using (FileStream zipToOpen = new FileStream(fileName, FileMode.Create))
            {
                using (ZipArchive archive = new ZipArchive(zipToOpen, ZipArchiveMode.Update))
                {
                    archive.CreateEntryFromFile(showFile, "wiscenebank");
                }
            }
        }
    }

    private void exportShowButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnExportShowClick();
    }

    /// <summary>
    /// Imports a scene archive and appends the scene it contains to the end of the selected bank.
    /// </summary>
    private async void OnImportSceneClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        using var dlgCtx = new WindowContextSetter(AppContext.LastOpenedWindow);
        FileDialogFilter filter = new FileDialogFilter();
        filter.Name = "LSS Scene Files";
        filter.Extensions = new List<string> { LSS.Settings.LSSSceneFilesExtension };
        List<FileDialogFilter> filters = new List<FileDialogFilter> { filter };

        string? lastPath = AppSettings.Instance.LastUsedExportPath;

        string? directory = null;
        if (!string.IsNullOrEmpty(lastPath))
            directory = Path.GetDirectoryName(lastPath);

        // The open dialog starts in the directory of the remembered path, or in the dialog's
        // default place when none is stored.
        string? path = await MainWindowContext.TheMainWindow.ExecOpenFileDialog(
            dlgCtx, "Import Scene", directory, filters);

        if (path != null)
        {
            HideTemporaryTopPanel();
         
            string directoryName = Path.GetDirectoryName(path);
            AppSettings.Instance.LastUsedExportPath = directoryName;

            string tempPath = SystemGlobals.DataPath;
            tempPath = Path.Combine(tempPath, "temp");
            LSS.Settings.EnsureDirectoryExists(tempPath);

            string fileName = path;

            // Each entry is extracted into the temp folder under its own entry name. The file is
            // deleted first, because ExtractToFile without an overwrite flag throws when the
            // target already exists.
            using (ZipArchive archive = ZipFile.OpenRead(fileName))
            {
                // Both branches below return, so only the first archive entry is extracted and
                // imported; any later entries are ignored.
                foreach (var entry in archive.Entries)
                {
                    string filePath = Path.Combine(tempPath, entry.Name);
                    LSS.Settings.EnsureFileNotExists(filePath);
                    entry.ExtractToFile(filePath);

                    var binaryFormatter = new VelsaNixBinaryReader(filePath);
                    // LoadScene is called with a null argument, while bank import passes
                    // AppContext.VersionWhenLoaded to LoadBank.
                    SceneItem scene = binaryFormatter.LoadScene(null);

                    if (AppContext.IsIPAddressValid)
                    {
                        // The scene is inserted at Scenes.Count, which is the end of the selected
                        // bank. It is not selected afterwards, and the command is not wrapped in a
                        // composite with a snapshot.
                        ExecuteCommand(new InsertSceneCommand(new SceneAddress(AppContext.SelectedBank.Scenes.Count, 
                            AppContext.SelBankIndex), scene));
                        return;
                    }
                    else
                    {
                        ExecuteCommand(new InsertSceneCommand(new SceneAddress(AppContext.SelectedBank.Scenes.Count, 
                            AppContext.SelBankIndex), scene));
                        return;
                    }
                }
            }
        }
    }

    private void importSceneButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnImportSceneClick();
    }

    /// <summary>
    /// Imports a bank archive and adds the bank at the end of the bank list.
    /// </summary>
    private async void OnImportBankClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        using var dlgCtx = new WindowContextSetter(AppContext.LastOpenedWindow);
        FileDialogFilter filter = new FileDialogFilter();
        filter.Name = "LSS Bank Files";
        filter.Extensions = new List<string> { LSS.Settings.LSSBankFilesExtension };
        List<FileDialogFilter> filters = new List<FileDialogFilter> { filter };

        string? lastPath = AppSettings.Instance.LastUsedExportPath;

        string? directory = null;
        if (!string.IsNullOrEmpty(lastPath))
            directory = Path.GetDirectoryName(lastPath);

        string? path = await MainWindowContext.TheMainWindow.ExecOpenFileDialog(
            dlgCtx, "Import Bank", directory, filters);

        if (path != null)
        {
            HideTemporaryTopPanel();
         
            string directoryName = Path.GetDirectoryName(path);
            AppSettings.Instance.LastUsedExportPath = directoryName;

            string tempPath = SystemGlobals.DataPath;
            tempPath = Path.Combine(tempPath, "temp");
            LSS.Settings.EnsureDirectoryExists(tempPath);

            string fileName = path;

            using (ZipArchive archive = ZipFile.OpenRead(fileName))
            {
                foreach (var entry in archive.Entries)
                {
                    string filePath = Path.Combine(tempPath, entry.Name);
                    LSS.Settings.EnsureFileNotExists(filePath);
                    entry.ExtractToFile(filePath);

                    var binaryFormatter = new VelsaNixBinaryReader(filePath);
                    // The bank is read using the version recorded when the workspace was loaded.
                    SceneBank bank = binaryFormatter.LoadBank(AppContext.VersionWhenLoaded);
                    // SetReferences runs before the bank is added, so the loaded bank's internal
                    // links are set up before the workspace holds it.
                    bank.SetReferences();

                    if (AppContext.IsIPAddressValid)
                    {
                        // AddBankCommand receives WEBanks.Count as its position, which is one past
                        // the last existing bank.
                        ExecuteCommand(new AddBankCommand(AppContext.WEBanks.Count, bank));
                        return;
                    }
                    else
                    {
                        ExecuteCommand(new AddBankCommand(AppContext.WEBanks.Count, bank));
                        return;
                    }
                }
            }
        }
    }

    private void importBankButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnImportBankClick();
    }

    /// <summary>
    /// Renders the selected video scene to an mp4 or ws_vid file. It only proceeds when the scene
    /// is a VideoScene with IsOverlay set, and when the render range is not empty.
    /// </summary>
    private async void OnRenderVideoSceneClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
     
        if (AppContext.SelSceneIndex == -1)
            return;

        // SelectedScene is used here, while the edit action uses LastSelectedScene.
        SceneItem origScene = AppContext.SelectedScene;

        if (origScene is not VideoScene videoScene)
            return;

        if (videoScene.IsOverlay == false)
            return;

        // The view model is built on a copy made with new VideoScene(videoScene), so setting up
        // the render works on the copy rather than on the selected scene.
        VideoSceneViewModel videoSceneVM = new VideoSceneViewModel(this,
            AppContext, new VideoScene(videoScene), new SceneAddress(
                AppContext.SelSceneIndex,
                AppContext.SelBankIndex));

        VideoSceneBaseControl videoSceneUC = videoSceneVM.VideoSceneUC;

        var renderEngine = videoSceneUC.RenderEngine;

        // The render engine is initialised before the clip is loaded and before its range is set.
        renderEngine.Init();

        FilterOptions fo = new FilterOptions();
        // The returned clip list is not used later in this method.
        List<MediaItem>? items = PreviewMedia.GetClipsWithoutSelection(fo, 0);

        videoSceneUC.MediaItemChanged(videoSceneUC.ClipIndex);

        // SourceOut is never below the scene's SourceIn. For example, a SourceIn of 500 with a
        // clip duration of 300 gives a SourceOut of 500.
        renderEngine.SourceOut = Math.Max(videoScene.SourceIn, AppContext.VideoSceneClipDuration);

        // An empty or inverted range on the engine (engine SourceIn at or past SourceOut) ends the
        // method before any prompt is shown.
        if (renderEngine.SourceIn >= renderEngine.SourceOut)
            return;

        // The increment is read now but added to VideoSceneClipDuration only after an output path
        // has been chosen.
        ulong incr = AppContext.DefaultVideoSceneClipDurationIncrement;

        var result = await MessageBox.Show("Render video?", "Render video",
            MessageBox.MessageBoxButtons.YesNo);

        if (result != MessageBox.MessageBoxResult.Yes)
            return;

        using var dlgCtx = new WindowContextSetter(AppContext.LastOpenedWindow);

        FileDialogFilter filter = new FileDialogFilter();
        filter.Name = "Video Files";
        filter.Extensions = new List<string> { "mp4", "ws_vid" };
        List<FileDialogFilter> filters = new List<FileDialogFilter> { filter };

        string startPath = Settings.WorkspaceDirectory;

        string? resPath = await MainWindowContext.TheMainWindow.ExecSaveFileDialog(
            dlgCtx, "Render video",
            startPath, "unnamed.mp4", filters);

        if (resPath == null)
            return;

        List<UInt64>? clipEnds = PreviewMedia.GetClipEnds();

        // This adds the increment to the shared clip duration once per render started, after a
        // file has been chosen.
        AppContext.VideoSceneClipDuration += incr;

        // The end of the last clip gives the total duration and sets the progress bar's maximum.
        // Last() throws if the list is empty.
        UInt64 duration = clipEnds.Last();

        ProgressBarDialog pvd = new ProgressBarDialog("Rendering",
            "Rendering video...");
        pvd.PB.Minimum = 0;
        pvd.PB.Maximum = (double)duration;

        // Publishing the dialog's ProgressManager on the app window lets the rendering code report
        // progress. It is cleared again after the render finishes.
        AppContext.AppWindow.PM = pvd.ProgressManager;

        pvd.ShowDialogWithGuard(this);

        var friendlyName = videoScene.Name;

        // The extension picks the output format. ".ws_vid" goes to RenderToVelsanix; anything
        // else, including .mp4, goes to RenderToMpeg.
        if (resPath.EndsWith(".ws_vid"))
        {
            // The render runs on a thread-pool thread so the UI stays responsive. The await
            // resumes on the UI thread before the dialog is closed.
            await Task.Run(() =>
            {
                RenderEngineOperations.RenderToVelsanix(
                    renderEngine, resPath, friendlyName, 1);
            });
        }
        else
        {
            await Task.Run(() =>
            {
                RenderEngineOperations.RenderToMpeg(
                    renderEngine, resPath, friendlyName, 1, 1);
            });
        }

        // Close and clearing PM run only after the render task completes; if it throws, these
        // lines are skipped.
        pvd.Close();
        AppContext.AppWindow.PM = null;
    }

    private void renderVideoSceneButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnRenderVideoSceneClick();
    }

    /// <summary>
    /// Renders the selected show to a video file, working on a clone of the show so the rendering
    /// setup does not touch the original.
    /// </summary>
    private async void OnRenderVideoShowClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
     
        Show? show = AppContext.SelectedShow;

        if (show == null)
            return;

        // Clone returns an object, and the as-cast yields null when it is not a Show. The method
        // then stops.
        Show? origShow = show.Clone() as Show;

        if (origShow == null)
            return;

        VideoShowViewModel vsVM = new
            VideoShowViewModel(origShow);

        VideoShowBaseControl vsUC = vsVM.VSUC;

        PreviewMedia pm = vsUC.PreviewMedia;

        if (pm == null)
            return;

        var renderEngine = pm.RenderEngine;

        // The engine's showConfig is swapped for the cloned show's Config only while Init and
        // GetClips run, and the old config is restored right after.
        ShowConfig oldShowConfig = renderEngine.showConfig;
        renderEngine.showConfig = origShow.Config;
        renderEngine.Init();

        FilterOptions fo = new FilterOptions();
        // FilterType.None is set before the clips are fetched.
        fo.FilterType = FilterType.None;
        List<MediaItem>? items = pm.GetClips(fo);

        renderEngine.showConfig = oldShowConfig;

        // A null clip list ends the method before any prompt or dialog.
        if (items is null)
            return;

        pm.MediaItemChanged(fo, 0);

        // The cloned show's control is flagged as modified before rendering.
        vsUC.IsShowModified = true;

        var result = await MessageBox.Show("Render video?", "Render video",
            MessageBox.MessageBoxButtons.YesNo);

        if (result != MessageBox.MessageBoxResult.Yes)
            return;

        using var dlgCtx = new WindowContextSetter(AppContext.LastOpenedWindow);

        FileDialogFilter filter = new FileDialogFilter();
        filter.Name = "Video Files";
        filter.Extensions = new List<string> { "mp4", "ws_vid" };
        List<FileDialogFilter> filters = new List<FileDialogFilter> { filter };

        string startPath = Settings.WorkspaceDirectory;

        string? path = await MainWindowContext.TheMainWindow.ExecSaveFileDialog(
            dlgCtx, "Render video",
            startPath, "unnamed.mp4", filters);

        if (path == null)
            return;

        // Clip ends come from the preview media, and the last one sets the progress range, as in
        // the scene render.
        List<UInt64>? clipEnds = pm.GetClipEnds();

        UInt64 duration = clipEnds.Last();

        ProgressBarDialog pvd = new ProgressBarDialog("Rendering",
            "Rendering video...");
        pvd.PB.Minimum = 0;
        pvd.PB.Maximum = (double)duration;

        AppContext.AppWindow.PM = pvd.ProgressManager;

        pvd.ShowDialogWithGuard(AppContext.LastOpenedWindow);

        // The output is always given the name "show", not the show's own name.
        var friendlyName = "show";

        // The extension picks the output format here too: ".ws_vid" goes to RenderToVelsanix and
        // every other path to RenderToMpeg.
        if (path.EndsWith(".ws_vid"))
        {
            await Task.Run(() =>
            {
                RenderEngineOperations.RenderToVelsanix(
                    renderEngine, path, friendlyName, 1);
            });
        }
        else
        {
            await Task.Run(() =>
            {
                RenderEngineOperations.RenderToMpeg(
                    renderEngine,
                    path, friendlyName,
                    1, 1);
            });
        }

        // The progress dialog is closed and PM is cleared only after the awaited render returns.
        pvd.Close();
        AppContext.AppWindow.PM = null;
    }

    private void renderVideoShowButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnRenderVideoShowClick();
    }

    /// <summary>
    /// Imports a show archive and inserts the show it contains, following the same
    /// extract-then-read flow as scene and bank import.
    /// </summary>
    private async void OnImportShowClick()
    {
        using var _ = LockManager.Instance.WriteLock();
        HideTemporaryTopPanel();
        using var dlgCtx = new WindowContextSetter(AppContext.LastOpenedWindow);
        FileDialogFilter filter = new FileDialogFilter();
        filter.Name = "LSS Show Files";
        filter.Extensions = new List<string> { LSS.Settings.LSSShowFilesExtension };
        List<FileDialogFilter> filters = new List<FileDialogFilter> { filter };

        string? lastPath = AppSettings.Instance.LastUsedExportPath;

        string? directory = null;
        if (!string.IsNullOrEmpty(lastPath))
            directory = Path.GetDirectoryName(lastPath);

        string? path = await MainWindowContext.TheMainWindow.ExecOpenFileDialog(
            dlgCtx, "Import Show", directory, filters);

        if (path != null)
        {
            HideTemporaryTopPanel();
         
            string directoryName = Path.GetDirectoryName(path);
            AppSettings.Instance.LastUsedExportPath = directoryName;

            string tempPath = SystemGlobals.DataPath;
            tempPath = Path.Combine(tempPath, "temp");
            LSS.Settings.EnsureDirectoryExists(tempPath);

            string fileName = path;

            using (ZipArchive archive = ZipFile.OpenRead(fileName))
            {
                foreach (var entry in archive.Entries)
                {
                    string filePath = Path.Combine(tempPath, entry.Name);
                    LSS.Settings.EnsureFileNotExists(filePath);
                    entry.ExtractToFile(filePath);

                    var binaryFormatter = new VelsaNixBinaryReader(filePath);
                    // LoadShow takes no version argument, unlike LoadBank.
                    Show show = binaryFormatter.LoadShow();

                    if (AppContext.IsIPAddressValid)
                    {
                        // InsertShowAction runs on its own, without a selection snapshot or a
                        // change of show selection. As with the other imports, only the first
                        // entry is used.
                        ExecuteCommand(new InsertShowAction(show));
                        return;
                    }
                    else
                    {
                        ExecuteCommand(new InsertShowAction(show));
                        return;
                    }
                }
            }
        }
    }

    private void importShowButton_OnClick(object sender, RoutedEventArgs args)
    {
        OnImportShowClick();
    }
}
