using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.InteropServices;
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

/// <summary>
/// Windows: one high-resolution waitable timer per sleeper (per thread). The constructor throws
/// when the timer cannot be created, and PreciseTiming then falls back to ThreadSleepSleeper.
/// </summary>
internal sealed class WindowsPreciseSleeper : IPreciseSleeper
{
    private const uint CREATE_WAITABLE_TIMER_HIGH_RESOLUTION = 0x00000002;
    private const uint TIMER_ALL_ACCESS = 0x1F0003;
    private const uint INFINITE = 0xFFFFFFFF;

    private IntPtr timer;

    public WindowsPreciseSleeper()
    {
        timer = CreateWaitableTimerExW(IntPtr.Zero, null, CREATE_WAITABLE_TIMER_HIGH_RESOLUTION, TIMER_ALL_ACCESS);
        if (timer == IntPtr.Zero)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }

    public void Sleep(double milliseconds)
    {
        if (milliseconds <= 0)
        {
            return;
        }

        // A negative due time is relative, in 100 ns units.
        long dueTime = -(long)Math.Ceiling(milliseconds * 10000.0);
        if (!SetWaitableTimer(timer, ref dueTime, 0, IntPtr.Zero, IntPtr.Zero, false))
        {
            Thread.Sleep(TimeSpan.FromMilliseconds(milliseconds));
            return;
        }

        WaitForSingleObject(timer, INFINITE);
    }

    public string GetName()
    {
        return "Windows high-resolution waitable timer";
    }

    public void Dispose()
    {
        if (timer != IntPtr.Zero)
        {
            CloseHandle(timer);
            timer = IntPtr.Zero;
        }
    }

    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern IntPtr CreateWaitableTimerExW(IntPtr lpTimerAttributes, string lpTimerName, uint dwFlags, uint dwDesiredAccess);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetWaitableTimer(IntPtr hTimer, ref long pDueTime, int lPeriod, IntPtr pfnCompletionRoutine, IntPtr lpArgToCompletionRoutine, [MarshalAs(UnmanagedType.Bool)] bool fResume);

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool CloseHandle(IntPtr hObject);
}

/// <summary>
/// macOS: the managed fallback. It sleeps the whole milliseconds but one with Thread.Sleep and
/// yields the rest against the Stopwatch, so it neither wakes early nor oversleeps a tick.
/// </summary>
internal sealed class MacPreciseSleeper : IPreciseSleeper
{
    public void Sleep(double milliseconds)
    {
        if (milliseconds <= 0)
        {
            return;
        }

        long target = Stopwatch.GetTimestamp() + (long)Math.Ceiling(milliseconds * Stopwatch.Frequency / 1000.0);
        int coarse = (int)milliseconds - 1;
        if (coarse > 0)
        {
            Thread.Sleep(coarse);
        }

        while (Stopwatch.GetTimestamp() < target)
        {
            Thread.Yield();
        }
    }

    public string GetName()
    {
        return "Thread.Sleep with a yielding tail";
    }

    public void Dispose()
    {
    }
}
