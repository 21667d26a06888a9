/*
 * Imports a packed bank archive in stages, one step per CanStartCore call, which keeps returning
 * true until phase reaches Finished. OnStarted makes a unique temp folder beside the archive and
 * posts the switch to Decompress to the UI thread. The archive is then unpacked, and its media
 * files are recorded as renamed resources in the loading context. The media folders are then
 * copied into the project folder one per call. Finally the bank XML is loaded and inserted by one
 * multi-command on the UI thread. Shared state is touched under the LockManager write lock, and UI
 * changes go through UiDispatcher posts.
 */
global using ImportBankTask = BankImporter;
using LSS.Commands.Controls;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Scenes;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml;

/// <summary>
/// Background import of a packed bank, one stage per CanStartCore call: unpack to a temp folder, copy
/// media into the project, load the bank XML, then insert it through one undoable multi-command on
/// the UI thread.
/// </summary>
public sealed class BankImporter : TaskStateBase
{
    /// <summary>
    /// Receives the file-name-to-project-path pairs built in Decompress before Open reads the bank
    /// XML with it.
    /// </summary>
    private XmlLoadingContext xmlLoadingContext;

    private bool asExported = false;

    private string path;

    private string extractTo;

    private string tempDir;

    private string extractBackTo;

    /// <summary>
    /// Count of extracted folders already copied; it is incremented before each copy and also feeds
    /// the progress fraction.
    /// </summary>
    private int copyIndex;

    /// <summary>
    /// Null when the archive held no subfolders, which skips SetFolders and selects the shorter
    /// progress formula.
    /// </summary>
    private List<string> extractedDirs;

    /// <summary>
    /// True when the bank's saved StripsHash equals the current strips hash; false triggers the
    /// mapping warning in OnFinished.
    /// </summary>
    private bool hashMatch = false;

    private Avalonia.Controls.ProgressBar progressBar;

    public BankImporter() { }

    /// <summary>
    /// Imports the exported bank at path; asExported reads it as an LSS2 bank (.ls2eb).
    /// </summary>
    public BankImporter(string path, bool asExported)
    {
        this.path = path;
        this.asExported = asExported;
    }

    /// <summary>
    /// Ordinal values matter because UpdateProgressBar scales progress by phase / 5.
    /// </summary>
    private ImportStage phase = ImportStage.Idle;

    protected override void OnStarted(MainViewModel context)
    {
        using (LockManager.Instance.WriteLock())
        {
            string directoryName = Path.GetDirectoryName(path);
            // The archive name without extension becomes both the project subfolder that receives
            // the media and the imported bank's name.
            extractBackTo = Path.GetFileNameWithoutExtension(path);
            tempDir = FilePaths.GetUniqueFilePath(Path.Combine(directoryName, "Bank"));
            if (!Directory.Exists(tempDir))
            {
                Directory.CreateDirectory(tempDir);
            }

            copyIndex = 0;
        }

        UiDispatcher.PostWithWriteLock(delegate
        {
            context.ProgressBar.MainTitle = Path.GetFileName(path);
            context.ProgressBar.Title = "Import bank";
            context.IsWorkspaceLoading = true;
            context.ProgressBar.Start();
            // Set inside the posted delegate, so until the UI thread runs it, CanStartCore only
            // refreshes progress and returns true.
            phase = ImportStage.Decompress;
        }, null);
    }

    protected override bool CanStartCore(MainViewModel context)
    {
        if (phase == ImportStage.Decompress)
        {
            // Unpacking runs outside the lock; only the folder scan and resource mapping below
            // hold it.
            ZipFile.DecompressToDirectory(path, tempDir, OnProgressDecompress);
            using (LockManager.Instance.WriteLock())
            {
                extractedDirs = GetExtractedDirs();
                if (extractedDirs != null)
                {
                    foreach (string extractedDir in extractedDirs)
                    {
                        string projectName = Path.GetFileNameWithoutExtension(context.Paths.WorkspacePath);
                        // Relative target path; a file named Video-clip.mp4 maps to
                        // project/BankName/Video/clip.mp4, the same place SetFolders copies it to.
                        string fileName = Path.Combine(projectName, extractBackTo);
                        string[] files = Directory.GetFiles(extractedDir);
                        foreach (string text in files)
                        {
                            string fileName2 = Path.GetFileName(text);
                            var (text2, text3) = GetFilenameData(fileName2);
                            string fileInfo = fileName2;
                            string destinationFileName = Path.Combine(fileName, text2, text3);
                            xmlLoadingContext.ChangedResources.Add(fileInfo, destinationFileName);
                        }
                    }

                    // Folders exist, so media is copied before the XML is loaded.
                    phase = ImportStage.SetFolders;
                }
                else
                {
                    // No subfolders means nothing to copy, so the stage goes straight to loading.
                    phase = ImportStage.LoadAndCopyResourcesAndUpdateLookup;
                }
            }
        }
        else if (phase == ImportStage.SetFolders)
        {
            using (LockManager.Instance.WriteLock())
            {
                List<string> list = extractedDirs;
                copyIndex++;
                // copyIndex is already incremented, so copyIndex - 1 is this call's folder.
                string text = list[copyIndex - 1];
                string strProjectName = Path.GetFileNameWithoutExtension(context.Paths.WorkspacePath);
                extractTo = Path.Combine(ApplicationHost.GetInstance().Context.Paths.WorkspaceDirectoryPath, strProjectName, extractBackTo);
                if (!Directory.Exists(extractTo))
                {
                    Directory.CreateDirectory(extractTo);
                }

                string[] files = Directory.GetFiles(text);
                foreach (string text2 in files)
                {
                    string fileName = Path.GetFileName(text2);
                    var (text3, text4) = GetFilenameData(fileName);
                    string text5 = Path.Combine(text, fileName);
                    string text6 = Path.Combine(extractTo, text3, text4);
                    string text7 = Path.Combine(extractTo, text3);
                    if (!Directory.Exists(text7))
                    {
                        Directory.CreateDirectory(text7);
                    }

                    // Existing files are kept and only logged, so importing the same bank again
                    // leaves project media unchanged.
                    if (File.Exists(text6))
                    {
                        EZLogger.Warning("File " + text6 + " already exists");
                    }
                    else
                    {
                        File.Copy(text5, text6);
                    }
                }

                // Loading starts only after the last folder has been copied.
                if (copyIndex == extractedDirs.Count)
                {
                    phase = ImportStage.LoadAndCopyResourcesAndUpdateLookup;
                }
            }
        }
        else if (phase == ImportStage.LoadAndCopyResourcesAndUpdateLookup)
        {
            using (LockManager.Instance.WriteLock())
            {
                XmlLoadFile xmlLoadFile = new XmlLoadFile();
                // The XML format tag follows asExported: LSS2 for exported banks, LSS4 otherwise.
                xmlLoadFile.Open(Path.Combine(tempDir, "Bank"), asExported ? "LSS2" : "LSS4", xmlLoadingContext);
                string savedHash = "";
                XmlNode bankNode = null;
                XmlNode rootNode = xmlLoadFile.RootNode;
                foreach (XmlNode childNode in rootNode.ChildNodes)
                {
                    // The child named Bank is the bank body, and every other child is tried for
                    // StripsHash. If none holds one, savedHash stays empty and only an empty
                    // current hash matches it.
                    if (childNode.Name == "Bank")
                    {
                        bankNode = childNode;
                    }
                    else
                    {
                        XmlUtils.TryToLoadString(childNode, "StripsHash", ref savedHash);
                    }
                }

                string newHash = context.WEStrips.GetStripsHash();
                hashMatch = (newHash == savedHash);
                var newScene = new SceneBank();
                newScene.Load(xmlLoadFile, bankNode);
                xmlLoadFile.Close();
                // The temp folder is deleted only after the scene has loaded and the XML file is
                // closed.
                Directory.Delete(tempDir, recursive: true);
                newScene.Name = extractBackTo;
                phase = ImportStage.Complete;
                UiDispatcher.PostWithWriteLock(delegate
                {
                    context.IsWorkspaceLoading = false;
                    // Stops show and playback, clears timeline, effect, scene and bank selection,
                    // and inserts the bank. It then selects the bank at the count read when this
                    // command is built, before the insert runs, all as one step named Import
                    // scene.
                    MultiCommand2 importScene = new MultiCommand2(new StopShowAction(0L, true), new ActivateTimelineAction(ShowSelection.Empty), new SelectEffectsAction((EffectBase)null), SceneCommandFactory.CreateStopPlaybackCommands(), new SelectSceneAction3(-1, 0, false, true, false), new SelectBank(-1), new InsertBankCommand(newScene), new SelectBank(context.WEBanks.Banks.Count), true, "Import scene");
                    if (context.LastOpenedWindow != null)
                    {
                        // Prefers the last opened window; when neither it nor the main window
                        // exists, the delegate returns without starting sync and phase stays
                        // Complete.
                        context.LastOpenedWindow.WindowContext.ExecuteCommand(importScene, true);
                    }
                    else if (context.NewMainWindow != null)
                    {
                        context.NewMainWindow.WindowContext.ExecuteCommand(importScene, true);
                    }
                    else
                    {
                        return;
                    }

                    // Begins bank sync; OnConcluded and OnFinished end it.
                    context.NewMainWindow?.BanksUC?.BeginSyncBanks();
                    // Finished is set only inside this posted delegate, so CanStartCore keeps returning
                    // true until the UI thread has inserted the bank.
                    phase = ImportStage.Finished;
                }, null);
            }
        }

        UiDispatcher.PostWithWriteLock(delegate
        {
            UpdateProgressBar(context);
        }, null);
        // Returning false once phase is Finished ends the stepping.
        return phase != ImportStage.Finished;
    }

    protected override void OnConcluded(MainViewModel context)
    {
        UiDispatcher.PostWithWriteLock(delegate
        {
            EZLogger.Info("Importing bank is stoped");
            context.NewMainWindow?.BanksUC?.EndSyncBanks();
            if (context.IsWorkspaceLoading)
            {
                context.IsWorkspaceLoading = false;
            }

            context.ProgressBar.Stop();
        }, null);
        // Phase is reset on the calling thread while the UI cleanup is still queued.
        phase = ImportStage.Idle;
    }

    protected override void OnFinished(MainViewModel context)
    {
        UiDispatcher.PostWithWriteLock(delegate
        {
            EZLogger.Info("Importing bank is finished");
            context.ProgressBar.Stop();
            context.NewMainWindow?.BanksUC?.EndSyncBanks();
            if (!hashMatch)
            {
                // Shown only when the saved strips hash differed from the current one.
                ShowIncompatibleMappingWarning("Incompatible mapping", "This bank was created with a different mapping. Some effects may render differently — please review and reassign if needed.");
            }
        }, null);
        phase = ImportStage.Idle;
    }

    private async Task<bool> ShowIncompatibleMappingWarning(string title, string message)
    {
        // Single OK button, fixed at 360 by 160 and not resizable, owned by the last opened
        // window; the task yields true once the dialog closes.
        MessageBoxStandardParams parameters = new MessageBoxStandardParams
        {
            ContentTitle = title,
            ContentMessage = message,
            ButtonDefinitions = ButtonEnum.Ok,
            Icon = Icon.Warning,
            WindowStartupLocation = Avalonia.Controls.WindowStartupLocation.CenterOwner,
            WindowIcon = new Avalonia.Controls.WindowIcon(Avalonia.Platform.AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"), null)),
            SizeToContent = Avalonia.Controls.SizeToContent.WidthAndHeight,
            MinWidth = 360d,
            MaxWidth = 360d,
            MinHeight = 160d,
            MaxHeight = 160d,
            CanResize = false,
            Topmost = false
        };
        var messageBox = MessageBoxManager.GetMessageBoxStandard(parameters);
        await messageBox.ShowWindowDialogAsync(ApplicationHost.GetInstance().Context.LastOpenedWindow);
        return true;
    }

    /// <summary>
    /// Returns null, not an empty list, when nothing was extracted; CanStartCore uses that to skip the
    /// copy stage.
    /// </summary>
    private List<string> GetExtractedDirs()
    {
        List<string> list = new List<string>();
        string text;
        // Exported banks keep their media folders under ExportedScenes; other banks put them
        // directly in the temp folder.
        if (asExported)
        {
            string[] directories = Directory.GetDirectories(Path.Combine(tempDir, "ExportedScenes"));
            foreach (string path in directories)
            {
                text = Path.GetFileName(path);
                string item = Path.Combine(tempDir, "ExportedScenes", text);
                list.Add(item);
            }
        }
        else
        {
            text = "";
            string[] directories = Directory.GetDirectories(tempDir);
            foreach (string path2 in directories)
            {
                text = Path.GetFileName(path2);
                string item = Path.Combine(tempDir, text);
                list.Add(item);
            }
        }

        // An empty scan becomes null so callers can test one value.
        if (list.Count == 0)
        {
            return null;
        }

        return list;
    }

    private (string, string) GetFilenameData(string fileName)
    {
        // Splits at the first hyphen after a run of characters that are neither hyphens nor
        // backslashes. Video-clip-1.mp4 gives (Video, clip-1.mp4); a name with no hyphen gives two
        // empty strings.
        Match match = Regex.Match(fileName, "([^-\\\\]+)-(.+)");
        if (match.Success)
        {
            string item = match.Groups[1].Value;
            string value = match.Groups[2].Value;
            return (item, value);
        }

        return (string.Empty, string.Empty);
    }

    private void OnProgressDecompress(string name, double progress)
    {
        UiDispatcher.PostWithWriteLock(delegate
        {
            double num;
            if (extractedDirs == null)
            {
                // Decompression fills the first 35% of the bar by scaling the callback's progress
                // by 0.35.
                num = 0.35 * progress;
                ApplicationHost.GetInstance().Context.ProgressBar.Next(num);
            }
            else
            {
                num = 0.35 * progress;
                ApplicationHost.GetInstance().Context.ProgressBar.Next(num);
            }
        }, null);
    }

    private void UpdateProgressBar(MainViewModel context)
    {
        UiDispatcher.PostWithWriteLock(delegate
        {
            if (context.ProgressBar.IsActive)
            {
                if (extractedDirs == null)
                {
                    // Without media folders the stages cover 35% to 65%: phase 3 gives 35 + 3/5 ×
                    // 30 = 53, passed as 0.53.
                    double num = 35.0 + (double)phase / 5.0 * 30.0;
                    context.ProgressBar.Next(num / 100.0);
                }
                else
                {
                    // Copying adds up to 35 more: phase 2 with 1 of 2 folders done gives 35 + 12 +
                    // 17.5 = 64.5, and Finished with all folders copied reaches 100.
                    double num2 = 35.0 + (double)phase / 5.0 * 30.0 + (double)copyIndex / (double)extractedDirs.Count * 35.0;
                    context.ProgressBar.Next(num2 / 100.0);
                }
            }
        }, null);
    }

    /// <summary>
    /// Declared in stage order; Finished = 5 matches the divisor in UpdateProgressBar.
    /// </summary>
    private enum ImportStage
    {
        Idle = 0,
        Decompress = 1,
        SetFolders = 2,
        LoadAndCopyResourcesAndUpdateLookup = 3,
        Complete = 4,
        Finished = 5
    }
}

/// <summary>
/// Removes a show and its MTC show entry at the same index, keeping clones of both so InvExecute
/// can put them back.
/// </summary>
public sealed class RemoveShowCommand : CommandBase2
{
    private int showIndex;

    private ScenePreview removedShowNode = null;

    private MidiTimecodeSync removedShowControl = null;

    private string mRemovedName;

    public RemoveShowCommand() { }

    public RemoveShowCommand(int showIndex)
    {
        this.showIndex = showIndex;
    }

    public override string TypeName => "RemoveShow";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel contextNode)
    {
        // Reads the show by index, so the description is valid only while that show is present.
        ScenePreview showNode = contextNode.Workspace.WEShows.Shows[showIndex];
        return "Remove " + showNode.Name;
    }

    public override void Clear()
    {
        removedShowNode = null;
        showIndex = -1;
    }

    public override void Copy(CommandBase2 sourceCommand)
    {
        Clear();
        RemoveShowCommand removeShow = (RemoveShowCommand)sourceCommand;
        showIndex = removeShow.showIndex;
        mRemovedName = removeShow.mRemovedName;
    }

    public CommandBase2 Duplicate()
    {
        RemoveShowCommand removeShow = new RemoveShowCommand();
        removeShow.Copy(this);
        return removeShow;
    }

    public override void Execute(MainViewModel context)
    {
        Workspace2 workspace = context.Workspace;
        ControlRegistry wEControls = context.Workspace.WEControls;
        ScenePreview showNode = workspace.WEShows.Shows[showIndex];
        // Clones are taken before removal; the show list and MTCShows are addressed by the same
        // index, so they must stay aligned.
        removedShowNode = workspace.WEShows.Shows[showIndex].Clone();
        removedShowControl = wEControls.MTC.MTCShows[showIndex].Clone();
        if (mRemovedName == "")
        {
            mRemovedName = workspace.WEShows.Shows[showIndex].Name;
        }

        workspace.WEShows.Remove(showIndex);
        wEControls.MTC.RemoveShow(showIndex);
        // showNode was read before Remove, so its timeline player can still be detached.
        context.RemoveTimelinePlayer(showNode.Timeline);
    }

    public override void InvExecute(MainViewModel context)
    {
        Workspace2 workspace = context.Workspace;
        ControlRegistry wEControls = context.Workspace.WEControls;
        // Reinserts both entries at the original index, re-adds the timeline player and drops the
        // clones until the next Execute takes new ones.
        wEControls.MTC.InsertShow(showIndex, removedShowControl);
        workspace.WEShows.Insert(showIndex, removedShowNode);
        context.AddTimelinePlayer(removedShowNode.Timeline);
        removedShowNode = null;
        removedShowControl = null;
    }
}

public sealed class RemoveSceneCommand2 : CommandBase2
{
    private SceneKey mSceneType = SceneKey.Unset;

    private CommandListKind mCommands;

    private List<int> mRemovedIndexes = new List<int>();

    public RemoveSceneCommand2()
    {
    }

    public RemoveSceneCommand2(SceneKey sceneType, CommandListKind commands, List<int> indexes)
    {
        mSceneType = sceneType;
        mCommands = commands;
        // Indexes are stored highest first so each RemoveAt leaves the remaining lower indexes
        // valid. For [1, 3], index 3 goes first and then 1, while ascending order would hit the
        // item that shifted into 3.
        List<int> list = indexes.OrderByDescending((int a) => a).ToList();
        foreach (int item in list)
        {
            mRemovedIndexes.Add(item);
        }
    }

    public override string TypeName => "RemoveSceneCommand";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        mRemovedIndexes.Clear();
    }

    public override void Copy(CommandBase2 sourceCommand)
    {
        Clear();
        RemoveSceneCommand2 removeSceneCommand = (RemoveSceneCommand2)sourceCommand;
        mSceneType = removeSceneCommand.mSceneType;
        mCommands = removeSceneCommand.mCommands;
        foreach (int mRemovedIndex in removeSceneCommand.mRemovedIndexes)
        {
            mRemovedIndexes.Add(mRemovedIndex);
        }
    }

    public override CommandBase2 Clone()
    {
        RemoveSceneCommand2 removeSceneCommand = new RemoveSceneCommand2();
        removeSceneCommand.Copy(this);
        return removeSceneCommand;
    }

    public override void Execute(MainViewModel context)
    {
        Scene sceneNodes = context.WEBanks.GetSceneNodes(mSceneType);
        // Only StartCommands and StopCommands are handled; any other list kind changes nothing.
        if (mCommands == CommandListKind.StartCommands)
        {
            foreach (int mRemovedIndex in mRemovedIndexes)
            {
                sceneNodes.StartCommands.RemoveAt(mRemovedIndex);
            }

            // Refreshes the matching editor window if it is open, then the dock widgets of the
            // main shell's active view.
            context.FindOpenedWindowOfType(typeof(SceneStartCommandsWindow))?.UpdateControls();
            (context.NewMainWindow?.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
        else if (mCommands == CommandListKind.StopCommands)
        {
            foreach (int mRemovedIndex2 in mRemovedIndexes)
            {
                sceneNodes.StopCommands.RemoveAt(mRemovedIndex2);
            }

            context.FindOpenedWindowOfType(typeof(SceneEndCommandsWindow))?.UpdateControls();
            (context.NewMainWindow?.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
        }
    }
}
