/*
 * Makes FrameState an alias for LightState, a holder with get/set pairs for a render frame, an
 * RGBW frame, a strip list, a flag and a count, plus wrappers under other names. It also defines
 * ElapsedTimer2, a stopwatch that can be paused and that counts DateTime.UtcNow ticks.
 * LightState's only logic is a linear search of its strip list by Id. The timer keeps a start
 * origin while running and an accumulated total while stopped, so Start and Stop can alternate
 * without losing time.
 */
global using FrameState = LightState;
using FenbeRa.LEDNET3.FrameConstruct;
using System;
using System.Collections.Generic;

public sealed class LightState
{
    private RenderContext frame;
    private RGBWFrame rgbwFrame;
    private IList<LedStrip> channels;
    private bool isEnabled;
    private int count;

    public RenderContext GetFrame()
    {
        var ag = this;
        var ret = ag.frame;
        return ret;
    }
    public void SetFrame(RenderContext value)
    {
        this.frame = value;
    }

    public RGBWFrame GetRgbwFrame()
    {
        var ag = this;
        var ret = ag.rgbwFrame;
        return ret;
    }

    public void SetRgbwFrame(RGBWFrame value)
    {
        this.rgbwFrame = value;
    }

    public IList<LedStrip> GetChannels()
    {
        var ag = this;
        var ret = ag.channels;
        return ret;
    }
    public void SetChannels(IList<LedStrip> value)
    {
        this.channels = value;
    }

    public bool GetIsEnabled()
    {
        var ag = this;
        var ret = ag.isEnabled;
        return ret;
    }
    public void SetIsEnabled(bool value)
    {
        this.isEnabled = value;
    }

    public int GetCount()
    {
        var ag = this;
        var ret = ag.count;
        return ret;
    }
    public void SetCount(int value)
    {
        this.count = value;
    }

    // The names the FrameState callers use (joined from src/ChangeGridAction.2.FrameState.cs):
    // the strip set, the strips, the changed flag and the output count; its RGBW frame is
    // GetRgbwFrame/SetRgbwFrame here.
    public LedStripSet GetLedController() => GetFrame();
    public void SetLedController(LedStripSet value) => SetFrame(value);
    public IList<LedStrip> GetStrips() => GetChannels();
    public void SetStrips(IList<LedStrip> value) => SetChannels(value);
    public void SetHasChanges(bool value) => SetIsEnabled(value);
    public int GetSelectedIndex() => GetCount();
    public void SetSelectedIndex(int value) => SetCount(value);
    public LedStrip FindStripById(int id) => FindById(id);

    /// <summary>
    /// Returns the first strip whose Id equals id, or default(LedStrip) when none matches;
    /// duplicate Ids after the first are never reached.
    /// </summary>
    public LedStrip FindById(int id)
    {
        LedStrip ret = default(LedStrip);

        // A null strip list makes the foreach throw NullReferenceException.
        foreach (var segment in this.GetChannels())
        {
            LedStrip lightBand = default(LedStrip);

            lightBand = segment;

            if (lightBand.Id != id)
            {
                continue;
            }

            LedStrip resBand = lightBand;

            ret = resBand;
            break;
        }

        return ret;
    }
}

public sealed class ElapsedTimer2
{
    private long curTicks;
    private long accTicks;
    private bool isRunning;

    /// <summary>
    /// Moves the origin back by the time already accumulated; with accTicks 30000, elapsed reads 3
    /// ms right after Start. Calling it while running does nothing.
    /// </summary>
    public void Start()
    {
        if (!isRunning)
        {
            this.curTicks = GetTimeInTicks() - this.accTicks;
            isRunning = true;
        }
    }

    /// <summary>
    /// Stores the total run time since the adjusted origin; calling it while stopped does nothing.
    /// </summary>
    public void Stop()
    {
        if (isRunning)
        {
            accTicks = GetTimeInTicks() - curTicks;
            isRunning = false;
        }
    }

    /// <summary>
    /// Zeroes the total and leaves the timer running, even if it was stopped before.
    /// </summary>
    public void Reset()
    {
        this.curTicks = GetTimeInTicks();
        this.accTicks = 0;
        isRunning = true;
    }
    public long GetElapsedMilliseconds()
    {
        var ag = this;
        // Divides by 10000 because a DateTime tick is 100 ns. Integer division truncates, so 19999
        // ticks reads 1 ms.
        long ret = (ag.isRunning ? GetTimeInTicks() - ag.curTicks : ag.accTicks) / 10000;
        return ret;
    }

    private long GetTimeInTicks()
    {
        var ret = DateTime.UtcNow.Ticks;
        return ret;
    }
}
