/*
 * Keeps the timeline view in step with playback, zoom, scrolling and mouse or drag input.
 * UpdateHScrollbar, UpdateWorkingDuration and ZoomToX share visibleDuration, ContentOffset and
 * ContentScreenScale, which is time units per pixel, so they convert between pixels and global
 * time the same way. Mouse handlers record press state in fields such as clickOnContent,
 * mouseOffsetTime and mouseOffsetLine, pass coordinates on to timelineEditor, and clear the state
 * on MouseUp. While a drag is outside the content, outsideMovingTimer scrolls the view on each
 * tick and replays the mouse move. A press that closes the graph window sets ignoreNextMouseEvent,
 * so the moves and release that follow are ignored.
 */
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using NP.Ava.UniDock;
using ReactiveUI;
using System;
using System.Linq;
using Avalonia.Media.Imaging;
using LSS.GUI.Timelines;
using Avalonia.Controls.Primitives;
using FenbeRa.Mathematics;
using LSS.GUI.Timelines.Editor;
using Avalonia.Platform;
using Avalonia.Data;
using System.ComponentModel;
using LSS.Data.Resource;
using LSS.Data.Controls;
using System.Timers;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Collections;
using System.Runtime.CompilerServices;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow
{
    public partial class TimelineUC : ChildWidget
    {
        #region Functions

        #region GUI

        // Обновляет горизонтальный скроллбар
        public void UpdateHScrollbar()
        {
            // Setting scrollbar values can raise change notifications. While the flag is set, this
            // method and ZoomToX return at once, so a nested call does not recompute or redraw.
            if (ignoreTimePosChanged)
            {
                return;
            }
            ignoreTimePosChanged = true;

            // The visible window in time is the widget width in pixels times time units per pixel.
            // For example, 800 px at scale 10 gives 8000. The cast applies only to the width.
            long windowDuration = (long)(glWidget).Bounds.Width * timeline.Context.TimeScale.ContentScreenScale;

            // When all content fits in the window, the range collapses to 0..0, so the scrollbar
            // cannot move.
            if (visibleDuration < windowDuration)
            {
                // Outer scrollbar
                horizontalScrollBar.Minimum = 0;
                horizontalScrollBar.Maximum = 0;
                horizontalScrollBar.ViewportSize = (double)visibleDuration;
                horizontalScrollBar.Value = 0;
            }
            else
            {
                // Outer scrollbar
                horizontalScrollBar.Minimum = 0;
                // Maximum is the largest possible left-edge offset. For example, visibleDuration
                // 20000 with window 8000 gives range 0..12000 and viewport 8000. Value mirrors
                // ContentOffset.
                horizontalScrollBar.Maximum = (int)(visibleDuration - windowDuration);
                horizontalScrollBar.ViewportSize = (double)windowDuration;
                horizontalScrollBar.Value = (int)timeline.Context.TimeScale.ContentOffset;
            }

            // Redraw timeline widget
            glWidget.Redraw();
            // The guard is cleared only after the redraw, so notifications raised while redrawing
            // are ignored too.
            ignoreTimePosChanged = false;
        }

        /// <summary>
        /// Picks the label text, tooltip and icon by the player's exact runtime type. Comparing
        /// with GetType means a subclass would match none of the branches. A null player is shown
        /// like the clock player. At the end, a playing player is pushed to the current seek
        /// position.
        /// </summary>
        public void UpdatePlayerControls()
        {
            TimelinePlayer player = AppContext.GetPlayer(timeline);

            if (player == null || player.GetType() == typeof(ClockPlayer)) // Если это плеер таймлинии
            {
                // Надпись с текущим временем
                long time = ApplicationHost.GetInstance().Context.RenderingContext.Time.GetSeekPosition();
                // Negative seek positions are shown as zero.
                if (time < 0)
                    time = 0;

                TimeSpan t = TimeSpan.FromMilliseconds(time);
                // Formats hours, minutes and seconds from the TimeSpan, then milliseconds padded
                // to three digits. For example, 3723045 ms becomes "01:02:03:045".
                timeLabel.Content = string.Format("{0:hh\\:mm\\:ss}:{1:000}",
                                        t,
                                        t.Milliseconds);

                // != music player and mtc player
                musicLabel.Text = "";

                this.toolTips.PlayerSourceToolTip = "Clock synchronization";
                // A new bitmap is loaded from the application assets on every call.
                this.playerSourceButtonIcon.Source = new Bitmap(AssetLoader.Open(new Uri("avares://LSS4/Assets/Timeline/clock.png")));
            }
            else if (player.GetType() == typeof(MusicPlayer)) // Если это плеер музыки
            {
                // Надпись с текущим временем
                long time = ApplicationHost.GetInstance().Context.RenderingContext.Time.GetSeekPosition();
                if (time < 0)
                    time = 0;

                TimeSpan t = TimeSpan.FromMilliseconds(time);
                timeLabel.Content = string.Format("{0:hh\\:mm\\:ss}:{1:000}",
                                        t,
                                        t.Milliseconds);


                // Надпись с именем музыкального файла
                MusicPlayer musicPlayer = (MusicPlayer)player;
                AudioSynchronizer music = (AudioSynchronizer)musicPlayer.Source;
                // A loaded resource shows its path, or "Music not set" if the path is empty.
                // Status Unknown shows "Music not found". Any other status leaves the previous
                // label text in place.
                if (music.GetLoadStatus() == ResourceStatuses.Normal)
                {
                    if (music.GetAudioPath() != "")
                        musicLabel.Text = music.GetAudioPath();
                    else
                        musicLabel.Text = "Music not set";
                }
                else if (music.GetLoadStatus() == ResourceStatuses.Unknown)
                    musicLabel.Text = "Music not found";

                this.toolTips.PlayerSourceToolTip = "Music synchronization";
                this.playerSourceButtonIcon.Source = new Bitmap(AssetLoader.Open(new Uri("avares://LSS4/Assets/Timeline/music_on.png")));
            }
            else if (player.GetType() == typeof(MTCPlayer))
            {
                musicLabel.Text = "";

                // Надпись с текущим временем
                // = хранимый MTC-timecode для синхронизации
                // + время, отсчитанное после получения этого timecode'a

                MTCPlayer mtcPlayer = (MTCPlayer)player;
                // The MTC show is found by the position of this timeline's show in WEShows. This
                // relies on MTCShows being ordered the same way as WEShows.
                int index = AppContext.WEShows.IndexOf(timeline.Show);
                MidiTimecodeSync mtcShow = AppContext.Workspace.WEControls.MTC.MTCShows[index];


                MTCTime originalMtcTime = mtcShow.Context.IncomingMTCTime;
                // A negative incoming timecode is replaced by 00:00:00:000 before display.
                if (originalMtcTime.TimeInt64 < 0)
                    originalMtcTime = new MTCTime(0, 0, 0, 0);
                // Taking the value modulo 1000 keeps the shown milliseconds within 0..999.
                int curOriginalModMilisecond = originalMtcTime.Milisecond % 1000;

                WindowContext winContext = ApplicationHost.GetInstance().Context;

                // The LSS time part shows the seek position only while the MTC player is allowed
                // to play. Otherwise it shows zero.
                long secondTime = mtcPlayer.IsAllowedPlaying ? winContext.RenderingContext.Time.GetSeekPosition() : 0;

                string text = "";

                // Time label - LSS time (begin)
                {
                    TimeSpan t = TimeSpan.FromMilliseconds(secondTime);
                    text += string.Format("{0:hh\\:mm\\:ss}:{1:000}",
                                                t,
                                                t.Milliseconds);
                } // Time label (end)

                // The label joins the local time and the last received MTC time. For example:
                // "00:00:05:250 (Incoming MTC time: 01:00:05:250)".
                timeLabel.Content = $"{text} (Incoming MTC time: {originalMtcTime.Hour:00}:{originalMtcTime.Minute:00}:{originalMtcTime.Second:00}:{curOriginalModMilisecond:000})";

                this.toolTips.PlayerSourceToolTip = "MIDI timecode";
                this.playerSourceButtonIcon.Source = new Bitmap(AssetLoader.Open(new Uri("avares://LSS4/Assets/Timeline/midi_timecode.png")));
            }

            // Если воспроизведение активно, то подвигаем все таймлинии,
            // синхронизированные с плеером, на текущую позицию плеера:
            if (player != null && player.IsPlaying)
            {
                long time = ApplicationHost.GetInstance().Context.RenderingContext.Time.GetSeekPosition();
                // Reports the seek position to the playing player, which moves the timelines that
                // are synchronized with it.
                player.OnTimeElapsed(time);
            }
        }

        // Обновляет продолжительность работы таймлинии
        public void UpdateWorkingDuration()
        {
            if (timeline == null)
                return;

            // The minimum tail is nine size-control widths converted to time. For example, width
            // 10 at scale 100 gives 9000.
            long minToleranceForLeft = SizeControlWidth * 9 * timeline.Context.TimeScale.ContentScreenScale;
            
            long visDur = visibleDuration;
            long timelineContentStartTime = timeline.ContentStartGlobalTime;
            // Global time at the right edge of the currently visible window.
            long timelineContentEndTime = timeline.Context.TimeScale.ContentOffset + VisibleContentDuration;

            // visibleDuration only grows here. It is raised to at least content start plus the
            // tolerance, or to the window's right edge, whichever case applies. It is never
            // reduced.
            if (timelineContentEndTime < timelineContentStartTime + minToleranceForLeft)
            {
                if (visDur < timelineContentStartTime + minToleranceForLeft)
                    visibleDuration = timelineContentStartTime + minToleranceForLeft;
            }
            else
            {
                if (visDur < timelineContentEndTime)
                    visibleDuration = timelineContentEndTime;
            }

            UpdateHScrollbar();
        }

        // Update outer scrollbar position
        public void UpdateScrollbarByEffects()
        {
            // Если ивент зажат, то не нужно вычислять положение для скроллбара
            if (mouseIsPressed)
                return;


            // The minimum starts at long.MaxValue so the first event replaces it. The maximum
            // starts at startVisibleTime, so it is never below that.
            long minEventTime = long.MaxValue;
            long maxEventTime = startVisibleTime;

            IAvaloniaReadOnlyList<TimelineEvent> events = MainWindowModel.SelectedEvents;
            if (events.Count == 0)
                return;
            foreach (TimelineEvent ev in events)
            {
                // Only selected events that belong to this timeline affect the range. Null entries
                // are skipped.
                if (ev != null && ev.Timeline == Timeline)
                {
                    if (ev.Time < minEventTime)
                        minEventTime = ev.Time;
                    if (maxEventTime < ev.Time + ev.Duration)
                        maxEventTime = ev.Time + ev.Duration;
                }
            }

            long playerTime;
            {
                int bottom = (int)ContentRect.Width;
                // playerTime is the content width converted to time, which is the span the window
                // covers.
                playerTime = bottom * (long)Timeline.Context.TimeScale.ContentScreenScale;
            }

            // Если справа стало пусто, то сдвинуть влево
            if (Timeline.Context.TimeScale.ContentOffset + startVisibleTime + playerTime < minEventTime)
            {
                // min + (max − min) equals maxEventTime, so the window's right edge is placed at
                // the end of the last selected event.
                Timeline.Context.TimeScale.ContentOffset = minEventTime + (maxEventTime - minEventTime) - playerTime - startVisibleTime;
                UpdateHScrollbar();
            }
            // Если слева осталось пусто, то сдвинуть вправо
            else if (maxEventTime < Timeline.Context.TimeScale.ContentOffset + startVisibleTime)
            {
                // max − (max − min) equals minEventTime, so the window's left edge is placed at
                // the start of the earliest selected event.
                Timeline.Context.TimeScale.ContentOffset = maxEventTime - (maxEventTime - minEventTime) - startVisibleTime;
                UpdateHScrollbar();
            }
        }

        // Update outer scrollbar position
        public void UpdateTimePos()
        {
            // The preview time is raised to at least 1 before the window checks.
            long time = System.Math.Max(1, MainWindowModel.PreviewTime);

            int bottom = (int)ContentRect.Width;

            long playerTime = bottom * (long)Timeline.Context.TimeScale.ContentScreenScale;

            // Если справа стало пусто, то сдвинуть влево
            if (Timeline.Context.TimeScale.ContentOffset + startVisibleTime + playerTime < time)
            {
                Timeline.Context.TimeScale.ContentOffset = time + playerTime;
                UpdateHScrollbar();
            }
            // Если слева осталось пусто, то сдвинуть вправо
            else if (time < Timeline.Context.TimeScale.ContentOffset + startVisibleTime)
            {
                // Scrolls left so the preview time sits exactly at the window's left edge.
                Timeline.Context.TimeScale.ContentOffset = time - startVisibleTime;
                UpdateHScrollbar();
            }
        }


        /// <summary>
        /// Finds the possibleZooms entry closest to the current scale, then steps to the entry
        /// before it. The reciprocal is passed on, because ZoomToX takes pixels per time unit. When
        /// the closest entry is the first one, nothing changes.
        /// </summary>
        private void ZoomIn(int x)
        {
            int i;
            // 999999 is a starting bound. If every difference is at least that large, the index
            // stays 0 and the zoom-in is skipped.
            int minDeltaZoom = 999999;
            int minDeltaIndex = 0;
            for (i = 0; i < possibleZooms.Length; ++i)
            {
                int deltaZoom = System.Math.Abs(possibleZooms[i] - Timeline.Context.TimeScale.ContentScreenScale);
                if (deltaZoom < minDeltaZoom)
                {
                    minDeltaIndex = i;
                    minDeltaZoom = deltaZoom;
                }
            }
            if (minDeltaIndex == 0)
                return;
            double newZoom = 1.0 / possibleZooms[minDeltaIndex - 1];
            ZoomToX(newZoom, x);
        }

        /// <summary>
        /// Same nearest-entry search as ZoomIn, but steps to the next entry instead. When the
        /// closest entry is the last one, nothing changes.
        /// </summary>
        private void ZoomOut(int x)
        {
            int i;
            int minDeltaZoom = 999999;
            int minDeltaIndex = 0;
            for (i = 0; i < possibleZooms.Length; ++i)
            {
                int deltaZoom = System.Math.Abs(possibleZooms[i] - Timeline.Context.TimeScale.ContentScreenScale);
                if (deltaZoom < minDeltaZoom)
                {
                    minDeltaIndex = i;
                    minDeltaZoom = deltaZoom;
                }
            }
            if (minDeltaIndex == possibleZooms.Length - 1)
                return;
            double newZoom = 1.0 / possibleZooms[minDeltaIndex + 1];
            ZoomToX(newZoom, x);
        }

        /// <summary>
        /// Changes the scale while keeping the time under pixel x fixed on screen. The zoom
        /// argument is pixels per time unit. The graph window, scrollbar and widget are updated in
        /// that order after the new scale is stored.
        /// </summary>
        private void ZoomToX(double zoom, int x)
        {
            if (ignoreTimePosChanged)
            {
                return;
            }
            ignoreTimePosChanged = true;

            double oldZoom = 1.0 / Timeline.Context.TimeScale.ContentScreenScale;

            // Clamps zoom to 0.0001..1. For example, 2.0 becomes 1.0 and 0.00001 becomes 0.0001,
            // which limits the stored scale to 1..10000 time units per pixel.
            double newZoom = 0.0001 < zoom ? zoom <= 1.0 ? zoom : 1.0 : 0.0001;

            double position = (double)(Timeline.Context.TimeScale.ContentOffset + startVisibleTime);

            // Computes the new left-edge time so that pixel x keeps its time. Example: old scale
            // 10, position 5000, x 100, new scale 20 gives 100·10 + 5000 − 100·20 = 4000. Pixel
            // 100 still maps to 6000. visibleDuration is then grown to cover the new window.
            double oldTime = x / oldZoom + position - x / newZoom;

            // REmember global time range
            if (visibleDuration < (long)(oldTime + ContentRect.Width / newZoom))
                visibleDuration = (long)(oldTime + ContentRect.Width / newZoom);

            // The left edge cannot go before startVisibleTime, so the stored offset stays at or
            // above zero.
            if (oldTime < startVisibleTime)
                oldTime = startVisibleTime;

            Timeline.Context.TimeScale.ContentOffset = (long)oldTime - startVisibleTime;
            // The scale is stored as an integer, so the reciprocal is truncated. For example, zoom
            // 0.3 gives 3.
            Timeline.Context.TimeScale.ContentScreenScale = (int)(1.0 / (double)newZoom);

            UpdateGraphWindowPosSize();
            UpdateHScrollbar();
            Redraw();
            ignoreTimePosChanged = false;
        }

        /// <summary>
        /// Resizes and repositions the graph window only while it is open. It uses the same size
        /// rules as OpenGraphWindow, so the window follows zoom changes.
        /// </summary>
        private void UpdateGraphWindowPosSize()
        {
            if (!graphWindow.IsOpened)
                return;
            TimelineEvent ev = graphWindow.Event;

            double mouseSensitive = WindowContext.DrawingPointSize;

            // Window width is the largest of: the event's pixel width plus the point size, the
            // width needed for all graph buttons, and 200. For example, duration 10000 at scale
            // 100 gives 100 + 8 = 108. With 3 graphs and a button width of 40 the buttons need
            // 120, so 200 is used.
            double grahpWindowWidth = Math.Max(Math.Max((int)(ev.Duration / Timeline.Context.TimeScale.ContentScreenScale) + (int)mouseSensitive, ev.Effect.GraphsCount * TimelineGraphUC.BUTTON_WIDTH), 200);
            double graphContentWidth = (int)(ev.Duration / Timeline.Context.TimeScale.ContentScreenScale) + mouseSensitive;
            // Graphs that allow Y editing use the remembered height. Others use a fixed 50.
            double grahpWindowHeight = ev.Effect.SelectedGraph.IsAllowedY ? TimelineGraphUC.s_rememberHeight : 50;

            GetGraphWindowPos(out double x, out double y, ev, grahpWindowHeight);
           
            graphWindow.UpdateSize(Bounds.Width, Bounds.Height, x, y, grahpWindowWidth, graphContentWidth);
        }

        #endregion

        #region AvaloniaEvents

        /// <summary>
        /// File drags are refused here so the outer container handles them. For other data, the
        /// position is converted to content coordinates by removing the side and top panels. The
        /// drop effect becomes Copy only if the widget accepts the drag.
        /// </summary>
        private void TimelineUC_DragEnter(object sender, DragEventArgs e)
        {
            if (e.Data.Contains(DataFormats.Files)) // Files should be processed by upper container TimelinePointsControl
            {
                e.DragEffects = DragDropEffects.None;
                return;
            }

            using (LockManager.Instance.WriteLock())
            {
                Point screenPoint = e.GetPosition(this);
                int x = (int)(screenPoint.X - LeftPanelWidth);
                int y = (int)(screenPoint.Y - TopPanelHeight);

                bool isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
                // Control and Meta are treated alike, so the same modifier works on every
                // platform.
                bool isCtrlOrMeta = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                                       (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                if (glWidget.StartDragging(x, y, e.Data, isCtrlOrMeta, isShiftPressed))
                    e.DragEffects = DragDropEffects.Copy;

                Redraw();
            }
        }

        private void TimelineUC_DragOver(object sender, DragEventArgs e)
        {
            if (e.Data.Contains(DataFormats.Files)) // Files should be processed by upper container TimelinePointsControl
            {
                e.DragEffects = DragDropEffects.None;
                return;
            }

            Point newLocation = e.GetPosition(this);
            // Repeated notifications at the same position are skipped. This avoids taking the
            // write lock and redrawing when nothing moved.
            if (dragOverLastMousePoint == newLocation)
                return;
            dragOverLastMousePoint = newLocation;

            using (LockManager.Instance.WriteLock())
            {
                int x = (int)(newLocation.X - LeftPanelWidth);
                int y = (int)(newLocation.Y - TopPanelHeight);

                bool isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                bool isCtrlOrMeta = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                                       (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                glWidget.MoveDragging(x, y, isCtrlOrMeta, isShiftPressed);
                Redraw();
            }
        }

        /// <summary>
        /// Cancels the drag without coordinates. It takes the same write lock as the other drag
        /// handlers.
        /// </summary>
        private void TimelineUC_DragLeave(object sender, DragEventArgs e)
        {
            if (e.Data.Contains(DataFormats.Files)) // Files should be processed by upper container TimelinePointsControl
            {
                return;
            }

            using (LockManager.Instance.WriteLock())
            {
                glWidget.StopDragging();
            }
        }

        /// <summary>
        /// Finishes the drag at the drop position with the dragged data and modifier state. File
        /// drops are left to the outer container.
        /// </summary>
        private void TimelineUC_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.Contains(DataFormats.Files)) // Files should be processed by upper container TimelinePointsControl
            {
                return;
            }

            using (LockManager.Instance.WriteLock())
            {
                Point screenPoint = e.GetPosition(this);

                int x = (int)(screenPoint.X - LeftPanelWidth);
                int y = (int)(screenPoint.Y - TopPanelHeight);

                bool isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                bool isCtrlOrMeta = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control ||
                                       (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

                glWidget.StopDragging(x, y, e.Data, isCtrlOrMeta, isShiftPressed);
            }
        }

        #endregion

        #region Graph - window

        /// <summary>
        /// Converts the event's start into window pixels: x from its time offset and the scale, y
        /// from its track index through Editor.ConvertY. The position is then shifted by the side
        /// and top panels and kept inside the active timeline and the parent window.
        /// </summary>
        private void GetGraphWindowPos(out double outX, out double outY, TimelineEvent ev, double grahpWindowHeight)
        {
            int trackHeight = AppContext.WESettings.TrackHeight;
            EventLine line = ev.Line;
            Timeline timeline = line.GetLine();
            int i = timeline.Tracks.IndexOf(line);

            // Вычисление мировых координат нужного поинта в таймлинии
            double mouseSensitive = WindowContext.DrawingPointSize;
            // The subtraction and division happen in long arithmetic, so x is truncated to whole
            // pixels. For example, time 12050, left edge 10000 and scale 100 give 20, not 20.5.
            double x = (ev.Time - (timeline.Context.TimeScale.ContentOffset + startVisibleTime)) / timeline.Context.TimeScale.ContentScreenScale;
            double y = Editor.ConvertY((i * trackHeight));

            // DrawingPoint + { x : y } + тулбар + таймлиния
            double tempX = x - mouseSensitive / 2 + LeftPanelWidth;
            double tempY = y + topPanel.Bounds.Height;

            double defaultGraphHeight = ev.Effect.SelectedGraph.IsAllowedY ? TimelineGraphUC.s_rememberHeight : 50;

            // Выход за нижний край активной таймлинии
            var timelinebounds = this.MainWindow.MainWindowModel.ActiveTimelineUC.Bounds;
            double rightBorder = timelinebounds.Height;
            // If the graph would extend below the active timeline's height, it is moved up so its
            // bottom matches that height.
            if (rightBorder < tempY + defaultGraphHeight)
                tempY = rightBorder - defaultGraphHeight;
            // Ограничение по высоте родительского окна
            const double leftBorder = 0;
            // The final vertical bound comes from PutToRange, with a range of 0 to the parent
            // window height minus the graph window height.
            MathUtils.PutToRange(ref tempY, leftBorder, ParentWindow.Bounds.Height - grahpWindowHeight);

            outX = tempX;
            outY = tempY;
        }

        /// <summary>
        /// Opens the graph editor for the effect's parent event, using the same size rules as
        /// UpdateGraphWindowPosSize. Nothing opens without a parent event or a selected graph. The
        /// scrollbar is refreshed in either case.
        /// </summary>
        public void OpenGraphWindow(EffectBase effect)
        {
            TimelineEvent ev = effect.ParentEvent;
            if (ev != null && ev.Effect.SelectedGraph != null)
            {
                double mouseSensitive = WindowContext.DrawingPointSize;

                double grahpWindowWidth = Math.Max(Math.Max((int)(ev.Duration / Timeline.Context.TimeScale.ContentScreenScale) + (int)mouseSensitive, ev.Effect.GraphsCount * TimelineGraphUC.BUTTON_WIDTH), 200);

                double graphContentWidth = (int)(ev.Duration / Timeline.Context.TimeScale.ContentScreenScale) + mouseSensitive;
                
                double grahpWindowHeight = ev.Effect.SelectedGraph.IsAllowedY ? TimelineGraphUC.s_rememberHeight : 50;

                GetGraphWindowPos(out double tempX, out double tempY, ev, grahpWindowHeight);

                graphWindow.Open(ev, Bounds.Width, Bounds.Height, tempX, tempY, grahpWindowWidth, grahpWindowHeight, graphContentWidth);
            }

            UpdateHScrollbar();
        }

        public void CloseGraphWindow()
        {
            if (graphWindow.IsOpened)
                graphWindow.Close();
        }

        /// <summary>
        /// Returns false when there is no GL widget to redraw.
        /// </summary>
        private bool OnRedraw()
        {
            if (glWidget == null)
                return false;
            glWidget.Redraw();
            return true;
        }

        #endregion

        #region Input events

        /// <summary>
        /// A right-button double click is ignored. Otherwise the editor's move state is reset and a
        /// running player is stopped at the selected time. A hit on an event with a selected graph
        /// then runs one combined command that activates the timeline, adjusts the selection and
        /// opens the time graph.
        /// </summary>
        public void MouseDoubleClick(double x, double y,
            bool rightButtonIsDown,
            bool isCtrlPressed,
            bool isShiftPressed)
        {
            if (rightButtonIsDown)
                return;

            timelineEditor.ResetMouseMoving();
            // Clearing clickOnContent sends the following MouseUp down its early reset path.
            clickOnContent = false;

            TimelinePlayer player = AppContext.GetPlayer(Timeline);
            if (player.IsPlaying)
                player.Stop(Timeline.Context.TimeScale.SelectedTime);

            if (0 <= x && x < ContentRect.Width)
                if (0 <= y && y < ContentRect.Height)
                {
                    TimelineEvent ev = timelineEditor.SelectedTool.GetEventOnMouse((int)x, (int)y);
                    if (ev != null && ev.Effect.SelectedGraph != null)
                    {
                        IAvaloniaReadOnlyList<TimelineEvent> selEvents = MainWindowModel.SelectedEvents;
                        WindowContext.ExecuteCommand(new MultiCommand2(new ActivateTimelineAction(Timeline),
                            Editor.GenSelBankCmdIfNeeded(selEvents),
                            new SelectEffectsAction(selEvents, ev),
                            new OpenTimeGraphAction(ev.Effect),
                            true,
                            $"Open time graph"
                            ), false);
                    }
                }
        }

        /// <summary>
        /// X, Y - глобальные координаты точки проектирования
        /// </summary>
        public void MouseDown(double x, double y,
            bool rightButtonIsDown,
            bool isCtrlPressed,
            bool isShiftPressed)
        {
            // While the flag is set, presses and moves are ignored. MouseUp clears it, so the
            // whole press-and-release that closed the graph window is used up.
            if (ignoreNextMouseEvent)
                return;

            // Если окно редактирования таймлиний открыто, то считаем нажатие секущим
            // и закрываем его
            if (graphWindow.IsOpened)
            {
                // The press only closes the graph window and is not passed to the editor.
                ignoreNextMouseEvent = true;
                this.WindowContext.ExecuteCommand(new CloseTimeGraphAction(graphWindow.Event.Effect), false);
                return;
            }
            // While the button is held, UpdateScrollbarByEffects does nothing. MouseUp clears the
            // flag.
            mouseIsPressed = true;

            if (timelineEditor == null || timeline == null)
            {
                UpdateButtons();
                Redraw();
                return;
            }

            // A right click while the drop tool is active cancels pasting instead of editing.
            if (rightButtonIsDown && timelineEditor.SelectedTool.GetType() == typeof(TimelineDropTool))
            {
                StopPasting();
                UpdateButtons();
                Redraw();
                return;
            }

            // The scroll offsets start at zero for each press. The outside-moving timer adds to
            // them on each tick.
            mouseX = (int)x;
            mouseY = (int)y;
            mouseOffsetTime = 0;
            mouseOffsetLine = 0;

            rightWasDown = rightButtonIsDown;

            // Если мышь не содержится в области таймлинии, то ничего не выполняем
            Rect r = ContentRect;
            // A press outside the content leaves clickOnContent false. MouseMove then passes raw
            // coordinates on, and MouseUp only clears state.
            if (!new Rect(0, 0, r.Width, r.Height).Contains(new Point(x, y)))
                return;

            clickOnContent = true;
            // mouseOffsetTime is in time units, so it is divided by the scale to get a pixel
            // shift. It is zero at the moment of the press.
            timelineEditor.MouseDown(
                                   (int)x + (int)mouseOffsetTime / Timeline.Context.TimeScale.ContentScreenScale,
                                   (int)(y + mouseOffsetLine),
                                   rightWasDown,
                                   isCtrlPressed,
                                   isShiftPressed);
        }

        /// <summary>
        /// Returns the editor's result when the move is passed on. While the cursor is outside
        /// during a drag, it returns whether auto-scrolling is running.
        /// </summary>
        public bool MouseMove(double x, double y,
            bool rightButtonIsDown,
            bool isCtrlPressed,
            bool isShiftPressed,
            bool allowOutsideMoving)
        {
            if (ignoreNextMouseEvent)
                return false;

            if (timelineEditor == null || timeline == null)
            {
                return false;
            }

            // The latest position is stored so the timer tick can replay it.
            mouseX = (int)x;
            mouseY = (int)y;

            // Сообщим, что мышка перемещена, если нажатие было НЕ на контенте таймлинии
            if (!clickOnContent)
                return timelineEditor.MouseMove(mouseX + (int)mouseOffsetTime / Timeline.Context.TimeScale.ContentScreenScale,
                                (int)(y + mouseOffsetLine), rightWasDown, isCtrlPressed, isShiftPressed);

            // INTMouseY holds the x coordinate clamped to the content width. For width 800, x −30
            // becomes 0 and x 900 becomes 800.
            int INTMouseY, top, bottom;
            {
                Rect r = ContentRect;
                top = 0;
                bottom = (int)r.Width;
                INTMouseY = (int)mouseX;
                if (INTMouseY < top)
                    INTMouseY = top;
                else if (INTMouseY > bottom)
                    INTMouseY = bottom;
            }

            bool outside = true;

            // With outside moving allowed, the timer starts when the cursor leaves the content and
            // stops when it comes back.
            if (allowOutsideMoving)
            {
                {
                    Rect r = ContentRect;
                    if (new Rect(0, 0, r.Width, r.Height).Contains(new Point(x, y)))
                        outside = false;
                }

                if (outsideMovingTimer.Enabled)
                {
                    if (!outside)
                        outsideMovingTimer.Stop();
                }
                else
                {
                    if (outside)
                        outsideMovingTimer.Start();
                }
            }
            // Moves are passed to the editor only while the timer is stopped. While it runs, the
            // timer tick sends the moves instead.
            if ((!allowOutsideMoving || !outside) &&
                !outsideMovingTimer.Enabled)
                return timelineEditor.MouseMove(INTMouseY + (int)mouseOffsetTime / Timeline.Context.TimeScale.ContentScreenScale,
                                (int)y + mouseOffsetLine, rightWasDown, isCtrlPressed, isShiftPressed);

            return outsideMovingTimer.Enabled;
        }

        /// <summary>
        /// Clears all press state on every path. The editor's MouseUp is called only for a press
        /// that started on the content and was a drag or a left click.
        /// </summary>
        public void MouseUp(double x, double y,
            bool rightButtonIsDown,
            bool isCtrlPressed,
            bool isShiftPressed)
        {
            if (ignoreNextMouseEvent)
            {
                ignoreNextMouseEvent = false;
                return;
            }
            mouseIsPressed = false;
            // With no editor, no timeline, or a press off the content, only the press state is
            // cleared.
            if (timelineEditor == null || timeline == null || !clickOnContent)
            {
                mouseX = 0;
                mouseY = 0;
                mouseOffsetTime = 0;
                mouseOffsetLine = 0;
                rightWasDown = false;
                clickOnContent = false;
                return;
            }

            // Если мышь не двигалась, а нажатие было правой кнопкой - сброить движение.
            // Вызов MouseUp в таком случае - неверен.
            if (!timelineEditor.IsMouseDragging & rightButtonIsDown)
            {
                // A right-button release without dragging cancels the move instead of completing
                // an edit.
                timelineEditor.ResetMouseMoving();

                // Останавливаем таймер отрисовки движения ивентов за приделы контента таймлинии
                if (outsideMovingTimer.Enabled)
                {
                    outsideMovingTimer.Stop();
                }

                mouseX = 0;
                mouseY = 0;
                mouseOffsetTime = 0;
                mouseOffsetLine = 0;
                rightWasDown = false;
                clickOnContent = false;
                return;
            }

            // The Ctrl state is read from the parent window rather than from isCtrlPressed. The
            // accumulated scroll offsets are applied as in MouseDown.
            timelineEditor.MouseUp((int)x + (int)mouseOffsetTime / Timeline.Context.TimeScale.ContentScreenScale,
                (int)y + mouseOffsetLine, rightWasDown, ParentWindow.IsCtrlPressed, isShiftPressed, "");

            // Останавливаем таймер отрисовки движения ивентов за приделы контента таймлинии
            if (outsideMovingTimer.Enabled)
            {
                outsideMovingTimer.Stop();
            }

            // The release may have changed the content range, so the scrollbar is refreshed.
            UpdateHScrollbar();
            mouseX = 0;
            mouseY = 0;
            mouseOffsetTime = 0;
            mouseOffsetLine = 0;
            rightWasDown = false;
            clickOnContent = false;
        }

        /// <summary>
        /// System.Timers raises Elapsed on a thread-pool thread, so the work is posted to the UI
        /// dispatcher under the write lock. Each tick scrolls the time axis and tracks when the
        /// cursor is beyond an edge. It adds the shift to the mouse offsets and replays the move,
        /// so the dragged event stays under the cursor.
        /// </summary>
        private void OutsideMovingTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            UiDispatcher.PostWithWriteLock((state) =>
            {
                int trackHeight = AppContext.WESettings.TrackHeight;

                long globalLeftBorder;
                long globalRightBorder;

                {
                    Rect r = ContentRect;
                    globalLeftBorder = Timeline.Context.TimeScale.ContentOffset + startVisibleTime;
                    globalRightBorder = (long)r.Width * Timeline.Context.TimeScale.ContentScreenScale + globalLeftBorder;
                }

                int visibleTopTrack = 0;

                int bottomBorder = (int)(ContentRect.Height);

                // sensitivity is ticks per second. For example, an interval of 50 ms gives 20.
                double sensitivity = 1000.0 / outsideMovingTimer.Interval;

                // Сдвиг ивента при выходе за правую границу
                long INTMouseGlobalX = mouseX * (long)Timeline.Context.TimeScale.ContentScreenScale + globalLeftBorder;
                // Each tick scrolls by 0.75 of the window divided by ticks per second, so the view
                // moves about three quarters of a window per second. For example, an 8000 window
                // at 20 ticks gives 300 per tick.
                long minEventCountToLeft = (long)System.Math.Round(0.75 * (globalRightBorder - globalLeftBorder) / sensitivity);

                // The cursor's global time is not allowed below startVisibleTime.
                if (INTMouseGlobalX < startVisibleTime)
                    INTMouseGlobalX = startVisibleTime;

                // Сдвиг ивента при выходе за левую границу

                long oldPosition = Timeline.Context.TimeScale.ContentOffset + startVisibleTime;
                long newValue = oldPosition;

                int INTMouseX = mouseX;

                // A cursor left of the window scrolls left, stopping at startVisibleTime. Only the
                // shift actually applied is added to mouseOffsetTime, and the replayed x is pinned
                // to 0.
                if (INTMouseGlobalX < globalLeftBorder)
                {
                    // Движемся влево
                    newValue -= minEventCountToLeft;
                    if (newValue < startVisibleTime)
                        newValue = startVisibleTime;

                    mouseOffsetTime += (newValue - oldPosition);

                    INTMouseX = 0;
                    Timeline.Context.TimeScale.ContentOffset = newValue - startVisibleTime;
                }
                else if (globalRightBorder < INTMouseGlobalX)
                {
                    // Движемся вправо
                    newValue += minEventCountToLeft;
                    // Scrolling right has no upper bound here. The replayed x is pinned to the
                    // content's right edge.
                    mouseOffsetTime += (newValue - oldPosition);
                    INTMouseX = (int)ContentRect.Width;
                    Timeline.Context.TimeScale.ContentOffset = newValue - startVisibleTime;
                }

                // Graph width correcting if needed
                long timelineAbsoluteEndTime = Timeline.Context.TimeScale.ContentOffset + startVisibleTime + globalRightBorder - globalLeftBorder;
               
                // Written through the VisibleDuration property, so the content range grows to
                // include the scrolled-to window end.
                if (visibleDuration < timelineAbsoluteEndTime)
                    VisibleDuration = timelineAbsoluteEndTime;

                // LineY сдвигается вверх, если курсор появился перед верхней границей контента таймлинии,
                // или вниз, если курсор появился после нижней границы
                if (Bounds.Height - topPanel.Bounds.Height <= Timeline.Tracks.Count * trackHeight)
                {
                    int minTopLine = Timeline.Tracks.Count + 2; // Do not know why need +2 but if +1 so last track is not displyed correctly (2023.12.13)
                    int newOffset = Timeline.Context.TimeScale.TrackScreenOffset;
                    // Tracks scroll only when they are taller than the area below the top panel,
                    // by 10 px per tick. The offset is kept between 0 and (tracks + 2) ·
                    // trackHeight − content height. For example, 20 tracks of 30 px with 400 px of
                    // content give a maximum of 260.
                    if (mouseY < visibleTopTrack)
                    {
                        newOffset = Timeline.Context.TimeScale.TrackScreenOffset;
                        newOffset -= 10;
                        if (newOffset < 0)
                            newOffset = 0;
                    }
                    else if (bottomBorder < mouseY)
                    {
                        newOffset = Timeline.Context.TimeScale.TrackScreenOffset;
                        newOffset += 10;
                        if (minTopLine * trackHeight - ContentRect.Height < newOffset)
                            newOffset = minTopLine * trackHeight - (int)ContentRect.Height;
                    }

                    // Модификация LineY и передаём смещение мыши этого смещения LineY
                    if (newOffset != Timeline.Context.TimeScale.TrackScreenOffset)
                    {
                        // The applied track shift is added to mouseOffsetLine so the replayed y
                        // stays on the same track.
                        mouseOffsetLine += newOffset - Timeline.Context.TimeScale.TrackScreenOffset; ;
                        Timeline.Context.TimeScale.TrackScreenOffset = newOffset;
                        // Repeats the lower-end clamp after the offset is written.
                        if (minTopLine * trackHeight - ContentRect.Height < Timeline.Context.TimeScale.TrackScreenOffset)
                            Timeline.Context.TimeScale.TrackScreenOffset = minTopLine * trackHeight - (int)ContentRect.Height;
                    }
                }

                // Передвинем мышь на полноценное смещение, чтобы эффект на таймлине
                // оставался "зажатым" в одном положении относительно координат мыши
                timelineEditor.MouseMove(INTMouseX + (int)mouseOffsetTime / Timeline.Context.TimeScale.ContentScreenScale, mouseY + mouseOffsetLine, false, ParentWindow.IsCtrlPressed, false);

                UpdateHScrollbar();
            }, null);
        }
        #endregion

        /// <summary>
        /// Clears the selection held by the timeline editor.
        /// </summary>
        private void ClearSelection()
        {
            timelineEditor.ClearSelection();
        }
        #endregion
    }
}
