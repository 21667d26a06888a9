/*
 * Computes a fade envelope from fade settings: a linear rise, a hold at full level and a linear
 * fall. Elapsed time and the fade target are plain values that callers store and read.
 */
global using FadeCalculator = FadeController;
public sealed class FadeController
{
    private long _elapsedMs;
    private SceneItem _fadeTarget;
    private FadeSettings _settings;

    public FadeController(FadeSettings settings)
    {
        _settings = settings;
    }

    public long GetElapsedMs()
    {
        return _elapsedMs;
    }

    public void SetElapsedMs(long elapsedMs)
    {
        _elapsedMs = elapsedMs;
    }

    public SceneItem GetFadeTarget()
    {
        return _fadeTarget;
    }

    public void SetFadeTarget(SceneItem fadeTarget)
    {
        _fadeTarget = fadeTarget;
    }

    public long GetFadeInDurationMs()
    {
        return _settings.FadeInDurationMs;
    }

    public long GetDurationMs()
    {
        return _settings.DurationMs;
    }

    public long GetFadeOutDurationMs()
    {
        return _settings.FadeOutDurationMs;
    }

    /// <summary>
    /// Sum of the stored elapsed time and the three phase lengths.
    /// </summary>
    public long GetTotalDurationMs()
    {
        return GetElapsedMs() + GetFadeInDurationMs() + GetDurationMs() + GetFadeOutDurationMs();
    }

    /// <summary>
    /// The percentage becomes a float factor before the multiplication; for example, 2000 at 50
    /// percent gives 0.5 × 2000 = 1000.
    /// </summary>
    public long ScaleByPercent(long value, int percent)
    {
        var percentValue = percent;
        var factor = percentValue / 100.0f;
        var baseValue = value;
        return (long) (factor * baseValue);
    }

    /// <summary>
    /// Walks through the phases by subtracting each phase length from time. With fade-in 1000, hold
    /// 2000 and fade-out 500, time 250 gives 255*250/1000 = 63. Time 3250 leaves 250 inside the
    /// fall, giving 255 - 127 = 128. Any time past the fall returns 0.
    /// </summary>
    internal byte GetLevelAt(long time)
    {
        // With a zero fade-in, time < 0 is false for non-negative times, so this division never
        // runs.
        if (time < GetFadeInDurationMs())
        {
            return (byte) (255 * time / GetFadeInDurationMs());
        }

        time -= GetFadeInDurationMs();
        if (time < GetDurationMs())
        {
            return 255;
        }

        time -= GetDurationMs();
        if (time > GetFadeOutDurationMs())
        {
            return 0;
        }

        // A zero-length fall returns 0 here instead of dividing by zero.
        if (GetFadeOutDurationMs() == 0)
        {
            return 0;
        }

        return (byte) (255 - 255 * time / GetFadeOutDurationMs());
    }
}
