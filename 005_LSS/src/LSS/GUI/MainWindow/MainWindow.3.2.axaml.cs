/*
 * Menu handlers on the main window export the selected show or scene, import banks, scenes and
 * shows, and open or import a workspace. Each handler takes the LockManager write lock to hide the
 * temporary top panel and read what it needs from the context. It releases the lock before
 * awaiting a native file dialog, so other code can take the lock while the dialog is open. It then
 * takes the lock again to queue a task on the application's TaskMachine. Opening a workspace first
 * offers to save pending changes and stops if the user cancels.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls;
using Avalonia.Platform;
using Avalonia.ReactiveUI;
using Avalonia.Threading;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using NP.Utilities;
using ReactiveUI;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.IO.Compression;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Text.Json;

#nullable enable

namespace LSS.GUI.MainWindow;

public partial class MainWindow : LSSWindow
{
    /// <summary>
    /// Exports the selected show. Only its name is captured before the dialog;
    /// AppContext.SelectedShow is read again under the second lock when the exporter is built, so
    /// the export uses whatever is selected once the dialog closes.
    /// </summary>
    async void TMSaveAsShowFile()
    {
        string initialName = "";

        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();

            if (AppContext.SelectedShow == null)
                return;

            initialName = AppContext.SelectedShow.Name;
        }

        SaveFileDialog dlg = new()
        {
            Title = "Export show",
            InitialFileName = initialName,
            DefaultExtension = "ls4esh"            
        };

        dlg.Filters!.Add(new FileDialogFilter() { Name = "LSS4 show", Extensions = { "ls4esh" } });

        string? res;

        // On Windows the dialog is wrapped in a Win32WinDMinimizeOwnerGuard built for this window;
        // elsewhere the expression is null, and a using statement over null disposes nothing.
        using (OperatingSystem.IsWindows() ? new Win32WinDMinimizeOwnerGuard(this, null) : null)
        {
            res = await dlg.ShowAsync(this);
        }

        // A cancelled dialog gives null or an empty string, and then nothing is queued and the
        // change flag is left alone.
        if (string.IsNullOrEmpty(res))
            return;

        using (LockManager.Instance.WriteLock())
        {
            string filePath = res;
            var ext = Path.GetExtension(filePath);
            // The == comparison is ordinal and case-sensitive, so lss2 is true only for a name
            // ending exactly in ".ls2esh"; "show.ls4esh" or "show.LS2ESH" give false.
            bool lss2 = ext == ".ls2esh";

            ApplicationController.GetInstance().TaskMachine.RunTask(new ShowExporter(filePath, AppContext.SelectedShow, lss2));

            // The flag is cleared as soon as the export task is queued, not when the task
            // finishes.
            WindowContext.ChangesDetected = false;
        }
    }

    /// <summary>
    /// Follows the same steps as the show export, but for AppContext.LastSelectedScene and the
    /// ".ls4es"/".ls2es" extensions.
    /// </summary>
    async void TMSaveAsSceneFile()
    {
        string initialName = "";

        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();

            if (AppContext.LastSelectedScene == null)
                return;

            initialName = AppContext.LastSelectedScene.Name;
        }

        SaveFileDialog dlg = new()
        {
            Title = "Export scene",
            InitialFileName = initialName,
            DefaultExtension = "ls4es"
        };

        dlg.Filters!.Add(new FileDialogFilter() { Name = "LSS4 scene", Extensions = { "ls4es" } });

        string? res;

        using (OperatingSystem.IsWindows() ? new Win32WinDMinimizeOwnerGuard(this, null) : null)
        {
            res = await dlg.ShowAsync(this);
        }

        if (string.IsNullOrEmpty(res))
            return;

        using (LockManager.Instance.WriteLock())
        {
            string filePath = res;
            var ext = Path.GetExtension(filePath);
            bool lss2 = ext == ".ls2es";

            ApplicationController.GetInstance().TaskMachine.RunTask(new SceneExporter(filePath, AppContext.LastSelectedScene, lss2));

            WindowContext.ChangesDetected = false;
        }
    }

    /// <summary>
    /// Imports a bank file by queuing an ImportBankTask; unlike the exports, it does not check for
    /// a selection first.
    /// </summary>
    async void TMImportBank()
    {
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
        }

        OpenFileDialog dlg = new()
        {
            Title = "Import bank",
        };

        dlg.Filters!.Add(new FileDialogFilter() { Name = "LSS4 bank", Extensions = { "ls4eb" } });

        string[]? res;

        using (OperatingSystem.IsWindows() ? new Win32WinDMinimizeOwnerGuard(this, null) : null)
        {
            res = await dlg.ShowAsync(this);
        }

        // Only the first selected path is used; a cancelled dialog gives null or an empty array
        // and ends the handler.
        if (res is null || res.Length == 0)
            return;

        using (LockManager.Instance.WriteLock())
        {
            var filePath = res[0];

            var ext = Path.GetExtension(filePath);
            // Case-sensitive match: only a name ending exactly in ".ls2eb" marks the file as the
            // old format.
            bool isOldLss = ext == ".ls2eb";

            ApplicationController.GetInstance().TaskMachine.RunTask(new ImportBankTask(filePath, isOldLss));
        }
    }

    /// <summary>
    /// Imports a scene file by queuing an ImportSceneOperation, using the same dialog and lock
    /// pattern as the bank import.
    /// </summary>
    async void TMImportScene()
    {
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
        }

        OpenFileDialog dlg = new()
        {
            Title = "Import scene",
        };

        dlg.Filters!.Add(new FileDialogFilter() { Name = "LSS4 scene", Extensions = { "ls4es" } });

        string[]? res;

        using (OperatingSystem.IsWindows() ? new Win32WinDMinimizeOwnerGuard(this, null) : null)
        {
            res = await dlg.ShowAsync(this);
        }

        if (res is null || res.Length == 0)
            return;

        using (LockManager.Instance.WriteLock())
        {
            var filePath = res[0];

            var ext = Path.GetExtension(filePath);
            bool isOldLss = ext == ".ls2es";

            ApplicationController.GetInstance().TaskMachine.RunTask(new ImportSceneOperation(filePath, isOldLss));
        }
    }

    /// <summary>
    /// Imports a show file by queuing a ShowImporter; a name ending exactly in ".ls2esh" is passed
    /// as the old format.
    /// </summary>
    async void TMImportShow()
    {
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
        }

        OpenFileDialog dlg = new()
        {
            Title = "Import show",
        };

        dlg.Filters!.Add(new FileDialogFilter() { Name = "LSS4 show", Extensions = { "ls4esh" } });

        string[]? res;

        using (OperatingSystem.IsWindows() ? new Win32WinDMinimizeOwnerGuard(this, null) : null)
        {
            res = await dlg.ShowAsync(this);
        }

        if (res is null || res.Length == 0)
            return;

        using (LockManager.Instance.WriteLock())
        {
            var filePath = res[0];

            var ext = Path.GetExtension(filePath);
            bool isOldLss = ext == ".ls2esh";

            ApplicationController.GetInstance().TaskMachine.RunTask(new ShowImporter(filePath, isOldLss));
        }
    }

    async void TMOpenOrImportWorkspace()
    {
        bool isChangedInOpenSpace = false;

        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();

            // The open workspace counts as changed when edits were detected or an imported
            // workspace path is set, because an imported workspace has not yet been saved to its
            // own file.
            isChangedInOpenSpace = WindowContext.ChangesDetected || AppContext.Paths.ImportedWorkspacePath != "";
        }

        if (isChangedInOpenSpace)
        {
            // Yes saves before continuing, Cancel aborts, and any other answer, such as No, goes
            // on to the open dialog without saving.
            var dlg = await this.ShowQuestionDialogToSave();

            if (dlg == ButtonResult.Yes)
            {
                string oldWorkspacePath = "";

                using (LockManager.Instance.WriteLock())
                {
                    oldWorkspacePath = ApplicationController.GetInstance().Context.Paths.WorkspacePath;
                }

                // An empty workspace path means the workspace has never been saved to a file, so
                // Save As asks for a location.
                if (oldWorkspacePath == "")
                {
                    if (!await this.SaveAs())
                        // if the user didn't save and cancelled the save as, don't 
                        // open a new workspace
                        return;
                }
                else
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        // Saves in place to the existing path, then posts ChangesSavedNotice and
                        // clears the flag, all under one lock.
                        ApplicationController.GetInstance().ExecuteCommand(new SaveWorkspaceAction(oldWorkspacePath, false),
                                            ActionKind.None, true, false);

                        ApplicationController.GetInstance().ExecuteCommand(new ChangesSavedNotice(), ActionKind.None, true, false);

                        WindowContext.ChangesDetected = false;
                    }
                }
            }
            else if (dlg == ButtonResult.Cancel)
            {
                // user decided to cancel the open. Keep current workspace
                // opened
                return;
            }
        }

        OpenFileDialog dlg2 = new()
        {
            Title = "Import workspace",
        };

        // The first filter lists every extension the branches below accept; the other two split
        // them into new bundles and old workspaces.
        dlg2.Filters!.Add(new FileDialogFilter() { Name = "All Supported", Extensions = { "lss4bundle", "lss4pack", "ls2", "ls3" } });
        dlg2.Filters!.Add(new FileDialogFilter() { Name = "LSS4 Bundle", Extensions = { "lss4bundle", "lss4pack" } });
        dlg2.Filters!.Add(new FileDialogFilter() { Name = "Old LSS Workspace", Extensions = { "ls2", "ls3" } });

        string[]? res;

        using (OperatingSystem.IsWindows() ? new Win32WinDMinimizeOwnerGuard(this, null) : null)
        {
            res = await dlg2.ShowAsync(this);
        }

        if (res is null || res.Length == 0)
            return;

        using (LockManager.Instance.WriteLock())
        {
            // When the workspace settings do not store the window position,
            // RememberOrigPositionAndSize is called before the new workspace is loaded.
            if (!AppContext.Workspace.WESettings.SaveWindowPosition)
                RememberOrigPositionAndSize();

            var filePath = res[0];

            var ext = Path.GetExtension(filePath);

            // The command from CommandFactory.GetOpenOrImportTMT is executed before the import
            // task is queued.
            ApplicationController.GetInstance().ExecuteCommand(CommandFactory.GetOpenOrImportTMT(), ActionKind.None, true, false);

            // Both comparisons ignore case, so "work.LSS4PACK" goes to WorkspacePackageImporter;
            // every other extension, including ".ls2" and ".ls3", goes to ImportWorkspaceTask.
            if (string.Equals(ext, ".lss4bundle", StringComparison.OrdinalIgnoreCase)
                ||
                string.Equals(ext, ".lss4pack", StringComparison.OrdinalIgnoreCase)
                )
            {                
                ApplicationController.GetInstance().TaskMachine.RunTask(new WorkspacePackageImporter(filePath));
            }
            else
            {
                ApplicationController.GetInstance().TaskMachine.RunTask(new ImportWorkspaceTask(filePath));
            }
        }
        
    }
}
