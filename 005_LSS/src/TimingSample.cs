/// <summary>
/// Holds a last time, a time difference and an fps value, and both the constructor and Reset set
/// all three to zero.
/// </summary>
public struct TimingSample
{
    private long lastTime;

    private long timeDiff;

    private float fps;

    public TimingSample()
    {
        lastTime = 0L;
        timeDiff = 0L;
        fps = 0f;
    }

    public void Reset()
    {
        lastTime = 0L;
        timeDiff = 0L;
        fps = 0f;
    }
}
