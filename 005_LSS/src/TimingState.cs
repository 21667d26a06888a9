/*
 * Holds four public timing counters and exposes each one under many alias properties that read and
 * write the same field. FrameTimingState is a project-wide alias for this class. It is a reference
 * type, so every holder of an instance sees the writes of every other holder.
 */
global using FrameTimingState = TimingState;
#region TimingState

public sealed class TimingState
{
    public long TotalTicks;

    public long LastTicks;

    public int Count;

    public int Capacity;

    /// <summary>
    /// Capacity starts at 20 rather than 0, so a new view begins at 20 time units per pixel.
    /// </summary>
    public TimingState()
    {
        TotalTicks = 0;
        LastTicks = 0;
        Count = 0;
        Capacity = 20;
    }

    /// <summary>
    /// Reset restores exactly the values the constructor sets, including Capacity 20.
    /// </summary>
    public void Reset()
    {
        TotalTicks = 0;
        LastTicks = 0;
        Count = 0;
        Capacity = 20;
    }

    // Names the timeline views and tools use for the four counters (Timeline.GetState()):
    // TotalTicks is the time at the view's left edge, LastTicks the current (play/highlight)
    // time, Count the view's top offset in pixels, Capacity the time one pixel spans.
    public long ViewPosition { get => TotalTicks; set => TotalTicks = value; }
    /// <summary>
    /// These seven properties, ViewPosition through StartInt, all store into TotalTicks. Setting
    /// ScrollOffsetX = 500 also makes StartTime and X read 500.
    /// </summary>
    public long StartPosition { get => TotalTicks; set => TotalTicks = value; }
    public long StartTime { get => TotalTicks; set => TotalTicks = value; }
    public long X { get => TotalTicks; set => TotalTicks = value; }
    public long XTime { get => TotalTicks; set => TotalTicks = value; }
    public long ScrollOffsetX { get => TotalTicks; set => TotalTicks = value; }
    public long StartInt { get => TotalTicks; set => TotalTicks = value; }
    /// <summary>
    /// The thirteen properties from CurrentTime through StopDisplay all share LastTicks, so writing
    /// any one of them changes every other one.
    /// </summary>
    public long CurrentTime { get => LastTicks; set => LastTicks = value; }
    public long kgv { get => LastTicks; set => LastTicks = value; }
    public long EstimationTime { get => LastTicks; set => LastTicks = value; }
    public long NewDefaultTime { get => LastTicks; set => LastTicks = value; }
    public long TimelineSpeed { get => LastTicks; set => LastTicks = value; }
    public long HighlightTime { get => LastTicks; set => LastTicks = value; }
    public long Position { get => LastTicks; set => LastTicks = value; }
    public long TimePosition { get => LastTicks; set => LastTicks = value; }
    public long CountdownAtStart { get => LastTicks; set => LastTicks = value; }
    public long PlaybackPositionTime { get => LastTicks; set => LastTicks = value; }
    public long PreviewSamplePosMS { get => LastTicks; set => LastTicks = value; }
    public long TimeMarker { get => LastTicks; set => LastTicks = value; }
    public long StopDisplay { get => LastTicks; set => LastTicks = value; }
    /// <summary>
    /// The six Y-offset properties share Count. Setting ViewTop = 12 makes Line and ScrollOffsetY
    /// read 12 as well.
    /// </summary>
    public int ViewPositionY { get => Count; set => Count = value; }
    public int ViewTop { get => Count; set => Count = value; }
    public int Line { get => Count; set => Count = value; }
    public int StartYOffset { get => Count; set => Count = value; }
    public int LinePositionY { get => Count; set => Count = value; }
    public int ScrollOffsetY { get => Count; set => Count = value; }
    /// <summary>
    /// The ten properties from ViewScale through SelectedTimeLineFlatDuration share Capacity.
    /// Setting Duration = 40 also changes MsPerPixel and ZoomTime to 40.
    /// </summary>
    public int ViewScale { get => Capacity; set => Capacity = value; }
    public int Duration { get => Capacity; set => Capacity = value; }
    public int TimeScale { get => Capacity; set => Capacity = value; }
    public int ZoomTime { get => Capacity; set => Capacity = value; }
    public int Resolution { get => Capacity; set => Capacity = value; }
    public int TimePixelConstraint { get => Capacity; set => Capacity = value; }
    public int MsPerPixel { get => Capacity; set => Capacity = value; }
    public int Ratio { get => Capacity; set => Capacity = value; }
    public int Delta { get => Capacity; set => Capacity = value; }
    public int SelectedTimeLineFlatDuration { get => Capacity; set => Capacity = value; }
}
#endregion
