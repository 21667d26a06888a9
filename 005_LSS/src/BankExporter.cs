using System.Collections.Generic;
using Avalonia.Controls;
using FenbeRa.FileUtils;
using FenbeRa.Xml;
using System.IO;
using FenbeRa.SystemUtils;
using System.Linq;
using System.Xml;
using FenbeRa.LEDNET3;
using Avalonia.Media.Imaging;
using Avalonia.Logging;
using System;
using FenbeRa.Performance;
using Avalonia.Animation;
using Avalonia;
using Avalonia.Styling;
using NP.Ava.UniDock;
using DynamicData;

/// <summary>
/// Represents an asynchronous task to export a bank from the workspace
/// </summary>
public sealed class BankExporter : TaskStateBase
{

    #region Properties
    /// <summary>
    /// The cursor over the exported scenes and their resources
    /// </summary>
    private ExportCursor exporter = null;

    /// <summary>
    /// The scenes to export with their resources
    /// </summary>
    private List<SceneExport> Exports = new List<SceneExport>();

    /// <summary>
    /// The names already given to the exported resources
    /// </summary>
    private List<string> UsedNames = new List<string>();

    /// <summary>
    /// Whether the bank is exported in the LSS2 format
    /// </summary>
    private bool isLSS2Type;

    /// <summary>
    /// The path of file to export bank
    /// </summary>
    private string FilePath;

    /// <summary>
    /// The temporary path of directory to export bank
    /// </summary>
    private string DirectoryPath;

    /// <summary>
    /// The local LSS bank to export
    /// </summary>
    private SceneBank Bank;

    /// <summary>
    /// Exports bank to the file at filePath, in the LSS2 format when isLSS2Type (.ls2eb).
    /// </summary>
    public BankExporter(string filePath, SceneBank bank, bool isLSS2Type)
    {
        FilePath = filePath;
        Bank = bank;
        this.isLSS2Type = isLSS2Type;
        SavingContext = new XmlSavingContext();
    }

    /// <summary>
    /// progress bar
    /// </summary>
    private ProgressBar LocalProgressBar = null;

    /// <summary>
    /// The type of exporting
    /// </summary>
    private ExportState ExpType;

    /// <summary>
    /// The saving context of the exported bank
    /// </summary>
    private XmlSavingContext SavingContext;
    #endregion

    #region Functions
    /// <summary>
    /// Get command execution result continuation logic
    /// </summary>
    /// <param name="context">The command execution context</param>
    protected override void OnStarted(MainViewModel context)
    {
        // The export list is built under the write lock so the bank's scenes and their resources
        // cannot change while they are read.
        using (LockManager.Instance.WriteLock())
        {
            // The temporary folder sits beside the target file and takes its name without the
            // extension, so "C:\Shows\Gala.lss" gives "C:\Shows\Gala".
            DirectoryPath = Path.Combine(Path.GetDirectoryName(FilePath), Path.GetFileNameWithoutExtension(FilePath));

            // Whatever path this returns is deleted recursively after packaging, so it must not be
            // a folder that holds anything else.
            DirectoryPath = FilePaths.GetUniqueFilePath(DirectoryPath);

            if (!Directory.Exists(DirectoryPath))
            {
                Directory.CreateDirectory(DirectoryPath);
            }

            List<string> BanksNames = new List<string>();

            foreach (Scene scene in Bank.Scenes)
            {
                List<string> pathResources = scene.GetResources();

                // Scenes without resources get no export entry, but their names still go into
                // BanksNames so that later scenes receive names distinct from them.
                if (pathResources.Count == 0)
                {
                    BanksNames.Add(scene.Name);
                    continue;
                }

                SceneExport info = new SceneExport();

                // The unique name also names the folder that holds this scene's copied resources.
                info.UniqueName = FilePaths.GenerateUniqueName(BanksNames, scene.Name);

                BanksNames.Add(info.UniqueName);

                foreach (string pathResource in pathResources)
                {
                    // A path listed twice by one scene is kept once. The empty value is only a
                    // placeholder.
                    if (!info.Resources.ContainsKey(pathResource))
                    {
                        info.Resources.Add(pathResource, "");
                    }
                }

                Exports.Add(info);
            }

            // The cursor keeps a reference to Exports, so it only ever sees scenes that have at
            // least one resource.
            exporter = new ExportCursor(Exports);
        }

        UiDispatcher.PostWithWriteLock((o) =>
        {
            context.ProgressBar.MainTitle = Path.GetFileName(FilePath);
            context.ProgressBar.Title = "Export bank";

            context.IsWorkspaceLoading = true;
            context.ProgressBar.Start();

            if (context.LastOpenedWindow != null)
            {
                context.LastOpenedWindow.UpdateLayout();
            }

            // ExpType is set inside the posted callback, so the first stage depends on that
            // callback. With nothing to copy, the export goes straight to saving the bank file.
            ExpType = Exports.Count == 0 ? ExportState.Saving_BankFile : ExportState.Exporting_Resources;
        }, null);
    }

    /// <summary>
    /// Gets the logic for the execution
    /// of the command
    /// </summary>
    /// <param name="context">The command execution context</param>
    /// <returns>If this value is true then the command is repeated else the command is ended</returns>
    protected override bool CanStartCore(MainViewModel context)
    {
        // Each call runs one stage step and copies at most one resource, so progress is posted
        // between files.
        if (ExpType == ExportState.Exporting_Resources)
        {
            using (LockManager.Instance.WriteLock())
            {
                string pathResource = exporter.CurrentResourceKey();
                string nameExportingBank = exporter.CurrentSceneName();

                // An empty key means the cursor is past the end. A source path already in
                // ChangedResources is not copied again, so a resource shared by several scenes is
                // copied once, into the folder of the first scene.
                if (pathResource != "" && !SavingContext.ChangedResources.ContainsKey(pathResource))
                {
                    // The copy name is the scene name plus the file name. For example, scene
                    // "Intro" and "C:\a\logo.png" give "Intro-logo.png", made unique against every
                    // name used in this export.
                    string newPathResource = FilePaths.GenerateUniqueName(UsedNames, nameExportingBank + "-" + Path.GetFileName(pathResource));
                    UsedNames.Add(newPathResource);

                    // The LSS2 layout nests the scene folders under "ExportedBanks". The other
                    // layout puts them directly in the temporary folder.
                    string copyPathResource = isLSS2Type ? Path.Combine(DirectoryPath, "ExportedBanks", nameExportingBank, newPathResource) : Path.Combine(DirectoryPath, nameExportingBank, newPathResource);

                    if (!Directory.Exists(Path.GetDirectoryName(copyPathResource)))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(copyPathResource));
                    }

                    // The map records only the new file name, not the full copy path.
                    SavingContext.ChangedResources.Add(pathResource, newPathResource);
                    var fp = ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath;
                    // Resource paths may be relative to the workspace directory, so they are
                    // resolved before copying.
                    var fp2 = FileUtils.ToFullPath(pathResource, fp);
                    // File.Copy without the overwrite flag throws if the target file already
                    // exists.
                    File.Copy(fp2, copyPathResource);
                }

                // AdvanceResource returns false once the last resource of the last scene has been
                // passed.
                if (!exporter.AdvanceResource())
                {
                    ExpType = ExportState.Saving_BankFile;
                }
            }
        }
        else if (ExpType == ExportState.Saving_BankFile)
        {
            using (LockManager.Instance.WriteLock())
            {
                exporter.CurrentSceneName();

                XmlSaveFile XmlFile = new XmlSaveFile();

                // The bank XML is written inside the temporary folder, so it ends up in the zip.
                string pathDirectoryForBank = Path.Combine(DirectoryPath, "Bank");

                XmlFile.Init(isLSS2Type ? "LSS2" : "LSS4", out System.Xml.XmlElement root, pathDirectoryForBank, SavingContext);

                XmlUtils.AppendAttribute(XmlFile, root, "LSSVersion", context.Info.ProductVersion);
                XmlUtils.AppendElement(XmlFile.XmlDoc, root, "Version", context.Info.ProductVersion);

                //Save Hash Strips
                var wes = context.WEStrips;
                var h = wes.ComputeChecksum();
                // The checksum of the current strips is stored next to the bank.
                XmlUtils.AppendElement(XmlFile.XmlDoc, root, "StripsHash", h);

                //Save Bank
                System.Xml.XmlElement subRootBank = XmlFile.XmlDoc.CreateElement("Bank");
                root.AppendChild(subRootBank);
                Bank.Save(XmlFile, subRootBank);

                // The file must be closed before the packaging stage zips the folder.
                XmlFile.Close();

                ExpType = ExportState.Packaging_Bank;
            }
        }
        else if (ExpType == ExportState.Packaging_Bank)
        {
            //pack it up and save to *lss file
            ZipFile.CompressDirectory(DirectoryPath, FilePath, ZipProgress);
            // The folder is removed only after compression returns. If compression throws, the
            // folder stays on disk.
            Directory.Delete(DirectoryPath, true);
            ExpType = ExportState.Packaged;
        }

        // Packaged becomes Exported only on the UI thread, so the return value below may still see
        // Packaged. A call in state Packaged runs no stage and only posts progress again.
        UiDispatcher.PostWithWriteLock((o) =>
        {
            ProgressBarNext(context);

            if (ExpType == ExportState.Packaged)
            {
                ExpType = ExportState.Exported;
            }
        }, null);

        // True asks for another call. Only Exported ends the command.
        return ExpType != ExportState.Exported;
    }

    /// <summary>
    /// Gets the logic for the abortion
    /// of the command
    /// </summary>
    /// <param name="context">The command execution context</param>
    protected override void OnConcluded(MainViewModel context)
    {
        UiDispatcher.PostWithWriteLock((o) =>
        {
            EZLogger.Info("Exporting bank is stoped");

            context.ProgressBar.Stop();
            context.IsWorkspaceLoading = false;

            //Update GUI
            if (context.MainWindow != null)
            {
                context.MainWindow.UpdateControls();
            }

            //Update GUI
            if (context.NewMainWindow != null)
            {
                context.NewMainWindow.UpdateControls();
            }
        }, null);

        ExpType = ExportState.Idle;
    }

    /// <summary>
    /// Gets the logic after the execution
    /// of the command
    /// </summary>
    /// <param name="context">The command execution context</param>
    protected override void OnFinished(MainViewModel context)
    {
        UiDispatcher.PostWithWriteLock((o) =>
        {
            EZLogger.Info("Exporting bank is finished");

            context.ProgressBar.Stop();
            context.IsWorkspaceLoading = false;

            //Update GUI
            if (context.MainWindow != null)
            {
                context.MainWindow.UpdateControls();
            }

            //Update GUI
            if (context.NewMainWindow != null)
            {
                context.NewMainWindow.UpdateControls();
            }
        }, null);

        ExpType = ExportState.Idle;
    }
    /// <summary>
    /// Allow to calculate the progress for the progressbar
    /// </summary>
    /// <param name="context">The command execution context</param>
    private void ProgressBarNext(MainViewModel context)
    {
        UiDispatcher.PostWithWriteLock((o) =>
        {
            // The stage index out of 5 carries 0.3 of the bar and the copied resources carry 0.35.
            // For example, Saving_BankFile (2) with 4 of 4 resources gives 2/5*0.3 + 4/4*0.35 =
            // 0.47. With no resources the ratio is 0.0/0.0, which is NaN in floating point.
            double backgroundTask = (int)ExpType / 5d * 0.3 + (double)exporter.ProcessedResourceCount() / (double)exporter.TotalResourceCount() * 0.35;
            context.ProgressBar.Next(backgroundTask);
        }, null);
    }

    /// <summary>
    /// Give the progress for the value progress bar in range [65, 100] %
    /// </summary>
    /// <param name="title">title task</param>
    /// <param name="percent">value progress</param>
    private void ZipProgress(string title, double percent)
    {
        UiDispatcher.PostWithWriteLock((o) =>
        {
            // Zip progress fills the remaining range. For example, percent 0.5 gives 0.65 + 0.175
            // = 0.825.
            double backgroundTask = 0.65 + 0.35 * percent;
            ApplicationHost.GetInstance().Context.ProgressBar.Next(backgroundTask);
        }, null);
    }
    #endregion

    #region Types
    /// <summary>
    /// The stages of exporting
    /// </summary>
    private enum ExportState
    {
        /// <summary>
        /// The numeric order is used in the progress formula, with Idle at 0 and Exported at 5.
        /// Reordering these members changes the progress values.
        /// </summary>
        Idle,
        Exporting_Resources,
        Saving_BankFile,
        Packaging_Bank,
        Packaged,
        Exported
    }

    /// <summary>
    /// A scene to export with its resources
    /// </summary>
    private struct SceneExport
    {
        /// <summary>
        /// The unique name of the exported scene
        /// </summary>
        public string UniqueName;

        /// <summary>
        /// The resources of the scene
        /// </summary>
        public Dictionary<string, string> Resources;

        /// <summary>
        /// A struct's parameterless constructor runs only with "new SceneExport()". A
        /// default(SceneExport) value leaves Resources null.
        /// </summary>
        public SceneExport()
        {
            UniqueName = "";
            Resources = new Dictionary<string, string>();
        }
    }

    /// <summary>
    /// Walks through the exported scenes and their resources
    /// </summary>
    private sealed class ExportCursor
    {
        /// <summary>
        /// The exported scenes
        /// </summary>
        private List<SceneExport> scenes;

        /// <summary>
        /// The index of the current scene
        /// </summary>
        private int sceneIndex;

        /// <summary>
        /// The index of the current resource in the current scene
        /// </summary>
        private int resourceIndex;

        /// <summary>
        /// The list is held by reference, not copied.
        /// </summary>
        public ExportCursor(List<SceneExport> scenes)
        {
            sceneIndex = 0;
            resourceIndex = 0;
            this.scenes = scenes;
        }

        /// <summary>
        /// Gets the name of the current scene
        /// </summary>
        /// <returns>The scene name or an empty string</returns>
        public string CurrentSceneName()
        {
            if (scenes.Count <= sceneIndex)
            {
                return "";
            }

            return scenes[sceneIndex].UniqueName;
        }

        /// <summary>
        /// Gets the path of the current resource
        /// </summary>
        /// <returns>The resource path or an empty string</returns>
        public string CurrentResourceKey()
        {
            if (scenes.Count <= sceneIndex)
            {
                return "";
            }

            SceneExport scene = scenes[sceneIndex];
            if (scene.Resources.Count <= resourceIndex)
            {
                return "";
            }

            // The keys are listed again on every call. The index only keeps its meaning while the
            // dictionary is not modified.
            return scene.Resources.Keys.ToList()[resourceIndex];
        }

        /// <summary>
        /// Counts all the resources to export
        /// </summary>
        /// <returns>The count of resources</returns>
        public int TotalResourceCount()
        {
            int count = 0;
            foreach (SceneExport scene in scenes)
            {
                count += scene.Resources.Count;
            }
            return count;
        }

        /// <summary>
        /// Counts the resources already passed
        /// </summary>
        /// <returns>The count of resources</returns>
        public int ProcessedResourceCount()
        {
            int count = 0;
            for (int i = 0; i < sceneIndex; i++)
            {
                count += scenes[i].Resources.Count;
            }

            // Past the last scene, resourceIndex is 0, so the count equals the total.
            if (sceneIndex < scenes.Count)
            {
                count += resourceIndex;
            }
            return count;
        }

        /// <summary>
        /// Moves to the next scene
        /// </summary>
        /// <returns>False if there is no scene left</returns>
        public bool AdvanceScene()
        {
            if (scenes.Count <= sceneIndex)
            {
                return false;
            }

            sceneIndex++;
            return true;
        }

        /// <summary>
        /// Moves to the next resource
        /// </summary>
        /// <returns>False if there is no resource left</returns>
        public bool AdvanceResource()
        {
            if (scenes.Count <= sceneIndex)
            {
                return false;
            }

            // At the end of a scene the cursor moves to the next one and starts again from its
            // first resource.
            resourceIndex++;
            if (scenes[sceneIndex].Resources.Count <= resourceIndex)
            {
                sceneIndex++;
                resourceIndex = 0;
            }

            // Once past the last scene, the cursor stays there and every later call returns false.
            if (scenes.Count <= sceneIndex)
            {
                return false;
            }
            return true;
        }
    }
    #endregion
}
