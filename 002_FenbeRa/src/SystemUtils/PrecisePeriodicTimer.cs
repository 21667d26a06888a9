using System;

namespace FenbeRa.SystemUtils;

/// <summary>
/// A periodic timer with multi-microsecond precision
/// </summary>
public sealed class PrecisePeriodicTimer
{
    /// <summary>
    /// The period in stopwatch ticks
    /// </summary>
    private long m_periodTicks;

    /// <summary>
    /// The period in milliseconds
    /// </summary>
    private double m_periodMilliseconds;

    /// <summary>
    /// The last tick timestamp
    /// </summary>
    private long m_lastTimestamp;

    /// <summary>
    /// The next tick deadline in timestamp ticks
    /// </summary>
    private long m_nextDeadline;

    /// <summary>
    /// The number of consumed ticks
    /// </summary>
    private long m_tick;

    /// <summary>
    /// Thread sync lock
    /// </summary>
    private readonly object m_sync = new();

    /// <summary>
    /// The schedule version. Incremented by <see cref="SetPeriodMilliseconds(double)"/>
    /// </summary>
    private long m_version;

    /// <summary>
    /// Initializes a new <see cref="PrecisePeriodicTimer"/>
    /// </summary>
    /// <param name="periodMilliseconds">The time between successive ticks, in milliseconds</param>
    /// <exception cref="ArgumentOutOfRangeException">If <paramref name="periodMilliseconds"/> is less or equal to 0</exception>
    public PrecisePeriodicTimer(double periodMilliseconds)
    {
        SetPeriodMsInternal(periodMilliseconds);
        Reset();
    }

    /// <summary>
    /// Gets the number of consumed ticks
    /// </summary>
    public long TickCounter
    {
        get
        {
            lock (m_sync)
            {
                return m_tick;
            }
        }
    }

    /// <summary>
    /// Gets the tick period, in milliseconds
    /// </summary>
    public double PeriodMilliseconds
    {
        get
        {
            lock (m_sync)
            {
                return m_periodMilliseconds;
            }
        }
    }

    /// <summary>
    /// Gets the elapsed time since the timer was reset/started
    /// </summary>
    public double ElapsedMilliseconds
    {
        get
        {
            lock (m_sync)
            {
                return PreciseTiming.GetElapsedMilliseconds(m_lastTimestamp);
            }
        }
    }

    /// <summary>
    /// Sets the tick period in milliseconds and resets the tick schedule
    /// </summary>
    /// <param name="periodMilliseconds">The time between successive ticks, in milliseconds</param>
    /// <exception cref="ArgumentOutOfRangeException">If <paramref name="periodMilliseconds"/> is less or equal to 0</exception>
    public void SetPeriodMilliseconds(double periodMilliseconds)
    {
        SetPeriodMilliseconds(periodMilliseconds, resetSchedule: true);
    }

    /// <summary>
    /// Sets the tick period in milliseconds
    /// </summary>
    /// <param name="periodMilliseconds">The time between successive ticks, in milliseconds</param>
    /// <param name="resetSchedule">If true, reset the tick schedule. I false,
    /// the current schedule will be adapted to the new period without resetting the
    /// tick counter</param>
    /// <exception cref="ArgumentOutOfRangeException">If <paramref name="periodMilliseconds"/> is less or equal to 0</exception>
    /// <remarks>
    /// If <paramref name="resetSchedule"/> is false, This update is applied from the current schedule in order to avoid jitter
    /// </remarks>
    public void SetPeriodMilliseconds(double periodMilliseconds, bool resetSchedule)
    {
        // The check runs before the lock is taken, so an invalid period leaves the schedule
        // unchanged.
        if (periodMilliseconds <= 0) throw new ArgumentOutOfRangeException(nameof(periodMilliseconds));

        long newTicks = PreciseTiming.MillisecondsToStopwatchTicks(periodMilliseconds);

        lock (m_sync)
        {
            m_periodMilliseconds = periodMilliseconds;
            m_periodTicks = newTicks;

            // Without a reset, the pending deadline stays on the old grid and the new period
            // applies from the next advance.
            if (resetSchedule)
            {
                long nowTs = PreciseTiming.GetTimestamp();
                m_nextDeadline = nowTs + m_periodTicks;

                // invalidate any waiters that started under the old schedule
                m_version++;
            }
        }
    }

    /// <summary>
    /// Sets the desired frequency
    /// </summary>
    /// <param name="fps">Frequency</param>
    /// <remarks>
    /// This is a helper methods that simply divides 1000 by <paramref name="fps"/> and
    /// sets the <see cref="PeriodMilliseconds" />, resetting the tick schedule
    /// </remarks>
    public void SetFps(double fps)
    {
        if (fps <= 0) throw new ArgumentOutOfRangeException(nameof(fps));
        // For example, 60 fps gives a period of about 16.667 ms.
        SetPeriodMilliseconds(1000.0 / fps);
    }

    /// <summary>
    /// Resets the schedule so the next wait behaves like the first wait
    /// </summary>
    /// <remarks>
    /// After Reset(), the next <see cref="WaitForNextTick()" /> will return no sooner than now + PeriodMilliseconds
    /// </remarks>
    public void Reset()
    {
        lock (m_sync)
        {
            m_lastTimestamp = PreciseTiming.GetTimestamp();
            m_nextDeadline = m_lastTimestamp + m_periodTicks;
            m_tick = 0;
            // Raising the version makes a wait that is already in progress re-anchor instead of
            // stepping the old schedule forward.
            m_version++;
        }
    }

    /// <summary>
    /// Waits for the next tick with fixed rate scheduling (reduces drift)
    /// </summary>
    /// <remarks>
    /// This method schedules ticks deterministically: tick targets are aligned to the timer's deadline grid
    /// If tick callback runs long, subsequent sleep time naturally shrinks
    /// </remarks>
    public void WaitForNextTick()
    {
        WaitForNextTick(0);
    }

    /// <summary>
    /// Waits for the next clock tick with fixed rate scheduling (reduces drift)
    /// </summary>
    /// <param name="spinTailMilliseconds">Additional tail time in milliseconds. The method will
    /// then wait until this period has expired while still waiting for tick
    /// schedule</param>
    /// <remarks>
    /// This method schedules ticks deterministically: tick targets are aligned to the timer's deadline grid
    /// If tick callback runs long, subsequent sleep time naturally shrinks
    /// </remarks>
    public void WaitForNextTick(double  spinTailMilliseconds)
    {
        // snapshot schedule under lock so wait is consistent
        long deadline;
        long version;

        // The deadline and version are read together so that the sleep and the later version check
        // refer to the same schedule.
        lock (m_sync)
        {
            deadline = m_nextDeadline;
            version = m_version;
        }

        // The sleep happens outside the lock so that setters and readers are not blocked for the
        // whole period.
        PreciseTiming.SleepUntil(deadline, spinTailMilliseconds);

        // after wake, advance schedule with catchup/slync avoidance
        long now = PreciseTiming.GetTimestamp();

        lock (m_sync)
        {
            // The counter advances even when the schedule changed during the wait.
            m_tick++;
            // If schedule was changed while we were waiting, just refresh deadline from now
            // to avoid applying the old schedule to new rate
            if (version != m_version)
            {
                // A deadline already set by the reset is kept if it is still in the future.
                if(m_nextDeadline <= now)
                {
                    m_nextDeadline = now + m_periodTicks;
                }
                return;
            }

            // The deadline moves forward by exactly one period from the previous one, so lateness
            // does not build up as drift.
            m_nextDeadline += m_periodTicks;

            // If we're late (more than one period), re-anchor to now to avoid spiraling catchup
            if (now > m_nextDeadline + m_periodTicks)
            {
                m_nextDeadline = now + m_periodTicks;
            }
        }
    }

    /// <summary>
    /// This is used by the constructor, where no schedule exists yet; Reset then builds the first
    /// schedule.
    /// </summary>
    private void SetPeriodMsInternal(double periodMilliseconds)
    {
        if (periodMilliseconds <= 0) throw new ArgumentOutOfRangeException(nameof(periodMilliseconds));
        this.m_periodMilliseconds = periodMilliseconds;
        m_periodTicks = PreciseTiming.MillisecondsToStopwatchTicks(m_periodMilliseconds);
    }
}
