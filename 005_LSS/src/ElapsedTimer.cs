/// <summary>
/// Holds start, last and elapsed values, which the constructor and Reset both set to zero.
/// </summary>
public struct ElapsedTimer
{
    private long mStartTicks;
    private long mLastTicks;
    private float mElapsed;

    public ElapsedTimer()
    {
        mStartTicks = 0L;
        mLastTicks = 0L;
        mElapsed = 0f;
    }

    public void Reset()
    {
        mStartTicks = 0L;
        mLastTicks = 0L;
        mElapsed = 0f;
    }
}
