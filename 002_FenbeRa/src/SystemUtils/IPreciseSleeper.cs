namespace FenbeRa.SystemUtils;

public interface IPreciseSleeper : System.IDisposable
{
    /// <summary>
    /// Takes fractional milliseconds, so callers can ask for waits shorter than one millisecond.
    /// </summary>
    void Sleep(double milliseconds);

    /// <summary>
    /// Names the sleeper, for PreciseTiming.CurrentSleeperName.
    /// </summary>
    string GetName();
}
