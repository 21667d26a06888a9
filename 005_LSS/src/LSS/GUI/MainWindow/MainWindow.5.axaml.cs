/*
 * Handles keyboard input and the top-panel and file-menu buttons of the main window: it routes
 * keys to shortcuts, the banks view or the active timeline, and runs new, open, open-recent, save,
 * import, export, exit, undo/redo, scene copy/cut/paste and add-bank actions. Several actions come
 * in pairs, an On...Click method reached from a shortcut and a ..._OnClick button handler that
 * does the same work and then also hides the temporary top panel. Most handlers do their work
 * inside LockManager.Instance.WriteLock(), and scene and bank edits are built as CompositeCommand
 * objects passed to WindowContext.ExecuteCommand.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using LSS.Commands;
using LSS.Commands.Controls;
using LSS.GUI.Tools;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow
{
    public partial class MainWindow : LSSWindow
    {
        /// <summary>
        /// Runs base handling first, then, under the write lock, acts only when this window is the
        /// context's LastOpenedWindow. Ctrl+N/O/S/Y/Z are checked in that order and mark the event
        /// handled; any other key goes to whichever of BanksUC or ShowsUC is under the pointer,
        /// without marking it handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationController.GetInstance().Context.LastOpenedWindow != this) return;
                var key = e.Key;
                if (isCtrlPressed && key == Key.N)
                {
                    OnNewClick();
                    e.Handled = true;
                }
                else if (isCtrlPressed && key == Key.O)
                {
                    OnOpenClick();
                    e.Handled = true;
                }
                else if (isCtrlPressed && key == Key.S)
                {
                    OnSaveClick();
                    e.Handled = true;
                }
                else if (isCtrlPressed && key == Key.Y)
                {
                    WindowContext.Redo();
                    e.Handled = true;
                }
                else if (isCtrlPressed && key == Key.Z)
                {
                    WindowContext.Undo();
                    e.Handled = true;
                }
                else if (BanksUC is { IsPointerOver: true })
                {
                    BanksUC.KeyDown(key, isCtrlPressed, isShiftPressed);
                }
                else if (ShowsUC is { IsPointerOver: true })
                {
                    // Timeline keys need both an active timeline and a control registered for it;
                    // if either is missing the key is dropped.
                    if (MainWindowModel.ActiveTimeline == null) return;
                    var timeline = ApplicationController.GetInstance().Context.GetTimelineControl(MainWindowModel.ActiveTimeline);
                    if (timeline == null) return;
                    timeline.KeyDown(key, isCtrlPressed, isShiftPressed);
                }
            }
        }

        /// <summary>
        /// Mirrors OnKeyDown's pointer-based routing for key release, but has no shortcut handling
        /// and no LastOpenedWindow check.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            using (LockManager.Instance.WriteLock())
            {
                var key = e.Key;
                if (BanksUC is { IsPointerOver: true }) BanksUC.KeyUp(key, isShiftPressed, isCtrlPressed);
                else if (ShowsUC is { IsPointerOver: true })
                {
                    if (MainWindowModel.ActiveTimeline == null) return;
                    var timeline = ApplicationController.GetInstance().Context.GetTimelineControl(MainWindowModel.ActiveTimeline);
                    if (timeline == null) return;
                    timeline.KeyUp(key, isCtrlPressed, isShiftPressed);
                }
            }
        }

        /// <summary>
        /// Space and Enter share one branch: with Shift held the show plays via PlayFromShow,
        /// otherwise PlayPauseShow toggles it.
        /// </summary>
        protected override void OnLSSKeyDown(KeyEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                switch (e.Key)
                {
                    case Key.Space:
                    case Key.Enter:
                        if (isShiftPressed) PlayFromShow();
                        else PlayPauseShow();
                        e.Handled = true;
                        break;
                    case Key.Escape:
                        // Escape is marked handled only when StopShow returns true; a false or
                        // null result leaves the event unhandled.
                        var isStopped = StopShow();
                        if (isStopped == true) e.Handled = true;
                        break;
                }
            }
        }

        private void showTopPanelButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Flips the stored top-panel visibility and then lets OnTopPanelShowButtonPressed
                // act on the new value, so the toggle must come first.
                AppContext.IsTopPanelForMainWindowShown = !AppContext.IsTopPanelForMainWindowShown;
                OnTopPanelShowButtonPressed();
            }
        }

        private void fileMenuButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                // The temporary top panel is hidden before the help page is opened; the other
                // three menu buttons below follow the same pattern with their own relative docs
                // path.
                HideTemporaryTopPanel();
                GUIUtils.OpenUrl("docs/mainwindow/filemenu/index.html", this);
            }
        }

        private void homeMenuButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                GUIUtils.OpenUrl("docs/mainwindow/home/index.html", this);
            }
        }

        private void toolsMenuButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                GUIUtils.OpenUrl("docs/mainwindow/tools/index.html", this);
            }
        }

        private void viewMenuButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                GUIUtils.OpenUrl("docs/mainwindow/view/index.html", this);
            }
        }

        /// <summary>
        /// Shortcut path for a new workspace; the unsaved-changes prompt runs before the write lock
        /// is taken.
        /// </summary>
        private async void OnNewClick()
        {
            await AskAndSaveProjectForChanges();

            using (LockManager.Instance.WriteLock())
            {
                // Creates the new workspace first, then fills in missing contents of its WEBanks,
                // then refreshes the controls from the result.
                ApplicationController.GetInstance().Context.NewWorkspace();

                var banks = ApplicationController.GetInstance().Context.WEBanks;
                await WorkspaceFileManager.LoadMissingBankContentsAsync(banks, banks.hvb());

                UpdateControls();
            }
        }

        /// <summary>
        /// Same sequence as OnNewClick, with the temporary top panel hidden at the end.
        /// </summary>
        private async void newButton_OnClick(object? sender, RoutedEventArgs args)
        {
            await AskAndSaveProjectForChanges();

            using (LockManager.Instance.WriteLock())
            {
                ApplicationController.GetInstance().Context.NewWorkspace();

                var banks = ApplicationController.GetInstance().Context.WEBanks;
                await WorkspaceFileManager.LoadMissingBankContentsAsync(banks, banks.hvb());

                UpdateControls();
                HideTemporaryTopPanel();
            }
        }

        private async void OnOpenClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                // One filter covers the three workspace extensions; the dialog starts in the last
                // project path and returns null when the user cancels, which ends the handler.
                var firstFilter = GUIUtils.CreateFilterFromExtensions("Workspace Files", "ls4", "ls2", "lss4bundle");

                var fileName = await GUIUtils.GetOpenFileNameUsingFilters(
                    "Choose LSS Workspace file", [firstFilter],
                    false, AppContext.LastProjectPath, this);
                if (fileName == null) return;

                await WorkspaceFileManager.OpenWorkspace(fileName, this);
            }
        }

        /// <summary>
        /// Same as OnOpenClick but hides the temporary top panel after the workspace has been
        /// opened; on cancel the panel stays as it is.
        /// </summary>
        private async void openButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                var firstFilter = GUIUtils.CreateFilterFromExtensions("Workspace Files", "ls4", "ls2", "lss4bundle");

                var fileName = await GUIUtils.GetOpenFileNameUsingFilters(
                    "Choose LSS Workspace file", [firstFilter],
                    false, AppContext.LastProjectPath, this);

                if (fileName == null) return;

                await WorkspaceFileManager.OpenWorkspace(fileName, this);
                HideTemporaryTopPanel();
            }
        }

        private void ShowOpenRecentFlyout()
        {
            var flyout = FlyoutBase.GetAttachedFlyout(openRecentButton) as MenuFlyout;
            if (flyout == null) return;
            BuildOpenRecentFlyoutItems(flyout);
            FlyoutBase.ShowAttachedFlyout(openRecentButton);
        }

        /// <summary>
        /// Rebuilds the flyout from scratch each time it is shown. Recent paths are copied under a
        /// read lock, then blank entries are dropped, duplicates are removed ignoring case with the
        /// first spelling kept, and at most 20 remain; for example "a.ls4", "A.LS4", " ", "b.ls4"
        /// gives "a.ls4", "b.ls4".
        /// </summary>
        private void BuildOpenRecentFlyoutItems(MenuFlyout flyout)
        {
            flyout.Items.Clear();
            List<string>? recentPaths;
            using (LockManager.Instance.ReadLock())
            {
                recentPaths = AppContext.Paths.RecentWorkspaceFiles?
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Take(20)
                    .ToList();
            }

            // With no usable recent path, a single disabled placeholder item is shown instead of
            // an empty flyout.
            if (recentPaths == null || recentPaths.Count == 0)
            {
                flyout.Items.Add(new MenuItem { Header = "(no recent files)", IsEnabled = false });
                return;
            }

            foreach (var p in recentPaths)
            {
                var path = p;
                var fileName = Path.GetFileName(path);
                if (string.IsNullOrWhiteSpace(fileName)) fileName = path;

                // Each item shows the full path and is disabled when the file no longer exists on
                // disk, so only existing files can be clicked.
                var item = new MenuItem { Header = path, IsEnabled = File.Exists(path) };
                item.Click += async (_, _) => await OpenRecentWorkspaceAsync(path);
                flyout.Items.Add(item);
            }
        }

        /// <summary>
        /// Opens the chosen workspace only after the current one may be closed; a refusal leaves
        /// everything unchanged.
        /// </summary>
        private async Task OpenRecentWorkspaceAsync(string selectedPath)
        {
            if (!await EnsureWorkspaceCanBeClosedAsync()) return;

            await WorkspaceFileManager.OpenWorkspace(selectedPath, this);
        }

        /// <summary>
        /// Decides without asking when there is nothing to lose: no banks, or exactly one bank with
        /// Count 0. Otherwise the user is asked via AskAndSaveProject(false), and any result other
        /// than 2 lets the close proceed.
        /// </summary>
        private async Task<bool> EnsureWorkspaceCanBeClosedAsync()
        {
            if (!ApplicationController.GetInstance().Context.WELSSBanks.Any())
            {
                return true;
            }
            else if (ApplicationController.GetInstance().Context.WELSSBanks.Count == 1 && ApplicationController.GetInstance().Context.WELSSBanks[0].Count == 0)
            {
                return true;
            }
            else
            {
                var result = await AskAndSaveProject(false);
                return result != 2;
            }
        }

        /// <summary>
        /// A disabled list means it holds only the placeholder text, so clicks are ignored; the
        /// popup is closed before the open starts.
        /// </summary>
        private async void openRecentList_PointerReleased(object? sender, PointerReleasedEventArgs e)
        {
            if (!openRecentList.IsEnabled) return;
            if (openRecentList.SelectedItem is not string selectedPath) return;
            openRecentPopup.IsOpen = false;

            await OpenRecentWorkspaceAsync(selectedPath);
        }

        /// <summary>
        /// Fills the popup list with the same filtered, deduplicated, 20-entry recent list as the
        /// flyout. When it is empty the list gets the placeholder string and is disabled, so
        /// openRecentList_PointerReleased will ignore it.
        /// </summary>
        private void openRecentButton_OnClick(object? sender, RoutedEventArgs e)
        {
            List<string>? recentPaths;
            using (LockManager.Instance.ReadLock())
            {
                recentPaths = AppContext.Paths.RecentWorkspaceFiles?
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .Take(20)
                    .ToList();
            }

            if (recentPaths == null || recentPaths.Count == 0)
            {
                recentPaths = ["(no recent files)"];
                openRecentList.IsEnabled = false;
            }
            else
            {
                openRecentList.IsEnabled = true;
            }

            openRecentList.ItemsSource = recentPaths;
            // Preselects the first path when there are real entries and clears the selection when
            // only the placeholder is shown.
            openRecentList.SelectedIndex = openRecentList.IsEnabled ? 0 : -1;
            openRecentPopup.IsOpen = true;
        }

        private void OnSaveClick()
        {
            // Starts the save without awaiting it; the result is not inspected here.
            var task = Save();
        }

        private void saveButton_OnClick(object? sender, RoutedEventArgs args)
        {
            var task = Save();
        }

        /// <summary>
        /// Runs WorkspaceFileManager.SaveWorkspace under the write lock and returns its success
        /// flag; SaveAs differs only in passing true as the first argument.
        /// </summary>
        private async Task<bool> Save()
        {
            using (LockManager.Instance.WriteLock())
            {
                return await WorkspaceFileManager.SaveWorkspace(false, true, this);
            }
        }

        private void OnSaveAsClick()
        {
            var task = this.SaveAs();
        }

        private async void saveAsButton_OnClick(object? sender, RoutedEventArgs args)
        {
            await this.SaveAs();
        }

        private async Task<bool> SaveAs()
        {
            using (LockManager.Instance.WriteLock())
            {
                return await WorkspaceFileManager.SaveWorkspace(true, true, this);
            }
        }

        private void OnExportLSSClick()
        {
            var task = Export();
        }

        /// <summary>
        /// Hides the temporary top panel and returns the export result; it is started without
        /// awaiting from OnExportLSSClick and awaited by the export button.
        /// </summary>
        private async Task<bool> Export()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                return await WorkspaceFileManager.ExportLSS(this);
            }
        }

        /// <summary>
        /// Asks for an .lss file starting at the last LSS location and imports it into the
        /// application context; a cancelled dialog returns null and imports nothing.
        /// </summary>
        private async void OnImportLSSClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                var firstFilter = GUIUtils.CreateFilterFromExtensions("LSS-Text Files", "lss");

                var fileName = await GUIUtils.GetOpenFileNameUsingFilters("Choose LSS-Text file",
                    [firstFilter], false, AppContext.LastLSS);

                if (fileName == null) return;
                await WorkspaceFileManager.ImportLSS(fileName, ApplicationController.GetInstance().Context, this);
            }
        }

        /// <summary>
        /// Same import as OnImportLSSClick, followed by hiding the temporary top panel.
        /// </summary>
        private async void importButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                var firstFilter = GUIUtils.CreateFilterFromExtensions("LSS-Text Files", "lss");

                var fileName = await GUIUtils.GetOpenFileNameUsingFilters("Choose LSS-Text file",
                    [firstFilter], false, AppContext.LastLSS);

                if (fileName == null) return;
                await WorkspaceFileManager.ImportLSS(fileName, ApplicationController.GetInstance().Context, this);
                HideTemporaryTopPanel();
            }
        }

        private async void exportButton_OnClick(object? sender, RoutedEventArgs args)
        {
            await Export();
        }

        /// <summary>
        /// The application exits only when Save returns true; otherwise the window stays open. On
        /// success the temporary bank files are removed, the menu state is saved and the log
        /// written before Environment.Exit(0).
        /// </summary>
        private async void exitButton_OnClick(object? sender, RoutedEventArgs args)
        {
            if (await Save() == true)
            {
                using (LockManager.Instance.WriteLock())
                {
                    WorkspaceFileManager.DeleteBankFilesInTemporaryFolder();
                    AppContext.SaveMenu();
                    Program.WriteLogFile();
                    Environment.Exit(0);
                }
            }
        }

        private void OnUndoClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                WindowContext.Undo();
            }
        }

        private void undoButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnUndoClick();
        }

        private void OnRedoClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                WindowContext.Redo();
            }
        }

        private void redoButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnRedoClick();
        }

        /// <summary>
        /// Toggles only the temporary top-panel flag; the menu actions above clear it through
        /// HideTemporaryTopPanel.
        /// </summary>
        private void menuButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                WindowContext.IsTemporaryShownTopPanel = !WindowContext.IsTemporaryShownTopPanel;
            }
        }

        /// <summary>
        /// Does nothing beyond hiding the panel when no scene is selected; otherwise the last
        /// selected scene is copied with true as the second CopyScene argument.
        /// </summary>
        private void OnCopySceneClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                if (AppContext.LastSelectedScene == null) return;
                WindowContext.CopyScene(AppContext.LastSelectedScene, true);
                UpdateControls();
            }
        }

        private void copyButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnCopySceneClick();
        }

        /// <summary>
        /// Copies the selected scene with false as the second CopyScene argument, then removes it
        /// through one composite command that removes the scene and its history at the selected
        /// scene and bank index.
        /// </summary>
        private void OnCutSceneClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                if (AppContext.LastSelectedScene == null) return;
                WindowContext.CopyScene(AppContext.LastSelectedScene, false);
                UpdateControls();
                // The description string is built before ExecuteCommand runs, so it still names
                // the scene that is about to be removed.
                WindowContext.ExecuteCommand(new CompositeCommand(CommandFactory.RemoveScene(
                        new SceneAddress(AppContext.SelSceneIndex, AppContext.SelBankIndex)),
                    new SceneSelector(-1, 0, false, true, false),
                    CommandFactory.RemoveHistory(new SceneAddress(AppContext.SelSceneIndex, AppContext.SelBankIndex)),
                    new SceneIndexCommand(AppContext.SelSceneIndex),
                    true, $"Remove {AppContext.SelectedBank.Scenes[AppContext.SelSceneIndex].Name}"), true);
            }
        }

        private void cutButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnCutSceneClick();
        }

        /// <summary>
        /// Pastes a Duplicate of CopiedScene rather than CopiedScene itself. With a selected scene
        /// the copy is inserted at that index after shifting scenes and history from it; with none
        /// it is appended at the current scene count.
        /// </summary>
        private void OnPasteSceneClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                if (WindowContext.CopiedScene == null) return;
                var scene = WindowContext.CopiedScene.Duplicate();
                // Example: with SelSceneIndex 1, scenes and history shift from index 1, the
                // duplicate goes to index 1, and the selectors pick index 2 and then index 1.
                if (AppContext.SelSceneIndex != -1)
                {
                    var index = AppContext.SelSceneIndex;
                    WindowContext.ExecuteCommand(new CompositeCommand(CommandFactory.AddScene(),
                        CommandFactory.ShiftScenes(new SceneAddress(index, AppContext.SelBankIndex)),
                        CommandFactory.ShiftHistory(new SceneAddress(index, AppContext.SelBankIndex)),
                        new SceneSelector(-1, 0, false, true, false),
                        new InsertSceneCommand(new SceneAddress(index, AppContext.SelBankIndex), scene),
                        new SceneSelector(index + 1, 0, false, true, false),
                        new SceneSelector(index, 0, false, true, false),
                        true, $"Paste {scene.Name}"), true);
                    return;
                }

                // Example: a bank with 3 scenes and none selected gives i = 3, so the duplicate
                // goes to index 3 and the selectors pick index 4 and then index 3; no shift is
                // needed at the end.
                var i = AppContext.SelectedBank.Scenes.Count;
                WindowContext.ExecuteCommand(new CompositeCommand(CommandFactory.AddScene(),
                    new SceneSelector(-1, 0, false, true, false),
                    new InsertSceneCommand(new SceneAddress(i, AppContext.SelBankIndex), scene),
                    new SceneSelector(i + 1, 0, false, true, false),
                    new SceneSelector(i, 0, false, true, false),
                    true, $"Paste {scene.Name}"), true);
            }
        }

        private void pasteButton_OnClick(object? sender, RoutedEventArgs args)
        {
            OnPasteSceneClick();
        }

        /// <summary>
        /// Adds a bank named by GenerateUniqueBankName after clearing the scene selection, then
        /// selects it in the same composite command.
        /// </summary>
        private void OnAddBankClick()
        {
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                var bank = new SceneBank
                {
                    Name = GenerateUniqueBankName()
                };
                // WEBanks.Count is read while the command is built, before the insert runs, so
                // with 2 existing banks SelectBank receives index 2.
                WindowContext.ExecuteCommand(
                    new CompositeCommand(new SceneSelector(-1, 0, false, true, false), new InsertBankCommand(bank),
                        new SelectBank(AppContext.WEBanks.Count), true, ""), true);
            }
        }

        private void addBank_OnClick(object? sender, RoutedEventArgs args)
        {
            OnAddBankClick();
        }
    }
}
