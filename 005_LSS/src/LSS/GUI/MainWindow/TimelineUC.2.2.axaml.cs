/*
 * Keeps the timeline panel's view and input in step with the timeline state. Positions, widths and
 * durations are in clock units, with ViewScale giving clock units per pixel. The horizontal
 * scrollbar, zoom steps and auto-scroll methods all read and write the view position and the
 * shared visibleDuration, and the ignoreTimePosChanged flag keeps nested updates out while one is
 * running. Player labels are refreshed according to the kind of player. Drag-and-drop of anything
 * but files is forwarded to glWidget under a write lock. Mouse events go to the timeline editor,
 * with clickOnContent, ignoreNextMouseEvent and the scroll offsets carried from MouseDown through
 * MouseMove and the outside-moving timer to MouseUp, which resets them.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media.Imaging;
using Avalonia.Platform;
using LSS.Data.Controls;
using LSS.GUI.Timelines;
using LSS.GUI.Timelines.Editor;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;
using System;

namespace LSS.GUI.MainWindow
{
	public partial class TimelineUC : ChildWidget
	{
		/// <summary>
		/// Update horizontal scrollbar
		/// </summary>
		public void UpdateHScrollbar()
		{
			// The flag is set for the whole of this method and of ZoomToX, so any call made while
			// either is running returns here without touching the scrollbar.
			if (ignoreTimePosChanged)
				return; // Ignore event if it is changing manually

			ignoreTimePosChanged = true;

			// One page is the drawing widget's pixel width times the clock units per pixel, e.g.
			// 800 px at scale 10 gives 8000 clock units.
			long pageWidth = (long)glWidget.Bounds.Width * timeline.GetState().ViewScale; // In clock frame
			// The scrollbar's top value is one page short of the total, so the thumb's right edge
			// meets the end; e.g. visibleDuration 20000 and page 8000 gives 12000.
			long maxValue = visibleDuration - pageWidth;
			long curValue = timeline.GetState().ViewPosition;

			// When all content fits in one page, the range collapses to 0..0 so the bar cannot
			// scroll.
			if (visibleDuration < pageWidth) // Visible range is smaller than page size
			{
				horizontalScrollBar.Minimum = 0;
				horizontalScrollBar.Maximum = 0;
				horizontalScrollBar.ViewportSize = visibleDuration;
				horizontalScrollBar.Value = 0;
			}
			else // Visible range is greater than or equal to page size
			{
				horizontalScrollBar.Minimum = 0;
				horizontalScrollBar.Maximum = (int)maxValue;
				horizontalScrollBar.ViewportSize = pageWidth;
				horizontalScrollBar.Value = (int)curValue;
			}

			// The widget is redrawn so the content matches the new scroll state.
			glWidget.Redraw();

			ignoreTimePosChanged = false;
		}

		/// <summary>
		/// Update player control UI
		/// </summary>
		public void UpdatePlayerControls()
		{
			// A null player is handled like a clock player in the first branch.
			TimelinePlayer? player =
				AppContext.GetTimelinePlayer(timeline);

			// Types are compared exactly with GetType, so a subclass of any of these players
			// matches no branch and only the playback step at the end runs.
			if ((player == null) || (player.GetType() ==
				typeof(ClockPlayer)))
			{
				musicLabel.Text =
					"";

				// No sync is made
				long time =
					ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue().GetElapsedTime();

				// A negative elapsed time is shown as zero.
				if (time < 0)
					time = 0;

				TimeSpan span = TimeSpan.FromMilliseconds(time);
				// Shows hours, minutes, seconds and three-digit milliseconds; e.g. 3723456 ms
				// gives 01:02:03:456. TimeSpan's hh is the hours component, so whole days are
				// dropped from the text.
				timeLabel.Content = $"{span:hh\\:mm\\:ss}:{span.Milliseconds:000}";

				toolTips.PlayerSourceToolTip =
					"Clock synchronization";

				// The icon bitmap is loaded again from the application assets on every call.
				playerSourceButtonIcon.Source =
					new Bitmap(AssetLoader.Open(new Uri(
						"avares://LSS4/Assets/Timeline/clock.png")));
			}
			else if (player.GetType() ==
				typeof(MusicPlayer))
			{
				long time =
					ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue().GetElapsedTime();

				if (time < 0)
					time = 0;

				TimeSpan span = TimeSpan.FromMilliseconds(time);
				timeLabel.Content = $"{span:hh\\:mm\\:ss}:{span.Milliseconds:000}";

				// Music synchronization
				MusicPlayer musicPlayer =
					(MusicPlayer)player;

				// The player's source is cast directly, so a music player whose source is another
				// type throws InvalidCastException here.
				MusicSynchronizer musicSrc =
					(MusicSynchronizer)musicPlayer.Source;

				// Any status other than Loaded or NotFound leaves musicLabel with its previous
				// text.
				if (musicSrc.GetStatus() ==
					MediaStatus.Loaded)
				{
					if (musicSrc.GetTitle() !=
						"")
					{
						musicLabel.Text =
							musicSrc.GetTitle();
					}
					else
					{
						musicLabel.Text =
							"Music not set";
					}
				}
				else if (musicSrc.GetStatus() ==
					MediaStatus.NotFound)
				{
					musicLabel.Text =
						"Music not found";
				}

				toolTips.PlayerSourceToolTip =
					"Music synchronization";

				playerSourceButtonIcon.Source =
					new Bitmap(AssetLoader.Open(new Uri(
						"avares://LSS4/Assets/Timeline/music_on.png")));
			}
			else if (player.GetType() ==
				typeof(MTCPlayer))
			{
				musicLabel.Text =
					"";

				// MIDI synchronization
				MTCPlayer mtcPlayer =
					(MTCPlayer)player;

				// The show's position in WEShows is used as the index into MTCShows, so both lists
				// are read as being in the same order.
				int showIndex =
					AppContext.WEShows.IndexOf(
						timeline.GetShow());

				MtcShowSettings mtcShow =
					AppContext.Workspace.WEControls.MTC.MTCShows[showIndex];

				MTCTime incomingTime =
					mtcShow.Context.ReceivedTime;

				// A negative incoming timecode is shown as 00:00:00:000.
				if (incomingTime.TimeInt64 < 0)
					incomingTime = new MTCTime(0, 0, 0, 0);

				// The modulo keeps the display at three digits; e.g. 1250 shows as 250.
				int incomingMilliseconds =
					incomingTime.Milisecond % 1000;

				FrameQueue frameQueue =
					ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue();

				// The local stream time stays at zero while the MTC player is not allowed to play.
				long streamTime =
					mtcPlayer.IsAllowedPlaying ? frameQueue.GetElapsedTime() : 0;

				string timeText = "";
				TimeSpan span = TimeSpan.FromMilliseconds(streamTime);
				timeText += $"{span:hh\\:mm\\:ss}:{span.Milliseconds:000}";

				// Both clocks share the label, e.g. "00:00:05:120 (Incoming MTC time:
				// 00:00:05:100)".
				timeLabel.Content =
					$"{timeText} (Incoming MTC time: {incomingTime.Hour:00}:{incomingTime.Minute:00}:{incomingTime.Second:00}:{incomingMilliseconds:000})";

				toolTips.PlayerSourceToolTip =
					"MIDI timecode";

				playerSourceButtonIcon.Source =
					new Bitmap(AssetLoader.Open(new Uri(
						"avares://LSS4/Assets/Timeline/midi_timecode.png")));
			}

			// Runs after the label update for any non-null player, passing it the frame queue's
			// current elapsed time.
			if ((player != null) && player.IsPlaying)
			{
				long elapsed =
					ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue().GetElapsedTime();

				player.OnTimeElapsed(elapsed);
			}
		}

		/// <summary>
		/// Update timeline working duration
		/// </summary>
		public void UpdateWorkingDuration()
		{
			if (timeline == null)
				return;

			long clockPerPixel =
				timeline.GetState().ViewScale;

			// Margin kept after the range end: the size control's pixel width times nine, in clock
			// units; e.g. 20 px × 9 × scale 10 = 1800.
			long testing =
				SizeControlWidth * 9 * clockPerPixel; // Size control as in pixel * [clock frame]

			long startTime =
				testing; // List start time

			long nowVisibleDuration =
				visibleDuration; // VisibleDuration

			long showDuration =
				timeline.GetRangeEnd(); // End of the timeline range

			// Clock position of the right edge of the content now in view.
			long timelineContentDuration =
			   timeline.GetState().ViewPosition + VisibleContentDuration;

			// visibleDuration only grows here: it is raised to the range end plus the margin, or
			// to the viewed end when that lies further out. E.g. range end 50000 with margin 1800
			// and view end 30000 gives 51800, unless it is already larger.
			if (timelineContentDuration < showDuration + startTime)
			{
				if (nowVisibleDuration < showDuration + startTime)
					visibleDuration = showDuration + startTime;
			}
			else
			{
				if (nowVisibleDuration < timelineContentDuration)
					visibleDuration = timelineContentDuration;
			}
			// The scrollbar is refreshed even when visibleDuration did not change.
			UpdateHScrollbar();
		}

		/// <summary>
		/// Update scrollbar by effects
		/// </summary>
		public void UpdateScrollbarByEffects()
		{
			// Skipped while a mouse button is held, so the view does not jump during a drag.
			if (mouseIsPressed)
				return;

			long minTime =
				long.MaxValue;

			// Starting at startVisibleTime means the computed end is never earlier than that.
			long maxTime =
				startVisibleTime;

			var selection =
				MainWindowModel.SelectedEvents;

			if (selection.Count == 0)
				return;

			foreach (TimelineEvent control in selection)
			{
				if (control == null)
					continue;

				// Only selected events on this timeline count toward the range.
				if (control.Timeline == timeline)
				{
					if (control.Time < minTime)
						minTime = control.Time;

					if (maxTime < control.Time +
						control.Duration)
					{
						maxTime = control.Time +
							control.Duration;
					}
				}
			}

			int width =
				(int)ContentRect.Width;

			long clockPerPixel =
				timeline.GetState().ViewScale;

			long visibleContentDuration =
				(long)width * clockPerPixel; // In clock frame

			// If the selection starts past the right edge, the view position is set so the
			// selection's end (minTime + (maxTime - minTime) = maxTime) sits at the right edge.
			if (timeline.GetState().ViewPosition + startVisibleTime +
				visibleContentDuration < minTime)
			{
				timeline.GetState().ViewPosition = minTime +
					(maxTime - minTime) - visibleContentDuration - startVisibleTime;

				UpdateHScrollbar();

				return;
			}

			// If the selection ends before the left edge, the expression reduces to minTime -
			// startVisibleTime, which puts the selection's start at the left edge.
			if (maxTime <
				timeline.GetState().ViewPosition + startVisibleTime)
			{
				timeline.GetState().ViewPosition = maxTime -
					(maxTime - minTime) - startVisibleTime;

				UpdateHScrollbar();
			}
		}

		/// <summary>
		/// Update time position
		/// </summary>
		public void UpdateTimePos()
		{
			// The preview time is treated as at least 1.
			long curTime =
				Math.Max(
					1,
					MainWindowModel.PreviewTime);

			int width =
				(int)ContentRect.Width;

			long clockPerPixel =
				timeline.GetState().ViewScale;

			long visibleContentDuration =
				(long)width * clockPerPixel; // In clock frame

			// This checks whether the preview time lies past the right edge of the visible window.
			if (timeline.GetState().ViewPosition + startVisibleTime +
				visibleContentDuration < curTime)
			{
				timeline.GetState().ViewPosition = curTime +
					visibleContentDuration;

				UpdateHScrollbar();

				return;
			}

			// If the preview time is left of the view, the view's left edge is moved onto it
			// exactly.
			if (curTime <
				timeline.GetState().ViewPosition + startVisibleTime)
			{
				timeline.GetState().ViewPosition = curTime -
					startVisibleTime;

				UpdateHScrollbar();
			}
		}

		/// <summary>
		/// Zoom in
		/// </summary>
		/// <param name="x">
		/// Pivot point to zoom
		/// </param>
		void ZoomIn(int x)
		{
			// possibleZooms holds the allowed scale steps. The nearest one is found by absolute
			// difference, and on a tie the earlier entry wins because the test is strict.
			int id, minDifference = 999999, minID = 0;

			for (id = 0; id < possibleZooms.Length; id++) // Find nearest zoom factor
			{
				int difference =
					Math.Abs(possibleZooms[id] - timeline.GetState().ViewScale);

				if (difference < minDifference)
				{
					minID = id;
					minDifference = difference;
				}
			}

			// ZoomIn moves to the entry before the nearest one, so there is nothing to do at the
			// first entry.
			if (minID == 0)
				return;

			// The zoom ratio is pixels per clock unit, the reciprocal of the step; e.g. a step of
			// 4 gives 0.25.
			double zoom =
				1.0 / possibleZooms[minID - 1];

			ZoomToX(zoom, x);
		}

		/// <summary>
		/// Zoom out
		/// </summary>
		/// <param name="x">
		/// Pivot point to zoom
		/// </param>
		void ZoomOut(int x)
		{
			int id, minDifference = 999999, minID = 0;

			for (id = 0; id < possibleZooms.Length; id++) // Find nearest zoom factor
			{
				int difference =
					Math.Abs(possibleZooms[id] - timeline.GetState().ViewScale);

				if (difference < minDifference)
				{
					minID = id;
					minDifference = difference;
				}
			}

			// ZoomOut moves to the next entry, so there is nothing to do at the last entry.
			if (minID == possibleZooms.Length - 1)
				return;

			double zoom =
				1.0 / possibleZooms[minID + 1];

			ZoomToX(zoom, x);
		}

		/// <summary>
		/// Zoom to x
		/// </summary>
		/// <param name="zoom">
		/// Zoom ratio to set, (0, 1]
		/// </param>
		/// <param name="x">
		/// X coordinate of pivot point
		/// </param>
		void ZoomToX(double zoom, int x)
		{
			if (ignoreTimePosChanged)
				return; // Ignore event if it is changing manually

			ignoreTimePosChanged = true;

			// The current scale as pixels per clock unit; e.g. scale 10 gives 0.1.
			double prevZoom =
				1.0 / timeline.GetState().ViewScale; // (0, 1]

			// The ratio is clamped to [0.0001, 1], so the new scale lands between 1 and 10000
			// clock units per pixel.
			double ratio =
				Math.Clamp(zoom, 0.0001, 1.0);

			// Despite its name, this holds the clock time at the view's left edge.
			double clockPerPixel =
				timeline.GetState().ViewPosition + startVisibleTime; // In clock frame

			// Keeps the clock time under pixel x fixed. E.g. left edge 1000, scale 10 and x 100
			// put time 2000 under the pivot; at ratio 0.2 the new left edge is 2000 - 500 = 1500.
			double newTime =
				x / prevZoom + clockPerPixel - x / ratio;

			// visibleDuration is grown so the new window's right edge fits inside it.
			if (visibleDuration <
				(long)(newTime + ContentRect.Width / ratio))
			{
				visibleDuration =
					(long)(newTime + ContentRect.Width / ratio);
			}

			// The view cannot start before startVisibleTime, even if that moves the pivot.
			if (newTime < startVisibleTime)
				newTime = startVisibleTime;

			timeline.GetState().ViewPosition =
				(long)newTime - startVisibleTime;

			// The cast truncates, e.g. ratio 0.25 gives 4 but ratio 0.3 gives 3.
			timeline.GetState().ViewScale =
				(int)(1.0 / ratio);

			// The graph popup is resized to the new scale before the scrollbar and redraw.
			UpdateGraphWindowPosSize();
			UpdateHScrollbar();

			Redraw();
			ignoreTimePosChanged = false;
		}

		void UpdateGraphWindowPosSize()
		{
			// Nothing to resize while the popup is closed.
			if (!graphWindow.IsOpened)
				return;

			TimelineEvent ev =
				graphWindow.Event;

			double mouseSensitive =
				this.WindowContext.DrawingPointSize;

			/////////////////////
			// Calculate width //
			/////////////////////

			double width =
				Math.Max(
					Math.Max(
						(double)((int)(ev.Duration / timeline.GetState().ViewScale) + (int)mouseSensitive),
						ev.Effect.GraphsCount * TimelineGraphUC.BUTTON_WIDTH),
					200);

			// The event's own pixel length plus the point size, without the button-row and
			// 200-pixel floors applied to width.
			double timelineWidth =
				(int)(ev.Duration / timeline.GetState().ViewScale) + mouseSensitive;

			// Graphs that allow Y editing use the remembered height; the others get a fixed 50.
			double height =
				ev.Effect.SelectedGraph.IsAllowedY ?
				TimelineGraphUC.s_rememberHeight : 50;

			//////////////////////
			// Calcuate Y point //
			//////////////////////

			GetGraphWindowPos(
				out double posX, out double posY,
				ev, height);

			// // //

			graphWindow.UpdateSize(
				Bounds.Width, Bounds.Height,
				posX, posY,
				width, timelineWidth);
		}

		private void TimelineUC_DragEnter(object sender, DragEventArgs e)
		{
			// File drags are refused here; any other payload is handed to glWidget.
			if (e.Data.Contains(DataFormats.Files))
			{
				e.DragEffects = DragDropEffects.None;
				return;
			}

			// Held around every glWidget dragging call so the drag state is not changed
			// concurrently.
			using (LockManager.Instance.WriteLock())
			{
				Point mousePos =
					e.GetPosition(this);

				// Pointer coordinates are shifted into the content area by removing the left and
				// top panels.
				var x = (int)(mousePos.X - LeftPanelWidth);
				var y = (int)(mousePos.Y - TopPanelHeight);

				// Shift selects the densed mode, and Control or Meta selects exclude mode; the
				// same mapping is used in all three drag handlers.
				bool isDensed =
					(e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

				bool isExcludeMode =
					((e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control) ||
					((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta);

				// The effect becomes Copy only when glWidget accepts the drag; otherwise it is
				// left as it was.
				if (glWidget.StartDragging(x, y, e.Data, isExcludeMode, isDensed))
					e.DragEffects = DragDropEffects.Copy;

				Redraw();
			}
		}

		private void TimelineUC_DragOver(object sender, DragEventArgs e)
		{
			if (e.Data.Contains(DataFormats.Files))
			{
				e.DragEffects = DragDropEffects.None;
				return;
			}

			var point =
				e.GetPosition(this);

			// Repeated DragOver events at the same point are dropped, which avoids redundant
			// locking and redraws.
			if (dragOverLastMousePoint == point)
				return;

			dragOverLastMousePoint = point;

			using (LockManager.Instance.WriteLock())
			{
				var x = (int)(point.X - LeftPanelWidth);
				var y = (int)(point.Y - TopPanelHeight);

				bool isDensed =
					(e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

				bool isExcludeMode =
					((e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control) ||
					((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta);

				glWidget.MoveDragging(x, y, isExcludeMode, isDensed);

				Redraw();
			}
		}

		private void TimelineUC_DragLeave(object sender, DragEventArgs e)
		{
			if (e.Data.Contains(DataFormats.Files))
			{
				return;
			}

			using (LockManager.Instance.WriteLock())
			{
				// Leaving cancels the drag without a position, while Drop below ends it with
				// position and data.
				glWidget.StopDragging();
			}
		}

		private void TimelineUC_Drop(object sender, DragEventArgs e)
		{
			if (e.Data.Contains(DataFormats.Files))
			{
				return;
			}

			using (LockManager.Instance.WriteLock())
			{
				Point mousePos =
					e.GetPosition(this);

				var x = (int)(mousePos.X - LeftPanelWidth);
				var y = (int)(mousePos.Y - TopPanelHeight);

				bool isDensed =
					(e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

				bool isExcludeMode =
					((e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control) ||
					((e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta);

				glWidget.StopDragging(x, y, e.Data, isExcludeMode, isDensed);
			}
		}

		/// <summary>
		/// Get graph popup window position
		/// </summary>
		/// <param name="outX">
		/// Out X coordinate of graph window
		/// </param>
		/// <param name="outY">
		/// Out Y coordinate of graph window
		/// </param>
		/// <param name="ev">
		/// Timeline event
		/// </param>
		/// <param name="grahpWindowHeight">
		/// Height of graph window
		/// </param>
		void GetGraphWindowPos(
			out double outX, out double outY,
			TimelineEvent ev,
			double grahpWindowHeight)
		{
			// // //

			int trackHeight =
				AppContext.WESettings.TrackHeight;

			// The track and its index come from the event's own timeline rather than from this
			// panel's field.
			EventTrack evLine =
				ev.Line;

			Timeline evTimeline =
				evLine.GetOwner();

			int lineIndex =
				evTimeline.GetTracks().IndexOf(
					evLine);

			double mouseSensitive =
				this.WindowContext.DrawingPointSize;

			// The event's start is converted to pixels relative to the view's left edge; e.g. time
			// 5000, left edge 2000 and scale 10 give 300.
			double posX =
				(ev.Time - (evTimeline.GetState().ViewPosition + startVisibleTime)) / evTimeline.GetState().ViewScale; // Scale pixel per time

			// The track's top, lineIndex × trackHeight, is passed through Editor.ConvertY.
			double posY =
				Editor.ConvertY(lineIndex * trackHeight);

			// The popup is shifted left by half a drawing point and both coordinates are offset by
			// the left and top panels.
			posX = posX - mouseSensitive / 2 + LeftPanelWidth;
			posY += topPanel.Bounds.Height;

			double graphHeight =
				ev.Effect.SelectedGraph.IsAllowedY ?
				TimelineGraphUC.s_rememberHeight : 50;

			double parentTimelineHeight =
				MainWindow.MainWindowModel.ActiveTimelineUC.Bounds.Height;

			// A popup that would run past the bottom of the active timeline control is pulled up
			// to end at its bottom.
			if (parentTimelineHeight <
				posY + graphHeight)
			{
				posY = parentTimelineHeight - graphHeight;
			}

			double parentHeight1 =
				ParentWindow.Bounds.Height;

			// The y coordinate is then kept within the parent window, between 0 and its height
			// minus the popup height.
			MathUtils.PutToRange(
				ref posY, 0.0,
				parentHeight1 - grahpWindowHeight);

			// // //

			outX = posX;
			outY = posY;
		}


		/// <summary>
		/// Open particular graph window
		/// </summary>
		/// <param name="effect">
		/// Effect whose graph is opened
		/// </param>
		public void OpenGraphWindow(Effect effect)
		{
			// The popup opens only for an effect that has a parent event with a selected graph;
			// otherwise just the scrollbar is refreshed.
			TimelineEvent? ev = effect.ParentEvent;

			if (ev != null)
			{
				if (ev.Effect.SelectedGraph != null)
				{
					double mouseSensitive =
						this.WindowContext.DrawingPointSize;

					// // //

					/////////////////////
					// Calculate width //
					/////////////////////

					const float DEFAULT_WIDTH = 200;

					// Same sizing as UpdateGraphWindowPosSize: the widest of the event's pixel
					// length plus point size, the graph button row, and 200.
					double width =
						Math.Max(
							Math.Max(
								(double)((int)(ev.Duration / timeline.GetState().ViewScale) + (int)mouseSensitive), ev.Effect.GraphsCount *
								TimelineGraphUC.BUTTON_WIDTH),
							DEFAULT_WIDTH);

					double timelineWidth =
						(int)(ev.Duration / timeline.GetState().ViewScale) + mouseSensitive;

					double height =
						ev.Effect.SelectedGraph.IsAllowedY ?
						TimelineGraphUC.s_rememberHeight : 50;

					//////////////////////
					// Calcuate Y point //
					//////////////////////

					GetGraphWindowPos(
						out double posX, out double posY,
						ev, height);

					// // //

					graphWindow.Open(
						event_: ev,
						parentWidth: Bounds.Width,
						parentHeight: Bounds.Height,
						x: posX, y: posY,
						width: width,
						height: height,
						graphWidth: timelineWidth);
				}
			}

			UpdateHScrollbar();
		}

		/// <summary>
		/// Close graph window
		/// </summary>
		public void CloseGraphWindow()
		{
			if (graphWindow.IsOpened)
				graphWindow.Close();
		}

		private bool OnRedraw()
		{
			if (glWidget == null)
			{
				// Returns false when there is no drawing widget yet, so a caller can tell nothing
				// was drawn.
				return false;
			}

			glWidget.Redraw();
			return true;
		}

		#region Mouse Events
		public void MouseDoubleClick(double x, double y, bool rightButtonIsDown,
			bool isCtrlPressed, bool isShiftPressed)
		{
			// Ignore if right button is down
			if (rightButtonIsDown)
				return;

			int trackHeight =
				AppContext.WESettings.TrackHeight;

			timelineEditor.ResetMouseMoving();

			clickOnContent = false;

			// // //

			TimelinePlayer player =
				AppContext.GetTimelinePlayer(timeline);

			// A double click stops playback before anything else, even when it then misses every
			// event.
			if (player.IsPlaying)
			{
				player.Stop(timeline.GetState().CountdownAtStart);
			}

			// Only works when mouse is over event
			Rect rect =
				ContentRect;

			// Points outside the content rectangle, including ones on its right or bottom edge,
			// are ignored.
			if ((x < 0) || (rect.Width <= x) ||
				(y < 0) || (rect.Height <= y))
			{
				return;
			}

			double posX = x;
			double posY = y;

			// Get event on mouse
			TimelineEvent? ev =
				timelineEditor.SelectedTool.GetEventOnMouse((int)posX, (int)posY);

			// The graph opens only for an event that has a selected graph.
			if ((ev == null) || (ev.Effect.SelectedGraph == null))
				return;

			EventTrack evLine =
				ev.Line;

			Timeline evTimeline =
				evLine.GetOwner();

			int lineIndex =
				evTimeline.GetTracks().IndexOf(evLine);

			// Calculate popup position
			posX = 0;
			posY = Editor.ConvertY((lineIndex + 1) * trackHeight);

			int mouseSensitive =
				this.WindowContext.MouseSensitive;

			PixelPoint position = this.PointToScreen(new Point(0, 0));

			posX = posX - mouseSensitive / 2f + position.X + LeftPanelWidth;
			posY = posY + position.Y + trackHeight;

			// Command to do
			var selection =
				MainWindowModel.SelectedEvents;

			// Selecting the timeline, selecting the bank if needed, selecting the effects and
			// opening the graph run as one composite command.
			this.WindowContext.ExecuteCommand(
				new CompositeCommand(
					new SelectTimelineCommand(Timeline),
					Editor.GenSelBankCmdIfNeeded(selection),
					new SelectEffectsAction(selection, ev),
					new OpenTimeGraphAction(ev.Effect),
					true,
					"Open time graph"),
				false);
		}

		public void MouseDown(double x, double y, bool rightButtonIsDown,
			bool isCtrlPressed, bool isShiftPressed)
		{
			// Ignore unnecessary event
			if (ignoreNextMouseEvent)
			{
				return;
			}

			// Ignore first mouse press if graph window is opened
			if (graphWindow.IsOpened)
			{
				// The press that closes the graph popup is swallowed, and so are the moves that
				// follow it; MouseUp clears the flag.
				ignoreNextMouseEvent = true;

				this.WindowContext.ExecuteCommand(
					new CloseTimeGraphAction(graphWindow.Event.Effect),
					false);

				return;
			}

			mouseIsPressed = true;

			// Without an editor or timeline, only the buttons and drawing are refreshed.
			if (timelineEditor == null || timeline == null)
			{
				UpdateButtons();
				Redraw();
				return;
			}

			// Pasting cancel when right button is down
			if (rightButtonIsDown &&
				timelineEditor.SelectedTool.GetType() ==
				typeof(TimelineDropTool))
			{
				StopPasting();
				UpdateButtons();
				Redraw();
				return; // Ignore mouse event when drop tool activated
			}

			// Offsets are reset on each press; they grow only while the outside-moving timer
			// scrolls the view.
			mouseX = (int)x;
			mouseY = (int)y;
			mouseOffsetTime = 0;
			mouseOffsetLine = 0;
			rightWasDown = rightButtonIsDown;

			// Ignore mouse event if the cursor isn't on content
			Rect rect =
				ContentRect;

			var contentRect =
				new Rect(0, 0, rect.Width, rect.Height);

			// A press outside the content leaves clickOnContent false, so the later moves are sent
			// unclamped and MouseUp just resets.
			if (!contentRect.Contains(new Point(x, y)))
			{
				return;
			}

			clickOnContent = true;

			// The x offset is zero here because it was just reset; the same formula is used in the
			// move and up handlers.
			timelineEditor.MouseDown(
				(int)x + (int)mouseOffsetTime / timeline.GetState().ViewScale,
				(int)(y + mouseOffsetLine),
				rightWasDown, isCtrlPressed, isShiftPressed);
		}

		/// <summary>
		/// Mouse move
		/// </summary>
		/// <param name="x">
		/// X position of event (int)
		/// </param>
		/// <param name="y">
		/// Y position of event (int)
		/// </param>
		/// <param name="rightButtonIsDown">
		/// Right button is pushed or not
		/// </param>
		/// <param name="isCtrlPressed">
		/// Is CTRL pressed or not?
		/// </param>
		/// <param name="isShiftPressed">
		/// Is SHIFT pressed or not?
		/// </param>
		/// <param name="allowOutsideMoving">
		/// Allow moving event if pointer is
		/// outside the timeline view?
		/// </param>
		/// <returns>
		/// Need to execute auto scroll or not
		/// </returns>
		public bool MouseMove(double x, double y, bool rightButtonIsDown,
			bool isCtrlPressed, bool isShiftPressed, bool allowOutsideMoving)
		{
			// Ignore unnecessary event
			if (ignoreNextMouseEvent)
			{
				return false;
			}

			// Ignore event if timelineEditor is null
			if (timelineEditor == null || timeline == null)
			{
				return false;
			}

			mouseX = (int)x;
			mouseY = (int)y;

			// A press that began off the content keeps being forwarded with the raw position.
			if (!clickOnContent)
			{
				// Mouse move when out
				return
					timelineEditor.MouseMove(
						mouseX + (int)mouseOffsetTime / timeline.GetState().ViewScale,
						(int)(y + mouseOffsetLine),
						rightWasDown, isCtrlPressed, isShiftPressed);
			}

			// Mouse move when in
			Rect rect =
				ContentRect;

			var minX = 0;

			var maxX = (int)rect.Width;

			// x is clamped to the content width; e.g. -15 becomes 0, and 830 becomes 800 on an
			// 800-pixel view.
			int calX = mouseX;

			if (calX < minX)
			{
				calX = minX;
			}
			else if (maxX < calX)
			{
				calX = maxX;
			}

			// The auto-scroll timer starts when the pointer leaves the content and stops when it
			// comes back.
			if (allowOutsideMoving)
			{
				var contentRect =
					new Rect(0, 0, rect.Width, rect.Height);

				bool isInner =
					contentRect.Contains(new Point(x, y));

				if (outsideMovingTimer.Enabled)
				{
					if (isInner)
						outsideMovingTimer.Stop();
				}
				else
				{
					if (!isInner)
						outsideMovingTimer.Start();
				}
			}

			// While the timer runs, the || short-circuits, so the editor is not called here; the
			// timer tick sends the moves instead.
			return
				outsideMovingTimer.Enabled ||
				timelineEditor.MouseMove(
					calX + (int)mouseOffsetTime / timeline.GetState().ViewScale,
					(int)y + mouseOffsetLine,
					rightWasDown, isCtrlPressed, isShiftPressed);
		}

		public void MouseUp(double x, double y, bool rightButtonIsDown,
			bool isCtrlPressed, bool isShiftPressed)
		{
			// Ignore unnecessary event
			if (ignoreNextMouseEvent)
			{
				// This release ends a swallowed press, so only the flag is cleared.
				ignoreNextMouseEvent = false;

				return;
			}

			mouseIsPressed = false;

			if (timelineEditor == null ||
				timeline == null ||
				!clickOnContent)
			{
				mouseX = 0;
				mouseY = 0;
				mouseOffsetTime = 0;
				mouseOffsetLine = 0;
				rightWasDown = false;

				clickOnContent = false;

				return;
			}

			// Mouse up when mouse is not moving (invoke drag and drop event)
			if (!timelineEditor.IsMouseDragging && rightButtonIsDown)
			{
				timelineEditor.ResetMouseMoving();

				if (outsideMovingTimer.Enabled)
					outsideMovingTimer.Stop();

				mouseX = 0;
				mouseY = 0;
				mouseOffsetTime = 0;
				mouseOffsetLine = 0;
				rightWasDown = false;

				clickOnContent = false;

				return;
			}

			// Ctrl is read from the parent window rather than from the parameter.
			timelineEditor.MouseUp(
				(int)x + (int)mouseOffsetTime / timeline.GetState().ViewScale,
				(int)y + mouseOffsetLine,
				rightWasDown, ParentWindow.IsCtrlPressed, isShiftPressed, "");

			if (outsideMovingTimer.Enabled)
				outsideMovingTimer.Stop();

			UpdateHScrollbar();

			mouseX = 0;
			mouseY = 0;
			mouseOffsetTime = 0;
			mouseOffsetLine = 0;
			rightWasDown = false;

			clickOnContent = false;
		}

		void OutsideMovingTimer_Elapsed(object? sender,
			System.Timers.ElapsedEventArgs e)
		{
			// The timer fires off the UI thread, so the work is posted through
			// UiDispatcher.PostWrite.
			UiDispatcher.PostWrite(
				state =>
				{
					int trackHeight =
						AppContext.WESettings.TrackHeight;

					Rect rect =
						ContentRect;

					long startTime =
						timeline.GetState().ViewPosition + startVisibleTime;

					long initTime =
						startTime;

					// Clock time at the right edge of the view.
					long endTime =
						(long)rect.Width * timeline.GetState().ViewScale + startTime;

					int minY = 0;
					int maxY = (int)rect.Height;

					// Horizontal moving
					double refreshSpeedPerSecond = 1000d / outsideMovingTimer.Interval;

					long xInClock =
						(long)mouseX * timeline.GetState().ViewScale + startTime;

					// Scrolls about 75% of a window per second, split across ticks; e.g. an
					// 8000-unit window over 20 ticks gives 300 per tick.
					long moveAmount =
						(long)Math.Round(0.75 * (endTime - initTime) / refreshSpeedPerSecond);

					if (xInClock < startVisibleTime) // Left side
					{
						xInClock = startVisibleTime;
					}

					startTime =
						timeline.GetState().ViewPosition + startVisibleTime;

					long prevStartTime =
						startTime;

					int xPos = mouseX;

					// When scrolling left, the view stops at startVisibleTime. The actual shift,
					// not moveAmount, is added to mouseOffsetTime, and x is pinned to the left
					// edge.
					if (xInClock < initTime) // Left
					{
						startTime -= moveAmount;

						if (startTime < startVisibleTime)
							startTime = startVisibleTime;

						mouseOffsetTime += (startTime - prevStartTime);
						xPos = 0;

						timeline.GetState().ViewPosition =
							startTime - startVisibleTime;
					}
					else if (endTime < xInClock) // Right
					{
						startTime += moveAmount;
						mouseOffsetTime += (startTime - prevStartTime);
						xPos = (int)rect.Width;

						timeline.GetState().ViewPosition =
							startTime - startVisibleTime;
					}

					long visibleEndTime =
						timeline.GetState().ViewPosition + startVisibleTime + endTime - initTime;

					if (visibleDuration <
						visibleEndTime)
					{
						VisibleDuration =
							visibleEndTime;
					}

					// Vertical moving
					bool isUsingVerticalScrolling =
						(Bounds.Height - topPanel.Bounds.Height <=
						timeline.GetTracks().Count * trackHeight);

					if (isUsingVerticalScrolling)
					{
						// Two extra track rows are allowed past the last track.
						int totalLines =
							timeline.GetTracks().Count + 2;

						int minScroll = timeline.GetState().ViewPositionY;

						// Moves 10 px per tick and caps it at the total row height minus the view;
						// e.g. 22 rows × 30 - 400 = 260.
						if (mouseY < minY)
						{
							minScroll -= 10;

							if (minScroll < 0)
								minScroll = 0;
						}
						else if (maxY < mouseY)
						{
							minScroll += 10;

							if (totalLines * trackHeight - rect.Height <
								minScroll)
							{
								minScroll = totalLines * trackHeight -
									(int)rect.Height;
							}
						}

						if (minScroll !=
							timeline.GetState().ViewPositionY)
						{
							// The vertical shift is added to mouseOffsetLine so the editor keeps
							// working in track-space coordinates.
							mouseOffsetLine +=
								(minScroll - timeline.GetState().ViewPositionY);

							timeline.GetState().ViewPositionY =
								minScroll;

							if (totalLines * trackHeight - rect.Height <
								timeline.GetState().ViewPositionY)
							{
								timeline.GetState().ViewPositionY =
									totalLines * trackHeight - (int)rect.Height;
							}
						}
					}

					// A synthetic move with right button and Shift off, at the clamped x, lets the
					// editor drag follow the scroll.
					timelineEditor.MouseMove(
						xPos + (int)mouseOffsetTime / timeline.GetState().ViewScale,
						mouseY + mouseOffsetLine,
						false, ParentWindow.IsCtrlPressed, false);

					UpdateHScrollbar();
				}, null);
		}

		private void ClearSelection()
		{
			timelineEditor.ClearSelection();
		}
		#endregion
	}

}
