/*
 * Holds the application-wide editing and UI state as one reactive object: static defaults, the
 * current selections (bank, scene, show, strips, segments, points, mapping outputs, DMX items,
 * library and example groups), the scene or command being edited, stacks of open windows and shell
 * views, and per-timeline players and timeline controls. Most setters store a backing field and
 * then raise change notifications for the property and for every derived property computed from
 * it, so bound views refresh their read-only mirrors and boolean flags. Derived getters resolve
 * the stored indexes against workspace collections on each read, and many treat -1 as nothing
 * selected. Command lookups translate between command objects and channel addresses by searching
 * startup commands, scene start and stop lists and the registered control sets in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Media;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Media;
using DynamicData;
using Microsoft.Win32;
using ReactiveUI;
using SkiaSharp;

using LSS.Data.Scenes.StripScene;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes.ImageGenerators.Helpers;
using LSS.GUI;
using LSS.GUI.Commands;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Timeline2;
using LSS.GUI.Others;
using LSS.GUI.StartupCommands;
using LSS.GUI.Timelines;
using LSS.GUI.Tools;

using FenbeRa.Bezier;
using FenbeRa.LEDNET3;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

public sealed partial class ActionContext : ReactiveObject
{
	public static bool useDarkTheme = true;
	public static bool useLightTheme = true;

	/// <summary>
	/// Static and not readonly, so these shared defaults are built once when the type is
	/// initialized and any code can replace them for every later reader.
	/// </summary>
	public static ColorRGBW defaultBlueColor = new ColorRGBW("#0476b2");
	public static ColorRGBW defaultDarkBlueColor = new ColorRGBW("#024B69");
	public static ColorRGBW defaultPinkColor = new ColorRGBW("#D884D8");

	/// <summary>
	/// Built from numeric components through the ColorRGBW constructor rather than parsed from a
	/// hex string like the colours above.
	/// </summary>
	public static ColorRGBW defaultHighlightColor = new ColorRGBW((byte)50, (byte)220,
		0, 0, 160);

	/// <summary>
	/// Static defaults; the current values live separately in instance fields such as outputFps,
	/// videoPreviewSizeIndex and videoPreviewFPS behind their notifying properties.
	/// </summary>
	public static int defaultFps = 30;
	public static int DefaultPreviewSize = 300;
	public static int DefaultPreviewFps = 30;

	public static bool DefaultIsMainTopBarsVisible = true;
	public static bool DefaultUseNewDesign = false;
	public static bool DefaultGlobalRepeat = true;
	public static bool DefaultEditMode = false;
	public static bool DefaultIsEnabledMusicPreview = true;
	public static bool DefaultPrioritizeTopLayers = false;

	/// <summary>
	/// Defaults for what happens when an animation is dropped onto another one; the current choices
	/// are held in splitMode and replacingMode.
	/// </summary>
	public static SplitMode defaultSplitAnimationMode = SplitMode.No;
	public static ReplaceMode defaultReplacingAnimationMode = ReplaceMode.Yes;

	/// <summary>
	/// Backing field for ExecutionOrigin; only code inside the assembly can set it, through the
	/// internal setter.
	/// </summary>
	private OriginKind executionOrigin;
	private Process externalSoundProcess;
	private bool mainWindowIsOpened;
	private readonly ApplicationController appController;
	private string newest_version;
	private DateTime? newest_releasedate;
	private DateTime? lastnewest_shownwindowdate;
	private string lastnewest_version;
	private AppSettings info;
	private AppPaths paths;
	private Workspace2 workspace;
	private AnimationLibrary2 library;
	private LightEffectSettings liveSettings;
	private VideoRenderWindowModel renderingSceneSettings;
	private VideoRenderWindowModel renderingShowSettings;
	private List<LSSWindow> lssWindows;
	private List<ShellView> lssNewWindows;
	private ProgressBar progressBar;
	private PreviewRendererBase previewRenderer;
	private LSS.GUI.MainWindow.MainWindow mainWindow;
	private LSS.GUI.NewDesign.MainWindow.MainView newMainWindow;
	private ShellWindow newShellWindow;
	private ShellView activeShellView;
	private TimelinePlayer player;
	/// <summary>
	/// Backing field for GlobalRepeat; its value is copied into each player at the moment that
	/// player becomes the active Player.
	/// </summary>
	private bool repeatAll;
	/// <summary>
	/// Selected grid cells; GetSelectedSegments reads Row as the index of an LED strip in
	/// WEStrips.LEDStrips and Column as the index of a segment inside that strip.
	/// </summary>
	private AvaloniaList<GridCell> selectedSegs;
	/// <summary>
	/// Indexes of points inside the one selected segment; GetSelectedBezierPoints and
	/// GetSelectedPixelPoints only use them when exactly one segment is selected.
	/// </summary>
	private AvaloniaList<int> selectedPoints;
	/// <summary>
	/// Index of the selected bank; -1 means none. SelectedScene and SelectScene resolve scenes
	/// through the selected bank, so the bank must be valid whenever a scene is selected.
	/// </summary>
	private int selectedBank;
	/// <summary>
	/// Position of the selected scene inside the selected bank, -1 for none; it is only written by
	/// SelectScene, which derives it with IndexOf.
	/// </summary>
	private int selectedScene;
	private SceneItem lastSelectedScene;
	private int selectedShow;
	private FrameAddress selAnimFrameAddr;
	private int selAnimPointIndex;
	private Type activeControlType;
	private IClassicDesktopStyleApplicationLifetime desktop;
	/// <summary>
	/// Set true whenever SelBankIndex changes and reset to false by SelectScene, so
	/// SelBankWasChanged reports a bank change that has not yet been followed by a scene selection.
	/// </summary>
	private bool bankIsSelected;
	private int selectedLibraryGroup;
	private SceneItem sceneForEdit;
	private SceneItem highlightedScene;
	private IEditCommand commandForEdit;
	/// <summary>
	/// A plain re-entrancy flag taken by TryEnterLock and cleared by ExitLock; it is an ordinary
	/// bool, not a Monitor or other synchronization primitive.
	/// </summary>
	private bool handleLoops;
	/// <summary>
	/// Positions in WEStrips.LEDStrips, not strip ids; GetSelectedStripIds converts them.
	/// SelectStrip, SelectStrips and ReplaceSelectedStrips keep duplicates out of this list.
	/// </summary>
	private AvaloniaList<int> selectedStrips;
	private int selectedMappingIndex;
	private int selectedDMXItemIndex;
	/// <summary>
	/// Positions in SelectedMapping.Ethernet.Outputs; SelectedMEOutput and
	/// SelMEOutputOrMEOutputStripAddr use only the first entry, SelectedMEOutputs uses all of them.
	/// </summary>
	private AvaloniaList<int> selectedMEOutput;
	/// <summary>
	/// StripAddress.GetZero() stands for no strip selected; every test in this class compares
	/// against that value rather than against null.
	/// </summary>
	private StripAddress selectedStripAddr;
	private ColorRGBW highlightOutputColor;
	private bool editMode;
	private bool useNewDesign;
	private bool isMainTopBarsVisible;
	private bool showGrid;
	private bool prioritizeTopLayers;
	private AvaloniaList<ColorRGBW> customColors;
	private int selectedSelectionGroup;
	private int selectedVideoElementIndex;
	private int selectedGridIndex;
	private bool isUsedGridInTimeline;
	private bool isEnabledMusicPreview;
	private int musicPlaybackLatencyMs;
	private bool isWorkspaceLoading;
	private bool isTopPanelForMainWindowShown;
	private bool isTopPanelForMappingWindowShown;
	private bool isTopPanelForStripSceneWindowShown;
	private bool isTopPanelForVideoSceneWindowShown;
	private bool isTopPanelForMultiSceneWindowShown;
	private int numberOfLEDs;

	/// <summary>
	/// These five are public fields, so writing them directly skips the change notifications that
	/// their matching properties raise.
	/// </summary>
	public bool displayScenePreviewInShow;
	public ColorRGBW effectForegroundColor;
	public ColorRGBW effectBackgroundColor;
	public ColorRGBW selectedEffectColor;
	public ColorRGBW waveColor;

	private int outputFps;
	/// <summary>
	/// Holds the value exposed as VideoPreviewSize and VideoPreviewSizeReadonly.
	/// </summary>
	private int videoPreviewSizeIndex;
	private int videoPreviewFPS;
	private int selectedIndex;
	/// <summary>
	/// IsAnyExampleGroupSelected treats FirstIndex == -1 as no group selected; WEExamples resolves
	/// the group and item from this location on each read.
	/// </summary>
	private ExampleLocation selectedGroupResult;
	private LSS.GUI.Mapping.ArtNetDevStripPath artNetDevStripPath;
	private SplitMode splitMode;
	private ReplaceMode replacingMode;
	private bool detectException;
	private bool debugPresenterTiming;
	private AvaloniaList<IGTextFontFamily> fonts;
	/// <summary>
	/// Timeline controls and players are kept per Timeline in these dictionaries; the Add methods
	/// use Dictionary.Add, so a second registration for the same timeline throws.
	/// </summary>
	private Dictionary<Timeline, LSS.GUI.MainWindow.TimelineUC> timeLineUcs;
	private Dictionary<Timeline, TimelineUC2> timeLineUcs2;
	private Dictionary<Timeline, TimelinePlayer> timelinePlayers;

	/// <summary>
	/// Resets settings to their defaults, reinitializes paths and then resets the workspace, in
	/// that order; unlike Shutdown it leaves sound playback and timeline players untouched.
	/// </summary>
	public void ShutdownAll()
	{
		this.info.ResetToDefaults();
		this.paths.InitPaths();
		this.workspace.ResetAll();
	}

	/// <summary>
	/// Stops sound first, then drops every timeline player, then unloads the workspace, so
	/// TimelinePlayers holds no entry keyed by a timeline of the unloaded workspace.
	/// </summary>
	public void Shutdown()
	{
		StopSound();
		ClearTimelinePlayers();
		this.workspace.Unload();
	}

	/// <summary>
	/// Plain flag without change notification; bindings will not see updates to it.
	/// </summary>
	public bool IsWorkspaceLoading
	{
		get => this.isWorkspaceLoading;
		set => this.isWorkspaceLoading = value;
	}

	/// <summary>
	/// Besides EditMode, notifies every property whose value is computed from editMode so that
	/// bound controls refresh together.
	/// </summary>
	public bool EditMode
	{
		get => this.editMode;
		set
		{
			// Returning on an equal value keeps a repeated assignment from raising five
			// notifications for nothing.
			if (this.editMode == value)
				return;

			this.editMode = value;
			this.RaisePropertyChanged("EditMode");

			this.RaisePropertyChanged("IsNotEditMode");

			this.RaisePropertyChanged("EditModeReadonly");

			this.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShownAndIsEditMode");
			this.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShownAndIsNotEditMode");
		}
	}

	/// <summary>
	/// Get-only mirrors of editMode, raised by the EditMode setter, for bindings that must not
	/// write back.
	/// </summary>
	public bool EditModeReadonly => this.editMode;
	public bool IsNotEditMode => !this.editMode;

	/// <summary>
	/// Allows switching between the main and the new design UI
	/// without restarting the application
	/// </summary>
	public bool UseNewDesign
	{
		get => this.useNewDesign;
		set
		{
			if (this.useNewDesign == value)
				return;
			this.useNewDesign = value;
			this.RaisePropertyChanged("UseNewDesign");
		}
	}

	public bool UseNewDesignReadonly => this.useNewDesign;

	/// <summary>
	/// To check if our (main) window TOP panel should be shown or not
	/// </summary>
	public bool IsMainTopBarsVisible
	{
		get => this.isMainTopBarsVisible;
		set
		{
			// Equal values return early, so the main window context below is touched only on a
			// real change.
			if (this.isMainTopBarsVisible == value)
				return;
			this.isMainTopBarsVisible = value;
			this.RaisePropertyChanged("IsMainTopBarsVisible");
			this.RaisePropertyChanged("IsMainTopBarsHidden");

			this.RaisePropertyChanged("IsMainTopBarsVisibleReadonly");
			this.RaisePropertyChanged("IsMainTopBarsVisibleOrFullscreen");
			this.RaisePropertyChanged("IsMainTopBarsHiddenAndFullscreen");
			this.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShown");
			this.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShownAndIsEditMode");
			this.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShownAndIsNotEditMode");

			// Without a main window or its context there is nothing more to refresh; the
			// notifications above have already been raised.
			if (MainWindow == null || MainWindow.WindowContext == null)
				return;

			// Switching the bars on or off cancels any temporarily shown top panel, and
			// TopPanelHeight is re-raised because it depends on both states.
			MainWindow.WindowContext.IsTemporaryShownTopPanel = false;
			MainWindow.WindowContext.RaisePropertyChanged("TopPanelHeight");
			MainWindow.WindowContext.RaisePropertyChanged("IsMainTopBarsVisible");

			// Each dock widget re-evaluates its own title bar visibility, which depends on whether
			// the main top bars are shown.
			List<ParentDockWindow> windows = MainWindow.GetAllDockWidgets();

			foreach (ParentDockWindow window in windows)
				window.RaiseIsTitleBarVisibleProperty();

		}
	}

	public bool IsMainTopBarsVisibleReadonly => this.isMainTopBarsVisible;

	/// <summary>
	/// Negation of IsMainTopBarsVisible actually
	/// </summary>
	public bool IsMainTopBarsHidden => !IsMainTopBarsVisible;

	/// <summary>
	/// True when the bars are visible; otherwise falls back to the main window's full screen state,
	/// and is false when no main window or context exists yet.
	/// </summary>
	public bool IsMainTopBarsVisibleOrFullscreen
	{
		get
		{
			if (IsMainTopBarsVisible)
				return true;

			if (MainWindow == null)
				return false;

			if (this.MainWindow.WindowContext == null)
				return false;

			return this.MainWindow.WindowContext.IsFullScreen;
		}
	}

	/// <summary>
	/// True only when the bars are hidden and the main window is in full screen; false whenever the
	/// main window or its context is missing.
	/// </summary>
	public bool IsMainTopBarsHiddenAndFullscreen
	{
		get
		{
			if (IsMainTopBarsVisible)
				return false;

			if (MainWindow == null)
				return false;

			if (this.MainWindow.WindowContext == null)
				return false;

			return this.MainWindow.WindowContext.IsFullScreen;
		}
	}

	/// <summary>
	/// True when the main window TOP panel is visible
	/// or temporarily shown
	/// </summary>
	public bool IsMainTopBarsVisibleOrTempShown
	{
		// With the bars hidden this falls back to the temporary top panel flag of the main window
		// context, which the IsMainTopBarsVisible setter resets.
		get
		{
			if (IsMainTopBarsVisible)
				return true;

			if (MainWindow == null)
				return false;

			if (this.MainWindow.WindowContext == null)
				return false;

			return this.MainWindow.WindowContext.IsTemporaryShownTopPanel;
		}
	}

	public bool IsMainTopBarsVisibleOrTempShownAndIsEditMode
	{
		get
		{
			// Same visibility test as IsMainTopBarsVisibleOrTempShown, then narrowed by edit mode;
			// the sibling property below uses the opposite edit mode.
			if (IsMainTopBarsVisible
			    || (MainWindow != null
			    && MainWindow.WindowContext != null
			    && MainWindow.WindowContext.IsTemporaryShownTopPanel))
			{
				return EditMode;
			}

			return false;
		}
	}

	public bool IsMainTopBarsVisibleOrTempShownAndIsNotEditMode
	{
		get
		{
			if (IsMainTopBarsVisible
			    || (MainWindow != null
			    && MainWindow.WindowContext != null
			    && MainWindow.WindowContext.IsTemporaryShownTopPanel))
			{
				return !EditMode;
			}

			return false;
		}
	}

	public bool IsLastOpenedWindowOnPrimaryScreen
	{
		get
		{
			// Defaults to true when no window is open or the last window has no context.
			return LastOpenedWindow?.WindowContext?.IsOnPrimaryScreen ?? true;
		}
	}

	/// <summary>
	/// Indicates where the action is executed from
	/// </summary>
	public OriginKind ExecutionOrigin
	{
		get => this.executionOrigin;
		internal set => this.executionOrigin = value;
	}

	/// <summary>
	/// Should we show timeline grid or disable it
	/// </summary>
	public bool ShowsGrid
	{
		// ShowsGrid and ShowsTimeline are negations of the same field, so exactly one of them is
		// true at any time.
		get => this.showGrid;
		set
		{
			if (this.showGrid == value)
				return;
			this.showGrid = value;
			this.RaisePropertyChanged("ShowsGrid");
			this.RaisePropertyChanged("ShowsTimeline");
			this.RaisePropertyChanged("ShowsGridReadonly");
		}
	}
	public bool ShowsTimeline => !this.showGrid;
	public bool ShowsGridReadonly => this.showGrid;

	/// <summary>
	/// Plain auto-property with no notification.
	/// </summary>
	public SoundPlayer SoundPlayer { get; set; }

	/// <summary>
	/// Current external sound player instance
	/// </summary>
	public Process ExternalSoundProcess { get => this.externalSoundProcess; set => this.externalSoundProcess = value; }

	public AppSettings Info => this.info;

	public AppPaths Paths => this.paths;

	public Workspace2 Workspace => this.workspace;

	public AnimationLibrary2 Library => this.library;

	public LightEffectSettings LiveSettings => this.liveSettings;

	/// <summary>
	/// Both renderer properties read through AppController on each access; RenderingContext
	/// dereferences RenderingMachine without a null check.
	/// </summary>
	public RenderLoop2 RenderingMachine => AppController.RenderingMachine;

	public FrameTransform RenderingContext => RenderingMachine.Context;

	public TextureServerRegistry TextureServerManager => AppController.TextureServerManager;

	public PreviewRendererBase PreviewRenderer => this.previewRenderer;

	/// <summary>
	/// The top-bar properties read MainWindow.WindowContext, so assigning a new window re-raises
	/// all of them and the new window's TopPanelHeight.
	/// </summary>
	public LSS.GUI.MainWindow.MainWindow MainWindow
	{
		get => this.mainWindow;
		set
		{
			if(this.mainWindow == value)
				return;

			this.mainWindow = value;
			this.RaisePropertyChanged("MainWindow");
			this.RaisePropertyChanged("IsMainTopBarsVisibleOrFullscreen");
			this.RaisePropertyChanged("IsMainTopBarsHiddenAndFullscreen");
			this.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShown");
			this.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShownAndIsEditMode");
			this.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShownAndIsNotEditMode");

			this.MainWindow?.WindowContext?.RaisePropertyChanged("TopPanelHeight");
		}
	}

	public LSS.GUI.NewDesign.MainWindow.MainView NewMainWindow
	{
		get => this.newMainWindow;
		set
		{
			if (this.newMainWindow == value)
				return;

			this.newMainWindow = value;
			this.RaisePropertyChanged("NewMainWindow");
		}
	}

	public ShellWindow NewShellWindow
	{
		get => this.newShellWindow;
		set
		{
			if (this.newShellWindow == value)
				return;

			this.newShellWindow = value;
			this.RaisePropertyChanged("NewShellWindow");
		}
	}
	
	public bool MainWindowIsOpened
	{
		get => mainWindowIsOpened;
		set => mainWindowIsOpened = value;
	}

	public ProgressBar ProgressBar => this.progressBar;

	public ApplicationController AppController => this.appController;


	public IReadOnlyDictionary<Timeline, TimelinePlayer> TimelinePlayers => this.timelinePlayers;

	#region Video Color Balances Property
	/// <summary>
	/// Color balance collection registered in the workspace singletons
	/// </summary>
	public ColorBalanceCollection VideoColorBalances => WESingletons.Get(typeof(ColorBalanceCollection)) as ColorBalanceCollection;
	#endregion

	public AvaloniaList<ColorRGBW> CustomColors
	{
		get => this.customColors;
		set => this.customColors = value;
	}

	/// <summary>
	/// An information if the top panel for the MainWindow is shown or not
	/// </summary>
	public bool IsTopPanelForMainWindowShown
	{
		get => this.isTopPanelForMainWindowShown;
		// RaiseAndSetIfChanged compares, stores and raises under the caller's property name in one
		// step, the same pattern used by the other top panel flags below.
		set => this.RaiseAndSetIfChanged(ref this.isTopPanelForMainWindowShown, value);
	}

	/// <summary>
	/// An information if the top panel for the MappingWindow is shown or not
	/// </summary>
	public bool IsTopPanelForMappingWindowShown
	{
		get => this.isTopPanelForMappingWindowShown;
		set => this.RaiseAndSetIfChanged(ref this.isTopPanelForMappingWindowShown, value);
	}

	/// <summary>
	/// An information if the top panel for the "Strip scene edit" window is shown or not
	/// </summary>
	public bool IsTopPanelForStripSceneWindowShown
	{
		get => this.isTopPanelForStripSceneWindowShown;
		set => this.RaiseAndSetIfChanged(ref this.isTopPanelForStripSceneWindowShown, value);
	}

	/// <summary>
	/// An information if the top panel for the "Video scene edit" window is shown or not
	/// </summary>
	public bool IsTopPanelForVideoSceneWindowShown
	{
		get => this.isTopPanelForVideoSceneWindowShown;
		set => this.RaiseAndSetIfChanged(ref this.isTopPanelForVideoSceneWindowShown, value);
	}

	/// <summary>
	/// An information if the top panel for the "Multi scene edit" window is shown or not
	/// </summary>
	public bool IsTopPanelForMultiSceneWindowShown
	{
		get => this.isTopPanelForMultiSceneWindowShown;
		set => this.RaiseAndSetIfChanged(ref this.isTopPanelForMultiSceneWindowShown, value);
	}

	/// <summary>
	/// Expression-bodied, so each read returns a new uniform thickness of 1; SceneCorner likewise
	/// returns a new radius of 4 on each read.
	/// </summary>
	public Thickness SceneMargin => new (1);

	public CornerRadius SceneCorner => new (4);

	public ColorRGBW HighlightOutputColorRGBW
	{
		get => this.highlightOutputColor;
		set
		{
			// The Avalonia colour and brush below are computed from this field, so both are
			// re-raised with it.
			if (this.highlightOutputColor == value)
				return;
			this.highlightOutputColor = value;
			this.RaisePropertyChanged("HighlightOutputColorRGBW");

			this.RaisePropertyChanged("HighlightOutputColor");
			this.RaisePropertyChanged("HighlightOutputColorBrush");
		}
	}

	/// <summary>
	/// Converts to an Avalonia colour with alpha forced to 255; the white channel of the ColorRGBW
	/// is not used.
	/// </summary>
	public Avalonia.Media.Color HighlightOutputColor => new Avalonia.Media.Color(
		255,
		this.highlightOutputColor.R,
		this.highlightOutputColor.G,
		this.highlightOutputColor.B);

	/// <summary>
	/// A new brush is created on every read, so bindings receive a fresh instance each time the
	/// property is raised.
	/// </summary>
	public SolidColorBrush HighlightOutputColorBrush => new SolidColorBrush(HighlightOutputColor);

	/// <summary>
	/// Address of scene that is selected
	/// </summary>
	public SceneAddress SelSceneAddress => new SceneAddress(this.selectedScene, this.selectedBank);

	/// <summary>
	/// To access application's lifetime
	/// </summary>
	public IClassicDesktopStyleApplicationLifetime Desktop
	{
		get => this.desktop;
		set => this.desktop = value;
	}

	/// <summary>
	/// Scene that is highlighted for output
	/// </summary>
	public SceneItem HighlightedScene
	{
		// HighlightedOrSelectedScene depends on this field, so it is raised together with
		// HighlightedScene.
		get => this.highlightedScene;
		set
		{
			if (this.highlightedScene == value)
				return;
			this.highlightedScene = value;
			this.RaisePropertyChanged("HighlightedScene");
			this.RaisePropertyChanged("HighlightedOrSelectedScene");
		}
	}

	/// <summary>
	/// Scene that is either highligted for edit
	/// or selected
	/// </summary>
	public SceneItem HighlightedOrSelectedScene
	{
		// A highlighted scene takes precedence; only when none is highlighted does the selected
		// scene of the selected bank apply, which may itself be null.
		get
		{
			if (this.highlightedScene != null)
				return this.highlightedScene;

			return SelectedScene;
		}
	}

	public bool IsEnabledMusicPreview
	{
		get => this.isEnabledMusicPreview;
		set
		{
			if (this.isEnabledMusicPreview == value)
				return;
			this.isEnabledMusicPreview = value;
			this.RaisePropertyChanged("IsEnabledMusicPreview");
			this.RaisePropertyChanged("IsEnabledMusicPreviewReadonly");
		}
	}

	public bool IsEnabledMusicPreviewReadonly => this.isEnabledMusicPreview;

	/// <summary>
	/// Latency value in milliseconds; the setter raises the property and its read-only mirror only
	/// on change.
	/// </summary>
	public int MusicPlaybackLatencyMs
	{
		get => this.musicPlaybackLatencyMs;
		set
		{
			if (this.musicPlaybackLatencyMs == value)
				return;
			this.musicPlaybackLatencyMs = value;
			this.RaisePropertyChanged("MusicPlaybackLatencyMs");
			this.RaisePropertyChanged("MusicPlaybackLatencyMsReadonly");
		}
	}

	public int MusicPlaybackLatencyMsReadonly => musicPlaybackLatencyMs;

	public int SelLibGroupIndex
	{
		get => this.selectedLibraryGroup;
		set
		{
			if (this.selectedLibraryGroup == value)
				return;
			this.selectedLibraryGroup = value;
			this.RaisePropertyChanged("SelLibGroupIndex");
			this.RaisePropertyChanged("SelLibGroup");
		}
	}

	/// <summary>
	/// Returns null for a negative index or one past the end of Library.Groups, so a stale index
	/// after groups are removed reads as no selection.
	/// </summary>
	public AnimationGroup SelLibGroup
	{
		get
		{
			if (this.selectedLibraryGroup < 0)
				return null;

			if (Library.Groups.Count <= this.selectedLibraryGroup)
				return null;

			return Library.Groups[this.selectedLibraryGroup];
		}

		set
		{
			// A group not found in Library.Groups gives index -1, so assigning it clears the
			// selection.
			int index = Library.Groups.IndexOf(value);
			if(this.selectedLibraryGroup == index)
				return;

			this.selectedLibraryGroup = index;
			this.RaisePropertyChanged("SelLibGroupIndex");
			this.RaisePropertyChanged("SelLibGroup");
		}
	}

	/// <summary>
	/// Which selection group is selected... index can be -1
	/// </summary>
	public int SelSelectionGroupIndex
	{
		get => this.selectedSelectionGroup;
		set
		{
			if (this.selectedSelectionGroup == value)
				return;
			this.selectedSelectionGroup = value;
			this.RaisePropertyChanged("SelSelectionGroupIndex");
			this.RaisePropertyChanged("SelSelectionGroup");
		}
	}

	public SelectionGroup SelSelectionGroup
	{
		get
		{
			// Only -1 is treated as no selection; any other value indexes WESelectionGroups.Groups
			// directly and must be in range.
			SelectionGroup selectionGroup = this.selectedSelectionGroup == -1 ? null : WESelectionGroups.Groups[this.selectedSelectionGroup];

			return selectionGroup;
		}
	}

	/// <summary>
	/// to get selected video element for edit
	/// </summary>
	public SceneElement SelVideoElement
	{
		get
		{
			// Requires both a set index and an edited scene that is a video scene; the index must
			// be in range of that scene's Elements.
			if(this.selectedVideoElementIndex == -1)
				return null;

			LSS.Data.Scenes.VideoScenes.VideoScene videoScene = VideoSceneForEdit;

			if(videoScene == null)
				return null;

			return videoScene.Elements[this.selectedVideoElementIndex];
		}
	}

	/// <summary>
	/// Index of selected video element
	/// </summary>
	public int SelVideoElementIndex
	{
		get => this.selectedVideoElementIndex;
		set
		{
			if(this.selectedVideoElementIndex == value)
				return;

			this.selectedVideoElementIndex = value;

			// The CanInsert properties fall back to SelVideoElement when no strip is selected, so
			// they are re-raised here as well.
			this.RaisePropertyChanged("SelVideoElement");
			this.RaisePropertyChanged("SelVideoElementIndex");

			this.RaisePropertyChanged("CanInsertAnalogAnimation");
			this.RaisePropertyChanged("CanInsertDigitalAnimation");
		}
	}

	/// <summary>
	/// Return address of scene that is edited atm
	/// </summary>
	public SceneAddress SceneForEditAddr
	{
		get
		{
			// Computed by the workspace from the edited scene object on each read, so it follows
			// the scene if it moves between banks.
			SceneAddress addr = this.Workspace.GetSceneAddressFromScene(this.sceneForEdit);
			return addr;
		}
	}

	/// <summary>
	/// Scene preview settings model
	/// </summary>
	public VideoRenderWindowModel RenderingSceneSettings => this.renderingSceneSettings;

	/// <summary>
	/// Show preview settings model
	/// </summary>
	public VideoRenderWindowModel RenderingShowSettings => this.renderingShowSettings;

	public int NumberOfLEDs
	{
		get => this.numberOfLEDs;
		set
		{
			if (this.numberOfLEDs == value)
				return;

			this.numberOfLEDs = value;
			this.RaisePropertyChanged("NumberOfLEDs");

		}
	}

	/// <summary>
	/// The scene that is selected for edit
	/// </summary>
	public SceneItem SceneForEdit
	{
		get => this.sceneForEdit;
		set
		{
			if(this.sceneForEdit == value)
				return;

			// The typed views StripSceneForEdit and VideoSceneForEdit and the address are all
			// derived from sceneForEdit, so each is notified.
			this.sceneForEdit = value;
			this.RaisePropertyChanged("SceneForEditAddr");
			this.RaisePropertyChanged("SceneForEdit");
			this.RaisePropertyChanged("VideoSceneForEdit");
			this.RaisePropertyChanged("StripSceneForEdit");
		}
	}

	/// <summary>
	/// The strip scene for edit
	/// </summary>
	public LedStripScene StripSceneForEdit => this.sceneForEdit as LedStripScene;

	/// <summary>
	/// Returns video scene for edit
	/// </summary>
	public LSS.Data.Scenes.VideoScenes.VideoScene VideoSceneForEdit => this.sceneForEdit as LSS.Data.Scenes.VideoScenes.VideoScene;

	/// <summary>
	/// Returns multi scene for edit
	/// </summary>
	public LSS.Data.Scenes.MultiScenes.MultiScene MultiSceneForEdit => this.sceneForEdit as LSS.Data.Scenes.MultiScenes.MultiScene;

	/// <summary>
	/// Which bank is selected
	/// if -1 none is slected
	/// </summary>
	public int SelBankIndex
	{
		get => this.selectedBank;
		set
		{
			if(this.selectedBank == value)
				return;

			// Changing the bank does not clear selectedScene; callers such as ResetSelection
			// deselect the scene explicitly before changing the bank.
			this.selectedBank = value;
			this.bankIsSelected = true;

			this.RaisePropertyChanged("SelectedBank");
			this.RaisePropertyChanged("SelBankIndex");
			this.RaisePropertyChanged("SelBankIndexReadonly");
		}
	}

	/// <summary>
	/// True after SelBankIndex changed and before the next SelectScene call.
	/// </summary>
	public bool SelBankWasChanged => this.bankIsSelected;

	public int SelBankIndexReadonly => this.selectedBank;

	/// <summary>
	///  The index of the selected scene in the selected bank (-1 if none)
	/// </summary>
	public int SelSceneIndex => this.selectedScene;

	public SceneItem LastSelectedScene
	{
		get => this.lastSelectedScene;
		set
		{
			if(this.lastSelectedScene == value)
				return;

			this.lastSelectedScene = value;
			this.RaisePropertyChanged("WasSceneSelected");
			this.RaisePropertyChanged("LastSelectedScene");
		}
	}
	/// <summary>
	/// The command to be edited
	/// </summary>
	public IEditCommand CommandForEdit
	{
		get => this.commandForEdit;
		set
		{
			if(this.commandForEdit == value)
				return;

			this.commandForEdit = value;
			this.RaisePropertyChanged("CommandForEdit");
		}
	}

	/// <summary>
	/// Scene was selected or deslected, re-send the updates to allow syncing with other instances
	/// </summary>
	/// <param name="scene">Scene to select</param>
	/// <param name="forceSelectionChanged">Whether to force sending updated </param>
	public void SelectScene(SceneItem scene, bool forceSelectionChanged)
	{
		// The index comes from IndexOf in the selected bank, so a null scene or one from another
		// bank gives -1 and deselects. The selected bank must exist when this is called.
		int index = this.SelectedBank.Scenes.IndexOf(scene);
		this.selectedScene = index;

		// A null scene keeps the previous lastSelectedScene, so WasSceneSelected stays true after
		// a deselection.
		if (scene != null)
			this.lastSelectedScene = scene;

		this.bankIsSelected = false;

		// When nothing is selected the rendering context is first told that no scene is playing,
		// then receives the null scene update below.
		if (index == -1)
			RenderingMachine.Context.GetContext().SetPlayingScene(-1L);

		// forceSelectionChanged is passed through so the rendering context can propagate the
		// update even when the scene itself did not change.
		RenderingMachine.Context.GetContext().UpdateScene(scene, forceSelectionChanged);

		if(scene != null)
			EZLogger.Info("Select scene " + scene.Name);
		else
			EZLogger.Info("Select scene null");

		// Every property derived from the selected scene or from the strip animation that depends
		// on it is raised so bound views refresh in one pass.
		this.RaisePropertyChanged("SelSceneIndex");

		this.RaisePropertyChanged("SelectedScene");
		this.RaisePropertyChanged("SelectedSceneWithOff");
		this.RaisePropertyChanged("SelectedPlayerShowWithOff");
		this.RaisePropertyChanged("SelStripAnim");
		this.RaisePropertyChanged("IsAnyStripAnimationSelected");
		this.RaisePropertyChanged("IsNoStripAnimationSelected");
		this.RaisePropertyChanged("CanInsertAnalogAnimation");
		this.RaisePropertyChanged("CanInsertDigitalAnimation");

		this.RaisePropertyChanged("HighlightedOrSelectedScene");
		this.RaisePropertyChanged("IsSomeSceneSelected");
		this.RaisePropertyChanged("WasSceneSelected");
		this.RaisePropertyChanged("LastSelectedScene");
	}

	/// <summary>
	/// Passes the scene and fade straight to the rendering context without changing any selection
	/// state held here.
	/// </summary>
	public void SetSceneShowCommand(SceneItem scene, FadeSettings fade)
	{
		RenderingMachine.Context.GetContext().ApplySceneFade(scene, fade);
	}

	public bool IsSomeSceneSelected => this.selectedScene != -1;

	public bool WasSceneSelected => this.lastSelectedScene != null;

	/// <summary>
	/// The selected scene (or null)
	/// </summary>
	public SceneItem SelectedScene
	{
		get
		{
			// Resolves the scene on each read; an index that is negative or past the end of the
			// bank yields null rather than throwing.
			SceneBank bank = this.SelectedBank;

			if (this.selectedScene < 0 || bank.Scenes.Count <= this.selectedScene)
				return null;

			SceneItem scene = bank.Scenes[this.selectedScene];
			return scene;
		}

	}

	/// <summary>
	/// Returns selected scene or 
	/// when neither a scene nor a show is selected
	/// returns Off scene
	/// </summary>
	public SceneItem SelectedSceneWithOff
	{
		get
		{
			// Off is returned only when neither a scene nor a player show is selected; a selected
			// show with no scene yields null.
			SceneItem selectedScene = SelectedScene;
			Show selectedShow = SelectedPlayerShow;

			if (selectedScene == null && selectedShow == null)
				return OffScene.GetInstance();

			return selectedScene;
		}
	}

	public int SelShowIndex
	{
		get => this.selectedShow;
		set
		{
			if(this.selectedShow == value)
				return;

			// IsSomeShowSelected compares this index to -1, so it is raised with the other show
			// properties.
			this.selectedShow = value;
			this.RaisePropertyChanged("SelectedShow");
			this.RaisePropertyChanged("SelShowIndex");

			this.RaisePropertyChanged("SelShowIndexReadonly");
			this.RaisePropertyChanged("IsSomeShowSelected");
		}
	}

	public int SelShowIndexReadonly => this.selectedShow;

	public bool IsSomeShowSelected => this.selectedShow != -1;

	public bool IsUsedGridInTimeline
	{
		get => this.isUsedGridInTimeline;
		set
		{
			if(this.isUsedGridInTimeline == value)
				return;

			this.isUsedGridInTimeline = value;
			this.RaisePropertyChanged("IsUsedGridInTimeline");
		}
	}

	public string CurrentTimecodeText
	{
		get
		{
			// Each missing link (show, timeline, registered player) falls back to the same zero
			// placeholder text.
			Show show = this.SelectedShow;
			if (show == null)
				return "00:00:000";

			Timeline timeline = show.Timeline;

			if (timeline == null)
				return "00:00:000";

			TimelinePlayer player = GetTimelinePlayer(timeline);

			if (player == null)
				return "00:00:000";

			return player.TimecodeText;
		}
	}

	public string MusicPlayerFilePath
	{
		get
		{
			if (this.SelectedShow == null)
				return "no file";

			// When a show is selected its synchronization is asked for its MusicSynchronizer
			// entry, and the file path is read from that synchronizer.
			var selectedSync = this.SelectedShow.Synchronization.Get(typeof(MusicSynchronizer)) as MusicSynchronizer;

			return selectedSync.GetFilePath();
		}
	}

	public string MusicPlayerFile
	{
		get
		{
			if (this.SelectedShow == null)
				return "no file";

			var selectedSync = this.SelectedShow.Synchronization.Get(typeof(MusicSynchronizer)) as MusicSynchronizer;
			// Same lookup as MusicPlayerFilePath, reduced to the file name with Path.GetFileName.
			return Path.GetFileName(selectedSync.GetFilePath());
		}
	}

	public bool IsClockPlayerSelected
	{
		get
		{
			if (this.SelectedShow == null)
				return false;

			// Type test on the show's selected synchronizer; the three IsXPlayerSelected
			// properties test different types, so at most one of them is true.
			return (this.SelectedShow.Synchronization.SelectedSynchronizer is ClockSynchronizer);
		}
	}

	public bool IsMusicPlayerSelected
	{
		get
		{
			if (this.SelectedShow == null)
				return false;

			return (this.SelectedShow.Synchronization.SelectedSynchronizer is MusicSynchronizer);
		}
	}

	public bool IsMTCPlayerSelected
	{
		get
		{
			if (this.SelectedShow == null)
				return false;

			return (this.SelectedShow.Synchronization.SelectedSynchronizer is MidiTimecodeSynchronizer);
		}
	}
	
	/// <summary>
	/// Current control we have selected
	/// </summary>
	public ControlCommandSet ActiveControl
	{
		get
		{
			// A null type or one not listed in WEControls.ControlTypes yields null instead of
			// asking WEControls for it.
			if(!WEControls.ControlTypes.Contains(this.activeControlType))
				return null;

			ControlCommandSet control = WEControls.GetControl(this.activeControlType);

			return control;
		}
	}

	/// <summary>
	/// Type of the current control
	///
	/// if this is null index is -1
	/// </summary>
	public Type ActiveControlType
	{
		get => this.activeControlType;
		set
		{
			if(this.activeControlType == value)
				return;

			// ActiveControlIndex and ActiveControl are both computed from this type, so they are
			// raised with it.
			this.activeControlType = value;

			this.RaisePropertyChanged("ActiveControlType");
			this.RaisePropertyChanged("ActiveControlIndex");
			this.RaisePropertyChanged("ActiveControl");
		}
	}

	/// <summary>
	/// Index of current control
	///
	/// returns -1 if none is selected
	/// </summary>
	public int ActiveControlIndex
	{
		get
		{
			Type[] types = WEControls.ControlTypes;
			// Position of the active type in WEControls.ControlTypes; -1 when the type is null or
			// not registered.
			int index = types.IndexOf(this.activeControlType);

			return index;
		}
	}

	/// <summary>
	/// List of all known font families
	/// </summary>
	public AvaloniaList<IGTextFontFamily> FontFamilies => fonts;

	/// <summary>
	/// To determine OS color scheme state 
	/// </summary>
	public bool IsSystemInDarkMode
	{
		get
		{
			// Reads the per-user AppsUseLightTheme registry value, where 0 means apps use the dark
			// theme; non-Windows systems and Windows versions below 10 report false.
			if(OperatingSystem.IsWindows())
			{
				if (!IsWindows10OrGreater)
					return false;

				RegistryKey key = null;
				try
				{
					key = Microsoft.Win32.Registry.CurrentUser
						.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
					if (key != null)
					{
						object valueObj = key.GetValue("AppsUseLightTheme");
						// Only an integer value is accepted; a missing key or value, or a value of
						// another type, falls through to false.
						if (valueObj is int value)
							return value == 0;
					}
				}
				catch
				{
				}
				finally
				{
					key?.Dispose();
				}
				
				return false;
			}

			return false;
		}
	}
	
	/// <summary>
	/// To determine OS color scheme state 
	/// </summary>
	public bool IsSystemInLightMode
	{
		// Same registry read as IsSystemInDarkMode with the opposite test, but the fallback on
		// Windows is true, so without a readable value Windows reports light mode.
		get
		{
			if(OperatingSystem.IsWindows())
			{
				if (!IsWindows10OrGreater)
					return true;
				
				RegistryKey key = null;
				try
				{
					key = Microsoft.Win32.Registry.CurrentUser
						.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize");
					if (key != null)
					{
						object valueObj = key.GetValue("AppsUseLightTheme");
						if (valueObj is int value)
							return value != 0;
					}
				}
				catch
				{
				}
				finally
				{
					key?.Dispose();
				}

				return true;
			}

			// Off Windows both this and IsSystemInDarkMode are false, so callers cannot rely on
			// exactly one of them being true.
			return false;
		}
	}

	/// <summary>
	/// To detect os version
	/// </summary>
	public bool IsWindows10OrGreater
	{
		get
		{
			if (OperatingSystem.IsWindows())
			{
				if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
				{
					// Compares only the major version number from Environment.OSVersion against
					// 10.
					Version osVer = Environment.OSVersion.Version;
					return osVer.Major >= 10;
				}

				return false;
			}

			return false;
		}
	}

	/// <summary>
	/// True when called from the rendering machine thread
	/// </summary>
	public bool UseParallel => this.RenderingMachine.Thread == System.Threading.Thread.CurrentThread;

	/// <summary>
	/// Returns selected strip indexes (read only avalonia list)
	/// </summary>
	public IAvaloniaReadOnlyList<int> SelStripIndexes => this.selectedStrips;

	/// <summary>
	/// Index of selected example list item
	/// </summary>
	public int SelExampleListItemIndex
	{
		get => this.selectedIndex;
		set
		{
			if(this.selectedIndex == value)
				return;

			// SelExampleListItem is resolved from this index, so it is raised together with the
			// index and its mirror.
			this.selectedIndex = value;
			this.RaisePropertyChanged("SelExampleListItemIndex");
			this.RaisePropertyChanged("SelExampleListItemIndexReadonly");
			this.RaisePropertyChanged("SelExampleListItem");
		}
	}

	/// <summary>
	/// Read only selected item index
	/// </summary>
	public int SelExampleListItemIndexReadonly => this.selectedIndex;

	/// <summary>
	/// An item that is selected in the example list
	/// </summary>
	public ExampleWorkspaceItem SelExampleListItem
	{
		get
		{
			// Negative or past-the-end indexes give null, so a stale index after the example list
			// shrinks reads as no selection.
			if (this.selectedIndex < 0)
				return null;

			if (this.selectedIndex >= WEExamples.ExampleList.Count)
				return null;

			return WEExamples.ExampleList[this.selectedIndex];
		}
	}

	public ExampleLocation SelExampleGroupObjectPath
	{
		get => this.selectedGroupResult;
		set
		{
			// The group, its object and IsAnyExampleGroupSelected all resolve from this location,
			// so each is raised when it changes.
			if (this.selectedGroupResult == value)
				return;

			this.selectedGroupResult = value;
			this.RaisePropertyChanged("SelExampleGroupObjectPath");
			this.RaisePropertyChanged("SelExampleGroup");
			this.RaisePropertyChanged("SelExampleGroupObject");
			this.RaisePropertyChanged("IsAnyExampleGroupSelected");
		}
	}

	/// <summary>
	/// An item that is selected in the example group list
	/// </summary>
	public ExampleGroup SelExampleGroup => WEExamples.ResolveGroup(this.selectedGroupResult);

	public ExampleWorkspaceItem SelExampleGroupObject => WEExamples.ResolveObject(this.selectedGroupResult);

	public bool IsAnyExampleGroupSelected => this.selectedGroupResult.FirstIndex != -1;

	public bool DetectException { get =>this.detectException; set => this.detectException = value; }

	public bool DebugPresenterTiming { get =>this.debugPresenterTiming; set => this.debugPresenterTiming = value; }

	public IEditCommand GetCommandByIndex(int index)
	{
		// The meaning of index depends on the last opened window: the active control set for a
		// controls window, the startup list for a startup commands window, null otherwise.
		if (LastOpenedWindow is ControlsWindow)
			return ActiveControl.GetCommand(index);

		if (LastOpenedWindow is StartupCommandsWindow)
		{
			// Only -1 is handled here; any other index must be a valid position in
			// WEStartupCommands.Commands.
			if (index == -1)
				return null;

			var list = WEStartupCommands.Commands;

			IEditCommand cmd = list[index].Command;

			return cmd;
		}

		return null;
	}

	/// <summary>
	/// Inverse of GetCommandByIndex for the same two window kinds, matching commands by reference;
	/// -1 when no match or another window is on top.
	/// </summary>
	public int GetCommandIndex(IEditCommand cmd)
	{
		if (LastOpenedWindow is ControlsWindow)
			return ActiveControl.IndexOfCommand(cmd);

		if (LastOpenedWindow is StartupCommandsWindow)
		{
			var list = WEStartupCommands.Commands;

			for (int i = 0; i < list.Count; i++)
			{
				StartupCommandModel item = list[i];

				if (item.Command == cmd)
					return i;
			}
		}

		return -1;
	}

	public IEditCommand GetCommandFromAddress(ChannelAddress2 command)
	{
		// Each channel kind selects where Index points: the edited command, the startup list, a
		// scene's start or stop list, or one of four control sets. This is the reverse of
		// GetCommandAddress.
		if (command.Channel == ChannelKind.None)
			return this.commandForEdit;

		if (command.Channel == ChannelKind.StartupCmds)
		{
			var list = WEStartupCommands.Commands;

			IEditCommand cmd = list[command.Index].Command;

			return cmd;
		}

		if (command.Channel == ChannelKind.Bank_Start)
		{
			// For bank channels Mode carries the scene address, and Index is the position inside
			// that scene's start or stop command list.
			SceneItem scene = WEBanks.GetSceneByAddress(command.Mode);

			return scene.StartCommands[command.Index].Command;
		}

		if (command.Channel == ChannelKind.Bank_Stop)
		{
			SceneItem scene = WEBanks.GetSceneByAddress(command.Mode);

			return scene.StopCommands[command.Index].Command;
		}

		if (command.Channel == ChannelKind.MidiControl)
		{
			ControlCommandSet control = WEControls.GetControl(typeof(MidiControlSet));
			return control.GetCommand(command.Index);
		}

		if (command.Channel == ChannelKind.ArtnetControl)
		{
			ControlCommandSet control = WEControls.GetControl(typeof(ArtnetControl));
			return control.GetCommand(command.Index);
		}

		if (command.Channel == ChannelKind.ControlChange)
		{
			ControlCommandSet control = WEControls.GetControl(typeof(ControlChangeContainer));
			return control.GetCommand(command.Index);
		}

		if (command.Channel == ChannelKind.Keyboard)
		{
			ControlCommandSet control = WEControls.GetControl(typeof(KeyboardController));
			return control.GetCommand(command.Index);
		}

		return null;
	}

	/// <summary>
	/// Searches in a fixed order and returns the first match: the edited command, startup commands,
	/// each bank's scenes (start list before stop list), then the MIDI, Art-Net, control change and
	/// keyboard control sets. Unknown commands give ChannelAddress2.Empty.
	/// </summary>
	public ChannelAddress2 GetCommandAddress(IEditCommand cmd)
	{
		if (cmd == this.commandForEdit)
			return new ChannelAddress2(ChannelKind.None, -1);

		int obj;
		int num;
		int numV;

		var list = WEStartupCommands.Commands;

		for (obj = 0; obj < list.Count; obj++)
		{
			StartupCommandModel item = list[obj];

			if (item.Command == cmd)
				return new ChannelAddress2(ChannelKind.StartupCmds, obj);
		}

		AvaloniaList<SceneBank> banks = WEBanks.Banks;

		for (num = 0; num < banks.Count; num++)
		{
			var bank = banks[num];

			IAvaloniaReadOnlyList<SceneItem> scenes = bank.Scenes;

			for (numV = 0; numV < scenes.Count; numV++)
			{
				SceneItem scene = scenes[numV];
				int startCmdAddr = scene.IndexOfStartCommand(cmd);

				if (startCmdAddr != -1)
					return new ChannelAddress2(new SceneAddress(numV, num), ChannelKind.Bank_Start, startCmdAddr);

				int stopCmdAddr = scene.IndexOfStopCommand(cmd);
				if (stopCmdAddr != -1)
					return new ChannelAddress2(new SceneAddress(numV, num), ChannelKind.Bank_Stop, stopCmdAddr);
			}
		}

		// The as cast yields null when the registered control is not a MidiControlSet, in which
		// case this step is skipped; the next three steps follow the same pattern.
		MidiControlSet midiControl = WEControls.GetControl(typeof(MidiControlSet)) as MidiControlSet;

		if (midiControl != null)
		{
			int cmdIndex = midiControl.IndexOfCommand(cmd);

			if (cmdIndex != -1)
				return new ChannelAddress2(ChannelKind.MidiControl, cmdIndex);
		}

		ArtnetControl ctrl = WEControls.GetControl(typeof(ArtnetControl)) as ArtnetControl;

		if (ctrl != null)
		{
			int cmdIndex = ctrl.IndexOfCommand(cmd);

			if (cmdIndex != -1)
				return new ChannelAddress2(ChannelKind.ArtnetControl, cmdIndex);
		}

		ControlChangeContainer tc = WEControls.GetControl(typeof(ControlChangeContainer)) as ControlChangeContainer;

		if (tc != null)
		{
			int cmdIndex = tc.IndexOfCommand(cmd);

			if (cmdIndex != -1)
				return new ChannelAddress2(ChannelKind.ControlChange, cmdIndex);
		}

		KeyboardController lsc = WEControls.GetControl(typeof(KeyboardController)) as KeyboardController;

		if (lsc != null)
		{
			int cmdIndex = lsc.IndexOfCommand(cmd);

			if (cmdIndex != -1)
				return new ChannelAddress2(ChannelKind.Keyboard, cmdIndex);
		}

		return ChannelAddress2.Empty;
	}

	/// <summary>
	/// Returns a new list with ids of all selected strip items 
	/// </summary>
	public IList<int> GetSelectedStripIds()
	{
		// Converts selected strip positions into LedStrip.Id values, keeping selection order; each
		// position must still be valid in WEStrips.LEDStrips.
		var ledStrips = WEStrips.LEDStrips;
		var listIds = new List<int>();
		foreach (int index in this.selectedStrips)
		{
			LedStrip ledStrip = ledStrips[index];
			listIds.Add(ledStrip.Id);
		}

		return listIds;
	}

	/// <summary>
	/// Retrieves specific timeline ui instance
	/// </summary>
	/// <param name="timeline">Timeline ui is bound to</param>
	/// <returns>Timeline ui instance</returns>
	public LSS.GUI.MainWindow.TimelineUC GetMainTimelineControl(Timeline timeline)
	{
		// Null for a null timeline or one without a registered control, so callers need not check
		// the dictionary first.
		if (timeline == null || !this.timeLineUcs.ContainsKey(timeline))
			return null;

		return timeLineUcs[timeline];
	}

	public TimelinePlayer GetTimelinePlayer(Timeline timeline)
	{
		if (timeline == null || !this.timelinePlayers.ContainsKey(timeline))
			return null;

		return timelinePlayers[timeline];
	}

	/// <summary>
	/// Replaces the player of an already registered timeline only; unknown timelines are ignored
	/// and the new player is not activated here.
	/// </summary>
	public void SetTimelinePlayer(Timeline timeline, TimelinePlayer player)
	{
		if (timeline == null || !this.timelinePlayers.ContainsKey(timeline))
			return;

		TimelinePlayer oldPlayer = timelinePlayers[timeline];

		if (oldPlayer == player)
			return;

		timelinePlayers[timeline] = player;
	}

	public void AddMainTimelineControl(Timeline timeline, LSS.GUI.MainWindow.TimelineUC tcu)
	{
		// Dictionary.Add throws on a null timeline or on a timeline that already has a control
		// registered.
		timeLineUcs.Add(timeline, tcu);
	}

	public void RemoveMainTimelineControl(Timeline timeline)
	{
		timeLineUcs.Remove(timeline);
	}

	public TimelineUC2 GetTimelineControl2(Timeline timeline)
	{
		if (timeline == null || !this.timeLineUcs2.ContainsKey(timeline))
			return null;

		return timeLineUcs2[timeline];
	}

	public void AddTimelineControl2(Timeline timeline, TimelineUC2 tcu)
	{
		timeLineUcs2.Add(timeline, tcu);
	}

	public void RemoveTimelineControl2(Timeline timeline)
	{
		timeLineUcs2.Remove(timeline);
	}

	public void AddTimelinePlayer(Timeline timeline)
	{
		// The player is created by the show's active synchronizer, so the player kind follows the
		// synchronization chosen for that show at registration time.
		Show show = timeline.GetShow();
		ActiveSynchronizer synchronizer = show.Synchronization.GetActive();
		TimelinePlayer player = synchronizer.CreatePlayer(show);
		// Throws when the timeline already has a player; remove it first or use SetTimelinePlayer
		// to replace it.
		timelinePlayers.Add(timeline, player);
	}

	public void RemoveTimelinePlayer(Timeline timeline)
	{
		timelinePlayers.Remove(timeline);
	}

	/// <summary>
	/// Resets all timeline players
	/// </summary>
	public void ClearTimelinePlayers()
	{
		// Only drops the references; players are not deactivated here and the current Player
		// property is left unchanged.
		this.timelinePlayers.Clear();
	}

	/// <summary>
	/// Returns system collection of all installed fonts
	/// </summary>
	private IEnumerable<string> GetFontFamilies_Drawing()
	{
		// Uses System.Drawing's installed font collection and returns the family names in the
		// order it reports them.
		var installed = new System.Drawing.Text.InstalledFontCollection();
		var res = installed.Families.Select(a => a.Name).ToList();

		return res;
	}

	private IEnumerable<string> GetFontFamilies_Mac()
	{
		// Scans three folders for top-level .ttf files and returns file names without extension,
		// which need not equal family names.
		var userFontsDirectory = "~/Library/Fonts";

		String[] possibleFontPaths = {
			"/Library/Fonts",
			"/System/Library/Fonts",
			userFontsDirectory
		};

		var fontFiles = possibleFontPaths.SelectMany(fontPath =>
		{
			if (!Directory.Exists(fontPath)) return Array.Empty<string>();

			return Directory.GetFiles(fontPath, "*.ttf");
		});

		var res = fontFiles.ToList().Select(Path.GetFileNameWithoutExtension).ToList();
		return res;
	}

	/// <summary>
	/// Returns font families as detected by SkiaSharp
	/// </summary>
	public static IReadOnlyList<string> GetSystemFontFamilies()
	{
		// Asks SkiaSharp's default font manager, drops blank names, removes case-insensitive
		// duplicates (keeping the first spelling) and sorts; for example "Arial", "arial" and " "
		// become a single "Arial".
		SKFontManager manager = SKFontManager.Default;
		string[] fonts = manager.GetFontFamilies();
		IEnumerable<string> distinctFonts = fonts
			.Where(f => !string.IsNullOrWhiteSpace(f))
			.Distinct(StringComparer.OrdinalIgnoreCase);
		List<string> ordered = distinctFonts.OrderBy(f => f).ToList();

		return ordered;
	}

	private IEnumerable<string> GetFontFamilies_Linux()
	{
		return GetSystemFontFamilies();
	}

	/// <summary>
	/// Fills the global list of font families
	/// </summary>
	public void LoadFontFamilies()
	{
		// The SkiaSharp-based lookup is used here regardless of platform; the result is sorted
		// again before it fills the list.
		IEnumerable<string> fontFamilies = GetFontFamilies_Linux();

		fontFamilies = fontFamilies.OrderBy(a=> a).ToList();

		// add family name to the global list
		this.fonts.Clear();
		foreach (string family in fontFamilies)
			this.fonts.Add(new IGTextFontFamily(family));
	}

	/// <summary>
	/// Add font to global list of fonts
	/// if it is not already there
	/// </summary>
	/// <param name="fontName"></param>
	public void AddFontFamily(string fontName)
	{
		// The comparison is exact and case-sensitive, so "arial" is still added when "Arial" is
		// present, unlike the case-insensitive deduplication in GetSystemFontFamilies.
		foreach (IGTextFontFamily familyName in this.fonts)
		{
			if (familyName.Name == fontName)
				return;
		}

		this.fonts.Add(new IGTextFontFamily(fontName));
	}

	/// <summary>
	/// To update counter text in video player
	/// </summary>
	public void RaiseCurrentTimecodeChanged()
	{
			// CurrentTimecodeText is computed on read, so whoever advances playback must call this
			// for the displayed counter to update.
			this.RaisePropertyChanged("CurrentTimecodeText");
	}

	public void RaiseMusicPlayerChanged()
	{
		// The file name, file path and synchronizer type flags are all computed from the selected
		// show, so a change of its synchronization is announced through this call.
		this.RaisePropertyChanged("MusicPlayerFile");
		this.RaisePropertyChanged("MusicPlayerFilePath");

		this.RaisePropertyChanged("IsClockPlayerSelected");
		this.RaisePropertyChanged("IsMusicPlayerSelected");
		this.RaisePropertyChanged("IsMTCPlayerSelected");
	}

	/// <summary>
	/// Adds strip index to the selection
	/// </summary>
	public void SelectStrip(int val)
	{
		// An index already in the selection is ignored and no notifications are raised.
		if (this.selectedStrips.IndexOf(val) != -1)
			return;

		this.selectedStrips.Add(val);

		// Every property derived from the strip selection is raised, including the insertion
		// checks and the selected strip animation.
		this.RaisePropertyChanged("SelectedStrip");
		this.RaisePropertyChanged("SelectedStrips");
		this.RaisePropertyChanged("SelectedOrderedStrips");

		this.RaisePropertyChanged("IsSomeStripSelected");
		this.RaisePropertyChanged("IsOnlyOneStripSelected");
		this.RaisePropertyChanged("IsDigitalStripSelected");
		this.RaisePropertyChanged("InsertAnalogAllowed");
		this.RaisePropertyChanged("InsertDigitalAllowed");
		this.RaisePropertyChanged("SelStripAnim");

		this.RaisePropertyChanged("IsAnyStripAnimationSelected");
		this.RaisePropertyChanged("IsNoStripAnimationSelected");
		this.RaisePropertyChanged("CanInsertAnalogAnimation");
		this.RaisePropertyChanged("CanInsertDigitalAnimation");

		this.RaisePropertyChanged("SelStripIndexes");
	}

	/// <summary>
	/// Removes strip id from the list
	/// </summary>
	/// <param name="val"></param>
	public void UnselectStrip(int val)
	{
		// Indexes not in the selection are ignored without notifications.
		if (this.selectedStrips.IndexOf(val) == -1)
			return;

		this.selectedStrips.Remove(val);

		this.RaisePropertyChanged("SelectedStrip");
		this.RaisePropertyChanged("SelectedStrips");
		this.RaisePropertyChanged("SelectedOrderedStrips");

		this.RaisePropertyChanged("IsSomeStripSelected");
		this.RaisePropertyChanged("IsOnlyOneStripSelected");
		this.RaisePropertyChanged("IsDigitalStripSelected");
		this.RaisePropertyChanged("InsertAnalogAllowed");
		this.RaisePropertyChanged("InsertDigitalAllowed");
		this.RaisePropertyChanged("SelStripAnim");

		this.RaisePropertyChanged("IsAnyStripAnimationSelected");
		this.RaisePropertyChanged("IsNoStripAnimationSelected");
		this.RaisePropertyChanged("CanInsertAnalogAnimation");
		this.RaisePropertyChanged("CanInsertDigitalAnimation");

		this.RaisePropertyChanged("SelStripIndexes");
	}

	public void SelectStrips(List<int> val)
	{
		// Appends to the current selection, skipping indexes already present; the notifications
		// are raised even when nothing was added.
		foreach (int p in val)
		{
			if (this.selectedStrips.Contains(p))
				continue;

			this.selectedStrips.Add(p);
		}

		this.RaisePropertyChanged("SelectedStrip");

		this.RaisePropertyChanged("SelectedStrips");
		this.RaisePropertyChanged("SelectedOrderedStrips");

		this.RaisePropertyChanged("IsSomeStripSelected");
		this.RaisePropertyChanged("IsOnlyOneStripSelected");
		this.RaisePropertyChanged("IsDigitalStripSelected");
		this.RaisePropertyChanged("InsertAnalogAllowed");
		this.RaisePropertyChanged("InsertDigitalAllowed");
		this.RaisePropertyChanged("SelStripAnim");

		this.RaisePropertyChanged("IsAnyStripAnimationSelected");
		this.RaisePropertyChanged("IsNoStripAnimationSelected");
		this.RaisePropertyChanged("CanInsertAnalogAnimation");
		this.RaisePropertyChanged("CanInsertDigitalAnimation");

		this.RaisePropertyChanged("SelStripIndexes");
	}

	public void ReplaceSelectedStrips(List<int> val)
	{
		// Clears first, then adds without duplicates in first-occurrence order; for example [3, 1,
		// 3] becomes [3, 1].
		this.selectedStrips.Clear();

		foreach (int p in val)
		{
			if (this.selectedStrips.Contains(p))
				continue;

			this.selectedStrips.Add(p);
		}

		this.RaisePropertyChanged("SelectedStrip");

		this.RaisePropertyChanged("SelectedStrips");
		this.RaisePropertyChanged("SelectedOrderedStrips");

		this.RaisePropertyChanged("IsSomeStripSelected");
		this.RaisePropertyChanged("IsOnlyOneStripSelected");
		this.RaisePropertyChanged("IsDigitalStripSelected");
		this.RaisePropertyChanged("InsertAnalogAllowed");
		this.RaisePropertyChanged("InsertDigitalAllowed");
		this.RaisePropertyChanged("SelStripAnim");

		this.RaisePropertyChanged("IsAnyStripAnimationSelected");
		this.RaisePropertyChanged("IsNoStripAnimationSelected");
		this.RaisePropertyChanged("CanInsertAnalogAnimation");
		this.RaisePropertyChanged("CanInsertDigitalAnimation");

		this.RaisePropertyChanged("SelStripIndexes");
	}

	public void ClearSelectedStrips()
	{
		// Clears the selection and raises the notifications even when it was already empty.
		this.selectedStrips.Clear();

		this.RaisePropertyChanged("SelectedStrip");

		this.RaisePropertyChanged("SelectedStrips");
		this.RaisePropertyChanged("SelectedOrderedStrips");

		this.RaisePropertyChanged("IsSomeStripSelected");
		this.RaisePropertyChanged("IsOnlyOneStripSelected");
		this.RaisePropertyChanged("IsDigitalStripSelected");
		this.RaisePropertyChanged("InsertAnalogAllowed");
		this.RaisePropertyChanged("InsertDigitalAllowed");
		this.RaisePropertyChanged("SelStripAnim");

		this.RaisePropertyChanged("IsAnyStripAnimationSelected");
		this.RaisePropertyChanged("IsNoStripAnimationSelected");
		this.RaisePropertyChanged("CanInsertAnalogAnimation");
		this.RaisePropertyChanged("CanInsertDigitalAnimation");

		this.RaisePropertyChanged("SelStripIndexes");
	}

	/// <summary>
	/// What is selected in strip editor animation frame list
	/// </summary>
	public FrameAddress SelAnimFrameAddr
	{
		get => this.selAnimFrameAddr;
		// FrameAddress changes are raised under the explicit property name through
		// RaiseAndSetIfChanged.
		set => this.RaiseAndSetIfChanged(ref this.selAnimFrameAddr, value, "SelAnimFrameAddr");
	}

	/// <summary>
	/// Strip animation point index that is selected
	/// in strip editor
	/// </summary>
	public int SelAnimPointIndex
	{
		get => this.selAnimPointIndex;
		set => this.RaiseAndSetIfChanged(ref this.selAnimPointIndex, value, "SelAnimPointIndex");
	}

	/// <summary>
	/// Returns true if any stip animation is selected for edit
	/// </summary>
	public bool IsAnyStripAnimationSelected => this.SelStripAnim != null;

	/// <summary>
	/// returns true if no animation is selected for edit but
	/// only one strip is selected...
	/// </summary>
	public bool IsNoStripAnimationSelected
	{
		get
		{
			// True only when exactly one strip is selected and it has no animation selected; with
			// zero or several strips it is false.
			if (this.SelStripIndexes.Count == 1)
				return this.SelStripAnim == null;

			return false;
		}
	}

	/// <summary>
	/// Returns true if we are allowedd to insert analog
	/// animation into selVideoElement
	/// </summary>
	public bool CanInsertAnalogAnimation
	{
		get
		{
			// With strips selected, the result is true if at least one of them is analog or
			// digital; strips that are neither are ignored. With no strips, the selected video
			// element decides.
			if (this.selectedStrips.Count != 0)
			{
				bool hasAnalog = false;
				bool hasDigital = false;

				// Strips are read through the ApplicationController instance's context rather than
				// through this object's own WEStrips property.
				StripCollection wss = ApplicationController.GetInstance().Context.WEStrips;

				foreach (int id in this.selectedStrips)
				{
					LedStrip strip = wss.LEDStrips[id];

					if (strip.IsAnalog)
						hasAnalog = true;
					else if (strip.IsDigital)
						hasDigital = true;
				}

				return hasAnalog || hasDigital;
			}

			SceneElement element = this.SelVideoElement;
			// Without selected strips insertion is allowed only into a video element whose
			// generator is an IGColorEffect2D.
			return this.SelVideoElement != null && element.Generator is IGColorEffect2D;
		}
	}//end of CanInsertAnalogAnimation getter

	/// <summary>
	/// Returns true if we are allowedd to insert digital
	/// animation into selVideoElement
	/// </summary>
	public bool CanInsertDigitalAnimation
	{
		get
		{
			// Allows digital insertion only when every typed strip in the selection is digital; a
			// selection of one analog and one digital strip gives true for analog but false here.
			if (this.selectedStrips.Count != 0)
			{
				bool hasAnalog = false;
				bool hasDigital = false;

				StripCollection wss = ApplicationController.GetInstance().Context.WEStrips;

				foreach (int id in this.selectedStrips)
				{
					LedStrip strip = wss.LEDStrips[id];

					if (strip.IsAnalog)
						hasAnalog = true;
					else if (strip.IsDigital)
						hasDigital = true;
				}

				return hasDigital && !hasAnalog;

			}

			SceneElement element = this.SelVideoElement;
			return this.SelVideoElement != null && element.Generator is IGColorEffect2D;
		}
	}//end of CanInsertDigitalAnimation

	/// <summary>
	/// To determine if a grid still exists in list
	/// and is selected
	/// </summary>
	/// <param name="grid"></param>
	public bool IsGridSelected(PlotElement grid)
	{
		// A grid absent from WEGrids.Grids gives index -1, which compares equal when no grid is
		// selected (selectedGridIndex also -1).
		int index = WEGrids.Grids.IndexOf(grid);
		return this.selectedGridIndex == index;
	}

	/// <summary>
	/// Index of selected mapping
	/// </summary>
	public int SelMappingIndex
	{
		get => this.selectedMappingIndex;
		set
		{
			// No equality guard: every assignment stores the value and raises the two dependent
			// notifications.
			this.selectedMappingIndex = value;
			this.RaisePropertyChanged("SelectedMapping");
			this.RaisePropertyChanged("IsSomeMappingSelected");
		}
	}

	/// <summary>
	/// Which DMX item of selected Mapping is selected
	/// </summary>
	public int SelDMXItemIndex
	{
		get => this.selectedDMXItemIndex;
		set
		{
			if(this.selectedDMXItemIndex == value)
				return;

			// The output channel addresses give the DMX item priority, so they are re-raised with
			// it along with the analog insertion check.
			this.selectedDMXItemIndex = value;

			this.RaisePropertyChanged("SelDMXItemIndex");
			this.RaisePropertyChanged("SelDMXItem");

			this.RaisePropertyChanged("IsSomeDMXItemSelected");

			this.RaisePropertyChanged("InsertAnalogAllowed");

			this.RaisePropertyChanged("SelOutputChannelsAddresses");
			this.RaisePropertyChanged("IsSelectedSomeOutputChannels");
		}
	}

	/// <summary>
	/// Selected me output for edit
	/// </summary>
	public EthernetOutput2 SelectedMEOutput
	{
		get
		{
			// Uses only the first selected output index, and needs a selected mapping; the index
			// must be valid in that mapping's Ethernet outputs.
			if (this.selectedMEOutput.Count == 0)
				return null;

			if (this.SelectedMapping == null)
				return null;

			int val = this.selectedMEOutput[0];
			return this.SelectedMapping.Ethernet.Outputs[val];
		}
	}

	public AvaloniaList<EthernetOutput2> SelectedMEOutputs
	{
		get
		{
			// Builds a new list on each read, in selection order; with no mapping the list is
			// empty even when indexes are stored.
			AvaloniaList<EthernetOutput2> res = new AvaloniaList<EthernetOutput2>();

			if (this.SelectedMapping == null)
				return res;

			foreach (int selIndex in this.selectedMEOutput)
			{
				var output = this.SelectedMapping.Ethernet.Outputs[selIndex];
				res.Add(output);
			}

			return res;
		}
	}

	/// <summary>
	/// Returns indexes of the selected me outputs
	/// </summary>
	public IAvaloniaReadOnlyList<int> SelMEOutputIndexes => this.selectedMEOutput;

	public void SetSelectedMeOutputs(IList<int> values)
	{
		// Replaces the selection with the given values as they are, keeping their order and any
		// duplicates, and raises notifications unconditionally.
		this.selectedMEOutput.Clear();
		foreach (int val in values)
		{
			this.selectedMEOutput.Add(val);
		}

		this.RaisePropertyChanged("SelectedStripType");
		this.RaisePropertyChanged("SelMEOutputIndexes");
		this.RaisePropertyChanged("SelectedMEOutput");
		this.RaisePropertyChanged("SelectedMEOutputs");
		this.RaisePropertyChanged("IsSelectedSomeMEOutput");
		this.RaisePropertyChanged("IsSelectedSomeMEOutputOrMEOutputStrip");
		this.RaisePropertyChanged("IsSelectedSomeMEOutputOrSingleMEStrip");

		this.RaisePropertyChanged("SelOutputChannels");
		this.RaisePropertyChanged("SelOutputChannelsAddresses");
		this.RaisePropertyChanged("IsSelectedSomeOutputChannels");
	}

	public void ClearSelectedMeOutputs()
	{
		// Returns early on an empty selection so no notifications are raised; ResetSelection
		// relies on this when nothing was selected.
		if (this.selectedMEOutput.Count == 0)
			return;

		this.selectedMEOutput.Clear();

		this.RaisePropertyChanged("SelectedStripType");
		this.RaisePropertyChanged("SelMEOutputIndexes");
		this.RaisePropertyChanged("SelectedMEOutput");
		this.RaisePropertyChanged("SelectedMEOutputs");
		this.RaisePropertyChanged("IsSelectedSomeMEOutput");
		this.RaisePropertyChanged("IsSelectedSomeMEOutputOrMEOutputStrip");
		this.RaisePropertyChanged("IsSelectedSomeMEOutputOrSingleMEStrip");

		this.RaisePropertyChanged("SelOutputChannels");
		this.RaisePropertyChanged("SelOutputChannelsAddresses");
		this.RaisePropertyChanged("IsSelectedSomeOutputChannels");
	}

	/// <summary>
	/// Return addresses of the output channels that are selected:
	/// the selected dmx item, the selected me output strip
	/// or the selected me outputs
	/// </summary>
	public IAvaloniaReadOnlyList<StripRef> SelOutputChannelsAddresses
	{
		get
		{
			// Priority is DMX item, then selected output strip, then selected outputs; only the
			// first that applies is used, and an empty list is returned when none does.
			if (this.selectedDMXItemIndex != -1)
				return new AvaloniaList<StripRef>
				{
					new StripRef(StripRef.AddressKind.Dmx, this.selectedDMXItemIndex)
				};


			// The strip reference uses SelMEOutputStripAddr, which returns the same field compared
			// here.
			if (this.selectedStripAddr != StripAddress.GetZero())
				return new AvaloniaList<StripRef>
				{
					new StripRef(StripRef.AddressKind.Strip, this.SelMEOutputStripAddr)
				};

			// create a list of output selections 
			if (this.selectedMEOutput.Count != 0)
			{
				AvaloniaList<StripRef> outputChannels = new AvaloniaList<StripRef>();

				foreach (int id in this.selectedMEOutput)
				{
					// Each selected output becomes a strip reference with -1 as the second address
					// component; outputs [2, 5] give (2, -1) and (5, -1).
					outputChannels.Add(new StripRef(StripRef.AddressKind.Strip,
						new StripAddress(id, -1)));
				}

				return outputChannels;
			}

			return new AvaloniaList<StripRef>(); 
		}
	}

	/// <summary>
	/// Returns a value indicating if we have selected
	/// at least one output channel
	/// </summary>
	public bool IsSelectedSomeOutputChannels => this.SelOutputChannelsAddresses.Count != 0;

	/// <summary>
	/// Returns output channels of the selected me output strip or
	/// of the first strip of the selected me output
	/// 
	/// if none is selected null
	/// is returned
	/// </summary>
	public ChannelMapping SelOutputChannels
	{
		get
		{
			// A selected output strip wins; otherwise the first strip of the first selected output
			// is used, and an output without strips gives null.
			if (this.SelMEOutputStrip != null)
				return this.SelMEOutputStrip.OutputChannels;

			if (this.SelectedMEOutput != null)
			{
				if (this.SelectedMEOutput.Strips.Count != 0)
					return this.SelectedMEOutput.Strips[0].OutputChannels;
			}

			return null;
		}
	}

	/// <summary>
	/// Address of strip that is tied to ME Output
	/// </summary>
	public StripAddress SelMEOutputStripAddr
	{
		get => this.selectedStripAddr;
		set
		{
			if(this.selectedStripAddr == value)
				return;

			this.selectedStripAddr = value;

			// The strip type, channels and selection flags below all read this address, so each is
			// raised with it.
			this.RaisePropertyChanged("SelectedStripType");
			this.RaisePropertyChanged("SelMEOutputStripAddr");

			this.RaisePropertyChanged("SelMEOutputStrip");
			this.RaisePropertyChanged("IsSelectedSomeMEOutputStrip");
			this.RaisePropertyChanged("IsSelectedSomeMEOutputOrMEOutputStrip");
			this.RaisePropertyChanged("IsSelectedSomeMEOutputOrSingleMEStrip");

			this.RaisePropertyChanged("SelOutputChannels");
			this.RaisePropertyChanged("SelOutputChannelsAddresses");
			this.RaisePropertyChanged("IsSelectedSomeOutputChannels");
		}
	}

	public StripAddress SelMEOutputOrMEOutputStripAddr
	{
		get
		{
			// Here a selected output wins over a selected strip, the reverse of
			// SelOutputChannelsAddresses, and outputs are encoded with -1 as the strip component.
			if (this.selectedMEOutput.Count != 0)
				return new StripAddress(this.selectedMEOutput[0], -1);

			if (this.SelMEOutputStripAddr != StripAddress.GetZero())
				return this.SelMEOutputStripAddr;

			return StripAddress.GetZero();
		}
	}

	/// <summary>
	/// returns selection or null if none
	///
	/// this show is gotten from SelMappingIndex
	/// and index of DMX element is from SelDMXItemIndex
	/// </summary>
	public DmxOutput SelDMXItem
	{
		get
		{
			// Needs a selected mapping and a set item index; the index must be valid in that
			// mapping's DMX item list.
			if (this.SelectedMapping == null)
				return null;

			if (this.selectedDMXItemIndex == -1)
				return null;

			var itm = this.SelectedMapping.DMX.Items[selectedDMXItemIndex];
			return itm;
		}
	}

	/// <summary>
	/// Addresses of the selected segments
	/// </summary>
	public IAvaloniaReadOnlyList<GridCell> SelSegAddresses => this.selectedSegs;

	public bool IsAnySegmentSelected => this.selectedSegs.Count != 0;

	public bool IsOneSegSelected => this.selectedSegs.Count == 1;

	public void SetSelectedSegments(IEnumerable<GridCell> segs)
	{
		// Replaces the segment selection with the given cells in their order, then raises the list
		// and both count-based flags.
		this.selectedSegs.Clear();

		foreach (GridCell seg in segs)
			this.selectedSegs.Add(seg);

		this.RaisePropertyChanged("SelSegAddresses");

		this.RaisePropertyChanged("IsAnySegmentSelected");
		this.RaisePropertyChanged("IsOneSegSelected");
	}

	public void ClearSelectedSegments()
	{
		this.selectedSegs.Clear();

		this.RaisePropertyChanged("SelSegAddresses");

		this.RaisePropertyChanged("IsAnySegmentSelected");
		this.RaisePropertyChanged("IsOneSegSelected");
	}

	public bool IsSegmentSelected(GridCell seg)
	{
		// Uses the list's equality comparison on GridCell values.
		return this.selectedSegs.Contains(seg);
	}

	public PlotElement SelGrid
	{
		get
		{
			// Only -1 counts as no grid; any other index is used directly and must be in range of
			// WEGrids.Grids.
			if (this.selectedGridIndex == -1)
				return null;

			var grid = WEGrids.Grids[this.selectedGridIndex];
			return grid;
		}
	}

	public int SelGridIndex
	{
		get => this.selectedGridIndex;
		set
		{
			this.RaiseAndSetIfChanged(ref this.selectedGridIndex, value, "SelGridIndex");
			// SelGrid is raised on every assignment, even when RaiseAndSetIfChanged found the
			// index unchanged.
			this.RaisePropertyChanged("SelGrid");
		}
	}

	public IAvaloniaReadOnlyList<int> SelPoints => this.selectedPoints;

	public bool IsAnyPointSelected => this.selectedPoints.Count != 0;

	/// <summary>
	/// Finds index of given point of
	/// selected segment
	/// </summary>
	public int GetPointIndex(int pt)
	{
		// Returns the position of the point index within the selection, not the point itself; -1
		// when the point is not selected.
		return this.selectedPoints.IndexOf(pt);
	}

	public void SetSelectedPoints(IList<int> points)
	{
		this.selectedPoints.Clear();

		foreach (int item in points)
			this.selectedPoints.Add(item);

		this.RaisePropertyChanged("SelPoints");
		this.RaisePropertyChanged("IsAnyPointSelected");
	}

	public Segment SelFirstSegment
	{
		get
		{
			// Builds the full list of selected segments just to return its first entry, or null
			// when none is selected.
			List<Segment> items = GetSelectedSegments();
			if (items.Count == 0)
				return null;

			return items[0];
		}
	}

	public List<Segment> GetSelectedSegments()
	{
		AvaloniaList<LedStrip> strips = WEStrips.LEDStrips;
		List<Segment> segs = new List<Segment>();

		foreach (GridCell addr in this.selectedSegs)
		{
			// Row selects the LED strip and Column the segment inside it; both must be valid for
			// the current strip collection.
			LedStrip strip = strips[addr.Row];
			Segment seg = strip.Segments[addr.Column];

			segs.Add(seg);
		}

		return segs;
	}

	public List<BezierPt> GetSelectedBezierPoints()
	{
		List<Segment> segs = GetSelectedSegments();
		// Points are only meaningful for a single segment, so any other count returns null.
		if (segs == null || segs.Count != 1)
			return null;

		Segment seg = segs[0];
		List<BezierPt> pts = new List<BezierPt>();

		foreach (int index in this.selectedPoints)
		{
			// Each selected point index must be valid in the segment's Points list.
			BezierPt ptPnt = seg.Points[index];
			pts.Add(ptPnt);
		}

		return pts;
	}

	public StripAnimation ToStripAnimation(AnimationAddress addr)
	{
		StripAnimation anim = null;

		// Tries the strip position, then the video element reference, then the library address;
		// the first one that is set decides, and null is returned when none is set or the library
		// has no entry.
		if (addr.Primary != StripPosition.Empty)
		{
			anim = this.workspace.GetStripAnimation(addr.Primary);
		}

		else if (addr.Secondary != VideoElementRef.Unset)
		{
			anim = this.workspace.GetVideoElementAnimation(addr.Secondary);
		}

		else if (addr.Tertiary != AddressKind.Unassigned)
		{
			LibraryAnimation libAnim = this.library.GetAnimationAt(addr.Tertiary);

			if (libAnim != null)
				anim = libAnim.Animation;
		}

		return anim;
	}

	public AnimationAddress ToAnimationAddress(StripAnimation anim)
	{
		// Reverse of ToStripAnimation in the same order: workspace strip position, then video
		// element, then library; Default when the animation is null or found nowhere.
		if (anim == null)
			return AnimationAddress.Default;

		StripPosition position = this.workspace.GetStripPosition(anim);
		if (position != StripPosition.Empty)
			return new AnimationAddress(position);

		VideoElementRef elementRef = this.workspace.GetVideoElementRef(anim);
		if (elementRef != VideoElementRef.Unset)
			return new AnimationAddress(elementRef);

		AddressKind libraryAddr = this.library.LocateStripAnimation(anim);
		if (libraryAddr != AddressKind.Unassigned)
			return new AnimationAddress(libraryAddr);

		return AnimationAddress.Default;

	}

	/// <summary>
	/// Returns all selected points of the selected
	/// segment
	/// </summary>
	public List<PointAddress> GetSelectedPixelPoints()
	{
		// Works only with exactly one selected segment; otherwise an empty list is returned rather
		// than null.
		if (this.selectedSegs.Count != 1)
			return new List<PointAddress>();

		GridCell seg = this.selectedSegs[0];
		// The segment's points are reloaded by the workspace before their addresses are built from
		// the selected point indexes.
		this.workspace.ReloadPoints(seg);

		List<PointAddress> pts = new List<PointAddress>();

		foreach (int selIndex in this.selectedPoints)
			pts.Add(new PointAddress(seg.Row, seg.Column, selIndex, false, false));

		return pts;
	}

	public bool IsSomeStripSelected => this.SelectedStrip != null;

	public bool IsOnlyOneStripSelected
	{
		// Counts stored strip indexes only; IsSomeStripSelected instead checks SelectedStrip.
		get => this.selectedStrips.Count == 1;
	}

	/// <summary>
	/// Returns true is selected is
	/// digital
	/// </summary>
	public bool IsDigitalStripSelected
	{
		get
		{
			if (this.SelectedStrip != null)
				return this.SelectedStrip.IsDigital;

			return false;
		}
	}

	/// <summary>
	/// Returns true if a digital strip, a mapping
	/// and a me output are selected
	/// </summary>
	public bool InsertDigitalAllowed
	{
		get
		{
			// Requires a digital selected strip, a selected mapping and a resolvable selected
			// output; any missing piece gives false.
			if (this.SelectedStrip != null && this.SelectedStrip.IsDigital)
			{
				if (this.SelectedMapping != null)
					return SelectedMEOutput != null;
			}

			return false;
		}
	}

	/// <summary>
	/// Returns true if an analog strip and a mapping
	/// are selected
	/// </summary>
	public bool InsertAnalogAllowed
	{
		get
		{
			// Requires an analog selected strip and a selected mapping; no output needs to be
			// selected.
			if (this.SelectedStrip != null && this.SelectedStrip.IsAnalog)
			{
				if (this.SelectedMapping != null)
					return this.SelectedMapping != null;
			}

			return false;
		}
	}

	/// <summary>
	/// Returns true if a mapping is selected
	/// </summary>
	public bool IsSomeMappingSelected => this.SelectedMapping != null;

	/// <summary>
	/// returns true if selected dmx item is not null
	/// </summary>
	public bool IsSomeDMXItemSelected => this.SelDMXItem != null;

	/// <summary>
	/// Returns true if Selected MEOutputStrip is.... selected
	/// </summary>
	public bool IsSelectedSomeMEOutputStrip => this.SelMEOutputStripAddr != StripAddress.GetZero();

	/// <summary>
	/// Returns true if Selected me output id is... selected
	/// </summary>
	public bool IsSelectedSomeMEOutput => this.selectedMEOutput.Count != 0;

	/// <summary>
	/// Returns true if either
	/// SelMEOutputStrip or selectedMEOutput selection properties are selected
	/// </summary>
	public bool IsSelectedSomeMEOutputOrMEOutputStrip
	{
		get
		{
			if (IsSelectedSomeMEOutput)
				return true;

			return IsSelectedSomeMEOutputStrip;
		}
	}

	/// <summary>
	/// Returns true if selection exists (and is valid)
	/// which represents one strip
	/// </summary>
	public bool IsSelectedSomeMEOutputOrSingleMEStrip
	{
		get
		{
			// Selected outputs count directly; a selected strip counts only when its parent output
			// holds exactly one strip.
			if (IsSelectedSomeMEOutput)
				return true;

			if (!IsSelectedSomeMEOutputStrip)
				return false;

			return this.SelMEOutputStrip.ParentOutput.Strips.Count == 1;
		}
	}

	/// <summary>
	/// Return selected ME |Strip| type
	/// or
	/// Selected me strips
	/// </summary>
	public StripType SelectedStripType
	{
		get
		{
			// A strip whose parent output has exactly one strip reports the parent's type;
			// otherwise the first selected output's type, or NotSet when nothing resolves.
			if (this.SelMEOutputStrip != null
			    && this.SelMEOutputStrip.ParentOutput.Strips.Count == 1)
				return this.SelMEOutputStrip.ParentOutput.StripType;

			EthernetOutput2 itm = this.SelectedMEOutput;

			if (itm == null)
				return StripType.NotSet;

			return itm.StripType;
		}
	}

	public bool AreAllDevicesConnected
	{
		get
		{
			// Holds the shared read lock while iterating the mappings; an empty mapping list gives
			// false, and three of three connected gives true.
			using (LockManager.Instance.ReadLock())
			{
				Workspace2 ws = ApplicationController.GetInstance().Context.Workspace;
				AvaloniaList<NetMapping> mappings = ws.WEMapping.NetMappings;

				int numConnected = 0;

				foreach (NetMapping mapping in mappings)
				{
					if (mapping.IsConnected)
						numConnected++;
				}

				return mappings.Count != 0 && mappings.Count == numConnected;
			}
		}
	}

	public bool IsAnyDeviceConnected
	{
		get
		{
			// Holds the read lock and stops at the first connected mapping; false for an empty
			// list.
			using (LockManager.Instance.ReadLock())
			{
				Workspace2 ws = ApplicationController.GetInstance().Context.Workspace;
				AvaloniaList<NetMapping> mappings = ws.WEMapping.NetMappings;

				foreach (NetMapping mapping in mappings)
				{
					if (mapping.IsConnected)
						return true;
				}

				return false;
			}
		}
	}

	public bool IsSomeDeviceDisconnected
	{
		get
		{
			// True only for a mixed state: at least one mapping connected and at least one not;
			// for example one of three connected gives true, none of three gives false.
			using (LockManager.Instance.ReadLock())
			{
				Workspace2 ws = ApplicationController.GetInstance().Context.Workspace;
				AvaloniaList<NetMapping> mappings = ws.WEMapping.NetMappings;

				int numConnected = 0;

				foreach (NetMapping mapping in mappings)
				{
					if (mapping.IsConnected)
						numConnected++;
				}

				return (mappings.Count != 0 && 0 < numConnected && numConnected < mappings.Count);
			}
		}
	}

	public bool AreAllDevicesDisconnected
	{
		get
		{
			// An empty mapping list counts as all disconnected here, so with no mappings this is
			// the only one of the four connection flags that is true.
			using (LockManager.Instance.ReadLock())
			{
				Workspace2 ws = ApplicationController.GetInstance().Context.Workspace;
				AvaloniaList<NetMapping> mappings = ws.WEMapping.NetMappings;

				int numConnected = 0;

				foreach (NetMapping mapping in mappings)
				{
					if (mapping.IsConnected)
						numConnected++;
				}

				return numConnected == 0;
			}
		}
	}

	/// <summary>
	/// Returns list of strip types that we support
	/// </summary>
	public AvaloniaList<StripType> StripTypes => StripType.Strips;

	public int OutputFPS
	{
		get => this.outputFps;
		set
		{
			if(this.outputFps == value)
				return;

			// Stores the current output frame rate and raises it with its read-only mirror.
			this.outputFps = value;
			this.RaisePropertyChanged("OutputFPS");
			this.RaisePropertyChanged("OutputFPSReadonly");
		}
	}

	public int OutputFPSReadonly => this.outputFps;

	/// <summary>
	/// Notifying wrapper around the public field displayScenePreviewInShow; the effect colour
	/// properties below wrap their public fields the same way.
	/// </summary>
	public bool DisplayScenePreviewInShow
	{
		get => this.displayScenePreviewInShow;
		set
		{
			if(this.displayScenePreviewInShow == value)
				return;

			this.displayScenePreviewInShow = value;

			this.RaisePropertyChanged("DisplayScenePreviewInShow");
			this.RaisePropertyChanged("DisplayScenePreviewInShowReadonly");
		}
	}

	public bool DisplayScenePreviewInShowReadonly => this.displayScenePreviewInShow;

	public ColorRGBW EffectForegroundColor
	{
		get => this.effectForegroundColor;
		set
		{
			if(this.effectForegroundColor == value)
				return;

			this.effectForegroundColor = value;

			this.RaisePropertyChanged("EffectForegroundColor");
			this.RaisePropertyChanged("EffectForegroundColorReadonly");
		}
	}

	public ColorRGBW EffectForegroundColorReadonly => this.effectForegroundColor;

	public ColorRGBW EffectBackgroundColor
	{
		get => this.effectBackgroundColor;
		set
		{
			if(this.effectBackgroundColor == value)
				return;

			this.effectBackgroundColor = value;

			this.RaisePropertyChanged("EffectBackgroundColor");
			this.RaisePropertyChanged("EffectBackgroundColorReadonly");
		}
	}

	public ColorRGBW EffectBackgroundColorReadonly => this.effectBackgroundColor;

	public ColorRGBW SelectedEffectColor
	{
		get => this.selectedEffectColor;
		set
		{
			if(this.selectedEffectColor == value)
				return;

			this.selectedEffectColor = value;

			this.RaisePropertyChanged("SelectedEffectColor");
			this.RaisePropertyChanged("SelectedEffectColorReadonly");
		}
	}

	public ColorRGBW SelectedEffectColorReadonly => this.selectedEffectColor;

	public ColorRGBW WaveColor
	{
		get => this.waveColor;
		set
		{
			if(this.waveColor == value)
				return;

			this.waveColor = value;

			this.RaisePropertyChanged("WaveColor");
			this.RaisePropertyChanged("WaveColorReadonly");
		}
	}

	public ColorRGBW WaveColorReadonly => this.waveColor;

	/// <summary>
	/// Despite its name the property stores videoPreviewSizeIndex, the value bound by the preview
	/// size selector.
	/// </summary>
	public int VideoPreviewSize
	{
		get => this.videoPreviewSizeIndex;
		set
		{
			if(this.videoPreviewSizeIndex == value)
				return;

			this.videoPreviewSizeIndex = value;

			this.RaisePropertyChanged("VideoPreviewSize");
			this.RaisePropertyChanged("VideoPreviewSizeReadonly");
		}
	}

	public int VideoPreviewSizeReadonly => this.videoPreviewSizeIndex;

	public int VideoPreviewFPS
	{
		get => this.videoPreviewFPS;
		set
		{
			if(this.videoPreviewFPS == value)
				return;

			this.videoPreviewFPS = value;

			this.RaisePropertyChanged("VideoPreviewFPS");
			this.RaisePropertyChanged("VideoPreviewFPSReadonly");
		}
	}

	public int VideoPreviewFPSReadonly => this.videoPreviewFPS;

	public bool PrioritizeTopLayers
	{
		get => this.prioritizeTopLayers;
		set
		{
			if(this.prioritizeTopLayers == value)
				return;

			this.prioritizeTopLayers = value;

			this.RaisePropertyChanged("PrioritizeTopLayers");
			this.RaisePropertyChanged("PrioritizeTopLayersReadonly");
		}
	}

	public bool PrioritizeTopLayersReadonly => this.prioritizeTopLayers;

	/// <summary>
	/// What should be done when an animation is dropped
	/// onto another animation
	/// </summary>
	public SplitMode SplitAnimationMode
	{
		get => this.splitMode;
		set
		{
			if(this.splitMode == value)
				return;

			// The three boolean views each compare against one mode, so all of them are raised for
			// radio-style bindings.
			this.splitMode = value;

			this.RaisePropertyChanged("SplitAnimationMode");
			this.RaisePropertyChanged("SplitAnimationMode_Yes");
			this.RaisePropertyChanged("SplitAnimationMode_No");
			this.RaisePropertyChanged("SplitAnimationMode_AlwaysAskMe");
		}
	}

	/// <summary>
	/// Whether an animation replaces another one
	/// </summary>
	public ReplaceMode ReplacingAnimationMode
	{
		get => this.replacingMode;
		set
		{
			if(this.replacingMode == value)
				return;

			// The two boolean views below use the spelling ReplacingANimation, and the
			// notifications use that same spelling so bindings match.
			this.replacingMode = value;

			this.RaisePropertyChanged("ReplacingAnimationMode");
			this.RaisePropertyChanged("ReplacingANimation_Yes");
			this.RaisePropertyChanged("ReplacingANimation_AlwaysAskMe");
		}
	}

	public bool SplitAnimationMode_Yes => this.splitMode == SplitMode.Yes;

	public bool SplitAnimationMode_No => this.splitMode == SplitMode.No;

	public bool SplitAnimationMode_AlwaysAskMe => this.splitMode == SplitMode.AlwaysAskUser;

	public bool ReplacingANimation_Yes => this.replacingMode == ReplaceMode.Yes;

	public bool ReplacingANimation_AlwaysAskMe => this.replacingMode == ReplaceMode.AlwaysAskUser;

	/// <summary>
	/// gets or sets the player that is active atm
	/// </summary>
	public TimelinePlayer Player
	{
		get => this.player;
		set
		{
			// Equal values return early, so reassigning the current player neither deactivates nor
			// reactivates it.
			if (this.player == value)
                return;

			// The previous player is deactivated before the field changes, so only one player is
			// active through this property at a time.
			if (this.player != null)
				this.player.Deactivate();

			this.player = value;

            if (this.player != null)
            {
                // The new player is activated and receives the current GlobalRepeat; the
                // GlobalRepeat setter does not push later changes into the active player.
                this.player.Activate();
                this.player.Repeat = GlobalRepeat;
            }

            // The show views and SelectedSceneWithOff depend on whether a player exists, so they
            // are raised with it.
            this.RaisePropertyChanged("Player");
			this.RaisePropertyChanged("SelectedPlayerShow");
			this.RaisePropertyChanged("SelectedPlayerShowWithOff");
			this.RaisePropertyChanged("SelectedSceneWithOff");
		}
	}

	/// <summary>
	/// Gets the show that the current player is bound to
	///
	/// returns null if no player is selected (assinged)
	/// </summary>
	public Show SelectedPlayerShow
	{
		get
		{
			if (this.player == null)
				return null;

			Show show = this.player.Show;

			return show;
		}
	}

	/// <summary>
	/// Returns SelectedPlayerShow, or 
	/// the off show when neither a player
	/// nor a scene is selected
	/// </summary>
	public Show SelectedPlayerShowWithOff
	{
		get
		{
			// Mirrors SelectedSceneWithOff: null when a scene is selected without a player, the
			// Off show when neither exists, otherwise the player's show.
			if (this.player == null && this.SelectedScene != null)
			{
				return null;
			}

			if (this.player == null)
				return ShowOffValues.GetInstance();

			Show show = player.Show;

			return show;
		}
	}

	/// <summary>
	/// are we looping the current show?
	/// </summary>
	public bool GlobalRepeat
	{
		get => this.repeatAll;
		set
		{
			if(this.repeatAll == value)
				return;

			// Stores the flag and raises its mirror and negation; the active player keeps the
			// Repeat value it received when it was assigned.
			this.repeatAll = value;

            this.RaisePropertyChanged("GlobalRepeat");
            this.RaisePropertyChanged("GlobalRepeatReadonly");
            this.RaisePropertyChanged("IsGlobalRepeatDisabled");
		}
	}

	public bool IsGlobalRepeatDisabled => !this.repeatAll;

	public bool GlobalRepeatReadonly => GlobalRepeat;

	/// <summary>
	/// All cleanup/reset etc
	/// </summary>
	public void ResetSelection()
	{
		// Assigning null through the property deactivates the current player before any other
		// selection is cleared.
		this.Player = null;

		// SelectScene reads SelectedBank, so the scene is deselected while the bank index is still
		// valid and only then is the bank cleared.
		if (SelBankIndex != -1)
			SelectScene(null, false);

		// Timeline events are unselected while the show index still indicates a selection, before
		// SelShowIndex is set to -1.
		if (this.selectedShow != -1 && MainWindow != null)
			MainWindow.MainWindowModel.UnselectAllEvents();

		// Each index is cleared through its property so every dependent notification fires; strip,
		// segment and point selections and the edited scene or command are left as they are.
		SelBankIndex = -1;
		SelShowIndex = -1;
		SelDMXItemIndex = -1;
		SelMEOutputStripAddr = StripAddress.GetZero();
		SelMappingIndex = -1;
		SelAnimPointIndex = -1;
		SelAnimFrameAddr = FrameAddress.Unassigned;

		SelLibGroupIndex = -1;

		ActiveControlType = null;

		SelVideoElementIndex = -1;

		ClearSelectedMeOutputs();
		HighlightedScene = null;

		SelExampleListItemIndex = -1;
	}

	/// <summary>
	/// Last opened window in the core
	/// list
	/// </summary>
	public LSSWindow LastOpenedWindow
	{
		// The window list is used as a stack: the newest registered window is at the end.
		get
		{
			if(this.lssWindows.Count == 0)
				return null;

			return this.lssWindows[this.lssWindows.Count-1];
		}
	}

	/// <summary>
	/// Window opened before the last one
	/// </summary>
	public LSSWindow PrevLastOpenedWindow
	{
		get
		{
			// Needs at least two registered windows, otherwise null.
			if (lssWindows.Count < 2)
				return null;

			return lssWindows[lssWindows.Count - 2];
		}
	}

	/// <summary>
	/// Returns the first opened window as main window
	/// or null if none is opened
	/// </summary>
	public LSS.GUI.MainWindow.MainWindow MainOpenedWindow
	{
		get
		{
			if (this.lssWindows.Count == 0)
				return null;

			// Expects the first registered window to be a MainWindow; the direct cast throws
			// InvalidCastException otherwise.
			LSS.GUI.MainWindow.MainWindow mwin = (LSS.GUI.MainWindow.MainWindow) this.lssWindows[0];
			return mwin;
		}
	}

	/// <summary>
	/// Last opened new design shell view
	/// </summary>
	public ShellView LastOpenedShellView
	{
		get
		{
			if (this.lssNewWindows.Count == 0)
				return null;

			return this.lssNewWindows[this.lssNewWindows.Count - 1];
		}
	}

	/// <summary>
	/// Shell view opened before the last one
	/// </summary>
	public ShellView PrevLastOpenedShellView
	{
		get
		{
			if (lssNewWindows.Count < 2)
				return null;

			return lssNewWindows[lssNewWindows.Count - 2];
		}
	}
	/// <summary>
	/// Returns the first opened shell view if it is a main view
	/// or null
	/// </summary>
	public LSS.GUI.NewDesign.MainWindow.MainView MainOpenedNewWindow
	{
		get
		{
			if (this.lssNewWindows.Count == 0)
				return null;

			// The as cast returns null when the first shell view is not a MainView; MainShellView
			// below computes the same value.
			LSS.GUI.NewDesign.MainWindow.MainView mwin = this.lssNewWindows[0] as LSS.GUI.NewDesign.MainWindow.MainView;
			return mwin;
		}
	}

	/// <summary>
	/// Returns the first opened shell view if it is a main view
	/// or null
	/// </summary>
	public LSS.GUI.NewDesign.MainWindow.MainView MainShellView
	{
		get
		{
			if (this.lssNewWindows.Count == 0)
				return null;

			LSS.GUI.NewDesign.MainWindow.MainView mwin = this.lssNewWindows[0] as LSS.GUI.NewDesign.MainWindow.MainView;
			return mwin;
		}
	}

	/// <summary>
	/// Registers an opened window and disables
	/// floating dock windows of the previous one
	/// </summary>
	public void AddOpenedWindow(LSSWindow lssw)
	{
		// The previous top window is told it lost activation, and hit testing is turned off in its
		// floating dock windows so they ignore input while the new window is on top.
		if (lssWindows.Count != 0)
		{
			LSSWindow oldWin = lssWindows[lssWindows.Count - 1];
			oldWin.OnUnactivateByOpeningDialogWindow();

			ParentDockWindow[] pdws = oldWin.ParentDockWindows;

			foreach (ParentDockWindow pdw in pdws)
			{
				if (pdw.IsFloating)
					((Avalonia.Input.InputElement)pdw.Content).IsHitTestVisible = false;
			}
		}

		this.lssWindows.Add(lssw);

		// Rendering is active only when the new top window is the main window; opening a dialog
		// over the main window passes false.
		if (RenderingContext != null)
			RenderingContext.SetActive(lssw is LSS.GUI.MainWindow.MainWindow);
	}

	/// <summary>
	/// Register new design shell view on the list of shell views
	/// </summary>
	public void AddOpenedShellView(ShellView lssw)
	{
		// The new view becomes both the top of the shell view stack and the active shell view.
		this.lssNewWindows.Add(lssw);
		this.activeShellView = lssw;

		if (RenderingContext != null)
			RenderingContext.SetActive(lssw is LSS.GUI.NewDesign.MainWindow.MainView);
	}

	/// <summary>
	/// Unregisters a closed window and enables
	/// floating dock windows of the previous one
	/// </summary>
	public void RemoveOpenedWindow(LSSWindow lssw)
	{
		// List.Remove drops the first matching entry; the window now on top then decides whether
		// rendering is active.
		this.lssWindows.Remove(lssw);

		if (LastOpenedWindow != null)
			RenderingContext.SetActive(LastOpenedWindow is LSS.GUI.MainWindow.MainWindow);

		if (lssWindows.Count != 0)
		{
			LSSWindow oldWin = lssWindows[lssWindows.Count - 1];
			// The window now on top is reactivated and its floating dock windows accept input
			// again, undoing what AddOpenedWindow did.
			oldWin.OnActivateByClosingDialogWindow();

			ParentDockWindow[] pdws = oldWin.ParentDockWindows;

			foreach (ParentDockWindow pdw in pdws)
			{
				if (pdw.IsFloating)
					((Avalonia.Input.InputElement)pdw.Content).IsHitTestVisible = true;
			}
		}
	}

	/// <summary>
	/// Unregister shell view item from the list of new design shell views
	/// </summary>
	public void RemoveOpenedShellView(ShellView lssw)
	{
		// Rendering activation follows the shell view now on top; activeShellView is updated only
		// when a shell view remains, so it keeps its previous value once the list is empty.
		this.lssNewWindows.Remove(lssw);

		if (LastOpenedWindow != null)
			RenderingContext.SetActive(LastOpenedShellView is LSS.GUI.NewDesign.MainWindow.MainView);

		if (LastOpenedShellView != null)
			this.activeShellView = LastOpenedShellView;
	}

	/// <summary>
	/// Returns found opened window whose type is requested
	/// in args or null
	/// </summary>
	public LSSWindow FindOpenedWindowByType(Type t)
	{
		// Searches from the newest window down and matches the exact runtime type, so subclasses
		// of t are not found.
		for (int i = lssWindows.Count - 1; 0 <= i; i--)
		{
			LSSWindow w = lssWindows[i];

			if (w.GetType() == t)
				return w;
		}

		return null;
	}

	/// <summary>
	/// Creates new command control for edit
	/// based on command type name
	/// </summary>
	public CommandUC CreateCommandUC(IEditCommand cmd, ActionKind tmp)
	{
		CommandUC ret;
		// The control type name is the command class name plus "UC" in CommandUC's namespace; a
		// command class X maps to that namespace's XUC.
		string type = cmd.GetType().Name;
		string str = type + "UC";
		string name = typeof(CommandUC).Namespace;
		// Type.GetType with a namespace-qualified name that has no assembly part searches only the
		// calling assembly and the core library, and returns null when nothing matches.
		Type t = Type.GetType(name + "." + str);

		ret = null;

		try
		{
			// The control must have a constructor taking the command and the action kind; a
			// missing type or failing constructor is caught, logged and turns into null.
			ret = Activator.CreateInstance(t, cmd, tmp) as CommandUC;
		}
		catch (Exception)
		{
			EZLogger.Info("");
		}

		if(ret == null)
			return null;

		return ret;
	}

	/// <summary>
	/// Creates new design command control for edit
	/// based on command type name, or falls back
	/// to CreateCommandUC
	/// </summary>
	public object CreateCommandControl(IEditCommand cmd, ActionKind tmp)
	{
		// Tries the new design control type named after the command class with "UC2" appended in
		// the new design commands namespace, and falls back to CreateCommandUC when it is absent
		// or its construction throws.
		string type = cmd.GetType().Name;
		string str = type + "UC2";
		var name2 = "LSS.GUI.NewDesign.Commands";
		Type t = Type.GetType(name2 + "." + str);

		if (t == null)
			return CreateCommandUC(cmd, tmp);

		try
		{
			return Activator.CreateInstance(t, cmd, tmp);
		}
		catch
		{
			return CreateCommandUC(cmd, tmp);
		}
	}
	
	/// <summary>
	/// Takes the loop handling flag if it is free
	/// </summary>
	public bool TryEnterLock()
	{
		// Returns false without changing anything when the flag is already taken; a caller that
		// receives true must call ExitLock to release it.
		if (this.handleLoops)
			return false;

		this.handleLoops = true;
		return true;
	}

	/// <summary>
	/// Releases the loop handling flag
	/// </summary>
	public void ExitLock()
	{
		this.handleLoops = false;
	}

	/// <summary>
	/// Notifies about changes of device connection state
	/// </summary>
	public void RaiseDeviceConnectionChanged()
	{
		// The four connection flags are computed from the mappings on read, so code that changes a
		// connection state must call this for bound views to update.
		this.RaisePropertyChanged("AreAllDevicesConnected");
		this.RaisePropertyChanged("IsAnyDeviceConnected");
		this.RaisePropertyChanged("IsSomeDeviceDisconnected");
		this.RaisePropertyChanged("AreAllDevicesDisconnected");
	}

	/// <summary>
	/// Stops sound from playing (in case sound is playing at the moment)
	/// </summary>
	public void StopSound()
	{
		// Runs a StopSound command against this context instead of stopping SoundPlayer or
		// ExternalSoundProcess directly.
		LSS.Commands.Controls.StopSound cmd = new LSS.Commands.Controls.StopSound();
		cmd.Execute(this);
	}//end of StopSound method

	#region network and server updates properties
	/// <summary>
	/// Newest available version
	/// </summary>
	public string NewAvailableVersion
	{
		// Update-check state: each of the four properties below stores its value and raises a
		// notification only when the value changes.
		get => this.newest_version;
		set
		{
			if(this.newest_version == value)
				return;

			this.newest_version = value;
			this.RaisePropertyChanged("NewAvailableVersion");
		}
	}

	/// <summary>
	/// Gets new version release date
	/// </summary>
	public DateTime? NewVersionReleaseDate
	{
		get => this.newest_releasedate;
		set
		{
			if(this.newest_releasedate == value)
				return;

			this.newest_releasedate = value;
			this.RaisePropertyChanged("NewVersionReleaseDate");
		}
	}

	/// <summary>
	/// Gets last new version window shown date
	/// </summary>
	public DateTime? LastNewVersionWindowShownDate
	{
		get => this.lastnewest_shownwindowdate;
		set
		{
			if(this.lastnewest_shownwindowdate == value)
				return;

			this.lastnewest_shownwindowdate = value;
			this.RaisePropertyChanged("LastNewVersionWindowShownDate");
		}
	}

	/// <summary>
	/// Returns last shown server version string
	/// </summary>
	public string LastShownServerVersion
	{
		get => this.lastnewest_version;
		set
		{
			if(this.lastnewest_version == value)
				return;

			this.lastnewest_version = value;
			this.RaisePropertyChanged("LastShownServerVersion");
		}
	}
	#endregion
}//end of ActionContext class
