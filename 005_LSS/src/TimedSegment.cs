/*
 * Abstract base for a segment placed on a timeline by start and length, both -1 when reset.
 * Subclasses describe, clone and apply themselves to a rule list. GetProgress maps the clip's
 * start time to a fraction of the segment between 0 and 1.
 */
using System.Collections.Generic;

public abstract class TimedSegment
{
    protected long Start;
    protected long Length;

    public abstract string GetDescription();

    public abstract TimedSegment Clone();

    public abstract void Apply(ref List<RuleBase> rules, List<ScenePlaybackState> states, ClipState clipState);

    public long GetStart()
    {
        return Start;
    }

    public virtual long GetLength()
    {
        return Length;
    }

    protected void ResetRange()
    {
        Start = -1;
        Length = -1;
    }

    protected virtual void SetRange(long start, long length)
    {
        Start = start;
        Length = length;
    }

    protected virtual void ResetBounds()
    {
        Start = -1;
        Length = -1;
    }

    public virtual void CopyStartFrom(TimedSegment other)
    {
        Start = other.Start;
    }

    public virtual void SetStart(long start)
    {
        Start = start;
    }

    protected virtual double GetProgress(List<ScenePlaybackState> states, ClipState clipState)
    {
        // Uses GetLength, so an override changes progress too. For example, start 1000, length 500
        // and time 1250 give 0.5. A zero length never divides, since every time falls into one of
        // the first two cases.
        long length = GetLength();
        long time = clipState.startTimeMs;
        double progress;
        if (time <= Start)
            progress = 0d;
        else if (Start + length <= time)
            progress = 1d;
        else
            progress = (double)(time - Start) / length;
        return progress;
    }
}
