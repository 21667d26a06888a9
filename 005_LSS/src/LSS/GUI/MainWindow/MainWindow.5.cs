/*
 * Asks whether to save unsaved work before the window's project is replaced or another one is
 * opened, and exports the selected bank to a file. Both prompt methods decide to ask when changes
 * were detected or an imported workspace path is set, and answer true when the caller may go on.
 * The export reads the bank name, shows a save dialog and queues a BankExporter task on the task
 * machine. Shared context state such as ChangesDetected and the paths is read or written only
 * inside LockManager write locks, while the dialogs are awaited outside them.
 */
using System;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia;
using FenbeRa.SystemUtils;
using System.IO;
using LSS.GUI.Others;
using Avalonia.Platform;
using Avalonia.Animation;

namespace LSS.GUI.MainWindow
{
	public partial class MainWindow : LSSWindow
	{
        // The name the New handlers (MainWindow.5.axaml.cs) ask for the save prompt by.
        private Task<bool> AskAndSaveProjectForChanges() => HandleSavePromptIfNeededAsync();

        // The open-recent handler's name for it, answering 2 when the user cancelled (the close
        // stops) and 0 when it may go on.
        private async Task<int> AskAndSaveProject(bool _) => await HandleSavePromptIfNeededAsync() ? 0 : 2;

        private async Task<bool> HandleSavePromptIfNeededAsync()
        {
            var askingConfirmation = false;

            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();

                // An imported workspace path that is not empty triggers the prompt even when
                // ChangesDetected is false.
                askingConfirmation =
                    WindowContext.ChangesDetected
                    || AppContext.Paths.ImportedWorkspacePath != "";
            }

            if(askingConfirmation)
            {
                var result = await ShowQuestionDialogToSave();

                // A result not listed here, such as None, leaves the switch and reaches the final
                // return true.
                switch (result)
                {
                    case ButtonResult.Yes:
                        {
                            var existingWorkspacePath = "";

                            using (LockManager.Instance.WriteLock())
                            {
                                existingWorkspacePath = ApplicationController.GetInstance().Context.Paths.WorkspacePath;
                            }

                            // An empty workspace path means there is no file to save to yet, so
                            // SaveAs asks for one. Its false result stops the caller.
                            if (existingWorkspacePath == "")
                            {
                                var wasSavedSuccessfully = await SaveAs();

                                // If the user cancelled the procedure, we do not return true
                                if (!wasSavedSuccessfully)
                                    return false;
                            }
                            else
                            {
                                using (LockManager.Instance.WriteLock())
                                {
                                    // Saving, the saved notice and clearing the flag happen under
                                    // one lock. Other locked code therefore never sees the
                                    // workspace saved while ChangesDetected is still true.
                                    ApplicationController.GetInstance().ExecuteCommand(
                                    new SaveWorkspaceAction(
                                        existingWorkspacePath,
                                        false
                                        ), ActionKind.None, true, false);

                                    ApplicationController.GetInstance().ExecuteCommand(
                                        new ChangesSavedNotice(), ActionKind.None, true, false);

                                    WindowContext.ChangesDetected = false;
                                }
                            }

                            return true;
                        }

                    case ButtonResult.No:
                        {
                            return true;
                        }

                    case ButtonResult.Cancel:
                        {
                            return false;
                        }
                }
            }

            return true;
        }

        public async Task<bool> PromptSaveForOpenAsync()
        {
            var askingConfirmation = false;

            using (LockManager.Instance.WriteLock())
            {
                askingConfirmation =
                    WindowContext.ChangesDetected
                    || AppContext.Paths.ImportedWorkspacePath != "";
            }

            // With nothing to save, the config is reloaded and the open goes ahead without a
            // dialog.
            if (!askingConfirmation)
            {
                Loader.ReloadConfig();
                return true;
            }

            var result = await ShowQuestionDialogToSave();

            switch (result)
            {
                // Yes awaits Save and then falls through to the reload. No skips the switch and
                // does the same.
                case ButtonResult.Yes:
                    await Save();
                    break;

                // Cancel and a dismissed dialog (None) both stop the open, and the config is not
                // reloaded.
                case ButtonResult.Cancel:
                case ButtonResult.None:
                    return false;
            }

            Loader.ReloadConfig();
            return true;
        }

        async void ExportBankAsAsync()
        {
            string defaultName = "";
            using (LockManager.Instance.WriteLock())
            {
                HideTemporaryTopPanel();
                defaultName = AppContext.SelectedBank.Name;
            }

            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Title = "Export Bank";

            saveFileDialog.InitialFileName = defaultName;
            saveFileDialog.DefaultExtension = "ls4eb";
            saveFileDialog.Filters!.Add(new FileDialogFilter() { Name = "LSS4 bank", Extensions = { "ls4eb" } });

            // The guard exists only on Windows and is disposed when the method ends. On other
            // systems it is null, which a using declaration accepts.
            using var dWGuard = OperatingSystem.IsWindows()
                ? new Win32WinDMinimizeOwnerGuard(this)
                : null;

            // Nothing is locked while this dialog is awaited.
            var saveFilePath = await saveFileDialog.ShowAsync(this);

            // Triggered when closing
            if (saveFilePath == null || saveFilePath.Length == 0)
            {
                return;
            }

            using (LockManager.Instance.WriteLock())
            {
                var saveFilePath_ = saveFilePath;

                // Path.GetExtension keeps the dot, so "bank.ls4eb" gives ".ls4eb" and the exporter
                // flag is false. Only a ".ls2eb" path sets it.
                var extension = Path.GetExtension(saveFilePath_);

                ApplicationController.GetInstance().TaskMachine.AddTask(
                    new BankExporter(saveFilePath_, AppContext.SelectedBank, extension == ".ls2eb"));

                // The change flag is cleared as soon as the export is queued, before the task has
                // run.
                WindowContext.ChangesDetected = false;
            }
        }
    }
}
