#region TimingState

/// <summary>
/// Timing counters; Reset returns every field to the same values the constructor sets, including a
/// Capacity of 20.
/// </summary>
public sealed class TimingState
{
    public long TotalTicks;

    public long LastTicks;

    public int Count;

    public int Capacity;

    public TimingState()
    {
        TotalTicks = 0;
        LastTicks = 0;
        Count = 0;
        Capacity = 20;
    }

    public void Reset()
    {
        TotalTicks = 0;
        LastTicks = 0;
        Count = 0;
        Capacity = 20;
    }
}
#endregion
