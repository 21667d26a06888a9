/// <summary>
/// Labelled span. Offset and Length are not checked for sign.
/// </summary>
public sealed class TimedSample
{
    public string Label;

    public long Offset;

    public long Length;
}
