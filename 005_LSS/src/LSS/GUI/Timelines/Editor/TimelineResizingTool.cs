/*
 * Resizes the selected events by dragging a handle at the left or right end of a clip, and draws
 * those handles. MouseDown picks the edge to drag; a right-button press always takes the right
 * edge and may fall back to the nearest event left of the cursor. MouseDown also updates the
 * selection through a composite command and stores origTime and origDuration, which are measured
 * over the whole selection. MouseMove and MouseUp both call Resize, which turns cursor X into time
 * and snaps to the grid or to a hovered event's handle. Resize then enforces a minimum length and
 * the VisibleTime bound and calls editor.SetTimeAndDuration, with remember false while dragging
 * and true on release. HighlightMouseMove records which handle is under the cursor so Resize can
 * snap to it and Draw can paint it red.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Input;
using LSS.GUI.MainWindow;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace LSS.GUI.Timelines.Editor
{
    public class TimelineResizingTool : TimelineTool
    {
        /// <summary>
        /// Clip index of the event whose handle was pressed, or -1 when idle.
        /// </summary>
        protected int resizingEventIndex = -1;
        /// <summary>
        /// The range the drag is measured against. For a left drag it runs from the clicked event's
        /// start to the latest end in the selection; for a right drag it runs from the earliest
        /// selected start to the clicked event's end.
        /// </summary>
        protected long origTime;
        protected long origDuration;
        /// <summary>
        /// Which edge is being dragged; MouseDown sets at most one of them, and Resize does nothing
        /// while both are false.
        /// </summary>
        protected bool leftIsResizing;
        protected bool rightIsResizing;
        /// <summary>
        /// The hovered event's clip index and which of its handles is under the cursor.
        /// HighlightMouseMove writes them, and Resize and Draw read them.
        /// </summary>
        protected int highlightEventIndex = -1;
        protected bool highlightEventLeftButton;
        protected bool highlightEventRightButton;

        public TimelineResizingTool()
        {
            Init();
        }

        protected override void Init()
        {
            base.Init();

            origTime = 0;
            origDuration = 0;
            leftIsResizing = false;
            rightIsResizing = false;
            resizingEventIndex = -1;

            highlightEventIndex = -1;
            highlightEventLeftButton = false;
            highlightEventRightButton = false;
        }

        protected override void Deinit()
        {
            origTime = 0;
            origDuration = 0;
            leftIsResizing = false;
            rightIsResizing = false;
            resizingEventIndex = -1;

            highlightEventIndex = -1;
            highlightEventLeftButton = false;
            highlightEventRightButton = false;

            base.Deinit();
        }

        public override void ClearSelection()
        {
            base.ClearSelection();

            origTime = 0;
            origDuration = 0;
            leftIsResizing = false;
            rightIsResizing = false;
            resizingEventIndex = -1;

            highlightEventIndex = -1;
            highlightEventLeftButton = false;
            highlightEventRightButton = false;
        }

        /// <summary>
        /// Clears the drag state and the hover index but leaves the hover handle flags unchanged.
        /// </summary>
        public override void Reset()
        {
            resizingEventIndex = -1;

            highlightEventIndex = -1;

            leftIsResizing = false;
            rightIsResizing = false;

            origTime = 0;
            origDuration = 0;
        }

        /// <summary>
        /// If the cursor is not over an event, only the right button continues. It falls back to
        /// the nearest event on the left, provided the cursor is no more than half of
        /// MouseSensitive pixels past that event's drawn end. For example, with sensitivity 10 and
        /// an end drawn at 200, x up to 205 is accepted.
        /// </summary>
        public override bool CanUse(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            TimelineEvent currEvent = GetEventOnMouseOverButtons(x, y);
            if (currEvent == null)
            {
                if (!isRightButtonPressed)
                {
                    return false;
                }
                var nlEvent = GetNearestLeftEventOnMouse(x, y);
                if (nlEvent == null)
                {
                    return false;
                }

                int maxDiff = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext.MouseSensitive / 2;
                int pos = FromTime(nlEvent.Time + nlEvent.Duration);
                if (maxDiff < x - pos)
                {
                    return false;
                }

                currEvent = nlEvent;
            }

            int lbx1 = GetLeftButtonX1(currEvent);
            int lbx2 = GetLeftButtonX2(currEvent);
            int rbx1 = GetRightButtonX1(currEvent);
            int rbx2 = GetRightButtonX2(currEvent);
            float sensitivity = editor.Window.SizeControlWidth;
            var dscale = editor.Timeline.GetState().TimeScale;

            // A right-button press is accepted for any event found, regardless of handle zones or
            // clip width.
            if (isRightButtonPressed)
            {
                return true;
            }

            // A left press needs a drawn width, Duration / TimeScale, of at least two
            // SizeControlWidths; with a width of 6, the clip must span 12 px or more. The right
            // zone excludes X1 and includes X2, and the left zone includes X1 and excludes X2.
            if (sensitivity * 2 <= currEvent.Duration / dscale)
            {
                if (rbx1 < x && x <= rbx2)
                {
                    return true;
                }
                else if (lbx1 <= x && x < lbx2)
                {
                    return true;
                }
                else 
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public override void Activate()
        {
            PlayPreviewSample();
        }

        /// <summary>
        /// Clears the drag state but keeps the hover state, so highlighted handles keep their
        /// colour.
        /// </summary>
        public override void Deactivate()
        {
            resizingEventIndex = -1;

            leftIsResizing = false;
            rightIsResizing = false;

            origTime = 0;
            origDuration = 0;
        }

        public override void MouseDown(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            leftIsResizing = false;
            rightIsResizing = false;
            resizingEventIndex = -1;

            TimelineEvent currEvent = null;
            // A left press must also fall in the middle third of the track vertically; a right
            // press skips that check.
            if (isRightButtonPressed)
            {  
                currEvent = GetEventOnMouseOverButtons(x, y);
            }
            else
            {
                if (IsYAxisInRangeOfResizingControl(y))
                {
                    currEvent = GetEventOnMouseOverButtons(x, y);
                }
            }

            if (currEvent == null)
            { 
                if (!isRightButtonPressed)
                {
                    return;
                }
                var nlEvent = GetNearestLeftEventOnMouse(x, y);
                if (nlEvent == null)
                {
                    return;
                }

                int sens = editor.Window.WindowContext.MouseSensitive;
                int pos = FromTime(nlEvent.Time + nlEvent.Duration);
                // The right-button fallback here allows five times MouseSensitive pixels past the
                // event's end, whereas CanUse allows only half of MouseSensitive.
                if (sens * 5 < x - pos)
                {   
                    return;
                }

                currEvent = nlEvent;
            }

            // For an unselected event, a composite command runs SceneSelector, any bank selection
            // from GenSelBankCmdIfNeeded, and a SelectEffectsAction for its effect. For a selected
            // event, the current selection is re-selected together with the effect's parent event.
            if (!editor.MainWindowModel.IsSelected(currEvent))
            {
                editor.WindowContext.ExecuteCommand(
                    new CompositeCommand(
                        new SceneSelector(-1, 0, false, true, false),
                        editor.GenSelBankCmdIfNeeded(currEvent.Effect),
                        new SelectEffectsAction(currEvent.Effect),
                        true,
                        "Select effect"
                    ), false);
            }
            else
            {
                editor.WindowContext.ExecuteCommand(
                    new CompositeCommand(
                        editor.GenSelBankCmdIfNeeded(currEvent.Effect),
                        new SelectEffectsAction(editor.MainWindowModel.SelectedEvents, currEvent.Effect.ParentEvent),
                        true,
                        "Select effecst"
                    ), false);
            }

            int lbx1 = GetLeftButtonX1(currEvent);
            int lbx2 = GetLeftButtonX2(currEvent);
            int rbx1 = GetRightButtonX1(currEvent);
            int rbx2 = GetRightButtonX2(currEvent);
            float sensitivity = editor.Window.SizeControlWidth;
            var dscale = editor.Timeline.GetState().TimeScale;

            // If no edge applies, the method returns after the selection command with both flags
            // false, so the later Resize calls do nothing.
            if (isRightButtonPressed)
            {
                rightIsResizing = true;
            }
            else if (sensitivity * 2 <= currEvent.Duration / dscale)
            {
                if (rbx1 < x && x <= rbx2)
                {
                    rightIsResizing = true;
                }
                else if (lbx1 <= x && x < lbx2)
                {
                    leftIsResizing = true;
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }

            var sEvents = editor.MainWindowModel.SelectedEvents;
            // Earliest start and latest end across SelectedEvents, as read at this point.
            long sTime = long.MaxValue;
            long sEndTime = long.MinValue;
            foreach (TimelineEvent e in sEvents)
            {
                if (e.Time < sTime)
                {
                    sTime = e.Time;
                }
                if (sEndTime < e.Time + e.Duration)
                {
                    sEndTime = e.Time + e.Duration;
                }
            }

            // Examples: with a selection spanning 100 to 900 and a clicked event starting at 400,
            // a left drag gives origTime 400 and origDuration 500. With the clicked event ending
            // at 700, a right drag gives origTime 100 and origDuration 600.
            if (leftIsResizing)
            {
                origTime = currEvent.Time;
                origDuration = sEndTime - sTime - (currEvent.Time - sTime);
            }
            else if (rightIsResizing)
            {
                origTime = sTime;
                origDuration = currEvent.Time + currEvent.Duration - sTime;
            }

            resizingEventIndex = currEvent.Timeline.GetClips().IndexOf(currEvent);
        }

        /// <summary>
        /// Resize returns immediately when no edge was chosen, but the preview still plays on every
        /// move.
        /// </summary>
        public override void MouseMove(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            Resize(x, isCtrlPressed, false);
            PlayPreviewSample();
        }

        public override void MouseUp(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            // The final Resize passes remember true; the drag state is cleared only after it.
            Resize(x, isCtrlPressed, true);

            resizingEventIndex = -1;

            leftIsResizing = false;
            rightIsResizing = false;

            origTime = 0;
            origDuration = 0;
        }

        /// <summary>
        /// The hover is only looked for in the middle third of a track. A redraw happens only when
        /// a handle flag changes, not when the hovered event alone changes.
        /// </summary>
        public override void HighlightMouseMove(int x, int y)
        {
            var hlEvent = (TimelineEvent)null;
            if (IsYAxisInRangeOfResizingControl(y))
            {
                hlEvent = GetEventOnMouseOverButtons(x, y);
            }
            highlightEventIndex = hlEvent != null ? editor.Timeline.GetClips().IndexOf(hlEvent) : -1;

            bool leftButton = false;
            bool rightButton = false;

            if (hlEvent == null)
            {
                leftButton = false;
                rightButton = false;
            }
            else
            {
                var lx1 = GetLeftButtonX1(hlEvent);
                var lx2 = GetLeftButtonX2(hlEvent);
                var rx1 = GetRightButtonX1(hlEvent);
                var rx2 = GetRightButtonX2(hlEvent);

                if (lx1 <= x && x < lx2)
                {
                    leftButton = true;
                }

                if (rx1 < x && x <= rx2)
                {
                    rightButton = true;
                }
            }

            if (leftButton != highlightEventLeftButton || highlightEventRightButton != rightButton)
            {
                highlightEventLeftButton = leftButton;
                highlightEventRightButton = rightButton;
                editor.Window.Redraw();
            }
        }

        /// <summary>
        /// Returns null when the remainder of the converted Y by TrackHeight is zero or negative,
        /// which covers a track boundary and any negative coordinate.
        /// </summary>
        protected TimelineEvent GetEventOnMouseOverButtons(int x, int y)
        {
            var currEvent = GetEventOnMouse(x, y);
            int trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
            int relY2 = editor.InvConvertY(y) % trackHeight;
            if (relY2 <= 0 || trackHeight <= relY2)
            {
                return null;
            }

            return currEvent;
        }

        /// <summary>
        /// Accepts a remainder between a third of the track height and the height minus that third,
        /// inclusive; for height 30 that is 10 to 20.
        /// </summary>
        protected bool IsYAxisInRangeOfResizingControl(int y)
        {
            int trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
            int relY = editor.InvConvertY(y) % trackHeight;
            if (relY < trackHeight / 3 || trackHeight - trackHeight / 3 < relY)
            {
                return false;
            }

            return true;
        }

        protected void Resize(int x, bool isCtrlPressed, bool remember)
        {
            if (!leftIsResizing && !rightIsResizing)
            {
                return;
            }

            TimelineEvent hlEvent = null;
            // The stored hover index is checked against the current clip count before it is used.
            if (0 <= highlightEventIndex && highlightEventIndex < editor.Timeline.GetClips().Count)
            {
                hlEvent = editor.Timeline.GetClips()[highlightEventIndex];
            }

            long time;
            long dEndTime;

            var sEvents = editor.Window.MainWindowModel.SelectedEvents;
            int dscale = editor.Timeline.GetState().TimeScale;
            // The minimum length: a quarter of MouseSensitive, converted to time units. For
            // example, 8 px at scale 50 gives 100.
            long sensitivity = (long)editor.Window.WindowContext.MouseSensitive * dscale / 4;

            List<TimelineEvent> l = new List<TimelineEvent>();
            foreach (var ev in sEvents)
            {
                l.Add(ev);
            }

            if (rightIsResizing)
            {
                // A right drag keeps the start at origTime and sets the duration to the cursor
                // time minus origTime. Hovering a handle of an unselected event pulls the end to
                // that event's start or end.
                dEndTime = ToTime(x) - origTime;
                if (hlEvent != null && !l.Contains(hlEvent))
                {
                    int lbx1 = GetLeftButtonX1(hlEvent);
                    int lbx2 = GetLeftButtonX2(hlEvent);
                    int rbx1 = GetRightButtonX1(hlEvent);
                    int rbx2 = GetRightButtonX2(hlEvent);

                    if (lbx1 <= x && x < lbx2)
                    {
                        dEndTime = hlEvent.Time - origTime;
                    }

                    if (rbx1 <= x && x < rbx2)
                    {
                        dEndTime = hlEvent.Time + hlEvent.Duration - origTime;
                    }
                }

                // The grid snap runs after the hover snap, so when it is active it replaces the
                // hovered edge.
                if (isCtrlPressed ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                {
                    dEndTime = editor.Window.GetSnapTime(dEndTime + origTime) - origTime;
                }
                // Enforces the minimum duration; for example, 60 becomes 100 when sensitivity is
                // 100.
                if (dEndTime < sensitivity)
                {
                    dEndTime = sensitivity;
                }

                editor.SetTimeAndDuration(l, origTime, origDuration, origTime, dEndTime, false, remember);
            }else if (leftIsResizing)
            {
                // A left drag snaps to the grid first, and a hovered handle then overrides it,
                // which is the reverse order of the right branch.
                time = ToTime(x);
                if (isCtrlPressed ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
                {
                    time = editor.Window.GetSnapTime(time);
                }

                if (hlEvent != null && !l.Contains(hlEvent))
                {
                    int lbx1 = GetLeftButtonX1(hlEvent);
                    int lbx2 = GetLeftButtonX2(hlEvent);
                    int rbx1 = GetRightButtonX1(hlEvent);
                    int rbx2 = GetRightButtonX2(hlEvent);

                    if (lbx1 <= x && x < lbx2)
                    {
                        time = hlEvent.Time;
                    }

                    if (rbx1 < x && x <= rbx2)
                    {
                        time = hlEvent.Time + hlEvent.Duration;
                    }
                }

                // Keeps the length at or above sensitivity. For example, with origTime 400,
                // origDuration 500, sensitivity 100 and time 850, the length would be 50, so time
                // becomes 800.
                if (origTime - time + origDuration < sensitivity)
                {
                    time = origTime + origDuration - sensitivity;
                }

                // This clamp runs after the minimum-length one, so VisibleTime wins when both
                // apply.
                long visibleTimeEvents = editor.Window.VisibleTime;
                if (time < visibleTimeEvents)
                {
                    time = visibleTimeEvents;
                }

                // The end stays fixed at origTime + origDuration; for example, time 300 gives a
                // duration of 600.
                dEndTime = origTime - time + origDuration;

                editor.SetTimeAndDuration(l, origTime, origDuration, time, dEndTime, true, remember);
            }
            l.Clear();
        }

        public override void Draw(SKCanvas canvas, Timeline timeline, MainWindowModel windowModel, bool toolIsCaptured)
        {
            // Handles are drawn only in edit mode.
            if (!ApplicationController.GetInstance().Context.EditMode)
            {
                return;
            }

            TimelineEvent hlEvent = highlightEventIndex != -1 ? timeline.GetClips()[highlightEventIndex] : null;

            int trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
            int dscale = timeline.GetState().TimeScale;


            int linesCount = timeline.GetTracks().Count;
            // Event X positions are measured from ScrollOffsetX + VisibleTime and divided by the
            // scale. For example, an event at 5000 with origin 3000 and scale 50 is drawn at 40
            // px.
            long visibleTimeTimelineTools = timeline.GetState().ScrollOffsetX + editor.Window.VisibleTime;
            
            var lines = timeline.GetTracks();
            float pos;
            int sens = editor.Window.SizeControlWidth;
            Rect contentRect = editor.Window.ContentRect;

            for (int i = 0; i < linesCount; i++)
            {
                // The smaller of the track's two converted edges, so the upper edge is used
                // whichever way ConvertY orders them, plus one pixel.
                float lineYImagePos = MathF.Min(
                    editor.ConvertY((float)i * trackHeight),
                    editor.ConvertY((float)(i + 1) * trackHeight));
                lineYImagePos++;

                if (lines.Count <= i)
                {
                    continue;
                }
                var line = lines[i];

                var eventsInLine = line.GetEvents();
                
                if (eventsInLine.Count == 0)
                {
                    continue;
                }

                foreach (var ev in eventsInLine)
                {
                    float posZero = (float)(ev.Time - visibleTimeTimelineTools) / dscale;
                    float posExt = (float)(ev.Time + ev.Duration - visibleTimeTimelineTools) / dscale;

                    // Events are skipped when they lie wholly left of the view, start beyond the
                    // content width, or are drawn narrower than two handle widths, the same limit
                    // CanUse applies.
                    if (posExt < 0)
                    {
                        continue;
                    }
                    if (contentRect.Width < posZero)
                    {
                        continue;
                    }

                    pos = sens;
                    if (posExt - posZero < 2 * pos)
                    {
                        continue;
                    }

                    bool evIsSelected = windowModel.SelectedEvents != null && windowModel.SelectedEvents.Contains(ev);

                    SKColor sKColor1;
                    // A left handle is red on a selected event during a left drag, or on the
                    // hovered event when its left handle is highlighted; otherwise it is white.
                    if (evIsSelected && leftIsResizing)
                    {
                        sKColor1 = new SKColor((byte)255, (byte)0, (byte)0);
                    }
                    else if (ev == hlEvent && highlightEventLeftButton)
                    {
                        sKColor1 = new SKColor((byte)255, (byte)0, (byte)0);
                    }
                    else
                    {
                        sKColor1 = new SKColor((byte)255, (byte)255, (byte)255);
                    }
                    using (SKPaint resizebLeftColor =
                        new SKPaint()
                        {
                            Style = SKPaintStyle.Fill,
                            Color = sKColor1
                        }
                        )
                    {
                        // The triangle points left: its tip is 0.2 handle widths inside the start
                        // at mid-track, and its base is at 0.8 widths, extending one width up and
                        // down. With width 6, the tip is at +1.2, the base at +4.8 and the height
                        // 12.
                        var path = new SKPath();
                        path.MoveTo(posZero + pos * 0.2f, lineYImagePos + trackHeight / 2f);
                        path.LineTo(posZero + pos * 0.8f, lineYImagePos + trackHeight / 2f - pos);
                        path.LineTo(posZero + pos * 0.8f, lineYImagePos + trackHeight / 2f + pos);
                        path.Close();

                        canvas.DrawPath(path, resizebLeftColor);

                        var pathB = new SKPath();
                        pathB.MoveTo(posZero + pos * 0.2f, lineYImagePos + trackHeight / 2f);
                        pathB.LineTo(posZero + pos * 0.8f, lineYImagePos + trackHeight / 2f - pos);
                        pathB.LineTo(posZero + pos * 0.8f, lineYImagePos + trackHeight / 2f + pos);
                        pathB.Close();

                        canvas.DrawPath(pathB, resizebLeftColor);
                    }

                    SKColor sKColor2;
                    // The right handle uses the same colour rules with rightIsResizing and the
                    // right highlight flag.
                    if (evIsSelected && rightIsResizing)
                    {
                        sKColor2 = new SKColor((byte)255, (byte)0, (byte)0);
                    }
                    else if (ev == hlEvent && highlightEventRightButton)
                    {
                        sKColor2 = new SKColor((byte)255, (byte)0, (byte)0);
                    }
                    else
                    {
                        sKColor2 = new SKColor((byte)255, (byte)255, (byte)255);
                    }
                    using (SKPaint resizebRightColor =
                        new SKPaint()
                        {
                            Style = SKPaintStyle.Fill,
                            Color = sKColor2
                        }
                        )
                    {
                        var path = new SKPath();
                        // This mirrors the left triangle from the event's end, pointing right.
                        path.MoveTo(posExt - pos * 0.2f, lineYImagePos + trackHeight / 2f);
                        path.LineTo(posExt - pos * 0.8f, lineYImagePos + trackHeight / 2f - pos);
                        path.LineTo(posExt - pos * 0.8f, lineYImagePos + trackHeight / 2f + pos);
                        path.Close();

                        canvas.DrawPath(path, resizebRightColor);

                        var pathB = new SKPath();
                        pathB.MoveTo(posExt - pos * 0.2f, lineYImagePos + trackHeight / 2f);
                        pathB.LineTo(posExt - pos * 0.8f, lineYImagePos + trackHeight / 2f - pos);
                        pathB.LineTo(posExt - pos * 0.8f, lineYImagePos + trackHeight / 2f + pos);
                        pathB.Close();

                        canvas.DrawPath(pathB, resizebRightColor);
                    }
                }
            }
        }
    }
}
