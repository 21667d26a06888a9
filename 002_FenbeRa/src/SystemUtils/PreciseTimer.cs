using System.Runtime.CompilerServices;

namespace FenbeRa.SystemUtils;

/// <summary>
/// A high precision timer
/// </summary>
public sealed class PreciseTimer
{
    /// <summary>
    /// The last start timestamp
    /// </summary>
    private long m_timestamp;

    /// <summary>
    /// Initializes a new <see cref="PreciseTimer" />
    /// </summary>
    public PreciseTimer()
    {
        // The start time is set at construction, so the elapsed readings are valid immediately.
        Restart();
    }

    /// <summary>
    /// Gets the last initial timestamp
    /// </summary>
    public long StartTimestamp => m_timestamp;

    /// <summary>
    /// Gets the elapsed time since last start, in milliseconds
    /// </summary>
    public double ElapsedMilliseconds => PreciseTiming.GetElapsedMilliseconds(m_timestamp);

    /// <summary>
    /// Gets the elapsed time since last start, in stopwatch ticks
    /// </summary>
    public long ElapsedStopwatchTicks => PreciseTiming.GetTimestamp() - m_timestamp;

    /// <summary>
    /// Initializes a new clock
    /// </summary>
    public void Restart()
    {
        // No lock is used, so calling Restart while another thread reads the elapsed values can
        // race.
        m_timestamp = PreciseTiming.GetTimestamp();
    }
}
