/*
 * Opens a recently used workspace, asks whether unsaved changes should be saved, and forwards
 * toolbar and window actions. The recent-list click and OpenRecentAsync follow the same steps.
 * First they ask whether the current workspace may be closed. Then, while holding the write lock,
 * they may record the window geometry, execute an empty command and queue a WorkspaceImportLoader
 * for the chosen path. Most of the other handlers only forward to methods defined elsewhere in the
 * class.
 */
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
using System.Drawing;
using PortAudioSharp;
using Newtonsoft.Json;
using Avalonia.Media;
using System.Runtime.Versioning;
using Avalonia.Layout;
using MsBox.Avalonia.Dto;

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
			// Null or blank selections and entries beginning with "(" end the handler early, so
			// the current workspace is not closed and nothing is loaded.
			if ((selectedPath == null) || (String.IsNullOrWhiteSpace(selectedPath)) || (selectedPath.StartsWith("(")))
				return;

			// The popup is closed before the confirmation step awaits, so it is no longer open if
			// a dialog appears.
			this.openRecentPopup.IsOpen = false;

			// ConfigureAwait(true) resumes on the captured context, because the code that follows
			// touches the window and its settings.
			if (await EnsureWorkspaceCanBeClosedAsync().ConfigureAwait(true))
				using (var l = LockManager.Instance.WriteLock())
				{
					// The window's geometry is recorded only when the workspace settings do not
					// already save the window position.
					if (!AppContext.Workspace.WESettings.SaveWindowPosition)
						RememberOrigPositionAndSize();

					ApplicationController.GetInstance().ExecuteCommand(CommandFactory.CreateEmpty(), ActionKind.None, true, false);
					ApplicationController.GetInstance().TaskMachine.Put(new WorkspaceImportLoader(selectedPath, false));
				}
		}

		private async void NewButtonFullClick(object sender, RoutedEventArgs e) => OnNewClick();
		private async void OpenButtonFullClick(object sender, RoutedEventArgs e) => OnOpenClick();
		private async void ExportButtonFullClick(object sender, RoutedEventArgs e) => OnExportLSSClick();
		private async void ImportButtonFullClick(object sender, RoutedEventArgs e) => OnImportLSSClick();
		
		/// <summary>
		/// Shows a modal Yes/No/Cancel prompt about saving the changed workspace and returns the
		/// button the user pressed.
		/// </summary>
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

            // Passing this window as the owner makes the dialog modal to it, which CenterOwner
            // uses for placement.
            return await msBox.ShowWindowDialogAsync(this);
        }
		#endregion

		#region Methods
		/// <summary>
		/// Runs the same close-then-import steps as the recent-list click, for a path passed in by
		/// the caller, and rejects only null or blank paths.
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
        #endregion

        #region > Event handling < 2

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

		private static partial class MainWindowXamlBuilder
		{
			/// <summary>
			/// Each call creates a new DockManager instance.
			/// </summary>
			public static object BuildDockManager() => new DockManager();
		}
	}
}
