using System;
using System.Collections.Generic;

/// <summary>
/// Class representing a whole instance of an event timeline.
/// </summary>
[ByteTag(1)]
public sealed class Timeline
{
	private IntervalMode mRangeMode;
	private long mStartTime;
	private long mEndTime;
	private SceneItem mSource;
	private Show mShow;
	private bool mInitiated;
	private List<EventTrack> mLines = new List<EventTrack>();
	private List<TimelineEvent> mEvents = new List<TimelineEvent>();
	private List<long> mSelectedTimeList = new List<long>();
	private TimingState mTimingState = new TimingState();

	#region Initialization

	public Timeline()
	{
		Init();
	}

	public Timeline(SceneItem source)
	{
		Init();
		SetSource(source);
	}

	#endregion

	#region Constants

	/////////////////////////////////////////////////
	// Constants.

	public static int GetMajorVersion()
	{
		return 1;
	}

	public static int GetMinorVersion()
	{
		return 3;
	}

	#endregion

	#region Public Properties

	/////////////////////////////////////////////////
	// Public properties.

	/// <summary>
	/// Range mode of this timeline.
	/// </summary>
	/// <returns></returns>
	public IntervalMode GetRangeMode()
	{
		return mRangeMode;
	}

	/// <summary>
	/// Set the range mode of this timeline.
	/// </summary>
	/// <param name="rangeMode"></param>
	public void SetRangeMode(IntervalMode rangeMode)
	{
		if (mRangeMode == rangeMode)
			return;

		mRangeMode = rangeMode;
	}

	/// <summary>
	/// Starting time of this timeline.
	/// </summary>
	/// <returns></returns>
	public long GetRangeStart()
	{
		return mStartTime;
	}

	/// <summary>
	/// Set the starting time of this timeline.
	/// </summary>
	/// <param name="starttime"></param>
	public void SetRangeStart(long starttime)
	{
		if (mStartTime == starttime)
			return;

		mStartTime = starttime;
	}

	/// <summary>
	/// End time of this timeline.
	/// </summary>
	/// <returns></returns>
	public long GetRangeEnd()
	{
		return mEndTime;
	}

	/// <summary>
	/// Set the end time of this timeline.
	/// </summary>
	/// <param name="endtime"></param>
	public void SetRangeEnd(long endtime)
	{
		if (mEndTime == endtime)
			return;

		mEndTime = endtime;
	}

	/// <summary>
	/// Lines in this timeline.
	/// </summary>
	/// <returns></returns>
	public List<EventTrack> GetTracks()
	{
		return mLines;
	}

	/// <summary>
	/// Events in this timeline.
	/// </summary>
	/// <returns></returns>
	public List<TimelineEvent> GetClips()
	{
		return mEvents;
	}

	/// <summary>
	/// Marker time list.
	/// </summary>
	/// <returns></returns>
	public List<long> GetMarkers()
	{
		return mSelectedTimeList;
	}

	/// <summary>
	/// Timing state of this timeline.
	/// </summary>
	/// <returns></returns>
	public TimingState GetState()
	{
		return mTimingState;
	}

	/// <summary>
	/// Last time of all events in this timeline.
	/// </summary>
	/// <returns></returns>
	public long GetLatestClipEnd()
	{
		if (mEvents.Count == 0)
			return 0;

		long EndPoint = long.MinValue;

		foreach (var Event in mEvents)
		{
			// Clip end is Time + Duration; this can overflow for values near long.MaxValue.
			if (EndPoint < Event.Time + Event.Duration)
				EndPoint = Event.Time + Event.Duration;
		}

		return EndPoint;
	}

	/// <summary>
	/// First start time of all events in this timeline.
	/// </summary>
	/// <returns></returns>
	public long GetEarliestClipStart()
	{
		if (mEvents.Count == 0)
			return 0;

		long StartPoint = long.MaxValue;

		foreach (var Event in mEvents)
		{
			if (Event.Time < StartPoint)
				StartPoint = Event.Time;
		}

		return StartPoint;
	}

	/// <summary>
	/// Last time of all events in this timeline, including the range end when a range mode is set.
	/// </summary>
	/// <returns></returns>
	public long GetEnd()
	{
		if (mEvents.Count == 0)
			return 0;

		long EndPoint = long.MinValue;

		// When a range mode is set, the range end is used as a floor, so the result is never
		// earlier than mEndTime. With no clips, 0 is still returned and the range is ignored.
		if (mRangeMode != default)
		{
			EndPoint = mEndTime;
		}

		foreach (var Event in mEvents)
		{
			if (EndPoint < Event.Time + Event.Duration)
				EndPoint = Event.Time + Event.Duration;
		}

		return EndPoint;
	}

	/// <summary>
	/// First start time of all events in this timeline, including the range start when a range mode is set.
	/// </summary>
	/// <returns></returns>
	public long GetStart()
	{
		if (mEvents.Count == 0)
			return 0;

		long StartPoint = long.MaxValue;

		// When a range mode is set, the range start is used as a ceiling, so the result is never
		// later than mStartTime.
		if (mRangeMode != default)
		{
			StartPoint = mStartTime;
		}

		foreach (var Event in mEvents)
		{
			if (Event.Time < StartPoint)
				StartPoint = Event.Time;
		}

		return StartPoint;
	}

	#endregion

	#region Methods

	/// <summary>
	/// Judge whether there are events with textures.
	/// </summary>
	public bool HasImageClip()
	{
		foreach (var Event in mEvents)
		{
			if (Event.Effect.ContainsImage)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Release all lines and events and reset the timeline.
	/// </summary>
	public void Refresh()
	{
		Release();
	}

	/// <summary>
	/// Defines all member variable initial values.
	/// </summary>
	private void Init()
	{
		mInitiated = false;

		mRangeMode = default;
		mStartTime = 0;
		mEndTime = 0;

		mTimingState = new TimingState();

		SetSource((SceneItem)null);
	}

	/// <summary>
	/// Release all lines and events.
	/// </summary>
	private void Release()
	{
		mInitiated = false;

		SetSource((SceneItem)null);

		ClearContents();

		mRangeMode = default;
		mStartTime = 0;
		mEndTime = 0;

		mLines.Clear();
		mEvents.Clear();
		mSelectedTimeList.Clear();
	}

	/// <summary>
	/// Adds an existing line.
	/// </summary>
	/// <param name="line">Line to add.</param>
	public void AddTrack(EventTrack line)
	{
		// The track's clips are appended to the flat clip list in the track's own order;
		// duplicates are not checked.
		mLines.Add(line);

		// Place the events into a seperate List at once.
		foreach (var Event in line.GetEvents())
			mEvents.Add(Event);
	}

	/// <summary>
	/// Returns whether an event holds an effect of the given type.
	/// </summary>
	/// <param name="type">Effect type object.</param>
	public bool ContainsEffectOfType(Type type)
	{
		foreach (var Event in mEvents)
		{
			Effect Effect = Event.Effect;
			if (Effect.GetType() == type)
				return true;
		}

		return false;
	}

	/// <summary>
	/// Get the event at a specific time in a specific row.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	public TimelineEvent FindClipAt(int line_index, long check_time)
	{
		if (line_index < 0 || mLines.Count <= line_index)
			return null;

		EventTrack Line = mLines[line_index];

		var Events = Line.GetEvents();
		foreach (var Event in Events)
		{
			// Both ends are inclusive here, unlike GetClipAt, so a time equal to a clip's end
			// still matches that clip.
			if (Event.Time <= check_time && check_time <= Event.Time + Event.Duration)
				return Event;
		}

		return null;
	}

	/// <summary>
	/// Return the event ending closest before the specified time.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	/// <param name="move_event">Event you are moving.</param>
	public TimelineEvent FindPreviousClipExcluding(int line_index, long check_time, TimelineEvent move_event)
	{
		List<TimelineEvent> event_list = new List<TimelineEvent>();
		// A null move_event gets added to the list as well, which excludes nothing, since track
		// lists hold no null entries.
		event_list.Add(move_event);

		TimelineEvent Event = FindPreviousClipExcludingList(line_index, check_time, event_list);
		event_list.Clear();

		return Event;
	}

	/// <summary>
	/// Return the event ending closest before the specified time.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	/// <param name="move_event_list">A list of events during dragging.</param>
	public TimelineEvent FindPreviousClipExcludingList(int line_index, long check_time, List<TimelineEvent> move_event_list)
	{
		if (line_index < 0 || mLines.Count <= line_index)
			return null;

		long dis = long.MaxValue;
		TimelineEvent ResultEvent = null;

		EventTrack Line = mLines[line_index];

		var Events = Line.GetEvents();
		foreach (var Event in Events)
		{
			if (move_event_list != null && move_event_list.Contains(Event))
				continue;

			long event_end = Event.Time + Event.Duration;
			// Only clips ending at or before check_time count; a clip ending exactly at check_time
			// has distance 0 and wins.
			if (event_end <= check_time)
			{
				long d = check_time - event_end;
				if (d < dis)
				{
					dis = d;
					ResultEvent = Event;
				}
			}
		}

		return ResultEvent;
	}

	/// <summary>
	/// Return the event that has the shortest distance before the time.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	public TimelineEvent FindPreviousClip(int line_index, long check_time)
	{
		TimelineEvent Event = FindPreviousClipExcluding(line_index, check_time, (TimelineEvent)null);
		return Event;
	}

	/// <summary>
	/// Return the event starting closest before the specified time.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	/// <param name="move_event_list">A list of events during dragging.</param>
	public TimelineEvent FindNearestClipBeforeExcluding(int line_index, long check_time, List<TimelineEvent> move_event_list)
	{
		if (line_index < 0 || mLines.Count <= line_index)
			return null;

		long dis = long.MaxValue;
		TimelineEvent ResultEvent = null;

		EventTrack Line = mLines[line_index];

		var Events = Line.GetEvents();
		foreach (var Event in Events)
		{
			if (move_event_list != null && move_event_list.Contains(Event))
				continue;
			// A clip starting exactly at check_time counts as before it, with distance 0.
			if (Event.Time <= check_time)
			{
				long d = check_time - Event.Time;
				if (d < dis)
				{
					dis = d;
					ResultEvent = Event;
				}
			}
		}

		return ResultEvent;
	}

	/// <summary>
	/// Return the event that has the shortest distance from the top of the event.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	public TimelineEvent FindNearestClipBefore(int line_index, long check_time)
	{
		TimelineEvent Event = FindNearestClipBeforeExcluding(line_index, check_time, (List<TimelineEvent>)null);
		return Event;
	}

	/// <summary>
	/// Return the event starting closest after the specified time.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	/// <param name="move_event">Event you are moving.</param>
	public TimelineEvent FindNearestClipAfterExcluding(int line_index, long check_time, TimelineEvent move_event)
	{
		List<TimelineEvent> event_list = new List<TimelineEvent>();
		event_list.Add(move_event);

		TimelineEvent Event = FindNearestClipAfterExcludingList(line_index, check_time, event_list);
		event_list.Clear();

		return Event;
	}

	/// <summary>
	/// Return the event starting closest after the specified time.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	/// <param name="move_event_list">A list of events during dragging.</param>
	public TimelineEvent FindNearestClipAfterExcludingList(int line_index, long check_time, List<TimelineEvent> move_event_list)
	{
		if (line_index < 0 || mLines.Count <= line_index)
			return null;

		long dis = long.MaxValue;
		TimelineEvent ResultEvent = null;

		EventTrack Line = mLines[line_index];

		var Events = Line.GetEvents();
		foreach (var Event in Events)
		{
			// This overload does not check for a null list, unlike its siblings; callers pass a
			// non-null list.
			if (move_event_list.Contains(Event))
				continue;
			// The comparison is strict, so a clip starting exactly at check_time is not "after".
			if (check_time < Event.Time)
			{
				long d = Event.Time - check_time;

				if (d < dis)
				{
					dis = d;
					ResultEvent = Event;
				}
			}
		}

		return ResultEvent;
	}

	/// <summary>
	/// Return the event starting closest after the specified time.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	public TimelineEvent FindNearestClipAfter(int line_index, long check_time)
	{
		TimelineEvent Event = FindNearestClipAfterExcluding(line_index, check_time, (TimelineEvent)null);
		return Event;
	}

	/// <summary>
	/// Return the event ending closest after the specified time.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	/// <param name="move_event_list">A list of events during dragging.</param>
	public TimelineEvent FindNearestClipEndingAfterExcluding(int line_index, long check_time, List<TimelineEvent> move_event_list)
	{
		if (line_index < 0 || mLines.Count <= line_index)
			return null;

		long dis = long.MaxValue;
		TimelineEvent ResultEvent = null;

		EventTrack Line = mLines[line_index];

		var Events = Line.GetEvents();
		foreach (var Event in Events)
		{
			if (move_event_list != null && move_event_list.Contains(Event))
				continue;
			long event_end = Event.Time + Event.Duration;
			// The comparison is strict, so a clip ending exactly at check_time is not included.
			if (check_time < event_end)
			{
				long d = event_end - check_time;

				if (d < dis)
				{
					dis = d;
					ResultEvent = Event;
				}
			}
		}

		return ResultEvent;
	}

	/// <summary>
	/// Return the event ending closest after the specified time.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="check_time">Time to retrieve.</param>
	public TimelineEvent FindNearestClipEndingAfter(int line_index, long check_time)
	{
		TimelineEvent Event = FindNearestClipEndingAfterExcluding(line_index, check_time, (List<TimelineEvent>)null);
		return Event;
	}

	/// <summary>
	/// Get events within a certain time range.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="from">Start point of search range.</param>
	/// <param name="length">Length of search range.</param>
	public TimelineEvent FindOverlappingClip(int line_index, long from, long length)
	{
		TimelineEvent ResultEvent = FindOverlappingClipExcluding(line_index, from, length, new List<TimelineEvent>());
		return ResultEvent;
	}

	/// <summary>
	/// Get events within a certain time range.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="from">Start point of search range.</param>
	/// <param name="length">Length of search range.</param>
	/// <param name="ignore_events">Ignore events list.</param>
	public TimelineEvent FindOverlappingClipExcluding(int line_index, long from, long length, List<TimelineEvent> ignore_events)
	{
		if (line_index < 0 || mLines.Count <= line_index)
			return null;

		EventTrack Line = mLines[line_index];
		var Events = Line.GetEvents();
		foreach (var Event in Events)
		{
			if (ignore_events.Contains(Event))
				continue;

			// This is a half-open overlap test: clips that only touch the range at an end do not
			// overlap it. With length 0 nothing can match.
			if (Event.Time < from + length && from < Event.Time + Event.Duration)
				return Event;
		}

		return null;
	}

	/// <summary>
	/// Set the source item.
	/// </summary>
	public void SetSource(SceneItem source)
	{
		if (mSource == source)
			return;

		mSource = source;
		// A source and a show are mutually exclusive: setting either one clears the other.
		mShow = null;
	}

	/// <summary>
	/// Attach the owning show.
	/// </summary>
	public void AttachShow(Show show)
	{
		mShow = show;
		mSource = null;
	}

	/// <summary>
	/// Add a line to this timeline.
	/// </summary>
	public bool AppendTrack()
	{
		EventTrack Line = new EventTrack();
		Line.SetOwner(this);
		mLines.Add(Line);

		return true;
	}

	/// <summary>
	/// Insert a line into this timeline.
	/// </summary>
	public bool InsertTrack(int index)
	{
		if (index < 0 || mLines.Count < index)
			return false;

		EventTrack Line = new EventTrack();
		Line.SetOwner(this);
		mLines.Insert(index, Line);

		return true;
	}

	/// <summary>
	/// Delete a line from this timeline.
	/// </summary>
	public bool RemoveTrack(int index)
	{
		if (index < 0 || mLines.Count <= index)
			return false;

		EventTrack Line = mLines[index];
		Line.SetOwner(null);
		mLines.RemoveAt(index);

		// Event.
		var Events = Line.GetEvents();
		// The loop works over a copy so that removing from the live list does not invalidate the
		// enumeration. The clips stay in mEvents.
		foreach (var Event in new List<TimelineEvent>(Events))
		{
			Events.Remove(Event);
		}

		return true;
	}

	/// <summary>
	/// Swap line index.
	/// </summary>
	public bool MoveTrack(int index, int new_index)
	{
		// The upper bound here allows index == Count, which the indexer below does not accept.
		if (index < 0 || mLines.Count < index)
			return false;

		if (new_index < 0 || mLines.Count < new_index)
			return false;

		if (index == new_index)
			return false;

		EventTrack swap_line = mLines[index];

		if (index < new_index)
		{
			// Both directions do the same removal and insertion. After RemoveAt, a larger
			// new_index refers to the shortened list, so the track ends up at position new_index.
			mLines.RemoveAt(index);
			mLines.Insert(new_index, swap_line);
		}
		else if (new_index < index)
		{
			mLines.RemoveAt(index);
			mLines.Insert(new_index, swap_line);
		}

		return true;
	}

	/// <summary>
	/// Output effect objects at the current position.
	/// </summary>
	public void ApplyEffects(ref List<ExtensionBase> dat, RenderState2 data)
	{
		// Progress is saved here and restored after the pass, because effect building overwrites
		// it for each active clip.
		double old_end_rate = data.Progress;
		List<ActiveClip> LineInfoList = new List<ActiveClip>();
		GetLineInfoList(ref LineInfoList, data);
		InternalApplyEffects(ref dat, data, LineInfoList);
		data.Progress = old_end_rate;
	}

	/// <summary>
	/// Output effect objects of the active lines.
	/// </summary>
	private void InternalApplyEffects(ref List<ExtensionBase> dat, RenderState2 data, List<ActiveClip> _lineinfo_list)
	{
		long render_time = data.Time;

		long old_delta = data.Delta;
		long old_position = data.Position;
		long old_step = data.Step;
		long old_offset = data.Offset;
		bool old_complete = data.IsComplete;
		double old_progress = data.Progress;
		data.Delta = 0;

		foreach (var LineInfo in _lineinfo_list)
		{
			// A terminal entry ends the whole pass, so no track after it contributes effects.
			if (LineInfo.IsTerminal)
				break;

			// Search target events.
			int NowLineIndex = LineInfo.LineIndex;

			// LineIndex comes from GetLineInfoList on the same pass, so it is in range as long as
			// mLines is not changed between the two calls.
			EventTrack CurrentLine = mLines[NowLineIndex];
			var Events = CurrentLine.GetEvents();
			foreach (var Event in Events)
			{
				long EventBeginTime = Event.Time;
				long EventLength = Event.Duration;

				// Check whether it's out of time range at all.
				if (data.IsActive)
				{
					if (render_time < EventBeginTime)
						continue;
					if (EventBeginTime + EventLength <= render_time)
						continue;
				}
				else
				{
					if (render_time <= EventBeginTime)
						continue;
					if (EventBeginTime + EventLength < render_time)
						continue;
				}

				// Create an effect object.
				Effect Effect = Event.Effect;
				if (Effect != null)
				{
					// Breaking here skips only the rest of this track; later tracks in the list
					// are still processed.
					if (!LineInfo.IsEnabled) // This line is disabled.
						break;

					// Calculate the rate value.
					double real_rate = (double)GetTimelineTimeForRender(data, render_time - EventBeginTime) / (double)Event.Duration;

					data.Offset = Event.Time;
					data.Progress = real_rate;
					// The rate is pushed onto Samples while the effect builds and popped
					// afterwards, so nested builders can read the rate of the enclosing clip.
					data.Samples.Add(real_rate);

					// When IsComplete is set, the effect is built and the track ends without
					// popping its sample, so Samples keeps one extra entry for each such clip.
					if (data.IsComplete)
					{
						Effect.GetEffectToBuilder(ref dat, data);
						break;
					}

					// Index is raised to at least 1 for the duration of the build and then put
					// back, so the effect never sees an Index of 0.
					if (data.Index != 0)
						Effect.GetEffectToBuilder(ref dat, data);
					else
					{
						data.Index++;
						Effect.GetEffectToBuilder(ref dat, data);
						data.Index--;
					}

					data.Samples.RemoveAt(data.Samples.Count - 1);
					double prev_rate = 0;
					// After the pop, Progress goes back to the rate of the enclosing clip, or to 0
					// when no rate is left.
					if (data.Samples.Count != 0) prev_rate = data.Samples[data.Samples.Count - 1];

					data.Progress = prev_rate;

					// Only the first matching clip with an effect on each track contributes;
					// overlapping clips after it on the same track are ignored.
					break;
				}
			}
		}

		// Every field changed during the pass is restored here, so the caller's RenderState2 ends
		// as it was passed in, apart from Samples and Index.
		data.Delta = old_delta;
		data.Progress = old_progress;
		data.Position = old_position;
		data.Step = old_step;
		data.Offset = old_offset;
		data.IsComplete = old_complete;
	}

	/// <summary>
	/// Collect the lines that have an event at the current position.
	/// </summary>
	/// <param name="_lineinfo_list">Line information list.</param>
	/// <param name="data">Timeline data.</param>
	private void GetLineInfoList(ref List<ActiveClip> _lineinfo_list, RenderState2 data)
	{
		long RenderTime = data.Time;

		int LineCount = mLines.Count;
		for (int i = LineCount - 1; 0 <= i; i--)
		{
			EventTrack CurrentLine = mLines[i];
			var Events = CurrentLine.GetEvents();

			// Search target events.
			TimelineEvent TargetEvent = null;
			foreach (var Event in Events)
			{
				long EventBeginTime = Event.Time;
				long EventLength = Event.Duration;

				// Check whether it's out of time range at all.
				if (data.IsActive)
				{
					if (RenderTime < EventBeginTime)
						continue;
					if (EventBeginTime + EventLength <= RenderTime)
						continue;
				}
				else
				{
					if (RenderTime <= EventBeginTime)
						continue;
					if (EventBeginTime + EventLength < RenderTime)
						continue;
				}

				TargetEvent = Event;
				break;
			}

			// Found the events.
			if (TargetEvent != null)
			{
				// Tracks are walked from last to first and each hit is inserted at the front, so
				// the result lists active tracks in ascending index order.
				_lineinfo_list.Insert(0, new ActiveClip(i, true));
			}
		}
	}

	/// <summary>
	/// Move event to other line.
	/// </summary>
	/// <param name="event_obj">Event object.</param>
	/// <param name="line_new_index_diff">A number of lines to move, from the lines in which the event exists at the time of moving.</param>
	private void MoveLineInternal(TimelineEvent event_obj, int line_new_index_diff)
	{
		// Current line.
		EventTrack nowline = event_obj.Line;
		List<TimelineEvent> nowevents = nowline.GetEvents();

		Timeline tl = nowline.GetOwner();
		// The index is looked up in the owning timeline's track list, while the target track is
		// taken from this timeline's list; the two are assumed to be the same.
		int all_index = tl.GetTracks().IndexOf(nowline);

		int index = all_index + line_new_index_diff;

		// The clip leaves its old track before any tracks are created, so a move past the last
		// track gets new empty tracks appended, up to the target index.
		nowevents.Remove(event_obj);

		while (mLines.Count <= index)
		{
			// Create a new add line if it doesn't exist.
			EventTrack Line = new EventTrack();
			Line.SetOwner(this);
			mLines.Add(Line);
		}

		EventTrack new_line = mLines[index];

		List<TimelineEvent> new_events = new_line.GetEvents();

		// Change.
		event_obj.Line = new_line;
		// The clip is appended at the end here; MoveClip then restores time order with
		// ReinsertClipByTime.
		new_events.Add(event_obj);
	}

	/// <summary>
	/// Reinsert the event into its line in time order.
	/// </summary>
	/// <param name="event_obj">Event object.</param>
	public void ReinsertClipByTime(TimelineEvent event_obj)
	{
		List<TimelineEvent> nowevents = event_obj.Line.GetEvents();
		nowevents.Remove(event_obj);

		int i = 0;
		foreach (var e in nowevents)
		{
			// The clip goes after any clips with an equal Time, so clips with equal start times
			// keep a stable order.
			if (event_obj.Time < e.Time)
				break;

			i++;
		}

		nowevents.Insert(i, event_obj);
	}

	/// <summary>
	/// Move event to other line.
	/// </summary>
	/// <param name="event_obj">Event object.</param>
	/// <param name="line_new_index_diff">A number of lines to move, from the lines in which the event exists at the time of moving.</param>
	public void MoveClip(TimelineEvent event_obj, int line_new_index_diff)
	{
		MoveLineInternal(event_obj, line_new_index_diff);
		ReinsertClipByTime(event_obj);
	}

	/// <summary>
	/// Move event to other line.
	/// </summary>
	/// <param name="event_list">Event object list.</param>
	/// <param name="line_new_index_diff">A number of lines to move, from the lines in which the event exists at the time of moving.</param>
	public void MoveClips(List<TimelineEvent> event_list, int line_new_index_diff)
	{
		foreach (var e in event_list)
			MoveClip(e, line_new_index_diff);
	}

	/// <summary>
	/// Returns the timeline position in the timeline required to be drawn.
	/// </summary>
	/// <param name="data">Timeline data for rendering.</param>
	/// <param name="timeline_position">Current timeline position.</param>
	private long GetTimelineTimeForRender(RenderState2 data, long timeline_position)
	{
		// Integer division truncates toward zero, so a negative gap snaps up toward Position, not
		// down. Step must be non-zero.
		long gap_time = timeline_position - data.Position;
		long gap_time_div = gap_time / data.Step * data.Step;
		return data.Position + gap_time_div;
	}

	/// <summary>
	/// Copy yourself.
	/// </summary>
	public Timeline Clone()
	{
		Timeline New = new Timeline();
		New.CopyFrom(this);
		return New;
	}

	/// <summary>
	/// The copy the player renders from after it lets go of the workspace lock (LayerTransitionRenderer):
	/// a clone, which shares this timeline's timing state.
	/// </summary>
	public Timeline GetEffective() => Clone();

	/// <summary>The tracks, as the layer count is worked out from them.</summary>
	public List<EventTrack> CreateLines() => GetTracks();

	/// <summary>
	/// The layer count a show needs: the empty tracks past the last one holding a clip are removed,
	/// one track always stays.
	/// </summary>
	public void RecalcOptimalLayerCount(List<EventTrack> lines)
	{
		while (lines.Count > 1 && lines[lines.Count - 1].GetEvents().Count == 0)
			RemoveTrack(lines.Count - 1);
	}

	/// <summary>
	/// Duplicate other object.
	/// </summary>
	/// <param name="timeline">Original.</param>
	public void CopyFrom(Timeline timeline)
	{
		ClearContents();

		mStartTime = timeline.GetRangeStart();
		mEndTime = timeline.GetRangeEnd();
		mRangeMode = timeline.GetRangeMode();
		// The TimingState instance is shared with the source timeline, not copied.
		mTimingState = timeline.GetState();
		foreach (var l in timeline.mSelectedTimeList)
		{
			mSelectedTimeList.Add(l);
		}

		// Events.
		for (int i = 0; i < timeline.GetClips().Count; i++)
		{
			// Null slots are reserved first so each copied clip can be placed at the same flat
			// index as its original, which keeps flat-index keys valid in the clone.
			mEvents.Add(null);
		}

		// Exists for a while to copy line information.
		for (int i = 0; i < timeline.GetTracks().Count; i++)
		{
			EventTrack OrigLine = timeline.GetTracks()[i];
			EventTrack Line = OrigLine.Duplicate();

			mLines.Add(Line);
			Line.SetOwner(this);

			// Deep event copy.
			for (int e = 0; e < OrigLine.GetEvents().Count; e++)
			{
				TimelineEvent olev = OrigLine.GetEvents()[e];
				// This relies on Duplicate producing clips in the same order as the original
				// track.
				TimelineEvent lev = Line.GetEvents()[e];

				int old_index = timeline.GetClips().IndexOf(olev);
				// If an original clip is not in its timeline's flat list, IndexOf returns -1 and
				// this assignment throws.
				mEvents[old_index] = lev;
			}
		}
	}

	/// <summary>
	/// Clear.
	/// </summary>
	public void ClearContents()
	{
		for (int i = 0; i < mLines.Count; i++)
		{
			EventTrack Line = mLines[i];
			// Tracks are reset before the lists are cleared; markers and the source are not
			// touched here.
			Line.Reset();
		}

		mLines.Clear();
		mEvents.Clear();

		mTimingState.Reset();

		mStartTime = 0;
		mEndTime = 0;
		mRangeMode = default;
	}

	/// <summary>
	/// Add an event.
	/// </summary>
	/// <param name="effect">The effect of the event.</param>
	/// <param name="line_index">Line index in which to insert the event.</param>
	/// <param name="time">Position of the event on the timeline.</param>
	/// <param name="duration">Event length.</param>
	public TimelineEvent AddClip(Effect effect, int line_index, long time, long duration)
	{
		TimelineEvent Event = InternalAddEvent(effect, mEvents.Count, line_index, time, duration);
		return Event;
	}

	/// <summary>
	/// Add multiple events.
	/// </summary>
	/// <param name="effects">Effect list.</param>
	/// <param name="line_indexes">Line index list to insert.</param>
	/// <param name="times">List of timeline positions for each effect.</param>
	/// <param name="durations">Event length list.</param>
	public void AddClips(List<Effect> effects, List<int> line_indexes, List<long> times, List<long> durations)
	{
		for (int i = 0; i < effects.Count; i++)
		{
			Effect Effect = effects[i];
			int line_index = line_indexes[i];
			long time = times[i];
			long duration = durations[i];

			// Clips are appended to the flat list; only their track position follows time order.
			// All four lists must be at least effects.Count long.
			InternalAddEvent(Effect, mEvents.Count, line_index, time, duration);
		}
	}

	/// <summary>
	/// Add multiple events at given positions of the event list, in ascending order of those positions.
	/// </summary>
	/// <param name="effects">Effect list.</param>
	/// <param name="event_indexes">List of positions in the event list.</param>
	/// <param name="line_indexes">Line index list to insert.</param>
	/// <param name="times">List of timeline positions for each effect.</param>
	/// <param name="durations">Event length list.</param>
	public void AddClipsOrdered(List<Effect> effects, List<int> event_indexes, List<int> line_indexes, List<long> times, List<long> durations)
	{
		List<int> sorted_idx_list = new List<int>();
		// This is a selection sort over positions: it is quadratic, and equal positions keep their
		// input order.
		while (sorted_idx_list.Count != event_indexes.Count)
		{
			// Check the minimum value.
			int current_idx = int.MaxValue;
			int current_val = int.MaxValue;
			for (int i = 0; i < event_indexes.Count; i++)
			{
				// Skip already populated values.
				if (sorted_idx_list.Contains(i))
					continue;

				int val = event_indexes[i];
				if (val < current_val)
				{
					current_idx = i;
					current_val = val;
				}
			}

			sorted_idx_list.Add(current_idx);
		}

		for (int sub_index = 0; sub_index < sorted_idx_list.Count; sub_index++)
		{
			int i = sorted_idx_list[sub_index];

			Effect Effect = effects[i];
			int event_index = event_indexes[i];
			int line_index = line_indexes[i];
			long time = times[i];
			long duration = durations[i];

			// Inserting in ascending flat-index order makes each index refer to the final list.
			// For example, indexes 2 and 0 are applied as 0, then 2.
			InternalAddEvent(Effect, event_index, line_index, time, duration);
		}
	}

	/// <summary>
	/// Delete an event.
	/// </summary>
	/// <param name="effect">Effects to remove.</param>
	/// <param name="is_dispose">Dispose the effect object. If this parameter is set to false, the effect is detached from the event.</param>
	public void RemoveEffect(Effect effect, bool is_dispose)
	{
		InternalDeleteEvent(effect, is_dispose);
	}

	/// <summary>
	/// Delete multiple events.
	/// </summary>
	/// <param name="effects">Effect list.</param>
	/// <param name="is_dispose">Dispose the effect object. If this parameter is set to false, the effect is detached from the event.</param>
	public void RemoveEffects(List<Effect> effects, bool is_dispose)
	{
		foreach (var e in effects)
		{
			InternalDeleteEvent(e, is_dispose);
		}
	}

	/// <summary>
	/// Retrieve the position of the event in the event list.
	/// </summary>
	/// <param name="line_index">Line index in which to insert the event.</param>
	/// <param name="time">Position of the event on the timeline.</param>
	public int GetInsertIndex(int line_index, long time)
	{
		while (mLines.Count <= line_index)
		{
			// Create a new add line if it doesn't exist.
			EventTrack Line = new EventTrack();
			Line.SetOwner(this);
			mLines.Add(Line);
		}

		EventTrack line = mLines[line_index];

		int add_position = 0;
		// The result counts the clips on every earlier track plus the clips on this track that
		// start before time. This matches the flat order only if mEvents is kept grouped by track.
		for (int i = 0; i < line_index; i++)
			add_position += mLines[i].GetEvents().Count;

		var Events = line.GetEvents();
		foreach (var e in Events)
		{
			// With <=, a new clip goes before any clip with the same Time, unlike
			// ReinsertClipByTime.
			if (time <= e.Time)
				break;

			add_position++;
		}

		return add_position;
	}

	/// <summary>
	/// Get the event list positions of events appended at the end.
	/// </summary>
	/// <param name="inout_parameter">The parameters to place.</param>
	/// <param name="position_referense">Time positions.</param>
	/// <returns>Event list positions.</returns>
	public List<int> GetAppendedIndices(List<int> inout_parameter, List<long> position_referense)
	{
		List<int> res = new List<int>();
		for (int i = 0; i < inout_parameter.Count; i++)
		{
			int idx = mEvents.Count + i; // It is always positioned behind.
			res.Add(idx);
		}

		return res;
	}

	/// <summary>
	/// Get the event list positions of events already inserted at the end.
	/// </summary>
	/// <param name="inout_parameter">The parameters to place.</param>
	/// <param name="position_referense">Time positions.</param>
	/// <param name="result_pos">The positions specified in the result.</param>
	/// <returns>Event list positions.</returns>
	public List<int> GetInsertedIndices(List<int> inout_parameter, List<long> position_referense, List<int> result_pos)
	{
		List<int> res = new List<int>();
		for (int i = 0; i < inout_parameter.Count; i++)
		{
			// This assumes the last result_pos.Count entries of mEvents are the clips just
			// appended.
			int idx = mEvents.Count - result_pos.Count + i;
			res.Add(idx);
		}

		return res;
	}

	/// <summary>
	/// Internal methods that add an event.
	/// Add to the Events list.
	/// </summary>
	/// <param name="effect">The effect of the event.</param>
	/// <param name="index_in_all_events">Position of the Events list.</param>
	/// <param name="line_index">Line index in which to insert the event.</param>
	/// <param name="time">Position of the event on the timeline.</param>
	/// <param name="duration">Event length.</param>
	private TimelineEvent InternalAddEvent(Effect effect, int index_in_all_events, int line_index, long time, long duration)
	{
		// Create the line if it does not exist.
		while (mLines.Count <= line_index)
		{
			EventTrack newLine = new EventTrack();
			newLine.SetOwner(this);
			mLines.Add(newLine);
		}

		EventTrack Line = mLines[line_index];

		// Position of the event in the line.
		int line_pos = 0;

		// Search for the position where the event can be inserted into the line.
		var Events = Line.GetEvents();
		foreach (var MiEvent in Events)
		{
			// A new clip is placed before existing clips with an equal start time.
			if (time <= MiEvent.Time)
				break;

			line_pos++;
		}

		TimelineEvent NewEvent = new TimelineEvent(effect, time, duration);
		NewEvent.Line = Line;

		// Add to the line.
		Line.GetEvents().Insert(line_pos, NewEvent);

		mEvents.Insert(index_in_all_events, NewEvent);

		return NewEvent;
	}

	/// <summary>
	/// Delete an event.
	/// </summary>
	/// <param name="effect">Effect to delete.</param>
	/// <param name="is_dispose">Dispose the effect object. If this parameter is set to false, the effect is detached from the event.</param>
	private void InternalDeleteEvent(Effect effect, bool is_dispose)
	{
		bool IsExist = false;
		for (int j = 0; j < mLines.Count; j++)
		{
			EventTrack Line = mLines[j];

			int i;
			for (i = 0; i < Line.GetEvents().Count; i++)
			{
				TimelineEvent MiEvent = Line.GetEvents()[i];
				if (MiEvent.Effect == effect)
				{
					Line.GetEvents().RemoveAt(i);
					mEvents.Remove(MiEvent);

					// Remove reference to effects.
					if (!is_dispose)
					{
						// The effect is detached before Dispose, so disposing the clip leaves the
						// effect alive for reuse.
						MiEvent.Effect.ParentEvent = null;
						MiEvent.Effect = null;
					}

					MiEvent.Dispose();
					IsExist = true;

					break;
				}
			}

			// Only the first clip holding the effect is removed; a missing effect does nothing.
			if (IsExist)
				break;
		}
	}

	/// <summary>
	/// Add a marker to the timeline.
	/// </summary>
	/// <param name="time">The position in which to add the marker on the timeline.</param>
	public void AddMarker(long time)
	{
		mSelectedTimeList.Add(time);
	}

	/// <summary>
	/// Set the marker at the specified index on the timeline.
	/// </summary>
	/// <param name="idx">Marker index.</param>
	/// <param name="time">The position in which to set the marker on the timeline.</param>
	public void SetMarker(int idx, long time)
	{
		mSelectedTimeList[idx] = time;
	}

	/// <summary>
	/// Replace the marker at the specified index on the timeline.
	/// </summary>
	/// <param name="idx">Marker index.</param>
	/// <param name="time">The position in which to set the marker on the timeline.</param>
	public void ReplaceMarker(int idx, long time)
	{
		mSelectedTimeList[idx] = time;
	}

	/// <summary>
	/// Remove the marker at the specified index.
	/// </summary>
	/// <param name="idx">Marker index.</param>
	public void RemoveMarker(int idx)
	{
		mSelectedTimeList.RemoveAt(idx);
	}

	/// <summary>
	/// Retrieve the source item.
	/// </summary>
	public SceneItem GetSource()
	{
		return mSource;
	}

	/// <summary>
	/// Get the owning show.
	/// </summary>
	public Show GetShow()
	{
		return mShow;
	}

	/// <summary>
	/// Check whether a line of this timeline holds the effect.
	/// </summary>
	/// <param name="ev">Effect object.</param>
	public bool ContainsEffect(Effect ev)
	{
		foreach (var l in mLines)
		{
			if (l.ContainsEffect(ev))
				return true;
		}

		return false;
	}

	/// <summary>
	/// Checks if the specified event is contained in any line.
	/// </summary>
	/// <param name="lineidx">Line index.</param>
	/// <param name="startidx">Start index.</param>
	/// <param name="ev">Event to look for.</param>
	/// <returns>Returns true if the event is found.</returns>
	public bool ContainsClip(int lineidx, int startidx, TimelineEvent ev)
	{
		// lineidx and startidx are not used: every track is searched from the start.
		for (int i = 0; i < mLines.Count; i++)
		{
			List<TimelineEvent> evlist = mLines[i].GetEvents();
			for (int j = 0; j < evlist.Count; j++)
			{
				if (evlist[j] == ev)
					return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Get the event of every line at a specific position, null for lines without one.
	/// </summary>
	/// <param name="eventlist">Output destination event list.</param>
	/// <param name="pos">Timeline position.</param>
	public void CollectClipsAtTime(List<TimelineEvent> eventlist, long pos)
	{
		foreach (EventTrack l in mLines)
		{
			List<TimelineEvent> evlist = l.GetEvents();
			TimelineEvent target = null;
			foreach (TimelineEvent e in evlist)
			{
				// This uses a half-open span, so a time equal to a clip's end matches no clip.
				if (e.Time <= pos && pos < e.Time + e.Duration)
				{
					target = e;
					break;
				}
			}

			// One entry is added per track, null when no clip is found, so output index i lines up
			// with track i.
			eventlist.Add(target);
		}
	}

	/// <summary>
	/// Get an event at a specific position in a specific row.
	/// </summary>
	/// <param name="line_index">Line index to retrieve from.</param>
	/// <param name="time">Time to retrieve.</param>
	public TimelineEvent GetClipAt(int line_index, long time)
	{
		if (line_index < 0 || mLines.Count <= line_index)
			return null;

		EventTrack Line = mLines[line_index];

		var Events = Line.GetEvents();
		foreach (var ev in Events)
		{
			if (ev.Time <= time && time < ev.Time + ev.Duration)
				return ev;
		}

		return null;
	}

	/// <summary>
	/// Fetches a reference to an event existing on the timeline.
	/// </summary>
	/// <param name="line">Line index to retrieve from.</param>
	/// <param name="index">The index of the event in the line.</param>
	/// <returns>Event reference.</returns>
	public TimelineEvent GetClipByIndex(int line, int index)
	{
		if (line < 0 || mLines.Count <= line)
			return null;

		EventTrack line_tl = mLines[line];
		if (index < 0 || line_tl.GetEvents().Count <= index)
			return null;

		return line_tl.GetEvents()[index];
	}

	/// <summary>
	/// Get the timeline for the specified show selection.
	/// </summary>
	/// <param name="s">Show selection.</param>
	public static Timeline GetTimelineOf(ShowSelection s)
	{
		Workspace2 Workspace = ApplicationController.GetInstance().Context.Workspace;
		// -1 is checked before the range test, even though the range test would reject it as well.
		if (s.showIndex == -1)
			return null;

		if (s.showIndex < 0 || Workspace.WEShows.Shows.Count <= s.showIndex)
			return null;

		Show ShowObject = Workspace.WEShows.Shows[s.showIndex];
		Timeline Timeline = ShowObject.Timeline;

		return Timeline;
	}

	/// <summary>
	/// Get the event for the specified index. Returns null if it does not exist.
	/// </summary>
	/// <param name="s">Show selection.</param>
	/// <param name="event_index">Event index.</param>
	public static TimelineEvent GetClipFromSelection(ShowSelection s, int event_index)
	{
		Timeline timeline = GetTimelineOf(s);
		if (timeline == null)
			return null;
		if (event_index < 0 || timeline.GetClips().Count <= event_index)
			return null;

		return timeline.GetClips()[event_index];
	}

	/// <summary>
	/// Get the event for the specified index. Returns null if it does not exist.
	/// </summary>
	/// <param name="timeline">Timeline.</param>
	/// <param name="event_index">Event index.</param>
	public static TimelineEvent GetClipOf(Timeline timeline, int event_index)
	{
		if (event_index < 0 || timeline.GetClips().Count <= event_index)
			return null;

		return timeline.GetClips()[event_index];
	}

	/// <summary>
	/// Get the event for the specified key. Returns null if it does not exist.
	/// </summary>
	/// <param name="key">Key of the event.</param>
	public static TimelineEvent ResolveClip(SlotKey key)
	{
		Timeline timeline = GetTimelineOf(key.Kind);
		if (timeline == null)
			return null;
		return GetClipOf(timeline, key.Index);
	}

	/// <summary>
	/// Get the channel for the specified location. Returns null if the event does not exist.
	/// </summary>
	/// <param name="locator">Location of the channel.</param>
	public static TimeGraphChannel GetEffectOfClip(ShowLocator locator)
	{
		TimelineEvent evobj = ResolveClip(locator.timeline);
		if (evobj == null)
			return null;
		return evobj.Effect.GetChannel(locator.position);
	}

	/// <summary>
	/// Get the show selection for the specified timeline.
	/// </summary>
	public static bool TryGetSelection(out ShowSelection s, Timeline tl)
	{
		if (tl == null)
		{
			s = ShowSelection.Empty;
			return false;
		}

		s = new ShowSelection();
		Workspace2 Workspace = ApplicationController.GetInstance().Context.Workspace;
		Timeline WorkspaceTimeline = tl;
		Show sh = WorkspaceTimeline.GetShow();
		if (sh != null)
		{
			s.showIndex = Workspace.WEShows.IndexOf(sh);
			// A show's selection names no bank scene (its other copy calls the scene address
			// selection).
			s.sceneAddress.SceneIndex = -1;
			s.sceneAddress.BankIndex = -1;

			return true;
		}

		return false;
	}

	/// <summary>
	/// Get the index of the specified event in its timeline.
	/// </summary>
	public static bool TryGetClipIndex(out int index, TimelineEvent ev)
	{
		if (ev == null)
		{
			index = -1;
			return false;
		}

		Timeline s = ev.Timeline;
		// A clip missing from the flat list still returns true, with an index of -1.
		index = s.GetClips().IndexOf(ev);

		return true;
	}

	/// <summary>
	/// Get the key of the specified event.
	/// </summary>
	/// <param name="index">Key of the event.</param>
	/// <param name="ev">The event on the timeline.</param>
	public static bool TryGetClipPosition(out SlotKey index, TimelineEvent ev)
	{
		TimelineEvent wk_ev = ev;
		if (wk_ev == null)
		{
			index = SlotKey.Empty;
			return false;
		}

		index = new SlotKey();
		if (TryGetSelection(out index.Kind, ev.Timeline))
		{
			return TryGetClipIndex(out index.Index, ev);
		}
		else
		{
			index = SlotKey.Empty;
			return false;
		}
	}

	/// <summary>
	/// Get the location of the specified channel.
	/// </summary>
	/// <param name="index">Channel location.</param>
	/// <param name="ev">Channel.</param>
	public static bool TryGetEffectPosition(out ShowLocator index, TimeGraphChannel ev)
	{
		if (ev == null)
		{
			index = ShowLocator.Empty;
			return false;
		}

		index = new ShowLocator();
		Effect eff = ev.Effect;
		if (!TryGetClipPosition(out index.timeline, eff.ParentEvent))
		{
			index = ShowLocator.Empty;
			return false;
		}

		index.position = eff.GetChannelIndex(ev);

		// A channel that the effect does not report gives -1 and a false result, though
		// index.timeline stays filled in.
		return !(index.position == -1);
	}

	#endregion

	#region Other names

	// Names the program's commands and views use for the members above.
	public static Timeline izk(ShowSelection s) => GetTimelineOf(s);
	public static Timeline FromSelection(ShowSelection s) => GetTimelineOf(s);
	public static Timeline GetBySelection(ShowSelection s) => GetTimelineOf(s);
	public static Timeline GetObject(ShowSelection s) => GetTimelineOf(s);
	public static Timeline GetInstance(ShowSelection s) => GetTimelineOf(s);
	public static Timeline GetWebEffectTimelineViewModelByState(ShowSelection s) => GetTimelineOf(s);
	public static TimelineEvent izl(ShowSelection s, int event_index) => GetClipFromSelection(s, event_index);
	public static TimelineEvent izl(Timeline timeline, int event_index) => GetClipOf(timeline, event_index);
	public static TimelineEvent GetEvent(ShowSelection s, int event_index) => GetClipFromSelection(s, event_index);
	public static TimelineEvent GetEvent(Timeline timeline, int event_index) => GetClipOf(timeline, event_index);
	public static TimelineEvent GetEventByAddress(ShowSelection s, int event_index) => GetClipFromSelection(s, event_index);
	public static TimelineEvent GetElement(Timeline timeline, int event_index) => GetClipOf(timeline, event_index);
	public static TimelineEvent GetEventByIndex(Timeline timeline, int event_index) => GetClipOf(timeline, event_index);
	public static TimeGraphChannel GetGraph(ShowLocator locator) => GetEffectOfClip(locator);
	public static bool izn(out ShowSelection s, Timeline tl) => TryGetSelection(out s, tl);
	public static bool TryGetShowSelection(out ShowSelection s, Timeline tl) => TryGetSelection(out s, tl);
	public static bool GetSelection(out ShowSelection s, Timeline tl) => TryGetSelection(out s, tl);
	public static bool SetValue(out ShowSelection s, Timeline tl) => TryGetSelection(out s, tl);
	public static bool TryGetResource(out ShowSelection s, Timeline tl) => TryGetSelection(out s, tl);
	public static bool izo(out int index, TimelineEvent ev) => TryGetClipIndex(out index, ev);
	public static bool GetEffectIndex(out int index, TimelineEvent ev) => TryGetClipIndex(out index, ev);
	public static bool GetEventIndex(out int index, TimelineEvent ev) => TryGetClipIndex(out index, ev);
	public long ixc() => GetRangeStart();
	public void ixd(long starttime) => SetRangeStart(starttime);
	public long ixe() => GetRangeEnd();
	public void ixf(long endtime) => SetRangeEnd(endtime);
	public List<EventTrack> ixg() => GetTracks();
	public List<EventTrack> GetLines() => GetTracks();
	public List<EventTrack> Tracks => GetTracks();
	public TimingState ixj() => GetState();
	public TimingState GetTimeRangeOrig() => GetState();
	public List<TimelineEvent> GetEvents() => GetClips();
	public List<TimelineEvent> EnumerateEffects() => GetClips();
	public void iyf(TimelineEvent event_obj, int line_new_index_diff) => MoveClip(event_obj, line_new_index_diff);
	public void MoveElement(TimelineEvent event_obj, int line_new_index_diff) => MoveClip(event_obj, line_new_index_diff);
	public bool iyf(int index, int new_index) => MoveTrack(index, new_index);
	public bool AddNewLine(int index) => InsertTrack(index);
	public bool RemoveLine(int index) => RemoveTrack(index);
	public Show Show => GetShow();
	public long GetPreviewBegin() => GetRangeStart();
	public void SetPreviewBegin(long starttime) => SetRangeStart(starttime);
	public long GetPreviewEnd() => GetRangeEnd();
	public void SetPreviewEnd(long endtime) => SetRangeEnd(endtime);
	public IntervalMode GetIntervalType() => GetRangeMode();
	public void SetIntervalType(IntervalMode rangeMode) => SetRangeMode(rangeMode);
	public TimingState GetControlConfig() => GetState();
	public bool DeleteLine(int index) => RemoveTrack(index);
	public bool InsertLine(int index) => InsertTrack(index);
	public List<TimelineEvent> GetAllEvents() => GetClips();
	public long CurrentTimeInTicks => GetState().LastTicks;

	// The music's start offset, which the shows dock resets before a show plays from its current
	// position (written by area start).
	public long AudioStartTicks { get; set; }
	public void SetTimeToUpdate(long starttime) => SetRangeStart(starttime);
	public void SetUpdateLink(long endtime) => SetRangeEnd(endtime);
	public TimingState GetTimeSettings() => GetState();
	public TimingState GetTimelineProperties() => GetState();
	public List<TimelineEvent> GetKeyframesEnum() => GetClips();
	public long GetStartTime() => GetStart();
	public long GetDuration() => GetEnd();
	// After events move, the range end is set to the latest clip end (MoveEffect, MoveElementsAction).
	public long GetUpdateIndex() => GetLatestClipEnd();
	public long ixl() => GetLatestClipEnd();
	public void Clear() => ClearContents();
	public void Render(ref List<ExtensionBase> dat, RenderState2 data) => ApplyEffects(ref dat, data);
	public void MakeEffectRenderSources(ref List<ExtensionBase> dat, RenderState2 data) => ApplyEffects(ref dat, data);
	public Show GetSelectedPreview() => GetShow();
	public Show GetScenePreview() => GetShow();
	// A show's preview draws its synchronizer with the timeline's view state (GetAppState), and a
	// loaded show recalculates the range end from the tracks just added (GetSelectedLine, then
	// RepairSelectedLine), as its other copy (Show.cs) does with GetState, GetEnd and SetRangeEnd.
	public TimingState GetAppState() => GetState();
	// A paused show resumes from the offset it reached (StopShowCommand; its other copy sets the
	// range start).
	public void SetPause(long offset) => SetRangeStart(offset);
	public long GetSelectedLine() => GetEnd();
	public void RepairSelectedLine(long end) => SetRangeEnd(end);
	// The automatic interval spans the clips (SetTimelineIntervalAction): 0 to the latest clip end.
	public long GetRenderingTime() => GetLatestClipEnd();
	// A show's timeline keeps at least this many tracks (as FixWorkspaceStrips adds them).
	public static int GetTracksCount() => GetMajorVersion();
	public void CollectRules(ref List<ExtensionBase> dat, RenderState2 data) => ApplyEffects(ref dat, data);
	public void UpdateAnimation(ref List<ExtensionBase> dat, RenderState2 data) => ApplyEffects(ref dat, data);
	public void SetOwner(Show show) => AttachShow(show);
	public void Assign(Timeline timeline) => CopyFrom(timeline);
	public void AddLine(EventTrack line) => AddTrack(line);
	public List<EventTrack> GetRows() => GetTracks();
	public bool ExtendByOneRow() => AppendTrack();
	public Show GetPreview() => GetShow();
	public void AddTimelines(List<Effect> effects, List<int> event_indexes, List<int> line_indexes, List<long> times, List<long> durations) => AddClipsOrdered(effects, event_indexes, line_indexes, times, durations);
	public void RemoveTimelines(List<Effect> effects, bool is_dispose) => RemoveEffects(effects, is_dispose);

	#endregion
}

/// <summary>
/// A track the render pass visits (Timeline.GetLineInfoList): its index and whether the track is
/// enabled; an entry that names no track (a negative index) is terminal and ends the pass.
/// </summary>
public sealed class ActiveClip
{
	public ActiveClip(int lineIndex, bool isEnabled)
	{
		LineIndex = lineIndex;
		IsEnabled = isEnabled;
	}

	public int LineIndex { get; }

	public bool IsEnabled { get; }

	public bool IsTerminal => LineIndex < 0;
}
