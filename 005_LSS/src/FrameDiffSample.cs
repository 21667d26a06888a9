/// <summary>
/// Start and End are not checked for order here.
/// </summary>
public sealed class FrameDiffSample
{
    public long Start;

    public long End;

    // PerformanceMonitor reads and writes the sample as its time in ms and its diff value.
    public long TimestampMs { get => Start; set => Start = value; }

    public long Diff { get => End; set => End = value; }
}
