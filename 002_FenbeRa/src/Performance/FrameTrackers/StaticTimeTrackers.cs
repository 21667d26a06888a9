/*
 * Holds one process-wide MultipleFrameTimeTracker and wraps its common operations in a lock on
 * that instance, so trackers can be registered, advanced and rendered from different threads.
 */
using FenbeRa.SystemUtils;

using SkiaSharp;

namespace FenbeRa.Performance.FrameTrackers;

public class StaticTimeTrackers
{
    static MultipleFrameTimeTracker multiTracker = new();

    public static MultipleFrameTimeTracker MFTT
    {
        get
        {
            return multiTracker;
        }
    }

    public static SKImage GetPreviewBitmap()
    {
        lock (multiTracker)
        {
            if (multiTracker.Trackers.Count == 0)
            {
                return null;
            }

            FrameTimeTracker ft = multiTracker.Trackers[0];

            // Shows the first tracker's last 60 gaps: 100 points give 99 durations, so drawing
            // starts at point 39.
            multiTracker.DrawFromPt = ft.Durations.Count - 60;
            if (multiTracker.DrawFromPt < 0)
            {
                multiTracker.DrawFromPt = 0;
            }
            multiTracker.DrawNumOfPoints = 60;

            return multiTracker.PreviewBitmap;
        }
    }


    public static void IncreaseCounter()
    {
        lock (multiTracker)
        {
            // Raises each tracker's counter, so points recorded afterwards form the next counter
            // group used for colouring and relative times.
            multiTracker.Trackers.ForEach((u) => u.Counter++);
        }
    }

    public static void AddTracker(FrameTimeTracker ftt)
    {
        lock (multiTracker)
        {
            // Adding the same tracker twice is ignored.
            if (!multiTracker.Trackers.Contains(ftt))
            {
                multiTracker.AddTracker(ftt);
            }
        }
    }

    public static void RemoveTracker(FrameTimeTracker ftt)
    {
        lock (multiTracker)
        {
            if (multiTracker.Trackers.Contains(ftt))
            {
                multiTracker.Trackers.Remove(ftt);
            }
        }
    }
}
