/*
 * Handles main-window UI actions: opening a workspace picked from the recent-files popup, showing
 * a Yes/No/Cancel save prompt, and forwarding toolbar button clicks to other window methods.
 * Opening a recent entry follows a fixed order: check the selection, close the popup, ask whether
 * the current workspace may be closed, then, under the write lock, stop playback and queue an
 * import of the chosen path. Each button handler calls exactly one other method and keeps no state
 * of its own.
 */
using System;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Chrome;
using Avalonia.Controls.Presenters;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using DynamicData;
using LSS;
using LSS.GUI;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using FenbeRa.SystemUtils;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using System.Threading.Tasks;
using Microsoft.ApplicationInsights;
using FenbeRa.GUIUtils;

namespace LSS.GUI.MainWindow
{
    public partial class MainWindow : LSSWindow
    {

        private async void HandleRecentOpenAsync()
        {
            // Nothing happens while the list is disabled or its selection is empty, whitespace, or
            // an entry starting with "(", so only other strings reach the import as a path.
            if (!openRecentList.IsEnabled)
                return;

            var selectedPath = openRecentList.SelectedItem as string;

            if (string.IsNullOrWhiteSpace(selectedPath))
                return;

            if (selectedPath.StartsWith("("))
                return;

            // The popup closes before the awaited check, so if that check returns false the method
            // stops with the popup already closed and nothing imported.
            openRecentPopup.IsOpen = false;

            if (!await EnsureWorkspaceCanBeClosedAsync())
                return;

            // The lock is held until the method returns, covering both the stop-playback command
            // and the enqueue of the import.
            using var writeLock = LockManager.Instance.WriteLock();

            // The current position and size are recorded only when the workspace setting to save
            // the window position is off.
            if (!AppContext.Workspace.WESettings.SaveWindowPosition)
                RememberOrigPositionAndSize();

            ApplicationHost.GetInstance().ExecuteCommand(SceneCommandFactory.CreateStopPlaybackCommands(), ActionKind.None, true, false);
            // The import is queued rather than run here, so it executes whenever the task machine
            // processes it.
            ApplicationHost.GetInstance().TaskMachine.Enqueue(new WorkspaceImporter(selectedPath, false));
        }

        private async Task<ButtonResult> SaveChangesDialog()
        {
            var messageBoxStandardParams = new MessageBoxStandardParams()
            {
                ContentTitle = "Confirmation",
                ContentMessage = "Workspace has been changed.\nDo you want to save your changes?",
                ButtonDefinitions = ButtonEnum.YesNoCancel,
                Icon = MsBox.Avalonia.Enums.Icon.None,
                WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
                WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"))),
                SizeToContent = Avalonia.Controls.SizeToContent.WidthAndHeight,
                ShowInCenter = true,
                CanResize = false,
                Topmost = false
            };

            var customMessageBox = MessageBoxManager.GetMessageBoxStandard(messageBoxStandardParams);

            // The dialog is modal to this window, and the chosen ButtonResult goes to the caller
            // unchanged, so the caller must handle Cancel or a closed box.
            var result = await customMessageBox.ShowWindowDialogAsync(this);

            return result;
        }

        private async void EditModeButton_Click()
        {
            ToggleEditMode();
        }

        private async void CloseButton_Click()
        {
            Close();
        }

        private async void ExportButton_Click()
        {
            OnExportLSSClick();
        }

        private async void FullScreenButton_Click()
        {
            ToggleFullScreen();
        }

        private async void ImportButton_Click()
        {
            OnImportLSSClick();
        }

        private async void NewButton_Click()
        {
            OnNewClick();
        }

        private async void OpenButton_Click()
        {
            OnOpenClick();
        }

        private async void SaveAsButton_Click()
        {
            // SaveAs is started and its task discarded, so this handler returns without waiting
            // for the save to finish.
            _ = SaveAs();
        }
    }
}
