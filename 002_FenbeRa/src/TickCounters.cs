/// <summary>
/// Holds start, end and elapsed tick values and a sample count behind plain get/set pairs, with no
/// logic linking them.
/// </summary>
internal sealed class TickCounters
{
    private long startTicks;
    private long endTicks;
    /// <summary>
    /// Set independently, not computed here from the start and end ticks.
    /// </summary>
    private long elapsedTicks;
    private uint sampleCount;
    public long GetStartTicks() { return startTicks; }
    public void SetStartTicks(long value) { startTicks = value; }

    public long GetEndTicks() { return endTicks; }
    public void SetEndTicks(long value) { endTicks = value; }

    public long GetElapsedTicks() { return elapsedTicks; }
    public void SetElapsedTicks(long value) { elapsedTicks = value; }

    public uint GetSampleCount() { return sampleCount; }
    public void SetSampleCount(uint value) { sampleCount = value; }

}
