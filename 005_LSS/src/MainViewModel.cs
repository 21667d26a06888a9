/*
 * Holds the program's shared state as a ReactiveUI view model: the host, paths, workspace,
 * library, open windows, per-timeline views and players, and the current selection, all created by
 * the constructor. Property setters skip unchanged values, then raise change notices for
 * themselves and for the derived read-only properties built on them. When top bar visibility
 * changes, the main window's context and dock widgets are notified as well. Many public members
 * are extra names that forward unchanged to one shared method. Static defaults, copied when an
 * instance is built, seed its settings, and the global alias makes ActionContext another name for
 * this class in every file of the project.
 */
global using ActionContext = MainViewModel;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Media;
using Avalonia.Collections;
using Avalonia.Controls.ApplicationLifetimes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers;
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.Timeline2;
using LSS.GUI.Others;
using LSS.GUI.Timelines;
using LSS.GUI.Tools;
using ReactiveUI;
using Color = FenbeRa.Performance.ColorRGBW;

public sealed partial class MainViewModel : ReactiveObject
{
    private ExecutionOrigin executionOrigin;
    private SoundPlayer soundPlayer;
    private Process externalSoundProcess;
    private bool mainWindowIsOpened = false;
    private readonly ApplicationHost appController;
    private string newAvailableVersion;
    private DateTime? newVersionReleaseDate;
    private DateTime? lastNewVersionWindowShownDate;
    private string currentFilePath;
    private AppPaths2 appInfo;
    private AppPaths appPaths;
    private Workspace2 workspace;
    private AnimationLibrary2 library;
    private LightAnimationState liveSettings;
    private VideoRenderWindowModel mainVideoRenderModel;
    private VideoRenderWindowModel secondaryVideoRenderModel;
    /// <summary>
    /// Open windows and shell views, created empty by the constructor; the AddOpened and
    /// RemoveOpened aliases forward to the register and unregister methods that change them.
    /// </summary>
    private List<LSSWindow> openedWindows;
    private List<ShellView> openedShellViews;
    private ProgressBar progressBar;
    private PreviewRenderer2 previewRenderer;
    private LSS.GUI.MainWindow.MainWindow mainWindow;
    private LSS.GUI.NewDesign.MainWindow.MainView newMainWindow;
    private LSS.GUI.NewDesign.Shell.ShellWindow newShellWindow;
    private ShellView activeShellView;
    private TimelinePlayer player;
    private bool globalRepeat;
    /// <summary>
    /// Selections are AvaloniaLists, which raise collection-change events for bound views; they are
    /// created once in the constructor and no member in this file replaces them.
    /// </summary>
    private AvaloniaList<BezierPointRef> selectedSegments;
    private AvaloniaList<int> selectedIndices;
    private int frameIndex;
    private int frameCount;
    private Scene lastSelectedScene;
    private int selShowIndex;
    private StripFrameKey cueMode;
    private int cueIndex;
    private Type activeControlType;
    private IClassicDesktopStyleApplicationLifetime desktopLifetime;
    private bool isLifetimeAttached;
    private int selLibGroupIndex;
    private Scene playhead;
    private Scene highlightedScene;
    private CommandBase2 commandForEdit;
    private bool isDirty;
    private AvaloniaList<int> selectedStrips;
    private int gridColumns;
    private int gridRows;
    private int gridCellSize;
    private AvaloniaList<int> gridSelection;
    private GridCell playbackController;
    private Color activeColor;
    private bool editMode;
    private bool useNewDesign;
    private bool mainTopBarsVisible;
    private bool showsGrid;
    private bool isTimelineSyncing;
    private int outputWidth;
    private int outputHeight;
    private int selGridIndex;
    private bool isGridSelection;
    private bool isRecording;
    private bool isEnabledMusicPreview;
    private int musicPlaybackLatencyMs;
    private bool workspaceLoading;
    private bool isRenderPaused;
    private int lastRenderedFrame;
    /// <summary>
    /// Plain public fields, so writes to them raise no property-change notice and bindings are not
    /// refreshed.
    /// </summary>
    public bool IsCapturing;
    public bool IsLooping;
    public Color EffectForegroundValue;
    public Color EffectBackgroundValue;
    public Color BorderColor;
    public Color FillColor;
    private int columnIndex;
    private int rowIndex;
    private int stripIndex;
    private bool isSnapEnabled;
    private int mcpPort;
    private McpBindMode2 mcpBindMode;
    private string mcpToken;
    private bool isSceneDirty;
    private bool isSceneLocked;
    private bool isSceneSelected;
    private int sceneIndex;
    private ChannelSlot3 outputRouter;
    private ArtNetDevStripPath artNetStripPath;
    private SplitAnimationMode2 screenMode;
    private ReplacingAnimationMode2 replacingAnimationMode;
    private bool detectExceptionFlag;
    private bool debugTimingFlag;
    private AvaloniaList<IGTextFontFamily> fontFamilies;
    /// <summary>
    /// One Timeline can have a legacy view, a new design view and a player at the same time, each
    /// kept in its own map under that same key.
    /// </summary>
    private Dictionary<Timeline, TimelineUC> legacyTimelineViews;
    private Dictionary<Timeline, TimelineUC2> newDesignTimelines;
    private Dictionary<Timeline, TimelinePlayer> timelinePlayers;

    /// <summary>
    /// Static, so the flag is shared by every instance; it starts true, and ResetWorkspace sets it
    /// to false.
    /// </summary>
    private static bool isStartupComplete = true;

    /// <summary>
    /// Public mutable statics shared by all instances; changing one affects every reader from then
    /// on.
    /// </summary>
    public static bool ShowGuides = true;
    public static bool ShowRulers = true;
    public static bool EnableDebugOverlay = false;
    public static bool EnableAutoSave = true;
    /// <summary>
    /// Only DefaultAccentColor is copied into an instance, as activeColor in the constructor;
    /// replacing it later changes new instances, not existing ones.
    /// </summary>
    public static Color DefaultAccentColor = new Color("#0476b2");
    public static Color DefaultDarkColor = new Color("#024B69");
    public static Color DefaultHighlightColor = new Color("#D884D8");
    public static Color DefaultSelectionColor = new Color(50, 220, 0, 0, 160);
    // The preview size (FirstPixel, LastPixel) and rate (Repeat) the .ls2 import leaves the
    // rendering machine with, where the .ls4 loader sets the preview's size and rate: the default
    // preview (a size of 0 gives the strip renderer an empty bitmap, which it cannot draw).
    public static int MinRenderingTime => DefaultPreviewSize;
    /// <summary>
    /// Both aliases are expression-bodied, so every read follows the current value rather than a
    /// copy: with the defaults, MinRenderingTime gives 300 and MinOneScene gives
    /// DefaultPreviewRate's 30.
    /// </summary>
    public static int MinOneScene => DefaultPreviewFps;
    /// <summary>
    /// Copied into columnIndex by the constructor, so a later change does not reach an existing
    /// instance.
    /// </summary>
    public static int DefaultFrameRate = 30;
    public static int DefaultTimelineLength = 300;
    public static int DefaultPreviewRate = 30;
    public static bool AllowGridSnap = true;
    public static bool AllowMultiSelect = false;
    public static bool ShowStatusBar = true;
    public static bool ShowHints = false;
    public static bool EnableAnimations = true;
    public static bool EnableSounds = false;
    /// <summary>
    /// Holds the default value of its type until assigned; the constructor copies it into
    /// screenMode, and DefaultViewMode into replacingAnimationMode.
    /// </summary>
    public static SplitAnimationMode2 DefaultScreenMode = default;
    public static ReplacingAnimationMode2 DefaultViewMode = default;

    /// <summary>
    /// Runs three setup steps on objects the constructor already created: application info
    /// defaults, then paths, then the workspace's elements.
    /// </summary>
    public void InitializeServices()
    {
        appInfo.InitializeDefaults();
        appPaths.Init();
        workspace.InitializeElements();
    }

    /// <summary>
    /// Clears the startup flag before anything is torn down, so code that checks GetStartupComplete
    /// during teardown sees it as not complete. Sounds and timeline players are stopped before the
    /// workspace's elements are shut down.
    /// </summary>
    public void ResetWorkspace()
    {
        SetStartupComplete(false);
        StopAllSounds();
        ClearTimelinePlayers();
        workspace.ShutdownElements();
    }

    /// <summary>
    /// Reads the static flag, so the answer is the same for every instance.
    /// </summary>
    public static bool GetStartupComplete()
    {
        return isStartupComplete;
    }

    public static void SetStartupComplete(bool complete)
    {
        isStartupComplete = complete;
    }

    /// <summary>
    /// The program's state, made once by ApplicationHost (its host): the paths and settings, an
    /// empty workspace, the animation library and the live settings, with nothing selected (-1
    /// and the empty addresses, as ResetSelection leaves them) and the settings' defaults.
    /// </summary>
    public MainViewModel(ApplicationHost host)
    {
        // The host is kept as given; RenderingMachine and TextureServerManager read through it on
        // every access.
        appController = host;
        appInfo = new AppPaths2();
        appPaths = new AppPaths();
        workspace = new Workspace2();
        library = new AnimationLibrary2();
        liveSettings = new LightAnimationState();
        progressBar = new ProgressBar();
        previewRenderer = new PreviewRenderer2();
        mainVideoRenderModel = new VideoRenderWindowModel();
        secondaryVideoRenderModel = new VideoRenderWindowModel();
        openedWindows = new List<LSSWindow>();
        openedShellViews = new List<ShellView>();
        selectedSegments = new AvaloniaList<BezierPointRef>();
        selectedIndices = new AvaloniaList<int>();
        selectedStrips = new AvaloniaList<int>();
        gridSelection = new AvaloniaList<int>();
        fontFamilies = new AvaloniaList<IGTextFontFamily>();
        legacyTimelineViews = new Dictionary<Timeline, TimelineUC>();
        newDesignTimelines = new Dictionary<Timeline, TimelineUC2>();
        timelinePlayers = new Dictionary<Timeline, TimelinePlayer>();
        // -1 marks no frame, selection, grid size or output size yet.
        frameIndex = -1;
        frameCount = -1;
        selShowIndex = -1;
        selLibGroupIndex = -1;
        gridColumns = -1;
        gridRows = -1;
        gridCellSize = -1;
        outputWidth = -1;
        outputHeight = -1;
        selGridIndex = -1;
        sceneIndex = -1;
        cueIndex = -1;
        // Markers that mean nothing assigned, rather than a default of the type.
        cueMode = StripFrameKey.Unassigned;
        playbackController = GridCell.CreateEmpty();
        outputRouter = ChannelSlot3.Unassigned;
        // Static defaults are read once here; later changes to them do not reach this instance.
        mainTopBarsVisible = DefaultIsMainTopBarsVisible;
        editMode = DefaultEditMode;
        isEnabledMusicPreview = DefaultIsEnabledMusicPreview;
        screenMode = DefaultScreenMode;
        replacingAnimationMode = DefaultViewMode;
        // With the defaults, rowIndex becomes 300, stripIndex 30 (through DefaultPreviewRate) and
        // columnIndex 30.
        rowIndex = DefaultPreviewSize;
        stripIndex = DefaultPreviewFps;
        columnIndex = DefaultFrameRate;
        activeColor = DefaultAccentColor;
        // Empty strings rather than null, so string operations on these fields work before
        // anything is loaded.
        newAvailableVersion = "";
        currentFilePath = "";
        mcpToken = "";
    }

    /// <summary>
    /// Plain property with no change notice; bindings are not told when loading starts or ends.
    /// </summary>
    public bool IsWorkspaceLoading
    {
        get { return workspaceLoading; }
        set { workspaceLoading = value; }
    }

    /// <summary>
    /// The guard keeps equal writes from raising notices. Because EditModeReadonly, IsNotEditMode
    /// and the two top-bar-and-edit-mode combinations are computed from editMode, each of them is
    /// raised here too.
    /// </summary>
    public bool EditMode
    {
        get { return editMode; }
        set
        {
            if (editMode == value)
                return;
            editMode = value;
            this.RaisePropertyChanged(nameof(EditMode));
            this.RaisePropertyChanged(nameof(IsNotEditMode));
            this.RaisePropertyChanged(nameof(EditModeReadonly));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleOrTempShownAndIsEditMode));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleOrTempShownAndIsNotEditMode));
        }
    }

    /// <summary>
    /// Same value as EditMode, with no setter.
    /// </summary>
    public bool EditModeReadonly => editMode;

    public bool IsNotEditMode => !editMode;

    /// <summary>
    /// Same equality guard as EditMode; the setter raises only UseNewDesign itself.
    /// </summary>
    public bool UseNewDesign
    {
        get { return useNewDesign; }
        set
        {
            if (useNewDesign == value)
                return;
            useNewDesign = value;
            this.RaisePropertyChanged(nameof(UseNewDesign));
        }
    }

    public bool UseNewDesignReadonly => useNewDesign;

    /// <summary>
    /// The guard skips equal writes. Every derived top bar property in this class is raised, since
    /// each reads mainTopBarsVisible directly or through IsMainTopBarsVisible.
    /// </summary>
    public bool IsMainTopBarsVisible
    {
        get { return mainTopBarsVisible; }
        set
        {
            if (mainTopBarsVisible == value)
                return;
            mainTopBarsVisible = value;
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisible));
            this.RaisePropertyChanged(nameof(IsMainTopBarsHidden));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleReadonly));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleOrFullscreen));
            this.RaisePropertyChanged(nameof(IsMainTopBarsHiddenAndFullscreen));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleOrTempShown));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleOrTempShownAndIsEditMode));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleOrTempShownAndIsNotEditMode));
            // Runs only when a main window with a context exists; otherwise only this model's
            // notices go out.
            if (MainWindow != null && MainWindow.WindowContext != null)
            {
                // Showing or hiding the bars also ends any temporary showing of the top panel,
                // before the panel height and dock title bars are refreshed.
                MainWindow.WindowContext.IsTemporaryShownTopPanel = false;
                MainWindow.WindowContext.RaisePropertyChanged(nameof(MainWindow.WindowContext.TopPanelHeight));
                MainWindow.WindowContext.RaisePropertyChanged("IsMainTopBarsVisible");
                List<ParentDockWindow> dockWidgets = MainWindow.GetAllDockWidgets();
                foreach (ParentDockWindow dockWidget in dockWidgets)
                {
                    dockWidget.RaiseIsTitleBarVisibleProperty();
                }
            }
        }
    }

    public bool IsMainTopBarsVisibleReadonly => mainTopBarsVisible;

    public bool IsMainTopBarsHidden => !IsMainTopBarsVisible;

    /// <summary>
    /// With no main window or context, fullscreen counts as false. For example, bars hidden and
    /// fullscreen on gives this property true and IsMainTopBarsHiddenAndFullscreen true.
    /// </summary>
    public bool IsMainTopBarsVisibleOrFullscreen =>
        IsMainTopBarsVisible || (MainWindow?.WindowContext?.IsFullScreen ?? false);

    public bool IsMainTopBarsHiddenAndFullscreen =>
        !IsMainTopBarsVisible && (MainWindow?.WindowContext?.IsFullScreen ?? false);

    /// <summary>
    /// With no window context, temporary showing counts as false, so the result is just
    /// IsMainTopBarsVisible.
    /// </summary>
    public bool IsMainTopBarsVisibleOrTempShown =>
        IsMainTopBarsVisible || (MainWindow?.WindowContext?.IsTemporaryShownTopPanel ?? false);

    /// <summary>
    /// EditMode's setter raises this property and the next one, since both also depend on edit
    /// mode.
    /// </summary>
    public bool IsMainTopBarsVisibleOrTempShownAndIsEditMode =>
        IsMainTopBarsVisibleOrTempShown && EditMode;

    public bool IsMainTopBarsVisibleOrTempShownAndIsNotEditMode =>
        IsMainTopBarsVisibleOrTempShown && !EditMode;

    /// <summary>
    /// With no last opened window or no context, the window counts as on the primary screen.
    /// </summary>
    public bool IsLastOpenedWindowOnPrimaryScreen =>
        LastOpenedWindow?.WindowContext?.IsOnPrimaryScreen ?? true;

    /// <summary>
    /// Only code in the same assembly can set it, and setting it raises no notice.
    /// </summary>
    public ExecutionOrigin ExecutionOrigin
    {
        get { return executionOrigin; }
        internal set { executionOrigin = value; }
    }

    /// <summary>
    /// ShowsTimeline is the inverse of ShowsGrid, so the two are raised together with
    /// ShowsGridReadonly.
    /// </summary>
    public bool ShowsGrid
    {
        get { return showsGrid; }
        set
        {
            if (showsGrid == value)
                return;
            showsGrid = value;
            this.RaisePropertyChanged(nameof(ShowsGrid));
            this.RaisePropertyChanged(nameof(ShowsTimeline));
            this.RaisePropertyChanged(nameof(ShowsGridReadonly));
        }
    }

    public bool ShowsTimeline => !showsGrid;

    public bool ShowsGridReadonly => showsGrid;

    /// <summary>
    /// These two plain properties hold the sound objects with no change notice.
    /// </summary>
    public SoundPlayer SoundPlayer
    {
        get { return soundPlayer; }
        set { soundPlayer = value; }
    }

    public Process ExternalSoundProcess
    {
        get { return externalSoundProcess; }
        set { externalSoundProcess = value; }
    }

    /// <summary>
    /// These three return the fields the constructor created.
    /// </summary>
    public AppPaths2 Info => appInfo;

    public AppPaths Paths => appPaths;

    public Workspace2 Workspace => workspace;

    // The workspace's modules, as Workspace2 names them.
    public ControlRegistry WEControls => workspace.WEControls;
    public LedStripCollection WEStrips => workspace.WEStrips;
    public GridCollection WEGrids => workspace.WEGrids;
    public SceneBankStore WEBanks => workspace.WEBanks;
    public ExampleCatalog WEExamples => workspace.WEExamples;
    public LSS.Data.WEShows WEShows => workspace.WEShows;
    public ViewLayoutSettings WESettings => workspace.WESettings;
    public LSS.Data.WESelectionGroups WESelectionGroups => workspace.WESelectionGroups;
    public ArtNetController WEArtNet => workspace.WEArtNet;
    public SdCardSource WESDCards => workspace.WESDCards;
    public NetMappingManager WEMapping => workspace.WEMapping;
    public ViewPreviewSettings WEViews => workspace.WEViews;
    public StartupCommandList WEStartupCommands => workspace.WEStartupCommands;
    public SingletonRegistry WESingletons => workspace.WESingletons;
    public LayersViewModel WELayers => workspace.WELayers;
    // The banks as MainWindow.5 asks for them before closing a workspace (none, or one empty bank,
    // needs no save prompt).
    public Avalonia.Collections.AvaloniaList<SceneBank> WELSSBanks => workspace.WEBanks.Banks;
    // The version saved as LSSVersion (SaveWorkspaceAction.2, ShowExporter) is Info.ProductVersion.
    public string LSSVersion => appInfo.ProductVersion;
    // The callers' names for FindOpenedWindowOfType (the opened window of exactly that type).
    public LSSWindow SwGetDockWindow(Type type) => FindOpenedWindowOfType(type);
    /// <summary>
    /// Same lookup as SwGetDockWindow.
    /// </summary>
    public LSSWindow GetWindow(Type type) => FindOpenedWindowOfType(type);

    // The callers' names for the timeline views and players kept by Timeline (legacy TimelineUC,
    // new design TimelineUC2, TimelinePlayer).
    public TimelineUC GetTimelineUCByTimeline(Timeline timeline) => GetMainWindowTimeline(timeline);
    public TimelineUC GetTimelineUC(Timeline timeline) => GetMainWindowTimeline(timeline);
    public TimelineUC GetTimelineControl(Timeline timeline) => GetMainWindowTimeline(timeline);
    public TimelineUC TimelineWindowFromTimeline(Timeline timeline) => GetMainWindowTimeline(timeline);
    public TimelineUC2 GetTimelineUC2(Timeline timeline) => GetNewDesignTimeline(timeline);
    public TimelineUC2 GetTimelineUCNewByTimeline(Timeline timeline) => GetNewDesignTimeline(timeline);
    public TimelineUC2 FindTimelineUC(Timeline timeline) => GetNewDesignTimeline(timeline);
    public TimelinePlayer GetTimelinePlayerByTimeline(Timeline timeline) => GetTimelinePlayer(timeline);
    public TimelinePlayer GetPlayer(Timeline timeline) => GetTimelinePlayer(timeline);
    // InsertShowAction.2 and the .ls2 importer (ImportWorkspaceTask) add and drop a show's player
    // where InsertShowAction and WorkspaceLoader call AddTimelinePlayer/RemoveTimelinePlayer, and
    // stop sounds and players before loading as StopPlayback and StopOutputs.
    public void AddTimeline(Timeline timeline) => AddTimelinePlayer(timeline);
    public void PrepareTimeline(Timeline timeline) => AddTimelinePlayer(timeline);
    public void RemoveTimeline(Timeline timeline) => RemoveTimelinePlayer(timeline);
    /// <summary>
    /// Together, StopPlayback and StopOutputs run the stopping steps of ResetWorkspace without
    /// clearing the startup flag or shutting down the workspace.
    /// </summary>
    public void StopPlayback() => StopAllSounds();
    public void StopOutputs() => ClearTimelinePlayers();
    // The command views address the command they edit for a CommandRequest under these names,
    // where ActivateDemoUC does the same with LocateCommand for a ChangePropertyAction.
    public ControlSlot GetMinfo(CommandBase2 command) => LocateCommand(command);
    /// <summary>
    /// Each of these names forwards the command unchanged to LocateCommand.
    /// </summary>
    public ControlSlot GetIndex(CommandBase2 command) => LocateCommand(command);
    public ControlSlot GetItemContext(CommandBase2 command) => LocateCommand(command);
    public ControlSlot GetCommandData(CommandBase2 command) => LocateCommand(command);
    public ControlSlot GetOSClientCommandFromCommand(CommandBase2 command) => LocateCommand(command);
    // The scene and startup command rows build their editor under these names (CreateCommandView).
    public LSS.GUI.Commands.CommandUC CreateSceneCommandUC(CommandBase2 command, ActionKind kind) => CreateCommandView(command, kind);
    public LSS.GUI.Commands.CommandUC CreateUC(CommandBase2 command, ActionKind kind) => CreateCommandView(command, kind);
    // ChangeStripSceneAnimAction reads the animation of its ChannelKey as GetStripAnimation.
    public LSS.Data.Scenes.StripScene.StripAnimation GetStripAnimation(ChannelKey key) => GetAnimation(key);

    public AnimationLibrary2 Library => library;

    public LightAnimationState LiveSettings => liveSettings;

    /// <summary>
    /// Read through the host each time, so it follows whatever machine the host holds now;
    /// RenderingContext reads through it in turn.
    /// </summary>
    public RenderTask RenderingMachine => AppController.RenderingMachine;

    public SessionState RenderingContext => RenderingMachine.Context;
    public TextureServerManager TextureServerManager => AppController.TextureServerManager;

    public PreviewRenderer2 PreviewRenderer
    {
        get { return previewRenderer; }
    }

    /// <summary>
    /// Setting the same window raises nothing. Otherwise the fullscreen and temporary-shown
    /// properties are raised, because they read through MainWindow.
    /// </summary>
    public LSS.GUI.MainWindow.MainWindow MainWindow
    {
        get => mainWindow;
        set
        {
            if (mainWindow == value)
                return;
            mainWindow = value;
            this.RaisePropertyChanged(nameof(MainWindow));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleOrFullscreen));
            this.RaisePropertyChanged(nameof(IsMainTopBarsHiddenAndFullscreen));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleOrTempShown));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleOrTempShownAndIsEditMode));
            this.RaisePropertyChanged(nameof(IsMainTopBarsVisibleOrTempShownAndIsNotEditMode));
            // Uses the new window, so setting null skips the context notice.
            MainWindow?.WindowContext?.RaisePropertyChanged(nameof(MainWindow.WindowContext.TopPanelHeight));
        }
    }
    /// <summary>
    /// These two setters raise only their own property.
    /// </summary>
    public LSS.GUI.NewDesign.MainWindow.MainView NewMainWindow
    {
        get { return newMainWindow; }
        set
        {
            if (newMainWindow == value)
                return;

            newMainWindow = value;
            this.RaisePropertyChanged(nameof(NewMainWindow));
        }
    }

    public LSS.GUI.NewDesign.Shell.ShellWindow NewShellWindow
    {
        get { return newShellWindow; }
        set
        {
            if (newShellWindow == value)
                return;

            newShellWindow = value;
            this.RaisePropertyChanged(nameof(NewShellWindow));
        }
    }

    /// <summary>
    /// Plain flag with no change notice.
    /// </summary>
    public bool MainWindowIsOpened
    {
        get { return mainWindowIsOpened; }
        set { mainWindowIsOpened = value; }
    }

    public ProgressBar ProgressBar
    {
        get { return progressBar; }
    }

    public ApplicationHost AppController => appController;
    /// <summary>
    /// The same dictionary that AddTimelinePlayer and RemoveTimelinePlayer change, exposed through
    /// a read-only interface, so readers see later changes.
    /// </summary>
    public IReadOnlyDictionary<Timeline, TimelinePlayer> TimelinePlayers => timelinePlayers;
    /// <summary>
    /// The `as` cast gives null when the registry returns nothing or an object of another type.
    /// </summary>
    public VideoColorBalanceEffect VideoColorBalances => WESingletons.GetSingleton(typeof(VideoColorBalanceEffect)) as VideoColorBalanceEffect;

    #region CustomColors
    /// <summary>
    /// Replacing the whole list through the setter raises no notice; changes to the items still
    /// raise the list's own collection events.
    /// </summary>
    AvaloniaList<Color> customColors = new AvaloniaList<Color>();

    public AvaloniaList<Color> CustomColors
    {
        get { return customColors; }
        set { customColors = value; }
    }
    #endregion CustomColors

    bool topPanelForMainWindowShown = false;

    public bool IsTopPanelForMainWindowShown
    {
        get { return topPanelForMainWindowShown; }
        // RaiseAndSetIfChanged stores the value and raises a notice only when it differs; the four
        // panel flags are independent and all start false.
        set { this.RaiseAndSetIfChanged(ref topPanelForMainWindowShown, value); }
    }

    bool topPanelForMappingWindowShown = false;

    public bool IsTopPanelForMappingWindowShown
    {
        get { return topPanelForMappingWindowShown; }
        set { this.RaiseAndSetIfChanged(ref topPanelForMappingWindowShown, value); }
    }

    bool topPanelForStripSceneWindowShown = false;

    public bool IsTopPanelForStripSceneWindowShown
    {
        get { return topPanelForStripSceneWindowShown; }
        set { this.RaiseAndSetIfChanged(ref topPanelForStripSceneWindowShown, value); }
    }

    bool topPanelForVideoSceneWindowShown = false;

    public bool IsTopPanelForVideoSceneWindowShown
    {
        get { return topPanelForVideoSceneWindowShown; }
        set { this.RaiseAndSetIfChanged(ref topPanelForVideoSceneWindowShown, value); }
    }

    #region Names the ActionContext callers use (joined from src/ActionContext.cs)
    /// <summary>
    /// Copied into rowIndex by the constructor and read live by MinRenderingTime.
    /// </summary>
    public static int DefaultPreviewSize = 300;
    /// <summary>
    /// Expression-bodied, so it always returns the current DefaultPreviewRate.
    /// </summary>
    public static int DefaultPreviewFps => DefaultPreviewRate;
    /// <summary>
    /// These three are read by the constructor when an instance is built.
    /// </summary>
    public static bool DefaultIsMainTopBarsVisible = true;
    public static bool DefaultEditMode = false;
    public static bool DefaultIsEnabledMusicPreview = true;
    public static bool DefaultPrioritizeTopLayers = false;
    /// <summary>
    /// These forwarders keep the caller-side names and add nothing of their own.
    /// </summary>
    public void RaiseCurrentTimecodeChanged() => RaiseTimecodeChanged();
    public LSSWindow FindOpenedWindowByType(Type t) => FindOpenedWindowOfType(t);
    public void AddOpenedWindow(LSSWindow lssw) => RegisterOpenedWindow(lssw);
    public void RemoveOpenedWindow(LSSWindow lssw) => UnregisterOpenedWindow(lssw);
    public void AddOpenedShellView(ShellView view) => RegisterShellView(view);
    public void RemoveOpenedShellView(ShellView view) => UnregisterShellView(view);
    public TimelineUC GetMainTimelineControl(Timeline timeline) => GetMainWindowTimeline(timeline);
    public void AddMainTimelineControl(Timeline timeline, TimelineUC tcu) => AddMainWindowTimeline(timeline, tcu);
    public void RemoveMainTimelineControl(Timeline timeline) => RemoveMainWindowTimeline(timeline);
    public TimelineUC2 GetTimelineControl2(Timeline timeline) => GetNewDesignTimeline(timeline);
    public void AddTimelineControl2(Timeline timeline, TimelineUC2 tcu) => SetNewDesignTimeline(timeline, tcu);
    public void RemoveTimelineControl2(Timeline timeline) => RemoveNewDesignTimeline(timeline);
    /// <summary>
    /// Passes the list on unchanged to SetMeOutputIndexes.
    /// </summary>
    public void SetSelectedMeOutputs(IList<int> values) => SetMeOutputIndexes(values);
    #endregion
}
