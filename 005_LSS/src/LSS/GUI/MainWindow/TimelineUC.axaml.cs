/*
 * Hosts one Timeline in an Avalonia control: it keeps the view and mouse state used by the editor
 * and side panels, works out grid snapping from the current zoom, and drives playback through the
 * player the application context keeps for each timeline. Assigning Timeline unregisters the old
 * timeline and runs Deinit, then registers the new one and runs InitWithTimeline, which resets
 * state, builds the TimelineEditor and attaches the drag-and-drop handlers. Button handlers take
 * the LockManager write lock and call Play, Pause, Stop and the like, which mostly send actions
 * through ApplicationHost. SetSource replaces the player bound to the timeline.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using SkiaSharp;

using LSS;
using LSS.GUI.Timelines;
using LSS.GUI.Timelines.Editor;

using LSS.GUI.MainWindow.Widgets;
using Avalonia;
using Avalonia.Media;
using Avalonia.Controls;
using LSS.GUI.MainWindow;
using Avalonia.Interactivity;
using Avalonia.Input;
using System.ComponentModel;
using Avalonia.Markup.Xaml;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Threading;
using Avalonia.Utilities;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using LSS.GUI.ConcreteCommands;
using FenbeRa;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow
{
	public partial class TimelineUC : ChildWidget
	{
		/// <summary>
		/// Last mouse position in control pixels; -1 until InitWithTimeline sets both to 0.
		/// </summary>
		int				mouseX					= -1;
		int				mouseY					= -1;
		bool			mouseIsPressed			= false;
		Point			dragOverLastMousePoint	= new Point();
		bool			ignoreTimePosChanged	= false;
		bool			ignoreNextMouseEvent	= false;
		/// <summary>
		/// Replaced by a 20 ms timer in every InitWithTimeline call; Deinit stops it, detaches the
		/// handler and sets it to null.
		/// </summary>
		System.Timers.Timer outsideMovingTimer	= new System.Timers.Timer();
		bool			rightWasDown			= false;
		bool			clickOnContent			= false;
		bool			scrollBarIsMoved		= false;
		Timeline		movingTimelinePreviewTime	= null;

		static Action<object> pendingAction;
	
		/// <summary>
		/// Exposed read-only through MouseOffsetTime and MouseOffsetLine; both are reset to 0 by
		/// InitWithTimeline and Deinit.
		/// </summary>
		long			mouseOffsetTime			= -1;
		int				mouseOffsetLine			= -1;

		protected Dictionary<Scene, SKBitmap> scenesPreviews = new Dictionary<Scene, SKBitmap>();
		protected Timeline timeline = null;
		protected TimelineEvent	parentEvent							= null;
		protected TimelineEditor timelineEditor						= null;
		protected string		rememberMusicFile					= "";
		/// <summary>
		/// View window in the same time units as MsPerPixel; InitWithTimeline starts at 0 with a
		/// span of 3000.
		/// </summary>
		protected long			startVisibleTime					= -1;
		protected long			visibleDuration						= -1;
		protected long			startPlayingTime					= -1;
		/// <summary>
		/// Scroll time captured by Play and PlayFromHighlight, written back into the view settings
		/// by Stop.
		/// </summary>
		protected long			rememberedTimePosBeforePlay			= -1;
		/// <summary>
		/// Zoom steps in ascending order.
		/// </summary>
		protected int[]			possibleZooms						= { 1, 2, 5, 10, 20, 50, 100, 200, 400, 800, 1600, 3200, 6400 };
		protected ToolTips		toolTips							= new ToolTips();

		/// <summary>
		/// Minimum pixel width of one snap step; GetSnapTime and GetSnapResolution pick the first
		/// resolution whose step is wider than this.
		/// </summary>
		protected const int		gridStepSize						= 4;
		protected TimelineTopPanel topPanel;
		protected TimelineLeftPanel leftPanel;

		protected ContextMenu	timelineMenu;
		protected ContextMenu   trackMenu;

		/// <summary>
		/// The setter takes the global write lock before assigning Timeline, so a binding change
		/// uses the same lock as the button handlers. The default binding mode is OneWay.
		/// </summary>
		public static readonly DirectProperty<TimelineUC, Timeline> TimelineProperty =
			 AvaloniaProperty.RegisterDirect<TimelineUC, Timeline>(
				 nameof(Timeline),
				 get => get.timeline,
				 (set, value) =>
				 {
					 using var lk = LockManager.Instance.WriteLock();
					 set.Timeline = value;
				 },
				 unsetValue: null,
				 defaultBindingMode: Avalonia.Data.BindingMode.OneWay);
		
		ScenePreview show = null;
		/// <summary>
		/// The show field only backs the SetAndRaise notifications; reads go through Show, which
		/// asks the timeline for its show.
		/// </summary>
		public static readonly DirectProperty<TimelineUC, ScenePreview> ShowProperty =
			 AvaloniaProperty.RegisterDirect<TimelineUC, ScenePreview>(
				 nameof(Show),
				 get => get.Show,
				 (set, value) =>
				 {
					 using var lk = LockManager.Instance.WriteLock();
					 set.Show = value;
				 },
				 defaultBindingMode: Avalonia.Data.BindingMode.OneWay);

		/// <summary>
		/// Created from the timeline's show in each InitWithTimeline call.
		/// </summary>
		ClockSynchronizer defaultPlayerSource = null;
		Timeline tempTimeline = new Timeline();


		/// <summary>
		/// Both context menus are looked up in the control's Resources. The Opened subscription
		/// needs TimelineContextMenu to be present there.
		/// </summary>
		public TimelineUC()
		{
			InitializeComponent();
			
			timelineMenu = Resources["TimelineContextMenu"] as ContextMenu;
			trackMenu	= Resources["TrackContextMenu"] as ContextMenu;
			timelineMenu.Opened += TimelineContextMenu_Opened;

			// glWidget receives its back-reference before the panels are built.
			glWidget.TimelineUC = this;

			topPanel = new TimelineTopPanel(this);
			leftPanel = new TimelineLeftPanel(this);
		}
		public MainWindow MainWindow
		{
			get { return ApplicationHost.GetInstance().Context.MainWindow; }
		}
		public TimelineTopPanel TopPanel
		{
			get { return topPanel; }
		}
		public TimelineLeftPanel LeftPanel
		{
			get { return leftPanel; }
		}
		public TimelineOpenGLWindow MainPanel
		{
			get { return glWidget; }
		}
		public MainWindowModel MainWindowModel
		{
			get
			{
				// Returns null while the application has no main window.
				if (MainWindow == null) return null;
				return MainWindow.MainWindowModel;
			}
		}

		public ScenePreview Show
		{
			get
			{
				if (timeline == null)
					return null;
				return timeline.GetShow();
			}
			set
			{
			}
		}

		public TimelineGraphUC GraphWindow
		{
			get
			{
				return graphWindow;
			}
		}

		public ToolTips ToolTips
		{
			get { return toolTips; }
		}

		/// <summary>
		/// Order matters: the old timeline is removed from the context and Deinit detaches its
		/// handlers and timer before the field changes. The new timeline is registered next and
		/// then initialised. A null value raises a null Show and stops there. Otherwise duration,
		/// scrollbar and player controls are refreshed before the redraw and the Show notification.
		/// </summary>
		public Timeline Timeline
		{
			get { return timeline; }
			set
			{
				if (timeline == value) return;
				bool isNew = (timeline == value);
				if (timeline != null)
				{
					ApplicationHost.GetInstance().Context.RemoveMainWindowTimeline(timeline);
					Deinit();
				}
				SetAndRaise(TimelineProperty, ref timeline, value);
				if( timeline != null)
					ApplicationHost.GetInstance().Context.AddMainWindowTimeline(timeline, this);

				if (timeline == null)
				{
					SetAndRaise(ShowProperty, ref show, null);
					return;
				}
				else
				{
					InitWithTimeline(value, null);
					rememberMusicFile = "";

					timeline = timeline;
					if (timeline == null)
					{
						SetAndRaise(ShowProperty, ref show, null);
						return;
					}

					UpdateWorkingDuration();
					UpdateHScrollbar();
					UpdatePlayerControls();

					if (isNew)
					{
						return;
					}

					Redraw();
					SetAndRaise(ShowProperty, ref show, timeline.GetShow());
				} 
			}
		}

		public void Activate()
		{
		}

		public void Deactivate()
		{
		}
		public string Title
		{
			get
			{
				// Falls back to "Timeline" when there is no timeline or it has no show.
				if (timeline == null)
					return "Timeline";
				if (timeline.GetShow() == null)
					return "Timeline";
				return timeline.GetShow().Name;;
			}
		}

		public bool CanAutoChangingDuration
		{
			get
			{
				// Needs a non-null timeline; auto mode does not count for the timeline of a scene
				// event.
				return (timeline.GetDurationMode() == DurationMode.Auto) && !IsTimelineOfSceneEvent();
			}
		}

		public bool CanCustomChangingDuration
		{
			get
			{
				return (timeline.GetDurationMode() == DurationMode.Custom) && !IsTimelineOfSceneEvent();
			}
		}

		public int SizeControlWidth
		{
			get
			{
				// Integer division, so a MouseSensitive of 10 gives 3.
				return WindowContext.MouseSensitive / 3;
			}
		}

		public long VisibleTime
		{
			get { return startVisibleTime; }
			set
			{
				if (startVisibleTime == value) return;
				startVisibleTime = value;
			}
		}
		public long VisibleDuration
		{
			get { return visibleDuration; }
			set
			{
				if (visibleDuration == value) return;
				visibleDuration = value;
			}
		}
		public long VisibleContentDuration
		{
			get
			{
				// The control width is truncated to whole pixels and multiplied by MsPerPixel,
				// e.g. 800 px at 20 per pixel gives 16000.
				return (long)(Bounds.Width) * timeline.GetViewSettings().MsPerPixel;
			}
		}

		public int MouseOffsetLine
		{
			get { return mouseOffsetLine; }
		}

		public long MouseOffsetTime
		{
			get { return mouseOffsetTime; }
		}

		public Rect ContentRect
		{
			get
			{
				Rect realRect = glWidget.Bounds;
				return new Rect(realRect.X, realRect.Y, realRect.Width, realRect.Height);
			}
		}

		public TimelineEditor Editor
		{
			get { return timelineEditor; }
		}

		public double TopPanelHeight
		{
			get { return 32; }
		}

		public double LeftPanelWidth
		{
			get
			{
				// Track height times 0.62, but at least 30: a height of 40 gives 24.8 and so 30,
				// and a height of 100 gives 62.
				return Math.Max(ApplicationHost.GetInstance().Context.WESettings.TrackHeight * 0.62, 30);
			}
		}

		public ContextMenu TimelineMenu
		{
			get { return timelineMenu; }
		}

		public ContextMenu TrackMenu
		{
			get { return trackMenu; }
		}

		/// <summary>
		/// Resets the per-timeline state and builds a new editor for this control. The timer is
		/// created and subscribed here but not started. A preview time of -1 on the media manager
		/// means no preview position.
		/// </summary>
		protected void InitWithTimeline(Timeline timeline, TimelineEvent parentEvent)
		{
			var app = ApplicationHost.GetInstance().Context;

			outsideMovingTimer = new System.Timers.Timer(20);
			outsideMovingTimer.Elapsed += OutsideMovingTimer_Elapsed;
			mouseIsPressed = false;
			tempTimeline = new Timeline();
			{
				rememberMusicFile = "";
				startPlayingTime = 0;
				startVisibleTime = 0;
				visibleDuration = 3 * 1000;
				rememberedTimePosBeforePlay = 0;
				this.parentEvent = parentEvent;
				movingTimelinePreviewTime = null;
				rightWasDown = false;
				clickOnContent = false;
				mouseX = 0;
				mouseY = 0;
				mouseOffsetTime = 0;
				mouseOffsetLine = 0;
				ignoreTimePosChanged = false;
				ignoreNextMouseEvent = false;

				timelineEditor = null;

				defaultPlayerSource = new ClockSynchronizer(timeline.GetShow());
			}

			app.RenderingContext.GetMediaManager().SetPreviewTime(-1);

			this.LayoutUpdated += TimelineUC_LayoutUpdated;
			timelineEditor = new TimelineEditor(this);
			this.AddHandler(DragDrop.DropEvent, TimelineUC_Drop);
			this.AddHandler(DragDrop.DragOverEvent, TimelineUC_DragOver);

			// DragLeave is attached only outside macOS, and Deinit must test the same condition
			// when it removes the handler.
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				this.AddHandler(DragDrop.DragLeaveEvent, TimelineUC_DragLeave);
			}
			this.AddHandler(DragDrop.DragEnterEvent, TimelineUC_DragEnter);

			UpdateButtons();
			UpdatePlayerControls();
			Redraw();
		}
		/// <summary>
		/// Mirrors InitWithTimeline: it removes the same handlers, releases the timer and clears
		/// the state. Unlike InitWithTimeline it sets visibleDuration to 0 and creates no editor.
		/// </summary>
		public void Deinit()
		{
			this.RemoveHandler(DragDrop.DropEvent, TimelineUC_Drop);
			this.RemoveHandler(DragDrop.DragOverEvent, TimelineUC_DragOver);
			if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			{
				this.RemoveHandler(DragDrop.DragLeaveEvent, TimelineUC_DragLeave);
			}
			this.RemoveHandler(DragDrop.DragEnterEvent, TimelineUC_DragEnter);
			this.LayoutUpdated -= TimelineUC_LayoutUpdated;
			outsideMovingTimer.Stop();
			outsideMovingTimer.Elapsed -= OutsideMovingTimer_Elapsed;
			outsideMovingTimer = null;
			mouseIsPressed = false;
			tempTimeline = new Timeline();
			{
				rememberMusicFile = "";
				startPlayingTime = 0;
				startVisibleTime = 0;
				visibleDuration = 0;
				rememberedTimePosBeforePlay = 0;
				parentEvent = null;
				movingTimelinePreviewTime = null;
				rightWasDown = false;
				clickOnContent = false;
				mouseX = 0;
				mouseY = 0;
				mouseOffsetTime = 0;
				mouseOffsetLine = 0;
				ignoreTimePosChanged = false;
				ignoreNextMouseEvent = false;

				timelineEditor = null;
			}
		}

		/// <summary>
		/// Walks the steps 1, 5, 10, 50 and so on up to 100000000 and keeps the first one that
		/// spans more than gridStepSize pixels, using integer division by MsPerPixel. It then
		/// rounds time to the nearest multiple, with halves rounding up. At 20 per pixel the step
		/// is 100, because 100/20 = 5 &gt; 4, so 1249 becomes 1200 and 1250 becomes 1300. If no
		/// step qualifies, the resolution stays 1.
		/// </summary>
		public long GetSnapTime(long time)
		{
			List<long> possibleSnapResolutions = new List<long>();
			possibleSnapResolutions.Add(1);
			possibleSnapResolutions.Add(5);
			possibleSnapResolutions.Add(10);
			possibleSnapResolutions.Add(50);
			possibleSnapResolutions.Add(100);
			possibleSnapResolutions.Add(500);
			possibleSnapResolutions.Add(1000);
			possibleSnapResolutions.Add(5000);
			possibleSnapResolutions.Add(10000);
			possibleSnapResolutions.Add(50000);
			possibleSnapResolutions.Add(100000);
			possibleSnapResolutions.Add(500000);
			possibleSnapResolutions.Add(1000000);
			possibleSnapResolutions.Add(5000000);
			possibleSnapResolutions.Add(10000000);
			possibleSnapResolutions.Add(50000000);
			possibleSnapResolutions.Add(100000000);

			long snapResolution = 1;

			for (int i = 0; i < possibleSnapResolutions.Count;i++ )
			{
				long sn = possibleSnapResolutions[i];
				if (gridStepSize < (sn / timeline.GetViewSettings().MsPerPixel))
				{
					snapResolution = sn;
					break;
				}
			}
			possibleSnapResolutions.Clear();

			return ((time + snapResolution / 2) / snapResolution) * snapResolution;
		}

		/// <summary>
		/// Chooses the step in the same way as GetSnapTime and returns it, e.g. 5 at 1 per pixel,
		/// because 5/1 = 5 &gt; 4. It returns 1 when there is no timeline or no step qualifies.
		/// </summary>
		public long GetSnapResolution()
		{
			if (timeline == null)
				return 1;

			List<long> possibleSnapResolutions = new List<long>();
			possibleSnapResolutions.Add(1);
			possibleSnapResolutions.Add(5);
			possibleSnapResolutions.Add(10);
			possibleSnapResolutions.Add(50);
			possibleSnapResolutions.Add(100);
			possibleSnapResolutions.Add(500);
			possibleSnapResolutions.Add(1000);
			possibleSnapResolutions.Add(5000);
			possibleSnapResolutions.Add(10000);
			possibleSnapResolutions.Add(50000);
			possibleSnapResolutions.Add(100000);
			possibleSnapResolutions.Add(500000);
			possibleSnapResolutions.Add(1000000);
			possibleSnapResolutions.Add(5000000);
			possibleSnapResolutions.Add(10000000);
			possibleSnapResolutions.Add(50000000);
			possibleSnapResolutions.Add(100000000);

			int msc = timeline.GetViewSettings().MsPerPixel;

			for (int i = 0; i < possibleSnapResolutions.Count; i++)
			{
				long sn = possibleSnapResolutions[i];
				if (gridStepSize < (sn / msc))
				{
					possibleSnapResolutions.Clear();
					return sn;
				}
			}
			possibleSnapResolutions.Clear();

			return 1;
		}

		public void AddMarkerOnPreviewTime()
		{
			long		time = ApplicationHost.GetInstance().Context.RenderingContext.GetMediaManager().GetPreviewTime();

			// -1 is the media manager's value for no preview time.
			if (time == -1)
				return;

			Timeline	cTimeline = Timeline;
			List<long>	markers = cTimeline.GetMarkers();

			// A marker already at this time is not added a second time.
			foreach (long marker in markers)
			{
				if (marker == time)
					return;
			}

			ShowSelection newTimeline;
			// The marker is added through an undoable command that works on a selection wrapping
			// the timeline.
			Timeline.CreateSelection(out newTimeline, cTimeline);
			WindowContext.ExecuteCommand(new AddTimelineMarkerCommand(newTimeline, time), true);
		}

		/// <summary>
		/// Returns early when the current player's source already has the same type, and for audio
		/// sources also the same audio path. The old player is unregistered and deactivated before
		/// the new one is created. It is disposed only after the new one is installed as
		/// AppContext.Player. If the timeline has no show, the method returns with the old player
		/// removed and no new one set.
		/// </summary>
		public void SetSource(PluginBase source, string file)
		{
			var player = AppContext.GetTimelinePlayer(timeline);
			if (source.GetType() == typeof(AudioSynchronizer))
			{
				if (player != null)
				{
					if (source.GetType() == player.Source.GetType())
					{
						AudioSynchronizer mussource = (AudioSynchronizer)player.Source;
						if (mussource.GetAudioPath() == file)
							return;
					}
				}
			}
			else
			{
				if (player != null)
				{
					if (source.GetType() == player.Source.GetType())
						return;
				}
			}

			if (source.GetType() == typeof(AudioSynchronizer))
			{
				// An empty file leaves the audio source's path unchanged.
				if (file != "")
				{
					AudioSynchronizer mussource = (AudioSynchronizer)source;
					mussource.SetAudioPath(file);
				}
			}

			if (player != null)
			{
				AppContext.SetTimelinePlayer(timeline, null);
				player.Deactivate();
			}

			ScenePreview aShow = timeline.GetShow();

			if (aShow == null)
				return;

			var newPlayer = source.CreatePlayer(aShow);
			AppContext.SetTimelinePlayer(timeline, newPlayer);
			var temp = timeline;
			var currentPlayer = AppContext.GetTimelinePlayer(temp);
			
			AppContext.Player = currentPlayer;
			if (player != null)
			{
				player.Dispose();
			}
			
			currentPlayer.UpdateControls(this);
			UpdateButtons();
		}

		public void StopPlayer()
		{
			var player = AppContext.GetTimelinePlayer(timeline);
			// Expects a player to be registered for this timeline.
			if (player.IsPlaying)
				player.Stop( this.timeline.GetViewSettings().HighlightTime);	
			UpdateButtons();
		}

		public void UpdateButtons()
		{
			var player = AppContext.GetTimelinePlayer(timeline);
			if (player != null)
				player.UpdateControls(this);

			gridButton.IsChecked = AppContext.IsUsedGridInTimeline;
		}
		#region Player Buttons

		private void playerSourceButton_Click(object sender, RoutedEventArgs e)
		{
			this.playerSourceContextMenu.PlacementTarget = this.playerSourceButton;
			this.playerSourceContextMenu.Open();
		}

		/// <summary>
		/// An empty path means the dialog was cancelled. An unsupported format shows an error box,
		/// which is not awaited, and stops. The format check uses the relative path, but SetSource
		/// receives the absolute one. Only items tagged with an AudioSynchronizer change the
		/// source.
		/// </summary>
		private async void playerSourceContextMenuItem_Click(object sender, RoutedEventArgs e)
		{			
			MenuItem item = (MenuItem)sender;

			String absPath = WindowUtils.ShowLoadFileDialog("", this.WindowContext);
			if (absPath.Length == 0)
			{
				return;
			}
			String filePath = ApplicationHost.GetInstance().Context.RenderingContext.GetPathResolver().ToRelativePath(absPath);
			if (ApplicationHost.GetInstance().Context.RenderingContext.GetMediaManager().GetFormat(filePath) == ApplicationHost.GetInstance().Context.RenderingContext.GetMediaManager().GetUnknownFormat())
			{
				{
					var result = MessageBoxManager.GetMessageBoxStandard(Title, ApplicationHost.GetInstance().Context.Localize(ApplicationHost.GetInstance().Context.Language, "000429", "Browsed file is not supported."),
						ButtonEnum.Ok, MsBox.Avalonia.Enums.Icon.Error).ShowAsync();
				}
				return;
			}

			if (item.Tag is AudioSynchronizer)
			{
				this.SetSource(new AudioSynchronizer(ApplicationHost.GetInstance().Context), absPath);
			}			
		}
		/// <summary>
		/// Toggles between pause and play under the write lock.
		/// </summary>
		public void playButton_OnClick(object sender, RoutedEventArgs args)
		{
			using var lk = LockManager.Instance.WriteLock();
			var player = AppContext.GetTimelinePlayer(timeline);
			if (player.IsPlaying)
			{
				Pause();
				return;
			}

			Play();
		}

		/// <summary>
		/// Unlike PlayPause, this stops playback or starts it from the highlight time.
		/// </summary>
		public void PlayStop()
		{
			var player = AppContext.GetTimelinePlayer(timeline);
			if (player.IsPlaying)
			{
				Stop();
				return;
			}

			PlayFromHighlight();
		}

		public void PlayPause()
		{
			var player = AppContext.GetTimelinePlayer(timeline);
			if (player.IsPlaying)
			{
				Pause();
				return;
			}

			Play();
		}

		public void Play()
		{
			var LiveSets = ApplicationHost.GetInstance().Context.LiveSettings;
			// When the current time sits at the highlight time, playback restarts from 0.
			if (timeline.GetCurrentTime() == timeline.GetViewSettings().HighlightTime)
				timeline.SetCurrentTime(0);
			rememberedTimePosBeforePlay = timeline.GetViewSettings().ScrollTime;
			// Activation and play go out together as one MultiCommand2, so the timeline is
			// activated before playback starts.
			ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new ActivateTimelineAction( timeline ), new PlayShowAction( timeline.GetCurrentTime(), false, PlayShowAction.ShowRepeatMode.Playing), true), ActionKind.None);
		}

		public void PlayFromHighlight()
		{
			rememberedTimePosBeforePlay = timeline.GetViewSettings().ScrollTime;
			// The true flag marks playback as started from the highlight time, which Stop later
			// reads through IsPlayingFromHighlightTime.
			ApplicationHost.GetInstance().ExecuteCommand(new MultiCommand2(new ActivateTimelineAction(timeline), new PlayShowAction(timeline.GetViewSettings().HighlightTime, true, PlayShowAction.ShowRepeatMode.Playing), true), ActionKind.None);
		}

		/// <summary>
		/// Returns true only when a stop action was sent. Playback started from the highlight stops
		/// at the highlight time, while other playing or paused states stop at 0. Both paths
		/// restore the scroll position saved at play time.
		/// </summary>
		public bool Stop()
		{
			TimelinePlayer player = AppContext.GetTimelinePlayer(timeline);
			if (player == null)
				return false;

			if (player.IsPlayingFromHighlightTime)
			{
				timeline.GetViewSettings().ScrollTime = rememberedTimePosBeforePlay;
				UpdateHScrollbar();
				ApplicationHost.GetInstance().ExecuteCommand(new StopShowAction(timeline.GetViewSettings().HighlightTime, false), ActionKind.None);
					
				return true;
			}
			else if (player.IsPlaying || player.IsPaused)
			{
				timeline.GetViewSettings().ScrollTime = rememberedTimePosBeforePlay;
				UpdateHScrollbar();
				ApplicationHost.GetInstance().ExecuteCommand(new StopShowAction(0, false), ActionKind.None);
				
				return true;
			}

			return false;
		}

		public void Pause()
		{
			var player = AppContext.GetTimelinePlayer(timeline);
			if (player == null)
				return;

			// Pausing sends a StopShowCommand without a stop time.
			ApplicationHost.GetInstance().ExecuteCommand(new StopShowCommand(), ActionKind.None);
		}

		public void ToggleRepeat()
		{
			TimelinePlayer player = AppContext.GetTimelinePlayer(timeline);
			// Each call moves the repeat setting one step in its loop.
			ApplicationHost.GetInstance().ExecuteCommand(new SetShowRepeatExclusive(SetShowRepeatAction.RepeatSetting.incrementLoop), ActionKind.None);
		}

		public void playFromButton_OnClick(object sender, RoutedEventArgs args)
		{
			using var lk = LockManager.Instance.WriteLock();
			PlayFromHighlight();
		}

		public void stopButton_OnClick(object sender, RoutedEventArgs args)
		{
			using var lk = LockManager.Instance.WriteLock();
			Stop();
		}

		public void repeatButton_OnClick(object sender, RoutedEventArgs args)
		{
			using var lk = LockManager.Instance.WriteLock();
			ToggleRepeat();
		}

		public void addMarkerButton_OnClick(object sender, RoutedEventArgs args)
		{
			using var lk = LockManager.Instance.WriteLock();
			AddMarkerOnPreviewTime();
		}

		void gridButton_OnClick(object sender, RoutedEventArgs args)
		{
			using var lk = LockManager.Instance.WriteLock();
			var App = ApplicationHost.GetInstance().Context;
			// The grid flag is global, so the snap menu of the last opened window is refreshed to
			// match.
			App.IsUsedGridInTimeline = !App.IsUsedGridInTimeline;
			App.LastOpenedWindow.UpdateMenuSnap();
			Redraw();
		}

		#endregion
	}
}
