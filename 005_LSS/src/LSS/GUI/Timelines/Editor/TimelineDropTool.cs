/*
 * Implements two timeline editing tools. The first previews a drag-and-drop of one or more cloned
 * clips: SetEvents loads the clones and their track indices, StartPreviewMouseMoving picks a
 * reference clip and saves the range end, and each PreviewMouseMoving shifts the clones by the
 * change since the last call. Between those steps it snaps, clamps, resolves collisions, picks a
 * clip to replace, and widens the range. StopPreviewMouseMoving restores the saved range end, then
 * commits through the editor or discards on collision. The second tool drags a handle just right
 * of the timeline's range end to set its duration.
 */
using LSS;
using LSS.GUI.MainWindow;
using System;
using System.Collections.Generic;
using SkiaSharp;

namespace LSS.GUI.Timelines.Editor
{
	/// <summary>
	///  Класс для инструмента, используемого при Drop'е.
	/// </summary>
	public class TimelineDropTool : TimelineTool
	{
		/// <summary>
		/// Total time shift already applied to the clones since StartPreviewMouseMoving set it to
		/// 0; -1 while no drag is active, which Draw uses as its "nothing to draw" test.
		/// </summary>
		private long movingTime;
		/// <summary>
		/// Total track shift already applied to eventLines, paired with movingTime and reset to -1
		/// the same way.
		/// </summary>
		private int movingLine;
		/// <summary>
		/// Range end saved when the drag starts; PreviewMouseMoving may widen the range, and both
		/// Stop overloads write this value back.
		/// </summary>
		private long origTimelineDuration;
		/// <summary>
		/// Extra track shift set when a single clone is pulled onto a free track below a target
		/// clip; it is added to the shift in the same call and to the next call's mouse-based
		/// shift.
		/// </summary>
		private int lineOffset;
		/// <summary>
		/// Duration of the reference clone at drag start, so a duration copied from a target clip
		/// can be undone on the next move.
		/// </summary>
		private long origFirstEventDuration;
		private TimelineEvent firstEvent;
		/// <summary>
		/// Preview clones being dragged; eventLines holds each clone's current track index at the
		/// same position.
		/// </summary>
		private List<TimelineEvent> events;
		private List<int> eventLines;
		/// <summary>
		/// Set when the current preview position is rejected; it makes Draw use red and makes the
		/// drop discard everything.
		/// </summary>
		private bool detectCollision;
		private bool isReplacingMode;
		private string description;
		private int replacingEventIndex;
		private int highlightEventIndex;
		private bool highlightEventLeftButton;
		private bool highlightEventRightButton;

        public override bool IsMovingOnLine { get { return true; } }
        
        public bool IsReplacingMode
        {
            get
            {
                return isReplacingMode;
            }
            set
            {
                if (this.isReplacingMode == value)
                {
                    return;
                }
                this.isReplacingMode = value;
            }
        }
        
        protected override void Init()
        {
            base.Init();

            movingTime = -1;
            movingLine = -1;
            origTimelineDuration = -1;
            lineOffset = -1;
            firstEvent = null;
            origFirstEventDuration = -1;
            detectCollision = false;
            isReplacingMode = false;
            description = "";
            replacingEventIndex = -1;
            highlightEventIndex = -1;
            highlightEventLeftButton = false;
            highlightEventRightButton = false;
        }
		
		protected override void Deinit()
		{
			events.Clear();
			eventLines.Clear();
            movingTime = -1;
            movingLine = -1;
            origTimelineDuration = -1;
            firstEvent = null;
            lineOffset = -1;
            origFirstEventDuration = -1;
            detectCollision = false;
            isReplacingMode = false;
            description = "";
            replacingEventIndex = -1;
            highlightEventIndex = -1;
            highlightEventLeftButton = false;
            highlightEventRightButton = false;
            
            base.Deinit();
		}
        
		public override void ClearSelection()
		{
			base.ClearSelection();
            movingTime = -1;
            movingLine = -1;
            origTimelineDuration = -1;
            lineOffset = -1;
            firstEvent = null;
            origFirstEventDuration = -1;
            detectCollision = false;
            isReplacingMode = false;
            description = "";
            replacingEventIndex = -1;
            highlightEventIndex = -1;
            highlightEventLeftButton = false;
            highlightEventRightButton = false;
		}
        
        /// <summary>
        /// Clones each event for preview and looks up its track index from the event's own track
        /// and owning timeline, so the clones keep their source layout.
        /// </summary>
        public void SetEvents(List<TimelineEvent> events, string description)
        {
        	this.events.Clear();
        	eventLines.Clear();
        	this.description = description;
        	
        	foreach(TimelineEvent evt in events)
        	{
            	EventTrack line = evt.Line;
            	Timeline timeline = line.GetOwner();
            	
            	int lineI = timeline.GetTracks().IndexOf(line);

                TimelineEvent tmpEvent = evt.CloneForPreviews();

                this.events.Add(tmpEvent);
                eventLines.Add(lineI);
            }
        }
        
        /// <summary>
        /// Pairs events and lines by position; the loop runs over lines, so events must hold at
        /// least as many items as lines.
        /// </summary>
        public void SetEvents(List<TimelineEvent> events, List<int> lines, string description)
        {
        	this.events.Clear();
        	eventLines.Clear();
        	this.description = description;
        	
        	int i = 0;
        	while(i < lines.Count)
        	{
            	int lineI = lines[i];
            	TimelineEvent evt = events[i];

                TimelineEvent tmpEvent = evt.CloneForPreviews();

                this.events.Add(tmpEvent);
                eventLines.Add(lineI);
                
                ++i;
            }
        }
        
		/// <summary>
		/// Picks the reference clone that snapping and single-clip targeting are measured from: a
		/// clone wins when its track is lower than the lowest seen so far and its time is lower
		/// than the earliest seen before it. For (track 2, t 100) then (track 1, t 50), the second
		/// wins. For (track 2, t 100) then (track 1, t 200), the first stays. Returns false when
		/// there are no clones.
		/// </summary>
		public override bool StartPreviewMouseMoving(int x, int y, bool isCtrlPressed, bool isShiftPressed)
		{
        	TimelineEvent evt, firstEvent = null;
			int evtLine, minLine = 999999999, maxLine = 0;
			long minTime = Int64.MaxValue, maxTime = 0;
			for(int i = 0; i < events.Count; ++i)
			{
				evt = events[i];
				evtLine = eventLines[i];
                if(evtLine < minLine)
                {
                	if(evt.Time < minTime)
                	{
                		firstEvent = evt;
                	}
                    minLine = evtLine;
                }
                if(maxLine < evtLine)
                {
                    maxLine = evtLine;
                }
                if(evt.Time < minTime)
                {
                    minTime = evt.Time;
                }
                if(maxTime < evt.Time + evt.Duration)
                {
                    maxTime = evt.Time + evt.Duration;
                }
			}
			
			if(firstEvent == null)
			{
				return false;
			}

			Timeline timeline = editor.Timeline;
			
			// Shift counters start at 0 so the first move applies the full mouse position.
			this.movingTime = 0;
			this.movingLine = 0;
			this.firstEvent = firstEvent;
			this.lineOffset = 0;
			this.origFirstEventDuration = firstEvent.Duration;
			this.detectCollision = false;
			this.origTimelineDuration = timeline.GetRangeEnd();

			PlayPreviewSample();
			
			return true;
		}
		
		/// <summary>
		/// Runs on every drag move. It computes the move from the last applied position, corrects
		/// it, applies it to every clone, and then updates the time marker, the range and the view.
		/// </summary>
		public override void PreviewMouseMoving(int x, int y, bool isCtrlPressed, bool isShiftPressed)
		{
			// Replacement and highlight state is rebuilt on every move, so a stale highlight never
			// survives.
			replacingEventIndex = -1;
            highlightEventIndex = -1;
            highlightEventLeftButton = false;
            highlightEventRightButton = false;

			if(firstEvent == null)
			{
				return;
			}
			
			long movingTime;
			int movingLine;
			Timeline timeline = editor.Timeline;
			TimelineEvent evt, destEvent;
			int linesCount = timeline.GetTracks().Count;
            TimelineEvent hitEvent = null;
            TimelineEvent nextEvent = null;
            long tmpTime;
            int reserveLineOffset, i;
            TimelineEvent tmpEvent;
            int trackHeight = ApplicationController.GetInstance().Context!.WESettings.TrackHeight;

            int timePixelConstraint = editor.Timeline.GetState().TimePixelConstraint;
            long xTime = editor.Timeline.GetState().XTime + editor.Window.VisibleTime;

            int mouseSensitive = editor.WindowContext!.MouseSensitive;
            // Converts the mouse tolerance from pixels to timeline time. For example, 5 px at 10
            // time units per pixel gives 50.
            long sensTime = (long)mouseSensitive * timePixelConstraint;

            int minLine, maxLine;
            GetMinMaxLines(out minLine, out maxLine);

			// Mouse time minus the shift already applied gives only the change since the last
			// call. Likewise, mouse track minus the applied track shift, plus the previous
			// lineOffset, gives the track change.
			movingTime = (long)x * timePixelConstraint + xTime - this.movingTime;
			movingLine = editor.InvConvertY(y) / trackHeight - this.movingLine + this.lineOffset;
			
			// While a clip is targeted for replacement, the clones are not moved; only the
			// replacement rectangle is redrawn.
			if(CanReplaceEvent(out replacingEventIndex, x, y, isShiftPressed))
			{
				editor.Window.Redraw();
				return;
			}

			// Ctrl inverts the grid setting. Snapping corrects the shift so that the reference
			// clone's new start lands exactly on a snap time.
			if(isCtrlPressed ^ ApplicationController.GetInstance().Context!.IsUsedGridInTimeline) 
			{
				long correction = firstEvent.Time + movingTime;
				movingTime += (editor.Window.GetSnapTime(firstEvent.Time + movingTime) - correction);
			}
			
			// Keeps the whole block of tracks inside 0..linesCount-1. For example, with 5 tracks
			// and clones on tracks 1..2, the top track may be at most 3. A shift of 4 becomes
			// 5-1-1-1 = 2, putting the block on tracks 3..4.
			if(minLine + movingLine < 0)
	    	{
	    		movingLine = -minLine;
	    	}
	    	else if(linesCount - (maxLine - minLine) - 1 < minLine + movingLine)
	    	{
	    		movingLine = linesCount - (maxLine - minLine) - minLine - 1;
	    	}

            // Keeps the uncorrected shift so it can be restored when the corrected placement is
            // rejected below.
            tmpTime = movingTime;
            reserveLineOffset = movingLine;
            
            // If CorrectionOfMoving reports a hit or next clip, the corrected shift is kept only
            // when the uncorrected position lies within sensTime of that clip's edge, and that
            // edge is highlighted. Otherwise the position is flagged as a collision and reverted.
            // A false return is always a collision.
            if(CorrectionOfMoving(ref movingLine, ref movingTime, out evt, out hitEvent, out nextEvent, timeline, ref events, ref eventLines))
			{
				detectCollision = nextEvent != null || hitEvent != null;
				if(hitEvent != null)
				{
					// Accepts when the clone's uncorrected start falls after the hit clip's end
					// minus sensTime, that is, when it barely overlaps the hit clip's right edge.
					if(hitEvent.Time + hitEvent.Duration - sensTime < evt.Time + tmpTime)
					{
		                highlightEventIndex = timeline.GetClips().IndexOf(hitEvent);
		                highlightEventRightButton = true;
						detectCollision = false;
					}
					else
					{
						detectCollision = true;
						movingTime = tmpTime;
						movingLine = reserveLineOffset;
					}
				}
				else if(nextEvent != null)
                {
                    // Accepts when the clone's uncorrected end falls before the next clip's start
                    // plus sensTime, that is, when it barely overlaps that clip's left edge.
                    if(evt.Time + evt.Duration + tmpTime < nextEvent.Time + sensTime)
                    {
		                highlightEventIndex = timeline.GetClips().IndexOf(nextEvent);
		                highlightEventLeftButton = true;
						detectCollision = false;
                    }
                    else
                    {
						detectCollision = true;
						movingTime = tmpTime;
						movingLine = reserveLineOffset;
                    }
                }
            }
            else
            {
				detectCollision = true;
            }

            // lineOffset is recomputed on each move, and only the single-clip targeting below sets
            // it to a nonzero value.
            this.lineOffset = 0;

            if(events.Count == 1)
            {
				// Restores the clone's own duration first, so a duration copied from a clip
				// hovered earlier does not persist.
				firstEvent.Duration = this.origFirstEventDuration;
				destEvent = GetEventOnPos(x, y);
            	// Targets a clip only when the moved clone overlaps it by more than sensTime on
            	// both sides, rather than just touching an edge.
            	if(destEvent != null &&
	               	firstEvent.Time + movingTime < destEvent.Time + destEvent.Duration - sensTime && 
	               	destEvent.Time + sensTime < firstEvent.Time + firstEvent.Duration + movingTime)
	            {
	               	int origLine = eventLines[0];
	               	int newLine;
	               	AdjustTimeAndDuration(out newLine, origLine, destEvent);
	               	// The free track found below the target must still leave room for the block;
	               	// the clone then takes the target's start time and duration. The offset is
	               	// chosen so that the clone's final track equals newLine after the shift below
	               	// is applied.
	               	if(newLine <= linesCount - (maxLine - minLine) - 1)
	               	{
		               	detectCollision = false;
		               	movingTime = destEvent.Time - firstEvent.Time;
		               	firstEvent.Duration = destEvent.Duration;
		               	this.lineOffset = newLine - origLine - movingLine;
		               	highlightEventIndex = timeline.GetClips().IndexOf(destEvent);
		                highlightEventLeftButton = true;
		                highlightEventRightButton = true;
		            }
	            }
	        }

            movingLine += lineOffset;
            
			// The clones are moved in place, so their Time and eventLines always hold the current
			// preview position.
			for(i = 0; i < events.Count; ++i)
			{
				tmpEvent = events[i];
				tmpEvent.Time += movingTime;
				eventLines[i] += movingLine;
			}
		
			ApplicationController.GetInstance().Context!.RenderingMachine.Context.GetProjectInterface().UpdateTimelines(timeline);
			// The time marker follows the total applied time shift.
			ApplicationController.GetInstance().Context!.RenderingMachine.Context.GetProjectInterface().SetTimeMarkerTime(this.movingTime + movingTime);
            timeline.GetState().TimeMarker = this.movingTime + movingTime;

			editor.Window.UpdatePlayerControls();

            if(editor.Window.CanAutoChangingDuration)
            {
				long newDuration;
				// Only grows the range while previewing; GetNewDuration never returns less than
				// the saved range end.
				GetNewDuration(out newDuration, this.movingTime + movingTime);
				if(newDuration != timeline.GetRangeEnd())
				{
					timeline.SetRangeEnd(newDuration);
					if(editor.Window.VisibleDuration < newDuration)
					{
						editor.Window.VisibleDuration = newDuration;
					}
					editor.Window.UpdateHScrollbar();
				}
			}

			// Stores the totals, so the next call can subtract them and work with deltas.
			this.movingTime += movingTime;
			this.movingLine += movingLine;

			PlayPreviewSample();

			editor.Window.Redraw();
		}
		
		/// <summary>
		/// Commits or discards the drop. Every path clears the drag state and the clones, so the
		/// tool is ready for a new SetEvents.
		/// </summary>
		public override void StopPreviewMouseMoving(int x, int y, bool isCtrlPressed, bool isShiftPressed, string dropedEffectType)
		{
			if(firstEvent == null)
			{
				return;
			}

			// Undoes any range growth from the preview before committing, so the committed edit
			// starts from the original range.
			editor.Window.Timeline.SetRangeEnd(origTimelineDuration);

            if(detectCollision) 
            {
            	editor.Window.UpdateHScrollbar();
				editor.Window.Redraw();
				detectCollision = false;
				firstEvent = null;
                replacingEventIndex = -1;
                highlightEventIndex = -1;
                highlightEventLeftButton = false;
                highlightEventRightButton = false;
				origTimelineDuration = -1;
				movingTime = -1;
				movingLine = -1;
				events.Clear();
				eventLines.Clear();
                return;
            }

			int i;
			TimelineEvent evt;

            // The replacement test is repeated with the release position and keys; only the first
            // clone's effect is cloned into the target.
            if(CanReplaceEvent(out replacingEventIndex, x, y, isShiftPressed))
			{
				TimelineEvent destEvent = editor.Window.Timeline.GetClips()[replacingEventIndex];
				editor.ReplaceTimelineEffect(destEvent.Effect, events[0].Effect.Clone());
			}
			else
			{
				List<Effect> effects = new List<Effect>();
				List<long> times = new List<long>();
				List<long> durations = new List<long>();
            	for(i = 0; i < events.Count; ++i)
            	{
					evt = events[i];
					effects.Add(evt.Effect.Clone());
					times.Add(evt.Time);
                	durations.Add(evt.Duration);
	            }
	            
	            // All clones are committed with their preview times, durations and tracks. The
	            // flag is true only when the drop type is neither empty nor "library effect".
	            editor.AddTimelineEffects(effects, eventLines, times, durations, dropedEffectType != "" && dropedEffectType != "library effect", description);
			}
			
			events.Clear();
			eventLines.Clear();
            detectCollision = false;
			firstEvent = null;
            replacingEventIndex = -1;
            highlightEventIndex = -1;
            highlightEventLeftButton = false;
            highlightEventRightButton = false;
			origTimelineDuration = -1;
			movingTime = -1;
			movingLine = -1;
		}
		
		/// <summary>
		/// Cancels the drag without committing: it restores the range end and drops all preview
		/// state.
		/// </summary>
		public override void StopPreviewMouseMoving()
		{
			editor.Window.Timeline.SetRangeEnd(origTimelineDuration);
			editor.Window.UpdateHScrollbar();
			editor.Window.Redraw();
			detectCollision = false;
			firstEvent = null;
            replacingEventIndex = -1;
            highlightEventIndex = -1;
            highlightEventLeftButton = false;
            highlightEventRightButton = false;
			origTimelineDuration = -1;
			movingTime = -1;
			movingLine = -1;
			events.Clear();
			eventLines.Clear();
		}
        
		/// <summary>
		/// Replacement needs exactly one clone, and Shift toggles it against IsReplacingMode. The
		/// pointer must lie strictly inside the clip under it, with a margin of sensTime/3 at each
		/// end. For example, with sensTime 60 and a clip spanning 100..500, the pointer time must
		/// be in 121..479. On success, the result is the clip's index in GetClips.
		/// </summary>
		private bool CanReplaceEvent(out int outDestEventIndex, int x, int y, bool isShiftPressed)
		{
			outDestEventIndex = -1;
			
			TimelineEvent destEvent;
			Timeline timeline = editor.Timeline;
			long time;
			int line;
			long sensTime;
			int trackHeight = ApplicationController.GetInstance().Context!.WESettings.TrackHeight;
			
			int timePixelConstraint = editor.Timeline.GetState().TimePixelConstraint;
            long xTime = timeline.GetState().XTime + editor.Window.VisibleTime;

            int mouseSensitive = this.Editor.WindowContext!.MouseSensitive;
            sensTime = (long)mouseSensitive * timePixelConstraint;
            
            time = (long)x * timePixelConstraint + xTime;
            line = editor.InvConvertY(y) / trackHeight;
			
			if(events.Count == 1)
			{
				if(isShiftPressed && !isReplacingMode || 
					!isShiftPressed && isReplacingMode)
				{
					destEvent = timeline.GetClipAt(line, time);
					if(destEvent != null &&
						destEvent.Time + sensTime / 3 < time && 
						time < destEvent.Time + destEvent.Duration - sensTime / 3)
					{
						outDestEventIndex = timeline.GetClips().IndexOf(destEvent);
						return true;
					}
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Returns the lowest and highest current track of the clones. With no clones, it yields
		/// 999999999 and 0.
		/// </summary>
		private void GetMinMaxLines(out int outMinLine, out int outMaxLine)
		{
			int minLine = 999999999, maxLine = 0;
			foreach(int line in eventLines)
			{
				if(line < minLine)
				{
                    minLine = line;
				}
				if(maxLine < line)
				{
					maxLine = line;
				}
			}
			outMinLine = minLine;
			outMaxLine = maxLine;
		}
		
		/// <summary>
		/// Width of the clones' span, with the latest end floored at VisibleTime, plus the given
		/// total shift, and never below the saved range end. For example, a span of 100..400 with a
		/// shift of 1000 gives 1300; if the saved end is 2000, the result is 2000.
		/// </summary>
		private void GetNewDuration(out long outNewDuration, long movingTime)
		{
			long minTime = Int64.MaxValue, maxTime = editor.Window.VisibleTime;
			foreach(TimelineEvent evt in events)
			{
                if(evt.Time < minTime)
                {
                    minTime = evt.Time;
                }
                if(maxTime < evt.Time + evt.Duration)
                {
                    maxTime = evt.Time + evt.Duration;
                }
			}
			
			long evtsDuration = maxTime - minTime;
			long newDuration = movingTime + evtsDuration;

			if(newDuration < origTimelineDuration)
			{
				newDuration = origTimelineDuration;
			}
			
			outNewDuration = newDuration;
		}
		
		/// <summary>
		///  Автоматический поиск первого распологающегося под данным события свободного трека.
		/// </summary>
        private void AdjustTimeAndDuration(out int outNewLine, int origLine, TimelineEvent destEvent)
		{
            outNewLine = -1;
			Timeline timeline = editor.Timeline;
            // Starts at the target clip's track and steps down one track at a time until no clip
            // overlaps the target's time range. The result may lie past the last track, so the
            // caller checks it against the limit.
            int line = timeline.GetTracks().IndexOf(destEvent.Line);
            while(true)
            {
                if(timeline.FindOverlappingClip(line, destEvent.Time, destEvent.Duration) != null)
                {
                    ++line;
                    continue;
                }
                break;
            }
            outNewLine = line;
		}
		
		public override void Reset()
		{
			detectCollision = false;
			firstEvent = null;
			description = "";
            replacingEventIndex = -1;
            highlightEventIndex = -1;
            highlightEventLeftButton = false;
            highlightEventRightButton = false;
            isReplacingMode = false;
			origTimelineDuration = -1;
			movingTime = -1;
			movingLine = -1;
			events.Clear();
			eventLines.Clear();
		}

        /// <summary>
        /// Draws only while this tool holds the mouse. Replacement mode draws just the target clip;
        /// otherwise it draws edge arrows for a highlighted clip and then a rectangle for each
        /// clone.
        /// </summary>
        public override void Draw(SKCanvas canvas, Timeline timeline, MainWindowModel windowModel, bool toolIsCaptured)
        {
        	if(!toolIsCaptured)
        	{
        		return;
        	}
        	
    		if(events.Count == 0)
    		{
    			return;
    		}
    
            int timePixelConstraint = timeline.GetState().TimePixelConstraint;
            int trackHeight = ApplicationController.GetInstance().Context!.WESettings.TrackHeight;
            long xTime = timeline.GetState().XTime + editor.Window.VisibleTime;

            float scrollbarThumbSize = editor.Window.SizeControlWidth;

            if(this.replacingEventIndex != -1)
            {
            	// The stored index refers to the clips at the time it was taken, so it is checked
            	// against the current clip count.
            	TimelineEvent evt = replacingEventIndex < timeline.GetClips().Count ? timeline.GetClips()[replacingEventIndex] : null!;
    			int eventLine = timeline.GetTracks().IndexOf(evt.Line);
	            
	            float y1, y2;
	            
	            y1 = editor.ConvertY(eventLine * trackHeight);
	            y2 = editor.ConvertY((eventLine + 1) * trackHeight);
	            
	            y1 += 1;
	            
	            float x1, x2;
	            // These long divisions by an int are integer divisions, so edges are cut to whole
	            // pixels before being converted to float.
	            x1 = (evt.Time - xTime) / timePixelConstraint;
	            x2 = (evt.Time + evt.Duration - xTime) / timePixelConstraint;
	            
	            SKColor clr1, clr2;
	            clr1 = new SKColor(32, 32, 32, 255);
	            clr2 = new SKColor(56, 56, 56, 255);
				
				using (SKPaint paint = new SKPaint() { Style = SKPaintStyle.Fill, Color = new SKColor(0, 255, 0, 127) })
				{
					canvas.DrawRect(new SKRect(x1, y1, x2, y2), paint);
				}
	            
	            return;
            }
            
			// Before the first move, both totals are -1, so no clone rectangles are drawn.
			if(movingLine == -1 || movingTime == -1)
			{
				return;
			}
			
			// Arrow size is taken from the size-control width. A left arrow has its tip at 0.2h
			// and its base at 0.8h inside the clip start, pointing left; a right arrow mirrors
			// this at the clip end.
			float h = scrollbarThumbSize;
			if(highlightEventIndex != -1)
			{
				TimelineEvent tmpEvent;
				tmpEvent = timeline.GetClips()[highlightEventIndex];

        		int trackI = timeline.GetTracks().IndexOf(tmpEvent.Line);
        		
        		float x1, x2;
        		float y1;

                x1 = (float)(tmpEvent.Time - xTime) / timePixelConstraint;
                x2 = (float)(tmpEvent.Time + tmpEvent.Duration - xTime) / timePixelConstraint;
				y1 = (float)editor.ConvertY(trackI * trackHeight + trackHeight / 2f) + 1;
				
				SKPath path;
				
				if(highlightEventLeftButton)
				{
					using (SKPaint paint = new SKPaint() { Style = SKPaintStyle.Fill, Color = new SKColor(0, 255, 0, 127) })
					{
						path = new SKPath();
						path.MoveTo(x1 + h * 0.2f, y1);
						path.LineTo(x1 + h * 0.8f, y1 - h);
						path.LineTo(x1 + h * 0.8f, y1 + h);
						path.Close();
						canvas.DrawPath(path, paint);
						
						path = new SKPath();
						path.MoveTo(x1 + h * 0.2f, y1);
						path.LineTo(x1 + h * 0.8f, y1 - h);
						path.LineTo(x1 + h * 0.8f, y1 + h);
						path.Close();
						canvas.DrawPath(path, paint);
					}
				}
				
				if(highlightEventRightButton)
				{
					using (SKPaint paint = new SKPaint() { Style = SKPaintStyle.Fill, Color = new SKColor(0, 255, 0, 127) })
					{
						path = new SKPath();
						path.MoveTo(x2 - h * 0.2f, y1);
						path.LineTo(x2 - h * 0.8f, y1 - h);
						path.LineTo(x2 - h * 0.8f, y1 + h);
						path.Close();
						canvas.DrawPath(path, paint);
						
						path = new SKPath();
						path.MoveTo(x2 - h * 0.2f, y1);
						path.LineTo(x2 - h * 0.8f, y1 - h);
						path.LineTo(x2 - h * 0.8f, y1 + h);
						path.Close();
						canvas.DrawPath(path, paint);
					}
				}
			}

			// Red marks a rejected position, and green marks an acceptable one. Min/Max keep the
			// rectangle valid whichever way ConvertY orders the two track edges.
			using (SKPaint paint = new SKPaint() { Style = SKPaintStyle.Fill, Color = detectCollision ? new SKColor(255, 0, 0, 127) : new SKColor(0, 255, 0, 127) })
			{
				for(int i = 0; i < eventLines.Count; ++i)
				{
					TimelineEvent evt = events[i];
					long evtTime = evt.Time;
					int evtLine = eventLines[i];
					
					float y1, y2;
					
					y1 = (float)editor.ConvertY(evtLine * trackHeight);
					y2 = (float)editor.ConvertY((evtLine + 1) * trackHeight);
					 
					y1 += 1;
					
					float x1, x2;
					x1 = (evtTime - xTime) / timePixelConstraint;
					x2 = (evtTime + evt.Duration - xTime) / timePixelConstraint;
					
					canvas.DrawRect(new SKRect(x1, Math.Min(y1, y2), x2, Math.Max(y1, y2)), paint);
				}
			}
        }
	}
	
	/// <summary>
	///  Класс для инструмента, используемого при изменении длительности таймлайна.
	/// </summary>
	public class TimelineDurationTool : TimelineTool
	{
		/// <summary>
		/// True between a press on the handle and the next release; only then does MouseMove change
		/// the duration.
		/// </summary>
		protected bool mouseIsDown;
        
		protected bool highlightTimelineDuration;
		
		protected long mouseOffsetTime;
		
        protected override void Init()
        {
            base.Init();

            this.mouseIsDown = false;
            this.highlightTimelineDuration = false;
            this.mouseOffsetTime = 0;
        }
        
		protected override void Deinit()
		{
			this.highlightTimelineDuration = false;
            this.mouseOffsetTime = 0;
			
			base.Deinit();
		}
        
		public override void ClearSelection()
		{
			base.ClearSelection();
			
			this.highlightTimelineDuration = false;
            this.mouseOffsetTime = 0;			
		}
        
        /// <summary>
        /// Hit test for the handle: a square region starting just right of the range end's x, 1.5
        /// times the size-control width wide, and centred vertically within that width. It is never
        /// hit with the right button or when the range end is 0.
        /// </summary>
        public override bool CanUse(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
        {
            if (isRightButtonPressed)
            {
                return false;
            }
            
            Timeline timeline = editor.Timeline;
            int height = (int)editor.Window.Bounds.Height;
            long time;
            int width;

			time = FromTime(timeline.GetRangeEnd());

            if(timeline.GetRangeEnd() == 0)
            {
            	return false;
            }
            
			width = (int)(editor.Window.SizeControlWidth * 1.5);
            if(time < x && x < time + width && 
               height / 2 - width < y && y < height / 2 + width)
            {
                return true;
            }
            return false;
        }

		/// <summary>
		/// Starts a drag only when the press lands on the handle and automatic duration changes are
		/// allowed.
		/// </summary>
		public override void MouseDown(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
		{
            if(!editor.Window.CanAutoChangingDuration)
            {
                return;
            }

            if (isRightButtonPressed)
            {
                return;
            }
            
            Timeline timeline = editor.Timeline;
            int height = (int)editor.Window.Bounds.Height;
            long time;
            int width;

			time = FromTime(timeline.GetRangeEnd());

            if(timeline.GetRangeEnd() == 0)
            {
            	return;
            }
            
			width = (int)(editor.Window.SizeControlWidth * 1.5);
            if(time < x && x < time + width && 
               height / 2 - width < y && y < height / 2 + width)
            {
            	mouseIsDown = true;
            	mouseOffsetTime = ToTime(x);
            }
		}
		
		/// <summary>
		/// Right-button moves go to the base tool. A left drag sets the duration live from the
		/// pointer time, snapped when Ctrl XOR grid applies.
		/// </summary>
		public override void MouseMove(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
		{
            if(!editor.Window.CanAutoChangingDuration)
            {
                return;
            }

            if (isRightButtonPressed)
            {
				base.MouseMove(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return;
            }
            
            if(!mouseIsDown)
            {
            	return;
            }
            
            Timeline timeline = editor.Timeline;
            
            if(timeline.GetRangeEnd() == 0)
            {
            	return;
            }
            
            long newDuration = ToTime(x);
            
			if(isCtrlPressed ^ ApplicationController.GetInstance().Context!.IsUsedGridInTimeline) 
			{
                newDuration = editor.Window.GetSnapTime(newDuration);
			}

			// The duration is floored at 100. For example, a pointer time of 40 yields 100.
			if(newDuration < 100)
			{
				newDuration = 100;
			}
			
			// Passes false while dragging; MouseUp passes true for the final value.
			editor.SetDuration(timeline, newDuration, false);
			
            PlayPreviewSample();
		}
		
		public override void MouseUp(int x, int y, bool isRightButtonPressed, bool isCtrlPressed, bool isShiftPressed)
		{
            if(!editor.Window.CanAutoChangingDuration)
            {
                return;
            }

			// The drag flag is cleared before the right-button check, so any release ends the
			// drag.
			bool wasMouseDown = mouseIsDown;
			mouseIsDown = false;
            if (isRightButtonPressed)
            {
				base.MouseUp(x, y, isRightButtonPressed, isCtrlPressed, isShiftPressed);
                return;
            }

            if(!wasMouseDown)
            {
            	return;
            }
            
            Timeline timeline = editor.Timeline;
            long mouseOffsetTime = editor.Window.MouseOffsetTime;

            if(timeline.GetRangeEnd() == 0)
            {
            	return;
            }

			long newDuration = ToTime(x);
			
			if(isCtrlPressed ^ ApplicationController.GetInstance().Context!.IsUsedGridInTimeline) 
			{
                newDuration = editor.Window.GetSnapTime(newDuration);
			}

			if(newDuration < 100)
			{
				newDuration = 100;
			}
			
			editor.SetDuration(timeline, newDuration, true);
		}
		
		/// <summary>
		/// Toggles the hover highlight for the handle, using the same hit region as CanUse. It
		/// redraws only when the state changes.
		/// </summary>
		public override void HighlightMouseMove(int x, int y)
		{
			int width;
			
			Timeline timeline = editor.Timeline;
			int height = (int)editor.Window.Bounds.Height;
			long time = FromTime(timeline.GetRangeEnd());

			width = (int)(editor.Window.SizeControlWidth * 1.5);
			
			bool oldHighlight = this.highlightTimelineDuration;
			
			this.highlightTimelineDuration = false;
			if(timeline.GetRangeEnd() != 0)
			{
				if(time < x && x < time + width && height / 2 - width < y && y < height / 2 + width)
				{
					this.highlightTimelineDuration = true;
				}
			}
			
			if(this.highlightTimelineDuration != oldHighlight)
			{
				editor.Window.Redraw();
			}
		}
		
		public override void Reset()
		{
            this.mouseOffsetTime = 0;
		}

        /// <summary>
        /// Draws the handle only when automatic duration changes are allowed and the timeline has
        /// clips. It is red when hovered or dragged, and grey otherwise.
        /// </summary>
        public override void Draw(SKCanvas canvas, Timeline timeline, MainWindowModel windowModel, bool toolIsCaptured)
        {
        	if(!editor.Window.CanAutoChangingDuration)
        	{
        		return;
        	}
        	
        	if(timeline.GetClips().Count == 0)
        	{
        		return;
        	}
            
            float height = (float)editor.Window.Bounds.Height;
            long time = FromTimeWithoutMouseOffset(timeline.GetRangeEnd());

            float width = (float)(editor.Window.SizeControlWidth * 1.5);
            
            using (SKPaint paint = new SKPaint() { Style = SKPaintStyle.Fill })
            {
            SKPath path;

            if(this.highlightTimelineDuration)
            {
            	paint.Color = new SKColor(255, 0, 0);
            }
            else if (this.mouseIsDown)
            {
            	paint.Color = new SKColor(255, 0, 0);
            }
            else
            {
            	paint.Color = new SKColor(150, 150, 150);
            }
			
			// Рисуем транспортное плечо
			path = new SKPath();
			// The triangle points right, with its tip at 0.9 of the handle width and its base at
			// 0.3, vertically centred. The vertical line marks the range end across the full
			// height.
			path.MoveTo(time + width * 0.9f, height / 2);
			path.LineTo(time + width * 0.3f, height / 2 - width);
			path.LineTo(time + width * 0.3f, height / 2 + width);
			path.Close();
			canvas.DrawPath(path, paint);
			
			// Рисуем линию длительности сигнала
			canvas.DrawLine(new SKPoint(time, 0), new SKPoint(time, height), paint);
            }
        }
	}
}
