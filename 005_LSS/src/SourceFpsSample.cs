/// <summary>
/// Mutable record that pairs a timestamp with a double value.
/// </summary>
public sealed class SourceFpsSample
{
    public long Timestamp;

    public double Value;

    // PerformanceMonitor reads and writes the sample as its time in ms and its fps.
    public long TimestampMs { get => Timestamp; set => Timestamp = value; }

    public double Fps { get => Value; set => Value = value; }
}
