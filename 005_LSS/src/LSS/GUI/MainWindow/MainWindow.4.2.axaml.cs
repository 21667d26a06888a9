/*
 * Handles the main window's startup and its New and Open workspace menu actions. On open it looks
 * for a crash workspace file and, depending on whether a workspace was selected, either asks the
 * user about restoring it or loads the given workspace path by file extension, falling back to an
 * empty workspace. The New and Open handlers first offer to save pending changes, then reset state
 * through commands; Open also schedules a loader for the chosen file. Most reads and writes of
 * application state happen inside LockManager's write lock, which is released before any dialog is
 * awaited. Two more handlers open the video render dialog for the current scene or show.
 */
using System;
using System.IO;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Interactivity;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using LSS;
using LSS.Commands.Controls;
using LSS.GUI.Others;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

namespace LSS.GUI.MainWindow;

public partial class MainWindow : LSSWindow
{
    /* === EVENTS === */
    private async void Window_OnOpened( object?  sender,
                                        EventArgs e )
    {
        // Declared outside the first lock block because the crash check after it reads them once
        // that lock has been released.
        string selectedPath      = "";
        string extension         = "";
        string crashlogworkspace = "";

        // This first lock covers logging, menu setup, the optional command load and the
        // empty-workspace fallback; the early return inside it still disposes the lock.
        using (var enterWriteLock = LockManager.Instance.WriteLock( ))
        {
            FenbeRa.SystemUtils.EZLogger.Info("MainWindow is starting to open");

            /* === NATIVEMENU === */
            InitNativeOpenRecentMenu();

            /* === SELECT WORKSPACE? ==== */
            selectedPath = AppContext.Paths.UserActivatedWorkspaceFilePath;

            RememberOrigPositionAndSize( );

            // A non-empty UnittestPath makes the shared CommandQueue load commands from that path
            // before any workspace decision is made.
            if (AppContext.Paths.UnittestPath != "")
            {
                CommandQueue.GetInstance().LoadCommands(AppContext.Paths.UnittestPath);
            }

            // GetExtension keeps the leading dot, so "D:\shows\club.ls4" gives ".ls4" and an empty
            // WorkspacePath gives ""; the later comparisons are case-sensitive, so ".LS4" matches
            // none of them.
            extension = Path.GetExtension(AppContext.Paths.WorkspacePath);

            crashlogworkspace = ApplicationController.GetInstance().Context.Paths.CrashWorkspaceFile;

            // Without a crash file, an empty path or any extension other than .ls2, .ls4 or
            // .lss4bundle ends startup with an empty workspace; with a crash file this check waits
            // until the user has answered.
            if (!File.Exists(crashlogworkspace))
            {
                /* NO CRASH: USE OLD BEHAVIOR */

                if (AppContext.Paths.WorkspacePath == "" || (extension != ".ls2" &&
                                                             extension != ".ls4" &&
                                                             extension != ".lss4bundle"))
                {
                    // InitEmptyWorkspace is posted through UiDispatcher.PostWrite rather than
                    // called in place; the return that follows skips the success log and the
                    // version check.
                    UiDispatcher.PostWrite(_ => InitEmptyWorkspace(), null);

                    ApplicationController.GetInstance().Context.MainWindowIsOpened = false;
                    return;
                }
            }
        }

        /* === THERE IS A CRASH ===*/
        if (selectedPath == "" && File.Exists(crashlogworkspace)) {
            // The crash prompt appears only when no workspace was activated by the user; with a
            // selected path the crash file is left alone and the else branch loads that path by
            // extension.
            MessageBoxStandardParams msbox_params = new MessageBoxStandardParams()
            {
                ContentTitle = "Application crashed",
                ContentMessage =
                    "Your last session unexpectedly closed. Would you like to reopen your last workspace?",
                ButtonDefinitions = ButtonEnum.YesNo,
                Icon = MsBox.Avalonia.Enums.Icon.Question,
                Topmost = true,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri($"avares://LSS4/Assets/logo_icon.ico")))

            };

            var yesNoDialog = MessageBoxManager.GetMessageBoxStandard(msbox_params);
            // The dialog is awaited with no lock held and is shown modally over this window,
            // topmost and centred on it.
            var result = await yesNoDialog.ShowWindowDialogAsync(this);

            using (var enterWriteLock = LockManager.Instance.WriteLock( ))
            {
                EZLogger.Info("A crash file was detected");

                // Yes reloads the crash workspace file through WorkspaceImportLoader with true as
                // the second argument, whereas normal .ls4 loads pass false.
                if (result == ButtonResult.Yes) {
                    // user wants the crashlog workspace

                    ApplicationController.GetInstance().TaskMachine.scheduleTask(new WorkspaceImportLoader(ApplicationController.GetInstance().Context.Paths.CrashWorkspaceFile,
                                                                                                          true));
                }
                else
                {
                    // user does not want the crashlog workspace

                    if(File.Exists(ApplicationController.GetInstance().Context.Paths.CrashWorkspaceFile))
                        File.Delete(ApplicationController.GetInstance().Context.Paths.CrashWorkspaceFile);

                    // Declining deletes the crash file, then applies the same extension rule as
                    // the no-crash path; falling back to an empty workspace returns here, which
                    // skips the MainWindowIsOpened reset, the success log and the version check.
                    if (AppContext.Paths.WorkspacePath == "" || (extension != ".ls2" &&
                                                                 extension != ".ls4" &&
                                                                 extension != ".lss4bundle"))
                    {
                        UiDispatcher.PostWrite(_ => InitEmptyWorkspace(), null);
                        return;
                    }

                    // Loader by extension: .ls4 uses WorkspaceImportLoader, .ls2 uses
                    // ImportWorkspaceTask, .lss4bundle uses WorkspacePackageImporter; each is
                    // handed to TaskMachine.scheduleTask instead of being loaded here.
                    if (extension == ".ls4")
                    {
                        ApplicationController.GetInstance().TaskMachine.scheduleTask(new WorkspaceImportLoader(AppContext.Paths
                                                                                                                  .WorkspacePath,
                                                                                                              false));

                    }
                    else if (extension == ".ls2")
                    {
                        ApplicationController.GetInstance().TaskMachine.scheduleTask(new ImportWorkspaceTask(AppContext.Paths.WorkspacePath));
                    }
                    else if(extension == ".lss4bundle")
                    {
                        ApplicationController.GetInstance().TaskMachine.scheduleTask(new WorkspacePackageImporter(AppContext.Paths.WorkspacePath));
                    }
                }
                // Reached after Yes, or after No with a valid workspace path.
                ApplicationController.GetInstance().Context.MainWindowIsOpened = false;
            }
        }
        else
        {
            using (var enterWriteLock = LockManager.Instance.WriteLock( ))
            {
                // Reached with no crash file and a path that passed the earlier check, or with a
                // crash file and a user-selected path; in the second case the extension was never
                // validated, so an unmatched one schedules nothing.
                if (extension == ".ls4")
                {
                    ApplicationController.GetInstance().TaskMachine.scheduleTask(new WorkspaceImportLoader(AppContext.Paths.WorkspacePath,
                                                                                                          false));
                }
                else if (extension == ".ls2")
                {
                    ApplicationController.GetInstance().TaskMachine.scheduleTask(new ImportWorkspaceTask(AppContext.Paths.WorkspacePath));
                }
                else if (extension == ".lss4bundle")
                {
                    ApplicationController.GetInstance().TaskMachine.scheduleTask(new WorkspacePackageImporter(AppContext.Paths.WorkspacePath));
                }

                ApplicationController.GetInstance().Context.MainWindowIsOpened = false;
            }
        }

        // A separate lock is taken only for the success log; CheckForNewVersionAsync is then
        // started without being awaited.
        using (var enterWriteLock2 = LockManager.Instance.WriteLock())
        {
            EZLogger.Info("MainWindow opens succesfully");
        }

        /* === Check for new version at server */
        CheckForNewVersionAsync();
    }

    /* == NEW WORKSPACE == */
    private async void NewWorkspaceMenu_Click( object?     text,
                                               RoutedEventArgs e )
    {
        //if all animations are saved, no need for question
        bool question = false;
        using (var enterWriteLock = LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();

            // A prompt is needed if edits are flagged or ImportedWorkspacePath is non-empty, even
            // when no edits were made.
            question = WindowContext.ChangesDetected || AppContext.Paths.ImportedWorkspacePath != "";
        }

        if (question)
        {
            // Yes saves first, No continues without saving, and Cancel abandons the new workspace.
            var result = await ShowQuestionDialogToSave();
            if (result == ButtonResult.Yes)
            {
                string path = "";
                using (var enterWriteLock = LockManager.Instance.WriteLock())
                    path = ApplicationController.GetInstance().Context.Paths.WorkspacePath;
                // With no current workspace path, Save As is shown instead, and a false result
                // abandons the new workspace.
                if(path == "")
                {
                    var result2 = await SaveAs();
                    if (!result2)
                        return;
                }
                else
                {
                    using (var enterWriteLock = LockManager.Instance.WriteLock())
                    {
                        // The save runs as a command followed by ChangesSavedNotice, and
                        // ChangesDetected is cleared so the saved edits no longer count as
                        // pending.
                        ApplicationController.GetInstance().ExecuteCommand(new SaveWorkspaceAction(path, false), ActionKind.None, true, false);
                        ApplicationController.GetInstance().ExecuteCommand(new ChangesSavedNotice(), ActionKind.None, true, false);

                        WindowContext.ChangesDetected = false;
                    }
                }
            }
            else
            {
                if (result == ButtonResult.Cancel)
                    return;
            }
        }

        using (var enterWriteLock = LockManager.Instance.WriteLock())
        {
            // Clears the window's commands, then runs one composite command: the default command,
            // show, scene and bank selectors with -1, NewWorkspaceAction, and finally
            // SelectBank(0) so bank 0 is selected in the new workspace.
            WindowContext.ClearCommands();
            ApplicationController.GetInstance().ExecuteCommand(
                                                               new CompositeCommand(CommandFactory.CreateDefault(),
                                                                                    new ShowSelector(-1),
                                                                                    new SceneSelector(-1, 0, false, true, false),
                                                                                    new SelectBank(-1),
                                                                                    new SceneSelector(-1, 0, false, true, false),
                                                                                    new NewWorkspaceAction(),
                                                                                    new SelectBank(0),
                                                                                    true, ""),
                                                               ActionKind.None, true, false);
        }
    }

    /* == OPEN WORKSPACE == */
    private async void OpenWorkspaceMenu_Click( object?     text,
                                                RoutedEventArgs e )
    {
        bool question = false;
        using (var enterWriteLock = LockManager.Instance.WriteLock( ))
        {
            HideTemporaryTopPanel();

            // Same save prompt rules as the new-workspace handler: Yes saves (Save As when no path
            // exists, stopping if it returns false), and Cancel stops before the file dialog.
            question = WindowContext.ChangesDetected || AppContext.Paths.ImportedWorkspacePath != "";
        }

        if (question)
        {
            var result = await ShowQuestionDialogToSave( );
            if (result == ButtonResult.Yes)
            {
                string path = "";
                using (var enterWriteLock = LockManager.Instance.WriteLock( ))
                    path = ApplicationController.GetInstance().Context.Paths.WorkspacePath;

                if (path == "")
                {
                    var result2 = await SaveAs( );

                    if (!result2)
                        return;
                }
                else
                {
                    using (var enterWriteLock = LockManager.Instance.WriteLock( ))
                    {
                        ApplicationController.GetInstance().ExecuteCommand(new SaveWorkspaceAction(path, false), ActionKind.None, true, false);
                        ApplicationController.GetInstance().ExecuteCommand(new ChangesSavedNotice(), ActionKind.None, true, false);

                        WindowContext.ChangesDetected = false;
                    }
                }
            }
            else if (result == ButtonResult.Cancel)
                return;
        }

        var dialog = new OpenFileDialog
        {
            Title = "Open workspace"
        };
        // Only .ls4 and .lss4bundle files are offered, so .ls2 files, which startup accepts, are
        // not listed here.
        dialog.Filters.Add(new FileDialogFilter
        {
            Name       = "Files",
            Extensions = {"ls4", "lss4bundle"}
        });

        string?[]? result3;

        if (OperatingSystem.IsWindows())
        {
            // On Windows this guard is created before the dialog and disposed when the block ends,
            // after the dialog returns; other systems show the dialog directly.
            using var guard = new Win32WinDMinimizeOwnerGuard(  /*window:*/ this,
                                                                /*stateRestoreDelay:*/ null);

            result3 = await dialog.ShowAsync(this);
        }
        else
        {
            result3 = await dialog.ShowAsync(this);
        }

        // A null or empty result means nothing was chosen and nothing changes; only the first
        // selected path is used.
        if (result3 != null && result3.Length > 0)
        {
            // This using declaration holds the write lock until the end of this block, covering
            // the reset and the scheduling.
            using var enterWriteLock = LockManager.Instance.WriteLock( );

            // The current position and size are recorded only when the workspace settings do not
            // save the window position.
            if (!AppContext.Workspace.WESettings.SaveWindowPosition)
                RememberOrigPositionAndSize();

            string selectedPath = result3[0];
            // The default command runs before the loader is scheduled.
            ApplicationController.GetInstance().ExecuteCommand(CommandFactory.CreateDefault(), ActionKind.None, true, false);

            // Bundle detection ignores case, so "Show.LSS4BUNDLE" goes to
            // WorkspacePackageImporter; every other path, .ls4 included, goes to
            // WorkspaceImportLoader with false.
            if (System.IO.Path.GetExtension(selectedPath).Equals(".lss4bundle", StringComparison.OrdinalIgnoreCase))
            {
                ApplicationController.GetInstance().TaskMachine.scheduleTask(new WorkspacePackageImporter(selectedPath));
            }
            else
            {
                ApplicationController.GetInstance().TaskMachine.scheduleTask(new WorkspaceImportLoader(selectedPath, false));
            }
        }
    }

    /* == RUN IN VIDEO RENDER MODE FROM ANIMATIONS PANEL  == */
    internal async void OpenVideoRenderModeAnimation_Click(object  text,
                                                          RoutedEventArgs e)
    {
        using (var enterWriteLock = LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
        }

        // The last selected scene becomes the scene in the shared RenderingSceneSettings before
        // the dialog is built.
        AppContext.RenderingSceneSettings.Scene = AppContext.LastSelectedScene;

        var videoRenderWindow = new VideoRenderWindow(AppContext.RenderingSceneSettings);
        // The dialog receives this window and true, and is opened from the settings object set
        // just above.
        videoRenderWindow.OpenDialog(this, true);
    }
    /* == RUN IN VIDEO RENDER MODE FROM SHOW PLAY TOP PANEL  == */
    internal async void OpenVideoRenderModeShow_Click(object  text,
                                                     RoutedEventArgs e)
    {
        using (var enterWriteLock = LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
        }

        // Same flow as the animation handler, but the selected show is copied into
        // RenderingShowSettings and that object configures the dialog.
        AppContext.RenderingShowSettings.Show = AppContext.SelectedShow;

        var videoRenderWindow = new VideoRenderWindow(AppContext.RenderingShowSettings);
        videoRenderWindow.OpenDialog(this, true);
    }
}
