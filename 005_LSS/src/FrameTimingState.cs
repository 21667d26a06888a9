/*
 * Holds tick and frame counters that start at zero, with a frame limit of 20. Reset puts back
 * exactly those starting values, so one instance can be reused.
 */
using LSS.ExceptionHandler;
using ReactiveUI;
using System.Reactive;
using System.Runtime.CompilerServices;

public sealed class FrameTimingState
{
    public long elapsedTicks;
    public long lastTicks;
    public int frameCount;
    public int frameLimit;

    public FrameTimingState()
    {
        elapsedTicks = 0;
        lastTicks = 0;
        frameCount = 0;
        frameLimit = 20;
    }

    public void Reset()
    {
        elapsedTicks = 0;
        lastTicks = 0;
        frameCount = 0;
        frameLimit = 20;
    }
}
