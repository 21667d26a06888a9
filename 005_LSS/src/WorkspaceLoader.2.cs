/*
 * Loads a workspace file into the application as a staged task. OnStarted resolves and checks the
 * path, opens the XML and finds the Workspace node. CanStart is then called repeatedly and
 * advances a stage machine one step per call: one element type per step into a separate
 * Workspace2, then a copy into the live workspace, then scene previews in batches. UI work is
 * posted through UiDispatcher.Post2, and pendingScenes is the handoff that keeps at most one
 * preview batch outstanding. OnStopped and OnFailed finish on the UI thread; the failure path
 * leaves an empty workspace with one default bank, SD card and grid.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using LSS;
using LSS.Data;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using Spectra;

abstract public partial class WorkspaceLoader : RunnableTask {

    /// <summary>
    /// Subclasses turn FilePath into the path actually opened; returning false aborts the load, and
    /// an empty or whitespace message is replaced by a generic one in OnStarted.
    /// </summary>
    protected abstract bool TryPrepareWorkspace(ActionContext context, string filePath, out string resolvedPath, out string errorMessage);

    /// <summary>
    /// Called once preparation succeeds, before the path is stored in state or checked for
    /// existence; the default does nothing.
    /// </summary>
    protected virtual void OnWorkspacePrepared(ActionContext context, string path) { }

    protected override void OnStarted(ActionContext state) {
        state.hxo();
        state.hwc();
        EZLogger.Info($"{GetType().Name} {FilePath}");
        state.LastSelectedScene = null;
        // Stage starts at Idle so CanStart returns false until the checks below succeed and the
        // stage moves to WaitingForUi.
        stage = LoadStage.Idle;
        if (!TryPrepareWorkspace(state, FilePath, out ResolvedPath, out string prepareError)) {
            error = string.IsNullOrWhiteSpace(prepareError) ? "Unable to prepare workspace for loading." : prepareError;
            OnFailed(state);
            return;
        }

        OnWorkspacePrepared(state, ResolvedPath);
        // When ChangesDetected is set, the stored workspace paths are left as they were; otherwise
        // they point at the resolved file and its folder. The same assignment is repeated in the
        // UI callback below, after the live workspace is cleared.
        if (!ChangesDetected) {
            state.Paths.WorkspacePath = ResolvedPath;
            state.Paths.WorkspaceDirectoryPath = Path.GetDirectoryName(ResolvedPath);
        }

        if (!File.Exists(ResolvedPath)) {
            error = "\"" + ResolvedPath + "\" doesn't exist.";
            OnFailed(state);
            return;
        }

        loadFile = new XmlLoadFile();
        XmlLoadingContext sd = new XmlLoadingContext();
        // The file must open with the LSS4 root tag; otherwise the load fails as an incorrect
        // format.
        if (!loadFile.Open(ResolvedPath, "LSS4", sd)) {
            error = "The format is incorrect.";
            OnFailed(state);
            return;
        }

        // Elements are loaded into this separate Workspace2, not into state.Workspace, so the live
        // workspace stays untouched until every element has been read.
        workspace = new Workspace2();
        workspace.his();
        XmlNode rootNode = loadFile.RootNode;

        // Only the first Workspace child is examined. If it lacks an LSSVersion attribute, the
        // search stops there without setting workspaceNode, which on a fresh loader leads to the
        // format error below.
        foreach (XmlNode node in rootNode.ChildNodes) {
            if (node.Name == "Workspace") {
                if (node.Attributes["LSSVersion"] == null) {
                    break;
                }

                workspaceNode = node;
                _ = node.Attributes["LSSVersion"].Value; // just check the existing data value
                break;
            }
        }

        if (workspaceNode == null) {
            error = "The format is incorrect.";
            OnFailed(state);
            return;
        }

        // WaitingForUi makes CanStart return true without doing work until the posted callback
        // switches the stage to LoadingElements. Element loading therefore does not start before
        // the UI has dropped selections and cleared the live workspace.
        stage = LoadStage.WaitingForUi;
        elementIndex = 0;

        UiDispatcher.Post2(_ => {
            stage = LoadStage.LoadingElements;

            // Selection and the active timeline are reset on each window that exists, but only
            // when a show is selected (index other than -1).
            if (state.SelShowIndex != -1) {
                if (state.MainWindow != null) {
                    state.MainWindow.MainWindowModel.UnselectAllEvents();
                    state.MainWindow.MainWindowModel.ActiveTimeline = null;
                }
            }

            if (state.SelShowIndex != -1) {
                if (state.NewMainWindow != null) {
                    state.NewMainWindow.MainWindowModel.UnselectAllEvents();
                    state.NewMainWindow.MainWindowModel.ActiveTimeline = null;
                }
            }

            state.hxd();
            state.IsWorkspaceLoading = true;

            var dialog = state.MainWindow;
            dialog?.WindowContext.DisableCommands();
            dialog?.WindowContext.ClearCommands();

            var dialog2 = state.NewMainWindow;
            dialog2?.WindowContext.ClearCommands();

            // The live workspace is cleared here, on the UI thread, before any loaded element is
            // copied into it.
            state.Workspace.hix();

            if (!ChangesDetected) {
                state.Paths.WorkspacePath = ResolvedPath;
                state.Paths.WorkspaceDirectoryPath = Path.GetDirectoryName(ResolvedPath);
            }

            if (dialog != null) {
                dialog.Title = dialog.DefaultTitle;
            }

            state.ProgressBar.MainTitle = Path.GetFileName(ResolvedPath);
            state.ProgressBar.Title = "Loading / Rendering previews";

            if (!state.ProgressBar.IsActive) {
                state.ProgressBar.Start();
            }
        }, null);
    }

    /// <summary>
    /// Called repeatedly to advance the load one step, with the whole step under the write lock. It
    /// returns true while a stage still has work or is waiting on a UI callback, and false once
    /// nothing is left, including in Idle.
    /// </summary>
    protected override bool CanStart(ActionContext state) {
        using (LockManager.Instance.WriteLock()) {
            switch (stage) {
                case LoadStage.Idle:
                    return false;
                case LoadStage.WaitingForUi:
                    return true;
                case LoadStage.LoadingElements:

                    // Handles a call that arrives after every element type has been loaded.
                    if (elementIndex >= elementTypes.Length) {
                        return false;
                    }

                    // Element types are loaded in the order of elementTypes, one per call, and the
                    // index is advanced before loading. The posted progress is loadingShare ×
                    // elementIndex / elementTypes.Length, read when the callback runs: with a
                    // share of 0.4 and six types, an index of 3 gives 0.2.
                    Type elementType = elementTypes[elementIndex];
                    elementIndex++;
                    LoadWorkspaceElement(workspace, loadFile, workspaceNode, elementType);
                    UiDispatcher.Post2(_ => {
                        state.ProgressBar.Next(loadingShare * ((double)elementIndex / elementTypes.Length));
                        // After the view settings element is read, each existing window takes its
                        // saved position and size, but only if the settings ask for it. The
                        // temporary workspace is normally still present here; after the final step
                        // it has been set to null, so the live workspace's settings are used
                        // instead.
                        if (elementType == typeof(ViewSettings)) {
                            ViewSettings settings = null;
                            if (workspace != null) {
                                settings = workspace.WESettings;
                            } else {
                                settings = state.Workspace.WESettings;
                            }

                            var dialog = state.MainWindow;
                            if (dialog != null && settings.SaveWindowPosition) {
                                dialog.SetPositionAndSizeFromSettings(settings);
                            }

                            var dialog2 = state.NewMainWindow;
                            if (dialog2 != null && settings.SaveWindowPosition) {
                                dialog2.SetPositionAndSizeFromSettings(settings);
                            }
                        }
                    }, null);

                    // More element types remain, so the task keeps going. The rest of this case
                    // runs once, right after the last element.
                    if (elementIndex < elementTypes.Length) {
                        return true;
                    }

                    using (LockManager.Instance.ReadLock()) {
                        // Scene counts are taken from the loaded banks before a default bank is
                        // added, so a file without scenes gives a total of zero.
                        renderedSceneCount = 0;
                        totalSceneCount = 0;
                        pendingScenes.Clear();
                        foreach (SceneBank bank in workspace.WEBanks.Banks) {
                            totalSceneCount += bank.Scenes.Count;
                        }

                        // Empty collections get one default each, so a loaded workspace has at
                        // least one bank, SD card and grid.
                        if (workspace.WEBanks.Count == 0) {
                            workspace.WEBanks.ife(new SceneBank("Bank 1"));
                        }

                        if (workspace.WESDCards.SDCards.Count == 0) {
                            SdCard xs = new SdCard("SD card 1");
                            xs.drx(workspace.WEMapping);
                            workspace.WESDCards.gjn(xs);
                        }

                        if (workspace.WEGrids.Grids.Count == 0) {
                            workspace.WEGrids.jty(new FixedGrid { IsActive = true });
                        }

                        // PrepareLoadedWorkspace runs on the temporary workspace. The live one is
                        // then cleared and filled from it with hiy. The temporary one is disposed
                        // and dropped afterwards, which is why later code reads state.Workspace.
                        PrepareLoadedWorkspace(workspace);
                        state.Workspace.hix();
                        state.Workspace.hiy(workspace);
                        workspace.Dispose();
                        workspace = null;

                        // Selection moves to the first bank. When shows exist, selection also
                        // moves to the first show, after klo is called on the rendering context's
                        // dpj object if kle returns true, and klj is given null.
                        state.SelBankIndex = 0;
                        if (state.WEShows.Shows.Count != 0) {
                            if (state.RenderingContext.dpj().kle()) {
                                state.RenderingContext.dpj().klo();
                            }

                            state.RenderingContext.dpj().klj(null);
                            state.SelShowIndex = 0;
                        }

                        state.MainWindow?.WindowContext.EnableCommands();

                        state.NewMainWindow?.WindowContext.EnableCommands();

                        ApplicationController.GetInstance().Context.PreviewRenderer.gof();

                        // The return below keeps the task going into preview rendering.
                        stage = LoadStage.RenderingPreviews;
                    }

                    return true;
                case LoadStage.RenderingPreviews:

                    // A batch handed to the UI thread stays in pendingScenes until its callback
                    // clears it; waiting here keeps at most one batch outstanding.
                    if (!(pendingScenes.Count == 0)) {
                        return true;
                    }

                    // Batches are about one percent of the scenes: 250 scenes give batches of 2
                    // (125 batches), while 99 or fewer give batches of 1.
                    int batchSize = totalSceneCount >= 100 ? totalSceneCount / 100 : 1;

                    // The scene list is rebuilt from the live workspace on each call, and
                    // renderedSceneCount marks where the next batch starts.
                    List<SceneItem> scenes = new List<SceneItem>();
                    foreach (SceneBank bank in state.Workspace.WEBanks.Banks) {
                        foreach (SceneItem scene in bank.Scenes) {
                            scenes.Add(scene);
                        }
                    }

                    for (int h = renderedSceneCount; h < scenes.Count && h < (renderedSceneCount + batchSize); h++) {
                        pendingScenes.Add(scenes[h]);
                    }

                    List<Show> shows = new List<Show>();
                    foreach (Show show in state.Workspace.WEShows.Shows) {
                        shows.Add(show);
                    }

                    EZLogger.Info($"Rendering previews for scenes {renderedSceneCount} - {renderedSceneCount + batchSize}");
                    // When nothing was added (all scenes done, or none at all), no callback is
                    // posted, so the progress division below never runs with a zero total.
                    if (pendingScenes.Count != 0) {
                        UiDispatcher.Post2(_ => {
                            // Existing previews are cleared before each scene is re-rendered; the
                            // returned tasks are not awaited.
                            foreach (SceneItem scene in pendingScenes) {
                                if (scene.PreviewImage != null) {
                                    scene.ClearPreviews();
                                }

                                _ = scene.UpdateScenePreview(true);
                            }

                            renderedSceneCount += pendingScenes.Count;
                            pendingScenes.Clear();
                            // Show previews are rendered only from the callback that completes the
                            // last scene batch, so with no scenes they are not rendered in this
                            // loop.
                            if (renderedSceneCount == totalSceneCount) {
                                foreach (Show show in shows) {
                                    if (show.PreviewImage != null) {
                                        show.ClearPreviewImage();
                                    }

                                    _ = show.RenderPreview(true);
                                }

                                shows.Clear();
                            }

                            // Preview progress fills the part of the bar after loadingShare: with
                            // a share of 0.4 and 30 of 60 scenes rendered, the bar is at 0.4 + 0.6
                            // × 0.5 = 0.7.
                            state.ProgressBar.Next(loadingShare + (1 - loadingShare) * ((double)renderedSceneCount / totalSceneCount));
                        }, null);
                    }

                    // Usually true right after posting, since the count is raised only when the
                    // callback runs. The next calls then wait on pendingScenes until the final
                    // callback brings the count to the total and a call finds nothing left.
                    return renderedSceneCount < totalSceneCount;
            }
        }

        return false;
    }

    /// <summary>
    /// Final UI work after a successful load. The stage returns to Idle right away, before the
    /// posted callback runs.
    /// </summary>
    protected override void OnStopped(ActionContext state) {
        EZLogger.Info("Loading workspace finished");
        UiDispatcher.Post2(_ => {
            foreach (Show show in state.WEShows.Shows) {
                state.hwa(show.Timeline);
            }

            // The default render state is replaced by a clone carrying the preview size and frame
            // rate from state, rather than edited in place.
            RenderState2 f = state.RenderingMachine.DefaultRC.Clone();
            f.FirstPixel = state.VideoPreviewSize;
            f.LastPixel = state.VideoPreviewSize;
            f.Repeat = state.VideoPreviewFPS;
            state.RenderingMachine.DefaultRC = f;

            var dialog = state.MainWindow;
            if (dialog != null) {
                // Each existing window gets the loader's ChangesDetected flag and a refreshed
                // title. The progress bar stop and the loading flag reset happen only inside these
                // window blocks.
                dialog.WindowContext.ChangesDetected = this.ChangesDetected;
                dialog.WindowContext.UpdateTitle();
                state.ProgressBar.Stop();
                state.IsWorkspaceLoading = false;
                dialog.UpdateControls();
            }

            var dialog2 = state.NewMainWindow;
            if (dialog2 != null) {
                dialog2.WindowContext.ChangesDetected = this.ChangesDetected;
                dialog2.WindowContext.UpdateTitle();
                state.ProgressBar.Stop();
                state.IsWorkspaceLoading = false;
                dialog2.UpdateControls();
            }

            // execute startup commands
            foreach (StartupCommandModel c in state.WEStartupCommands.Commands) {
                // Only enabled startup commands run, in list order.
                if (!c.IsEnabled) {
                    continue;
                }

                ApplicationController.GetInstance().ExecuteCommand(c.Command, ActionKind.None, false, false);
            }

            // initialize textures from initial scene
            MappingContext mapping = state.Workspace.WEMapping;
            mapping.gnp();

            state.TextureServerManager.jyl();

            // Warnings gathered during loading open the details dialog, which is started without
            // waiting for it.
            if (warnings != "") {
                _ = ShowImportWarnings(warnings);
            }

            ApplicationController.GetInstance().ExecuteCommand(new ChangesSavedNotice(), ActionKind.None, true, false);
        }, null);
        stage = LoadStage.Idle;
    }

    /// <summary>
    /// Drops the temporary workspace and all load state, then on the UI thread leaves an empty
    /// workspace: cleared paths, default titles, one bank, SD card and grid, no show selected,
    /// commands re-enabled and the progress bar stopped.
    /// </summary>
    protected override void OnFailed(ActionContext state) {
        if (workspace != null) {
            workspace.Dispose();
            workspace = null;
        }

        loadFile = null;
        workspaceNode = null;
        elementIndex = -1;
        // Idle makes any further CanStart call return false.
        stage = LoadStage.Idle;
        UiDispatcher.Post2(_ => {
            EZLogger.Info("Loading workspace stopped");
            state.hxd();
            var window = state.MainWindow;
            if (window != null) {
                window.WindowContext.DisableCommands();
                window.WindowContext.ClearCommands();
            }

            var window2 = state.NewMainWindow;
            if (window2 != null) {
                window2.WindowContext.ClearCommands();
            }

            state.Workspace.hix();
            state.Paths.WorkspacePath = "";
            state.Paths.WorkspaceDirectoryPath = "";
            if (state.MainWindow != null) {
                state.MainWindow.Title = state.MainWindow.DefaultTitle;
            }

            if (state.NewMainWindow != null) {
                state.NewMainWindow.WindowContext.UpdateTitle();
            }

            state.Workspace.WEBanks.ife(new SceneBank("Bank 1"));
            state.Workspace.WESDCards.gjn(new SdCard("SD card 1"));
            state.Workspace.WEGrids.jty(new FixedGrid { IsActive = true });

            state.SelBankIndex = 0;
            // The rendering context reset and timeline deselection happen only if a show was
            // selected, once for each window that exists.
            if (state.SelShowIndex != -1 && state.MainWindow != null) {
                if (state.RenderingContext.dpj().kle()) {
                    state.RenderingContext.dpj().klo();
                }

                state.RenderingContext.dpj().klj(null);
                state.MainWindow.MainWindowModel.UnselectAllEvents();
                state.MainWindow.MainWindowModel.ActiveTimeline = null;
            }

            if (state.SelShowIndex != -1 && state.NewMainWindow != null) {
                if (state.RenderingContext.dpj().kle()) {
                    state.RenderingContext.dpj().klo();
                }

                state.RenderingContext.dpj().klj(null);
                state.NewMainWindow.MainWindowModel.UnselectAllEvents();
                state.NewMainWindow.MainWindowModel.ActiveTimeline = null;
            }

            state.SelShowIndex = -1;

            state.MainWindow?.WindowContext.EnableCommands();

            state.NewMainWindow?.WindowContext.EnableCommands();

            if (state.LastOpenedWindow != null) {
                state.LastOpenedWindow.WindowContext.UpdateTitle();
            }

            state.ProgressBar.Stop();
            state.IsWorkspaceLoading = false;
            // Only a non-empty error opens the message box, which is not awaited.
            if (error != "") {
                _ = ShowWarningsBox("The workspace hasn't been loaded!\n" + error);
            }
        }, null);
    }

    /// <summary>
    /// Shows the message in a fixed 440 by 150 box with an OK button, modal over LastOpenedWindow;
    /// the result is true once it is closed.
    /// </summary>
    private async Task<bool> ShowWarningsBox(string message) {
        MessageBoxStandardParams sd = new MessageBoxStandardParams {
            ContentTitle = "Workspace loaded with warnings",
            ContentMessage = message,
            ButtonDefinitions = ButtonEnum.Ok,
            Icon = Icon.Error,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            WindowIcon = new WindowIcon(AssetLoader.Open(new Uri("avares://LSS4/Assets/logo_icon.ico"))),
            SizeToContent = SizeToContent.WidthAndHeight,
            MinWidth = 440,
            MaxWidth = 440,
            MinHeight = 150,
            MaxHeight = 150,
            CanResize = false,
            Topmost = false,
        };
        IMsBox<ButtonResult> dialog = MessageBoxManager.GetMessageBoxStandard(sd);
        await dialog.ShowWindowDialogAsync((Window)ApplicationController.GetInstance().Context.LastOpenedWindow);
        return true;
    }

    /// <summary>
    /// Picks a summary from the warning text, treating null as empty, and opens the details dialog.
    /// It returns true without waiting for the dialog.
    /// </summary>
    private async Task<bool> ShowImportWarnings(string message) {
        string dialogTitle = "Load warnings";
        string dialogLabel = "Workspace loaded with warnings";
        string content = message ?? "";

        bool driveMissing = ContainsMissingMediaWarning(content);
        bool featureUnsupported = ContainsUnsupportedWarning(content);
        string summary = BuildWarningSummary(driveMissing, featureUnsupported);

        LSS.GUI.Tools.ImportWarningsDialog dialog = new LSS.GUI.Tools.ImportWarningsDialog(dialogTitle, dialogLabel, summary, content);
        _ = dialog.ShowDialogWithGuard(ApplicationController.GetInstance().Context.LastOpenedWindow);
        return true;
    }

    /// <summary>
    /// Case-insensitive phrase checks; null, empty or whitespace text counts as no match.
    /// </summary>
    private bool ContainsMissingMediaWarning(string text) {
        if (string.IsNullOrWhiteSpace(text)) {
            return false;
        }

        return text.Contains("Cannot open video", StringComparison.OrdinalIgnoreCase)
               || text.Contains("Cannot open image", StringComparison.OrdinalIgnoreCase)
               || text.Contains("Cannot open file", StringComparison.OrdinalIgnoreCase)
               || text.Contains("Cannot open music", StringComparison.OrdinalIgnoreCase);
    }

    private bool ContainsUnsupportedWarning(string text) {
        if (string.IsNullOrWhiteSpace(text)) {
            return false;
        }

        return text.Contains("Some workspace elements are not supported", StringComparison.OrdinalIgnoreCase)
               || text.Contains("are not supported in current version", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Both flags true gives the combined sentence, and neither gives the generic one. Every result
    /// ends with the same review hint.
    /// </summary>
    private string BuildWarningSummary(bool mediaMissing, bool unsupported) {
        string prefix = "";
        string summary;
        if (mediaMissing && unsupported) {
            summary = "Some media files could not be loaded, and parts of this project are not supported in this version.";
        } else if (mediaMissing) {
            summary = "Some media files could not be loaded.";
        } else if (unsupported) {
            summary = "Some parts of this project are not supported in this version.";
        } else {
            summary = "Some content could not be loaded.";
        }

        if (!string.IsNullOrWhiteSpace(prefix)) {
            prefix = prefix + "\n\n" + summary + " Please review the details if needed.";
            return prefix;
        }

        return summary + " Please review the details if needed.";
    }

    /// <summary>
    /// Restores the task from XML: the filepath attribute becomes FilePath, and a missing attribute
    /// returns false.
    /// </summary>
    public override bool LoadXml(XmlLoadFile file, XmlNode node) {
        if (!XmlUtils.GetNodeAttribute(node, "filepath", out FilePath)) {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Loads one element: hiv on the target gives the module for the type, and the first child of
    /// parentNode whose name equals the module's Name is passed to its Load. No matching child
    /// leaves the module unloaded without error. A loaded MappingContext is also handed to the SD
    /// card collection through gjm.
    /// </summary>
    public static void LoadWorkspaceElement(Workspace2 target, XmlLoadFile file, XmlNode parentNode, Type elementType) {
        IModule module = target.hiv(elementType);
        EZLogger.Info($"Loading workspace element {module}");
        foreach (XmlNode child in parentNode.ChildNodes) {
            if (child.Name != module.Name) {
                continue;
            }

            module.Load(file, child);
            if (elementType == typeof(MappingContext)) {
                target.WESDCards.gjm(module as MappingContext);
            }

            break;
        }
    }

    private static void ConvertMidiSceneCommands(MidiControlSet controls) {
        foreach (MidiDevice2 device in controls.MidiDevices) {
            foreach (MidiNote note in device.Notes) {
                if (note.Command is SceneSelector selector) {
                    note.Command = new LSS.Commands.Controls.SceneControl(selector.SceneIndex, selector.BankIndex, selector.IsUsedBank, selector.Refade, selector.IsAutoGenerated);
                }
            }

            foreach (MidiSpecialCommand special in device.SpecialCommands) {
                if (special.Command is SceneSelector selector) {
                    special.Command = new LSS.Commands.Controls.SceneControl(selector.SceneIndex, selector.BankIndex, selector.IsUsedBank, selector.Refade, selector.IsAutoGenerated);
                }
            }
        }
    }

    /// <summary>
    /// Same SceneSelector to SceneControl replacement, applied to Art-Net special commands.
    /// </summary>
    private static void ConvertArtnetSceneCommands(ArtnetControl control) {
        foreach (SpecialCommand special in control.SpecialCommands) {
            if (!(special.Command is SceneSelector selector)) {
                continue;
            }

            special.Command = new LSS.Commands.Controls.SceneControl(selector.SceneIndex, selector.BankIndex, selector.IsUsedBank, selector.Refade, selector.IsAutoGenerated);
        }
    }

    /// <summary>
    /// Same SceneSelector to SceneControl replacement, applied to control-change special commands.
    /// </summary>
    private static void ConvertControlChangeSceneCommands(ControlChangeContainer container) {
        foreach (ControlConditionItem item in container.SpecialCommands) {
            if (!(item.Command is SceneSelector selector)) {
                continue;
            }

            item.Command = new LSS.Commands.Controls.SceneControl(selector.SceneIndex, selector.BankIndex, selector.IsUsedBank, selector.Refade, selector.IsAutoGenerated);
        }
    }

    /// <summary>
    /// Same SceneSelector to SceneControl replacement, applied to keyboard key commands.
    /// </summary>
    private static void ConvertKeyboardSceneCommands(KeyboardController controller) {
        foreach (KeyboardCommand command in controller.KeyCommands) {
            if (!(command.Command is SceneSelector selector)) {
                continue;
            }

            command.Command = new LSS.Commands.Controls.SceneControl(selector.SceneIndex, selector.BankIndex, selector.IsUsedBank, selector.Refade, selector.IsAutoGenerated);
        }
    }

    /// <summary>
    /// Fraction of the progress bar given to element loading; preview rendering fills the rest up
    /// to 1.
    /// </summary>
    private double loadingShare;
    /// <summary>
    /// renderedSceneCount is raised on the UI thread per batch and compared with totalSceneCount,
    /// which is counted after the last element loads.
    /// </summary>
    private int renderedSceneCount, totalSceneCount;
    /// <summary>
    /// FilePath comes from XML; ResolvedPath is what TryPrepareWorkspace returns and what is
    /// actually opened.
    /// </summary>
    protected string FilePath, ResolvedPath;
    private FenbeRa.Xml.XmlLoadFile loadFile;
    private XmlNode workspaceNode;
    /// <summary>
    /// Next index into elementTypes during LoadingElements.
    /// </summary>
    private int elementIndex;
    private LoadStage stage;
    /// <summary>
    /// Batch handed to the UI thread; non-empty means a batch is still outstanding.
    /// </summary>
    private List<SceneItem> pendingScenes;
    private ProgressBar progressBar;
    /// <summary>
    /// Temporary workspace filled during loading. It is disposed and set to null after it is copied
    /// into state, or when the load fails.
    /// </summary>
    private Workspace2 workspace;
    private Type[] elementTypes;
    /// <summary>
    /// When true, stored workspace paths are not replaced, and the flag is copied to each window
    /// context after loading.
    /// </summary>
    protected bool ChangesDetected;
}
