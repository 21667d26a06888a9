/*
 * Imports a scene archive in steps, driven by repeated OnExecuteContinue calls, with the current
 * step held in stage. OnExecuteStart makes a unique extraction folder beside the archive and
 * starts the progress bar. The preparing step unpacks the archive, maps each resource file name to
 * its workspace path in LoadingContext and creates the target folder, and later calls copy one
 * resource file each. The scene XML is then read, its strips hash compared with the application's,
 * the scene built through the plugin loader and inserted into the selected bank by a command run
 * on the UI thread. File and state work runs under LockManager's write lock, and UI changes are
 * posted through UiDispatcher.
 */
using Avalonia.Controls;
using Avalonia.Platform;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using MsBox.Avalonia;
using System;
using System.IO;
using System.Xml;
using System.Threading.Tasks;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using FenbeRa.SystemUtils.Plugins;
using System.Reflection;

public sealed partial class SceneImporter : TaskStateBase
{
    /// <summary>
    /// Progress shares: extraction 0.35, stage position 0.3, file copying 0.35, summing to 1;
    /// LastStageValue divides the stage's integer value into the 0.3 share.
    /// </summary>
    private const double InitialStageRatio = 0.35;
    private const double StageRatio = 0.3;
    private const double CopyStageRatio = 0.35;
    private const int LastStageValue = 5;

    /// <summary>
    /// Receives the file-name-to-workspace-path mapping and is handed to the XML loader when the
    /// scene file is opened.
    /// </summary>
    private XmlLoadingContext LoadingContext;
    /// <summary>
    /// Chooses the archive layout: when true, resources sit under an ExportedScenes subfolder and
    /// the format tag is "LSS2"; otherwise they sit under a root subfolder with "LSS4".
    /// </summary>
    private bool LssV2;
    private string name;
    private Scene loadedScene;
    /// <summary>
    /// FilePath is the archive being imported, while filePath further down is the folder inside the
    /// workspace that receives the copied resources.
    /// </summary>
    private string FilePath;
    private string sceneFilesDirectoryPath;
    private string filePath;
    /// <summary>
    /// fileIndex points at the next entry of files to copy and also feeds the copy share of the
    /// progress value.
    /// </summary>
    private int fileIndex;
    private string[] files;
    /// <summary>
    /// Set when the scene's strips hash differs from the application's; OnFinished then shows a
    /// warning.
    /// </summary>
    private bool isMappingDifferent = false;
    private ProgressBar progressBar;
    private Stage stage;

    protected override void OnExecuteStart(MainViewModel data)
    {
        using (LockManager.Instance.WriteLock())
        {
            var directory = Path.GetDirectoryName(FilePath);
            name = Path.GetFileNameWithoutExtension(FilePath);
            sceneFilesDirectoryPath = FilePaths.GetUniqueFilePath(Path.Combine(directory, "Scene"));

            if (!Directory.Exists(sceneFilesDirectoryPath))
                Directory.CreateDirectory(sceneFilesDirectoryPath);

            fileIndex = 0;
        }

        // stage becomes Preparing inside the posted callback, together with the progress bar
        // setup, so it changes only when that callback runs.
        UiDispatcher.PostWithWriteLock(_ =>
        {
            data.ProgressBar.MainTitle = Path.GetFileName(FilePath);
            data.ProgressBar.Title = "Import scene";

            data.IsWorkspaceLoading = true;
            data.ProgressBar.Start();

            stage = Stage.Preparing;
        }, null);
    }

    protected override bool OnExecuteContinue(MainViewModel appData)
    {
        if (stage == Stage.Preparing)
        {
            // Unzip the file
            ZipFile.DecompressToDirectory(FilePath, sceneFilesDirectoryPath, Progress);

            using (LockManager.Instance.WriteLock())
            {
                // Search for the scene folder
                string initialDirectory = GetInitialDirectory();
                // An empty result means no subfolder was extracted; resource handling is skipped
                // and the scene XML is read directly.
                if (initialDirectory != "")
                {
                    // Resource paths are built as workspace file name without extension, then bank
                    // name, then scene name, then file name.
                    string workspaceDirectory = Path.GetFileNameWithoutExtension(appData.Paths.WorkspacePath);
                    string sceneResourcesFolder = Path.Combine(workspaceDirectory, appData.SelectedBank.Name, name);

                    // Get all resource files
                    files = Directory.GetFiles(initialDirectory);
                    // Bundle the files
                    foreach (var file in files)
                    {
                        string justFileName = Path.GetFileName(file);
                        string key = justFileName; // Only file names can be used as keys
                        string value = Path.Combine(sceneResourcesFolder, justFileName);

                        LoadingContext.ChangedResources.Add(key, value);
                    }

                    // Copy resources to the workspace folder
                    string destinationDirectory = Path.Combine(ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath, workspaceDirectory, appData.SelectedBank.Name);

                    // Create folder
                    if (!Directory.Exists(destinationDirectory))
                        Directory.CreateDirectory(destinationDirectory);

                    // Create directory and define it for further copying
                    filePath = Path.Combine(destinationDirectory, name);
                    if (!Directory.Exists(filePath))
                        Directory.CreateDirectory(filePath);

                    // With no files, copying is skipped, since the copy step reads
                    // files[fileIndex] and needs at least one entry.
                    stage = files.Length == 0 ? Stage.Dimming : Stage.FilesCopying;
                }
                else
                {
                    stage = Stage.Dimming;
                }
            }
        }
        else if (stage == Stage.FilesCopying)
        {
            // Copy resources to the workspace folder
            using (LockManager.Instance.WriteLock())
            {
                string initialDirectory = GetInitialDirectory();
                // One file per call; the post-increment leaves fileIndex equal to the number
                // copied, and reaching files.Length advances the step.
                string sourceFilePath = files[fileIndex++];

                string filename = Path.GetFileName(sourceFilePath);
                string finalFilePath = Path.Combine(initialDirectory, filename);
                string copyFilePath = Path.Combine(filePath, filename);

                // File.Copy without overwrite throws if the target exists, so an earlier copy is
                // deleted first.
                if (File.Exists(copyFilePath))
                    File.Delete(copyFilePath);

                File.Copy(finalFilePath, copyFilePath);

                if (fileIndex == files.Length)
                    stage = Stage.Dimming;
            }
        }
        else if (stage == Stage.Dimming)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Load scene
                var file = new XmlLoadFile();
                // The scene XML sits in the extraction root as a file named Scene, opened with the
                // format tag matching the layout.
                file.Open(Path.Combine(sceneFilesDirectoryPath, "Scene"), LssV2 ? "LSS2" : "LSS4", LoadingContext);

                // Read scene
                string stripsHash = "";
                XmlNode exportedSceneXmlNode = null;
                var exportedScenesNode = file.RootNode.ChildNodes;
                // Inside ExportedScenes the first Scene child is taken; every other top-level node
                // is tried for a StripsHash value.
                foreach (XmlNode header in exportedScenesNode)
                {
                    if (header.Name == "ExportedScenes")
                    {
                        foreach (XmlNode node in header.ChildNodes)
                        {
                            if (node.Name == "Scene")
                            {
                                exportedSceneXmlNode = node;
                                break;
                            }
                        }
                    }
                    else
                    {
                        XmlUtils.TryToLoadString(header, "StripsHash", ref stripsHash);
                    }
                }

                {
                    var appStripsHash = appData.WEStrips.GetStripsHash();
                    this.isMappingDifferent = appStripsHash != stripsHash;
                    if (PluginUtils.TryToLoadPlugin("Scene", file, exportedSceneXmlNode, typeof(Scene), Assembly.GetExecutingAssembly(), out FenbeRa.SystemUtils.Plugins.IPlugin plugin))
                        loadedScene = (Scene)plugin;

                    // Close file
                    file.Close();

                    // Delete folder
                    Directory.Delete(sceneFilesDirectoryPath, true);

                    // Change scene name
                    loadedScene.Name = name;

                    // No branch above matches AddScene, so later calls only refresh progress until
                    // the posted callback sets Finish.
                    stage = Stage.AddScene;

                    UiDispatcher.PostWithWriteLock(_ =>
                    {
                        appData.IsWorkspaceLoading = false;

                        // Actions
                        int index = appData.SelectedBank.Scenes.Count;

                        // One combined "Import scene" command stops playback, selects with -1,
                        // inserts the scene at index and then selects with index.
                        var command = new MultiCommand2(
                            SceneCommandFactory.CreateStopPlaybackCommands(),
                            new SelectSceneAction3(-1, 0, false, true, false),
                            new InsertSceneAction(new SceneKey(index, appData.SelBankIndex), loadedScene),
                            new SelectSceneAction3(index, 0, false, true, false),
                            true,
                            "Import scene");

                        // Runs on the last opened window, else on the main window; with neither,
                        // the callback returns before Finish is set.
                        if (appData.LastOpenedWindow != null)
                            appData.LastOpenedWindow.WindowContext.ExecuteCommand(command, true);
                        else if (appData.NewMainWindow != null)
                            appData.NewMainWindow.WindowContext.ExecuteCommand(command, true);
                        else
                            return;

                        stage = Stage.Finish;
                    }, null);
                }
            }
        }

        // Progress is refreshed after every call, whichever step ran.
        UiDispatcher.PostWithWriteLock(_ => { UpdateProgressBar(appData); }, null);

        // Returning true asks for another call; only Finish ends the sequence.
        return stage != Stage.Finish;
    }

    /// <summary>
    /// Clears the loading flag, stops the bar and returns stage to Waiting.
    /// </summary>
    protected override void OnExecuteStopped(MainViewModel appData)
    {
        UiDispatcher.PostWithWriteLock(_ =>
        {
            EZLogger.Info("Importing scene is stoped");

            if (appData.IsWorkspaceLoading)
                appData.IsWorkspaceLoading = false;

            appData.ProgressBar.Stop();
        }, null);

        stage = Stage.Waiting;
    }

    /// <summary>
    /// The warning dialog is started without awaiting, so this callback does not wait for the user
    /// to close it.
    /// </summary>
    protected override void OnFinished(MainViewModel appData)
    {
        UiDispatcher.PostWithWriteLock(_ =>
        {
            EZLogger.Info("Importing scene is finished");

            appData.ProgressBar.Stop();

            if (isMappingDifferent)
            {
                _ = ShowMessageAsync("Incompatible mapping", "This scene was created with a different mapping.\nSome effects may render differently — please review and reassign if needed.");
            }
        }, null);

        stage = Stage.Waiting;
    }

    /// <summary>
    /// Returns the first entry from Directory.GetDirectories, taken under ExportedScenes for LssV2
    /// or under the extraction root otherwise, and "" when there is none. Directory.GetDirectories
    /// throws if ExportedScenes is missing. The preparing and copying steps both call it and rely
    /// on getting the same folder.
    /// </summary>
    private string GetInitialDirectory()
    {
        string initialDirectory = "";

        if (LssV2)
        {
            var directories = Directory.GetDirectories(Path.Combine(sceneFilesDirectoryPath, "ExportedScenes"));

            if (directories.Length != 0)
            {
                string directoryName = Path.GetFileName(directories[0]);
                initialDirectory = Path.Combine(sceneFilesDirectoryPath, "ExportedScenes", directoryName);
            }
        }
        else
        {
            var directories = Directory.GetDirectories(sceneFilesDirectoryPath);

            if (directories.Length != 0)
            {
                string directoryName = Path.GetFileName(directories[0]);
                initialDirectory = Path.Combine(sceneFilesDirectoryPath, directoryName);
            }
        }

        return initialDirectory;
    }

    /// <summary>
    /// Decompression callback that maps e into the first 0.35 of the bar: e of 0.5 gives 0.175.
    /// </summary>
    private void Progress(string s, double e)
    {
        UiDispatcher.PostWithWriteLock(_ =>
        {
            double value = InitialStageRatio * e;

            ApplicationHost.GetInstance().Context.ProgressBar.Next(value);
        }, null);
    }

    /// <summary>
    /// Before any file list exists the value is 0.35 + stage/5 × 0.3; with files it adds
    /// fileIndex/files.Length × 0.35. A stage value of 2 with 3 of 6 files copied gives 0.35 + 0.12
    /// + 0.175 = 0.645.
    /// </summary>
    private void UpdateProgressBar(MainViewModel appData)
    {
        UiDispatcher.PostWithWriteLock(_ =>
        {
            double value;
            if (files == null)
            {
                double s1 = InitialStageRatio;
                double s2 = ((int)stage / (double)LastStageValue) * StageRatio;

                value = s1 + s2;
            }
            else
            {
                double s1 = InitialStageRatio;
                double s2 = ((int)stage / (double)LastStageValue) * StageRatio;
                double s3 = (fileIndex / (double)files.Length) * CopyStageRatio;

                value = s1 + s2 + s3;
            }

            appData.ProgressBar.Next(value);
        }, null);
    }

    /// <summary>
    /// Displays a message box asynchronously using the MessageBoxManager.
    /// </summary>
    /// <param name="header">The header text to be displayed in the message box.</param>
    /// <param name="message">The message to be displayed in the message box.</param>
    /// <returns>A task that completes with true once the message box is closed.</returns>
    private async Task<bool> ShowMessageAsync(string header, string message)
    {
        var box = MessageBoxManager.GetMessageBoxStandard(new MessageBoxStandardParams
        {
            ContentTitle = header,
            ContentMessage = message,
            ButtonDefinitions = ButtonEnum.Ok,
            Icon = MsBox.Avalonia.Enums.Icon.Warning,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            WindowIcon = new WindowIcon(AssetLoader.Open(
                new Uri("avares://LSS4/Assets/logo_icon.ico"))),
            SizeToContent = SizeToContent.WidthAndHeight
            , MinWidth = 420
            , MaxWidth = 600
            , CanResize = false
            , Topmost = false
        });

        // Owned by the last opened window, so CenterOwner places the dialog over it.
        await box.ShowWindowDialogAsync(ApplicationHost.GetInstance().Context.LastOpenedWindow);

        return true;
    }
}
