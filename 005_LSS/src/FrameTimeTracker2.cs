/*
 * Measures the gaps between successive Record calls. Every 351 calls it logs how much those gaps
 * varied, then starts a new batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenbeRa.SystemUtils;

public sealed class FrameTimeTracker2
{
    public FrameTimeTracker2() 
    {
    }

    public void Record(string eventLabel)
    {
        // The time since the previous Record, or since the timer was created on the first call.
        // Resetting right after makes each stored value one gap.
        var elapsedMs = _timer.GetElapsedMilliseconds();

        _timer.Reset();

        if (eventLabel != "")
            _eventTimes.Add($"{elapsedMs} : {eventLabel}");
        else
            _eventTimes.Add($"{elapsedMs}");

        _eventTickTimes.Add(elapsedMs);

        // Fires at the 351st entry. The first 20 samples of each batch are skipped as warm-up, so
        // 331 gaps are measured.
        if (350 < _eventTimes.Count)
        {
            try
            {
                var warmup = 20;

                double average = 0;

                long min_val = long.MaxValue;
                long max_val = long.MinValue;

                long cum = 0, cnt = 0;

                for(int i = warmup; i < _eventTickTimes.Count; i++)
                {
                    var val = _eventTickTimes[i];

                    if (val < min_val) 
                        min_val = val;

                    if (max_val < val)
                        max_val = val;

                    cum += val;
                    cnt++;
                }

                average = (double)cum / cnt;

                double diff = 0;

                for(int i = warmup; i < _eventTickTimes.Count; i++)
                {
                    var val = _eventTickTimes[i];

                    // Sums absolute deviations from the mean. Divided by cnt this gives the mean
                    // absolute deviation, logged as "average", while "diff" is max minus min. Gaps
                    // 16, 17 and 18 give a mean of 17, an average of 0.67 and a diff of 2.
                    diff += Math.Abs(val - average);
                }

                var averageDiff = diff / cnt;

                var diffStat = max_val - min_val;

                EZLogger.Info($"average: {averageDiff} ,    diff: {diffStat}");
            }
            catch (Exception)
            {

            }

            // Runs even when the statistics throw, since the catch absorbs the exception, so each
            // batch starts empty.
            _eventTimes.Clear();
            _eventTickTimes.Clear();
        }
    }

    #region Private data memebers

    private ElapsedTimer2 _timer = new();

    private List<string> _eventTimes = new List<string>();
    private List<long> _eventTickTimes = new List<long>();

    #endregion
}
