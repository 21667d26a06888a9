using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow
{
    /// <summary>
    /// The workspace files of the main window's File tab: open a workspace (.ls4, .ls2 or a
    /// bundle), save it (.ls4, asking for the file on Save as or when it has none), export it and
    /// import one (a bundle, or a legacy workspace).
    /// </summary>
    public static class WorkspaceFileManager
    {
        public static Task OpenWorkspace(string path, Window owner)
        {
            var host = ApplicationHost.GetInstance();
            // Playback stops before another workspace is loaded.
            host.ExecuteCommand(SceneCommandFactory.CreateStopPlaybackCommands(), ActionKind.None, true, false);
            host.Context.OpenWorkspaceFile(path);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Saves the workspace to its .ls4 file; asks for one first when saveAs is set or the
        /// workspace has none. False when the dialog was cancelled.
        /// </summary>
        public static async Task<bool> SaveWorkspace(bool saveAs, bool saveSettings, Window owner)
        {
            var host = ApplicationHost.GetInstance();
            string path = host.Context.Paths.WorkspacePath;
            if (saveAs || path == "" || Path.GetExtension(path).ToLowerInvariant() != ".ls4")
            {
                var dialog = new SaveFileDialog
                {
                    Title = "Save workspace",
                    InitialFileName = Path.GetFileNameWithoutExtension(path),
                    Filters = new List<FileDialogFilter> { new FileDialogFilter { Name = "Workspace Files", Extensions = { "ls4" } } },
                };
                path = await dialog.ShowAsync(owner);
                if (string.IsNullOrEmpty(path))
                    return false;
            }
            host.ExecuteCommand(new SaveWorkspaceAction(path, false), ActionKind.None, true, false);
            if (saveSettings)
                host.ExecuteCommand(new SaveSettingsAction(), ActionKind.None, true, false);
            if (owner is LSSWindow window)
                window.WindowContext.ChangesDetected = false;
            return true;
        }

        /// <summary>
        /// Exports the workspace with the resources it uses (the main window's export).
        /// </summary>
        public static Task<bool> ExportLSS(Window owner)
        {
            return owner is MainWindow mainWindow ? mainWindow.ExportWorkspaceAsync() : Task.FromResult(false);
        }

        /// <summary>
        /// Imports a workspace: a bundle through WorkspacePackageImporter, any other file as a
        /// legacy workspace through ImportWorkspaceTask.
        /// </summary>
        public static Task ImportLSS(string path, MainViewModel context, Window owner)
        {
            context.AppController.ExecuteCommand(SceneCommandFactory.CreateStopPlaybackCommands(), ActionKind.None, true, false);
            if (Path.GetExtension(path).ToLowerInvariant() == ".lss4bundle")
                context.AppController.TaskMachine.Add(new WorkspacePackageImporter(path));
            else
                context.AppController.TaskMachine.Add(new ImportWorkspaceTask(path));
            return Task.CompletedTask;
        }

        /// <summary>
        /// Renders again the previews of the listed banks' scenes, which a new workspace shows
        /// before its banks are drawn.
        /// </summary>
        public static Task LoadMissingBankContentsAsync(SceneBankStore banks, IEnumerable<SceneBank> missing)
        {
            foreach (SceneBank bank in missing)
                bank.RefreshPreviews();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Deletes the bank files (.ls4eb, the bank export's files) left in the temporary folder.
        /// </summary>
        public static void DeleteBankFilesInTemporaryFolder()
        {
            foreach (string file in Directory.GetFiles(Path.GetTempPath(), "*.ls4eb"))
            {
                try { File.Delete(file); } catch (IOException) { }
            }
        }
    }
}
