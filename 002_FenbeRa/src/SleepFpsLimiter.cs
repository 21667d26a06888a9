/*
 * Limits frame rate by sleeping the calling thread for the requested wait; the class holds no
 * resources, so Dispose does nothing.
 */
using System;
using System.Threading;

#pragma warning disable IDE1006 // 命名样式
#pragma warning restore IDE1006 // 命名样式
internal sealed class SleepFpsLimiter : IFpsLimiter, IDisposable
{
    #pragma warning disable      IDE1006 // 命名样式

    public string Name
    {
        get { return "FPS 控制"; }
    }

    #pragma warning restore      IDE1006 // 命名样式

    public void Wait(double wait_time)
    {
        if (wait_time <= 0)
            return;

        // The wait is rounded up to whole milliseconds: 0.3 becomes 1 and 16.2 becomes 17.
        Int32 ms = (Int32)Math.Ceiling(wait_time);
        if (ms > 0)
            Thread.Sleep(ms);
    }

    public void Dispose()
    {
    }
}
