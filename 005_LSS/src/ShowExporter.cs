/*
 * Exports the scenes a show's timeline plays, with their resources, as a zip archive, doing one
 * step per call of CanStartCore. OnStarted collects the distinct scenes played by SceneEffect
 * events, lists the scenes that have resources and picks the first step. CanStartCore then copies
 * the audio file, copies one scene resource per call through ExportCursor, writes the Show XML,
 * zips the temporary folder into the target file and deletes the folder. Each copied path is
 * recorded in the shared XmlSavingContext, so a resource path is copied at most once, and progress
 * is posted to the UI dispatcher after each call.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using FenbeRa.Xml;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;

/// <summary>
/// Runs in phases, advanced one call of CanStartCore at a time: audio copy, then one scene resource per
/// step, then the show XML, then the zip. UI updates are posted to the UI dispatcher.
/// </summary>
public sealed class ShowExporter : TaskStateBase
{
    private bool LSS2;
    private string filepath;
    private string showPath;
    private ScenePreview show;
    private List<Scene> scenes;
    /// <summary>
    /// Maps each scene's key to that scene's position in scenes, which is also its position under
    /// Scenes in the XML, so NewSceneIndex in Mappings points into that list.
    /// </summary>
    private Dictionary<SceneKey, int> webanksIndex;
    /// <summary>
    /// ChangedResources maps each original resource path to the unique file name it was copied
    /// under, and the context is passed to the XML save file.
    /// </summary>
    FenbeRa.Xml.XmlSavingContext savingContext;

    /// <summary>
    /// Progress uses the numeric value of the step, from 0 for None to 6 for NoMachange, so the
    /// order of these members matters.
    /// </summary>
    private enum StepType
    {
        None,
        ExportParameters,
        SaveScene,
        SaveShow,
        MakeZip,
        MakeWorkspace,
        NoMachange
    }

    /// <summary>
    /// OnFinished and OnConcluded reset this to None, so each run picks its first step again in OnStarted.
    /// </summary>
    private StepType step = StepType.None;

    /// <summary>
    /// One scene that has resources: its folder name, made unique among all scene names, and its
    /// resource paths as keys with duplicates dropped.
    /// </summary>
    struct SceneExport
    {
        public string SceneName;
        public Dictionary<string, string> ResourceMap;

        public SceneExport()
        {
            SceneName = "";
            ResourceMap = new Dictionary<string, string>();
        }
    }

    List<SceneExport> fileInfos;
    /// <summary>
    /// Names of copied files, shared by the audio file and the scene resources, so every generated
    /// file name is unique across the export.
    /// </summary>
    List<string> usedNames;
    Avalonia.Controls.ProgressBar parseableProgressBar;

    ExportCursor fileIterator;

    /// <summary>
    /// Exports the show to the file (.ls4esh, or .ls2esh in the LSS2 format) with the scenes its
    /// timeline plays and their resources.
    /// </summary>
    public ShowExporter(string filepath, ScenePreview show, bool lss2)
    {
        this.filepath = filepath;
        this.show = show;
        LSS2 = lss2;
        scenes = new List<Scene>();
        webanksIndex = new Dictionary<SceneKey, int>();
        savingContext = new FenbeRa.Xml.XmlSavingContext();
        fileInfos = new List<SceneExport>();
        usedNames = new List<string>();
    }

    protected override void OnStarted(MainViewModel model)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The temporary folder sits next to the target file and takes its name without the
            // extension; for example, Shows\Show1.ls4esh gives Shows\Show1 before
            // GetUniqueFilePath runs.
            showPath = Path.Combine(Path.GetDirectoryName(filepath), Path.GetFileNameWithoutExtension(filepath));
            showPath = FilePaths.GetUniqueFilePath(showPath);
            if (Directory.Exists( showPath ) == false)
                Directory.CreateDirectory(showPath);

            // Scenes are kept in order of first appearance on the timeline with no duplicates; for
            // example, events playing A, B, A give scenes [A, B], and their keys get indices 0 and
            // 1.
            foreach (TimelineEvent ev in show.Timeline.GetEvents())
                if( (ev.Effect is SceneEffect) )
                {
                    SceneEffect eff = ev.Effect as SceneEffect;
                    Scene scene = eff.Scene;
                    if (scenes.Contains(scene) == false)
                    {
                        SceneKey webank = model.WEBanks.GetWEBank(scene);

                        int index = scenes.Count;
                        scenes.Add(scene);
                        webanksIndex.Add(webank, index);
                    }
                }

            // Scenes without resources add no SceneExport but still reserve their name, so a later
            // scene with resources cannot take the same folder name.
            List<string> sceneNames = new List<string>();
            foreach (Scene scene in scenes)
            {
                List<string> resources = scene.GetResources();
                if (resources.Count == 0)
                    sceneNames.Add(scene.Name);
                else
                {
                    SceneExport info = new SceneExport();
                    info.SceneName = FilePaths.GenerateUniqueName(sceneNames, scene.Name);
                    sceneNames.Add(info.SceneName);
                    foreach (string resource in resources)
                        if (!info.ResourceMap.ContainsKey(resource))
                            info.ResourceMap.Add(resource, "");
                    fileInfos.Add(info);
                }
            }

            fileIterator = new ExportCursor(fileInfos);
        }

        // The step is picked inside this posted callback, so until it runs step may still be None;
        // CanStartCore then does no export work, posts progress and returns true.
        UiDispatcher.PostWithWriteLock(new Action<object>(delegate (object state)
        {
            model.ProgressBar.MainTitle = Path.GetFileName( filepath );
            model.ProgressBar.Title = "Export show";
            model.IsWorkspaceLoading = true;
            model.ProgressBar.Start();

            // A first run starts with the audio copy only when the synchronizer is an
            // AudioSynchronizer with a path; otherwise it goes straight to the show XML when no
            // scene has resources, or to the scene resources.
            if (step == StepType.None)
            {
                AudioSynchronizer sync = show.Synchronization.GetElement() as AudioSynchronizer;
                if (sync != null && sync.GetAudioPath() != "")
                    step = StepType.ExportParameters;
                else if (fileInfos.Count == 0)
                    step = StepType.SaveShow;
                else
                    step = StepType.SaveScene;
            }
            else if (fileInfos.Count == 0)
                step = StepType.SaveShow;
            else if (step == StepType.ExportParameters)
                step = StepType.SaveScene;
        }), null);
    }

    protected override bool CanStartCore(MainViewModel model)
    {
        if (step == StepType.ExportParameters)
        {
            AudioSynchronizer writable = show.Synchronization.GetElement() as AudioSynchronizer;

            // When the audio path was already copied, the copy is skipped, but the step still
            // moves on to the scenes.
            if (writable != null && writable.GetAudioPath() != "")
                if (savingContext.ChangedResources.ContainsKey(writable.GetAudioPath()) == false)
                {
                    string showName = show.Name;
                    string unique = FilePaths.GenerateUniqueName(usedNames, showName + "-" + Path.GetFileName(writable.GetAudioPath()));
                    usedNames.Add(unique);

                    // The audio goes into a subfolder named after the show, while ChangedResources
                    // records only the file name, not the subfolder.
                    string destination = Path.Combine(showPath, showName, unique);
                    if (Directory.Exists(Path.GetDirectoryName(destination)) == false)
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));

                    savingContext.ChangedResources.Add(writable.GetAudioPath(), unique);

                    // Relative paths are resolved against the workspace directory before copying.
                    string fullpath = FenbeRa.SystemUtils.FileUtils.ToFullPath(writable.GetAudioPath(), ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);
                    File.Copy(fullpath, destination);
                }

            // With no scene resources, SaveScene still runs once: the cursor gives empty names,
            // nothing is copied and AdvanceResource returns false, so the next call writes the
            // show.
            step = StepType.SaveScene;
        }
        else if (step == StepType.SaveScene)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Each resource goes into a subfolder named after its scene's unique name.
                string showName = fileIterator.CurrentSceneName();
                string filePath = fileIterator.CurrentResourceKey();

                // An empty key means the cursor is past the end; a path already copied, by an
                // earlier scene or as the audio file, is not copied again.
                if (filePath != "" && !savingContext.ChangedResources.ContainsKey(filePath))
                {
                    string unique = FilePaths.GenerateUniqueName(usedNames, showName + "-" + Path.GetFileName(filePath));
                    usedNames.Add(unique);

                    string destination = Path.Combine(showPath, showName, unique);
                    if (Directory.Exists(Path.GetDirectoryName(destination)) == false)
                        Directory.CreateDirectory(Path.GetDirectoryName(destination));

                    savingContext.ChangedResources.Add(filePath, unique);

                    string fullpath = FenbeRa.SystemUtils.FileUtils.ToFullPath(filePath, ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath);
                    File.Copy(fullpath, destination);
                }

                // Each call handles one resource, so the step stays SaveScene until the cursor
                // runs past the last resource of the last scene.
                if (!fileIterator.AdvanceResource( ))
                    step = StepType.SaveShow;
            }
        }
        else if (step == StepType.SaveShow)
        {
            using (LockManager.Instance.WriteLock())
            {
                XmlElement root;
                string name = fileIterator.CurrentSceneName();
                XmlSaveFile file = new XmlSaveFile();
                // The show XML is written into the temporary folder, so it is packed into the zip
                // with the copied files.
                string fileName = Path.Combine(showPath, "Show");
                // The root element name follows the chosen format, LSS2 or LSS4.
                file.Init( LSS2 == true ? "LSS2" : "LSS4", out root, fileName, savingContext);
                XmlUtils.AppendAttribute((XmlDocument)file, root, "LSSVersion", model.Info.ProductVersion);
                XmlUtils.AppendElement(file.XmlDoc, root, "Version", model.Info.ProductVersion);

                LedStripCollection strips = model.WEStrips;
                string hash = strips.ComputeChecksum();
                XmlUtils.AppendElement(file.XmlDoc, root, "StripsHash", hash);

                XmlElement wemap = file.XmlDoc.CreateElement("Mappings");
                // Each mapping pairs a saved scene key with the index of its scene under Scenes.
                foreach (SceneKey webank in webanksIndex.Keys)
                {
                    int index = webanksIndex[webank];
                    XmlElement map = file.XmlDoc.CreateElement("MapSceneToEvent");
                    XmlUtils.AppendElement(file.XmlDoc, map, "NewSceneIndex", index.ToString());
                    webank.Save(file, map);
                    wemap.AppendChild(map);
                }
                root.AppendChild(wemap);

                XmlElement scs = file.XmlDoc.CreateElement("Scenes");
                // Scenes are saved in the same order as the scenes list, which keeps every
                // NewSceneIndex valid.
                foreach (Scene scene in scenes)
                {
                    FenbeRa.SystemUtils.Plugins.PluginUtils.SavePlugin("Scene", scene, file, scs);
                }
                root.AppendChild(scs);


                XmlElement element = file.XmlDoc.CreateElement("Show");
                root.AppendChild(element);

                show.SaveXml(file, element);

                file.Close();

                step = StepType.MakeZip;
            }
        }
        else if (step == StepType.MakeZip)
        {
            // ZipProgress is called while compressing and maps its ratio onto the last 35 percent
            // of the bar; the folder is deleted only after the zip is made.
            ZipFile.CompressDirectory( showPath, filepath, ZipProgress );

            Directory.Delete( showPath, true );

            step = StepType.MakeWorkspace;
        }


        // After MakeZip the step is MakeWorkspace, which does no work in CanStartCore and is ended
        // by this callback.
        UiDispatcher.PostWithWriteLock(new Action<object>(delegate (object o)
        {
            UpdateProgress(model);
            // The step becomes NoMachange only inside this posted callback. Until it has run,
            // CanStartCore keeps returning true.
            if (step == StepType.MakeWorkspace)
                step = StepType.NoMachange;
        }), null);

        // Returning false, once NoMachange is set, ends the run.
        return step != StepType.NoMachange;
    }

    protected override void OnFinished(MainViewModel model)
    {
        // OnFinished and OnConcluded post the same UI reset and differ only in the log message.
        UiDispatcher.PostWithWriteLock(new Action<object>(delegate (object o) {

            EZLogger.Info("Exporting show is finished");
            model.ProgressBar.Stop();
            model.IsWorkspaceLoading = false;
            if (model.MainWindow != null)
                model.MainWindow.UpdateControls();
            if (model.NewMainWindow != null)
                model.NewMainWindow.UpdateControls();
        }), null);
        step = StepType.None;
    }

    protected override void OnConcluded(MainViewModel model)
    {
        UiDispatcher.PostWithWriteLock(new Action<object>(delegate (object o)
                                                    {
                                                        EZLogger.Info("Exporting show is stoped");
                                                        model.ProgressBar.Stop();
                                                        model.IsWorkspaceLoading = false;
                                                        if (model.MainWindow != null)
                                                            model.MainWindow.UpdateControls();
                                                        if (model.NewMainWindow != null)
                                                            model.NewMainWindow.UpdateControls();
                                                    }), null);
        step = StepType.None;
    }

    private void UpdateProgress( MainViewModel model )
    {
        UiDispatcher.PostWithWriteLock(new Action<object>(delegate (object state)
        {
            // Steps fill up to 30 percent and resources up to 35 percent, leaving 65 to 100 for
            // the zip; for example, SaveScene (2) with 3 of 6 resources done gives 2/6*0.30 +
            // 3/6*0.35 = 0.275. The values are read when this nested callback runs, not when
            // UpdateProgress was called.
            double val = ( int ) step / 6.0 * 0.30 + (double)fileIterator.ProcessedResourceCount() / (double)fileIterator.TotalResourceCount() * 0.35;
            model.ProgressBar.Next(val);
        }), null);
    }

    void ZipProgress( string item, double ratio )
    {
        UiDispatcher.PostWithWriteLock( new Action<object>( delegate(object state)
        {
            // For example, a ratio of 0.5 gives 0.65 + 0.175 = 0.825.
            double val = 0.65 + 0.35 * ratio;
            ApplicationHost.GetInstance().Context.ProgressBar.Next(val);
        } ), null );
    }

    /// <summary>
    /// Walks every resource of every SceneExport in order, scene by scene; each SceneExport holds
    /// at least one resource, so every position before the end is a real key.
    /// </summary>
    private sealed class ExportCursor
    {
        private List<SceneExport> exports;
        private int sceneIndex;
        private int resourceIndex;

        public ExportCursor(List<SceneExport> exports)
        {
            sceneIndex = 0;
            resourceIndex = 0;
            this.exports = exports;
        }

        public string CurrentSceneName()
        {
            if (exports.Count <= sceneIndex)
                return "";
            return exports[sceneIndex].SceneName;
        }

        public string CurrentResourceKey()
        {
            if (exports.Count <= sceneIndex)
                return "";
            SceneExport export = exports[sceneIndex];
            if (export.ResourceMap.Count <= resourceIndex)
                return "";
            // Keys are picked by position. ResourceMap is not changed after OnStarted, so the key
            // order stays the same between calls.
            return export.ResourceMap.Keys.ToList()[resourceIndex];
        }

        public int TotalResourceCount()
        {
            int count = 0;
            foreach (SceneExport export in exports)
                count += export.ResourceMap.Count;
            return count;
        }

        /// <summary>
        /// Counts all resources of the scenes already passed plus the position inside the current
        /// one; for example, resource counts [2, 1] give 2 at scene 1, resource 0, and give 3 once
        /// past the end.
        /// </summary>
        public int ProcessedResourceCount()
        {
            int count = 0;
            for (int i = 0; i < sceneIndex; i++)
                count += exports[i].ResourceMap.Count;
            if (sceneIndex < exports.Count)
                count += resourceIndex;
            return count;
        }

        public bool AdvanceScene()
        {
            if (exports.Count <= sceneIndex)
                return false;
            sceneIndex++;
            return true;
        }

        /// <summary>
        /// Moves to the next resource and wraps to the first resource of the next scene; with
        /// counts [2, 1], calls from (0,0) give (0,1) true, then (1,0) true, then (2,0) false.
        /// </summary>
        public bool AdvanceResource()
        {
            if (exports.Count <= sceneIndex)
                return false;
            resourceIndex++;
            if (exports[sceneIndex].ResourceMap.Count <= resourceIndex)
            {
                sceneIndex++;
                resourceIndex = 0;
            }
            if (exports.Count <= sceneIndex)
                return false;
            return true;
        }
    }
}
