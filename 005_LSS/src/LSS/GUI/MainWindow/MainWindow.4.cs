/*
 * Handles the workspace lifecycle from the main window: closing the current workspace, opening one
 * through a file dialog, loading the startup workspace with crash recovery, and opening the video
 * render dialog for a scene or a show. Reads and command execution happen inside the LockManager
 * write lock, and the lock is released before any dialog is awaited. Closing and opening share a
 * save prompt: save to the known path, or fall back to SaveAs, and stop on Cancel. Workspaces are
 * loaded by queuing an importer on TaskMachine, chosen by file extension.
 */
using System;
using System.IO;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow
{
    public partial class MainWindow : LSSWindow
    {
		private async void CloseWorkspace()
		{
			// Starts as None, so when nothing needs saving, neither the Yes nor the Cancel branch
			// runs and the method goes straight to the reset.
			ButtonResult? result = ButtonResult.None;
			bool askToSave;

			using (LockManager.Instance.WriteLock())
			{
				HideTemporaryTopPanel();

				// A prompt is also needed when ImportedWorkspacePath is non-empty, even if no
				// changes are flagged; the lock ends before the dialog is awaited.
				askToSave = WindowContext.ChangesDetected || AppContext.Paths.ImportedWorkspacePath != "";
			}

			if (askToSave)
			{
				result = await ShowQuestionDialogToSave();
			}

			if (result == ButtonResult.Yes)
			{
				string path = "";

				using (LockManager.Instance.WriteLock())
				{
					path = ApplicationHost.GetInstance().Context.Paths.WorkspacePath;
				}

				// An empty WorkspacePath means there is no file to save to; if SaveAs returns
				// false the close is abandoned and the workspace stays loaded.
				if (path == "")
				{
					if (!await SaveAs()) return;
				}
				else
				{
					using (LockManager.Instance.WriteLock())
					{
						// Saves the workspace and then the settings, and clears ChangesDetected so
						// a later close or open does not prompt again.
						ApplicationHost.GetInstance().ExecuteCommand(new SaveWorkspaceAction(path, false), ActionKind.None, true, false);
						ApplicationHost.GetInstance().ExecuteCommand(new SaveSettingsAction(), ActionKind.None, true, false);
						WindowContext.ChangesDetected = false;
					}
				}
			}
			else if (result == ButtonResult.Cancel) return;

			using (LockManager.Instance.WriteLock())
			{
				// An answer of No falls through to here, so the reset discards unsaved changes.
				WindowContext.ClearCommands();

				// Playback is stopped and show, scene and bank are deselected (-1) before
				// NewWorkspaceCommand runs, and bank 0 is selected only after it, all as one
				// MultiCommand2.
				ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(SceneCommandFactory.CreateStopPlaybackCommands(),
					new SelectShowAction(-1),
					new SelectSceneAction3(-1, 0, false, true, false),
					new LSS.Commands.Controls.SelectBank(-1),
					new SelectSceneAction3(-1, 0, false, true, false),
					new NewWorkspaceCommand(),
					new LSS.Commands.Controls.SelectBank(0),
					true, ""), ActionKind.None, true, false);
			}
		}

		public async void Open()
		{
			var result = default(ButtonResult);
			bool askToSave;

            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                askToSave = WindowContext.ChangesDetected || AppContext.Paths.ImportedWorkspacePath != "";
            }

            if (askToSave)
            {
                // Unlike CloseWorkspace, the prompt and its branches sit inside askToSave, so
                // result is read only when the dialog was actually shown.
                result = await ShowQuestionDialogToSave();

                if (result == ButtonResult.Yes)
                {
                    string path = "";

                    using (LockManager.Instance.WriteLock())
                    {
                        path = ApplicationHost.GetInstance().Context.Paths.WorkspacePath;
                    }

                    if (path == "")
                    {
                        // Returning here leaves the current workspace open and shows no file
                        // dialog.
                        if (!await SaveAs()) return;
                    }
                    else
                    {
                        using (LockManager.Instance.WriteLock())
                        {
                            ApplicationHost.GetInstance().ExecuteCommand(new SaveWorkspaceAction(path, false), ActionKind.None, true, false);
                            ApplicationHost.GetInstance().ExecuteCommand(new SaveSettingsAction(), ActionKind.None, true, false);
                            WindowContext.ChangesDetected = false;
                        }
                    }
                }
                else if (result == ButtonResult.Cancel) return;
            }

            OpenFileDialog fileDialog = new OpenFileDialog();
            fileDialog.Title = "Open workspace";
            // Only .ls4 and .lss4bundle can be picked here; .ls2 is handled only in the startup
            // path below.
            fileDialog.Filters.Add(new FileDialogFilter() { Name = "Files", Extensions = { "ls4", "lss4bundle" } });

            Win32WinDMinimizeOwnerGuard? dismissGuard = null;
            // On Windows the guard wraps the dialog and is disposed in finally, even if ShowAsync
            // throws.
            if (OperatingSystem.IsWindows())
                dismissGuard = new Win32WinDMinimizeOwnerGuard(this);
            string[]? result2;
            try
            {
                result2 = await fileDialog.ShowAsync(this);
            }
            finally
            { dismissGuard?.Dispose(); }

            // A cancelled dialog gives null or an empty array; any save done above still stands.
            if (result2 == null || result2.Length == 0) return;

            using (LockManager.Instance.WriteLock())
            {
                // The current position and size are remembered only when the workspace settings do
                // not save the window position.
                if (!AppContext.Workspace.WESettings.SaveWindowPosition)
                {
                    RememberOrigPositionAndSize();
                }

                // Only the first selected file is used.
                string selectedPath = result2[0];

                // Playback is stopped before the importer is queued.
                ApplicationHost.GetInstance().ExecuteCommand(SceneCommandFactory.CreateStopPlaybackCommands(), ActionKind.None, true, false);

                // The extension check ignores case, so "Show.LSS4BUNDLE" goes to
                // WorkspacePackageImporter; any other file goes to WorkspaceImporter with false.
                if (Path.GetExtension(selectedPath).Equals(".lss4bundle", StringComparison.OrdinalIgnoreCase))
                {
					ApplicationHost.GetInstance().TaskMachine.Add(new WorkspacePackageImporter(selectedPath));
				}
				else
				{
					ApplicationHost.GetInstance().TaskMachine.Add(new WorkspaceImporter(selectedPath, false));
				}
			}
        }

		// The window's start, once it is open (LSSWindow calls OnOpened).
		protected override void OnOpened() => InitMainWindowAsync();

		public async void InitMainWindowAsync()
		{
			string selectedPath = "";
			string workspaceExtension = "";
			string crashWorkspaceFile = "";

			using (LockManager.Instance.WriteLock())
			{
				EZLogger.Info("MainWindow is starting to open");

				InitNativeOpenRecentMenu();

				// Kept so that the crash prompt below is shown only when no file was activated by
				// the user.
				selectedPath = AppContext.Paths.UserActivatedWorkspaceFilePath;

				RememberOrigPositionAndSize();

                if (AppContext.Paths.UnittestPath != "")
                {
                    StatusIndicator.GetInstance().Start(AppContext.Paths.UnittestPath);
                }

				// Path.GetExtension keeps the leading dot, e.g. "show.ls4" gives ".ls4", which is
				// the form compared below.
				workspaceExtension = Path.GetExtension(AppContext.Paths.WorkspacePath);

				crashWorkspaceFile = ApplicationHost.GetInstance().Context.Paths.CrashWorkspaceFile;

				// With no crash file, a missing path or an extension other than .ls2, .ls4 or
				// .lss4bundle posts InitEmptyWorkspace to the UI dispatcher and returns, skipping
				// the version check at the end.
				if (!File.Exists(crashWorkspaceFile))
				{
					if (AppContext.Paths.WorkspacePath == "" || (workspaceExtension != ".ls2" && workspaceExtension != ".ls4" && workspaceExtension != ".lss4bundle"))
					{
						UiDispatcher.PostWithWriteLock(state => { InitEmptyWorkspace(); }, null);
						ApplicationHost.GetInstance().Context.MainWindowIsOpened = false;
                        return;
					}
				}
			}

			// When selectedPath is set, the crash file is ignored and the else branch loads
			// WorkspacePath.
			if (selectedPath == "" && File.Exists(crashWorkspaceFile))
			{
				var messageBoxStandardWindow = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
								{
									ContentTitle = "Application crashed",
									ContentMessage = "Your last session unexpectedly closed. Would you like to reopen your last workspace?",
									ButtonDefinitions = ButtonEnum.YesNo,
									Icon = MsBox.Avalonia.Enums.Icon.Question,
									Topmost = true,
									WindowStartupLocation = WindowStartupLocation.CenterOwner,
									WindowIcon = new WindowIcon(AssetLoader.Open(new Uri(@"avares://LSS4/Assets/logo_icon.ico")))
								});

				// Awaited outside the lock so the dialog can run.
				var result = await messageBoxStandardWindow.ShowWindowDialogAsync(this);

				using (LockManager.Instance.WriteLock())
				{
					EZLogger.Info("A crash file was detected");

					if (result == ButtonResult.Yes)
					{
						// Yes reloads the crash file itself, with the importer flag set to true.
						ApplicationHost.GetInstance().TaskMachine.Add(new WorkspaceImporter(ApplicationHost.GetInstance().Context.Paths.CrashWorkspaceFile, true));
					}
					else
					{
						// No deletes the crash file, then falls back to the same extension rules
						// as a normal start.
						if (File.Exists(ApplicationHost.GetInstance().Context.Paths.CrashWorkspaceFile))
						{
							File.Delete(ApplicationHost.GetInstance().Context.Paths.CrashWorkspaceFile);
						}

						if (AppContext.Paths.WorkspacePath == "" || (workspaceExtension != ".ls2" && workspaceExtension != ".ls4" && workspaceExtension != ".lss4bundle"))
						{
							UiDispatcher.PostWithWriteLock(state => { InitEmptyWorkspace(); }, null);
                            // This return also skips setting MainWindowIsOpened and the version
                            // check.
                            return;
						}

						if (workspaceExtension == ".ls4")
						{
							ApplicationHost.GetInstance().TaskMachine.Add(new WorkspaceImporter(AppContext.Paths.WorkspacePath, false));
						}
						else if (workspaceExtension == ".ls2")
						{
							ApplicationHost.GetInstance().TaskMachine.Add(new ImportWorkspaceTask(AppContext.Paths.WorkspacePath));
						}
						else if (workspaceExtension == ".lss4bundle")
						{
							ApplicationHost.GetInstance().TaskMachine.Add(new WorkspacePackageImporter(AppContext.Paths.WorkspacePath));
						}
					}

					ApplicationHost.GetInstance().Context.MainWindowIsOpened = false;
				}
			}
			else
			{
				// An unmatched extension queues nothing here, but MainWindowIsOpened is still set
				// to false.
				using (LockManager.Instance.WriteLock())
				{
					if (workspaceExtension == ".ls4")
					{
						ApplicationHost.GetInstance().TaskMachine.Add(new WorkspaceImporter(AppContext.Paths.WorkspacePath, false));
					}
					else if (workspaceExtension == ".ls2")
					{
						ApplicationHost.GetInstance().TaskMachine.Add(new ImportWorkspaceTask(AppContext.Paths.WorkspacePath));
					}
					else if (workspaceExtension == ".lss4bundle")
					{
						ApplicationHost.GetInstance().TaskMachine.Add(new WorkspacePackageImporter(AppContext.Paths.WorkspacePath));
					}

					ApplicationHost.GetInstance().Context.MainWindowIsOpened = false;
				}
			}

			using (LockManager.Instance.WriteLock())
			{
				EZLogger.Info("MainWindow opens succesfully");
			}

			// Not awaited, so the window finishes opening without waiting for the version check.
			CheckForNewVersionAsync();
		}

        public async void OpenLastVideoRenderWindow(object? sender, RoutedEventArgs? e)
        {
			using (LockManager.Instance.WriteLock())
			{
				HideTemporaryTopPanel();
			}

			// The last selected scene is copied into the render settings before the window is
			// built, so the dialog starts on that scene.
			AppContext.RenderingSceneSettings.Scene = AppContext.LastSelectedScene;
			var win = new LSS.GUI.Others.VideoRenderWindow(AppContext.RenderingSceneSettings);

			win.OpenDialog(this, true);
        }

        public async void RenderShow()
        {
			using (LockManager.Instance.WriteLock())
			{
				HideTemporaryTopPanel();
			}

			// As with the scene render, the selected show is copied into the settings the dialog
			// receives.
			AppContext.RenderingShowSettings.Show = AppContext.SelectedShow;
			var win = new LSS.GUI.Others.VideoRenderWindow(AppContext.RenderingShowSettings);

			win.OpenDialog(this, true);
		}

		public async void OpenRecentWorkspace(string selectedPath)
		{
			// A void wrapper for callers that cannot await, such as the recent-workspace menu.
			await OpenRecentWorkspaceAsync(selectedPath);
		}
    }
}
