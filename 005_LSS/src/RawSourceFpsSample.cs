/// <summary>
/// Mutable record that pairs a tick count with a double weight.
/// </summary>
public sealed class RawSourceFpsSample
{
    public long Ticks;

    public double Weight;
}
