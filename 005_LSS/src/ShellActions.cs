global using InsertSceneCommand = InsertSceneAction;
global using SelectGridCommand = SelectGridAction;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using Avalonia.Controls;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

/// <summary>
/// Represents task for exporting scene.
/// </summary>
public sealed class SceneExporter : TaskStateBase
{
    #region Instance fields

    /// <summary>
    /// Specifies whether we will save scene in exported form.
    /// </summary>
    private bool exportedScene;

    /// <summary>
    /// The file name where the scene will be saved.
    /// </summary>
    private string fileName;

    /// <summary>
    /// Specifies root scene directory.
    /// </summary>
    private string sceneRootDir;

    /// <summary>
    /// The scene being saved.
    /// </summary>
    private Scene scene;

    /// <summary>
    /// Next resource index to be processed.
    /// </summary>
    private int resourceIndex;

    /// <summary>
    /// List of all resource paths.
    /// </summary>
    private List<string> resources;

    /// <summary>
    /// Generated resource subdirectory names.
    /// </summary>
    private List<string> resSubdirNames;

    /// <summary>
    /// The saving context.
    /// </summary>
    private XmlSavingContext savingContext;

    /// <summary>
    /// The progress bar.
    /// </summary>
    private ProgressBar progressBar;

    /// <summary>
    /// Task state.
    /// </summary>
    private ExportStage state = ExportStage.Next;

    #endregion

    #region Instance methods

    /// <summary>
    /// Exports the scene to the file (.ls4es, or .ls2es when exportedScene asks for the LSS2
    /// format), with its resources in a folder beside it.
    /// </summary>
    public SceneExporter(string fileName, Scene scene, bool exportedScene)
    {
        this.fileName = fileName;
        this.scene = scene;
        this.exportedScene = exportedScene;
        resources = new List<string>();
        resSubdirNames = new List<string>();
        savingContext = new XmlSavingContext();
    }

    /// <summary>
    /// Creates the working directory next to the target file, named after the file without its
    /// extension, and takes the resource list that the Resources stage walks.
    /// </summary>
    protected override void OnStarted(MainViewModel ac)
    {
        using (LockManager.Instance.WriteLock())
        {
            // Compose sceneRootDir
            sceneRootDir =
                System.IO.Path.Combine(
                    System.IO.Path.GetDirectoryName(fileName),
                    System.IO.Path.GetFileNameWithoutExtension(fileName));
            // Finish deletes this directory recursively. It therefore has to be a fresh one made
            // for this export, not a folder that already sits next to the target file.
            sceneRootDir = FilePaths.GetUniqueFilePath(sceneRootDir);
            if (!Directory.Exists(sceneRootDir))
                Directory.CreateDirectory(sceneRootDir);

            // CanStartCore handles one entry per call, from resourceIndex 0 up to Count.
            resources = scene.GetResources();
            resourceIndex = 0;
        }
        // The first real stage is chosen in StartProgressDisplay on the UI thread. Until that
        // runs, state stays Next and CanStartCore only posts a progress update.
        UiDispatcher.PostWithWriteLock(_ => StartProgressDisplay(ac), null);
    }

    protected override bool CanStartCore(MainViewModel ac)
    {
        // Handles one resource per step, so progress can be reported and the task stopped between
        // files.
        if (state == ExportStage.Resources)
        {
            using (LockManager.Instance.WriteLock())
            {
                string resPath = resources[resourceIndex];

                // Empty paths are skipped but still advance resourceIndex, so the stage always
                // ends after Count steps.
                if (resPath != "")
                {
                    // A path already in ChangedResources is copied only once, so a resource used
                    // several times in the scene ends up as a single file.
                    if (!savingContext.ChangedResources.ContainsKey(resPath))
                    {
                        // The name is added to resSubdirNames right away. A later resource with
                        // the same file name from another folder then gets a different name.
                        string resSubdir = FilePaths.GenerateUniqueName(resSubdirNames, Path.GetFileName(resPath));
                        resSubdirNames.Add(resSubdir);

                        string destPath = "";

                        // The exported form puts resources under ExportedScenes/<scene name>/. The
                        // normal form puts them under <scene name>/ directly in the working
                        // directory.
                        if (exportedScene)
                            destPath = FilePaths.GetUniqueFilePath(Path.Combine(sceneRootDir, "ExportedScenes", scene.Name, resSubdir));
                        else
                            destPath = FilePaths.GetUniqueFilePath(Path.Combine(sceneRootDir, scene.Name, resSubdir));

                        // Resource paths may be relative to the workspace directory, and the copy
                        // needs the full path.
                        string fPath = FenbeRa.SystemUtils.FileUtils.ToFullPath(resPath, ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);
                        if (!savingContext.ChangedResources.ContainsKey(resPath))
                        {
                            if (!Directory.Exists(Path.GetDirectoryName(destPath)))
                                Directory.CreateDirectory(Path.GetDirectoryName(destPath));

                            // ChangedResources maps the original path to the subdirectory name.
                            // This context is handed to the XML file in the CreateFile stage.
                            savingContext.ChangedResources.Add(resPath, resSubdir);
                            // File.Copy does not overwrite and throws if destPath exists, which is
                            // why the destination went through GetUniqueFilePath.
                            File.Copy(fPath, destPath);
                        }
                    }
                }

                resourceIndex++;
                // Count is compared after incrementing. With 3 resources the stage switches after
                // the step that handles index 2.
                if (resourceIndex == resources.Count)
                    state = ExportStage.CreateFile;
            }
        }
        else if (state == ExportStage.CreateFile)
        {
            using (LockManager.Instance.WriteLock())
            {
                XmlSaveFile xmlFile = new XmlSaveFile();
                string scenesDirPath = Path.Combine(sceneRootDir, "Scene");
                // The root tag depends on the form: "LSS2" for an exported scene, "LSS4"
                // otherwise. The file is created under the "Scene" name inside the working
                // directory.
                xmlFile.Init(
                    exportedScene ? "LSS2" : "LSS4",
                    out System.Xml.XmlElement root,
                    scenesDirPath,
                    savingContext);
                XmlUtils.AppendAttribute(xmlFile, root, "LSSVersion", ac.Info.ProductVersion);
                XmlUtils.AppendElement(xmlFile.XmlDoc, root, "Version", ac.Info.ProductVersion);

                LedStripCollection strips = ac.WEStrips;
                // A checksum of the current workspace strips is stored next to the scene.
                string stripsHash = strips.ComputeChecksum();

                XmlUtils.AppendElement(xmlFile.XmlDoc, root, "StripsHash", stripsHash);

                System.Xml.XmlElement scenesElem = xmlFile.XmlDoc.CreateElement("ExportedScenes");
                root.AppendChild(scenesElem);

                // The scene is written through the "Scene" plugin as a child of the ExportedScenes
                // element.
                PluginUtils.SavePlugin(
                        "Scene",
                        scene,
                        xmlFile,
                        scenesElem);

                // The XML file has to be closed here, before the Finish stage zips the working
                // directory.
                xmlFile.Close();

                state = ExportStage.Finish;
            }
        }
        else if (state == ExportStage.Finish)
        {
            // Runs without the write lock. Zipping reports through ZipCompressionProgress, which
            // fills the 65%–100% part of the bar.
            ZipFile.CompressDirectory(
                sceneRootDir,
                fileName,
                ZipCompressionProgress);

            // Delete temporary directory
            Directory.Delete(sceneRootDir, true);

            // Only ContinueExport, on the UI thread, turns Finished into Stop. Until then the task
            // keeps stepping without doing work.
            state = ExportStage.Finished;
        }
        UiDispatcher.PostWithWriteLock(_ => ContinueExport(ac), null);

        // Returning false ends the task, which happens only once state is Stop.
        return state != ExportStage.Stop;
    }

    protected override void OnFinished(MainViewModel ac)
    {
        UiDispatcher.PostWithWriteLock(_ => RestoreFinishedUi(ac), null);
        // Reset so the same exporter can run again; StartProgressDisplay picks the first stage
        // anew.
        state = ExportStage.Next;
    }

    protected override void OnConcluded(MainViewModel ac)
    {
        UiDispatcher.PostWithWriteLock(_ => RestoreStoppedUi(ac), null);
        state = ExportStage.Next;
    }

    #endregion

    private void UpdateProgressBar(MainViewModel ac)
    {
        UiDispatcher.PostWithWriteLock(
            _ =>
            {
                // The stage part uses the ExportStage order (Next 0 … Stop 5) and the resource
                // part uses the fraction copied. Example: in Resources with 2 of 4 copied,
                // 1/5·0.30 + 2/4·0.35 = 0.06 + 0.175 = 0.235. In Finished with all copied, 0.24 +
                // 0.35 = 0.59.
                double importProgress =
                        ((int)state / 5d)
                        * 0.30 +
                        ((double)resourceIndex / (double)resources.Count) * 0.35;

                ac.ProgressBar.Next(importProgress);
            },
            null);
    }

    private void ZipCompressionProgress(string fileName, double progress)
    {
        UiDispatcher.PostWithWriteLock(
            _ =>
            {
                // Maps zip progress 0..1 onto 0.65..1.0; halfway gives 0.65 + 0.175 = 0.825.
                double totalProgress = 0.65 + 0.35 * progress;

                ApplicationHost.GetInstance().Context.ProgressBar.Next(totalProgress);
            },
            null);
    }

    #region Nested Types

    /// <summary>
    /// The numeric order of these values feeds the progress formula in UpdateProgressBar.
    /// Reordering them changes the displayed progress.
    /// </summary>
    private enum ExportStage
    {
        Next,
        Resources,
        CreateFile,
        Finish,
        Finished,
        Stop
    }

    #endregion

    #region UI Methods
    void StartProgressDisplay(MainViewModel ac)
    {
        ac.ProgressBar.MainTitle = Path.GetFileName(fileName);
        ac.ProgressBar.Title = "Export scene";
        ac.IsWorkspaceLoading = true;
        ac.ProgressBar.Start();
        // With no resources the Resources stage is skipped, since it reads
        // resources[resourceIndex] and would go out of range.
        state = resources.Count == 0 ? ExportStage.CreateFile : ExportStage.Resources;
    }
    void RestoreFinishedUi(MainViewModel ac)
    {
        EZLogger.Info("Exporting scene is finished");
        ac.ProgressBar.Stop();
        ac.IsWorkspaceLoading = false;
        if (ac.MainWindow != null)
            ac.MainWindow.UpdateControls();
        if (ac.NewMainWindow != null)
            ac.NewMainWindow.UpdateControls();
    }
    void RestoreStoppedUi(MainViewModel ac)
    {
        EZLogger.Info("Exporting scene is stoped");
        ac.ProgressBar.Stop();
        ac.IsWorkspaceLoading = false;
        if (ac.MainWindow != null)
            ac.MainWindow.UpdateControls();
        if (ac.NewMainWindow != null)
            ac.NewMainWindow.UpdateControls();
    }
    void ContinueExport(MainViewModel ac)
    {
        UpdateProgressBar(ac);
        // Stop is set here, on the UI thread, only after the final progress update has been
        // posted.
        if (state == ExportStage.Finished)
            state = ExportStage.Stop;
    }
    #endregion
}

/// <summary>
/// Action for removing strip segments from a strip.
/// </summary>
public sealed class RemoveStripSegmentsAction : CommandBase2
{
    #region Instance fields

    /// <summary>
    /// Strip segment info list.
    /// </summary>
    private List<BezierPointRef> stripSegmentInfoList = new List<BezierPointRef>();

    /// <summary>
    /// Copies of the strip segments which will be removed.
    /// </summary>
    private List<LedBezierCurve> stripSegments = new List<LedBezierCurve>();

    #endregion

    #region Construction

    public RemoveStripSegmentsAction()
    {
    }

    /// <summary>
    /// A single reference needs no ordering.
    /// </summary>
    public RemoveStripSegmentsAction(BezierPointRef stripSegmentInfo)
    {
        stripSegmentInfoList.Add(stripSegmentInfo);
    }

    /// <summary>
    /// Sorts the references ascending by the &lt; operator of BezierPointRef, taking the smallest
    /// remaining one on each pass. Execute walks this list backwards and InvExecute forwards, and
    /// both depend on this order.
    /// </summary>
    public RemoveStripSegmentsAction(IEnumerable<BezierPointRef> stripSegmentInfos)
    {
        List<BezierPointRef> ssiList = new List<BezierPointRef>();

        foreach (BezierPointRef ssi in stripSegmentInfos)
            ssiList.Add(ssi);

        while (ssiList.Count != 0)
        {
            int maxIndex = -1;
            BezierPointRef max = new BezierPointRef(int.MaxValue, int.MaxValue);
            for (int i = 0; i < ssiList.Count; i++)
            {
                BezierPointRef ssi2 = ssiList[i];
                if (ssi2 < max)
                {
                    max = ssi2;
                    maxIndex = i;
                }
            }
            ssiList.RemoveAt(maxIndex);

            this.stripSegmentInfoList.Add(max);
        }

    }
    #endregion
    #region Instance methods

    /// <summary>
    /// Gets name of this action.
    /// </summary>
    public override string TypeName => "RemoveStripSegments";


    /// <summary>
    /// Action type of this action.
    /// </summary>
    /// <value>The type of the action.</value>
    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Generates description of this action.
    /// </summary>
    /// <returns>Action description.</returns>
    public override string GenerateDescription(MainViewModel context)
    {
        return "Remove strip segments";
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public override void Clear()
    {
        stripSegmentInfoList.Clear();
        stripSegments.Clear();
    }

    /// <summary>
    /// Copies given action to this instance.
    /// </summary>
    /// <param name="action">The action to be copied.</param>
    public override void Copy(CommandBase2 action)
    {
        Clear();
        RemoveStripSegmentsAction a = (RemoveStripSegmentsAction)action;

        foreach (BezierPointRef ssi2 in a.stripSegmentInfoList)
            stripSegmentInfoList.Add(ssi2);

        // Segments are cloned, so the copy's undo data is independent of this action's.
        foreach (LedBezierCurve ss in a.stripSegments)
            stripSegments.Add(ss.CloneCurve());
    }

    /// <summary>
    /// Makes copy of this action.
    /// </summary>
    /// <returns></returns>
    public override CommandBase2 Clone()
    {
        RemoveStripSegmentsAction a = new RemoveStripSegmentsAction();
        a.Copy(this);
        return a;
    }

    /// <summary>
    /// Executes this action.
    /// </summary>
    /// <param name="context">The application context which is executing this action.</param>
    public override void Execute(MainViewModel context)
    {
        if (context.NewShellWindow is ShellWindow shell)
        {
            if (shell.ActiveView is MappingView mapping)
            {
                List<LedStrip> strips = new List<LedStrip>();

                // Remove strip segments
                for (int i = stripSegmentInfoList.Count - 1; i >= 0; i--)
                {
                    // Walking from the highest point index down keeps lower indexes valid.
                    // Removing points 2 and 5 of one strip removes 5 first, so 2 still names the
                    // right segment.
                    BezierPointRef ssi = stripSegmentInfoList[i];

                    var stripSegment = context.Workspace.GetStripSegment(ssi);
                    var strip = context.Workspace.GetStrip(ssi.StripIndex);

                    // Must run before RemoveAt, while the segment still exists, to read its LED
                    // count.
                    FixMappingStrips(context, strip, stripSegment.NumOfLEDs);

                    strip.Segments.RemoveAt(ssi.PointIndex);
                    // Each touched strip is rebuilt once, however many of its segments were
                    // removed.
                    if (!strips.Contains(strip))
                        strips.Add(strip);
                }

                foreach (LedStrip strip in strips)
                    strip.RebuildRepresentations();

                context.PreviewRenderer.Refresh();

                mapping.Refresh();
                return;
            }
        }
        {
            // This is the fallback when there is no shell window or its active view is not a
            // MappingView. A MappingWindow must then be open, otherwise ew is null.
            var ew = context.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
            var stripEditor = ew.StripEditorDockWindow.UC;

            List<LedStrip> strips = new List<LedStrip>();

            // Remove strip segments
            for (int i = stripSegmentInfoList.Count - 1; i >= 0; i--)
            {
                BezierPointRef ssi = stripSegmentInfoList[i];

                var stripSegment = context.Workspace.GetStripSegment(ssi);
                var strip = context.Workspace.GetStrip(ssi.StripIndex);

                FixMappingStrips(context, strip, stripSegment.NumOfLEDs);

                strip.Segments.RemoveAt(ssi.PointIndex);
                if (!strips.Contains(strip))
                    strips.Add(strip);
            }

            foreach (LedStrip strip in strips)
                strip.RebuildRepresentations();

            context.PreviewRenderer.Refresh();

            stripEditor.Redraw();
        }
    }

    /// <summary>
    /// Executes inverted action in current context
    /// i.e. it undoes effect of <seealso cref="Execute"/> method.
    /// </summary>
    public override void InvExecute(MainViewModel context)
    {
        if (context.NewShellWindow is ShellWindow shell)
        {
            if (shell.ActiveView is MappingView mapping)
            {
                List<LedStrip> strips = new List<LedStrip>();

                // Reinsert strip segments
                for (int i = 0; i < stripSegmentInfoList.Count; i++)
                {
                    // Ascending order puts each segment back at its original index, so point 2 is
                    // reinserted before point 5.
                    BezierPointRef ssi = stripSegmentInfoList[i];

                    var strip = context.Workspace.GetStrip(ssi.StripIndex);

                    var stripSegment = stripSegments[i];
                    // A clone is inserted, so the stored copy stays untouched for the next redo
                    // and undo.
                    strip.Segments.Insert(ssi.PointIndex, stripSegment.CloneCurve());
                    if (!strips.Contains(strip))
                        strips.Add(strip);
                }

                foreach (LedStrip strip in strips)
                    strip.RebuildRepresentations();

                context.PreviewRenderer.Refresh();

                mapping.Refresh();
                return;
            }
        }
        {
            var ew = context.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
            var stripEditor = ew.StripEditorDockWindow.UC;

            List<LedStrip> strips = new List<LedStrip>();

            // Reinsert strip segments
            for (int i = 0; i < stripSegmentInfoList.Count; i++)
            {
                BezierPointRef ssi = stripSegmentInfoList[i];

                var strip = context.Workspace.GetStrip(ssi.StripIndex);

                var stripSegment = stripSegments[i];
                strip.Segments.Insert(ssi.PointIndex, stripSegment.CloneCurve());
                if (!strips.Contains(strip))
                    strips.Add(strip);
            }

            foreach (LedStrip strip in strips)
                strip.RebuildRepresentations();

            context.PreviewRenderer.Refresh();

            stripEditor.Redraw();
        }
    }

    /// <summary>
    /// For each connected device output carrying strip s, sets the assigned LED range to the
    /// output's total minus the removed segment's LEDs. Example: strips totalling 300 LEDs with 50
    /// removed give SetOutputAssignedLEDs(i, 250, 300).
    /// </summary>
    private void FixMappingStrips(MainViewModel ac, LedStrip s, int numOfLeds)
    {
        foreach (NetworkDevice nm in ac.WEMapping.NetMappings)
        {
            // Disconnected devices are left as they are.
            if (nm.IsDisconnected)
                continue;

            var outputs = nm.Ethernet.Outputs;
            for (int i = 0; i < outputs.Count; i++)
            {
                LedOutput output = outputs[i];

                bool outputHasStrip = false;
                foreach (OutputStrip segment in output.Strips)
                {
                    if (segment.Strip == s)
                    {
                        outputHasStrip = true;
                        break;
                    }
                }

                if (outputHasStrip)
                {
                    int outputLeds = 0;
                    foreach (OutputStrip segment in output.Strips)
                        outputLeds += segment.LEDsCount;
                    nm.Ethernet.SetOutputAssignedLEDs(i, outputLeds - numOfLeds, outputLeds);
                }
            }
        }
    }

    /// <summary>
    /// Takes clones of the segments before Execute, in the same order as stripSegmentInfoList, so
    /// stripSegments[i] belongs to entry i in InvExecute.
    /// </summary>
    public override void RememberOrigValue(MainViewModel context)
    {
        StripEditorUC stripEditor = null;

        if (context.NewShellWindow is ShellWindow shell)
        {
            if (shell.ActiveView is not MappingView)
            {
                var ew = context.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
                stripEditor = ew.StripEditorDockWindow.UC;
            }
        }
        else
        {
            var ew = context.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
            stripEditor = ew.StripEditorDockWindow.UC;
        }


        stripSegments.Clear();

        for (int i = 0; i < stripSegmentInfoList.Count; i++)
        {
            BezierPointRef ssi = stripSegmentInfoList[i];
            var stripSegment = context.Workspace.GetStripSegment(ssi);
            stripSegments.Add(stripSegment.CloneCurve());
        }
    }

    #endregion
}

/// <summary>
/// Action for inserting new scene.
/// </summary>
public sealed class InsertSceneAction : CommandBase2
{
    #region Instance fields

    /// <summary>
    /// Scene to insert.
    /// </summary>
    private Scene scene;

    /// <summary>
    /// Identifier of the scene.
    /// </summary>
    private SceneKey id = SceneKey.Unset;

    #endregion

    #region Construction

    public InsertSceneAction()
    {
    }

    /// <summary>
    /// Initializes a new instance of <see cref="InsertSceneAction" /> class.
    /// </summary>
    public InsertSceneAction(SceneKey id, Scene scene)
    {
        this.id = id;
        this.scene = scene;
    }

    #endregion

    #region Instance methods

    public override string TypeName => "InsertScene";

    /// <summary>
    /// Action type of this action.
    /// </summary>
    /// <value>The type of the action.</value>
    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Generates the description.
    /// </summary>
    /// <returns></returns>
    public override string GenerateDescription(MainViewModel context)
    {
        return "Insert scene " + scene.Name;
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public override void Clear()
    {
        id = SceneKey.Unset;
        scene = null;
    }

    /// <summary>
    /// Copies the specified action.
    /// </summary>
    /// <param name="action">The action.</param>
    public override void Copy(CommandBase2 action)
    {
        Clear();
        InsertSceneAction a = (InsertSceneAction)action;
        id = a.id;
        // The scene is shared with the source action. Execute always clones before inserting, so
        // the stored scene itself never enters a bank.
        scene = a.scene;
    }

    /// <summary>
    /// Clones this instance.
    /// </summary>
    /// <returns></returns>
    public override CommandBase2 Clone()
    {
        InsertSceneAction a = new InsertSceneAction();
        a.Copy(this);
        return a;
    }

    /// <summary>
    /// Executes this action.
    /// </summary>
    /// <param name="context">The application context.</param>
    public override void Execute(MainViewModel context)
    {
        // SceneIndex −1 appends to the bank; any other value inserts at that position. A clone is
        // inserted, so the stored scene stays unchanged and every redo adds a fresh instance.
        SceneBank bank = context.WEBanks.Banks[id.BankIndex];
        Scene newScene = scene.Clone();
        if (id.SceneIndex == -1)
            bank.AddScene(newScene);
        else
            bank.InsertScene(id.SceneIndex, newScene);

        // Drops any preview image on the clone, then builds a new one.
        if (newScene.PreviewImage != null)
            newScene.ReleasePreviewImage();
        newScene.UpdateScenePreview(true);
    }

    /// <summary>
    /// Executes inverted action in current context
    /// i.e. it undoes effect of <seealso cref="Execute(MainViewModel)"/> method.
    /// </summary>
    /// <param name="context">The application context.</param>
    public override void InvExecute(MainViewModel context)
    {
        SceneBank bank = context.WEBanks.Banks[id.BankIndex];
        // Undo finds the scene by position: the last one for −1, otherwise the inserted index. It
        // relies on the bank being unchanged at that position since Execute.
        Scene sc = id.SceneIndex == -1 ? bank.Scenes.Last() : bank.Scenes[id.SceneIndex];
        if (sc.PreviewImage != null)
            sc.ReleasePreviewImage();
        bank.RemoveScene(sc);

        // LastSelectedScene is reset whether or not it pointed at the removed scene.
        context.LastSelectedScene = null;
    }

    #endregion
}

/// <summary>
/// Represents action for selecting and unselecting a grid.
/// </summary>
public sealed class SelectGridAction : CommandBase2
{
    #region Instance properties

    /// <summary>
    /// Specifies grid index.
    /// </summary>
    private int gridIndex = -1;

    /// <summary>
    /// Specifies grid index before operation execution.
    /// </summary>
    private int prevGridIndex = -1;

    #endregion

    #region Construction

    public SelectGridAction()
    {

    }

    /// <summary>
    /// Initializes a new instance of <see cref="SelectGridAction"/>
    /// class.
    /// </summary>
    /// <param name="gridIndex">The grid index to select.</param>
    public SelectGridAction(int gridIndex)
    {
        // −1 means no grid and is already the default value.
        if (gridIndex != -1)
            this.gridIndex = gridIndex;
    }
    #endregion
    #region Instance methods

    /// <summary>
    /// Gets type name of this action.
    /// </summary>
    /// <value>The type of the name.</value>
    public override string TypeName => "SelectGrid";


    /// <summary>
    /// Action type of this action.
    /// </summary>
    /// <value>The type of the action.</value>
    public override ActionKind ActionType => ActionKind.Select;

    /// <summary>
    /// Generates description of the action.
    /// </summary>
    /// <param name="context">The application context.</param>
    /// <returns>Action description.</returns>
    public override string GenerateDescription(MainViewModel context)
    {
        if (gridIndex == -1)
            return "Unselect grid";
        return "Select grid";
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public override void Clear()
    {
        gridIndex = -1;
        prevGridIndex = -1;
    }

    /// <summary>
    /// Copies the specified action.
    /// </summary>
    /// <param name="action">The action.</param>
    public override void Copy(CommandBase2 action)
    {
        Clear();
        SelectGridAction a = (SelectGridAction)action;
        gridIndex = a.gridIndex;
        prevGridIndex = a.prevGridIndex;
    }

    /// <summary>
    /// Makes copy of this action.
    /// </summary>
    /// <returns></returns>
    public override CommandBase2 Clone()
    {
        SelectGridAction a = new SelectGridAction();
        a.Copy(this);
        return a;
    }

    /// <summary>
    /// Executes this action.
    /// </summary>
    public override void Execute(MainViewModel context)
    {
        context.SelGridIndex = gridIndex;
        context.RaisePropertyChanged("SelGridIndex");

        // A MappingView active in the shell is refreshed directly. Otherwise an open MappingWindow
        // is required.
        if (context.NewShellWindow is ShellWindow shell)
        {
            if (shell.ActiveView is MappingView mapping)
            {
                mapping.Refresh();
                return;
            }
        }
        {
            var ew = context.FindOpenedWindowOfType(typeof(MappingWindow))
                             as MappingWindow;
            var stripEditor = ew.StripEditorDockWindow.UC;
            ew.UpdateControls();
            stripEditor.Redraw();
        }
    }

    /// <summary>
    /// Undoes this action.
    /// </summary>
    public override void InvExecute(MainViewModel context)
    {
        context.SelGridIndex = prevGridIndex;
        context.RaisePropertyChanged("SelGridIndex");

        if (context.NewShellWindow is ShellWindow shell)
        {
            if (shell.ActiveView is MappingView mapping)
            {
                mapping.Refresh();
                return;
            }
        }
        {
            var ew = context.FindOpenedWindowOfType(typeof(MappingWindow))
                             as MappingWindow;
            var stripEditor = ew.StripEditorDockWindow.UC;
            ew.UpdateControls();
            stripEditor.Redraw();
        }
    }

    /// <summary>
    /// Remembers original value on which this action is executed.
    /// </summary>
    public override void RememberOrigValue(MainViewModel context)
    {
        StripEditorUC stripEditor = null;

        if (context.NewShellWindow is ShellWindow shell)
        {
            if (shell.ActiveView is not MappingView)
            {
                var ew = context.FindOpenedWindowOfType(typeof(MappingWindow))
                             as MappingWindow;
                stripEditor = ew.StripEditorDockWindow.UC;
            }
        }
        else
        {
            var ew = context.FindOpenedWindowOfType(typeof(MappingWindow))
                             as MappingWindow;

            stripEditor = ew.StripEditorDockWindow.UC;
        }

        // Snapshot taken before Execute, which InvExecute restores.
        prevGridIndex = context.SelGridIndex;
    }

    /// <summary>
    /// Copies orig value of given action into this one.
    /// </summary>
    /// <param name="action">Action which orig value will be copied.</param>
    /// <returns>True if value is copied, otherwise false.</returns>
    public override bool CopyOrigValue(CommandBase2 action)
    {
        // On a match, prevGridIndex becomes −1 rather than the given action's value.
        if (!CompareProperty(action))
            return false;

        prevGridIndex = -1;
        return true;
    }

    /// <summary>
    /// Compares property on which action is performed.
    /// </summary>
    /// <param name="action">Action which property will be compared.</param>
    /// <returns>True if property of given action is the same as this
    /// instance property, otherwise false.</returns>
    public override bool CompareProperty(CommandBase2 action)
    {
        // Only the type is compared, so any two grid selections match regardless of index.
        return action.TypeName == TypeName;
    }
    #endregion
}
