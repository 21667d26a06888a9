/*
 * Imports a zipped scene archive into the selected bank as a step-by-step background task.
 * OnStarted works out the extraction folder and, on the UI thread, starts the progress bar and
 * enters Unzipping. Each later CanStartCore call does one step: unzip and map resource names, copy
 * a single resource file, or load the scene XML, build a SceneItem and post a composite command
 * that inserts and selects it. The state field is shared between these worker steps and the
 * UI-thread posts, and CanStartCore keeps returning true until a post sets Finished. OnFinished
 * and OnConcluded stop the progress bar and reset the state to Idle.
 */
global using SceneImporter = ImportSceneOperation;
using System;
using System.IO;
using System.Xml;
using System.Threading.Tasks;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using FenbeRa.SystemUtils.Plugins;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.MainWindow;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using Avalonia.Controls;
using Avalonia;
using Avalonia.Platform;
using LSS;
using LSS.GUI.MainWindow;
using LSS.GUI;

public sealed class ImportSceneOperation : RunnableTask
{
    /// <summary>
    /// The numeric values matter: UpdateProgress divides (int)state by 5 to place each phase on the
    /// bar.
    /// </summary>
    private enum ImportState
    {
        Idle = 0,
        Unzipping = 1,
        CopyingResources = 2,
        LoadingScene = 3,
        InsertingScene = 4,
        Finished = 5
    }

    /// <summary>
    /// ChangedResources maps each extracted resource file name to a relative path built from the
    /// workspace file name, bank name and archive name, and is passed to the XML loader.
    /// </summary>
    private XmlLoadingContext loadingContext;
    private bool isLegacyFormat;
    private string sceneName;
    private SceneItem importedScene;
    private string archivePath;
    private string extractDirectory;
    private string resourceDirectory;
    /// <summary>
    /// Index of the next resource file to copy, which also counts the files already copied.
    /// </summary>
    private int copiedFileCount;
    /// <summary>
    /// Stays null when the archive holds no scene folder; the progress formulas branch on this.
    /// </summary>
    private string[] resourceFiles;
    private bool isMappingCompatible;
    private ProgressBar progressBar;
    private ImportState state;

    /// <summary>
    /// The archive to import; a legacy archive (.ls2es) holds its scene under ExportedScenes and
    /// its XML under the "LSS2" root.
    /// </summary>
    public ImportSceneOperation(string archivePath, bool isLegacyFormat)
    {
        this.archivePath = archivePath;
        this.isLegacyFormat = isLegacyFormat;
        loadingContext = new XmlLoadingContext();
        state = ImportState.Idle;
    }

    protected override void OnStarted(ActionContext Context)
    {
        // Paths are derived under the shared write lock; sceneName comes from the archive file
        // name and is later given to the imported scene.
        using (LockManager.Instance.WriteLock())
        {
            string directoryPath = Path.GetDirectoryName(archivePath)!;
            sceneName = Path.GetFileNameWithoutExtension(this.archivePath);
            extractDirectory = FilePaths.GetUniqueFilePath(System.IO.Path.Combine(directoryPath, "Scene"));

            if (!Directory.Exists(extractDirectory))
                Directory.CreateDirectory(extractDirectory);

            copiedFileCount = 0;
        }

        // Update progress bar from GUI thread
        UiDispatcher.PostWrite(_ =>
        {
            var pb = Context.ProgressBar;
            pb.MainTitle = Path.GetFileName(archivePath);
            pb.Title = "Import scene";
            Context.IsWorkspaceLoading = true;
            pb.Start();

            // The state becomes Unzipping only once this post runs, so CanStartCore calls before
            // then do no step and just post a progress update.
            state = ImportState.Unzipping;
        }, null);
    }

    protected override bool CanStartCore(ActionContext Context)
    {
        if (state == ImportState.Unzipping)
        {
            // ---- STEP A: Unzip ----
            FenbeRa.FileUtils.ZipFile.DecompressToDirectory(archivePath, extractDirectory, OnUnzipProgress);

            using (LockManager.Instance.WriteLock())
            {
                string extracted = GetExtractedScenePath();
                // With no scene folder there is nothing to copy, so the copy phase is skipped and
                // resourceFiles stays null.
                if (extracted == "")
                {
                    state = ImportState.LoadingScene;
                }
                else
                {
                    string scenename = System.IO.Path.GetFileNameWithoutExtension(Context.Paths.WorkspacePath);

                    string destination = Path.Combine(scenename, Context.SelectedBank.Name, sceneName);

                    resourceFiles = Directory.GetFiles(extracted);

                    // --- MAP RELATIVE KEYS ---
                    foreach (var filePath in resourceFiles)
                    {
                        string fname = Path.GetFileName(filePath);
                        string oldKey = fname;
                        string newPath = Path.Combine(destination, fname);

                        loadingContext.ChangedResources.Add(oldKey, newPath);
                    }

                    // ensure destination exists
                    string dest = Path.Combine(ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath, scenename, Context.SelectedBank.Name);
                    if (!Directory.Exists(dest))
                        Directory.CreateDirectory(dest);

                    resourceDirectory = Path.Combine(dest, sceneName);

                    if (!Directory.Exists(resourceDirectory))
                        Directory.CreateDirectory(resourceDirectory);

                    state = ImportState.CopyingResources;
                }
            }
        }
        else if (state == ImportState.CopyingResources)
        {
            // ---- STEP B: Copy resources sequentially ----
            // one copy per call
            using (LockManager.Instance.WriteLock())
            {
                string extracted = GetExtractedScenePath();
                // Post-increment reads the current index and then advances it: with three files,
                // three calls copy indexes 0, 1 and 2, and the third leaves copiedFileCount at 3,
                // which ends the phase.
                string fn = Path.GetFileName(resourceFiles[copiedFileCount++]);
                string src = Path.Combine(extracted, fn);
                string dst = Path.Combine(resourceDirectory, fn);

                // File.Copy without overwrite throws when the target exists, so an existing file
                // of the same name is removed first.
                if (File.Exists(dst))
                    File.Delete(dst);

                File.Copy(src, dst);

                if (copiedFileCount == resourceFiles.Length)
                    state = ImportState.LoadingScene;
            }
        }
        else if (state == ImportState.LoadingScene)
        {
            // ---- STEP C: Load XML ----
            using (LockManager.Instance.WriteLock())
            {
                var doc = new XmlLoadFile();
                // The XML file is named Scene inside the extraction folder, and its root is LSS2
                // for legacy archives and LSS4 otherwise.
                doc.Open(Path.Combine(extractDirectory, "Scene"), isLegacyFormat ? "LSS2" : "LSS4", loadingContext);

                string stripHashStr = "";
                XmlNode sceneNode = null;

                // The break leaves only the inner loop, taking the first Scene under
                // ExportedScenes; every other root child is offered to TryToLoadString for a
                // StripsHash value.
                foreach (XmlNode n in doc.RootNode.ChildNodes)
                {
                    if (n.Name == "ExportedScenes")
                    {
                        foreach (XmlNode sc in n.ChildNodes)
                            if (sc.Name == "Scene")
                            {
                                sceneNode = sc;
                                break;
                            }
                        continue;
                    }

                    XmlUtils.TryToLoadString(n, "StripsHash", ref stripHashStr);
                }

                string currentHash = Context.WEStrips.eaz();
                // A different strip hash means the scene was made for another output mapping. The
                // warning is shown in OnFinished.
                isMappingCompatible = (currentHash == stripHashStr);

                // The Scene node is turned into a SceneItem through the plugin loader, which looks
                // up types in this assembly.
                if (PluginUtils.TryToLoadPlugin("Scene", doc, sceneNode, typeof(SceneItem), System.Reflection.Assembly.GetExecutingAssembly(), out IPlugin plugin))
                    importedScene = (SceneItem)plugin;

                doc.Close();
                Directory.Delete(extractDirectory, true);

                importedScene.Name = sceneName;

                // InsertingScene is set before the post, so until the UI thread runs it,
                // CanStartCore does no step and keeps returning true.
                state = ImportState.InsertingScene;

                UiDispatcher.PostWrite(_ =>
                {
                    Context.IsWorkspaceLoading = false;

                    // The new scene is appended: with four scenes in the bank it is inserted at
                    // index 4, and the last selector then selects index 4.
                    int importedsceneindex =
                        Context.SelectedBank.Scenes.Count;

                    var importScene = new CompositeCommand(
                        CommandFactory.gxe(),
                        new SceneSelector(-1, 0, false, true, false),
                        new InsertSceneCommand(
                            new SceneAddress(importedsceneindex, Context.SelBankIndex),
                            importedScene
                        ),
                        new SceneSelector(importedsceneindex, 0, false, true, false),
                        true,
                        "Import scene"
                    );

                    // execute on either legacy or new window
                    if (Context.LastOpenedWindow != null)
                        Context.LastOpenedWindow.WindowContext.ExecuteCommand(importScene, true);
                    else if (Context.NewMainWindow != null)
                        Context.NewMainWindow.WindowContext.ExecuteCommand(importScene, true);
                    else
                        return;


                    // Reached only when one of the two windows ran the command; with neither, the
                    // post returns early, the state stays InsertingScene and CanStartCore keeps
                    // returning true.
                    state = ImportState.Finished;
                }, null);
            }
        }

        UiDispatcher.PostWrite(_ =>
        {
            UpdateProgress(Context);
        }, null);

        return state != ImportState.Finished;
    }

    protected override void OnFinished(ActionContext Context)
    {
        UiDispatcher.PostWrite(_ =>
        {
            FenbeRa.SystemUtils.EZLogger.Info("Importing scene is finished");
            Context.ProgressBar.Stop();

            // The dialog task is not awaited, so the post finishes without waiting for the dialog
            // to close.
            if (!isMappingCompatible)
            {
                _ = ShowMessageAsync("Incompatible mapping", "This scene was created with a different mapping.\nSome effects may render differently — please review and reassign if needed.");
            }
        }, null);

        state = ImportState.Idle;
    }

    protected override void OnConcluded(ActionContext Context)
    {
        UiDispatcher.PostWrite(_ =>
        {
            FenbeRa.SystemUtils.EZLogger.Info("Importing scene is stoped");

            if (Context.IsWorkspaceLoading)
            {
                Context.IsWorkspaceLoading = false;
            }

            Context.ProgressBar.Stop();
        }, null);

        state = ImportState.Idle;
    }

    /// <summary>
    /// Returns the folder holding the scene's resources: for legacy archives the first directory
    /// under ExportedScenes, otherwise the first directory directly in the extraction folder, or an
    /// empty string when there is none.
    /// </summary>
    private string GetExtractedScenePath()
    {
        string extractedPath = "";

        if (isLegacyFormat)
        {
            string firstLssvzDir = "";
            string[] lssvzDirs = Directory.GetDirectories(Path.Combine(extractDirectory, "ExportedScenes"));

            if (lssvzDirs.Length > 0)
            {
                firstLssvzDir = Path.GetFileName(lssvzDirs[0]);
                extractedPath = Path.Combine(extractDirectory, "ExportedScenes", firstLssvzDir);
            }
        }
        else
        {
            string firstSceneDir = "";
            string[] sceneDirs = Directory.GetDirectories(extractDirectory);

            if (sceneDirs.Length > 0)
            {
                firstSceneDir = Path.GetFileName(sceneDirs[0]);
                extractedPath = Path.Combine(extractDirectory, firstSceneDir);
            }
        }

        return extractedPath;
    }

    // --- HELPER: Update Progress Bar ---
    private void OnUnzipProgress(string desc, double progress)
    {
        UiDispatcher.PostWrite(_ =>
        {
            // Both branches compute the same value: unzipping fills the first 35 percent, so a
            // progress of 0.5 sets the bar to 0.175.
            if (resourceFiles == null)
            {
                double res = 0.35 * progress;
                ApplicationController.GetInstance().Context.ProgressBar.Next(res);
                return;
            }

            double value = 0.35 * progress;

            ApplicationController.GetInstance().Context.ProgressBar.Next(value);
        }, null);
    }

    private void UpdateProgress(ActionContext Context)
    {
        // CanStartCore already calls this from a UI post, so the update runs in a later dispatcher
        // pass and reads state and copiedFileCount as they are then.
        UiDispatcher.PostWrite(_ =>
        {
            // --- CALCULATE AND UPDATE PROGRESS ---
            // Formula: 0.35 (base) + (Phase_Index / Total_Phases) * Next_Step

            if (this.resourceFiles == null)
            {
                // Without resources, the phases add up to 0.3 on top of 0.35: LoadingScene, value
                // 3, gives 0.35 + 0.6 * 0.3 = 0.53.
                double res = 0.35 + ((int)this.state / 5.0) * (0.3);
                Context.ProgressBar.Next(res);
                return;
            }

            // The copy share adds the last 0.35: in CopyingResources (2) with 5 of 10 files copied
            // the value is 0.35 + 0.12 + 0.175 = 0.645, and Finished with all files copied reaches
            // 1.0.
            double value = 0.35 +
                           ((int)this.state / 5.0) * (0.3) +
                           ((double)this.copiedFileCount / this.resourceFiles.Length) * (0.35);

            Context.ProgressBar.Next(value);
        }, null);
    }

    /// <summary>
    /// Shows a modal warning owned by the last opened legacy window and always yields true once it
    /// closes.
    /// </summary>
    private async Task<bool> ShowMessageAsync(string title, string message)
    {
        var parms = new MessageBoxStandardParams
        {
            ContentTitle = title,
            ContentMessage = message,
            ButtonDefinitions = ButtonEnum.Ok,
            Icon = Icon.Warning,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            WindowIcon = new WindowIcon(
                AssetLoader.Open(
                    new Uri("avares://LSS4/Assets/logo_icon.ico")
                )
            ),
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 420,
            MaxWidth = 600,
            CanResize = false,
            Topmost = false
        };

        var msgBox = MessageBoxManager.GetMessageBoxStandard(parms);

        await msgBox.ShowWindowDialogAsync(
        ApplicationController.GetInstance().Context.LastOpenedWindow);

        return true;
    }
}
