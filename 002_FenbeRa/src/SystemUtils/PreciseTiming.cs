/*
 * Provides monotonic timing on Stopwatch ticks and sleeping through a sleeper backend chosen by OS
 * in the static constructor. The chosen factory is shared, but each thread lazily builds its own
 * sleeper on first use through GetSleeper. Sleep and both SleepUntil overloads go through that
 * per-thread sleeper. SleepUntil keeps re-reading the clock and can busy-spin the last stretch.
 * DisposeCurrentThreadResources releases the calling thread's sleeper, and a later call on that
 * thread creates a new one.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

namespace FenbeRa.SystemUtils;

public static class PreciseTiming
{
    private static readonly Func<IPreciseSleeper> sleeperFactory;
    private static readonly string sleeperFamilyName;

    /// <summary>
    /// Each thread sees its own copy, starting null, so sleepers are never shared between threads.
    /// </summary>
    [ThreadStatic]
    private static IPreciseSleeper currentThreadSleeper;

    static PreciseTiming()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            sleeperFactory = CreateWindowsSleeper;
            sleeperFamilyName = "Windows MMCSS / waitable timer";
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            sleeperFactory = CreateMacSleeper;
            sleeperFamilyName = "Apple IL2CPP/.NET fallback (asm/C marked AOT-experimental)";
        }
        else
        {
            sleeperFactory = CreateFallbackSleeper;
            sleeperFamilyName = "standard .NET Thread.Sleep fallback";
        }
    }

    public static string ActiveSleeperFamilyName => sleeperFamilyName;
    public static string CurrentSleeperName => GetSleeper().GetName();
    public static long StopwatchFrequency => Stopwatch.Frequency;

    private static IPreciseSleeper GetSleeper()
    {
        // Builds the sleeper only on this thread's first call and reuses it afterwards.
        return currentThreadSleeper ??= sleeperFactory();
    }

    // Reads the shared monotonic ticks used by every backend.
    public static long GetTimestamp()
    {
        return Stopwatch.GetTimestamp();
    }

    // Converts a millisecond wall-time duration into monotonic ticks.
    public static long MillisecondsToStopwatchTicks(double milliseconds)
    {
        // Rounding up keeps the tick count from falling short; with a frequency of 10,000,000,
        // 0.00001 ms gives 0.1 and becomes 1 tick.
        return (long)Math.Ceiling(milliseconds * Stopwatch.Frequency / 1000.0);
    }

    // Converts monotonic ticks into wall-time milliseconds.
    public static double StopwatchTicksToMilliseconds(long ticks)
    {
        return ticks * 1000.0 / Stopwatch.Frequency;
    }

    public static double GetElapsedMilliseconds(long startTimestamp)
    {
        return StopwatchTicksToMilliseconds(GetTimestamp() - startTimestamp);
    }

    public static void Sleep(double milliseconds)
    {
        // Returns before GetSleeper, so a non-positive request never creates a sleeper.
        if (milliseconds <= 0)
        {
            return;
        }

        GetSleeper().Sleep(milliseconds);
    }

    // Sleeps until the shared monotonic clock reaches targetTimestamp.
    public static void SleepUntil(long targetTimestamp)
    {
        SleepUntil(targetTimestamp, 0);
    }

    public static void SleepUntil(long targetTimestamp, double spinTailMilliseconds)
    {
        if (spinTailMilliseconds <= 0)
        {
            // Loops because one sleep may end before the target, and each pass sleeps only what is
            // still left.
            while (true)
            {
                long remainingTicks = targetTimestamp - GetTimestamp();
                if (remainingTicks <= 0)
                {
                    return;
                }

                GetSleeper().Sleep(StopwatchTicksToMilliseconds(remainingTicks));
            }
        }

        long spinTailTicks = MillisecondsToStopwatchTicks(spinTailMilliseconds);
        while (true)
        {
            long remainingTicks = targetTimestamp - GetTimestamp();
            if (remainingTicks <= 0)
            {
                return;
            }

            // Sleeps just the part beyond the spin tail; with 10 ms left and a 2 ms tail it sleeps
            // 8 ms, and the next pass normally falls into the spin branch.
            if (remainingTicks > spinTailTicks)
            {
                double sleepMilliseconds = StopwatchTicksToMilliseconds(remainingTicks - spinTailTicks);
                GetSleeper().Sleep(sleepMilliseconds);
            }
            else
            {
                while (GetTimestamp() < targetTimestamp)
                {
                    // Busy-waits without giving up the CPU, trading load for a closer wake-up than
                    // the sleeper gives.
                    Thread.SpinWait(150);
                }

                return;
            }
        }
    }

    public static void DisposeCurrentThreadResources()
    {
        if (currentThreadSleeper == null)
        {
            return;
        }

        currentThreadSleeper.Dispose();
        // Clearing the field makes the next GetSleeper on this thread build a fresh sleeper
        // instead of reusing a disposed one.
        currentThreadSleeper = null;
    }

    private static IPreciseSleeper CreateWindowsSleeper()
    {
        // Any exception from the platform constructor is swallowed, and the plain Thread.Sleep
        // backend is used instead.
        try
        {
            return new WindowsPreciseSleeper();
        }
        catch
        {
            return new ThreadSleepSleeper();
        }
    }

    private static IPreciseSleeper CreateMacSleeper()
    {
        try
        {
            return new MacPreciseSleeper();
        }
        catch
        {
            return new ThreadSleepSleeper();
        }
    }

    private static IPreciseSleeper CreateFallbackSleeper()
    {
        return new ThreadSleepSleeper();
    }
}
