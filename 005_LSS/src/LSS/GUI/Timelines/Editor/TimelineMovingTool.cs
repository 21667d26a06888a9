/*
 * Drags every selected event together by one time offset and one track offset. MouseDown records
 * the clip index of the event clicked and of the earliest-starting selected event, which acts as
 * the anchor. MouseMove derives deltas from the cursor and clamps the track delta so the
 * selection's whole span of tracks stays in range. It then snaps using the clicked event's time,
 * lets CorrectionOfMoving adjust the deltas and the event list, and moves the group through
 * editor.SetTimeAndLine with the anchor first. After each accepted move the press offsets are
 * re-based, so the next deltas are measured from the position just reached. MouseUp resends the
 * anchor's current time and track with true, and events are looked up again by their index in
 * timeline.GetClips() on every call.
 */
using Avalonia.Input;
using System;
using System.Collections.Generic;
using System.IO.Pipes;

namespace LSS.GUI.Timelines.Editor
{
    public class TimelineMovingTool : TimelineTool
    {
        private int mouseOffsetX;
        private int mouseOffsetY;
        /// <summary>
        /// Clip index of the earliest-starting selected event; -1 means no drag is active.
        /// capturedEventIndex is the clip index of the event under the cursor at the press.
        /// </summary>
        private int movingEventIndex = -1;
        private int capturedEventIndex = -1;

        public TimelineMovingTool()
        {
            Init();
        }

        public override bool IsMovingOnLine => true;

        protected override void Init()
        {
            base.Init();
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            movingEventIndex = -1;
            capturedEventIndex = -1;
        }

        protected override void Deinit()
        {
            movingEventIndex = -1;
            capturedEventIndex = -1;
            mouseOffsetX = 0;
            mouseOffsetY = 0;
            base.Deinit();
        }

        public override void ClearSelection()
        {
            base.ClearSelection();
            movingEventIndex = -1;
            capturedEventIndex = -1;
            mouseOffsetX = 0;
            mouseOffsetY = 0;
        }

        /// <summary>
        /// True only for a left-button press over an event that is part of a non-empty selection.
        /// </summary>
        public override bool CanUse(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (isRightButtonPressed)
            {
                return false;
            }
            var selEvents = editor.MainWindowModel.SelectedEvents;
            if (selEvents.Count == 0)
            {
                return false;
            }
            var currEvent = GetEventOnMouse(x, y);

            if (currEvent == null)
            {
                return false;
            }

            if (editor.MainWindowModel.IsSelected(currEvent))
            {
                return true;
            }

            return false;
        }

        public override void MouseDown(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (isRightButtonPressed)
            {
                return;
            }

            movingEventIndex = -1;
            capturedEventIndex = -1;

            mouseOffsetX = x;
            // Y is stored in timeline coordinates through InvConvertY, while X stays in screen
            // pixels.
            mouseOffsetY = Editor.InvConvertY(y);

            Timeline timeline = editor.Timeline;

            var selEvents = editor.MainWindowModel.SelectedEvents;
            if (selEvents.Count == 0)
            {
                return;
            }

            var currEvent = GetEventOnMouse(x, y);

            if (currEvent == null)
            {
                return;
            }

            // The captured index is set even for an unselected event, but MouseMove and MouseUp
            // check only movingEventIndex, which is set only when the event is selected.
            capturedEventIndex = timeline.GetClips().IndexOf(currEvent);

            if (editor.MainWindowModel.IsSelected(currEvent))
            {
                int eventIndex = -1;
                long time = long.MaxValue;
                // Picks the selected event with the smallest Time as the anchor. The comparison is
                // strict, so on a tie the first one in selection order is kept.
                foreach (var e in selEvents)
                {
                    var index = timeline.GetClips().IndexOf(e);
                    if (e.Time < time)
                    {
                        time = e.Time;
                        eventIndex = index;
                    }
                }

                movingEventIndex = eventIndex;
            }
        }

        public override void MouseMove(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (isRightButtonPressed)
            {
                base.MouseMove(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return;
            }

            if (movingEventIndex == -1)
            {
                return;
            }
            var selEvents = editor.MainWindowModel.SelectedEvents;

            Timeline timeline = editor.Timeline;
            int linesCount = timeline.GetTracks().Count;

            int trackHeight = ApplicationController.GetInstance().Context.WESettings.TrackHeight;
            
            // Lowest and highest track index among the selected events; their difference is how
            // many tracks the group spans.
            int minTrack = 999999999;
            int maxTrackCho = 0;

            foreach (var selEvent in selEvents)
            {
                var line = selEvent.Line;
                int trackCho = timeline.GetTracks().IndexOf(line);

                if (trackCho < minTrack)
                {
                    minTrack = trackCho;
                }

                if (maxTrackCho < trackCho)
                {
                    maxTrackCho = trackCho;
                }
            }

            int dscale = editor.Timeline.GetState().TimeScale;

            long dx = (long)(x - mouseOffsetX) * dscale;

            // The cursor Y, shifted by the window's MouseOffsetLine and converted to timeline
            // coordinates, minus the stored press Y and divided by track height with truncation.
            int dy = (editor.InvConvertY(y - editor.Window.MouseOffsetLine) - mouseOffsetY) / trackHeight;

            // The raw deltas are kept before clamping and correction so the offsets can be
            // re-based by how much they changed.
            long startDx = dx;
            int startDy = dy;

            // The top of the group may not go above track 0, and the bottom may not pass the last
            // track. For example, with 10 tracks, min 2, max 5 and dy 6, the limit 10 - 3 - 1 = 6
            // is reached, so dy becomes 4 and the group spans tracks 6 to 9.
            if (minTrack + dy < 0)
            {
                dy = -minTrack;
            }
            else if (linesCount - (maxTrackCho - minTrack) - 1 <= minTrack + dy)
            {
                dy = linesCount - (maxTrackCho - minTrack) - minTrack - 1;
            }

            var capEv = timeline.GetClips()[capturedEventIndex];

            // Snapping is based on the clicked event's time, not the anchor's. The correction is
            // added to dx, so the whole group shifts equally and the clicked event lands on the
            // grid.
            if (isCtrlPressed ^ ApplicationController.GetInstance().Context.IsUsedGridInTimeline)
            {
                long dest = capEv.Time + dx;
                long dest_snap = editor.Window.GetSnapTime(capEv.Time + dx);
                dx += dest_snap - dest;
            }

            // The list holds the anchor first, then the other selected events in selection order,
            // without repeating the anchor.
            var mEv = movingEventIndex != -1 ? timeline.GetClips()[movingEventIndex] : null;
            List<TimelineEvent> list = new List<TimelineEvent>();
            list.Add(mEv);
            foreach (var selEvent in selEvents)
            {
                if (mEv != selEvent)
                {
                    list.Add(selEvent);
                }
            }

            // CorrectionOfMoving may rewrite dy, dx and the list, and the move is applied only
            // when it returns true.
            if (CorrectionOfMoving(ref dy, ref dx, timeline, ref list))
            {
                // The X offset is re-based by the part of the travel that correction removed, in
                // pixels. For example, with x 300, a raw dx of 600, a corrected dx of 500 and
                // scale 50, the offset becomes 298, so staying at 300 next time yields dx 100.
                mouseOffsetX = (int)Math.Round(x + (double)(dx - startDx) / dscale);

                if (dy != 0)
                {
                    // The Y offset is re-based only when the applied dy is non-zero; if dy equals
                    // startDy, this adds dy track heights, for example 40 for one track of height
                    // 40.
                    mouseOffsetY += (2 * dy * trackHeight) - (startDy * trackHeight);
                }

                var movEvLine = mEv.Line;
                var movEvLineCho = timeline.GetTracks().IndexOf(movEvLine);

                // The target is the anchor's current time plus dx and its current track index plus
                // dy; the clicked event is passed alongside, with false.
                editor.SetTimeAndLine(list, capEv, mEv.Time + dx, movEvLineCho + dy, false);
                
            }
            list.Clear();
            PlayPreviewSample();
        }

        public override void MouseUp(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (isRightButtonPressed)
            {
                base.MouseUp(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return;
            }

            if (movingEventIndex == -1)
            {
                return;
            }

            Timeline timeline = editor.Timeline;

            // The group list is rebuilt exactly as in MouseMove, and the anchor's current time and
            // track are committed with true.
            var mEv = movingEventIndex != -1 ? timeline.GetClips()[movingEventIndex] : null;

            var selEvents = editor.MainWindowModel.SelectedEvents;
            List<TimelineEvent> list = new List<TimelineEvent>();
            list.Add(mEv);
            foreach (var selEvent in selEvents)
            {
                if (mEv != selEvent)
                {
                    list.Add(selEvent);
                }
            }

            var capEv = timeline.GetClips()[capturedEventIndex];
            var lastLine = mEv.Line;
            int index = timeline.GetTracks().IndexOf(lastLine);

            editor.SetTimeAndLine(list, capEv, mEv.Time, index, true);

            movingEventIndex = -1;
            capturedEventIndex = -1;
            mouseOffsetX = 0;
            mouseOffsetY = 0;
        }

        /// <summary>
        /// Clearing both indices makes MouseMove and MouseUp return early until the next press.
        /// </summary>
        public override void Reset()
        {
            movingEventIndex = -1;
            capturedEventIndex = -1;
            mouseOffsetX = 0;
            mouseOffsetY = 0;
        }
    }
}
