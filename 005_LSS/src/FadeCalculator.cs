/*
 * Computes a scene transition's opacity in milliseconds from FadeTimingSettings: a linear fade-in,
 * a full-opacity hold, then a linear fade-out.
 */
using Avalonia.Collections;

public sealed class FadeCalculator
{
    private long elapsedMs;
    private Scene scene;
    private FadeTimingSettings timing;
    public FadeCalculator(FadeTimingSettings sceneTransition)
    {
        timing = sceneTransition;
    }

    public long GetElapsedMs() =>
        this.elapsedMs;

    public void SetElapsedMs(long t) => elapsedMs = t;

    public Scene GetScene() =>
        this.scene;

    public void SetScene(Scene s) => scene = s;

    public long GetFadeInMs() => timing.FadeInDurationMs;

    public long GetDurationMs() => timing.DurationMs;

    public long GetFadeOutMs() => timing.FadeOutDurationMs;

    /// <summary>
    /// Adds the elapsed time to the three phase lengths; for example, 200 + 1000 + 3000 + 500 =
    /// 4700.
    /// </summary>
    public long GetTotalMs()
    {
        return GetElapsedMs() + GetFadeInMs() + GetDurationMs() + GetFadeOutMs();
    }

    public long ScaleByPercent(long afterTime, int percents)
    {
        float perc = percents / 100f;
        long tt = afterTime;

        return (long)(perc * tt);
    }

    /// <summary>
    /// t is counted from the start of the fade-in, and the long division runs before the byte cast:
    /// fade-in 1000 and t 500 give 127.
    /// </summary>
    internal byte GetFadeAlpha(long t)
    {
        if(t < GetFadeInMs())
        {
            return (byte)(255 * t / GetFadeInMs());
        }

        t -= GetFadeInMs();
        if (t < GetDurationMs())
        {
            return 255;
        }

        // A fade-out of 400 at t 100 gives 255 - 63 = 192. Past the fade-out, or with a zero
        // fade-out, the result is 0.
        t -= GetDurationMs();
        if (t > GetFadeOutMs())
        {
            return 0;
        }
        else if (GetFadeOutMs() == 0)
        {
            return 0;
        }
        else
        {
            return (byte)(255 - 255 * t / GetFadeOutMs());
        }
    }
}
