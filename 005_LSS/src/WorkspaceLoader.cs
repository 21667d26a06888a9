/*
 * Loads a saved workspace file in steps, one step for each call to CanStartCore, without ever
 * blocking the UI thread for the whole load. OnStarted does the checks that can fail at once: it
 * finds the file, opens it and locates the first Workspace node. It then posts a UI step that
 * clears the windows. CanStartCore runs the loadState machine from Starting to LoadingElements to
 * RenderingPreviews. It loads each module into a separate Workspace2, copies that copy into
 * host.Workspace, and then renders scene previews in batches through UI posts. OnFinished applies
 * the loaded state to the windows, and every failure path goes through OnConcluded, which leaves
 * an empty default workspace and shows errorText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using Avalonia.Controls;
using Avalonia.Platform;
using LSS.GUI.Tools;
using ProgressBar = LSS.GUI.Tools.ProgressBar;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;

public abstract partial class WorkspaceLoader : TaskStateBase
{
    /// <summary>
    /// Filled by ReadXml from the "filepath" attribute and handed to TryPrepareWorkspace. It is not
    /// necessarily the path that is finally opened.
    /// </summary>
    protected string FilePath;
    /// <summary>
    /// When true, the host's workspace paths are not pointed at LoadedPath. OnFinished also copies
    /// this value into each window context.
    /// </summary>
    protected bool ChangesDetected;
    /// <summary>
    /// The path TryPrepareWorkspace returns. Every later step, including the existence check and
    /// XML opening, uses this path and not FilePath.
    /// </summary>
    protected string LoadedPath;
    /// <summary>
    /// Fraction of the progress bar given to element loading, with previews filling the rest. With
    /// 0.5, loading 4 of 8 elements shows 0.25, and rendering 50 of 100 scenes shows 0.5 + 0.5 *
    /// 0.5 = 0.75.
    /// </summary>
    private double loadProgressShare;
    /// <summary>
    /// Number of scenes whose previews the posted UI actions have finished. It only advances on the
    /// UI thread.
    /// </summary>
    private int renderedSceneCount;
    /// <summary>
    /// Scene count across all loaded banks, taken before any default bank is added.
    /// </summary>
    private int totalSceneCount;
    /// <summary>
    /// Scenes handed to the current UI post. While it is non-empty, CanStartCore waits instead of
    /// queuing another batch.
    /// </summary>
    private List<Scene> previewBatch;
    private ProgressBar progressBar;
    /// <summary>
    /// Elements load into this separate instance, so host.Workspace keeps no half-loaded data until
    /// the single copy step.
    /// </summary>
    private Workspace2 loadingWorkspace;
    private XmlLoadFile loadFile;
    private XmlNode workspaceNode;
    /// <summary>
    /// Index of the next entry in elementTypes to load. OnConcluded sets it to -1.
    /// </summary>
    private int elementIndex;
    /// <summary>
    /// Drives CanStartCore. It is read and written under LockManager's write lock there, and it is
    /// also changed by posted UI actions.
    /// </summary>
    private WorkspaceLoadState loadState;
    /// <summary>
    /// Module types in the order they are loaded, one per CanStartCore call.
    /// </summary>
    private Type[] elementTypes;

    /// <summary>
    /// Normal order is Idle, Starting, LoadingElements, RenderingPreviews, then Idle again from
    /// OnFinished or OnConcluded.
    /// </summary>
    private enum WorkspaceLoadState
    {
        Idle = 0,
        Starting = 1,
        LoadingElements = 2,
        RenderingPreviews = 3
    }

    /// <summary>
    /// Must return false with an error to stop the load. An empty or whitespace error is replaced
    /// by a generic message.
    /// </summary>
    protected abstract bool TryPrepareWorkspace(MainViewModel host, string filePath, out string loadedPath, out string error);

    /// <summary>
    /// Runs after preparation succeeds. It runs before the host paths are set and before LoadedPath
    /// is checked for existence.
    /// </summary>
    protected virtual void OnWorkspacePathReady(MainViewModel host, string loadedPath)
    {
    }

    protected override void OnStarted(MainViewModel host)
    {
        host.StopAllSounds();
        host.ClearTimelinePlayers();
        EZLogger.Info(GetType().Name + " " + FilePath);
        host.LastSelectedScene = null;
        // Reset first so that any early return below leaves CanStartCore returning false, ending
        // the task instead of looping.
        loadState = WorkspaceLoadState.Idle;

        // Every failure path sets errorText and calls OnConcluded. OnConcluded leaves an empty
        // workspace with defaults and shows the error.
        if (!TryPrepareWorkspace(host, FilePath, out LoadedPath, out string prepareError))
        {
            errorText = string.IsNullOrWhiteSpace(prepareError) ? "Unable to prepare workspace for loading." : prepareError;
            OnConcluded(host);
            return;
        }

        OnWorkspacePathReady(host, LoadedPath);
        // The host paths are set here and again in the posted UI step. In both places the
        // ChangesDetected rule applies.
        if (!ChangesDetected)
        {
            host.Paths.WorkspacePath = LoadedPath;
            host.Paths.WorkspaceDirectoryPath = Path.GetDirectoryName(LoadedPath);
        }

        if (!File.Exists(LoadedPath))
        {
            errorText = "\"" + LoadedPath + "\" doesn't exist.";
            OnConcluded(host);
            return;
        }

        loadFile = new XmlLoadFile();
        XmlLoadingContext loadingContext = new XmlLoadingContext();
        // Any failure to open the file with this context ends the load with a format error before
        // any workspace object exists.
        if (!loadFile.Open(LoadedPath, "LSS4", loadingContext))
        {
            errorText = "The format is incorrect.";
            OnConcluded(host);
            return;
        }

        // InitializeElements creates the module instances that LoadWorkspaceElement later finds by
        // type.
        loadingWorkspace = new Workspace2();
        loadingWorkspace.InitializeElements();
        // The modules are loaded one per update, in the order the workspace found them.
        elementTypes = InheritedFinder.FindInheritedFromInterface(typeof(IModule), typeof(Workspace2).Assembly);
        previewBatch = new List<Scene>();

        XmlNode rootNode = loadFile.RootNode;
        foreach (XmlNode node in rootNode.ChildNodes)
        {
            if (node.Name == "Workspace")
            {
                // Only the first Workspace node is considered. If it lacks LSSVersion,
                // workspaceNode stays null and the load fails with a format error.
                if (node.Attributes["LSSVersion"] == null)
                    break;
                workspaceNode = node;
                break;
            }
        }

        if (workspaceNode == null)
        {
            errorText = "The format is incorrect.";
            OnConcluded(host);
            return;
        }

        // Starting is set before the post so that CanStartCore keeps returning true, doing
        // nothing, until the UI step below has run.
        loadState = WorkspaceLoadState.Starting;
        elementIndex = 0;
        // This UI step switches to LoadingElements, so element loading never starts before the
        // windows are cleared and commands are disabled.
        UiDispatcher.PostWithWriteLock(_ =>
        {
            loadState = WorkspaceLoadState.LoadingElements;
            // Events and the active timeline are only cleared when a show is selected
            // (SelShowIndex not -1).
            if (host.SelShowIndex != -1)
            {
                if (host.MainWindow != null)
                {
                    host.MainWindow.MainWindowModel.UnselectAllEvents();
                    host.MainWindow.MainWindowModel.ActiveTimeline = null;
                }
            }
            if (host.SelShowIndex != -1 && host.NewMainWindow != null)
            {
                host.NewMainWindow.MainWindowModel.UnselectAllEvents();
                host.NewMainWindow.MainWindowModel.ActiveTimeline = null;
            }
            host.ResetSelection();
            host.IsWorkspaceLoading = true;

            var mainWindow = host.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.WindowContext.DisableCommands();
                mainWindow.WindowContext.ClearCommands();
            }
            var mainView = host.NewMainWindow;
            if (mainView != null)
            {
                mainView.WindowContext.ClearCommands();
            }

            // The host workspace is emptied here. Loaded content only reaches it at the copy step
            // after the last element.
            host.Workspace.ClearWorkspace();
            if (!ChangesDetected)
            {
                host.Paths.WorkspacePath = LoadedPath;
                host.Paths.WorkspaceDirectoryPath = Path.GetDirectoryName(LoadedPath);
            }
            if (mainWindow != null)
            {
                mainWindow.Title = mainWindow.DefaultTitle;
            }

            host.ProgressBar.MainTitle = Path.GetFileName(LoadedPath);
            host.ProgressBar.Title = "Loading / Rendering previews";
            // Start is only called when the bar is not already running, so an active bar is reused
            // with the new titles.
            if (!host.ProgressBar.IsActive)
            {
                host.ProgressBar.Start();
            }
        }, null);
    }

    /// <summary>
    /// Each call does at most one unit of work, and returning true asks for another call. The whole
    /// body runs under LockManager's write lock, shared with the fields the posted actions touch.
    /// </summary>
    protected override bool CanStartCore(MainViewModel host)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (loadState == WorkspaceLoadState.Idle)
                return false;

            // Waits here until the posted UI step from OnStarted has cleared the windows and
            // switched to LoadingElements. Returning true keeps the updates coming.
            if (loadState == WorkspaceLoadState.Starting)
                return true;

            if (loadState == WorkspaceLoadState.LoadingElements)
            {
                // Only reachable with an empty elementTypes array, because the last element moves
                // straight to RenderingPreviews. Then loading ends with no copy into the host.
                if (elementTypes.Length <= elementIndex)
                    return false;

                // Post-increment, so elementIndex now counts loaded elements. After 3 of 12, the
                // progress below is loadProgressShare * 0.25.
                Type elementType = elementTypes[elementIndex++];
                LoadWorkspaceElement(loadingWorkspace, loadFile, workspaceNode, elementType);
                // The posted action reads elementIndex and loadingWorkspace when it runs, not when
                // it was queued.
                UiDispatcher.PostWithWriteLock(_ =>
                {
                    host.ProgressBar.Next(loadProgressShare * ((double)elementIndex / (double)elementTypes.Length));
                    if (elementType == typeof(ViewLayoutSettings))
                    {
                        ViewLayoutSettings settings;
                        // By the time this runs, the final step may already have disposed and
                        // nulled loadingWorkspace. The host's settings, which then hold the copied
                        // data, are used instead.
                        if (loadingWorkspace != null)
                            settings = loadingWorkspace.WESettings;
                        else
                            settings = host.Workspace.WESettings;

                        var mainWindow = host.MainWindow;
                        if (mainWindow != null && settings.SaveWindowPosition)
                        {
                            mainWindow.SetPositionAndSizeFromSettings(settings);
                        }
                        var mainView = host.NewMainWindow;
                        if (mainView != null && settings.SaveWindowPosition)
                        {
                            mainView.SetPositionAndSizeFromSettings(settings);
                        }
                    }
                }, null);

                // After the last element, finalisation runs in this same call rather than the next
                // one.
                if (elementTypes.Length <= elementIndex)
                {
                    // A read lock is taken while this thread still holds the write lock.
                    using (LockManager.Instance.ReadLock())
                    {
                        renderedSceneCount = 0;
                        totalSceneCount = 0;
                        previewBatch.Clear();
                        // Scenes are counted before the default bank is added. That bank is empty
                        // anyway, so the count does not change.
                        foreach (SceneBank bank in loadingWorkspace.WEBanks.Banks)
                        {
                            totalSceneCount += ((IReadOnlyCollection<Scene>)bank.Scenes).Count;
                        }

                        // Ensures the copied workspace has at least one bank, one SD card and one
                        // grid, even when the file had none.
                        if (loadingWorkspace.WEBanks.Count == 0)
                        {
                            loadingWorkspace.WEBanks.AddBank(new SceneBank("Bank 1"));
                        }
                        if (((IReadOnlyCollection<ExportSettings>)loadingWorkspace.WESDCards.SDCards).Count == 0)
                        {
                            ExportSettings sdCard = new ExportSettings("SD card 1");
                            // The new SD card is synced to the mapping just loaded, so its devices
                            // match the file.
                            sdCard.SyncDevicesToMapping(loadingWorkspace.WEMapping);
                            loadingWorkspace.WESDCards.AddSDCard(sdCard);
                        }
                        if (loadingWorkspace.WEGrids.Grids.Count == 0)
                        {
                            loadingWorkspace.WEGrids.AddGrid(new DefaultGrid2 { IsActive = true });
                        }

                        // Command conversion and demo index pruning happen on the copy before it
                        // replaces the host's data.
                        PostProcessWorkspace(loadingWorkspace);
                        // The host is cleared and then filled from the loaded copy. The copy is
                        // then disposed and set to null, so OnConcluded does not dispose it a second
                        // time.
                        host.Workspace.ClearWorkspace();
                        // Copy first, then dispose. Setting the field to null tells OnConcluded
                        // there is nothing left to dispose.
                        host.Workspace.CopyFrom(loadingWorkspace);
                        loadingWorkspace.Dispose();
                        loadingWorkspace = null;

                        // The first bank is selected. When shows exist, the player is stopped and
                        // detached, and the first show becomes selected.
                        host.SelBankIndex = 0;
                        if (((IReadOnlyCollection<ScenePreview>)host.WEShows.Shows).Count != 0)
                        {
                            if (host.RenderingContext.GetTimelinePlayer().IsPlaying())
                            {
                                host.RenderingContext.GetTimelinePlayer().Stop();
                            }
                            host.RenderingContext.GetTimelinePlayer().SetTimeline(null);
                            host.SelShowIndex = 0;
                        }

                        if (host.MainWindow != null)
                        {
                            host.MainWindow.WindowContext.EnableCommands();
                        }
                        if (host.NewMainWindow != null)
                        {
                            host.NewMainWindow.WindowContext.EnableCommands();
                        }

                        // Bank sync begins here and ends in OnFinished or OnConcluded with
                        // EndSyncBanks.
                        UiDispatcher.PostWithWriteLock(_ => host.NewMainWindow?.BanksUC?.BeginSyncBanks(), null);
                        UiDispatcher.PostWithWriteLock(_ => host.RaiseDemoPropertiesChanged(), null);
                        // The preview renderer is reset just before the preview phase starts.
                        ApplicationHost.GetInstance().Context.PreviewRenderer.Reset();
                        loadState = WorkspaceLoadState.RenderingPreviews;
                    }
                }
                // Return true after every element, including the last, so the next call enters
                // RenderingPreviews.
                return true;
            }

            if (loadState == WorkspaceLoadState.RenderingPreviews)
            {
                // The previous batch's UI post has not run yet. Keep the task alive without
                // queuing more.
                if (previewBatch.Count != 0)
                    return true;

                // Below 100 scenes, one scene per call. Otherwise integer division gives about 100
                // batches. For example, 250 scenes give a size of 2 (125 calls), and 1050 give 10
                // (105 calls, the last holding 50).
                int batchSize = totalSceneCount < 100 ? 1 : totalSceneCount / 100;

                // Rebuilt every call from host.Workspace in bank order. renderedSceneCount is the
                // offset of the next batch in this flat list.
                List<Scene> scenes = new List<Scene>();
                foreach (SceneBank bank in host.Workspace.WEBanks.Banks)
                {
                    foreach (Scene scene in (IEnumerable<Scene>)bank.Scenes)
                    {
                        scenes.Add(scene);
                    }
                }
                for (int i = renderedSceneCount; i < scenes.Count && i < renderedSceneCount + batchSize; i++)
                {
                    previewBatch.Add(scenes[i]);
                }

                // Snapshot captured by the posted action. Shows are only rendered when that action
                // sees the last scene done.
                List<ScenePreview> previewShows = new List<ScenePreview>();
                foreach (ScenePreview show in (IEnumerable<ScenePreview>)host.Workspace.WEShows.Shows)
                {
                    previewShows.Add(show);
                }

                // The logged upper bound is the planned end and can pass the real scene count on
                // the last batch.
                EZLogger.Info($"Rendering previews for scenes {renderedSceneCount} - {renderedSceneCount + batchSize}");
                // With no scenes, nothing is posted and the return below is 0 < 0, which is false,
                // so show previews are not rendered in this call.
                if (previewBatch.Count != 0)
                {
                    UiDispatcher.PostWithWriteLock(_ =>
                    {
                        foreach (Scene scene in previewBatch)
                        {
                            if (scene.PreviewImage != null)
                            {
                                scene.ClearPreviewImage();
                            }
                            scene.UpdateScenePreview(true);
                        }
                        // The count only advances here on the UI thread. Until then, previewBatch
                        // stays non-empty and CanStartCore returns true at its check.
                        renderedSceneCount += previewBatch.Count;
                        previewBatch.Clear();

                        // Show previews depend on finished scene previews, so they render only
                        // after the final batch.
                        if (renderedSceneCount == totalSceneCount)
                        {
                            foreach (ScenePreview show in previewShows)
                            {
                                if (show.PreviewImage != null)
                                {
                                    show.ClearPreviewImage();
                                }
                                show.RenderPreview(true);
                            }
                            previewShows.Clear();
                        }

                        // Second part of the bar. With a share of 0.4 and 30 of 60 scenes, it
                        // shows 0.4 + 0.6 * 0.5 = 0.7.
                        host.ProgressBar.Next(loadProgressShare + (1d - loadProgressShare) * ((double)renderedSceneCount / (double)totalSceneCount));
                    }, null);
                }
                // True keeps the task calling back until the UI side has counted every scene.
                return renderedSceneCount < totalSceneCount;
            }
        }
        return false;
    }

    /// <summary>
    /// loadState returns to Idle at once, while the window updates below run later on the UI
    /// thread.
    /// </summary>
    protected override void OnFinished(MainViewModel host)
    {
        EZLogger.Info("Loading workspace finished");
        UiDispatcher.PostWithWriteLock(_ =>
        {
            LSS.Data.WEShows shows = host.WEShows;
            foreach (ScenePreview show in (IEnumerable<ScenePreview>)shows.Shows)
            {
                // A timeline player is registered for each loaded show.
                host.AddTimelinePlayer(show.Timeline);
            }

            // The default render context is cloned, its fields are set from the host's
            // VideoPreviewSize and VideoPreviewFPS, and the clone replaces the original.
            ClipState clipState = host.RenderingMachine.DefaultRC.CloneState();
            clipState.sourceIndex = host.VideoPreviewSize;
            clipState.sourceSubIndex = host.VideoPreviewSize;
            clipState.zoomLevel = host.VideoPreviewFPS;
            host.RenderingMachine.DefaultRC = clipState;

            host.ProgressBar.Stop();
            host.IsWorkspaceLoading = false;

            var mainWindow = host.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.WindowContext.ChangesDetected = ChangesDetected;
                mainWindow.WindowContext.UpdateTitle();
                host.ProgressBar.Stop();
                host.IsWorkspaceLoading = false;
                mainWindow.UpdateControls();
            }

            var mainView = host.NewMainWindow;
            if (mainView != null)
            {
                mainView.WindowContext.ChangesDetected = ChangesDetected;
                mainView.WindowContext.UpdateTitle();
                host.ProgressBar.Stop();
                host.IsWorkspaceLoading = false;
                mainView.UpdateControls();
                mainView.BanksUC?.EndSyncBanks();
                // Bounds-checked so that a SelShowIndex of -1, or one out of range, activates no
                // timeline.
                if (host.SelShowIndex >= 0 && host.SelShowIndex < ((IReadOnlyCollection<ScenePreview>)host.WEShows.Shows).Count)
                {
                    ScenePreview selectedShow = ((IReadOnlyList<ScenePreview>)host.WEShows.Shows)[host.SelShowIndex];
                    new ActivateTimelineAction(selectedShow.Timeline).Execute(host);
                }
            }

            // Only enabled startup commands run, and only after the windows are refreshed.
            foreach (CommandEntry entry in (IEnumerable<CommandEntry>)host.WEStartupCommands.Commands)
            {
                if (entry.IsEnabled)
                {
                    ApplicationHost.GetInstance().ExecuteCommand(entry.Command, ActionKind.None, false, false);
                }
            }

            NetMappingManager mapping = host.Workspace.WEMapping;
            // Mappings are closed and the texture server restarted once the loaded workspace is in
            // place.
            mapping.CloseMappings();
            host.TextureServerManager.Restart();
            // warningText comes from the base class. The dialog is started without being awaited,
            // so the settings save below is not held up.
            if (warningText != "")
            {
                _ = ShowImportWarningsAsync(warningText);
            }
            ApplicationHost.GetInstance().ExecuteCommand(new SaveSettingsAction(), ActionKind.None, true, false);
        }, null);
        loadState = WorkspaceLoadState.Idle;
    }

    /// <summary>
    /// Runs on any failure. It releases the loading state at once, then the UI post rebuilds an
    /// empty workspace with one bank, SD card and grid, and shows errorText.
    /// </summary>
    protected override void OnConcluded(MainViewModel host)
    {
        // Non-null only when loading stopped before the copy step, which disposes and nulls it.
        if (loadingWorkspace != null)
        {
            loadingWorkspace.Dispose();
            loadingWorkspace = null;
        }
        loadFile = null;
        workspaceNode = null;
        // -1 marks that no element load is in progress.
        elementIndex = -1;
        loadState = WorkspaceLoadState.Idle;
        UiDispatcher.PostWithWriteLock(_ =>
        {
            EZLogger.Info("Loading workspace stopped");
            host.ResetSelection();

            var mainWindow = host.MainWindow;
            if (mainWindow != null)
            {
                mainWindow.WindowContext.DisableCommands();
                mainWindow.WindowContext.ClearCommands();
            }
            var mainView = host.NewMainWindow;
            if (mainView != null)
            {
                mainView.WindowContext.ClearCommands();
            }

            // Paths are set to empty strings, which leaves the workspace with no file path.
            host.Workspace.ClearWorkspace();
            host.Paths.WorkspacePath = "";
            host.Paths.WorkspaceDirectoryPath = "";
            if (host.MainWindow != null)
            {
                host.MainWindow.Title = host.MainWindow.DefaultTitle;
            }
            if (host.NewMainWindow != null)
            {
                host.NewMainWindow.WindowContext.UpdateTitle();
            }

            // The same defaults as a successful load, except that this SD card is not synced to a
            // mapping.
            host.Workspace.WEBanks.AddBank(new SceneBank("Bank 1"));
            host.Workspace.WESDCards.AddSDCard(new ExportSettings("SD card 1"));
            host.Workspace.WEGrids.AddGrid(new DefaultGrid2 { IsActive = true });
            host.SelBankIndex = 0;
            host.NewMainWindow?.BanksUC?.EndSyncBanks();

            // Each window that exists has its timeline player stopped and detached, and its events
            // unselected, but only while a show is still selected.
            if (host.SelShowIndex != -1 && host.MainWindow != null)
            {
                if (host.RenderingContext.GetTimelinePlayer().IsPlaying())
                {
                    host.RenderingContext.GetTimelinePlayer().Stop();
                }
                host.RenderingContext.GetTimelinePlayer().SetTimeline(null);
                host.MainWindow.MainWindowModel.UnselectAllEvents();
                host.MainWindow.MainWindowModel.ActiveTimeline = null;
            }
            if (host.SelShowIndex != -1 && host.NewMainWindow != null)
            {
                if (host.RenderingContext.GetTimelinePlayer().IsPlaying())
                {
                    host.RenderingContext.GetTimelinePlayer().Stop();
                }
                host.RenderingContext.GetTimelinePlayer().SetTimeline(null);
                host.NewMainWindow.MainWindowModel.UnselectAllEvents();
                host.NewMainWindow.MainWindowModel.ActiveTimeline = null;
            }
            // Cleared after both window blocks, because each block checks SelShowIndex.
            host.SelShowIndex = -1;

            if (host.MainWindow != null)
            {
                host.MainWindow.WindowContext.EnableCommands();
            }
            if (host.NewMainWindow != null)
            {
                host.NewMainWindow.WindowContext.EnableCommands();
            }
            if (host.LastOpenedWindow != null)
            {
                host.LastOpenedWindow.WindowContext.UpdateTitle();
            }

            host.ProgressBar.Stop();
            host.IsWorkspaceLoading = false;
            // The error dialog is fired without awaiting and is only shown when errorText is
            // non-empty.
            if (errorText != "")
            {
                _ = ShowLoadErrorAsync("The workspace hasn't been loaded!\n" + errorText);
            }
        }, null);
    }

    /// <summary>
    /// Shows a fixed-size 440 by 150 modal box owned by LastOpenedWindow. It returns true once the
    /// user closes it.
    /// </summary>
    private async Task<bool> ShowLoadErrorAsync(string message)
    {
        MessageBoxStandardParams parameters = new MessageBoxStandardParams
        {
            ContentTitle = "Workspace loaded with warnings",
            ContentMessage = message,
            ButtonDefinitions = ButtonEnum.Ok,
            Icon = Icon.Error,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://WELSAVIK/Assets/logo_icon.ico"), null)),
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 440d,
            MaxWidth = 440d,
            MinHeight = 150d,
            MaxHeight = 150d,
            CanResize = false,
            Topmost = false
        };
        var messageBox = MessageBoxManager.GetMessageBoxStandard(parameters);
        // LastOpenedWindow is cast to Window, so it must be a Window for the dialog to have an
        // owner.
        await messageBox.ShowWindowDialogAsync((Window)ApplicationHost.GetInstance().Context.LastOpenedWindow);
        return true;
    }

    /// <summary>
    /// The summary sentence is chosen from phrases found in the warning text. The full text is
    /// passed along as details.
    /// </summary>
    private async Task<bool> ShowImportWarningsAsync(string message)
    {
        string details = message ?? "";
        bool mediaMissing = HasMissingMedia(details);
        bool unsupported = HasUnsupportedElements(details);
        string summary = BuildWarningSummary(mediaMissing, unsupported);
        ImportWarningsDialog dialog = new ImportWarningsDialog("Load warnings", "Workspace loaded with warnings", summary, details);
        MainViewModel context = ApplicationHost.GetInstance().Context;
        // Owner is the first non-null of LastOpenedWindow, the new main window's owner, or the
        // last shell view's owner.
        dialog.ShowDialogWithGuard(context.LastOpenedWindow ?? context.NewMainWindow?.OwnerWindow ?? context.LastOpenedShellView?.OwnerWindow);
        return true;
    }

    /// <summary>
    /// Case-insensitive substring match. For example, "cannot open IMAGE x.png" counts as missing
    /// media. A null, empty or whitespace string gives false.
    /// </summary>
    private bool HasMissingMedia(string details)
    {
        if (string.IsNullOrWhiteSpace(details))
            return false;

        return details.Contains("Cannot open video", StringComparison.OrdinalIgnoreCase)
            || details.Contains("Cannot open image", StringComparison.OrdinalIgnoreCase)
            || details.Contains("Cannot open file", StringComparison.OrdinalIgnoreCase)
            || details.Contains("Cannot open music", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Either phrase marks the warnings as unsupported content, matched without regard to case.
    /// </summary>
    private bool HasUnsupportedElements(string details)
    {
        if (string.IsNullOrWhiteSpace(details))
            return false;

        return details.Contains("Some workspace elements are not supported", StringComparison.OrdinalIgnoreCase)
            || details.Contains("are not supported in current version", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Both flags come in already computed, so &amp; and &amp;&amp; give the same result here. For
    /// example, true and false selects the media-only sentence. The closing sentence is appended in
    /// every case.
    /// </summary>
    private string BuildWarningSummary(bool mediaMissing, bool unsupported)
    {
        string summary;
        if (mediaMissing & unsupported)
        {
            summary = "Some media files could not be loaded, and parts of this project are not supported in this version.";
        }
        else if (mediaMissing)
        {
            summary = "Some media files could not be loaded.";
        }
        else if (unsupported)
        {
            summary = "Some parts of this project are not supported in this version.";
        }
        else
        {
            summary = "Some content could not be loaded.";
        }
        return summary + " Please review the details if needed.";
    }

    /// <summary>
    /// Loads one module from the first child of workspaceNode whose name equals the module's Name.
    /// When no child matches, the module keeps its initialised state.
    /// </summary>
    public static void LoadWorkspaceElement(Workspace2 workspace, XmlLoadFile file, XmlNode workspaceNode, Type elementType)
    {
        IModule element = workspace.FindElement(elementType);
        EZLogger.Info($"Loading workspace element {element}");
        foreach (XmlNode node in workspaceNode.ChildNodes)
        {
            if (node.Name == element.Name)
            {
                element.Load(file, node);
                // After loading the mapping, the SD card set is given the same mapping instance.
                if (elementType == typeof(NetMappingManager))
                {
                    workspace.WESDCards.SetMapping(element as NetMappingManager);
                    return;
                }
                // Any type other than the shows element stops after its first matching node.
                if (elementType != typeof(LSS.Data.WEShows))
                    break;

                ScenePreview selectedShow = workspace.WEShows.SelectedShow;
                if (selectedShow == null)
                    break;

                // The shows element also sets the global repeat from its selected show, when a
                // show is selected.
                ApplicationHost.GetInstance().Context.GlobalRepeat = selectedShow.Repeat;
                return;
            }
        }
    }

    /// <summary>
    /// Brings a loaded workspace up to date before it replaces the program's: the select-scene
    /// commands of its controls (MIDI, Art-Net, DMX in, keyboard) become scene controls, and its
    /// demos keep only the bank and show indexes that exist.
    /// </summary>
    // The name the .ls4 and .ls2 importers (WorkspaceImporter.Reset, InitializeLoad) call it by.
    public static void ResetWorkspace(Workspace2 workspace) => PostProcessWorkspace(workspace);

    /// <summary>
    /// ControlRegistry's four input sources are converted in turn, and then the demo indexes are
    /// checked against this workspace's banks and shows.
    /// </summary>
    private static void PostProcessWorkspace(Workspace2 workspace)
    {
        ControlRegistry controls = workspace.WEControls;
        ConvertMidiSceneCommands(controls.MIDI);
        ConvertArtNetSceneCommands(controls.Artnet);
        ConvertDmxSceneCommands(controls.DMXIn);
        ConvertKeyboardSceneCommands(controls.Keyboard);
        RemoveInvalidDemoIndexes(controls.DemoControl, workspace.WEBanks, workspace.WEShows);
    }

    private static void ConvertMidiSceneCommands(MidiDeviceSet deviceSet)
    {
        foreach (MidiDeviceMapping device in (IEnumerable<MidiDeviceMapping>)deviceSet.MidiDevices)
        {
            foreach (MidiControlItem note in device.Notes)
            {
                if (note.Command is SelectSceneAction3 selectScene)
                {
                    // Every field of the old command is passed to SceneControl in the same order,
                    // so the binding keeps its target scene, bank and fade behaviour.
                    note.Command = new LSS.Commands.Controls.SceneControl(selectScene.SceneIndex, selectScene.BankIndex, selectScene.IsUsedBank, selectScene.Refade, selectScene.IsAutoGenerated);
                }
            }
            // Special commands are converted as well as note commands for each MIDI device.
            foreach (ControlBinding binding in device.SpecialCommands)
            {
                if (binding.Command is SelectSceneAction3 selectScene)
                {
                    binding.Command = new LSS.Commands.Controls.SceneControl(selectScene.SceneIndex, selectScene.BankIndex, selectScene.IsUsedBank, selectScene.Refade, selectScene.IsAutoGenerated);
                }
            }
        }
    }

    private static void ConvertArtNetSceneCommands(ArtNetController2 controller)
    {
        foreach (ControlConditionAction action in controller.SpecialCommands)
        {
            if (action.Command is SelectSceneAction3 selectScene)
            {
                action.Command = new LSS.Commands.Controls.SceneControl(selectScene.SceneIndex, selectScene.BankIndex, selectScene.IsUsedBank, selectScene.Refade, selectScene.IsAutoGenerated);
            }
        }
    }

    private static void ConvertDmxSceneCommands(DmxInputDevice device)
    {
        foreach (ControlConditionItem item in device.SpecialCommands)
        {
            if (item.Command is SelectSceneAction3 selectScene)
            {
                item.Command = new LSS.Commands.Controls.SceneControl(selectScene.SceneIndex, selectScene.BankIndex, selectScene.IsUsedBank, selectScene.Refade, selectScene.IsAutoGenerated);
            }
        }
    }

    private static void ConvertKeyboardSceneCommands(KeyboardCommandList keyboardCommands)
    {
        foreach (KeyBinding binding in keyboardCommands.KeyCommands)
        {
            if (binding.Command is SelectSceneAction3 selectScene)
            {
                binding.Command = new LSS.Commands.Controls.SceneControl(selectScene.SceneIndex, selectScene.BankIndex, selectScene.IsUsedBank, selectScene.Refade, selectScene.IsAutoGenerated);
            }
        }
    }

    /// <summary>
    /// Drops indexes outside the workspace's range. For example, with 3 banks, the bank indexes [0,
    /// 2, 5, -1] become [0, 2], and the order of the kept entries is preserved.
    /// </summary>
    private static void RemoveInvalidDemoIndexes(DemoControl2 demoControl, SceneBankStore banks, LSS.Data.WEShows shows)
    {
        foreach (DemoSequence demo in (IEnumerable<DemoSequence>)demoControl.Demos)
        {
            List<int> bankIndexes = ((IEnumerable<int>)demo.Banks.BankIndexes)
                .Where(index => index >= 0 && index < banks.Banks.Count)
                .ToList();
            demo.Banks.SetBankIndexes(bankIndexes);

            List<int> showIndexes = ((IEnumerable<int>)demo.Shows.ShowIndexes)
                .Where(index => index >= 0 && index < ((IReadOnlyCollection<ScenePreview>)shows.Shows).Count)
                .ToList();
            demo.Shows.SetShowIndexes(showIndexes);
        }
    }

    /// <summary>
    /// Returns what GetNodeAttribute returns for the "filepath" attribute, which it writes into
    /// FilePath.
    /// </summary>
    public override bool ReadXml(XmlLoadFile file, XmlNode node)
    {
        return XmlUtils.GetNodeAttribute(node, "filepath", out FilePath);
    }
}
