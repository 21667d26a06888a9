using System.Diagnostics;
using LSS.Data.Controls;

/// <summary>
/// Tracks timecode and frame counts.
/// </summary>
public struct TimecodeTracker
{
    #region Instance fields

    /// <summary>
    /// Specifies number of counted frames.
    /// </summary>
    public int frameCount = 0;

    /// <summary>
    /// Specifies number of dropped frames.
    /// </summary>
    public int frameDrops = 0;

    /// <summary>
    /// Specifies current timecode.
    /// </summary>
    public MTCTime timecodeCurrent = new MTCTime(0, 0, 0, 0);

    /// <summary>
    /// Specifies last timecode.
    /// </summary>
    public MTCTime timecodeLast = new MTCTime(0, 0, 0, 0);

    /// <summary>
    /// Specifies start timecode.
    /// </summary>
    public MTCTime timecodeStart = new MTCTime(0, 0, 0, 0);

    /// <summary>
    /// Specifies whether tracking is running.
    /// </summary>
    public bool isRunning = false;

    /// <summary>
    /// Specifies time measurer.
    /// </summary>
    public Stopwatch stopwatch = new Stopwatch();

    /// <summary>
    /// Measured time.
    /// </summary>
    public long elapsedTicks = 0;

    #endregion

    #region Construction

    /// <summary>
    /// Initializes new instance of <see cref="TimecodeTracker"/> structure.
    /// </summary>
    public TimecodeTracker()
    {
        // Since C# 10, a struct with field initializers needs an explicitly declared constructor.
        // default(TimecodeTracker) and array elements skip it, leaving stopwatch null. Copies of
        // this struct share one Stopwatch while the counters are copied.
        frameCount = 0;
        frameDrops = 0;
        isRunning = false;
        elapsedTicks = 0;
    }

    #endregion

    // Names the views and the MTC player read: the last complete incoming timecode, and whether
    // incoming timecode is running.
    public MTCTime CurrentMTCTime => timecodeCurrent;
    public MTCTime ReceivedTime => timecodeCurrent;
    public MTCTime MTCIncomingTime => timecodeCurrent;
    public bool IsMTCMasterOutgoing => isRunning;
}
