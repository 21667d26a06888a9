/// <summary>
/// Labelled span. Offset and Length are not checked for sign.
/// </summary>
public sealed class TimedSample
{
    public string Label;

    public long Offset;

    public long Length;

    // Names PerformanceMonitor uses: the series key, the sample's time and the measured span.
    public string Key { get => Label; set => Label = value; }
    public long TimestampMs { get => Offset; set => Offset = value; }
    public long ElapsedUs { get => Length; set => Length = value; }
}
