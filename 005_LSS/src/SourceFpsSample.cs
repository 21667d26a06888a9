/// <summary>
/// Mutable record that pairs a timestamp with a double value.
/// </summary>
public sealed class SourceFpsSample
{
    public long Timestamp;

    public double Value;
}
