/*
 * Hosts a timeline editing view: the constructor builds the two context menus and the side panels,
 * and assigning Timeline swaps the bound timeline. A swap unregisters and resets the old one
 * through Deinit, registers the new one with the application context, and resets view, mouse and
 * playback state in InitWithTimeline before raising the Show notification. Playback controls look
 * up a player cached per timeline in AppContext and act by sending start, stop, pause and repeat
 * commands through the application controller. Snap helpers choose a grid step from the timeline's
 * resolution. Button handlers hold the global write lock while they run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reactive;
using System.Security.Cryptography;
using System.Threading;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Threading;
using DynamicData;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using Avalonia.Platform.Storage;
using Avalonia.VisualTree;
using LSS.GUI.Timelines;
using LSS.GUI.Timelines.Editor;
using FenbeRa;
using FenbeRa.SystemUtils;
using ReactiveUI;
using SkiaSharp;
using Color = SkiaSharp.SKColor;
using Colors = SkiaSharp.SKColors;
using Path = Avalonia.Controls.Shapes.Path;
using Point = Avalonia.Point;
using Rectangle = Avalonia.Controls.Shapes.Rectangle;
using File = System.IO.File;

namespace LSS.GUI.MainWindow
{
    public partial class TimelineUC : ChildWidget
    {
        #region private members

        /// <summary>
        /// Start at -1 here; InitWithTimeline resets both to 0 each time a timeline is bound.
        /// </summary>
        private int mouseX = -1;
        private int mouseY = -1;
        /// <summary>
        /// InitWithTimeline replaces this with a 20 ms timer and Deinit sets it to null, so each
        /// Deinit has to follow an InitWithTimeline.
        /// </summary>
        private System.Timers.Timer outsideMovingTimer = new System.Timers.Timer();
        private long mouseOffsetTime = -1;
        private int mouseOffsetLine = -1;

        private Dictionary<SceneItem, SKBitmap> scenesPreviews = new Dictionary<SceneItem, SKBitmap>();
        private string rememberMusicFile = "";

        /// <summary>
        /// InitWithTimeline sets the visible window to start 0 with duration 3000; Deinit sets both
        /// to 0.
        /// </summary>
        private long startVisibleTime = -1;
        private long visibleDuration = -1;

        private long startPlayingTime = -1;

        private Timeline timeline;

        /// <summary>
        /// TimelineState.TimePosition saved by Play and PlayFromHighlight, and written back by
        /// Stop.
        /// </summary>
        private long rememberedTimePosBeforePlay = -1;

        private TimelineEvent parentEvent;
        private TimelineEditor timelineEditor;
        private bool mouseIsPressed;
        private Point dragOverLastMousePoint;

        private bool ignoreTimePosChanged;
        private bool ignoreNextMouseEvent;

        private bool rightWasDown;

        private bool clickOnContent;

        private bool scrollBarIsMoved;

        private Timeline movingTimelinePreviewTime;

        private ClockSynchronizer defaultPlayerSource;

        private Timeline tempTimeline;

        /// <summary>
        /// Minimum pixel width a snap step must exceed; GetSnapTime and GetSnapResolution compare
        /// candidate / Resolution against it.
        /// </summary>
        const int gridStepSize = 4;

        private TimelineTopPanel topPanel;
        private TimelineLeftPanel leftPanel;

        private ContextMenu timelineMenu;
        private ContextMenu trackMenu;

        private Show show;

        private static Action<object> layoutCallback;

        private int[] possibleZooms = {
            1, 2, 5, 10, 20, 50, 100, 200, 400, 800, 1600, 3200, 6400
        };

        private ToolTips toolTips = new ToolTips();

        #endregion

        #region constructor
        /// <summary>
        /// The menus go into Resources first, and the fields below then read them back from there,
        /// so this order must be kept.
        /// </summary>
        public TimelineUC()
        {
            this.InitializeComponent();
            // The markup (TimelineUC.axaml) lacks the two menus its code-built copy (TimelineUC.2.axaml.cs) holds.
            this.Resources["TimelineContextMenu"] = TimelineBuilders.BuildContextMenu(this);
            this.Resources["TrackContextMenu"] = TimelineBuilders.BuildTrackContextMenu(this);

            this.timelineMenu = this.Resources["TimelineContextMenu"] as ContextMenu;
            this.trackMenu = this.Resources["TrackContextMenu"] as ContextMenu;

            // Only the timeline menu gets an Opened handler here; the track menu is stored without
            // one.
            this.timelineMenu.Opened += TimelineContextMenu_Opened;

            // Gives the rendering widget a back reference to this control so it can reach the
            // control's state.
            this.glWidget.TimelineUC = this;

            this.topPanel = new TimelineTopPanel(this);
            this.leftPanel = new TimelineLeftPanel(this);


        }

        #endregion

        #region public instance succeptible members
        /// <summary>
        /// The setter takes the global write lock, but Show's own setter ignores the value, so the
        /// property only changes through the SetAndRaise calls in the Timeline setter.
        /// </summary>
        public static readonly DirectProperty<TimelineUC, Show> ShowProperty =
            AvaloniaProperty.RegisterDirect<TimelineUC, Show>(
                nameof(Show),
                o => o.Show,
                (o, v) =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        o.Show = v;
                    }
                },
                unsetValue: null,
                defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// Bindings go through the Timeline setter while holding the global write lock, so the
        /// whole swap sequence runs under that lock.
        /// </summary>
        public static readonly DirectProperty<TimelineUC, Timeline> TimelineProperty =
            AvaloniaProperty.RegisterDirect<TimelineUC, Timeline>(
                nameof(Timeline),
                o => o.Timeline,
                (o, v) =>
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        o.Timeline = v;
                    }
                },
                unsetValue: null,
                defaultBindingMode: BindingMode.OneWay);

        public MainWindow MainWindow => (MainWindow)this.ParentWindow;
        public TimelineTopPanel TopPanel => this.topPanel;
        public TimelineLeftPanel LeftPanel => this.leftPanel;

        public TimelineOpenGLWindow MainPanel => this.glWidget;
        public MainWindowModel MainWindowModel => this.MainWindow?.MainWindowModel;

        /// <summary>
        /// The getter always reads the show from the current timeline, and the show field exists
        /// only to back the change notification.
        /// </summary>
        public Show Show
        {
            get => this.timeline?.GetShow();
            set
            {
                // nothing
            }
        }

        public TimelineGraphUC GraphWindow => this.graphWindow;
        public ToolTips ToolTips => this.toolTips;


        /// <summary>
        /// The old timeline is unregistered and torn down before the field changes, and the new one
        /// is registered before InitWithTimeline runs. Show is raised last, after the duration,
        /// scrollbar and player controls are updated.
        /// </summary>
        public Timeline Timeline
        {
            get => this.timeline;
            set
            {
                // Same reference assigned again: nothing is reset, re-registered or raised.
                if (this.timeline == value)
                    return;

                bool sameTimeline = this.timeline == value;

                if (this.timeline != null)
                {
                    // Removes the old timeline's registration so the application context no longer
                    // maps it to this control.
                    ApplicationController.GetInstance().Context.RemoveMainTimelineControl(this.timeline);
                    this.Deinit();
                }

                // Stores the new value and raises TimelineProperty in a single step.
                this.SetAndRaise(TimelineProperty, ref this.timeline , value);

                if (this.timeline != null)
                {
                    ApplicationController.GetInstance().Context.AddMainTimelineControl(this.timeline, this);
                }               
 
                // Clearing the timeline also raises Show as null and skips all initialisation.
                if (this.timeline == null)
                {
                    SetAndRaise(ShowProperty, ref this.show, null);
                    return;
                }

                // Passes null as the parent event, so a timeline bound this way is treated as
                // having no parent event.
                this.InitWithTimeline(value, null);
                this.rememberMusicFile = "";

                this.timeline = this.timeline;

                if (this.timeline == null)
                {
                    SetAndRaise(ShowProperty, ref this.show, null);
                    return;
                }

                // Duration, scrollbar and player controls are refreshed before the redraw so the
                // frame uses the new timeline's values.
                this.UpdateWorkingDuration();
                this.UpdateHScrollbar();
                this.UpdatePlayerControls();

                if (sameTimeline)
                    return;
   
                this.Redraw();

                // Raised last so that Show listeners see a fully initialised control.
                this.SetAndRaise(ShowProperty, ref this.show, this.timeline.GetShow());

            }
        }

        #endregion

        #region public instance members

        public void Activate()
        {
             
        }

        public void Deactivate()
        {
           
        }

        /// <summary>
        /// Falls back to "Timeline" when there is no timeline or the timeline has no show;
        /// otherwise it shows the show's name.
        /// </summary>
        public string Title
        {
            get
            {
                if (this.timeline == null)
                    return "Timeline";

                if (this.timeline.GetShow() == null)
                    return "Timeline";
                
                return this.timeline.GetShow().Name;
            }
        }

        /// <summary>
        /// Needs a non-null timeline. True only for authoring-time range mode on a timeline that
        /// does not belong to a scene event.
        /// </summary>
        public bool CanAutoChangingDuration
        {
            get
            {
                if (this.timeline.GetRangeMode() != IntervalMode.BY_AUTHORING_TIME)
                    return false;
                if (this.IsTimelineOfSceneEvent())
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Same shape as CanAutoChangingDuration but for sync-time range mode, so the two
        /// properties are never both true.
        /// </summary>
        public bool CanCustomChangingDuration
        {
            get
            {
                if (this.timeline.GetRangeMode() != IntervalMode.BY_SYNC_TIME)
                    return false;
                if (this.IsTimelineOfSceneEvent())
                    return false;
                return true;
            }
        }


        /// <summary>
        /// Integer division, so for example a MouseSensitive of 10 gives 3.
        /// </summary>
        public int SizeControlWidth
        {
            get { return this.WindowContext.MouseSensitive / 3; }
        }


        /// <summary>
        /// The setter only stores the value; it neither redraws nor updates the scrollbar.
        /// </summary>
        public long VisibleTime
        {
            get => this.startVisibleTime;
            set
            {
                if (this.startVisibleTime == value)
                    return;
                this.startVisibleTime = value;
            }
        }

        /// <summary>
        /// Like VisibleTime, the setter only stores the value and redraws nothing.
        /// </summary>
        public long VisibleDuration
        {
            get => this.visibleDuration;
            set
            {
                if (this.visibleDuration == value)
                    return;
                this.visibleDuration = value;
            }
        }

        /// <summary>
        /// The width is truncated before it is multiplied. For example, a width of 800.6 with
        /// Resolution 5 gives 800 * 5 = 4000 time units.
        /// </summary>
        public long VisibleContentDuration => (long) this.Bounds.Width * timeline.GetState().Resolution;

        public int MouseOffsetLine => this.mouseOffsetLine;

        public long MouseOffsetTime => this.mouseOffsetTime;

        /// <summary>
        /// Builds a new Rect from the rendering widget's bounds, in the coordinates of the widget's
        /// parent.
        /// </summary>
        public Rect ContentRect
        {
            get
            {
                var b = this.glWidget.Bounds;
                return new Rect(b.X, b.Y, b.Width, b.Height);
            }
        }

        public TimelineEditor Editor => this.timelineEditor;

        /// <summary>
        /// Fixed height of 32 for the top panel.
        /// </summary>
        public double TopPanelHeight => 32;
        /// <summary>
        /// 62% of the configured track height, at least 30. For example, height 40 gives 24.8, so
        /// 30 is used; height 60 gives 37.2.
        /// </summary>
        public double LeftPanelWidth => Math.Max(ApplicationController.GetInstance().Context.WESettings.TrackHeight * 0.62, 30);

        public ContextMenu TimelineMenu => this.timelineMenu;
        public ContextMenu TrackMenu => this.trackMenu;



        #endregion

        #region private instance members
        /// <summary>
        /// Resets all per-timeline state, creates a fresh temporary timeline and a clock
        /// synchronizer for the show, and clears the preview time. It then subscribes the layout
        /// and drag-drop handlers that Deinit removes, and refreshes the buttons, the player
        /// controls and the drawing.
        /// </summary>
        protected void InitWithTimeline(Timeline timeline, TimelineEvent parentEvent)
        {
            var c = ApplicationController.GetInstance().Context;

            // A new 20 ms timer is created on each call; Deinit stops it, detaches its handler and
            // drops it.
            this.outsideMovingTimer = new System.Timers.Timer(20);
            this.outsideMovingTimer.Elapsed += OutsideMovingTimer_Elapsed;

            this.mouseIsPressed = false;

            this.tempTimeline = new Timeline();

            this.rememberMusicFile = "";

            this.startPlayingTime = 0L;
            this.startVisibleTime = 0L;
            this.visibleDuration = 3000L;
            this.rememberedTimePosBeforePlay = 0;


            this.parentEvent = parentEvent;

            this.movingTimelinePreviewTime = null;

            this.rightWasDown = false;

            this.clickOnContent = false;

            this.mouseX = 0;
            this.mouseY = 0;
            this.mouseOffsetTime = 0L;
            this.mouseOffsetLine = 0;

            this.ignoreTimePosChanged = false;
            this.ignoreNextMouseEvent = false;

            this.timelineEditor = null;

            // Uses the parameter's show, which in the Timeline setter is the same timeline that
            // was just stored.
            this.defaultPlayerSource = new ClockSynchronizer(timeline.GetShow());

            // -1 means no preview time, which is how AddMarkerOnPreviewTime detects that there is
            // nothing to mark.
            ApplicationController.GetInstance().Context.RenderingContext.GetPreviewController().SetPreviewTime(-1L);

            // initialize the editor
            this.LayoutUpdated += this.TimelineUC_LayoutUpdated;
            // The editor is created after the layout subscription and receives this control as its
            // owner.
            this.timelineEditor = new TimelineEditor(this);

            this.AddHandler(DragDrop.DropEvent, this.TimelineUC_Drop);
            this.AddHandler(DragDrop.DragOverEvent, this.TimelineUC_DragOver);

            // DragLeave is not subscribed on macOS, and Deinit applies the same platform test so
            // that adds and removes stay paired.
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                this.AddHandler(DragDrop.DragLeaveEvent, this.TimelineUC_DragLeave);
            }
            this.AddHandler(DragDrop.DragEnterEvent, this.TimelineUC_DragEnter);

            this.UpdateButtons();
            this.UpdatePlayerControls();
            this.Redraw();
        }

        /// <summary>
        /// Reverses InitWithTimeline's subscriptions and resets state. Unlike Init, it leaves the
        /// visible duration at 0 and drops the editor.
        /// </summary>
        public void Deinit()
        {
            this.RemoveHandler(DragDrop.DropEvent, this.TimelineUC_Drop);
            this.RemoveHandler(DragDrop.DragOverEvent, this.TimelineUC_DragOver);
            if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                this.RemoveHandler(DragDrop.DragLeaveEvent, this.TimelineUC_DragLeave);
            }
            this.RemoveHandler(DragDrop.DragEnterEvent, this.TimelineUC_DragEnter);

            this.LayoutUpdated -= this.TimelineUC_LayoutUpdated;

            // The timer is stopped and its handler detached before the reference is dropped, so no
            // tick reaches a torn-down control.
            this.outsideMovingTimer.Stop();
            this.outsideMovingTimer.Elapsed -= OutsideMovingTimer_Elapsed;
            this.outsideMovingTimer = null;

            this.mouseIsPressed = false;


            this.tempTimeline = new Timeline();

            this.rememberMusicFile = "";

            this.startPlayingTime = 0L;
            this.startVisibleTime = 0L;
            this.visibleDuration = 0L;
            this.rememberedTimePosBeforePlay = 0L;


            this.parentEvent = null;

            this.movingTimelinePreviewTime = null;

            this.rightWasDown = false;

            this.clickOnContent = false;

            this.mouseX = 0;
            this.mouseY = 0;
            this.mouseOffsetTime = 0L;
            this.mouseOffsetLine = 0;

            this.ignoreTimePosChanged = false;
            this.ignoreNextMouseEvent = false;

            this.timelineEditor = null;
          
        }


        /// <summary>
        /// Needs a non-null timeline, unlike GetSnapResolution. It picks the first step whose width
        /// in pixels (step / Resolution, integer division) exceeds gridStepSize, then rounds to the
        /// nearest multiple. For example, Resolution 20 gives 50/20 = 2 and 100/20 = 5, so the step
        /// is 100; time 1234 becomes (1234+50)/100*100 = 1200, and 1250 becomes 1300.
        /// </summary>
        public long GetSnapTime(long time)
        {
            var selector = new List<long>();
            selector.Add(1);
            selector.Add(5);
            selector.Add(10);
            selector.Add(50);
            selector.Add(100);
            selector.Add(500);
            selector.Add(1000);
            selector.Add(5000);
            selector.Add(10000);
            selector.Add(50000);
            selector.Add(100000);
            selector.Add(500000);
            selector.Add(1000000);
            selector.Add(5000000);
            selector.Add(10000000);
            selector.Add(50000000);
            selector.Add(100000000);

            // If no step in the table is wide enough, this stays at 1 and the time is returned
            // unchanged.
            long selected = 1L;
            for (int i = 0; i < selector.Count; i++)
            {
                var candidate = selector[i];
                if (gridStepSize < candidate / this.timeline.GetState().Resolution)
                {
                    selected = candidate;
                    break;
                }
            }

            selector.Clear();

            return ((time + selected/2) / selected) * selected;
        }

        /// <summary>
        /// Returns the same step GetSnapTime would pick, or 1 when there is no timeline or no step
        /// is wide enough. For example, Resolution 300 gives 1000/300 = 3, which fails, and
        /// 5000/300 = 16, so the result is 5000.
        /// </summary>
        public long GetSnapResolution()
        {
            if (this.timeline == null)
                return 1L;

            var selector = new List<long>();
            selector.Add(1);
            selector.Add(5);
            selector.Add(10);
            selector.Add(50);
            selector.Add(100);
            selector.Add(500);
            selector.Add(1000);
            selector.Add(5000);
            selector.Add(10000);
            selector.Add(50000);
            selector.Add(100000);
            selector.Add(500000);
            selector.Add(1000000);
            selector.Add(5000000);
            selector.Add(10000000);
            selector.Add(50000000);
            selector.Add(100000000);

            var resolution = this.timeline.GetState().Resolution;
            for (int i = 0; i < selector.Count; i++)
            {
                var candidate = selector[i];
                if (gridStepSize < candidate / resolution)
                {
                    selector.Clear();
                    return candidate;
                }
            }

            selector.Clear();
            return 1L;
        }


        /// <summary>
        /// Adds a marker at the preview time through an undoable window command; nothing happens
        /// when there is no preview time or a marker already sits at exactly that time.
        /// </summary>
        public void AddMarkerOnPreviewTime()
        {
            var prevTime = ApplicationController.GetInstance().Context.RenderingContext.GetPreviewController().GetPreviewTime();
            if (prevTime == -1)
                return;

            var target = this.Timeline;

            // do not add marker at the same position
            var markers = target.GetMarkers();
            foreach (var time in markers)
                if (time == prevTime)
                    return;

            // The returned bool is not checked; the selection is passed to the command either way.
            Timeline.TryGetSelection(out ShowSelection selection, target);
            this.WindowContext.ExecuteCommand(new TimelineMarkerAction(selection, prevTime), true);
        }

        /// <summary>
        /// Keeps the cached player when its source has the same runtime type (and, for music, the
        /// same file). Otherwise it removes and deactivates the cached player, creates one from the
        /// new source for the show, and makes it the global player. The old player is disposed only
        /// once the new one is installed.
        /// </summary>
        public void SetSource(ActiveSynchronizer source, string file)
        {
            var playerFromCache = AppContext.GetTimelinePlayer(timeline);
            // For music sources only a matching file counts as unchanged; a different file falls
            // through and rebuilds the player.
            if (source.GetType() == typeof(MusicSynchronizer) && playerFromCache != null && (source.GetType() == playerFromCache.Source.GetType()))
            {
                MusicSynchronizer music = (MusicSynchronizer)playerFromCache.Source;
                if (music.GetFile() == file)
                    return;
            }
            else
            {
                if (playerFromCache != null && (source.GetType() == playerFromCache.Source.GetType()))
                    return;
            }

            if (playerFromCache != null)
            {
                AppContext.SetTimelinePlayer(timeline, null);
                playerFromCache.Deactivate();
            }

            var show = timeline.GetShow();
            // This return happens after the old player was already removed, so the timeline is
            // left without one.
            if (show == null)
                return;


            AppContext.SetTimelinePlayer(timeline, source.CreatePlayer(
                show));

            var player = AppContext.GetTimelinePlayer(timeline);

            AppContext.Player = player;

            playerFromCache?.Dispose();
 

            if (source.GetType() == typeof(MusicSynchronizer))
            {
                MusicSynchronizer music = (MusicSynchronizer)source;
                // The file is set on the source after the player has been created from it.
                music.SetFile(file);
            }


            player.UpdateControls(this);
            UpdateButtons();
        }

        /// <summary>
        /// Needs a cached player for this timeline; it stops at the highlight time and then
        /// refreshes the buttons.
        /// </summary>
        public void StopPlayer()
        {
            var player = AppContext.GetTimelinePlayer(timeline);
            if (player.IsPlaying)
            {
                player.Stop(timeline.GetState().HighlightTime);
            }

            UpdateButtons();
        }

        /// <summary>
        /// Null-safe when no player exists yet. The grid toggle mirrors the application-wide grid
        /// flag.
        /// </summary>
        public void UpdateButtons()
        {
            var player = AppContext.GetTimelinePlayer(timeline);
            player?.UpdateControls(this);

            this.gridButton.IsChecked = AppContext.IsUsedGridInTimeline;
        }

        private void playerSourceButton_Click(object sender, RoutedEventArgs e)
        {
            this.playerSourceContextMenu.PlacementTarget = this.playerSourceButton;
            this.playerSourceContextMenu.Open();
        }

        /// <summary>
        /// Pauses when a player is playing; otherwise, including when there is no player, it starts
        /// playback from the range start.
        /// </summary>
        public void playButton_OnClick(
            object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                TimelinePlayer player = AppContext.GetTimelinePlayer(timeline);
                if (player != null)
                {
                    if (player.IsPlaying)
                    {
                        this.Pause();
                        return;
                    }
                }

                this.Play();
            }
          
        }

        /// <summary>
        /// Needs a cached player. A running player is stopped; otherwise playback starts from the
        /// highlight time.
        /// </summary>
        public void PlayStop()
        {
            var player = AppContext.GetTimelinePlayer(timeline);
            if (player.IsPlaying)
            {
                this.Stop();
                return;
            }

            this.PlayFromHighlight();
        }

        /// <summary>
        /// Needs a cached player. Like PlayStop, but it pauses instead of stopping and resumes
        /// through Play.
        /// </summary>
        public void PlayPause()
        {
            var player = AppContext.GetTimelinePlayer(timeline);
            if (player.IsPlaying)
            {
                this.Pause();
                return;
            }

            this.Play();
        }

        /// <summary>
        /// When the range start sits exactly on the highlight time, it is reset to 0 first. For
        /// example, range start 500 with highlight 500 plays from 0.
        /// </summary>
        public void Play()
        {
            var cfg = ApplicationController.GetInstance().Context.LiveSettings;
            if (this.timeline.GetRangeStart() == this.timeline.GetState().HighlightTime)
                this.timeline.SetRangeStart(0L);

            // Stop writes this position back so the view returns to where it was before playback.
            this.rememberedTimePosBeforePlay = this.timeline.GetState().TimePosition;

            // Selects this timeline and starts from the range start with the from-highlight flag
            // false, both sent as one composite command.
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(new SelectTimelineCommand(this.timeline), 
                new StartTimeAction(this.timeline.GetRangeStart(), false, StartTimeAction.RepeatSetting.FROM_MODEL_POSITION), true, ""),
                ActionKind.None, false, false);
        }

        public void PlayFromHighlight()
        {
            this.rememberedTimePosBeforePlay = this.timeline.GetState().TimePosition;

            // The flag here is true, which is the case Stop handles through
            // IsPlayingFromHighlightTime.
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(new SelectTimelineCommand(this.timeline), 
                new StartTimeAction(this.timeline.GetState().HighlightTime, true, StartTimeAction.RepeatSetting.FROM_MODEL_POSITION), true, ""),
                ActionKind.None, false, false);

        }

        /// <summary>
        /// Returns false when there is no player or nothing is playing or paused. Either way of
        /// stopping first restores the remembered scroll position.
        /// </summary>
        public bool Stop()
        {
            var player = AppContext.GetTimelinePlayer(timeline);
            if (player == null)
                return false;


            // Highlight playback stops at the highlight time; other playback stops at 0.
            if (player.IsPlayingFromHighlightTime)
            {
                this.timeline.GetState().TimePosition = this.rememberedTimePosBeforePlay;
                this.UpdateHScrollbar();
                ApplicationController.GetInstance().ExecuteCommand(new StopShowAction(this.timeline.GetState().HighlightTime, false),
                    ActionKind.None, false, false);

                return true;
            }
            
            if (player.IsPlaying || player.IsPaused)
            {
                this.timeline.GetState().TimePosition = this.rememberedTimePosBeforePlay;
                this.UpdateHScrollbar();
                ApplicationController.GetInstance().ExecuteCommand(new StopShowAction(0L, false),
                    ActionKind.None, false, false);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Does nothing without a player; otherwise it sends the pause command.
        /// </summary>
        public void Pause()
        {
            var player = AppContext.GetTimelinePlayer(timeline);
            if (player == null)
                return;

            ApplicationController.GetInstance().ExecuteCommand(new StopShowAction2(), ActionKind.None, false, false);
        }

        /// <summary>
        /// Always sends the LOOP repeat kind through the controller; the player lookup result is
        /// not used.
        /// </summary>
        public void ToggleRepeat()
        {
            var player = AppContext.GetTimelinePlayer(timeline);

            ApplicationController.GetInstance().ExecuteCommand(new RepeatModeAction(SetRepeatAction.RepeatKind.LOOP),
                ActionKind.None, false, false);
        }

        public void playFromButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (Timeline == null)
                    return;

                this.PlayFromHighlight();
            }
        }

        public void stopButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                this.Stop();
            }
        }

        public void repeatButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (Timeline == null)
                    return;

                this.ToggleRepeat();
            }
        }


        public void addMarkerButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (Timeline == null)
                    return;

                this.AddMarkerOnPreviewTime();
            }
        }

        #endregion

        /// <summary>
        /// Flips the application-wide grid flag, updates the snap menu of the last opened window,
        /// and redraws with the new setting.
        /// </summary>
        private void gridButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (LockManager.Instance.WriteLock())
            {
                var aCtx = ApplicationController.GetInstance().Context;
                var openWindow = aCtx.LastOpenedWindow;
                aCtx.IsUsedGridInTimeline = !aCtx.IsUsedGridInTimeline;
                openWindow.UpdateMenuSnap();
                this.Redraw();

            }
        }
    }
}
