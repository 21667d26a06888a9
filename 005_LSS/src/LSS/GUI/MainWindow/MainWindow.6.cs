using Avalonia.Controls;
using MsBox.Avalonia;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using NP.Ava.UniDock;
using Avalonia.Controls.Notifications;
using NP.Utilities;
using Avalonia.VisualTree;
using Avalonia.Platform;
using Avalonia.Input;
using Avalonia;
using MsBox.Avalonia.Enums;
using FenbeRa.SystemUtils;
using Avalonia.Interactivity;
using Avalonia.Threading;
using FenbeRa.Rendering;
using System.Drawing;
using PortAudioSharp;
using FenbeRa.Rendering.Spectra;
using LSS.GUI.UniDockUtils;
using Newtonsoft.Json;
using FenbeRa.Workspaces;
using LSST;
using FenbeRa.SystemUtils.LockTypes;
using Avalonia.Media;
using FenbeRa.Audio.Engine;
using FenbeRa.Thinning.Layers;
using FenbeRa.GUIUtils.Win32;
using System.Runtime.Versioning;
using FenbeRa.GUIUtils.Rendering;
using Avalonia.Layout;
using FenbeRa.Managers;
using static FenbeRa.Managers.RecentListManager;
using FenbeRa.Events;
using MsBox.Avalonia.Dto;
using FenbeRa.Managers.Layouts;
using FenbeRa.Tasks;

#nullable enable

namespace LSS.GUI.MainWindow
{
	public partial class MainWindow : LSSWindow
	{
		#region > Event handling <
		private async void OpenRecentListClick(object? sender, RoutedEventArgs e)
		{
			if (!this.openRecentList.IsEnabled)
				return;

			string? selectedPath = this.openRecentList.SelectedItem as string;
			// Entries starting with "(" are treated as non-path placeholders in the recent list
			// and are ignored.
			if ((selectedPath == null) || (String.IsNullOrWhiteSpace(selectedPath)) || (selectedPath.StartsWith("(")))
				return;

			// The popup is closed before awaiting the save check, so it does not stay open behind
			// the save dialog.
			this.openRecentPopup.IsOpen = false;

			if (await EnsureWorkspaceCanBeClosedAsync().ConfigureAwait(true))
				using (var l = LockManager.Instance.WriteLock())
				{
					// When window position is not kept in workspace settings, the current position
					// and size are recorded before the loader replaces the workspace.
					if (!AppContext.Workspace.WESettings.SaveWindowPosition)
						RememberOrigPositionAndSize();

					// The empty command runs before the loader is queued, under the same write
					// lock, so nothing else runs between the two steps.
					ApplicationController.GetInstance().ExecuteCommand(CommandFactory.CreateEmpty(), ActionKind.None, true, false);
					ApplicationController.GetInstance().TaskMachine.Put(new WorkspaceImportLoader(selectedPath, false));
				}
		}

		private async void NewButtonFullClick(object sender, RoutedEventArgs e) => OnNewClick();
		private async void OpenButtonFullClick(object sender, RoutedEventArgs e) => OnOpenClick();
		private async void ExportButtonFullClick(object sender, RoutedEventArgs e) => OnExportLSSClick();
		private async void ImportButtonFullClick(object sender, RoutedEventArgs e) => OnImportLSSClick();
		
		private async Task<MsBox.Avalonia.Enums.ButtonResult> ShowMessageBox()
		{
			var buttons = new MessageBoxStandardParams
			{
				ContentTitle = "Confirmation",
				ContentMessage = "Workspace has been changed.\nDo you want to save your changes?",
				ButtonDefinitions = ButtonEnum.YesNoCancel,
				Icon = MsBox.Avalonia.Enums.Icon.None,
				WindowStartupLocation = WindowStartupLocation.CenterOwner,
				WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"))),
                SizeToContent = SizeToContent.WidthAndHeight,
				ShowInCenter = true,
				CanResize = false,
				Topmost = false
				
			};

            var msBox = MessageBoxManager.GetMessageBoxStandard(buttons);

            return await msBox.ShowWindowDialogAsync(this);
        }
		#endregion

		#region Methods
		/// <summary>
		/// Same sequence as the recent-list click, but driven by a path passed in rather than the
		/// list selection.
		/// </summary>
		public async Task OpenRecentAsync(string selectedPath)
		{
			if (String.IsNullOrWhiteSpace(selectedPath))
				return;

			if (await EnsureWorkspaceCanBeClosedAsync().ConfigureAwait(true))
				using (LockManager.Instance.WriteLock())
				{
					if (!AppContext.Workspace.WESettings.SaveWindowPosition)
						RememberOrigPositionAndSize();

					ApplicationController.GetInstance().ExecuteCommand(CommandFactory.CreateEmpty(), ActionKind.None, true, false);
					ApplicationController.GetInstance().TaskMachine.Put(new WorkspaceImportLoader(selectedPath, false));
				}
		}

		/// <summary>
		/// Returns true once the current workspace is saved to its existing path or to a newly
		/// chosen file; with an existing path the save always runs, whether or not changes were
		/// detected.
		/// </summary>
		protected async Task<bool> EnsureWorkspaceCanBeClosedAsync()
		{
			string templatesPath = "";
			using (LockManager.Instance.WriteLock())
			{
				HideTemporaryTopPanel();
				templatesPath = ApplicationController.GetInstance().Context.Paths.WorkspacePath;
			}

			// An empty workspace path means no file has been chosen yet, so the user must pick
			// one; cancelling the dialog returns false and the caller leaves the current workspace
			// in place.
			if (templatesPath == "")
			{
				var dlgRes = await SaveAs().ConfigureAwait(true);
				return dlgRes;
			}

			using (LockManager.Instance.WriteLock())
			{
				// Read the flag before saving, so the saved notice is raised only when something
				// had actually changed.
				bool changesDetected = this.WindowContext.ChangesDetected;

				ApplicationController.GetInstance().ExecuteCommand(new SaveWorkspaceAction(templatesPath, false), ActionKind.None, true, false);

				if (changesDetected)
					ApplicationController.GetInstance().ExecuteCommand(new ChangesSavedNotice(), ActionKind.None, true, false);

				// Cleared after both commands run, so the next close check starts from a clean
				// state.
				WindowContext.ChangesDetected = false;
			}

			return true;
		}

		protected async Task<bool> SaveAs()
		{
			using (LockManager.Instance.WriteLock())
				HideTemporaryTopPanel();
			
			var dlg = new SaveFileDialog();

			dlg.Title = "Save workspace as";
			dlg.Filters.Add(new FileDialogFilter() { Name = "Files", Extensions = { "ls4" } });

			string? result;
			// The guard exists only on Windows; on other platforms it is null and the using block
			// disposes nothing.
			using (var dimGuard = OperatingSystem.IsWindows() ? new Win32WinDMinimizeOwnerGuard(this) : null)
				result = await dlg.ShowAsync(this);

			// A null or empty result means the dialog was cancelled, so nothing is saved and the
			// caller is told not to proceed.
			if ((result == null) || (result.Length == 0))
				return false;

			using (LockManager.Instance.WriteLock())
			{
				string filePath = result;

				ApplicationController.GetInstance().ExecuteCommand(new SaveWorkspaceAction(filePath, false), ActionKind.None, true, false);

				ApplicationController.GetInstance().ExecuteCommand(new ChangesSavedNotice(), ActionKind.None, true, false);

				WindowContext.ChangesDetected = false;
			}

            return true;
		}
        #endregion

        #region > Event handling < 2
		public async void OnSaveAsClick()
		{
            // Not awaited, so this handler returns before the save finishes and the result of
            // SaveAs is discarded.
            this.SaveAs();
		}

        public async void OnToggleEditMode()
        {
			ToggleEditMode();
        }

		protected async void OnFullscreenButtonClick()
		{
			ToggleFullScreen();
		}

		private async void CloseClick()
		{
			this.Close();
		}

		#endregion> Event handling < 2

		private static class MainWindowXamlBuilder
		{
			public static object BuildDockManager() => new DockManager();
		}
	}
}
