/// <summary>
/// Mutable record that pairs a tick count with a double weight.
/// </summary>
public sealed class RawSourceFpsSample
{
    public long Ticks;

    public double Weight;

    // PerformanceMonitor reads and writes the sample as its time in ms and its fps.
    public long TimestampMs { get => Ticks; set => Ticks = value; }

    public double Fps { get => Weight; set => Weight = value; }
}
