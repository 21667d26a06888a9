/*
 * Handles the main window's import and export menu items for workspaces, scenes, banks and shows.
 * Each handler hides the temporary top panel under the write lock, shows a file dialog with that
 * lock released, then takes the lock again to queue an importer or exporter task on the task
 * machine rather than doing the file work inline. The workspace import first offers to save the
 * current workspace, and stops if the user cancels. Only the first selected file is used.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using FenbeRa.SystemUtils;
using MsBox.Avalonia.Enums;
using System;
using System.IO;

namespace LSS.GUI.MainWindow;

public partial class MainWindow
{
	private async void DockMenuItemImportWorkspace_OnClick(object? sender, RoutedEventArgs e)
	{
		bool askToSave = false;

		using (LockManager.Instance.WriteLock())
		{
			HideTemporaryTopPanel();

			// A prompt is due when there are unsaved changes or when the current workspace came
			// from an import, whose path is non-empty.
			askToSave = WindowContext.ChangesDetected || AppContext.Paths.ImportedWorkspacePath != "";
		}

		if (askToSave)
		{
			// Yes saves before importing, Cancel aborts, and any other answer goes on to import
			// without saving.
			ButtonResult result = await ShowQuestionDialogToSave();

			if (result == ButtonResult.Yes)
			{
				string wsPath = "";

				using (LockManager.Instance.WriteLock())
				{
					wsPath = ApplicationHost.GetInstance().Context.Paths.WorkspacePath;
				}

				// An empty workspace path means there is no file to save to yet, so Save As is
				// shown; if that is not completed, the import is abandoned.
				if (wsPath == "")
				{
					bool saved = await SaveAs();

					if (!saved)
					{
						return;
					}
				}
				else
				{
					// The workspace and settings are saved through the command path, and the
					// change flag is cleared afterwards.
					using (LockManager.Instance.WriteLock())
					{
						ApplicationHost.GetInstance().ExecuteCommand(new SaveWorkspaceAction(wsPath, false), ActionKind.None, true, false);
						ApplicationHost.GetInstance().ExecuteCommand(new SaveSettingsAction(), ActionKind.None, true, false);

						WindowContext.ChangesDetected = false;
					}
				}
			}
			else if (result == ButtonResult.Cancel)
			{
				return;
			}
		}

		OpenFileDialog dialog = new OpenFileDialog(); //Importeren
		dialog.Title = "Import workspace";

		dialog.Filters.Add(
			new FileDialogFilter
			{
				Name = "All Supported", Extensions = {"lss4bundle", "lss4pack", "ls2", "ls3"},
			});

		dialog.Filters.Add(
			new FileDialogFilter
			{
				Name = "LSS4 Bundle", Extensions = {"lss4bundle", "lss4pack"},
			});

		dialog.Filters.Add(
			new FileDialogFilter
			{
				Name = "Old LSS Workspace", Extensions = {"ls2", "ls3"},
			});

		string[]? file;

		// The guard is created only on Windows and is disposed as soon as the dialog returns;
		// elsewhere it is null, and a using block over null does nothing.
		using (Win32WinDMinimizeOwnerGuard? win32DisableOwnerGuard =
			OperatingSystem.IsWindows()
				? new Win32WinDMinimizeOwnerGuard(this)
				: null)
		{
			// No lock is held across this await, since every lock block above has already closed.
			file = await dialog.ShowAsync(this);
		}

		if (file is not null && file.Length > 0)
		{
			using DisposableLock2 _ = LockManager.Instance.WriteLock();

			// The current position and size are recorded only when the workspace setting does not
			// save the window position.
			if (!AppContext.Workspace.WESettings.SaveWindowPosition)
			{
				RememberOrigPositionAndSize();
			}

			string imp_file = file[0];
			string imp_ext = Path.GetExtension(imp_file);

			// Playback is stopped before the import is queued.
			ApplicationHost.GetInstance().ExecuteCommand(SceneCommandFactory.CreateStopPlaybackCommands(), ActionKind.None, true, false);

			// The extension test ignores case, so "show.LSS4PACK" goes to the package importer,
			// while ".ls2" or ".ls3" goes to the workspace import task.
			if (string.Equals(imp_ext, ".lss4bundle", StringComparison.OrdinalIgnoreCase)
			    || string.Equals(imp_ext, ".lss4pack", StringComparison.OrdinalIgnoreCase))
			{
				// The import is only queued here, so the handler returns before the workspace is
				// actually replaced.
				ApplicationHost.GetInstance().TaskMachine.AddActionToQueue(new WorkspacePackageImporter(imp_file));
			}
			else
			{
				ApplicationHost.GetInstance().TaskMachine.AddActionToQueue(new ImportWorkspaceTask(imp_file));
			}
		}
	}

	internal async void DockMenuItemImportScene_OnClick(object? sender, RoutedEventArgs e)
	{
		//Importeren
		using (LockManager.Instance.WriteLock())
		{
			HideTemporaryTopPanel();
		}

		OpenFileDialog dialog = new OpenFileDialog();
		dialog.Title = "Import scene";

		dialog.Filters.Add(
			new FileDialogFilter
			{
				Name = "LSS4 scene", Extensions = {"ls4es"},
			});

		string[]? file;

		using (Win32WinDMinimizeOwnerGuard? win32DisableOwnerGuard =
			OperatingSystem.IsWindows()
				? new Win32WinDMinimizeOwnerGuard(this)
				: null)
		{
			file = await dialog.ShowAsync(this);
		}

		if (file is not null && file.Length > 0)
		{
			using DisposableLock2 _ = LockManager.Instance.WriteLock();

			string imp_file = file[0];
			string imp_ext = Path.GetExtension(imp_file);

			// The flag uses an exact, case-sensitive match, so "a.ls4es" yields false.
			ApplicationHost.GetInstance().TaskMachine.AddActionToQueue(new SceneImporter(imp_file, imp_ext == ".ls2es"));
		}
	}

	internal async void DockMenuItemImportBank_OnClick(object? sender, RoutedEventArgs e)
	{
		//Importeren
		using (LockManager.Instance.WriteLock())
		{
			HideTemporaryTopPanel();
		}

		OpenFileDialog dialog = new OpenFileDialog();
		dialog.Title = "Import bank";

		dialog.Filters.Add(
			new FileDialogFilter
			{
				Name = "LSS4 bank", Extensions = {"ls4eb"},
			});

		string[]? file;

		using (Win32WinDMinimizeOwnerGuard? win32DisableOwnerGuard =
			OperatingSystem.IsWindows()
				? new Win32WinDMinimizeOwnerGuard(this)
				: null)
		{
			file = await dialog.ShowAsync(this);
		}

		if (file is not null && file.Length > 0)
		{
			using DisposableLock2 _ = LockManager.Instance.WriteLock();

			string imp_file = file[0];
			string imp_ext = Path.GetExtension(imp_file);

			// Same pattern as the scene import: the flag is true only for an exact ".ls2eb"
			// extension.
			ApplicationHost.GetInstance().TaskMachine.AddActionToQueue(new BankImporter(imp_file, imp_ext == ".ls2eb"));
		}
	}

	internal async void DockMenuItemImportShow_OnClick(object? sender, RoutedEventArgs e)
	{
		//Importeren
		using (LockManager.Instance.WriteLock())
		{
			HideTemporaryTopPanel();
		}

		OpenFileDialog dialog = new OpenFileDialog();
		dialog.Title = "Import show";

		dialog.Filters.Add(
			new FileDialogFilter
			{
				Name = "LSS4 show", Extensions = {"ls4esh"},
			});

		string[]? file;

		using (Win32WinDMinimizeOwnerGuard? win32DisableOwnerGuard =
			OperatingSystem.IsWindows()
				? new Win32WinDMinimizeOwnerGuard(this)
				: null)
		{
			file = await dialog.ShowAsync(this);
		}

		if (file is not null && file.Length > 0)
		{
			using DisposableLock2 _ = LockManager.Instance.WriteLock();

			string imp_file = file[0];
			string imp_ext = Path.GetExtension(imp_file);

			// The flag is true only for an exact ".ls2esh" extension.
			ApplicationHost.GetInstance().TaskMachine.AddActionToQueue(new FileImportTask(imp_file, imp_ext == ".ls2esh"));
		}
	}

	internal async void DockMenuItemExportScene_OnClick(object? sender, RoutedEventArgs e)
	{
		//Exporteren
		string ansEsName = "";

		using (LockManager.Instance.WriteLock())
		{
			HideTemporaryTopPanel();

			// With no scene selected, the handler exits before any dialog is shown.
			if (AppContext.LastSelectedScene is null)
			{
				return;
			}

			// The name is copied under the lock so that it can be offered as the initial file name
			// after the lock is released.
			ansEsName = AppContext.LastSelectedScene.Name;
		}

		SaveFileDialog dialog = new SaveFileDialog();
		dialog.Title = "Export scene";

		dialog.InitialFileName = ansEsName;
		dialog.DefaultExtension = "ls4es";

		dialog.Filters.Add(
			new FileDialogFilter
			{
				Name = "LSS4 scene", Extensions = {"ls4es"},
			});

		string? file;

		using (Win32WinDMinimizeOwnerGuard? win32DisableOwnerGuard =
			OperatingSystem.IsWindows()
				? new Win32WinDMinimizeOwnerGuard(this)
				: null)
		{
			file = await dialog.ShowAsync(this);
		}

		if (file is not null && file.Length > 0)
		{
			using DisposableLock2 _ = LockManager.Instance.WriteLock();

			// For "C:\out\Scene 1.ls4es", this gives ".ls4es", so the flag passed below is false.
			string ext = Path.GetExtension(file);

			// The selected scene is read again under the new lock when the export task is queued.
			ApplicationHost.GetInstance().TaskMachine.AddActionToQueue(new SceneExporter(
				file,
				AppContext.LastSelectedScene!,
				ext == ".ls2es"));

			// The change flag is cleared as soon as the export is queued.
			WindowContext.ChangesDetected = false;
		}
	}

	internal async void DockMenuItemExportShow_OnClick(object? sender, RoutedEventArgs e)
	{
		//Exporteren
		string ansEbName = "";

		using (LockManager.Instance.WriteLock())
		{
			HideTemporaryTopPanel();

			// With no show selected, the handler exits before any dialog is shown.
			if (AppContext.SelectedShow is null)
			{
				return;
			}

			ansEbName = AppContext.SelectedShow.Name;
		}

		SaveFileDialog dialog = new SaveFileDialog();
		dialog.Title = "Export show";

		dialog.InitialFileName = ansEbName;
		dialog.DefaultExtension = "ls4esh";

		dialog.Filters.Add(
			new FileDialogFilter
			{
				Name = "LSS4 show", Extensions = {"ls4esh"},
			});

		string? file;

		using (Win32WinDMinimizeOwnerGuard? win32DisableOwnerGuard =
			OperatingSystem.IsWindows()
				? new Win32WinDMinimizeOwnerGuard(this)
				: null)
		{
			file = await dialog.ShowAsync(this);
		}

		if (file is not null && file.Length > 0)
		{
			using DisposableLock2 _ = LockManager.Instance.WriteLock();

			string ext = Path.GetExtension(file);

			// The flag is true only when the chosen path ends exactly in ".ls2esh".
			ApplicationHost.GetInstance().TaskMachine.AddActionToQueue(new ShowExporter(
				file,
				AppContext.SelectedShow!,
				ext == ".ls2esh"));

			WindowContext.ChangesDetected = false;
		}
	}
}
