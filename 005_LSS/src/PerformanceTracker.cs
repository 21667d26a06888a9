/*
 * Times code sections with one shared instance. Start creates a fresh timer, and RecordLap stores
 * that timer's elapsed milliseconds under a label. Once more than averageCount laps have been
 * stored, RecordLap logs their average and max–min spread and then clears them.
 */
global using FrameTimeStatistics = PerformanceTracker;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class PerformanceTracker
{
    private static PerformanceTracker instance = null;
    private ElapsedTimer2 timer = null;

    /// <summary>
    /// Number of stored laps that must be exceeded before statistics are logged; with the default,
    /// logging happens on the 351st lap.
    /// </summary>
    private int averageCount = 350;
    private List<string> lapInfos = new List<string>();
    private List<long> lapTimes = new List<long>();

    public PerformanceTracker()
    {

    }

    public PerformanceTracker(int avgCount)
    {
        averageCount = avgCount;
    }

    /// <summary>
    /// Creates the shared instance on first call, with the default averageCount.
    /// </summary>
    public static PerformanceTracker GetInstance()
    {
        if(instance == null)
        {
            instance = new PerformanceTracker();
        }

        return instance;
    }

    public bool IsRunning() =>
        this.timer != null;

    public void Start()
    {
        timer = new ElapsedTimer2();
        timer.Start();
    }

    /// <summary>
    /// Start must be called before each RecordLap, because RecordLap ends by discarding the timer.
    /// </summary>
    public void RecordLap(string prefix)
    {
        long t = timer.GetElapsedMilliseconds();

        // An empty prefix yields just the time, such as "12"; otherwise it gives "12 : draw".
        string info = $"" + (t) + "" + (prefix == "" ? "" :  " : ") + prefix;
        lapInfos.Add(info);
        lapTimes.Add(t);

        if (averageCount < lapInfos.Count)
        {
            try
            {
                long sum = 0;
                long count = 0;
                long maxTime = long.MinValue;
                long minTime = long.MaxValue;

                for (int i = 0; i < lapTimes.Count; ++i)
                {
                    var total = (long)lapTimes[i];
                    if (total < minTime)
                    {
                        minTime = total;
                    }

                    if (maxTime < total)
                    {
                        maxTime = total;
                    }

                    sum = sum + total;
                    ++count;
                }

                double average = sum / (double)count;
                var tmdiff = maxTime - minTime;
                // The log line is labelled with the prefix of the lap that triggered it, although
                // it covers all the stored laps.
                EZLogger.Info(prefix + " average: " + average + " ,    diff: " + tmdiff);
            }
            catch (Exception)
            {

            }

            // Both lists are cleared even when computing or logging the statistics throws.
            lapInfos.Clear();
            lapTimes.Clear();
        }

        timer = null;
    }
}
