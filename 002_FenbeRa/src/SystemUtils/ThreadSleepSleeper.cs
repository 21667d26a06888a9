using System;
using System.Threading;

namespace FenbeRa.SystemUtils;

/// <summary>
/// The sleeper every OS can use: Thread.Sleep for the requested time, so it wakes no earlier
/// than asked but as late as the scheduler's tick.
/// </summary>
internal sealed class ThreadSleepSleeper : IPreciseSleeper
{
    public void Sleep(double milliseconds)
    {
        if (milliseconds <= 0)
        {
            return;
        }

        Thread.Sleep(TimeSpan.FromMilliseconds(milliseconds));
    }

    public string GetName()
    {
        return "Thread.Sleep";
    }

    public void Dispose()
    {
    }
}
