/*
 * Base class for timeline editor tools. It gives do-nothing defaults for the activation, mouse,
 * preview-drag and drawing hooks that concrete tools override, plus shared helpers those tools
 * call. The helpers convert between pixel x and timeline time using the timeline's scroll
 * position, the window's visible and mouse-offset times and the zoom. They also map y to tracks,
 * hit-test events with widened edge zones, and adjust a proposed move of a set of events so it
 * neither overlaps other clips nor starts before the visible start time. Every helper reads
 * editor, so Editor must be set before any of them is called.
 */
using System;
using System.Collections.Generic;
using SkiaSharp;
using LSS.GUI.MainWindow;

namespace LSS.GUI.Timelines.Editor
{
    public class TimelineTool
    {
        /// <summary>
        /// Editor the tool works on; Init and Deinit clear it, and every conversion and hit test
        /// dereferences it.
        /// </summary>
        protected TimelineEditor editor;
        
        public TimelineEditor Editor
        {
            get 
            {
                return editor;
            }
            set 
            {
                // Assigning the same editor again is a no-op.
                if(editor == value)
                    return;
                
                editor = value;
            }
        }
        
        public virtual bool IsMovingOnLine
        {
            get 
            {
                // Default answer for tools that do not move events along a line.
                return false;
            }
        }
        
        protected virtual void Init()
        {
            editor = null;
        }
        
        protected virtual void Deinit()
        {
            editor = null;
        }
        
        public virtual void Reset()
        {
        }
        
        public virtual void ClearSelection()
        {
        }
        
        /// <summary>
        /// Returns false by default; a tool overrides it to claim a click.
        /// </summary>
        public virtual bool CanUse(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            return false;
        }

        public virtual void Activate()
        {
        }

        public virtual void Deactivate()
        {
        }

        public virtual void MouseDown(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        public virtual void MouseMove(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
        }

        public virtual void MouseUp(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
        }
        
        public virtual void HighlightMouseMove(int x, int y)
        {
        }
        
        public virtual bool StartPreviewMouseMoving(int x, int y, bool isCtrlPressed, bool isShiftPressed)
        {
            return false;
        }
        
        public virtual void PreviewMouseMoving(int x, int y, bool isCtrlPressed, bool isShiftPressed)
        {
        }
        
        public virtual void StopPreviewMouseMoving(int x, int y, bool isCtrlPressed, bool isShiftPressed, string dropedEffectType)
        {
        }
        
        public virtual void StopPreviewMouseMoving()
        {
        }
        
        public virtual void Draw(SKCanvas canvas, Timeline timeline, MainWindowModel windowModel, bool toolIsCaptured)
        {
        }

        /// <summary>
        /// Pixel x to time. The left edge of the view is X + VisibleTime - MouseOffsetTime and each
        /// pixel is ZoomTime long. With X=1000, VisibleTime=0, MouseOffsetTime=200 and ZoomTime=10,
        /// x=30 gives 30*10+800 = 1100.
        /// </summary>
        public long ToTime(int x)
        {
            var timeline = editor.Timeline;
            
            var timeStart = timeline.GetState().X + editor.Window.VisibleTime - editor.Window.MouseOffsetTime;
            var zoom = editor.Timeline.GetState().ZoomTime;
            
            // The cast makes the product use long arithmetic.
            return (long)x * zoom + timeStart;
        }

        /// <summary>
        /// Inverse of ToTime: with the same values, time 1100 gives (1100-800)/10 = 30. The integer
        /// division truncates toward zero, so partial pixels are dropped.
        /// </summary>
        public int FromTime(long time)
        {
            var timeline = editor.Timeline;
            
            var timeStart = timeline.GetState().X + editor.Window.VisibleTime - editor.Window.MouseOffsetTime;
            var zoom = editor.Timeline.GetState().ZoomTime;
            
            return (int) ((time - timeStart) / zoom);
        }

        /// <summary>
        /// Same mapping without MouseOffsetTime, so the origin sits at X + VisibleTime; with the
        /// numbers above, 1100 maps to (1100-1000)/10 = 10 instead of 30.
        /// </summary>
        public int FromTimeWithoutMouseOffset(long time)
        {
            var timeline = editor.Timeline;
            
            var timeStart = timeline.GetState().X + editor.Window.VisibleTime;
            var zoom = editor.Timeline.GetState().ZoomTime;
            
            return (int) ((time - timeStart) / zoom);
        }

        /// <summary>
        /// Apply preview sample pos and play preview.
        /// </summary>
        public void PlayPreviewSample()
        {
            var timeline = editor.Timeline;
            // The player is looked up even when music preview is off; playback starts only when
            // preview is enabled, at the timeline's PreviewSamplePosMS.
            var timelinePlayer = ApplicationController.GetInstance().Context.GetTimelinePlayer(timeline);
            if(ApplicationController.GetInstance().Context.IsEnabledMusicPreview)
            {
                timelinePlayer.PlaySample(timeline.GetState().PreviewSamplePosMS);
            }
        }
        
        protected EventTrack GetLine(int y)
        {
            // Editor.InvToLineIndex turns a y coordinate into a track index; anything outside
            // 0..Count-1 yields null rather than an exception.
            int index = this.Editor.InvToLineIndex(y);
            
            var timeline = editor.Timeline;
            
            if(index < 0 || timeline.GetTracks().Count <= index)
                return null;
            
            return timeline.GetTracks()[index];
        }
        
        protected List<EventTrack> GetLinesByMouseYRange(int minY, int maxY)
        {
            var lines = new List<EventTrack>();
            
            // Only the upper index is clamped to 0; the two indexes are then put into
            // top-to-bottom order.
            int y1 = Math.Max(this.Editor.InvToLineIndex(minY), 0);
            int y2 = this.Editor.InvToLineIndex(maxY);
            
            int top = Math.Min(y1, y2);
            y2 = Math.Max(y1, y2);
            y1 = top;
            
            var timeline = editor.Timeline;
            
            int linesCount = timeline.GetTracks().Count;
            
            // If either end falls past the last track, the whole range is rejected rather than
            // trimmed: with 5 tracks, indexes 0..3 give four tracks but 0..7 gives null.
            if(y1 > y2 || y1 < 0 || y2 < 0 || y1 >= linesCount || y2 >= linesCount)
                return null;
            
            var result = new List<EventTrack>();
            
            // y2 + 1 makes the loop include the bottom track.
            y2 = Math.Min(y2 + 1, timeline.GetTracks().Count);
            for(int i = y1; i < y2; i++)
                result.Add(timeline.GetTracks()[i]);
            
            return result;
        }

        /// <summary>
        /// Returns the first event in track order whose widened span contains x. The span runs from
        /// GetLeftButtonX1 up to but not including GetRightButtonX2, so clicks just outside an
        /// event's edges still hit it.
        /// </summary>
        public TimelineEvent GetEventOnMouse(int x, int y)
        {
            var line = GetLine(y);
            
            if(line == null)
                return null;
                
            foreach(var ev in line.GetEvents())
            {
                int x1 = GetLeftButtonX1(ev),
                    x2 = GetRightButtonX2(ev);
                
                if(x1 <= x && x < x2)
                    return ev;
            }

            return null;
        }

        /// <summary>
        /// Same as the overload above but skips ignoreEvent, so a hit test can look past one event,
        /// such as the one being dragged.
        /// </summary>
        public TimelineEvent GetEventOnMouse(int x, int y, TimelineEvent ignoreEvent)
        {
            var line = GetLine(y);
            
            if(line == null)
                return null;
                
            foreach(var ev in line.GetEvents())
            {
                if(ignoreEvent == ev)
                    continue;
                    
                int x1 = GetLeftButtonX1(ev),
                    x2 = GetRightButtonX2(ev);
                
                if(x1 <= x && x < x2)
                    return ev;
            }

            return null;
        }
        
        /// <summary>
        /// Get event on mouse without left magic buttons.
        /// </summary>
        public TimelineEvent GetEventOnPos(int x, int y)
        {
            // The span tested is exactly FromTime(Time) up to but not including FromTime(Time +
            // Duration), without the widened edge zones.
            var line = GetLine(y);
            
            if(line == null)
                return null;
            
            foreach(var ev in line.GetEvents())
            {
                int x1 = FromTime(ev.Time),
                    x2 = FromTime(ev.Time + ev.Duration);
                
                if(x1 <= x && x < x2)
                    return ev;
            }

            return null;
        }
        
        /// <summary>
        /// Get event on mouse without left magic buttons.
        /// </summary>
        public TimelineEvent GetEventOnPos(int x, int y, TimelineEvent ignoreEvent)
        {
            var line = GetLine(y);
            
            if(line == null)
                return null;
            
            foreach(var ev in line.GetEvents())
            {
                // ignoreEvent is compared by reference and skipped, as in the GetEventOnMouse
                // overload.
                if(ev == ignoreEvent)
                    continue;
                        
                int x1 = FromTime(ev.Time),
                    x2 = FromTime(ev.Time + ev.Duration);
                
                if(x1 <= x && x < x2)
                    return ev;
            }

            return null;
        }
        
        /// <summary>
        /// Finds the event on the pointer's track whose right end lies closest to the left of x. An
        /// event ending exactly at x (distance 0) or to its right is skipped, and null comes back
        /// when none qualifies: ends at 40 and 70 with x=75 pick the one ending at 70.
        /// </summary>
        protected TimelineEvent GetNearestLeftEventOnMouse(int x, int y)
        {
            var line = GetLine(y);
            
            if(line == null)
                return null;
                
            // Start value larger than any on-screen distance, so the first qualifying event always
            // replaces it.
            int nearestDist = 999999999;
            TimelineEvent nearestEv = null;
            
            foreach(var ev in line.GetEvents())
            {
                int x2 = FromTime(ev.Time + ev.Duration);
                
                var dist = x - x2;
                
                if(dist > 0 && dist < nearestDist)
                {
                    nearestDist = dist;
                    nearestEv = ev;
                }
            }

            return nearestEv;
        }
        
        /// <summary>
        /// Collects events from every track in the y range whose widened span overlaps minX..maxX;
        /// an invalid range yields an empty list, never null.
        /// </summary>
        protected List<TimelineEvent> GetEventsOnMouse(int minX, int minY, int maxX, int maxY)
        {
            var lines = GetLinesByMouseYRange(minY, maxY);
            
            if(lines == null)
                return new List<TimelineEvent>();
                
            var events = new List<TimelineEvent>();
            
            foreach(var line in lines)
            {
                foreach(var ev in line.GetEvents())
                {
                    int x1 = GetLeftButtonX1(ev),
                        x2 = GetRightButtonX2(ev);
                    
                    // Overlap test: the span starts at or before maxX and ends after minX.
                    if(x1 <= maxX && minX < x2)
                        events.Add(ev);
                }
            }

            return events;
        }
        
        /// <summary>
        /// Left edge of an event's widened hit span. It sits half of bW = SizeControlWidth * 1.5
        /// (truncated) before the start, but never left of the previous event's end. With
        /// SizeControlWidth 8, bW is 12 and an event at 100 gives 94; if the previous event ends at
        /// 97, 97 is returned instead.
        /// </summary>
        protected int GetLeftButtonX1(TimelineEvent ev)
        {
            var prevEvent = ev.PreviousEvent;
            
            int evX = FromTime(ev.Time);
            int bW = (int)(editor.Window.SizeControlWidth * 1.5);

            if(prevEvent != null)
            {
                var prevEvX = FromTime(prevEvent.Time + prevEvent.Duration);
                
                if(prevEvX >= evX - bW / 2)
                    return prevEvX;
                
                return evX - bW / 2;
            }

            return evX - bW / 2;
        }

        /// <summary>
        /// Right edge of the left zone: a full bW to the right of the event start, for example 100
        /// + 12 = 112.
        /// </summary>
        protected int GetLeftButtonX2(TimelineEvent ev)
        {
            int evX = FromTime(ev.Time);
            int bW = (int)(editor.Window.SizeControlWidth * 1.5);
            
            return evX + bW;
        }

        /// <summary>
        /// Left edge of the right zone: a full bW before the event end.
        /// </summary>
        protected int GetRightButtonX1(TimelineEvent ev)
        {
            int evX = FromTime(ev.Time + ev.Duration);
            int bW = (int)(editor.Window.SizeControlWidth * 1.5);

            return evX - bW;
        }

        /// <summary>
        /// Mirror of GetLeftButtonX1: half of bW past the event end, capped at the next event's
        /// start so neighbouring spans do not overlap. An end at 150 with bW 12 gives 156, or 153
        /// if the next event starts there.
        /// </summary>
        protected int GetRightButtonX2(TimelineEvent ev)
        {
            var nextEvent = ev.NextEvent;
            
            int evX = FromTime(ev.Time + ev.Duration);
            int bW = (int)(editor.Window.SizeControlWidth * 1.5);

            if(nextEvent != null)
            {
                var nextEvX = FromTime(nextEvent.Time);
                
                if(evX + bW / 2 >= nextEvX)
                    return nextEvX;
                
                return evX + bW / 2;
            }
            
            return evX + bW / 2;
        }

        /// <summary>
        /// Adjusts a proposed move of the events in events by refMovingTime in time and
        /// refMovingLine tracks. The first pass walks every track and, for each selected event,
        /// measures on its destination track how far it may go. leftPossible is the smallest gap to
        /// the next unselected clip; rightPossible is the smallest gap to the previous clip or to
        /// the visible start; a negative value means overlap. The time shift is then corrected by
        /// those overlaps, and the second pass rejects the move if any event would still start
        /// before VisibleTime or overlap; on false the ref values are left untouched.
        /// </summary>
        public bool CorrectionOfMoving(ref int refMovingLine, ref long refMovingTime, Timeline timeline, ref List<TimelineEvent> events)
        {
            // First step: get wide range of possibilities
            
            long leftPossible = long.MaxValue;
            long rightPossible = long.MaxValue;
            
            long movingTime = refMovingTime;
            int movingLine = refMovingLine;

            long selectionMinTime = long.MaxValue;

            long minVisibleTime = 0;
            
            minVisibleTime = editor.Window.VisibleTime;
            
            int i; 
            
            var lines = timeline.GetTracks();

            for(i = 0; i < lines.Count; i++)
            {
                var line = lines[i];
                
                for(int j = 0; j < line.GetEvents().Count; j++)
                {
                    var ev = line.GetEvents()[j];
                        
                    if(events.Contains(ev))
                    {
                        if(ev.Time < selectionMinTime)
                            selectionMinTime = ev.Time;

                        // All three lookups run on the destination track with the shifted times,
                        // excluding the selected events.
                        TimelineEvent prevEvent = timeline.FindPreviousClipExcludingList(i + movingLine, ev.Time + ev.Duration + movingTime, events),
                                      nextEvent = timeline.FindNearestClipAfterExcludingList(i + movingLine, ev.Time + movingTime, events),
                                      currentEvent = timeline.FindOverlappingClipExcluding(i + movingLine, ev.Time + movingTime, ev.Duration, events);
                        
                        // If intersect occurred, help event by its back direction pos
                        if(currentEvent != null)
                        {
                            // On overlap the event is pushed toward the side with less to clear.
                            // If its start sits closer to the overlapping clip's start than its
                            // end does to that clip's end, it is moved left before the clip;
                            // otherwise it is moved right after it.
                            long backHalfSize = ev.Time - currentEvent.Time;
                            long nextHalfSize = (currentEvent.Time + currentEvent.Duration) - (ev.Time + ev.Duration);
                            
                            if(backHalfSize < nextHalfSize)
                            {
                                // Back
                                long posToLeft = (currentEvent.Time - (ev.Time + ev.Duration + movingTime));
                                
                                if(posToLeft < leftPossible)
                                    leftPossible = posToLeft;
                            }
                            else 
                            {
                                // Next
                                long posToRight = ((ev.Time + movingTime) - (currentEvent.Time + currentEvent.Duration));
                                
                                if(posToRight < rightPossible)
                                    rightPossible = posToRight;
                            }
                        }
                        else
                        {
                            // Previous event
                            if(prevEvent != null && events.IndexOf(prevEvent) == -1)
                            {
                                var posToRight = (ev.Time + movingTime) - (prevEvent.Time + prevEvent.Duration);
                                
                                if(posToRight < rightPossible)
                                    rightPossible = posToRight;
                            }
                            
                            // Left window size
                            if(prevEvent == null)
                            {
                                // With no clip before it, the event may move left only until it
                                // reaches the visible start: an event at 50 moved by -80 with
                                // VisibleTime 0 gives rightPossible -30.
                                var posToLeft = ev.Time + movingTime;
                                
                                if(posToLeft < rightPossible + minVisibleTime)
                                    rightPossible = posToLeft - minVisibleTime;
                            }
                            
                            // Next event
                            if(nextEvent != null && events.IndexOf(nextEvent) == -1)
                            {
                                // Gap to the next unselected clip: an event at 100..150 moved by
                                // 30 with the next clip at 170 gives -10.
                                var posToLeft = nextEvent.Time - (ev.Time + ev.Duration + movingTime);
                                
                                if(posToLeft < leftPossible)
                                    leftPossible = posToLeft;
                            }
                        }
                    }
                }
            }

            
            // Correction by visible start
            if(selectionMinTime + movingTime - rightPossible < minVisibleTime)
            {
                // If the earliest selected event would land before VisibleTime, rightPossible is
                // set to exactly how far it overshoots. Earliest 50, shift -80, rightPossible 10
                // and VisibleTime 0 give 50-80-10 = -40, so rightPossible becomes -30.
                rightPossible = selectionMinTime + movingTime - minVisibleTime;
            }
            
            // Detect left correction
            if(leftPossible < 0)
                movingTime += leftPossible;

            // Detect right correction
            if(rightPossible < 0)
                movingTime -= rightPossible;
            
            // Second step: correct movingTime
            for(i = 0; i < lines.Count; i++)
            {
                // Both corrections may apply here. Continuing the examples, -10 turns a shift of
                // 30 into 20, and -30 turns -80 into -50; this pass then checks the corrected
                // shift.
                var line = lines[i];
                
                for(int j = 0; j < line.GetEvents().Count; j++)
                {
                    var ev = line.GetEvents()[j];
                        
                    if(events.IndexOf(ev) != -1) // Event founded
                    {
                        // Any event still before the visible start, or still overlapping, rejects
                        // the whole move.
                        if(ev.Time + movingTime < minVisibleTime)
                            return false;
                    
                        TimelineEvent currentEvent = timeline.FindOverlappingClipExcluding(i + movingLine, ev.Time + movingTime, ev.Duration, events);
                    
                        if(currentEvent != null)
                            return false;
                    }
                        
                }
            }
            
            // Only a successful check writes back, and the line offset passes through unchanged.
            refMovingTime = movingTime;
            refMovingLine = movingLine;
            
            return true;
        }
        
        /// <summary>
        /// Variant that takes the moving events together with eventLines, which gives each event's
        /// source track. It loops over the selection instead of every track and reports what
        /// blocked the move through the out parameters. Unlike the other version, it returns false
        /// when both a left and a right correction would be needed, and it applies at most one
        /// correction, with left taking precedence.
        /// </summary>
        public bool CorrectionOfMoving(ref int refMovingLine, ref long refMovingTime, out TimelineEvent outCollisionEvent, out TimelineEvent outCollisionPrevEvent, out TimelineEvent outCollisionNextEvent, Timeline timeline, ref List<TimelineEvent> events, ref List<int> eventLines)
        {
            // The outs start as null so callers can tell whether any collision was recorded.
            outCollisionEvent = null;
            outCollisionPrevEvent = null;
            outCollisionNextEvent = null;
            
            // First step: get wide range of possibilities
            
            long leftPossible = long.MaxValue;
            long rightPossible = long.MaxValue;
            
            long movingTime = refMovingTime;
            int movingLine = refMovingLine;

            long selectionMinTime = long.MaxValue;

            long minVisibleTime = 0;
            
            minVisibleTime = editor.Window.VisibleTime;
            
            int i;
            TimelineEvent ev; 
            
            for(i = 0; i < events.Count; i++)
            {
                ev = events[i];
                // eventLines[i] must describe events[i]; the two lists are read in step.
                int evLine = eventLines[i];
                
                if(ev.Time < selectionMinTime)
                    selectionMinTime = ev.Time;
                        
                var prevEvent = timeline.FindPreviousClipExcludingList(evLine + movingLine, ev.Time + ev.Duration + movingTime, events);
                var nextEvent = timeline.FindNearestClipAfterExcludingList(evLine + movingLine, ev.Time + movingTime, events);
                var currentEvent = timeline.FindOverlappingClipExcluding(evLine + movingLine, ev.Time + movingTime, ev.Duration, events);
                    
                    
                // If intersect occurred, help event by its back direction pos
                if(currentEvent != null)
                {
                    long backHalfSize = ev.Time - currentEvent.Time;
                    long nextHalfSize = (currentEvent.Time + currentEvent.Duration) - (ev.Time + ev.Duration);
                    
                    if(backHalfSize < nextHalfSize)
                    {
                        // Back
                        long posToLeft = (currentEvent.Time - (ev.Time + ev.Duration + movingTime));
                        
                        if(posToLeft < leftPossible)
                        {
                            leftPossible = posToLeft;
                            // Each time a tighter overlap bound is found, the colliding pair is
                            // recorded, so the outs describe the tightest bound seen so far.
                            outCollisionEvent = ev;
                            outCollisionNextEvent = currentEvent;
                        }
                    }
                    else 
                    {
                        // Next
                        long posToRight = ((ev.Time + movingTime) - (currentEvent.Time + currentEvent.Duration));
                        
                        if(posToRight < rightPossible)
                        {
                            rightPossible = posToRight;
                            outCollisionEvent = ev;
                            outCollisionPrevEvent = currentEvent;
                        }
                    }
                }
                else
                {
                    // Previous event
                    if(prevEvent != null && events.IndexOf(prevEvent) == -1)
                    {
                        var posToRight = (ev.Time + movingTime) - (prevEvent.Time + prevEvent.Duration);
                        
                        if(posToRight < rightPossible)
                        {
                            rightPossible = posToRight;
                        
                            if(posToRight < 0)
                            {
                                outCollisionEvent = ev;
                                outCollisionPrevEvent = currentEvent;
                            }
                        }
                    }
                    
                    // Left window size
                    if(prevEvent == null)
                    {
                        var posToLeft = ev.Time + movingTime;
                        
                        if(posToLeft < rightPossible + minVisibleTime)
                            rightPossible = posToLeft - minVisibleTime;
                    }
                    
                    // Next event
                    if(nextEvent != null && events.IndexOf(nextEvent) == -1)
                    {
                        var posToLeft = nextEvent.Time - (ev.Time + ev.Duration + movingTime);
                        
                        if(posToLeft < leftPossible)
                        {
                            leftPossible = posToLeft;

                            if(posToLeft < 0)
                            {
                                outCollisionEvent = ev;
                                outCollisionNextEvent = currentEvent;
                            }
                        }
                    }
                }
            }

            
            // Correction by visible start
            if(selectionMinTime + movingTime - rightPossible < minVisibleTime)
            {
                rightPossible = selectionMinTime + movingTime - minVisibleTime;
            }

            // Overlap on both sides means no single shift can clear it, so the move is refused.
            if(leftPossible < 0 && rightPossible < 0)
            {
                return false;
            }
            
            // Detect left correction
            if(leftPossible < 0)
                movingTime += leftPossible;
            else if(rightPossible < 0) // Detect right correction
                movingTime -= rightPossible;
            
            // Second step: correct movingTime
            for(i = 0; i < events.Count; i++)
            {
                ev = events[i];
                int evLine = eventLines[i];
                
                if(ev.Time + movingTime < minVisibleTime)
                    return false;
                        
                TimelineEvent currentEvent = timeline.FindOverlappingClipExcluding(evLine + movingLine, ev.Time + movingTime, ev.Duration, events);
            
                if(currentEvent != null)
                {
                    // An overlap that remains after correction reports the moved event and the
                    // clip it hits, and both neighbour outs receive that clip.
                    outCollisionEvent = ev;
                    outCollisionPrevEvent = currentEvent;
                    outCollisionNextEvent = currentEvent;
                    return false;
                }
            }
            
            refMovingTime = movingTime;
            refMovingLine = movingLine;
            
            return true;
        }

        /// <summary>
        /// Half-open overlap test against every other event on the given track; ranges that only
        /// touch do not collide. For 100..150 against an event at 150..200, 100 &lt; 200 holds but
        /// 150 &lt; 150 is false. line indexes the track list directly.
        /// </summary>
        public bool DetectCollision(int line, long time, long duration, TimelineEvent ignoreEvent)
        {
            // current line
            var lines = editor.Timeline.GetTracks();
            var currentLine = lines[line];
            
            var currentLineEvents = currentLine.GetEvents();
            
            foreach(var ev in currentLineEvents)
            {
                if(ev != ignoreEvent)
                {
                    if(time < ev.Time + ev.Duration && ev.Time < time + duration)
                    {
                        return true;
                    }
                    else if(ev.Time < time + duration && time < ev.Time + ev.Duration)
                    {
                        return true;
                    }
                }
            }
            
            return false;
        }
    }
}
