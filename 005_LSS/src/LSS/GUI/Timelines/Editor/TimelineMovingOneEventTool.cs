/*
 * Drags a single selected timeline event to a new time and track while the left button is held.
 * MouseDown records the event under the cursor with its starting line, time and duration.
 * MouseMove measures the cursor's offset from that press, turning pixels into time through the
 * timeline's TimeScale and vertical travel into whole tracks. It snaps and clamps that offset,
 * resolves collisions, and passes the result to editor.SetTimeAndLineAndDuration with its last
 * argument false. Each move is worked out from the values captured at the press, not from the
 * event's current position. MouseUp sends the event's current placement again with true, and
 * right-button input goes to the base tool.
 */
using System;

namespace LSS.GUI.Timelines.Editor
{
    public class TimelineMovingOneEventTool : TimelineTool
    {
        /// <summary>
        /// Screen X of the press; horizontal travel is always measured from this fixed point during
        /// one drag.
        /// </summary>
        private int mouseOffsetX;
        /// <summary>
        /// Starts as the raw press Y, then MouseDown replaces it with the screen Y of the captured
        /// line index.
        /// </summary>
        private int mouseOffsetY;
        private int scrollOffsetY;
        /// <summary>
        /// Snapshot of the event at the press. Every move is computed against these values, and
        /// they are also sent as the original placement in each SetTimeAndLineAndDuration call.
        /// </summary>
        private int capturedEventLine;
        private long capturedEventTime;
        private long capturedEventDuration;
        private TimelineEvent capturedEvent;

        public override bool IsMovingOnLine => true;

        /// <summary>
        /// Init, Deinit and ClearSelection all reset the capture to null and zero, so MouseMove and
        /// MouseUp return early until a new MouseDown captures an event.
        /// </summary>
        protected override void Init()
        {
            base.Init();

            mouseOffsetX = 0;
            mouseOffsetY = 0;
            capturedEvent = null;
            capturedEventLine = 0;
            capturedEventTime = 0;
            capturedEventDuration = 0;
            scrollOffsetY = 0;
        }

        protected override void Deinit()
        {
            capturedEvent = null;
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            capturedEventLine = 0;
            capturedEventTime = 0;
            capturedEventDuration = 0;
            scrollOffsetY = 0;
            base.Deinit();
        }

        public override void ClearSelection()
        {
            base.ClearSelection();
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            capturedEvent = null;
            capturedEventLine = 0;
            capturedEventTime = 0;
            capturedEventDuration = 0;
            scrollOffsetY = 0;
        }

        /// <summary>
        /// Accepts only left-button input when exactly one event is selected and the cursor is over
        /// that selected event; with two or more selected events it returns false.
        /// </summary>
        public override bool CanUse(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (isRightButtonPressed)
            {
                return false;
            }
            var selEvents = editor.MainWindowModel.SelectedEvents;
            if (selEvents.Count != 1)
            {
                return false;
            }
            var currEvent = GetEventOnMouse(x, y);
            if (currEvent == null)
            {
                return false;
            }
            return editor.MainWindowModel.IsSelected(currEvent);
        }

        public override void Activate()
        {
            PlayPreviewSample();
        }

        public override void MouseDown(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (isRightButtonPressed)
            {
                return;
            }

            // Clearing the capture first means a press that misses every event leaves the tool
            // inert, because MouseMove and MouseUp return on null.
            capturedEvent = null;

            mouseOffsetX = x;
            mouseOffsetY = y;

            Timeline timeline = editor.Timeline;

            var currEvent = GetEventOnMouse(x, y);
            if (currEvent == null)
            {
                return;
            }

            var currLineHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
            // The starting line is the track's position in GetTracks minus half the TrackHeight
            // setting, using integer division. The clamps and SetTimeAndLineAndDuration calls in
            // MouseMove use this value, not the raw index.
            var currEventLine = timeline.GetTracks().IndexOf(currEvent.Line) - (currLineHeight / 2);

            capturedEvent = currEvent;
            capturedEventLine = currEventLine;
            capturedEventTime = currEvent.Time;
            capturedEventDuration = currEvent.Duration;

            // Vertical travel in MouseMove is measured from this screen Y derived from the line
            // index, not from the raw click position.
            mouseOffsetY = Editor.LineIndexToY(currEventLine);
            scrollOffsetY = timeline.GetState().ScrollOffsetY;
        }

        public override void MouseMove(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (isRightButtonPressed)
            {
                base.MouseMove(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return;
            }

            // A null capture means the press did not land on an event.
            if (capturedEvent == null)
            {
                return;
            }

            Timeline timeline = editor.Timeline;
            int linesCount = timeline.GetTracks().Count;

            int currLineHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
            int dscale = editor.Timeline.GetState().TimeScale;


            // Pixel travel times TimeScale gives a time offset; for example, 12 px right at scale
            // 50 gives 600. The cast to long happens before the multiply, so the product is
            // computed in 64 bits.
            long dx = (long)(x - mouseOffsetX) * dscale;

            // Both Y values go back through InvConvertY before subtracting. Integer division by
            // track height truncates toward zero, so the event changes track only after a full
            // track of travel; for example, 70 px at height 40 gives 1.
            int dy = (editor.InvConvertY(y) - editor.InvConvertY(mouseOffsetY)) / currLineHeight;

            // Ctrl inverts the grid setting, so snapping happens when exactly one of them is on.
            // The snap adds the gap between the snapped and raw target to dx, which keeps dx
            // relative to capturedEventTime.
            if (isCtrlPressed ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
            {
                long dest = capturedEventTime + dx;
                long dest_snap = editor.Window.GetSnapTime(capturedEventTime + dx);
                dx += dest_snap - dest;
            }

            // The new start may not be earlier than the window's VisibleTime; dx is cut so the
            // start lands exactly on it.
            if (capturedEventTime + dx < editor.Window.VisibleTime)
            {
                dx = editor.Window.VisibleTime - capturedEventTime;
            }

            if (capturedEventLine + dy < 0)
            {
                dy = -capturedEventLine;
            }
            else if (linesCount - 1 <= capturedEventLine + dy)
            {
                dy = linesCount - 1 - capturedEventLine;
            }

            // MouseSensitive pixels converted into time units; below, senTime is the reach within
            // which the event is pulled flush against a neighbour.
            int sen = editor.Window.WindowContext.MouseSensitive;
            long senTime = (long)sen * dscale;

            // The event found a fifth of the sensitivity above the cursor, ignoring the captured
            // event. It serves as the fallback target when every other placement collides.
            var nearE = GetEventOnPos(x, y - (sen / 5), capturedEvent);

            // If the proposed slot is free it is applied at once; the last argument is false here
            // and true in MouseUp.
            if (!DetectCollision(capturedEventLine + dy, capturedEventTime + dx, capturedEventDuration, capturedEvent))
            {
                editor.SetTimeAndLineAndDuration(
                    capturedEvent,
                    capturedEventLine,
                    capturedEventTime,
                    capturedEventDuration,
                    capturedEventLine + dy,
                    capturedEventTime + dx,
                    capturedEventDuration,
                    false);
            }
            else
            {
                // On a collision, two neighbours are looked up on the target line. nextEv comes
                // from FindPreviousClip at the proposed end time, and prevEv from
                // FindNearestClipAfter at the proposed start.
                var nextEv = timeline.FindPreviousClip(capturedEventLine + dy, capturedEventTime + dx + capturedEventDuration);
                var prevEv = timeline.FindNearestClipAfter(capturedEventLine + dy, capturedEventTime + dx);
                // If the proposed start sits inside nextEv's tail by less than senTime, the start
                // moves to nextEv's end. For example, with nextEv ending at 1000, a start of 950
                // and senTime 100, the check 950 < 1000 < 1050 holds and the start becomes 1000.
                if (nextEv != null && capturedEventTime + dx < nextEv.Time + nextEv.Duration 
                    && nextEv.Time + nextEv.Duration < capturedEventTime + dx + senTime)
                {
                    dx = nextEv.Time + nextEv.Duration - capturedEventTime;
                }
                else if (prevEv != null && prevEv.Time < capturedEventTime + capturedEventDuration + dx
                    && capturedEventTime + capturedEventDuration + dx - senTime < prevEv.Time)
                {
                    dx = prevEv.Time - capturedEventDuration - capturedEventTime;
                }

                // The adjusted slot is checked again and is applied only if it is now free.
                if (!DetectCollision(capturedEventLine + dy, capturedEventTime + dx, capturedEventDuration, capturedEvent))
                {
                    editor.SetTimeAndLineAndDuration(
                    capturedEvent,
                    capturedEventLine,
                    capturedEventTime,
                    capturedEventDuration,
                    capturedEventLine + dy,
                    capturedEventTime + dx,
                    capturedEventDuration,
                    false);
                }
                else if (nearE != null && nearE != capturedEvent)
                {
                    // Last resort: scan the tracks after nearE's track for the first where a slot
                    // with nearE's time and duration is free.
                    bool flag = false;

                    long timeOfNearE = nearE.Time;

                    int index = nearE.Timeline.GetTracks().IndexOf(nearE.Line);
                    for (int i = index + 1; i < timeline.GetTracks().Count; i++)
                    {
                        if (!DetectCollision(i, nearE.Time, nearE.Duration, capturedEvent))
                        {
                            dx = timeOfNearE - capturedEventTime;
                            // dy is measured from the captured event's current track index, not
                            // from capturedEventLine.
                            dy = i - timeline.GetTracks().IndexOf(capturedEvent.Line);

                            // A free track is accepted only if applying dy once more stays within
                            // the last track index; otherwise the scan continues.
                            if (i + dy <= linesCount - 1)
                            {
                                flag = true;
                                break;
                            }
                        }
                    }

                    if (flag)
                    {
                        var oldLine = capturedEvent.Line;
                        index = timeline.GetTracks().IndexOf(oldLine);
                        // The event is placed at its current track index plus dy and takes both
                        // nearE's time and nearE's duration, after a final collision check.
                        if (!DetectCollision(index + dy, nearE.Time, nearE.Duration, capturedEvent))
                        {
                            editor.SetTimeAndLineAndDuration(
                                capturedEvent,
                                capturedEventLine,
                                capturedEventTime,
                                capturedEventDuration,
                                index + dy,
                                nearE.Time,
                                nearE.Duration,
                                false);
                        }
                    }
                }
            }

            // The preview plays after every left-button move with a captured event, whether or not
            // the position changed.
            PlayPreviewSample();
        }

        public override void MouseUp(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (isRightButtonPressed)
            {
                base.MouseUp(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return;
            }

            if (capturedEvent == null)
            {
                return;
            }

            // The committed line index is read from the event's current track through that track's
            // owner, so it reflects where the last MouseMove left the event.
            var lastLine = capturedEvent.Line;
            var tm = lastLine.GetOwner();
            int index = tm.GetTracks().IndexOf(lastLine);

            editor.SetTimeAndLineAndDuration(
                capturedEvent,
                capturedEventLine,
                capturedEventTime,
                capturedEventDuration,
                index,
                capturedEvent.Time,
                capturedEvent.Duration,
                true);

            // Only the capture and offsets are cleared; the line, time and duration snapshot stays
            // until the next MouseDown overwrites it.
            capturedEvent = null;
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            scrollOffsetY = 0;
        }

        public void Reset()
        {
            capturedEvent = null;
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            scrollOffsetY = 0;
        }
    }
}
