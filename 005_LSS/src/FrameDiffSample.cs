/// <summary>
/// Start and End are not checked for order here.
/// </summary>
public sealed class FrameDiffSample
{
    public long Start;

    public long End;
}
