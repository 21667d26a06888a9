/*
 * Records a series of timestamped tick points in microseconds, each stamped with the tracker's
 * current counter value and an optional text. From these it derives the gaps between neighbouring
 * points, their minimum and maximum, and a frames-per-second figure. Points are appended through
 * RememberTime, trimmed from the front when MaxTickPoints is set, and read back through Times,
 * Durations or TickPoints. Most reading and writing methods lock on the tracker instance itself,
 * so recording on one thread and rendering on another are serialised; TickPoints is the exception
 * and hands out the live list.
 */
using System.Collections.Generic;
using System.Linq;

using Avalonia;

using FenbeRa.SystemUtils;

using SkiaSharp;

namespace FenbeRa.Performance.FrameTrackers
{
    /// <summary>
    /// Nicht nur für Zeiten zwischen Frames gedacht
    /// </summary>
    public class FrameTimeTracker
    {
        /// <summary>
        /// One recorded moment: its time in microseconds, the tracker counter in force when it was
        /// added (used by MultipleFrameTimeTracker to group and colour points), and an optional
        /// label.
        /// </summary>
        public class TickPoint
        {
            private long timeUs;
            public long TimeUs
            {
                get
                {
                    return timeUs;
                }
                set
                {
                    timeUs = value;
                }
            }

            private int counter;
            public int Counter
            {
                get
                {
                    return counter;
                }
                set
                {
                    counter = value;
                }
            }
            private string text;
            public string Text
            {
                get
                {
                    return text;
                }
                set
                {
                    text = value;
                }
            }
        }

        private string name;
        private long maxDuration;
        private long minDuration;
        private long maxTickPoints;
        private int maxPointCount;
        /// <summary>
        /// Copied onto every point added afterwards; it is raised from outside, e.g. by
        /// StaticTimeTrackers.IncreaseCounter, to start a new group of points.
        /// </summary>
        private int counter;

        /// <summary>
        /// Kept in insertion order with the oldest point at index 0; durations and FPS are computed
        /// from neighbouring entries, so they assume times grow along the list.
        /// </summary>
        private List<TickPoint> tickPoints = new List<TickPoint>();

        /// <summary>
        /// Read by MultipleFrameTimeTracker when rendering: drawText prints each point's Text, and
        /// drawNumbers prints its duration value.
        /// </summary>
        private bool drawText;

        private bool drawNumbers = true;

        public FrameTimeTracker()
        {
        }

        public string Name
        {
            get
            {
                return name;
            }

            set
            {
                name = value;
            }
        }

        public bool DrawNumbers
        {
            get
            {
                return drawNumbers;
            }

            set
            {
                drawNumbers = value;
            }
        }
        public bool DrawText
        {
            get
            {
                return drawText;
            }

            set
            {
                drawText = value;
            }
        }

        public int Counter
        {
            get
            {
                return counter;
            }

            set
            {
                counter = value;
            }
        }

        public List<long> Times
        {
            get
            {
                // Returns a snapshot copy taken under the lock, so callers can iterate the result
                // while other threads keep recording.
                lock (this)
                {
                    return tickPoints.Select((u) => u.TimeUs).ToList();
                }
            }
        }

        public List<TickPoint> TickPoints
        {
            get
            {
                // Unlike Times, this returns the internal list itself without locking, so later
                // adds, trims and Clear calls show through it.
                return tickPoints;
            }
        }

        public List<long> Durations
        {
            get
            {
                // Each read recomputes the list and overwrites MaxDuration and MinDuration as a
                // side effect.
                return GetDurations();
            }
        }

        public long MaxDuration
        {
            get
            {
                return maxDuration;
            }

            set
            {
                maxDuration = value;
            }
        }

        public long MinDuration
        {
            get
            {
                return minDuration;
            }

            set
            {
                minDuration = value;
            }
        }
        /// <summary>
        /// Zero disables trimming; any other value makes ReduceSize drop the oldest points before
        /// each add.
        /// </summary>
        public long MaxTickPoints
        {
            get
            {
                return maxTickPoints;
            }

            set
            {
                maxTickPoints = value;
            }
        }

        public void RememberTime(string text = null)
        {
            lock (this)
            {
                // Trimming runs before the add, so with MaxTickPoints = 10 the list is cut to 8
                // points and then grows to 9 with the new point.
                ReduceSize();

                long ct = MiscSystemUtils.CurrentTimeUs;

                tickPoints.Add(new TickPoint() { TimeUs = ct, Counter = counter, Text = text });

                while (maxPointCount > 0 && tickPoints.Count >= maxPointCount)
                {
                    tickPoints.RemoveAt(0);
                }
            }
        }
        /// <summary>
        /// Works like the parameterless overload but takes the time from the caller in
        /// microseconds; if it is earlier than the last recorded time, the matching duration comes
        /// out negative.
        /// </summary>
        public void RememberTime(long ct, string text = null)
        {
            lock (this)
            {
                ReduceSize();

                tickPoints.Add(new TickPoint() { TimeUs = ct, Counter = counter, Text = text });

                while (maxPointCount > 0 && tickPoints.Count >= maxPointCount)
                {
                    tickPoints.RemoveAt(0);
                }
            }
        }
        public void Clear()
        {
            lock (this)
            {
                tickPoints.Clear();
                // long.MaxValue in both fields marks "no durations", which matches what
                // GetDurations leaves when fewer than two points exist.
                MaxDuration = long.MaxValue;
                MinDuration = long.MaxValue;
            }
        }

        /// <summary>
        /// Builds one gap per neighbouring pair and then scans for the extremes. Times 0, 16000 and
        /// 33000 give durations 16000 and 17000, so MinDuration is 16000 and MaxDuration is 17000.
        /// With fewer than two points the list is empty and both fields stay at long.MaxValue.
        /// </summary>
        public List<long> GetDurations()
        {
            lock (this)
            {
                MaxDuration = long.MaxValue;
                MinDuration = long.MaxValue;


                List<long> loResult = new List<long>();

                for (int i = 0; i < tickPoints.Count - 1; i++)
                {
                    loResult.Add(tickPoints[i + 1].TimeUs - tickPoints[i].TimeUs);
                }

                if (loResult.Count > 0)
                {
                    MaxDuration = loResult[0];
                    MinDuration = loResult[0];

                    for (int i = 1; i < loResult.Count; i++)
                    {
                        if (loResult[i] > MaxDuration)
                        {
                            MaxDuration = loResult[i];
                        }

                        if (loResult[i] < MinDuration)
                        {
                            MinDuration = loResult[i];
                        }
                    }
                }

                return loResult;
            }
        }

        public float GetFPS()
        {
            lock (this)
            {
                if (tickPoints.Count < 2)
                {
                    return 0;
                }

                // Converts the span from the first to the last point from microseconds to seconds;
                // 61 points across 1,000,000 µs give 61 / 1.0 = 61.
                float loDurS = (float)(tickPoints[tickPoints.Count - 1].TimeUs - tickPoints[0].TimeUs) / (1000.0f * 1000.0f);

                return (tickPoints.Count / loDurS);
            }
        }
        /// <summary>
        /// Called only from RememberTime while its lock is held; removes from the front, so the
        /// oldest points go first.
        /// </summary>
        private void ReduceSize()
        {
            if (MaxTickPoints == 0)
            {
                return;
            }

            while (tickPoints.Count >= MaxTickPoints - 1)
            {
                tickPoints.RemoveAt(0);
            }
        }
    }
}
