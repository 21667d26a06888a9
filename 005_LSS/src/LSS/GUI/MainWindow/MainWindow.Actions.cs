/*
 * Handles the main window's bank, scene and show buttons, its settings dialogs and its import,
 * export and render actions. Most synchronous handlers follow the same steps: take the write lock
 * from LockManager, hide the temporary top panel, then either open a dialog or build a
 * MultiCommand2 that runs on WindowContext.ExecuteCommand. Each `*_OnClick` routed-event handler
 * only forwards to a matching `On...Click` style method, so keyboard or menu paths can reuse the
 * same logic. Rename dialogs and scene editors report back through events whose handlers take the
 * lock again before changing state. The import, export and render actions hand off to async
 * WindowContext methods without taking the lock.
 */
using System;
using Avalonia.Interactivity;
using LSS.Commands.Controls;
using LSS.Commands.Controls.Demos;
using LSS.Data.Scenes.MultiScenes;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.Mapping;
using LSS.GUI.MultiScenes;
using LSS.GUI.Others;
using LSS.GUI.Scenes;
using LSS.GUI.SDCards;
using LSS.GUI.StartupCommands;
using LSS.GUI.StripScenes;
using LSS.GUI.Timelines;
using LSS.GUI.Tools;
using LSS.GUI.VideoScenes;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow
{
    public partial class MainWindow
    {
        /// <summary>
        /// Removes the selected bank as one composite command. It first updates shows that use the
        /// bank and applies the factory's bank-removal steps and the demos cleanup. It clears the
        /// selection, removes the bank, and finally picks which bank to select, in one of three
        /// cases.
        /// </summary>
        private void OnRemoveBankClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                // With a single bank, bank 0 is removed and a new empty "Bank 1" is inserted and
                // selected, so the workspace is never left without a bank.
                if (AppContext.WEBanks.Count == 1)
                {
                    WindowContext.ExecuteCommand(

                        new MultiCommand2(

                            SceneCommandFactory.CreateShowUpdateCommands(new SceneKey(-1, 0)),

                            SceneCommandFactory.CreateRemoveBankCommands(0),

                            new RemoveBankFromDemos(0),
                            new SelectBank(-1),
                            new RemoveBankCommand(0),

                            new InsertBankCommand(new SceneBank("Bank 1")),
                            new SelectBank(0),


                            true, "Remove " + AppContext.WEBanks[0].Name),
                        true);
                    return;
                }

                // Removing the first of several banks: the old second bank moves into slot 0, so
                // index 0 is selected again.
                if (AppContext.SelBankIndex == 0)
                {
                    WindowContext.ExecuteCommand(

                        new MultiCommand2(

                            SceneCommandFactory.CreateShowUpdateCommands(new SceneKey(-1, 0)),

                            SceneCommandFactory.CreateRemoveBankCommands(0),

                            new RemoveBankFromDemos(0),
                            new SelectBank(-1),
                            new RemoveBankCommand(0),

                            new SelectBank(0),


                            true, "Remove " + AppContext.WEBanks[0].Name),
                        true);

                    return;
                }

                // Any other bank: the bank before it is selected. For example, with SelBankIndex
                // 3, bank 3 is removed and bank 2 becomes selected. The label name is read here,
                // before the command runs and the bank disappears.
                WindowContext.ExecuteCommand(

                    new MultiCommand2(

                        SceneCommandFactory.CreateShowUpdateCommands(new SceneKey(-1, AppContext.SelBankIndex)),

                        SceneCommandFactory.CreateRemoveBankCommands(AppContext.SelBankIndex),

                        new RemoveBankFromDemos(AppContext.SelBankIndex),
                        new SelectBank(-1),
                        new RemoveBankCommand(AppContext.SelBankIndex),

                        new SelectBank(AppContext.SelBankIndex - 1),


                        true, "Remove " + AppContext.WEBanks[AppContext.SelBankIndex].Name),
                    true);
            }
        }

        /// <summary>
        /// Routed-event entry point; the lock and all logic live in OnRemoveBankClick.
        /// </summary>
        private void removeBankButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnRemoveBankClick();
        }

        /// <summary>
        /// Opens a rename dialog for the selected bank. The bank object travels with the dialog, so
        /// ChangeBankNameDialog_NameChanged can find it again when the name is confirmed.
        /// </summary>
        private void OnRenameBankClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                var window = AppContext.LastOpenedWindow;

                SceneBank bank = ApplicationHost.GetInstance().Context.SelectedBank;

                EditNameDialog changeBankNameDialog = new EditNameDialog("Rename Bank", bank.Name, bank);
                // The rename is applied only when the dialog raises TargetNameConfirmed; closing
                // it without confirming changes nothing.
                changeBankNameDialog.TargetNameConfirmed += ChangeBankNameDialog_NameChanged;
                changeBankNameDialog.ShowDialogWithGuard(window);
            }
        }

        private void renameBank_OnClick(object? sender, RoutedEventArgs args)
        {
            OnRenameBankClick();
        }

        /// <summary>
        /// Appends a new strip scene to the selected bank and selects it. Both uses of Scenes.Count
        /// are read while the command is built, before the insert runs, so both equal the new
        /// scene's index. With 4 scenes, the scene is inserted at 4 and 4 is selected.
        /// </summary>
        private void OnAddStripSceneClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                StripScene2 stripScene = new StripScene2();

                // GenerateUniqueSceneName takes a prefix so the new scene gets a name not already
                // used.
                stripScene.Name = GenerateUniqueSceneName("Strip Scene ");

                // Playback is stopped first, so no running scene is affected by the insert or the
                // change of selection.
                WindowContext.ExecuteCommand(

                    new MultiCommand2(

                        SceneCommandFactory.CreateStopPlaybackCommands(),

                        new InsertSceneAction(new SceneKey(AppContext.SelectedBank.Scenes.Count, AppContext.SelBankIndex), stripScene),
                        new SelectSceneAction3(AppContext.SelectedBank.Scenes.Count, 0, false, true, false),

                        true, ""),
                    true);

            }
        }

        private void addStripScene_OnClick(object? sender, RoutedEventArgs args)
        {
            OnAddStripSceneClick();
        }

        /// <summary>
        /// Same append-and-select sequence as OnAddStripSceneClick, but for a VideoScene.
        /// </summary>
        private void OnAddVideoSceneClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                VideoScene videoScene = new VideoScene();

                videoScene.Name = GenerateUniqueSceneName("Video Scene ");

                WindowContext.ExecuteCommand(

                    new MultiCommand2(

                        SceneCommandFactory.CreateStopPlaybackCommands(),

                        new InsertSceneAction(new SceneKey(AppContext.SelectedBank.Scenes.Count, AppContext.SelBankIndex), videoScene),
                        new SelectSceneAction3(AppContext.SelectedBank.Scenes.Count, 0, false, true, false),

                        true, ""),
                    true);

            }
        }

        private void addVideoScene_OnClick(object? sender, RoutedEventArgs args)
        {
            OnAddVideoSceneClick();
        }

        /// <summary>
        /// Same append-and-select sequence as OnAddStripSceneClick, but for a MultiScene.
        /// </summary>
        private void OnAddMultiSceneClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();


                MultiScene multiScene = new MultiScene();

                multiScene.Name = GenerateUniqueSceneName("Multi Scene ");

                WindowContext.ExecuteCommand(

                    new MultiCommand2(

                        SceneCommandFactory.CreateStopPlaybackCommands(),

                        new InsertSceneAction(new SceneKey(AppContext.SelectedBank.Scenes.Count, AppContext.SelBankIndex), multiScene),
                        new SelectSceneAction3(AppContext.SelectedBank.Scenes.Count, 0, false, true, false),

                        true, ""),
                    true);
            }
        }

        private void addMultiSceneButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnAddMultiSceneClick();
        }

        /// <summary>
        /// Removes the selected scene from the selected bank and leaves no scene selected.
        /// </summary>
        private void OnRemoveSceneClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                // -1 means no scene is selected, so there is nothing to remove.
                if (AppContext.SelSceneIndex == -1)
                    return;

                // The scene index and name are read while the command is built, before
                // RemoveSceneCommand runs, so the show updates and the label refer to the scene
                // being removed. The selection is cleared before the removal step.
                WindowContext.ExecuteCommand(

                    new MultiCommand2(

                        SceneCommandFactory.CreateRemoveSceneCommands(new SceneKey(AppContext.SelSceneIndex, AppContext.SelBankIndex)),

                        new SelectSceneAction3(-1, 0, false, true, false),

                        SceneCommandFactory.CreateShowUpdateCommands(new SceneKey(AppContext.SelSceneIndex, AppContext.SelBankIndex)),

                        new RemoveSceneCommand(AppContext.SelSceneIndex),

                        true, "Remove " + AppContext.SelectedBank.Scenes[AppContext.SelSceneIndex].Name),
                    true);
            }
        }

        private void removeSceneButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnRemoveSceneClick();
        }


        /// <summary>
        /// Opens the editor window that matches the runtime type of the last selected scene. A
        /// scene of any other type opens nothing.
        /// </summary>
        private void OnEditSceneClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                if (AppContext.SelSceneIndex == -1)
                    return;

                var x = AppContext.LastSelectedScene as StripScene2;

                if (x != null)
                {
                    StripSceneWindow sceneWindow =
                        new StripSceneWindow(x);

                    sceneWindow.OpenDialog(this, true);

                    // When the editor saves, SceneWindow_Saved applies the change.
                    sceneWindow.SceneSaved += SceneWindow_Saved;

                    return;
                }

                if (AppContext.LastSelectedScene is VideoScene)
                {
                    VideoScene videoScene = AppContext.LastSelectedScene as VideoScene;

                    VideoSceneWindow videoSceneWindow =
                        new VideoSceneWindow(videoScene);

                    videoSceneWindow.OpenDialog(this, true);

                    videoSceneWindow.SceneSaved += SceneWindow_Saved;

                    return;
                }

                if (AppContext.LastSelectedScene is MultiScene)
                {
                    MultiScene multiScene = AppContext.LastSelectedScene as MultiScene;

                    MultiSceneWindow multiSceneWindow =
                        new MultiSceneWindow(multiScene, "Multi scene");

                    multiSceneWindow.OpenDialog(this, true);

                    multiSceneWindow.SceneSaved += SceneWindow_Saved;
                }
            }
        }

        private void editSceneButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnEditSceneClick();
        }

        /// <summary>
        /// Handles the save event from the scene editors. It takes the write lock itself because it
        /// is called back from the editor window, outside the click handler's lock.
        /// </summary>
        private void SceneWindow_Saved(SceneKey sceneAddress, Scene origScene, Scene newScene)
        {
            using (LockManager.Instance.WriteLock())
            {
                OnSceneChanged(sceneAddress, origScene, newScene);
            }
        }


        /// <summary>
        /// Toggles play/pause on the timeline control of the selected show. Nothing happens when no
        /// show is selected or no control is found for its timeline. It takes no lock;
        /// OnPlayPauseShowClick supplies it.
        /// </summary>
        private void PlayPauseShow()
        {
            ScenePreview show = AppContext.SelectedShow;

            if (show != null)
            {
                TimelineUC timelineUC =
                    AppContext.GetTimelineUCByTimeline(show.Timeline);

                timelineUC?.PlayPause();
            }
        }

        /// <summary>
        /// Starts playback from the highlighted position on the selected show's timeline control,
        /// with the same no-show and no-control checks as PlayPauseShow.
        /// </summary>
        private void PlayFromShow()
        {
            ScenePreview show = AppContext.SelectedShow;

            if (show != null)
            {
                TimelineUC timelineUC =
                    AppContext.GetTimelineUCByTimeline(show.Timeline);

                timelineUC?.PlayFromHighlight();
            }
        }

        /// <summary>
        /// Returns the result of the timeline control's Stop. It returns false when there is no
        /// selected show or no control for its timeline.
        /// </summary>
        private bool StopShow()
        {
            ScenePreview show = AppContext.SelectedShow;

            if (show != null)
            {
                TimelineUC timelineUC =
                    AppContext.GetTimelineUCByTimeline(show.Timeline);

                if (timelineUC != null)
                    return timelineUC.Stop();
            }

            return false;
        }

        /// <summary>
        /// These three wrappers only add the write lock around the play/stop helpers.
        /// </summary>
        private void OnPlayPauseShowClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                PlayPauseShow();
            }
        }

        private void OnPlayFromShowClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                PlayFromShow();
            }
        }

        private void OnStopShowClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                StopShow();
            }
        }

        /// <summary>
        /// Creates a show with a unique name and adds it as the selected show.
        /// </summary>
        private void OnAddShowClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                ScenePreview show = new ScenePreview(GenerateUniqueShowName());

                // Extends the new show's timeline until its row count reaches
                // Timeline.GetTracksCount(). For example, 1 row with 4 tracks gives three
                // ExtendByOneRow calls. A timeline that already has enough rows is left as it is.
                while (show.Timeline.GetRows().Count < Timeline.GetTracksCount())
                    show.Timeline.ExtendByOneRow();

                // Playback is stopped and the show and scene selections are cleared before the
                // insert. WEShows.Count is read while the command is built, before
                // InsertShowAction runs, and that value is used as the index to select.
                WindowContext.ExecuteCommand(

                    new MultiCommand2(

                        SceneCommandFactory.CreateStopPlaybackCommands(),

                        new SelectShowAction(-1),

                        new SelectSceneAction3(-1, 0, false, true, false),

                        new InsertShowAction(show),

                        new SelectShowAction(AppContext.WEShows.Count),

                        true, ""),
                    true);
            }
        }

        private void addShowButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnAddShowClick();
        }

        /// <summary>
        /// Called when the bank rename dialog is confirmed. The dialog's tag object is cast back to
        /// a SceneBank and its current index is looked up. The index is looked up at confirm time
        /// rather than stored when the dialog opened.
        /// </summary>
        private void ChangeBankNameDialog_NameChanged(string name, object obj)
        {
            using (LockManager.Instance.WriteLock())
            {
                SceneBank bank = obj as SceneBank;

                int bankIndex = AppContext.WEBanks.Banks.IndexOf(bank);

                WindowContext.ExecuteCommand(
                    new RenameBankAction(bankIndex, name), true);
            }
        }

        /// <summary>
        /// Opens a rename dialog for the selected show, or returns when no show is selected. The
        /// dialog is centred on its parent after ShowDialogWithGuard is called.
        /// </summary>
        private void OnRenameShowClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                ScenePreview show = AppContext.SelectedShow;

                if (show == null)
                    return;

                int n = AppContext.WEShows.IndexOf(show);

                EditNameDialog changeShowNameDialog = new EditNameDialog("Rename Show", show.Name, (object)show);
                changeShowNameDialog.TargetNameConfirmed += ChangeShowNameDialog_NameChanged;
                changeShowNameDialog.ShowDialogWithGuard(AppContext.LastOpenedWindow);
                CenterDialogInParent(changeShowNameDialog);
            }
        }

        private void renameShowButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnRenameShowClick();
        }

        /// <summary>
        /// Called when the show rename dialog is confirmed. Like the bank version, it finds the
        /// show's index at confirm time and runs RenameShowAction with the new name.
        /// </summary>
        private void ChangeShowNameDialog_NameChanged(string name, object obj)
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                ScenePreview show = obj as ScenePreview;
                int n = AppContext.WEShows.IndexOf(show);

                WindowContext.ExecuteCommand(
                    new RenameShowAction(n, name), true);
            }
        }

        /// <summary>
        /// Removes the selected show. It does so only when a timeline control exists for the show's
        /// timeline; without one the method does nothing.
        /// </summary>
        private void OnRemoveShowClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                if (AppContext.SelShowIndex == -1)
                    return;

                ScenePreview show = AppContext.SelectedShow;

                TimelineUC timelineUC =
                    ApplicationHost.GetInstance().Context.GetTimelineUCByTimeline(show.Timeline);

                if (timelineUC != null)
                {
                    TimelinePlayer timelinePlayer =
                        ApplicationHost.GetInstance().Context.GetTimelinePlayerByTimeline(show.Timeline);

                    // The show's own timeline player is stopped at position 0 before the removal
                    // command is built.
                    timelinePlayer.Stop(0);

                    Workspace2 ws = ApplicationHost.GetInstance().Context.Workspace;

                    int showIndex = ws.WEShows.IndexOf(show);

                    int selectedShowIndex;

                    // Picks the show to select after removal. The only show leaves -1 (none). The
                    // first of several selects 0, because the next show moves into that slot. Any
                    // other selects the previous show. For example, removing index 2 of 3 selects
                    // 1.
                    if (ws.WEShows.Shows.Count == 1)
                        selectedShowIndex = -1;
                    else if (showIndex == 0)
                        selectedShowIndex = 0;
                    else
                        selectedShowIndex = showIndex - 1;

                    // Playback stops, the show's dependants and demo references are cleaned up,
                    // and the selections are cleared before RemoveShowCommand runs. After the
                    // removal the new show is selected and the active timeline is reset to
                    // ShowSelection.Empty.
                    WindowContext.ExecuteCommand(

                        new MultiCommand2(

                            SceneCommandFactory.CreateStopPlaybackCommands(),

                            SceneCommandFactory.CreateRemoveShowCommands(showIndex),

                            new RemoveShowFromDemos(showIndex),

                            new SelectShowAction(-1),

                            new SelectSceneAction3(-1, 0, false, true, false),

                            new RemoveShowCommand(showIndex),

                            new SelectShowAction(selectedShowIndex),

                            new ActivateTimelineAction(ShowSelection.Empty),

                            true, "Remove " + show.Name),
                        true);
                }
            }
        }

        private void removeShowButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnRemoveShowClick();
        }

        /// <summary>
        /// Opens the mapping dialog. The workspace is then flagged as changed whether or not
        /// anything was edited.
        /// </summary>
        private void OnMappingClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                MappingWindow w = new MappingWindow();

                w.OpenDialog(this, true);

                WindowContext.ChangesDetected = true;
            }
        }

        private void mappingButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnMappingClick();
        }

        /// <summary>
        /// Opens the controls dialog and then flags the workspace as changed, in the same way as
        /// OnMappingClick.
        /// </summary>
        private void OnControlsClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                LSS.GUI.Controls.ControlsWindow w = new LSS.GUI.Controls.ControlsWindow();

                w.OpenDialog(this, true);

                WindowContext.ChangesDetected = true;
            }
        }

        private void controlsButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnControlsClick();
        }

        /// <summary>
        /// Opens the start-commands editor for the last selected scene, then flags the workspace as
        /// changed.
        /// </summary>
        private void SceneStartCommandsClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                SceneStartCommandsWindow w =
                    new SceneStartCommandsWindow(AppContext.LastSelectedScene);

                w.OpenDialog(this, true);

                WindowContext.ChangesDetected = true;
            }
        }

        private void sceneStartCommandsButton_OnClick(object? sender, RoutedEventArgs args)
        {
            SceneStartCommandsClick();
        }

        /// <summary>
        /// Opens the end-commands editor for the last selected scene, then flags the workspace as
        /// changed.
        /// </summary>
        private void SceneEndCommandsClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                SceneEndCommandsWindow w =
                    new SceneEndCommandsWindow(AppContext.LastSelectedScene);

                w.OpenDialog(this, true);

                WindowContext.ChangesDetected = true;
            }
        }

        private void sceneEndCommandsButton_OnClick(object? sender, RoutedEventArgs args)
        {
            SceneEndCommandsClick();
        }

        /// <summary>
        /// Opens the startup commands dialog and then sets ChangesDetected.
        /// </summary>
        private void OnStartupCommandsClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                StartupCommandsWindow w = new StartupCommandsWindow();

                w.OpenDialog(this, true);

                WindowContext.ChangesDetected = true;
            }
        }

        private void statupCommandsButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnStartupCommandsClick();
        }

        /// <summary>
        /// Opens the workspace settings dialog. Unlike most dialog handlers here, it does not set
        /// ChangesDetected afterwards.
        /// </summary>
        private void OnWorkspaceSettingsClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                WorkspaceSettingsWindow w = new WorkspaceSettingsWindow();

                w.OpenDialog(this, true);
            }
        }

        private void workspaceSettingsButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnWorkspaceSettingsClick();
        }

        /// <summary>
        /// Opens the software settings dialog, also without setting ChangesDetected.
        /// </summary>
        private void OnSoftwareSettingsClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                SoftwareSettingsWindow w = new SoftwareSettingsWindow();

                w.OpenDialog(this, true);
            }
        }

        private void softwareSettingsButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnSoftwareSettingsClick();
        }

        /// <summary>
        /// Opens the LSS SPI settings dialog and then sets ChangesDetected.
        /// </summary>
        private void OnLssSpiSettingsClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                LSSSPISettingsWindow w = new LSSSPISettingsWindow();

                w.OpenDialog(this, true);

                WindowContext.ChangesDetected = true;
            }
        }

        private void lssSpiSettingsButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnLssSpiSettingsClick();
        }

        /// <summary>
        /// Edits the workspace's foreground layer in the multi-scene editor, titled "Foreground",
        /// and flags the workspace as changed.
        /// </summary>
        private void OnForegroundClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                MultiSceneWindow w =
                    new MultiSceneWindow(AppContext.WELayers.Foreground, "Foreground");

                w.OpenDialog(this, true);

                WindowContext.ChangesDetected = true;
            }
        }

        private void foregroundButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnForegroundClick();
        }

        /// <summary>
        /// Opens the SD card dialog. Here ChangesDetected is not set directly; it is set only when
        /// the dialog raises Saved.
        /// </summary>
        private void OnExportToSDCardClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                SDCardWindow w = new SDCardWindow();

                w.OpenDialog(this, true);

                w.Saved += ExportSDCardWindow_Saved;
            }
        }

        /// <summary>
        /// Takes the write lock because it runs from the dialog's Saved event, outside the click
        /// handler's lock.
        /// </summary>
        private void ExportSDCardWindow_Saved()
        {
            using (LockManager.Instance.WriteLock())
            {
                WindowContext.ChangesDetected = true;
            }
        }

        private void exportToSDCardButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnExportToSDCardClick();
        }

        /// <summary>
        /// These async void wrappers await WindowContext's import, export and render tasks without
        /// taking the write lock. An exception from the awaited task is rethrown through the async
        /// void method, not returned to the click handler.
        /// </summary>
        private async void OnExportSceneClick()
        {
            await WindowContext.ExportSceneAsync();
        }

        private void exportSceneButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnExportSceneClick();
        }


        private async void OnExportBankClick()
        {
            await WindowContext.ExportBankAsync();
        }

        private void exportBankButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnExportBankClick();
        }

        private async void OnExportShowClick()
        {
            await WindowContext.ExportShowAsync();
        }

        private void exportShowButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnExportShowClick();
        }

        private async void OnImportSceneClick()
        {
            await WindowContext.ImportSceneAsync();
        }

        private void importSceneButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnImportSceneClick();
        }

        private async void OnImportBankClick()
        {
            await WindowContext.ImportBankAsync();
        }

        private void importBankButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnImportBankClick();
        }


        /// <summary>
        /// Renders the selected video scene through WindowContext; the handler does no work of its
        /// own.
        /// </summary>
        private async void OnRenderVideoSceneClick()
        {
            await WindowContext.RenderVideoSceneAsync();
        }

        private void renderVideoSceneButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnRenderVideoSceneClick();
        }


        /// <summary>
        /// Renders the show through WindowContext, in the same way as OnRenderVideoSceneClick.
        /// </summary>
        private async void OnRenderVideoShowClick()
        {
            await WindowContext.RenderVideoShowAsync();
        }

        private void renderVideoShowButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnRenderVideoShowClick();
        }

        /// <summary>
        /// Imports a show through WindowContext; like the other import actions, it takes no lock
        /// here.
        /// </summary>
        private async void OnImportShowClick()
        {
            await WindowContext.ImportShowAsync();
        }

        private void importShowButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnImportShowClick();
        }
    }
}
