/*
 * Imports a zipped show package into the open workspace as a staged background task. OnStarted
 * picks a unique unpack folder beside the package and posts progress-bar setup that moves the
 * stage to Unzip. CanStartCore is then called repeatedly, each call doing one stage under the
 * write lock: decompress and record resource renames, copy scene resource files into the
 * workspace, then parse the Show XML, build a new scene bank and show, remap scene addresses and
 * post an undoable composite command that inserts them. OnFinished and OnConcluded post
 * progress-bar teardown and reset _stage to None.
 */
global using FileImportTask = ShowImporter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;
using Avalonia.Controls;
using LSS.Commands.Controls;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

#nullable enable
public sealed partial class ShowImporter : RunnableTask
{
    /// <summary>
    /// Its ChangedResources map is filled during Unzip (original file name to new relative path)
    /// and handed to XmlLoadFile.Open in Load, so the parsed XML can resolve resource names to
    /// their new locations.
    /// </summary>
    private XmlLoadingContext _xmlContext;
    /// <summary>
    /// Chooses the LSS2 folder layout (scenes under an ExportedScenes subfolder) in
    /// GetScenesFolders and the "LSS2" format tag when opening the Show file.
    /// </summary>
    private bool IsLss2Show;
    private string _filename;
    private string _pkgPath;
    private string _unpackDir;
    private string _workspaceSceneDir;
    private int _currentInteralUnzipItemNum;
    /// <summary>
    /// While null, SetProgressValue uses only the stage term and UpdateZip only the decompression
    /// fraction.
    /// </summary>
    private List<string>? _internalUnzipItems;
    /// <summary>
    /// Set in Load by comparing strip hashes; false makes OnFinished show the incompatible-mapping
    /// dialog.
    /// </summary>
    private bool IsSameWorkspaceStrip;
    /// <summary>
    /// Drives CanStartCore; its numeric value also feeds the progress percentage in
    /// SetProgressValue.
    /// </summary>
    private ImportStage _stage;

    /// <summary>
    /// Imports the show package (.ls4esh, or .ls2esh made by LSS2) into the workspace.
    /// </summary>
    public ShowImporter(string pkgPath, bool isLss2Show)
    {
        _pkgPath = pkgPath;
        IsLss2Show = isLss2Show;
        _xmlContext = new XmlLoadingContext();
    }

    protected override void OnStarted(ActionContext context)
    {
        using (LockManager.Instance.WriteLock())
        {
            var directory = System.IO.Path.GetDirectoryName(_pkgPath);
            _filename = System.IO.Path.GetFileNameWithoutExtension(_pkgPath);
            // FilePaths.GetUniqueFilePath is applied to "<package folder>/<package name>", so an
            // existing folder or file with that name is not reused as the unpack target.
            _unpackDir = FilePaths.GetUniqueFilePath(System.IO.Path.Combine(directory, _filename));
            if (!Directory.Exists(_unpackDir))
            {
                Directory.CreateDirectory(_unpackDir);
            }

            _currentInteralUnzipItemNum = 0;
        }

        // Runs on the UI thread. Because Unzip is only set here, CanStartCore may run first with
        // _stage still None; that case matches no branch and returns true, so the task just polls
        // again.
        void callback(object? state)
        {
            context.ProgressBar.MainTitle = System.IO.Path.GetFileName(_pkgPath);
            context.ProgressBar.Title = "Import show";
            context.IsWorkspaceLoading = true;
            context.ProgressBar.Start();
            _stage = ImportStage.Unzip;
        }
        UiDispatcher.Post2(callback, null);
        
    }
    
    /// <summary>
    /// Performs one stage per call and returns true while work remains; it only returns false after
    /// the posted executeImport has set Stop.
    /// </summary>
    protected override Boolean CanStartCore(ActionContext context)
    {
        switch (_stage)
        {
            case ImportStage.Unzip:
            {
                // Runs outside the write lock; UpdateZip receives the decompression progress.
                ZipFile.DecompressToDirectory(_pkgPath, _unpackDir, UpdateZip);

                using (LockManager.Instance.WriteLock())
                {
                    var folders = GetScenesFolders();
                    foreach (var folder in folders)
                    {
                        var fullDir = folder;
                        var name = System.IO.Path.GetFileNameWithoutExtension(context.Paths.WorkspacePath);
                        // A relative path "<workspace name>/<package name>", used only as the
                        // value recorded in ChangedResources, not as a place on disk.
                        var fileDir = System.IO.Path.Combine(name, _filename);
                        var filesInDir = Directory.GetFiles(fullDir);
                        foreach (var file in filesInDir)
                        {
                            var filename = System.IO.Path.GetFileName(file);
                            // For example "Laser1-beam.png" splits into ("Laser1", "beam.png") and
                            // is recorded as "<workspace>/<package>/Laser1/beam.png".
                            var (part1, part2) = SplitNameReg(filename);
                            var destFullPath = System.IO.Path.Combine(fileDir, part1, part2);
                            // Skips names whose split parts would resolve outside the target
                            // folder, for example a part containing "..".
                            if (!IsWithinDirectory(fileDir, destFullPath))
                            {
                                continue;
                            }

                            // Dictionary.Add throws ArgumentException if the same file name
                            // appears in two scene folders.
                            _xmlContext.ChangedResources.Add(filename, destFullPath);
                        }
                    }

                    _stage = ImportStage.Create;
                }

                break;
            }
            case ImportStage.Create:
            {
                using (LockManager.Instance.WriteLock())
                {
                    var folders = GetScenesFolders();
                    foreach (var folder in folders)
                    {
                        var fullDir = folder;
                        var name = System.IO.Path.GetFileNameWithoutExtension(context.Paths.WorkspacePath);
                        // Absolute folder "<workspace directory>/<workspace name>/<package name>";
                        // it is the same for every scene folder, so it is only created once.
                        _workspaceSceneDir = System.IO.Path.Combine(ApplicationController.GetInstance().Context.Paths.WorkspaceDirectoryPath,
                            name, _filename);
                        if (!Directory.Exists(_workspaceSceneDir))
                        {
                            Directory.CreateDirectory(_workspaceSceneDir);
                        }

                        var filesInDir = Directory.GetFiles(fullDir);
                        foreach (var file in filesInDir)
                        {
                            var filename = System.IO.Path.GetFileName(file);
                            var (part1, part2) = SplitNameReg(filename);
                            var resourceFullPath = System.IO.Path.Combine(fullDir, filename);
                            var destFullPath = System.IO.Path.Combine(_workspaceSceneDir, part1, part2);
                            // Same containment check as in Unzip, now against the absolute
                            // destination.
                            if (!IsWithinDirectory(_workspaceSceneDir, destFullPath))
                            {
                                continue;
                            }

                            var targetDirPath = System.IO.Path.Combine(_workspaceSceneDir, part1);
                            if (!System.IO.Directory.Exists(targetDirPath))
                            {
                                System.IO.Directory.CreateDirectory(targetDirPath);
                            }

                            // File.Copy without the overwrite flag throws when the target exists,
                            // so an earlier copy is removed first.
                            if (File.Exists(destFullPath))
                            {
                                File.Delete(destFullPath);
                            }

                            File.Copy(resourceFullPath, destFullPath);
                        }
                    }

                    _stage = ImportStage.Load;
                }

                break;
            }
            case ImportStage.Load:
            {
                using (LockManager.Instance.WriteLock())
                {
                    // Opens the "Show" file from the unpacked package; _xmlContext carries the
                    // resource renames recorded in Unzip.
                    var xmlLoadFile = new XmlLoadFile();
                    xmlLoadFile.Open(
                        System.IO.Path.Combine(_unpackDir, "Show"),
                        IsLss2Show ? "LSS2" : "LSS4",
                        _xmlContext);
                    var stripHash = "";
                    XmlNode? xmlMappingsNode = null;
                    XmlNode? xmlScenesNode = null;
                    XmlNode? xmlShowNode = null;
                    XmlNode? xmlOriginalNode = xmlLoadFile.RootNode;
                    // Each top-level child whose name is Mappings, Scenes or Show is kept; every
                    // child is also offered to TryToLoadString for StripsHash, which later decides
                    // IsSameWorkspaceStrip.
                    foreach (XmlNode subChildNode in xmlOriginalNode.ChildNodes)
                    {
                        if (subChildNode.Name == "Mappings")
                        {
                            xmlMappingsNode = subChildNode;
                        }
                        else if (subChildNode.Name == "Scenes")
                        {
                            xmlScenesNode = subChildNode;
                        }
                        else if (subChildNode.Name == "Show")
                        {
                            xmlShowNode = subChildNode;
                        }

                        XmlUtils.TryToLoadString(subChildNode, "StripsHash", ref stripHash);
                    }

                    // Maps each scene address stored in the package to the scene index it gets in
                    // the new bank.
                    var sceneIndexes = new Dictionary<SceneAddress, int>();
                    
                    foreach (XmlNode xmlNode in xmlMappingsNode?.ChildNodes)
                    {
                        if (xmlNode.Name == "MapSceneToEvent")
                        {
                            // Stays 0 if no child carries NewSceneIndex; the inner loop stops at
                            // the first child that does.
                            var i = 0;
                            foreach (XmlNode xmlNode1 in xmlNode?.ChildNodes)
                            {
                                if (XmlUtils.TryToLoadInt(xmlNode1, "NewSceneIndex", int.MinValue, int.MaxValue,
                                        ref i))
                                {
                                    break;
                                }
                            }

                            var address = new SceneAddress();
                            address.Load(xmlLoadFile, xmlNode);
                            // Add throws ArgumentException if two MapSceneToEvent entries load the
                            // same address.
                            sceneIndexes.Add(address, i);
                        }
                    }

                    var scene = new SceneBank();
                    // GetUniqueBankName is given "<package name> bank", so the new bank's name
                    // does not clash with existing banks.
                    scene.Name = context.WEBanks.GetUniqueBankName(_filename + " bank");
                    foreach (XmlNode xmlNode1 in xmlScenesNode?.ChildNodes)
                    {
                        if (xmlNode1.Name == "Scene")
                        {
                            SceneItem? widgetEffectScene = null;
                            // Only Scene nodes that load as a plugin are added; others are
                            // silently skipped.
                            if (PluginUtils.TryToLoadPlugin("Scene", xmlLoadFile, xmlNode1,
                                    typeof(SceneItem), Assembly.GetExecutingAssembly(), out IPlugin plugin))
                            {
                                widgetEffectScene = (SceneItem)plugin;
                            }

                            if (widgetEffectScene != null)
                            {
                                scene.AddScene(widgetEffectScene);
                            }
                        }
                    }

                    var mappingStrHash = context.WEStrips.GetMappingStrHash();
                    // A mismatch only triggers the warning dialog in OnFinished; the import itself
                    // still goes ahead.
                    IsSameWorkspaceStrip = mappingStrHash == stripHash;
                    var workspaceShow = new Show();
                    workspaceShow.LoadShow(xmlLoadFile, xmlShowNode);
                    xmlLoadFile.Close();
                    // The unpacked copy is deleted recursively once the Show file is closed, since
                    // resources were already copied in Create.
                    Directory.Delete(_unpackDir, true);
                    workspaceShow.Name = _filename;

                    // Bank and show counts are taken before the insert; workspaceBankIndex becomes
                    // the bank part of every remapped address and the SelectBank target.
                    int workspaceBankIndex = context.WEBanks.Banks.Count;
                    int indexShow = ((IReadOnlyCollection<Show>)context.WEShows.Shows).Count;

                    // Converted indexes (incomplete indexes on import workspace) changed to correct indexes
                    foreach (var keyframe in workspaceShow.Timeline.GetKeyframesEnum())
                    {
                        if (keyframe.Effect is SceneEffect sceneEffect)
                        {
                            var key = sceneEffect.SceneAddress;
                            // The indexer throws KeyNotFoundException for a keyframe whose scene
                            // has no MapSceneToEvent entry. Example: an address mapped to
                            // NewSceneIndex 3 with 2 existing banks becomes new SceneAddress(3,
                            // 2).
                            var address = sceneIndexes[key];
                            sceneEffect.SceneAddress = new SceneAddress(address, workspaceBankIndex);
                        }
                    }

                    // Finish is set before executeImport runs; until that callback sets Stop,
                    // further calls match no branch and return true.
                    _stage = ImportStage.Finish;

                    void executeImport(object? state)
                    {
                        context.IsWorkspaceLoading = false;
                        // We do not want to load it bypassing the Undo/Redo system,
                        // if it loads through the Undo/Redo system, the user will have to
                        // go through too many commands to go back to the original project.
                        CompositeCommand command = new CompositeCommand(CommandFactory.CreateCommandContext(), new SceneSelector(-1, 0, false, true, false), new InsertBankCommand(scene), new SelectBank(workspaceBankIndex), new InsertShowAction(workspaceShow), new ShowSelector(indexShow), true, "Import scene");
                        // The command runs through the last opened window's context, else the main
                        // window's; with neither, the method returns before Next and Stop, leaving
                        // _stage at Finish.
                        if (context.LastOpenedWindow != null)
                            context.LastOpenedWindow.WindowContext.ExecuteCommand(command, true);
                        else if (context.NewMainWindow != null)
                            context.NewMainWindow.WindowContext.ExecuteCommand(command, true);
                        else
                            return;
                        context.ProgressBar.Next(1);
                        _stage = ImportStage.Stop;
                    }

                    UiDispatcher.Post2(executeImport, null);
                }

                break;
            }
        }

        // Posted on every call, including calls that matched no stage.
        UiDispatcher.Post2(state => SetProgressValue(context), null);
        return _stage != ImportStage.Stop;
    }

    protected override void OnFinished(ActionContext context)
    {
        void callback(object? state)
        {
            EZLogger.Info("Importing show is finished");
            context.ProgressBar.Stop();
            if (IsSameWorkspaceStrip == false)
            {
                OpenIncompatibleMessageBoxAsync("Incompatible mapping", "This show was created with a different mapping. Some effects may render differently — please review and reassign if needed.");
            }
        }

        UiDispatcher.Post2(callback, null);
        _stage = ImportStage.None;
    }

    /// <summary>
    /// Shows a fixed 360 by 160 modal dialog over the last opened window with a single OK button;
    /// the button result is discarded and the method returns true.
    /// </summary>
    private async Task<bool> OpenIncompatibleMessageBoxAsync(string title, string message)
    {
        var messageBoxStandardParams = new MessageBoxStandardParams()
        {
            ContentTitle = title,
            ContentMessage = message,
            ButtonDefinitions = ButtonEnum.Ok,
            Icon = MsBox.Avalonia.Enums.Icon.Success,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            WindowIcon = new WindowIcon(Avalonia.Platform.AssetLoader.Open(
                new System.Uri("avares://LSS4/Assets/logo_icon.ico"), null)),
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 360,
            MaxWidth = 360,
            MinHeight = 160,
            MaxHeight = 160,
            CanResize = false,
            Topmost = false
        };
        
        var msgBox = MessageBoxManager.GetMessageBoxStandard(messageBoxStandardParams);
        var result = await msgBox.ShowWindowDialogAsync((Avalonia.Controls.Window)ApplicationController.GetInstance().Context.LastOpenedWindow);
        return true;
    }

    /// <summary>
    /// Clears the workspace-loading flag only if it is still set and stops the progress bar on the
    /// UI thread.
    /// </summary>
    protected override void OnConcluded(ActionContext context)
    {
        void callback(object? state)
        {
            EZLogger.Info("Importing show is stoped");
            if (context.IsWorkspaceLoading)
            {
                context.IsWorkspaceLoading = false;
            }

            context.ProgressBar.Stop();
        }

        UiDispatcher.Post2(callback, null);
        _stage = ImportStage.None;
    }

    /// <summary>
    /// Maps the stage to a progress fraction past the 35% reserved for decompression. With
    /// _internalUnzipItems null, Create (2) gives 0.35 + 2 / 5.0 * 0.3 = 0.47 and Stop (5) gives
    /// 0.65.
    /// </summary>
    private void SetProgressValue(ActionContext context)
    {
        void callback(object? state)
        {
            if (!context.ProgressBar.IsActive)
            {
                return;
            }

            if (_internalUnzipItems == null)
            {
                // Skipped entirely when the progress bar is no longer active, so late callbacks
                // after Stop do not move it.
                var percent = 0.35 + ((int)_stage / 5.0 * 0.3);
                context.ProgressBar.Next(percent);
            }
            else
            {
                var percent = 0.35 + ((int)_stage / 5.0 * 0.3 +
                                      ((double)_currentInteralUnzipItemNum / (double)_internalUnzipItems.Count * 0.35));
                context.ProgressBar.Next(percent);
            }
        }

        UiDispatcher.Post2(callback, null);
    }

    /// <summary>
    /// Scales the decompression fraction into the first 35% of the bar, for example 0.5 becomes
    /// 0.175.
    /// </summary>
    private void UpdateZip(String? s, Double pollPercentwew)
    {
        void callback(object? state)
        {
            double wholeTaskPercent;
            if (_internalUnzipItems == null)
            {
                wholeTaskPercent = 0.35 * pollPercentwew;
                ApplicationController.GetInstance().Context.ProgressBar.Next(wholeTaskPercent);
            }
            else
            {
                wholeTaskPercent = 0.35 * pollPercentwew;
                ApplicationController.GetInstance().Context.ProgressBar.Next(wholeTaskPercent);
            }
        }

        UiDispatcher.Post2(callback, null);
    }

    /// <summary>
    /// Get the scenes folders name and scenes paths
    /// </summary>
    private List<string> GetScenesFolders()
    {
        var folders = new List<string>();
        var folder = "";
        if (IsLss2Show)
        {
            // LSS2 packages keep one folder per scene under ExportedScenes.
            var expScenesFolder = Directory.GetDirectories(System.IO.Path.Combine(_unpackDir, "ExportedScenes"));
            foreach (var expScene in expScenesFolder)
            {
                folder = System.IO.Path.GetFileName(expScene);
                var originalFolderScene = System.IO.Path.Combine(_unpackDir, "ExportedScenes", folder);
                folders.Add(originalFolderScene);
            }
        }
        else
        {
            var folder1 = "";
            // LSS4 packages keep scene folders directly in the unpack folder, so every top-level
            // subfolder is treated as one.
            var exportScenesFolder = Directory.GetDirectories(_unpackDir);
            foreach (var exportScene in exportScenesFolder)
            {
                folder1 = System.IO.Path.GetFileName(exportScene);
                var originalFolderScene = System.IO.Path.Combine(_unpackDir, folder1);
                folders.Add(originalFolderScene);
            }
        }

        return folders;
    }


    /// <summary>
    /// Checks whether a path resolves to the given directory or to a location below it
    /// </summary>
    private static bool IsWithinDirectory(string baseDir, string path)
    {
        // Trimming the trailing separator lets "base/" and "base" match, and appending one before
        // StartsWith keeps a sibling such as "base2" from passing as inside "base". The comparison
        // is ordinal and case-sensitive.
        var fullBase = System.IO.Path.TrimEndingDirectorySeparator(System.IO.Path.GetFullPath(baseDir));
        var fullPath = System.IO.Path.GetFullPath(path);
        return string.Equals(fullPath, fullBase, StringComparison.Ordinal)
               || fullPath.StartsWith(fullBase + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal);
    }

    /// <summary>
    /// Splits a resource file name into the part before the first dash and the rest
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    private (string xmlEffectPath, string folderName) SplitNameReg(string name)
    {
        // Group 1 is one or more characters other than '-' or '\', group 2 everything after the
        // next dash, so "Laser1-beam-a.png" gives ("Laser1", "beam-a.png"). A name without a dash
        // yields two empty strings.
        Match match = Regex.Match(name, @"([^-\\]+)-(.+)");
        if (match.Success)
        {
            string part1 = match.Groups[1].Value;
            string part2 = match.Groups[2].Value;
            return (part1, part2);
        }
        else
        {
            return (string.Empty, string.Empty);
        }
    }
}

/// <summary>
/// The step a show import is at: each Process call runs one (unzip the .ls4esh, create the show,
/// load it into the workspace, finish) until Stop; None before the import starts.
/// </summary>
public enum ImportStage
{
    /// <summary>
    /// Numeric values run from None = 0 to Stop = 5, matching the divisor 5.0 in SetProgressValue.
    /// </summary>
    None,
    Unzip,
    Create,
    Load,
    Finish,
    Stop
}
