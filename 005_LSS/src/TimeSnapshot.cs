/// <summary>
/// Holds start, end and view times, each -1 until set, plus expanded and selected flags starting
/// false.
/// </summary>
public struct TimeSnapshot
{
    public long StartTime;

    public long EndTime;

    public long ViewStart;

    public long ViewEnd;

    public bool IsExpanded;

    public bool IsSelected;

    public TimeSnapshot()
    {
        StartTime = -1;
        EndTime = -1;
        ViewStart = -1;
        ViewEnd = -1;
        IsExpanded = false;
        IsSelected = false;
    }
}
