/*
 * Partial main window class that exposes its commands as bindable properties and handles the
 * window's life cycle. On close it stops playback, offers to save a changed workspace and then
 * stops pattern output, ends frame reading and saves settings. On open it creates the workspace
 * windows, shows the ones marked for startup and reopens the last workspace. It also builds a
 * native "Open Recent" submenu that rebuilds when the recent-files list changes. It records the
 * window's position and size under a shared write lock, so that a layout save can restore the
 * original bounds.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Runtime;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using FenbeRa;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;

namespace LSS.GUI.MainWindow
{
    public partial class MainWindow : LSSWindow
    {
        /// <summary>
        /// Each property below returns a command stored in a field of the same window, so markup
        /// can bind to it without reaching the fields.
        /// </summary>
        public ICommand RemoveBankCommand => removeBankClickCommand;

        public ICommand AddStripSceneCommand => addStripSceneClickCommand;

        public ICommand AddVideoSceneCommand => addVideoSceneClickCommand;

        public ICommand AddMultiSceneCommand => addMultiSceneClickCommand;

        public ICommand RemoveSceneCommand => removeSceneClickCommand;

        public ICommand EditSceneCommand => editSceneClickCommand;

        public ICommand PlayPauseShowCommand => playPauseShowClickCommand;

        public ICommand PlayFromShowCommand => playFromShowClickCommand;

        public ICommand StopShowCommand => stopShowClickCommand;

        public ICommand AddShowCommand => addShowClickCommand;

        public ICommand RenameShowCommand => renameShowClickCommand;

        public ICommand RemoveShowCommand => removeShowClickCommand;

        public ICommand MappingCommand => mappingClickCommand;

        public ICommand ControlsCommand => log;

        public ICommand SceneStartCommandsCommand => sceneStartCommandsClickCommand;

        public ICommand SceneEndCommandsCommand => sceneEndCommandsClickCommand;

        public ICommand StartupCommandsCommand => startupCommandsClickCommand;

        public ICommand WorkspaceSettingsCommand => workspaceSettingsClickCommand;

        public ICommand SoftwareSettingsCommand => softwareSettingsClickCommand;

        public ICommand LssSpiSettingsCommand => lssSpiSettingsClickCommand;

        public ICommand BackgroundCommand => lon;

        public ICommand ForegroundCommand => foregroundClickCommand;

        public ICommand ExportToSDCardCommand => exportToSDCardCommand;

        public ICommand ExportSceneCommand => exportSceneClickCommand;

        public ICommand ExportBankCommand => exportBankClickCommand;
        
        public ICommand ExportShowCommand => exportShowClickCommand;

        public ICommand ImportSceneCommand => importSceneClickCommand;

        public ICommand ImportBankCommand => importBankClickCommand;

        public ICommand ImportShowCommand => importShowClickCommand;

        public ICommand RenderVideoSceneCommand => renderVideoSceneClickCommand;

        public ICommand RenderVideoShowCommand => renderVideoShowClickCommand;

        public ICommand RemoveUnusedScenesButtonCommand => removeUnusedScenesButtonCommand;
        
        public ICommand ResetCommand => resetClickCommand;

        public ICommand Layout1Command => layout1ClickCommand;

        public ICommand Layout2Command => layout2ClickCommand;

        public ICommand Layout3Command => layout3ClickCommand;

        public ICommand FullscreenLSSCommand => fullscreenLSSCommand;
        public ICommand EditModeCommand => editModeCommand;

        public ICommand AboutCommand => aboutClickCommand;

        public ICommand HelpCommand => helpClickCommand;

        public ICommand FeedbackCommand => feedbackClickCommand;

        /// <summary>
        /// Returns false to cancel closing when saving fails; otherwise the base class decides. The
        /// finally block runs after the try exits and shuts down output and persists application
        /// settings.
        /// </summary>
        protected override async Task<bool> OnClosing()
        {
            try
            {

                // Playback is stopped before the save prompt, so the show is not running while the
                // workspace is saved or discarded.
                if (AppContext.PlayState is PlayState.Playing or PlayState.Paused)
                    await AppContext.ShowPlayer.Stop();

                if (AppContext.IsWorkspaceChanged)
                {
                    var yesNo = await MessageBoxManager.GetMessageBoxStandard("Confirm", "Save changes?", ButtonEnum.YesNo).ShowAsync();

                    if (yesNo == ButtonResult.Yes)
                    {
                        // A failed save returns false, which keeps the window open.
                        if (!await AppContext.SaveWorkspace())
                            return false;
                    }
                    else
                        AppContext.IsWorkspaceChanged = false;
                }
                // Clearing this flag makes OnPositionChanged and OnSizeChanged return early, so
                // moves or resizes during closing no longer write into the workspace settings.
                this.IsOpenedAndPositionAndSizeInitialized = false;

                return await base.OnClosing();
            }
            finally
            {
                AppContext.PlayState = PlayState.Closing;

                // The previous path may have no pattern; only an existing pattern has its output
                // stopped.
                var pattern = AppContext.Settings.PreviousPath.Pattern;

                if (pattern != null)
                    await pattern.OutputPattern.Stop();

                // Frame reading is finished before the settings are written.
                VideoMixer.Instance.FinishReadFrames();

                AppContext.Settings.Save();
            }
        }

        public override void UpdateControls()
        {
            // ShowsUC is null until that control exists, so updates before then are skipped.
            if (ShowsUC != null)
                ShowsUC.UpdateControls();
        }

        /// <summary>
        /// async void handler: exceptions after the first await are not returned to a caller. A
        /// null window list aborts the whole startup.
        /// </summary>
        protected override async void OnOpened()
        {
            var result = await CreateWindows();
            if (result == null)
                return;

            // Commands stay disabled, presentation is disarmed and blackout is on while the
            // windows are being set up.
            AppContext.DisableCommands();
            AppContext.Player.Powerpoint.Armed = false;
            AppContext.ShowPlayer.UI.Blackout = true;
            OnSizeChanged(Size);

            UpdateTitle();

            AppContext.PlayState = PlayState.Idle;
            AppContext.ProgressBar.Stop();
            // With an empty window list, commands are not re-enabled here and no workspace is
            // reopened.
            if (0 != result.Count)
            {
                await Task.Delay(50);

                if (AppContext.WindowsSettings.IsOpenWindowsOnStartup)
                {
                    foreach (var wnd in result)
                    {
                        // Only windows flagged to open on startup are handled; the rest stay
                        // closed.
                        if (!wnd.IsOpenWindowOnStartup)
                            continue;

                        
                        // The preview is toggled before the window opens, so it appears with the
                        // preview already in its startup state.
                        if (wnd is LSSPubWindowWithController lssPubWindowWithController && lssPubWindowWithController.IsEnablePreviewOnStartup)
                            lssPubWindowWithController.ToggleShowPreview();

                        // The freeze flag is set for the duration of the open; the finally block
                        // resets it even if opening throws.
                        wnd.isFreezePositionAndSizeOn = true;

                        try
                        {
                            // The main window is shown directly only when non-owned windows exist,
                            // and only in that case is the version check started. Every other
                            // window goes through OpenNewWindow.
                            if (wnd == NDWindow.MainWindow && NDWindow.NonOwnedWindows.Length > 0)
                            {
                                wnd.IsOpenedOnStartup = true;
                                wnd.Show();
                                CheckForNewVersionAsync();
                            }
                            else
                                wnd.OpenNewWindow();
                        }
                        finally
                        {
                            wnd.isFreezePositionAndSizeOn = false;
                        }
                    }
                }
                
                AppContext.EnableCommands();

                // The backup timer follows the workspace setting once startup has finished.
                Workspace.PeriodicBackup.Instance.Enabled = AppContext.WorkspaceSettings.PeriodicBackupEnabled;

                new FrmProgramingOptions(string.Empty, Fpga.ProgramingOptfeatures.Storage);

                // Reopens the last workspace, passing on whether it was a temporary one.
                await OpenOpenWorkspace(AppContext.Settings.AppSettings.LastWorkspace, AppContext.Settings.AppSettings.LastWorkspaceIsTemporary);
            }
        }

        /// <summary>
        /// Fire-and-forget check: its result text goes into SafeArea.String, with null becoming an
        /// empty string. Any exception finishes frame reading and ends the process with exit code
        /// 0.
        /// </summary>
        private async void CheckForNewVersionAsync()
        {
            try
            {
                var ret = await AppHelper.CheckIfIsNewVersionAvailable(false);
                AppContext.SafeArea.String = ret ?? string.Empty;
            }
            catch (Exception)
            {
                VideoMixer.Instance.FinishReadFrames();
                Environment.Exit(0);
            }
        }

        /// <summary>
        /// Replaces the current workspace with a blank one. Commands are disabled and cleared while
        /// the workspace is recreated, and its paths and title are reset before commands are
        /// enabled again.
        /// </summary>
        private void InitEmptyWorkspace()
        {
            AppContext.SaveBeforeExit();
            AppContext.MainWindow.WindowContext.DisableCommands();
            AppContext.MainWindow.WindowContext.ClearCommands();

            AppContext.Workspace.CreateNewWorkspace();
            AppContext.Paths.WorkspacePath = "";
            AppContext.Paths.WorkspaceDirectoryPath = "";
            AppContext.MainWindow.Title = AppContext.MainWindow.DefaultTitle;
            AppContext.MainWindow.WindowContext.EnableCommands();

            // Seeds the blank workspace with one bank, one SD card and one active fixed grid;
            // index 0 then selects the first bank in the list.
            AppContext.WEBanks.Add(new SceneBank("Bank 1"));
            AppContext.WESDCards.Add(new SdCard("SD card 1"));
            AppContext.WEGrids.Add(new FixedGrid() { IsActive = true });
            AppContext.SelBankIndex = 0;

            BanksUC.UpdateControls();

            AppContext.LastOpenedWindow.WindowContext.UpdateTitle();
            AppContext.ProgressBar.Stop();

            // The command queue resumes processing only if it is enabled.
            if (CommandQueue.GetInstance().IsEnabled)
                CommandQueue.GetInstance().StartProcessing();
        }

        /// <summary>
        /// Finds File menu → Recent Submenu → (here will insert the items bellow)
        /// </summary>
        private void InitNativeOpenRecentMenu()
        {
            // Without a top level or a native menu nothing is added and no change listener is
            // attached.
            var topLevel = TopLevel.GetTopLevel(this);
            if (topLevel == null) return;

            var nativeMenu = NativeMenu.GetMenu(topLevel);
            if (nativeMenu == null) return;

            // Find top-level "File" submenu
            var fileItem = nativeMenu.Items
                .OfType<NativeMenuItem>()
                .FirstOrDefault(i => i.Header == "_File" || i.Header == "File");

            // The File item is matched by the exact header "_File" or "File". When it has no
            // submenu, an empty one is created so the new item has somewhere to go.
            if (fileItem == null) return;
            if (fileItem.Menu == null) fileItem.Menu = new NativeMenu();

            // This is the submenu under File
            openRecentNativeSubMenu = new NativeMenu();

            // Create a single item holding the submenu
            openRecentNativeItem = new NativeMenuItem
            {
                Header = "Open Recent",
                Menu = openRecentNativeSubMenu
            };

            // Insert the item inside File under Open
            int insertIndex = FindNativeMenuItemIndex(fileItem.Menu, "Open");
            // The new item goes right after "Open"; when "Open" is missing it goes at position 1.
            // Example: File items [New, Open, Save] give index 1, so it is inserted at 2.
            if (insertIndex < 0)
                insertIndex = 1;
            else
                insertIndex += 1;

            fileItem.Menu.Items.Insert(insertIndex, openRecentNativeItem);

            // Build submenu entries
            RebuildOpenRecentNativeMenuItems();

            // Watch future changes
            var recent = AppContext?.Paths?.RecentWorkspaceFiles as INotifyCollectionChanged;
            if (recent != null)
            {
                // Removing the handler before adding it keeps a single subscription if this method
                // runs more than once.
                recent.CollectionChanged -= RecentWorkspaceFiles_CollectionChanged;
                recent.CollectionChanged += RecentWorkspaceFiles_CollectionChanged;
            }
        }

        /// <summary>
        /// Linear scan returning the index of the first NativeMenuItem whose header equals the text
        /// exactly (case-sensitive), or -1 when none does. Separators and other non-NativeMenuItem
        /// entries are skipped.
        /// </summary>
        private int FindNativeMenuItemIndex(NativeMenu menu, string header)
        {
            NativeMenuItem? item = null;

            for (int i = 0; i < menu.Items.Count; i++)
            {
                item = menu.Items[i] as NativeMenuItem;
                if (item != null && item.Header == header)
                    return i;
            }

            return -1;
        }


        /// <summary>
        /// The collection may change off the UI thread; Post queues the rebuild onto the UI thread
        /// instead of touching menu items here.
        /// </summary>
        private void RecentWorkspaceFiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            Dispatcher.UIThread.Post(
                () => RebuildOpenRecentNativeMenuItems());
        }

        /// <summary>
        /// Does nothing until InitNativeOpenRecentMenu has created both menu objects. Each call
        /// discards every entry and rebuilds from the current recent list.
        /// </summary>
        private void RebuildOpenRecentNativeMenuItems()
        {
            if (openRecentNativeSubMenu == null || openRecentNativeItem == null)
                return;

            openRecentNativeSubMenu.Items.Clear();

            // Blank paths are dropped and duplicates are removed ignoring case, keeping the first
            // spelling; at most 20 remain. Example: ["a.lss", "A.LSS", " ", "b.lss"] becomes
            // ["a.lss", "b.lss"].
            var recent = AppContext.Paths.RecentWorkspaceFiles
                ?.Where(p => !string.IsNullOrWhiteSpace(p))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Take(20)
                .ToList();

            // An empty or missing list shows one disabled placeholder and disables the "Open
            // Recent" item itself.
            if (recent == null || recent.Count == 0)
            {
                openRecentNativeSubMenu.Items.Add(new NativeMenuItem
                {
                    Header = "(no recent files)",
                    IsEnabled = false
                });

                openRecentNativeItem.IsEnabled = false;
                return;
            }

            openRecentNativeItem.IsEnabled = true;

            foreach (var p in recent)
            {
                var path = p; // capture loop variable

                // Entries for files that no longer exist are listed but disabled. Existence is
                // checked only when the menu is rebuilt.
                openRecentNativeSubMenu.Items.Add(new NativeMenuItem
                {
                    Header = path,
                    IsEnabled = System.IO.File.Exists(path),
                    Command = new RelayCommand(
                        () => OpenRecentFromNativeMenu(path)
                    )
                });
            }
        }
        
        /// <summary>
        /// Follows the same stop-and-prompt sequence as closing, but saves with
        /// SaveWorkspace(false). A failed save cancels opening the selected file.
        /// </summary>
        private async void OpenRecentFromNativeMenu(string selectedPath)
        {
            if (AppContext.PlayState is PlayState.Playing or PlayState.Paused)
                await AppContext.ShowPlayer.Stop();

            if (AppContext.IsWorkspaceChanged)
            {
                var yesNo = await MessageBoxManager.GetMessageBoxStandard(
                        "Confirm",
                        "Save changes?",
                        ButtonEnum.YesNo)
                    .ShowAsync();

                if (yesNo == ButtonResult.Yes)
                {
                    if (!await AppContext.SaveWorkspace(false))
                        return;
                }
                else
                {
                    AppContext.IsWorkspaceChanged = false;
                }
            }

            await OpenOpenWorkspace(selectedPath, false);
        }

        public void RememberOrigPositionAndSize()
        {
            // Layout is updated first so Position and ClientSize reflect any pending changes
            // before they are stored as the restore point.
            UpdateLayout();
            origPosition = Position;
            origSize = ClientSize;
        }

        public void SetPositionAndSizeFromSettings(ViewSettings weSettings)
        {
            // A zero width or height means no size was stored, and the window is left as it is.
            // The stored position is truncated to whole pixels.
            if (weSettings.WindowSize.Width != 0 && weSettings.WindowSize.Height != 0)
            {
                Position = new PixelPoint((int)weSettings.WindowPosition.X, (int)weSettings.WindowPosition.Y);
                Width = weSettings.WindowSize.Width;
                Height = weSettings.WindowSize.Height;

                UpdateLayout();
            }
        }

        /// <summary>
        /// Runs under the shared write lock. Moves are ignored before initialization, while
        /// closing, during workspace loading, or when the position has not changed.
        /// </summary>
        protected override void OnPositionChanged(Point pos)
        {
            ViewSettings weSettings;

            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (!IsOpenedAndPositionAndSizeInitialized || IsClosing || AppContext.IsWorkspaceLoading)
                    return;

                weSettings = AppContext.WESettings;
                if (weSettings.WindowPosition == pos)
                    return;

                weSettings.WindowPosition = pos;

                // When positions are saved, the main opened window is marked changed. Otherwise
                // the new position becomes the restore point used by OnBeforeSaveLayout.
                if (weSettings.SaveWindowPosition)
                {
                    ApplicationController.GetInstance().Context.MainOpenedWindow.WindowContext.ChangesDetected = true;
                }
                else
                    origPosition = new PixelPoint((int)pos.X, (int)pos.Y);
            }
        }

        /// <summary>
        /// Mirrors OnPositionChanged for size: the same guards and lock apply, and when sizes are
        /// not saved, origSize becomes the restore point.
        /// </summary>
        protected override void OnSizeChanged(Size size)
        {
            ViewSettings weSettings;

            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (!IsOpenedAndPositionAndSizeInitialized || IsClosing || AppContext.IsWorkspaceLoading)
                    return;

                weSettings = AppContext.WESettings;
                if (weSettings.WindowSize == size)
                    return;

                weSettings.WindowSize = size;

                if (weSettings.SaveWindowPosition)
                {
                    ApplicationController.GetInstance().Context.MainOpenedWindow.WindowContext.ChangesDetected = true;
                }
                else
                    origSize = size;
            }
        }

        /// <summary>
        /// When window bounds are not saved, the window is put back to the remembered position and
        /// size before the layout is saved. A zero remembered size means nothing was recorded, and
        /// the bounds are left alone.
        /// </summary>
        protected override void OnBeforeSaveLayout()
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (AppContext.WESettings.SaveWindowPosition)
                    return;

                if (origSize.Width != 0 && origSize.Height != 0)
                {
                    Position = origPosition;
                    Width = origSize.Width;
                    Height = origSize.Height;
                    UpdateLayout();
                }
            }
        }

        /// <summary>
        /// The base handler runs first. Then any press in this window closes the open time graph of
        /// the active timeline, if that timeline and its graph window exist.
        /// </summary>
        protected override void OnPointerPressed(PointerPressedEventArgs mouseEvent)
        {
            base.OnPointerPressed(mouseEvent);

            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (MainWindowModel.ActiveTimeline == null)
                    return;

                var timeline = AppContext.GetTimelineUC(MainWindowModel.ActiveTimeline);
                if (timeline == null)
                    return;

                if (timeline.GraphWindow.IsOpened)
                       this.WindowContext.ExecuteCommand(new CloseTimeGraphAction(timeline.GraphWindow.Event.Effect), false);
            }
        }
    }
}
