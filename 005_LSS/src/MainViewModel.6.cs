/*
 * Holds the part of the main view model that the settings and main windows bind to, plus the
 * window bookkeeping those windows rely on. Most settings are exposed as a two-way property paired
 * with a "Readonly" twin that reads the same backing field. Each setter raises change
 * notifications for both, so bindings to either name refresh together. The view model also keeps
 * two stacks, one of opened windows and one of shell views. Their tops decide which window gets
 * input and whether the rendering context is marked busy, so every Register call must be matched
 * by an Unregister call. Other members map selection resets, recent-file lists, workspace loading
 * and command views onto a few shared helpers.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Avalonia.Input;
using LSS.GUI;
using LSS.GUI.Commands;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.Timelines;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using ReactiveUI;

public sealed partial class MainViewModel : ReactiveObject
{
    /// <summary>
    /// Finds the local IPv4 address the OS would use for outbound traffic. Connecting a UDP socket
    /// sends no packet; it only makes the OS pick a route and bind a local endpoint, which is then
    /// read back. The remote address and port only steer that route choice.
    /// </summary>
    public static string GetLocalIpAddress()
    {
        string result;
        try
        {
            using Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Connect("8.8.8.8", 12345);
            if (socket.LocalEndPoint is IPEndPoint iPEndPoint)
            {
                result = iPEndPoint.Address.ToString();
            }
            else
            {
                result = "127.0.0.1";
            }
        }
        catch
        {
            // Any failure, such as no network or no route, falls back to the loopback address
            // instead of throwing, so callers always get a usable address string.
            result = "127.0.0.1";
        }
        return result;
    }

    /// <summary>
    /// Each setting property below follows one pattern: the public name reads and writes a backing
    /// field with a different name. It raises change notifications only on a real change, and it
    /// also raises its "Readonly" twin so bindings to either name refresh.
    /// </summary>
    public bool DisplayScenePreviewInShow
    {
        get
        {
            return IsCapturing;
        }
        set
        {
            if (IsCapturing != value)
            {
                IsCapturing = value;
                this.RaisePropertyChanged("DisplayScenePreviewInShow");
                this.RaisePropertyChanged("DisplayScenePreviewInShowReadonly");
            }
        }
    }

    public bool DisplayScenePreviewInShowReadonly => IsCapturing;

    public bool IsStripScenePreviewEnabled
    {
        get
        {
            return IsLooping;
        }
        set
        {
            if (IsLooping != value)
            {
                IsLooping = value;
                this.RaisePropertyChanged("IsStripScenePreviewEnabled");
                this.RaisePropertyChanged("IsStripScenePreviewEnabledReadonly");
            }
        }
    }

    public bool IsStripScenePreviewEnabledReadonly => IsLooping;

    public bool IsNewStripRendererEnabled
    {
        get
        {
            // The settings come from the current workspace, so the value can differ between
            // workspaces and is looked up again on every get.
            ViewLayoutSettings settings = FindStripRendererSettings();
            if (settings == null)
            {
                // With no workspace or no ViewLayoutSettings element, the value falls back to
                // EnableAutoSave instead of a fixed default.
                return EnableAutoSave;
            }
            return settings.IsNewStripRendererEnabled;
        }
        set
        {
            ViewLayoutSettings settings = FindStripRendererSettings();
            // With no settings element, nothing is stored, but the notifications below still fire;
            // bindings then re-read the EnableAutoSave fallback, so the toggle appears to snap
            // back.
            if (settings != null)
            {
                if (settings.IsNewStripRendererEnabled == value)
                {
                    return;
                }
                settings.IsNewStripRendererEnabled = value;
            }
            this.RaisePropertyChanged("IsNewStripRendererEnabled");
            this.RaisePropertyChanged("IsNewStripRendererEnabledReadonly");
        }
    }

    public bool IsNewStripRendererEnabledReadonly
    {
        get
        {
            ViewLayoutSettings settings = FindStripRendererSettings();
            if (settings == null)
            {
                return EnableAutoSave;
            }
            return settings.IsNewStripRendererEnabled;
        }
    }

    private ViewLayoutSettings FindStripRendererSettings()
    {
        ApplicationHost host = ApplicationHost.GetInstance();
        // Returns null rather than throwing while the host, its context or its workspace is not
        // yet set up, for example during startup or between workspace loads.
        if (host == null || host.Context == null || host.Context.Workspace == null)
        {
            return null;
        }
        return host.Context.Workspace.FindElement(typeof(ViewLayoutSettings)) as ViewLayoutSettings;
    }

    public ColorRGBW EffectForegroundColor
    {
        get
        {
            return EffectForegroundValue;
        }
        set
        {
            if (EffectForegroundValue != value)
            {
                EffectForegroundValue = value;
                this.RaisePropertyChanged("EffectForegroundColor");
                this.RaisePropertyChanged("EffectForegroundColorReadonly");
            }
        }
    }

    public ColorRGBW EffectForegroundColorReadonly => EffectForegroundValue;

    public ColorRGBW EffectBackgroundColor
    {
        get
        {
            return EffectBackgroundValue;
        }
        set
        {
            if (EffectBackgroundValue != value)
            {
                EffectBackgroundValue = value;
                this.RaisePropertyChanged("EffectBackgroundColor");
                this.RaisePropertyChanged("EffectBackgroundColorReadonly");
            }
        }
    }

    public ColorRGBW EffectBackgroundColorReadonly => EffectBackgroundValue;

    public ColorRGBW SelectedEffectColor
    {
        get
        {
            return BorderColor;
        }
        set
        {
            if (BorderColor != value)
            {
                BorderColor = value;
                this.RaisePropertyChanged("SelectedEffectColor");
                this.RaisePropertyChanged("SelectedEffectColorReadonly");
            }
        }
    }

    public ColorRGBW SelectedEffectColorReadonly => BorderColor;

    public ColorRGBW WaveColor
    {
        get
        {
            return FillColor;
        }
        set
        {
            if (FillColor != value)
            {
                FillColor = value;
                this.RaisePropertyChanged("WaveColor");
                this.RaisePropertyChanged("WaveColorReadonly");
            }
        }
    }

    public ColorRGBW WaveColorReadonly => FillColor;

    public int VideoPreviewSize
    {
        get
        {
            return rowIndex;
        }
        set
        {
            if (rowIndex != value)
            {
                rowIndex = value;
                this.RaisePropertyChanged("VideoPreviewSize");
                this.RaisePropertyChanged("VideoPreviewSizeReadonly");
            }
        }
    }

    public int VideoPreviewSizeReadonly => rowIndex;

    public int VideoPreviewFPS
    {
        get
        {
            return stripIndex;
        }
        set
        {
            if (stripIndex != value)
            {
                stripIndex = value;
                this.RaisePropertyChanged("VideoPreviewFPS");
                this.RaisePropertyChanged("VideoPreviewFPSReadonly");
            }
        }
    }

    public int VideoPreviewFPSReadonly => stripIndex;

    public bool PrioritizeTopLayers
    {
        get
        {
            return isTimelineSyncing;
        }
        set
        {
            if (isTimelineSyncing != value)
            {
                isTimelineSyncing = value;
                this.RaisePropertyChanged("PrioritizeTopLayers");
                this.RaisePropertyChanged("PrioritizeTopLayersReadonly");
            }
        }
    }

    public bool PrioritizeTopLayersReadonly => isTimelineSyncing;

    /// <summary>
    /// Besides its own name, the setter raises the three boolean views of the mode, so radio-button
    /// style bindings stay in step with the enum.
    /// </summary>
    public SplitAnimationMode2 SplitAnimationMode
    {
        get
        {
            return screenMode;
        }
        set
        {
            if (screenMode != value)
            {
                screenMode = value;
                this.RaisePropertyChanged("SplitAnimationMode");
                this.RaisePropertyChanged("SplitAnimationMode_Yes");
                this.RaisePropertyChanged("SplitAnimationMode_No");
                this.RaisePropertyChanged("SplitAnimationMode_AlwaysAskMe");
            }
        }
    }

    public ReplacingAnimationMode2 ReplacingAnimationMode
    {
        get
        {
            return replacingAnimationMode;
        }
        set
        {
            if (replacingAnimationMode != value)
            {
                replacingAnimationMode = value;
                this.RaisePropertyChanged("ReplacingAnimationMode");
                // These names must match the flag properties below exactly, including their
                // capital N, or those bindings will not refresh.
                this.RaisePropertyChanged("ReplacingANimation_Yes");
                this.RaisePropertyChanged("ReplacingANimation_AlwaysAskMe");
            }
        }
    }

    /// <summary>
    /// Exactly one of these three flags is true for the three modes they test; for any other enum
    /// value, all three are false.
    /// </summary>
    public bool SplitAnimationMode_Yes => screenMode == SplitAnimationMode2.Always;

    public bool SplitAnimationMode_No => screenMode == SplitAnimationMode2.Never;

    public bool SplitAnimationMode_AlwaysAskMe => screenMode == SplitAnimationMode2.AlwaysAskMe;

    public bool ReplacingANimation_Yes => replacingAnimationMode == ReplacingAnimationMode2.Always;

    public bool ReplacingANimation_AlwaysAskMe => replacingAnimationMode == ReplacingAnimationMode2.AlwaysAskMe;

    public TimelinePlayer Player
    {
        get
        {
            return player;
        }
        set
        {
            // Re-assigning the same player returns early, so it is not deactivated and activated
            // again.
            if (player == value)
            {
                return;
            }
            if (player != null)
            {
                // The outgoing player is deactivated before the field changes, so at most one
                // player is active through this property at a time.
                player.Deactivate();
            }
            player = value;
            if (player != null)
            {
                player.Activate();
                // A newly set player takes the current GlobalRepeat value; changing GlobalRepeat
                // afterwards does not touch the player in this setter.
                player.Repeat = GlobalRepeat;
            }
            // Listeners of the show and scene properties are told too, because those values are
            // derived from the current player.
            this.RaisePropertyChanged("Player");
            this.RaisePropertyChanged("SelectedPlayerShow");
            this.RaisePropertyChanged("SelectedPlayerShowWithOff");
            this.RaisePropertyChanged("SelectedSceneWithOff");
        }
    }

    public ScenePreview SelectedPlayerShow
    {
        get
        {
            if (Player != null)
            {
                return Player.Show;
            }
            return null;
        }
    }

    /// <summary>
    /// Three cases apply: with no player but a scene selected, this returns null so no entry shows;
    /// with neither, it returns the shared Off option; with a player, it returns the player's show.
    /// </summary>
    public ScenePreview SelectedPlayerShowWithOff
    {
        get
        {
            if (Player == null && SelectedScene != null)
            {
                return null;
            }
            if (Player == null)
            {
                return OffOption.GetInstance();
            }
            return Player.Show;
        }
    }

    public bool GlobalRepeat
    {
        get
        {
            return globalRepeat;
        }
        set
        {
            if (globalRepeat != value)
            {
                globalRepeat = value;
                this.RaisePropertyChanged("GlobalRepeat");
                this.RaisePropertyChanged("GlobalRepeatReadonly");
                this.RaisePropertyChanged("IsGlobalRepeatDisabled");
            }
        }
    }

    public bool IsGlobalRepeatDisabled => !globalRepeat;

    public bool GlobalRepeatReadonly => GlobalRepeat;

    /// <summary>
    /// Clears every selection back to "nothing selected", which is -1 for indices and the empty or
    /// unassigned key for addresses.
    /// </summary>
    public void ResetSelection()
    {
        // Clearing the player first deactivates it through the Player setter before the selection
        // it plays from is dropped.
        Player = null;
        // The scene and event un-selection calls run before the indices are reset, because they
        // are guarded by the old bank and show indices.
        if (SelBankIndex != -1)
        {
            SelectScene(null, false);
        }
        if (SelShowIndex != -1 && MainWindow != null)
        {
            MainWindow.MainWindowModel.UnselectAllEvents();
        }
        SelBankIndex = -1;
        SelShowIndex = -1;
        SelDMXItemIndex = -1;
        SelMEOutputStripAddr = GridCell.CreateEmpty();
        SelMappingIndex = -1;
        SelAnimPointIndex = -1;
        SelAnimFrameAddr = StripFrameKey.Unassigned;
        SelLibGroupIndex = -1;
        ActiveControlType = null;
        SelVideoElementIndex = -1;
        ClearMeOutputIndexes();
        HighlightedScene = null;
        SelExampleListItemIndex = -1;
    }

    // The name WorkspaceImporter gives it, at the same step of a load as WorkspaceLoader's.
    public void CloseEditors() => ResetSelection();
    /// <summary>
    /// The bool argument is ignored; both true and false perform the full reset.
    /// </summary>
    public void ClearSelection(bool clear) => ResetSelection();

    public LSSWindow LastOpenedWindow
    {
        get
        {
            // The list is used as a stack, so the last entry is the most recently registered
            // window, which is the top-most one.
            if (openedWindows.Count == 0)
            {
                return null;
            }
            return openedWindows[openedWindows.Count - 1];
        }
    }

    public LSSWindow LSVWindow => LastOpenedWindow;

    public TimelineUC hvs(Timeline timeline) => GetMainWindowTimeline(timeline);

    // The main window's name for clearing the selection before a workspace is started or left.
    public void hzc() => ResetSelection();

    /// <summary>
    /// Puts the path first in the recent workspace files (at most 20 are kept, as AppPaths
    /// keeps them when a workspace is opened).
    /// </summary>
    public void RememberRecentWorkspaceFile(string path) => PutFirstOfRecent(Paths.RecentWorkspaceFiles, path);

    /// <summary>
    /// Removing the path before inserting it keeps the list free of duplicates. For example,
    /// re-opening the 5th entry moves it to the front and leaves the count unchanged, while a new
    /// path added to a full list of 20 makes 21, and the oldest entry is dropped.
    /// </summary>
    private static void PutFirstOfRecent(System.Collections.Generic.IList<string> recent, string path)
    {
        recent.Remove(path);
        recent.Insert(0, path);
        while (recent.Count > 20)
            recent.RemoveAt(recent.Count - 1);
    }

    /// <summary>
    /// Only the first matching entry is removed, and nothing happens if the path is not in the
    /// list.
    /// </summary>
    public void RemoveFromRecentWorkspaceFiles(string path) => Paths.RecentWorkspaceFiles.Remove(path);

    /// <summary>
    /// Whether closing a scene's window checks the edited scene against the scenes the workspace
    /// file saves (ScenesForFile) and reports it saved when it differs.
    /// </summary>
    public bool PromptOnSceneChange { get; set; } = true;

    /// <summary>
    /// The scenes as the workspace file saves them: the workspace's scene banks.
    /// </summary>
    public SceneBankStore ScenesForFile => WEBanks;

    /// <summary>
    /// Starts empty with each view model and is filled only through
    /// AddRecentStripSceneAnimationFile.
    /// </summary>
    private readonly System.Collections.Generic.List<string> recentStripSceneAnimationFiles = new();

    /// <summary>
    /// Puts the path first in the recent strip-scene animation (.ptscene) files, at most 20 kept, as
    /// the recent workspace files are.
    /// </summary>
    public void AddRecentStripSceneAnimationFile(string path) => PutFirstOfRecent(recentStripSceneAnimationFiles, path);

    /// <summary>
    /// Queues the load of a workspace file by its extension: a .ls4 through WorkspaceImporter, a
    /// .ls2 through ImportWorkspaceTask, a bundle through WorkspacePackageImporter; false for any
    /// other file.
    /// </summary>
    public bool OpenWorkspaceFile(string path)
    {
        // GetExtension keeps the leading dot, and lowercasing makes ".LS4" match ".ls4". A path
        // with no extension yields an empty string and falls through to false.
        string extension = System.IO.Path.GetExtension(path).ToLowerInvariant();
        if (extension == ".ls2")
            AppController.TaskMachine.Add(new ImportWorkspaceTask(path));
        else if (extension == ".lss4bundle")
            AppController.TaskMachine.Add(new WorkspacePackageImporter(path));
        else if (extension == ".ls4")
            AppController.TaskMachine.Add(new WorkspaceImporter(path, false));
        else
            return false;
        // True means the load was queued on the task machine, not that it has finished or
        // succeeded.
        return true;
    }

    // The native Open Recent menu loads a workspace through LLazyWESettingsAsync.LoadWorkspaceAsync:
    // the file is queued by its extension (OpenWorkspaceFile), false for a file of another kind.
    public MainViewModel LLazyWESettingsAsync => this;

    /// <summary>
    /// Wraps the synchronous result in a completed task; the actual load runs later on the task
    /// machine.
    /// </summary>
    public System.Threading.Tasks.Task<bool> LoadWorkspaceAsync(string path) => System.Threading.Tasks.Task.FromResult(OpenWorkspaceFile(path));

    public LSSWindow PrevLastOpenedWindow
    {
        get
        {
            // Returns the window just under the top, or null while fewer than two windows are
            // open.
            if (2 > openedWindows.Count)
            {
                return null;
            }
            return openedWindows[openedWindows.Count - 2];
        }
    }

    public LSS.GUI.MainWindow.MainWindow MainOpenedWindow
    {
        get
        {
            if (openedWindows.Count == 0)
            {
                return null;
            }
            // Index 0 is taken to be the main window; the cast is unchecked, so the first
            // registered window must be a MainWindow.
            return (LSS.GUI.MainWindow.MainWindow)openedWindows[0];
        }
    }

    public ShellView LastOpenedShellView
    {
        get
        {
            if (openedShellViews.Count == 0)
            {
                return null;
            }
            return openedShellViews[openedShellViews.Count - 1];
        }
    }

    public ShellView PrevLastOpenedShellView
    {
        get
        {
            if (2 > openedShellViews.Count)
            {
                return null;
            }
            return openedShellViews[openedShellViews.Count - 2];
        }
    }

    public MainView MainOpenedNewWindow
    {
        get
        {
            if (openedShellViews.Count == 0)
            {
                return null;
            }
            // Unlike MainOpenedWindow, this uses "as", so it returns null when the first shell
            // view is not a MainView.
            return openedShellViews[0] as MainView;
        }
    }

    /// <summary>
    /// Gives the same result as MainOpenedNewWindow.
    /// </summary>
    public MainView MainShellView
    {
        get
        {
            if (openedShellViews.Count == 0)
            {
                return null;
            }
            return openedShellViews[0] as MainView;
        }
    }

    public void RegisterOpenedWindow(LSSWindow p_wnd)
    {
        // The window that was on top loses focus to the new one. Its floating dock windows are
        // also made non-hit-testable, so clicks cannot reach them while a dialog sits above.
        if (openedWindows.Count != 0)
        {
            LSSWindow lSSWindow = openedWindows[openedWindows.Count - 1];
            lSSWindow.OnUnactivateByOpeningDialogWindow();
            ParentDockWindow[] parentDockWindows = lSSWindow.ParentDockWindows;
            foreach (ParentDockWindow parentDockWindow in parentDockWindows)
            {
                if (parentDockWindow.IsFloating)
                {
                    ((InputElement)parentDockWindow.Content).IsHitTestVisible = false;
                }
            }
        }
        // The new window is pushed only after the previous top has been deactivated, so the
        // previous top is still found at the last index.
        openedWindows.Add(p_wnd);
        if (RenderingContext != null)
        {
            // The busy flag follows the top window: it is true only while the main window itself
            // is on top, and false under a dialog.
            RenderingContext.SetBusy(p_wnd is LSS.GUI.MainWindow.MainWindow);
        }
    }

    public void UnregisterOpenedWindow(LSSWindow p_window)
    {
        // Removing a window that is not in the list changes nothing. The steps below still run
        // against the current top.
        openedWindows.Remove(p_window);
        if (LastOpenedWindow != null)
        {
            RenderingContext.SetBusy(LastOpenedWindow is LSS.GUI.MainWindow.MainWindow);
        }
        // This mirrors RegisterOpenedWindow: the window now on top is re-activated and its
        // floating dock windows accept input again.
        if (openedWindows.Count != 0)
        {
            LSSWindow lSSWindow = openedWindows[openedWindows.Count - 1];
            lSSWindow.OnActivateByClosingDialogWindow();
            ParentDockWindow[] parentDockWindows = lSSWindow.ParentDockWindows;
            foreach (ParentDockWindow parentDockWindow in parentDockWindows)
            {
                if (parentDockWindow.IsFloating)
                {
                    ((InputElement)parentDockWindow.Content).IsHitTestVisible = true;
                }
            }
        }
    }

    public void RegisterShellView(ShellView p_window)
    {
        openedShellViews.Add(p_window);
        // The newest shell view becomes the active one.
        activeShellView = p_window;
        if (RenderingContext != null)
        {
            RenderingContext.SetBusy(p_window is MainView);
        }
    }

    public void UnregisterShellView(ShellView p_window)
    {
        openedShellViews.Remove(p_window);
        if (LastOpenedWindow != null)
        {
            // The busy flag is recomputed from the shell view now on top. A null top counts as not
            // a MainView, giving false.
            RenderingContext.SetBusy(LastOpenedShellView is MainView);
        }
        if (LastOpenedShellView != null)
        {
            // When the last shell view is gone, activeShellView keeps its old value instead of
            // becoming null.
            activeShellView = LastOpenedShellView;
        }
    }

    public LSSWindow FindOpenedWindowOfType(Type p_type)
    {
        // Searches from the top of the stack down, so the most recently opened match wins. The
        // type must match exactly; subclasses do not count.
        for (int num = openedWindows.Count - 1; num >= 0; num--)
        {
            LSSWindow lSSWindow = openedWindows[num];
            if (lSSWindow.GetType() == p_type)
            {
                return lSSWindow;
            }
        }
        return null;
    }

    /// <summary>
    /// Builds an editor view for a command by naming convention. A command of type XCommand
    /// resolves to the class "XCommandUC" in CommandUC's namespace, which must have a constructor
    /// taking the command and the kind.
    /// </summary>
    public CommandUC CreateCommandView(CommandBase2 p_command, ActionKind p_kind)
    {
        string name = p_command.GetType().Name;
        string text = name + "UC";
        string text2 = typeof(CommandUC).Namespace;
        // Type.GetType with a name that is not assembly-qualified searches only the calling
        // assembly and the core library, so the view class must live in one of those.
        Type type = Type.GetType(text2 + "." + text);
        CommandUC result = null;
        try
        {
            // If no matching type exists, Type.GetType returns null and CreateInstance throws.
            // That exception and constructor failures are caught, and the method returns null. An
            // object that is not a CommandUC also gives null through "as".
            result = Activator.CreateInstance(type, p_command, p_kind) as CommandUC;
        }
        catch (Exception)
        {
            EZLogger.Info("");
        }
        return result;
    }

    // Names the controls views call for CreateCommandView.
    public CommandUC GetEditInfo(CommandBase2 command, ActionKind kind) => CreateCommandView(command, kind);
    /// <summary>
    /// Each of these names calls CreateCommandView with the same arguments and returns its result
    /// unchanged, including null when no view could be built.
    /// </summary>
    public CommandUC GetDesignationCommandUC(CommandBase2 command, ActionKind kind) => CreateCommandView(command, kind);
    public CommandUC GetMIDICommandViewUC(CommandBase2 command, ActionKind kind) => CreateCommandView(command, kind);
    public CommandUC GetViewForCommand(CommandBase2 command, ActionKind kind) => CreateCommandView(command, kind);
    public CommandUC GetUCForCommand(CommandBase2 command, ActionKind kind) => CreateCommandView(command, kind);
    public CommandUC LaunchGUIByCommand(CommandBase2 command, ActionKind kind) => CreateCommandView(command, kind);
    public CommandUC GetCommandUserControl(CommandBase2 command, ActionKind kind) => CreateCommandView(command, kind);
}
