/*
 * Converts Stopwatch counts into 100 ns TimeSpan ticks, giving monotonic timestamps for audio
 * timing.
 */
using System;
using System.Diagnostics;

namespace Spectra.Audio.Internal;

internal static class MonotonicAudioClock
{
    public static long GetTimestampTicks()
    {
        return (long)(Stopwatch.GetTimestamp() * (TimeSpan.TicksPerSecond / (double)Stopwatch.Frequency));
    }
}
