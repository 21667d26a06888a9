/*
 * Abstract base for an item active over a time range, holding a start time and duration where -1
 * means unset. GetProgress maps a RenderState2's StartTime onto 0..1 across that range, using the
 * overridable GetDuration.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

#nullable enable

public abstract class TimedSegment
{
	protected long startTime;
	protected long duration;

	public abstract string GetLabel();
	public abstract TimedSegment Clone();
	public abstract void Collect(ref List<ExtensionBase> result,
		List<AnimationTimer> actions, RenderState2 time);

	public long GetStartTime() => startTime;
	public virtual long GetDuration() => duration;
	protected void ResetRange()
	{
		startTime = -1; duration = -1;
	}
	protected virtual void SetRange(long time, long duration)
	{
		startTime = time;
		this.duration = duration;
	}
	protected virtual void ClearRange()
	{
		startTime = -1; duration = -1;
	}
	public virtual void CopyStartFrom(TimedSegment func)
	{
		startTime = func.startTime;
	}
	public virtual void SetStartTime(long time)
	{
		startTime = time;
	}
	protected virtual double GetProgress(List<AnimationTimer> actions, RenderState2 time)
	{
		var fullTime = GetDuration();
		double result;
		// The start test comes first, so a zero or negative duration gives 0 up to startTime and 1
		// after it and is never divided by. Example: start 1000, duration 500 and time 1250 give
		// 0.5.
		if (time.StartTime <= startTime)
			result = 0.0;
		else if (startTime + fullTime <= time.StartTime)
			result = 1;
		else
			result = (time.StartTime - startTime) / (double)fullTime;

		return result;
	}
}
