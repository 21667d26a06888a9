/*
 * Mutable value type that holds a playback cursor: frame and step counters, current, start and end
 * MTC times, a running flag, and a stopwatch with its elapsed ticks.
 */
using LSS.Data.Controls;
using System.Diagnostics;

#region PlaybackPosition

public struct PlaybackPosition
{
    public int Frame;

    public int Step;

    public MTCTime CurrentTime;

    public MTCTime StartTime;

    public MTCTime EndTime;

    public bool IsRunning;

    public Stopwatch Stopwatch;

    public long ElapsedTicks;

    /// <summary>
    /// Only `new PlaybackPosition()` runs this constructor, and default(PlaybackPosition) leaves
    /// Stopwatch null. Copies of the struct share one Stopwatch instance.
    /// </summary>
    public PlaybackPosition()
    {
        Frame = 0;
        Step = 0;
        CurrentTime = new MTCTime(0,0,0,0);
        StartTime = new MTCTime(0, 0, 0, 0);
        EndTime = new MTCTime(0, 0, 0, 0);
        IsRunning = false;
        Stopwatch = new Stopwatch();
        ElapsedTicks = 0;

        Frame = 0;
        Step = 0;
        IsRunning = false;
        ElapsedTicks = 0;
    }
}
#endregion
