/*
 * Exports a scene plugin into a compressed file as a stepped task. OnStarted makes a unique
 * working directory beside the export location and collects the plugin's resource paths. Each call
 * to CanStart then does one step of the current phase: copy one resource, write the scene XML, or
 * compress the directory and delete it. It returns false once the phase reaches End. The phase,
 * resource index and path lists persist between calls under the write lock, and UI work is posted
 * through UiDispatcher.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

public sealed partial class SceneExporter : RunnableTask
{
    private const string ExportScene = "Export scene";

    /// <summary>
    /// Selects the older layout with an ExportedScenes subfolder and the LSS2 scheme instead of
    /// LSS4.
    /// </summary>
    private bool exportAsOldLSSFormat;
    private string exportLocation;
    private string resourcesDirPath;
    private SceneItem plugin;
    private int currResourceIndex;
    private List<string> resourcePaths;
    /// <summary>
    /// Names already given in this export, used to keep new resource file names unique.
    /// </summary>
    private List<string> currentResourcePaths;
    private XmlSavingContext savingContext;
    private ProcessPhase currentPhase;

    protected override void OnStarted(ActionContext context)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The export path minus its extension names the directory: C:\out\show.lss gives
            // C:\out\show, then made unique.
            this.resourcesDirPath = Path.Combine(Path.GetDirectoryName(this.exportLocation), Path.GetFileNameWithoutExtension(this.exportLocation));
            this.resourcesDirPath = FilePaths.GetUniqueFilePath(this.resourcesDirPath);

            if (!Directory.Exists(this.resourcesDirPath))
            {
                Directory.CreateDirectory(this.resourcesDirPath);
            }

            this.resourcePaths = this.plugin.GetResources();

            this.currResourceIndex = 0;
        }

        UiDispatcher.PostWrite(_ =>
        {
            context.ProgressBar.MainTitle = Path.GetFileName(this.exportLocation);
            context.ProgressBar.Title = ExportScene;
            context.IsWorkspaceLoading = true;
            context.ProgressBar.Start();

            // With no resources, copying is skipped and saving starts at once.
            this.currentPhase = this.resourcePaths.Count == 0 ? ProcessPhase.SaveWorkspace : ProcessPhase.CopyResources;
        }, null);
    }

    protected override bool CanStart(ActionContext context)
    {
        if (this.currentPhase is ProcessPhase.CopyResources)
        {
            using(LockManager.Instance.WriteLock())
            {
                var resourcePath = this.resourcePaths[this.currResourceIndex];

                // Empty paths and resources already mapped are skipped, but the index still
                // advances below.
                if (resourcePath != "" && !this.savingContext.ChangedResources.ContainsKey(resourcePath))
                {
                    var newPath = FilePaths.GenerateUniqueName(this.currentResourcePaths, Path.GetFileName(resourcePath));
                    this.currentResourcePaths.Add(newPath);

                    // Resources go under a folder named after the plugin.
                    var path = this.exportAsOldLSSFormat ? Path.Combine(this.resourcesDirPath, "ExportedScenes", this.plugin.Name, newPath) : Path.Combine(this.resourcesDirPath, this.plugin.Name, newPath);
                    path = FilePaths.GetUniqueFilePath(path);
                    // Relative resource paths are resolved against the workspace directory.
                    var absoluteResPath = resourcePath.ToFullPath(ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath);

                    if (!this.savingContext.ChangedResources.ContainsKey(resourcePath))
                    {
                        if (!Directory.Exists(Path.GetDirectoryName(path)))
                        {
                            Directory.CreateDirectory(Path.GetDirectoryName(path));
                        }

                        // Records the mapping from original path to new name in the saving context
                        // passed to the XML save below.
                        this.savingContext.ChangedResources.Add(resourcePath, newPath);

                        File.Copy(absoluteResPath, path);
                    }
                }

                this.currResourceIndex++;

                // After the last resource, the next call saves the workspace.
                if (this.currResourceIndex == this.resourcePaths.Count)
                {
                    this.currentPhase = ProcessPhase.SaveWorkspace;
                }
            }
        }
        else if (this.currentPhase is ProcessPhase.SaveWorkspace)
        {
            using (LockManager.Instance.WriteLock())
            {
                var f = new XmlSaveFile();
                var schemeName = this.exportAsOldLSSFormat ? "LSS2" : "LSS4";
                var saveLocation = Path.Combine(this.resourcesDirPath, "Scene");
                    
                XmlElement root = null;
                f.Init(schemeName, out root, saveLocation, this.savingContext);
                XmlUtils.AppendAttribute(f, root, "LSSVersion", context.Info.ProductVersion);
                XmlUtils.AppendElement(f.XmlDoc, root, "Version", context.Info.ProductVersion);

                var strips = context.WEStrips;
                // Stores a fingerprint of the current strips beside the exported scene.
                var hash = strips.ComputeFingerprint();

                XmlUtils.AppendElement(f.XmlDoc, root, "StripsHash", hash);

                var exportedScenes = f.XmlDoc.CreateElement("ExportedScenes");
                root.AppendChild(exportedScenes);

                PluginUtils.SavePlugin("Scene", this.plugin, f, exportedScenes);

                f.Close();
                this.currentPhase = ProcessPhase.CompressFile;
            }
        }
        else if (this.currentPhase is ProcessPhase.CompressFile)
        {
            // Compression reports through OnCompressProgress; the working directory is deleted
            // only after the archive is written.
            ZipFile.CompressDirectory(this.resourcesDirPath, this.exportLocation, this.OnCompressProgress);
            Directory.Delete(this.resourcesDirPath, true);
            this.currentPhase = ProcessPhase.Compressed;
        }

        UiDispatcher.PostWrite(_ =>
        {
            this.OnProgress(context);

            // Compressed becomes End inside the posted callback, so a later call sees End and
            // returns false.
            if (this.currentPhase is ProcessPhase.Compressed)
            {
                this.currentPhase = ProcessPhase.End;
            }
        }, null);

        return this.currentPhase is not ProcessPhase.End;
    }

    private void OnProgress(ActionContext context)
    {
        UiDispatcher.PostWrite(_ =>
        {
            // Phase weight plus resource share: 2 of 4 resources copied adds 2/4 × 0.35 = 0.175.
            var barValue = (int)this.currentPhase / 5d * 0.3 + this.currResourceIndex / (double)this.resourcePaths.Count * 0.35;
            context.ProgressBar.Next(barValue);
        }, null);
    }

    private void OnCompressProgress(string path, double progress)
    {
        UiDispatcher.PostWrite(_ =>
        {
            // Compression fills the last 35 percent: progress 0.5 gives 0.65 + 0.175 = 0.825.
            var barValue = 0.65 + 0.35 * progress;
            ApplicationController.GetInstance().Context.ProgressBar.Next(barValue);
        }, null);
    }

    protected override void OnStopped(ActionContext context)
    {
        UiDispatcher.PostWrite(_ =>
        {
            EZLogger.Info("Exporting scene is finished");
            context.ProgressBar.Stop();
            context.IsWorkspaceLoading = false;
            context.MainWindow?.UpdateControls();
            context.NewMainWindow?.UpdateControls();
        }, null);
        // Set directly, not in the posted callback, so the phase changes before the UI cleanup
        // runs.
        this.currentPhase = ProcessPhase.Stopped;
    }

    protected override void OnBreak(ActionContext context)
    {
        UiDispatcher.PostWrite(_ =>
        {
            EZLogger.Info("Exporting scene is stoped");
            context.ProgressBar.Stop();
            context.IsWorkspaceLoading = false;
            context.MainWindow?.UpdateControls();
            context.NewMainWindow?.UpdateControls();
        }, null);
        this.currentPhase = ProcessPhase.Stopped;
    }
}
