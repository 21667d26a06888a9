/*
 * Pausable stopwatch over DateTime.UtcNow ticks. Stop stores the elapsed ticks in pauseTime, and
 * Start moves startTime back by that amount, so time spent stopped is left out of the total.
 */
using System;

public sealed class CodeReport
{
    private long startTime;

    private long pauseTime;

    private bool running;

    public void Start()
    {
        if (!running)
        {
            startTime = GetCurrentTime() - pauseTime;
            running = true;
        }
    }

    public void Stop()
    {
        if (running)
        {
            pauseTime = GetCurrentTime() - startTime;
            running = false;
        }
    }

    public void Restart()
    {
        startTime = GetCurrentTime();
        pauseTime = 0L;
        running = true;
    }

    public long ElapsedMilliseconds()
    {
        if (!running)
        {
            // A tick is 100 ns, so there are 10,000 per millisecond. For example, stopping after a
            // 3 s run leaves 30,000,000 ticks, which gives 3000.
            return pauseTime / 10000L;
        }
        return (GetCurrentTime() - startTime) / 10000L;
    }

    // The benchmark reads a timer's time by this name (its repeat ColorMapTest.cs reads the same
    // time as GetElapsedMilliseconds).
    public long GetSavedDeltaTime() => ElapsedMilliseconds();

    private long GetCurrentTime()
    {
        return DateTime.UtcNow.Ticks;
    }
}
