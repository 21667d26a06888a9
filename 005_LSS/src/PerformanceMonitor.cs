/*
 * Collects timing samples from callers and draws them as three stacked 60-second charts on a
 * SkiaSharp canvas. The global alias makes PerformanceProfiler a project-wide name for the same
 * class. Each Record method stamps a value with a millisecond time, appends it to its own list,
 * and compacts that list so only the last minute remains. DrawCharts reads those lists and passes
 * them to three private chart painters. The painters share one mapping from time to x pixels and
 * the same scale helpers. Every public method takes one lock, and the painters rely on DrawCharts
 * holding it while they read the lists.
 */
global using PerformanceProfiler = PerformanceMonitor;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using FenbeRa.SystemUtils;
using SkiaSharp;

/// <summary>
/// All five sample buffers and the interval baseline sit behind a single lock, so recording calls
/// and drawing calls run one at a time against each other.
/// </summary>
public sealed class PerformanceMonitor
{
    /// <summary>
    /// Stopwatch timestamp of the previous RecordProcessInterval call. It is null until the first
    /// call, and that first call only sets it. Reset does not clear it, so the first interval after
    /// a reset spans back to the last call made before the reset.
    /// </summary>
    private long? lastProcessTimestamp;
    /// <summary>
    /// Guards every list below and lastProcessTimestamp. The private Prune and Draw helpers take no
    /// lock themselves and assume their caller already holds this one.
    /// </summary>
    private readonly object syncRoot = new object();
    /// <summary>
    /// Per-name execution samples for the bottom chart. Keys are removed only by Reset, so a name
    /// whose samples have all aged out stays in the dictionary as an empty list.
    /// </summary>
    private readonly Dictionary<string, List<TimedSample>> seriesSamples = new Dictionary<string, List<TimedSample>>();
    /// <summary>
    /// Each entry stores the sample time in milliseconds in BytesIn and the gap since the previous
    /// call in microseconds in BytesOut. RecordProcessInterval writes these values, and
    /// DrawProcessIntervalChart and AverageInterval read them.
    /// </summary>
    private readonly List<TransferStats> processIntervals = new List<TransferStats>();
    /// <summary>
    /// Frame difference values, plotted as dots against the first chart's left-hand 0 to 10 scale.
    /// </summary>
    private readonly List<FrameDiffSample> frameDiffs = new List<FrameDiffSample>();
    /// <summary>
    /// Plotted as dots on the first chart against the 0 to 100 scale that is labelled on the right
    /// edge.
    /// </summary>
    private readonly List<SourceFpsSample> sourceFpsSamples = new List<SourceFpsSample>();
    /// <summary>
    /// Plotted on the first chart against the same 0 to 100 scale as sourceFpsSamples.
    /// </summary>
    private readonly List<RawSourceFpsSample> rawSourceFpsSamples = new List<RawSourceFpsSample>();
    /// <summary>
    /// Captured at the same moment as startTimeMs. TimestampToMs uses the pair to map later
    /// Stopwatch readings onto the CurrentTimeMs clock, which the other lists and the drawing
    /// window use.
    /// </summary>
    private readonly long startTimestamp = Stopwatch.GetTimestamp();
    private readonly long startTimeMs = MiscSystemUtils.CurrentTimeMs;
    
    /// <summary>
    /// Appends one elapsed time under the given name, creating that name's list on first use, then
    /// prunes every series against the same current time.
    /// </summary>
    public void RecordSeriesSample(string name, long elapsedUs)
    {
        lock (syncRoot)
        {
            long now = MiscSystemUtils.CurrentTimeMs;
            if (!seriesSamples.ContainsKey(name))
            {
                seriesSamples[name] = new List<TimedSample>();
            }

            TimedSample sample = new TimedSample
            {
                Key = name,
                TimestampMs = now,
                ElapsedUs = elapsedUs
            };

            seriesSamples[name].Add(sample);
            // PruneSeries walks every name, not just this one. Each call therefore costs time in
            // proportion to all stored series samples, and lists for names that are no longer
            // recorded also shrink here.
            PruneSeries(now);
        }
    }
    
    /// <summary>
    /// Measures the gap between consecutive calls with the high-resolution Stopwatch rather than
    /// the millisecond clock, so the interval keeps microsecond precision.
    /// </summary>
    public void RecordProcessInterval()
    {
        lock (syncRoot)
        {
            long timestamp = Stopwatch.GetTimestamp();
            // The first call has no earlier timestamp to compare with, so it only stores the
            // baseline and records no sample.
            if (!lastProcessTimestamp.HasValue)
            {
                lastProcessTimestamp = timestamp;
                return;
            }
            // For example, with a Stopwatch.Frequency of 10,000,000 and 166,667 ticks since the
            // last call, the interval becomes 16,667 us.
            long intervalUs = TicksToMicroseconds(timestamp - lastProcessTimestamp.Value);
            lastProcessTimestamp = timestamp;
            // The sample time goes through TimestampToMs so that it lies on the same clock as now
            // in DrawCharts, and the 60-second windows line up.
            long timeMs = TimestampToMs(timestamp);
            TransferStats stats = new TransferStats
            {
                BytesIn = timeMs,
                BytesOut = intervalUs
            };
            processIntervals.Add(stats);
            // Only the interval list is pruned here; the other buffers are compacted only when
            // something is recorded into them.
            PruneProcessIntervals(timeMs);
        }
    }
    
    /// <summary>
    /// Stamps the difference with the current millisecond time. Negative values are stored as given
    /// and only floored to zero when plotted.
    /// </summary>
    public void RecordFrameDiff(long diff)
    {
        lock (syncRoot)
        {
            long now = MiscSystemUtils.CurrentTimeMs;
            FrameDiffSample sample = new FrameDiffSample
            {
                TimestampMs = now,
                Diff = diff
            };
            frameDiffs.Add(sample);
            PruneFrameDiffs(now);
        }
    }
    
    /// <summary>
    /// Appends one FPS reading with the current millisecond time, then drops readings older than a
    /// minute from this list only.
    /// </summary>
    public void RecordSourceFps(double fps)
    {
        lock (syncRoot)
        {
            long now = MiscSystemUtils.CurrentTimeMs;
            SourceFpsSample sampleItem = new SourceFpsSample();
            sampleItem.TimestampMs = now;
            sampleItem.Fps = fps;
            SourceFpsSample sample = sampleItem;
            sourceFpsSamples.Add(sample);
            PruneSourceFps(now);
        }
    }
    
    /// <summary>
    /// Same flow as RecordSourceFps, but the reading goes to the raw FPS buffer, which is drawn in
    /// its own colour.
    /// </summary>
    public void RecordRawSourceFps(double fps)
    {
        lock (syncRoot)
        {
            long now = MiscSystemUtils.CurrentTimeMs;
            RawSourceFpsSample sample = new RawSourceFpsSample
            {
                TimestampMs = now,
                Fps = fps
            };
            rawSourceFpsSamples.Add(sample);
            PruneRawSourceFps(now);
        }
    }
    
    /// <summary>
    /// Compacts the list in place while keeping order: kept entries slide down to writeIndex, and
    /// the stale tail is cut once at the end. Example: timestamps 1000, 50000 and 70000 with now =
    /// 65000 give ages of 64000, 15000 and -5000, so only the first is dropped.
    /// </summary>
    private void PruneFrameDiffs(long now)
    {
        int writeIndex = 0;
        for (int readIndex = 0; readIndex < frameDiffs.Count; readIndex++)
        {
            // A sample exactly 60000 ms old is kept; anything older is dropped.
            if (now - frameDiffs[readIndex].TimestampMs <= 60000L)
            {
                // Skipping the copy when both indexes match avoids rewriting entries before the
                // first dropped one.
                if (writeIndex != readIndex)
                {
                    frameDiffs[writeIndex] = frameDiffs[readIndex];
                }
                writeIndex++;
            }
        }
        // Every slot from writeIndex onward now holds a dropped sample or a leftover copy of a
        // kept one, so a single RemoveRange trims the tail instead of removing items one at a
        // time.
        frameDiffs.RemoveRange(writeIndex, frameDiffs.Count - writeIndex);
    }
    
    /// <summary>
    /// Same in-place compaction as PruneFrameDiffs, applied to the source FPS readings with the
    /// same inclusive 60000 ms limit.
    /// </summary>
    private void PruneSourceFps(long now)
    {
        int writeIndex = 0;
        for (int readIndex = 0; readIndex < sourceFpsSamples.Count; readIndex++)
        {
            if (now - sourceFpsSamples[readIndex].TimestampMs <= 60000L)
            {
                if (writeIndex != readIndex)
                {
                    sourceFpsSamples[writeIndex] = sourceFpsSamples[readIndex];
                }
                writeIndex++;
            }
        }
        sourceFpsSamples.RemoveRange(writeIndex, sourceFpsSamples.Count - writeIndex);
    }
    
    /// <summary>
    /// Same in-place compaction as PruneFrameDiffs, applied to the raw FPS readings.
    /// </summary>
    private void PruneRawSourceFps(long now)
    {
        int writeIndex = 0;
        for (int readIndex = 0; readIndex < rawSourceFpsSamples.Count; readIndex++)
        {
            if (now - rawSourceFpsSamples[readIndex].TimestampMs <= 60000L)
            {
                if (writeIndex != readIndex)
                {
                    rawSourceFpsSamples[writeIndex] = rawSourceFpsSamples[readIndex];
                }
                writeIndex++;
            }
        }
        rawSourceFpsSamples.RemoveRange(writeIndex, rawSourceFpsSamples.Count - writeIndex);
    }
    
    /// <summary>
    /// Converts a Stopwatch tick difference to whole microseconds, rounding to the nearest value
    /// rather than truncating. Because Stopwatch.Frequency differs between machines, the tick count
    /// alone has no fixed unit.
    /// </summary>
    private static long TicksToMicroseconds(long ticks)
    {
        long elapsed = ticks;
        long micros = (long)Math.Round(elapsed * 1000000.0 / Stopwatch.Frequency);
        return micros;
    }
    
    /// <summary>
    /// Maps a Stopwatch timestamp onto the millisecond clock by adding the elapsed time since
    /// construction to startTimeMs. Example: startTimeMs of 5,000,000 and 2.5 seconds of ticks
    /// later gives 5,002,500.
    /// </summary>
    private long TimestampToMs(long timestamp)
    {
        long elapsedMs = (long)Math.Round((timestamp - startTimestamp) * 1000.0 / Stopwatch.Frequency);
        return startTimeMs + elapsedMs;
    }
    
    /// <summary>
    /// Applies the same 60000 ms compaction as the other Prune methods to every named list in one
    /// pass.
    /// </summary>
    private void PruneSeries(long now)
    {
        // Lists are compacted in place and no key is removed, so the dictionary is not modified
        // while it is being enumerated.
        foreach (KeyValuePair<string, List<TimedSample>> pair in seriesSamples)
        {
            List<TimedSample> list = pair.Value;
            int writeIndex = 0;
            for (int readIndex = 0; readIndex < list.Count; readIndex++)
            {
                if (now - list[readIndex].TimestampMs <= 60000L)
                {
                    if (writeIndex != readIndex)
                    {
                        list[writeIndex] = list[readIndex];
                    }
                    writeIndex++;
                }
            }
            list.RemoveRange(writeIndex, list.Count - writeIndex);
        }
    }
    
    /// <summary>
    /// Same compaction as PruneFrameDiffs, but the age is measured from BytesIn, which holds the
    /// sample time in milliseconds.
    /// </summary>
    private void PruneProcessIntervals(long now)
    {
        int writeIndex = 0;
        for (int readIndex = 0; readIndex < processIntervals.Count; readIndex++)
        {
            if (now - processIntervals[readIndex].BytesIn <= 60000L)
            {
                if (writeIndex != readIndex)
                {
                    processIntervals[writeIndex] = processIntervals[readIndex];
                }
                writeIndex++;
            }
        }
        processIntervals.RemoveRange(writeIndex, processIntervals.Count - writeIndex);
    }
    
    /// <summary>
    /// Lays out up to three charts at the bottom of the canvas and draws them all while holding the
    /// lock, so no Record call can change a list mid-draw.
    /// </summary>
    public void DrawCharts(SKCanvas canvas, int canvasWidth, int canvasHeight)
    {
        long now;

        int chartHeight;
        lock (syncRoot)
        {
            now = MiscSystemUtils.CurrentTimeMs;

            // Returns without drawing only when nothing at all is buffered. Empty lists left in
            // seriesSamples still make its Count non-zero.
            if (seriesSamples.Count == 0 && processIntervals.Count == 0 && frameDiffs.Count == 0 && sourceFpsSamples.Count == 0 && rawSourceFpsSamples.Count == 0)
            {
                return;
            }

            // The 100 px margin is split evenly, leaving 50 px on each side for the left-hand and
            // right-hand axis labels.
            int margin = 100;
            int chartWidth = canvasWidth - margin;
            chartHeight = 113;
            int left = margin / 2;
            // Places the three 113 px charts with 10 px gaps. Example: a canvas height of 1080
            // puts the charts at y 685, 808 and 931, and the last one ends at 1044.
            int top = canvasHeight - 360 - 35;
            // The first chart depends on frameDiffs alone, so FPS dots appear only while some
            // frame difference is buffered.
            if (frameDiffs.Count > 0)
            {
                DrawFrameRateChart(canvas, left, top, chartWidth, chartHeight, now, 60000);
            }
            if (processIntervals.Count > 0)
            {
                // Each following chart moves down by one chart height plus a 10 px gap.
                DrawProcessIntervalChart(canvas, left, top + chartHeight + 10, chartWidth, chartHeight, now, 60000);
            }
            if (seriesSamples.Count > 0)
            {
                DrawSeriesChart(canvas, left, top + (chartHeight + 10) * 2, chartWidth, chartHeight, now, 60000);
            }
        }
    }
    
    /// <summary>
    /// Draws the frame difference and FPS dots over a 60-second window. The left axis uses a fixed
    /// 0 to 10 difference scale, and the right axis uses a fixed 0 to 100 FPS scale.
    /// </summary>
    private void DrawFrameRateChart(SKCanvas canvas, int left, int top, int width, int height, long now, int windowMs)
    {
        bool showDiff = frameDiffs.Count > 0;
        bool showSourceFps = sourceFpsSamples.Count > 0;
        bool showRawFps = rawSourceFpsSamples.Count > 0;
        if (!showDiff && !showSourceFps && !showRawFps)
        {
            return;
        }
        // The x position of every dot is measured from this start, so the left edge is 60 seconds
        // ago and the right edge is now.
        long windowStart = now - windowMs;
        // Buffers can still hold samples older than the window, because only the list being
        // recorded into is pruned, and pruning uses that record time rather than this drawing
        // time.
        List<FrameDiffSample> visibleDiffs = new List<FrameDiffSample>();
        for (int i = 0; i < frameDiffs.Count; i++)
        {
            FrameDiffSample diffSample = frameDiffs[i];
            if (diffSample.TimestampMs >= windowStart)
            {
                visibleDiffs.Add(diffSample);
            }
        }
        List<SourceFpsSample> visibleSourceFps = new List<SourceFpsSample>();
        for (int i = 0; i < sourceFpsSamples.Count; i++)
        {
            SourceFpsSample fpsSample = sourceFpsSamples[i];
            if (fpsSample.TimestampMs >= windowStart)
            {
                visibleSourceFps.Add(fpsSample);
            }
        }
        List<RawSourceFpsSample> visibleRawFps = new List<RawSourceFpsSample>();
        for (int i = 0; i < rawSourceFpsSamples.Count; i++)
        {
            RawSourceFpsSample rawSample = rawSourceFpsSamples[i];
            if (rawSample.TimestampMs >= windowStart)
            {
                visibleRawFps.Add(rawSample);
            }
        }
        // A series with samples buffered but none inside the window is hidden entirely, including
        // its legend entry.
        if (showDiff && visibleDiffs.Count == 0)
        {
            showDiff = false;
        }
        if (showSourceFps && visibleSourceFps.Count == 0)
        {
            showSourceFps = false;
        }
        if (showRawFps && visibleRawFps.Count == 0)
        {
            showRawFps = false;
        }
        if (!showDiff && !showSourceFps && !showRawFps)
        {
            return;
        }
        // Both vertical scales are fixed rather than fitted to the data.
        long maxDiff = 10L;
        double maxFps = 100.0;
        using (SKPaint backgroundPaint = new SKPaint
        {
            Color = SKColor.Parse("#00000099"),
            Style = SKPaintStyle.Fill
        })
        {
            // The backing rectangle is drawn first so the grid, dots and labels sit on top of it.
            canvas.DrawRect((float)left, (float)top, (float)width, (float)height, backgroundPaint);
        }
        using (SKPaint gridPaint = new SKPaint
        {
            Color = SKColor.Parse("#335544"),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 0.5f
        })
        {
            // Draws one horizontal line per unit of difference, 11 lines for 0 to 10. Example:
            // with a height of 113, step 5 lands 56 px above the bottom edge.
            for (long step = 0L; step <= maxDiff; step++)
            {
                int lineY = top + height - (int)((double)step / (double)maxDiff * (double)height);
                canvas.DrawLine((float)left, (float)lineY, (float)(left + width), (float)lineY, gridPaint);
            }
            // Seven vertical lines split the 60-second window into 10-second columns.
            for (int step = 0; step <= 6; step++)
            {
                int lineX = left + (int)((double)step / 6.0 * (double)width);
                canvas.DrawLine((float)lineX, (float)top, (float)lineX, (float)(top + height), gridPaint);
            }
        }
        using (SKPaint axisPaint = new SKPaint
        {
            Color = SKColor.Parse("#668866"),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1f
        })
        {
            canvas.DrawLine((float)left, (float)top, (float)left, (float)(top + height), axisPaint);
            canvas.DrawLine((float)left, (float)(top + height), (float)(left + width), (float)(top + height), axisPaint);
        }
        // The right-hand axis appears only when source FPS dots are drawn.
        if (showSourceFps)
        {
            using (SKPaint rightAxisPaint = new SKPaint
            {
                Color = SKColor.Parse("#6688aa"),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1f
            })
            {
                canvas.DrawLine((float)(left + width), (float)top, (float)(left + width), (float)(top + height), rightAxisPaint);
            }
        }
        using (SKPaint labelPaint = new SKPaint
        {
            Color = SKColor.Parse("#aaaaaa"),
            TextSize = 10f,
            IsAntialias = true
        })
        {
            // Difference labels are right-aligned 5 px left of the chart, one per grid line.
            if (showDiff)
            {
                labelPaint.TextAlign = SKTextAlign.Right;
                for (long step = 0L; step <= maxDiff; step++)
                {
                    int labelY = top + height - (int)((double)step / (double)maxDiff * (double)height);
                    string label = $"{step}";
                    canvas.DrawText(label, (float)(left - 5), (float)(labelY + 3), labelPaint);
                }
            }
            // FPS labels from 0 to 100 in steps of 10 sit just right of the chart. Raw FPS dots
            // use this scale, but the labels appear only when source FPS is also shown.
            if (showSourceFps)
            {
                labelPaint.TextAlign = SKTextAlign.Left;
                for (int step = 0; step <= 10; step++)
                {
                    double fpsValue = (double)step * 10.0;
                    int labelY = top + height - (int)(fpsValue / maxFps * (double)height);
                    string label = $"{(int)fpsValue}";
                    canvas.DrawText(label, (float)(left + width + 5), (float)(labelY + 3), labelPaint);
                }
            }
            // Time labels count seconds from the window start, so "0s" is at the left edge and
            // "60s" is at the right edge, which is now.
            labelPaint.TextAlign = SKTextAlign.Center;
            for (int step = 0; step <= 6; step++)
            {
                int labelX = left + (int)((double)step / 6.0 * (double)width);
                int seconds = step * 10;
                string label = $"{seconds}s";
                canvas.DrawText(label, (float)labelX, (float)(top + height + 18), labelPaint);
            }
        }
        if (showDiff)
        {
            using (SKPaint diffPaint = new SKPaint
            {
                Color = SKColor.Parse("#ff8833"),
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            })
            {
                for (int i = 0; i < visibleDiffs.Count; i++)
                {
                    FrameDiffSample diffSample = visibleDiffs[i];
                    // Example: a sample 15000 ms after windowStart has position 0.25, which with a
                    // width of 1820 is 455 px right of the left edge.
                    double position = (double)(diffSample.TimestampMs - windowStart) / (double)windowMs;
                    int pointX = left + (int)(position * (double)width);
                    // Negative differences are drawn on the baseline.
                    double value = Math.Max(0L, diffSample.Diff);
                    int pointY = top + height - (int)(value / (double)maxDiff * (double)height);
                    canvas.DrawCircle((float)pointX, (float)pointY, 1f, diffPaint);
                }
            }
        }
        // Raw FPS dots are drawn before source FPS dots, so blue source dots cover green raw dots
        // where they meet.
        if (showRawFps && visibleRawFps.Count > 0)
        {
            using (SKPaint rawFpsPaint = new SKPaint
            {
                Color = SKColor.Parse("#00ff00"),
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            })
            {
                for (int i = 0; i < visibleRawFps.Count; i++)
                {
                    RawSourceFpsSample rawSample = visibleRawFps[i];
                    double position = (double)(rawSample.TimestampMs - windowStart) / (double)windowMs;
                    int pointX = left + (int)(position * (double)width);
                    double value = Math.Max(0.0, rawSample.Fps);
                    int pointY = top + height - (int)(value / maxFps * (double)height);
                    canvas.DrawCircle((float)pointX, (float)pointY, 1f, rawFpsPaint);
                }
            }
        }
        if (showSourceFps && visibleSourceFps.Count > 0)
        {
            using (SKPaint sourceFpsPaint = new SKPaint
            {
                Color = SKColor.Parse("#5588ff"),
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            })
            {
                for (int i = 0; i < visibleSourceFps.Count; i++)
                {
                    SourceFpsSample fpsSample = visibleSourceFps[i];
                    double position = (double)(fpsSample.TimestampMs - windowStart) / (double)windowMs;
                    int pointX = left + (int)(position * (double)width);
                    double value = Math.Max(0.0, fpsSample.Fps);
                    int pointY = top + height - (int)(value / maxFps * (double)height);
                    canvas.DrawCircle((float)pointX, (float)pointY, 1f, sourceFpsPaint);
                }
            }
        }
        // Legend rows stack 13 px apart from 12 px below the top. A row is skipped once it would
        // fall within 10 px of the bottom edge.
        int legendY = top + 12;
        if (showDiff)
        {
            using (SKPaint legendPaint = new SKPaint
            {
                Color = SKColor.Parse("#ff8833"),
                TextSize = 9f,
                IsAntialias = true
            })
            {
                int legendX = left + 5;
                if (legendY < top + height - 10)
                {
                    canvas.DrawText("Frame diff", (float)legendX, (float)legendY, legendPaint);
                }
                legendY += 13;
            }
        }
        if (showRawFps)
        {
            using (SKPaint legendPaint = new SKPaint
            {
                Color = SKColor.Parse("#00ff00"),
                TextSize = 9f,
                IsAntialias = true
            })
            {
                int legendX = left + 5;
                if (legendY < top + height - 10)
                {
                    canvas.DrawText("Raw Source FPS", (float)legendX, (float)legendY, legendPaint);
                }
                legendY += 13;
            }
        }
        if (showSourceFps)
        {
            using (SKPaint legendPaint = new SKPaint
            {
                Color = SKColor.Parse("#5588ff"),
                TextSize = 9f,
                IsAntialias = true
            })
            {
                int legendX = left + 5;
                if (legendY < top + height - 10)
                {
                    canvas.DrawText("Source FPS", (float)legendX, (float)legendY, legendPaint);
                }
            }
        }
    }
    
    /// <summary>
    /// Draws bars for the gaps between RecordProcessInterval calls over the last 60 seconds. The
    /// vertical scale is fitted to the largest gap in the window and rounded up by NiceMaxScale,
    /// and a white line marks the average gap of the last 10 seconds.
    /// </summary>
    private void DrawProcessIntervalChart(SKCanvas canvas, int left, int top, int width, int height, long now, int windowMs)
    {
        if (processIntervals.Count == 0)
        {
            return;
        }
        long windowStart = now - windowMs;
        // Only samples inside the window count toward the peak, so old spikes still in the buffer
        // do not stretch the scale.
        double peak = 0.0;
        for (int i = 0; i < processIntervals.Count; i++)
        {
            TransferStats stats = processIntervals[i];
            if (stats.BytesIn >= windowStart && stats.BytesOut > peak)
            {
                peak = stats.BytesOut;
            }
        }
        // With no positive gap in the window the whole chart is skipped, including its backing.
        if (peak <= 0.0)
        {
            return;
        }
        double scaleMax = NiceMaxScale(peak);
        int gridLines = GetIntervalGridLines(scaleMax);
        long averageWindowMs = 10000L;
        // The average covers only the last 10 seconds, while the bars span 60. A null result,
        // meaning no samples in that span, suppresses both the average line and its label.
        double? average = AverageInterval(processIntervals, now - averageWindowMs, now);
        using (SKPaint backgroundPaint = new SKPaint
        {
            Color = SKColor.Parse("#00000099"),
            Style = SKPaintStyle.Fill
        })
        {
            canvas.DrawRect((float)left, (float)top, (float)width, (float)height, backgroundPaint);
        }
        using (SKPaint gridPaint = new SKPaint
        {
            Color = SKColor.Parse("#443355"),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 0.5f
        })
        {
            // Draws gridLines + 1 evenly spaced lines from 0 up to scaleMax.
            for (int step = 0; step <= gridLines; step++)
            {
                double value = (double)step / (double)gridLines * scaleMax;
                int lineY = top + height - (int)(value / scaleMax * (double)height);
                canvas.DrawLine((float)left, (float)lineY, (float)(left + width), (float)lineY, gridPaint);
            }
            for (int step = 0; step <= 6; step++)
            {
                int lineX = left + (int)((double)step / 6.0 * (double)width);
                canvas.DrawLine((float)lineX, (float)top, (float)lineX, (float)(top + height), gridPaint);
            }
        }
        using (SKPaint axisPaint = new SKPaint
        {
            Color = SKColor.Parse("#666688"),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1f
        })
        {
            canvas.DrawLine((float)left, (float)top, (float)left, (float)(top + height), axisPaint);
            canvas.DrawLine((float)left, (float)(top + height), (float)(left + width), (float)(top + height), axisPaint);
        }
        using (SKPaint labelPaint = new SKPaint
        {
            Color = SKColor.Parse("#aaaaaa"),
            TextSize = 10f,
            IsAntialias = true
        })
        {
            labelPaint.TextAlign = SKTextAlign.Right;
            for (int step = 0; step <= gridLines; step++)
            {
                double value = (double)step / (double)gridLines * scaleMax;
                int labelY = top + height - (int)(value / scaleMax * (double)height);
                string label;
                // The label unit follows the scale. Below 1000 us the labels are whole
                // microseconds; below 10000 they are milliseconds with one decimal; above that
                // they are whole milliseconds. Example: a scaleMax of 2000 with 4 lines gives
                // 0.0ms, 0.5ms, 1.0ms, 1.5ms and 2.0ms.
                if (scaleMax < 1000.0)
                {
                    label = $"{(int)value}us";
                }
                else if (scaleMax < 10000.0)
                {
                    label = $"{value / 1000.0:F1}ms";
                }
                else
                {
                    label = $"{(int)(value / 1000.0)}ms";
                }
                canvas.DrawText(label, (float)(left - 5), (float)(labelY + 3), labelPaint);
                using SKPaint linePaint = new SKPaint
                {
                    Color = SKColor.Parse("#55443355"),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 0.5f
                };
                // Each labelled level gets a second line over the grid line drawn earlier, in its
                // own colour.
                canvas.DrawLine((float)left, (float)labelY, (float)(left + width), (float)labelY, linePaint);
            }
            labelPaint.TextAlign = SKTextAlign.Center;
            // Labels every 10 seconds, with minor ticks below the axis at each whole second in
            // between.
            for (int step = 0; step <= 6; step++)
            {
                int labelX = left + (int)((double)step / 6.0 * (double)width);
                int seconds = step * 10;
                string label = $"{seconds}s";
                canvas.DrawText(label, (float)labelX, (float)(top + height + 18), labelPaint);
                using SKPaint tickPaint = new SKPaint
                {
                    Color = SKColor.Parse("#666688"),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 0.5f
                };
                // For the last label the first tickSecond is 61, so the loop breaks at once and no
                // tick is drawn past the right edge.
                for (int subStep = 1; subStep < 10; subStep++)
                {
                    if (step != 6 || subStep != 10)
                    {
                        int tickSecond = step * 10 + subStep;
                        if (tickSecond > 60)
                        {
                            break;
                        }
                        int tickX = left + (int)((double)tickSecond / 60.0 * (double)width);
                        canvas.DrawLine((float)tickX, (float)(top + height), (float)tickX, (float)(top + height + 5), tickPaint);
                    }
                }
            }
        }
        // The line is drawn only when the average fits the scale. A wide black stroke goes under a
        // thinner white one so the line stays visible over bars of any colour.
        if (average.HasValue && average.Value > 0.0 && average.Value <= scaleMax)
        {
            using (SKPaint outlinePaint = new SKPaint
            {
                Color = SKColor.Parse("#000000"),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 3f,
                IsAntialias = true
            })
            {
                int averageY = top + height - (int)(average.Value / scaleMax * (double)height);
                canvas.DrawLine((float)left, (float)averageY, (float)(left + width), (float)averageY, outlinePaint);
            }
            using (SKPaint averagePaint = new SKPaint
            {
                Color = SKColor.Parse("#ffffff"),
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1.5f,
                IsAntialias = true
            })
            {
                int averageY = top + height - (int)(average.Value / scaleMax * (double)height);
                canvas.DrawLine((float)left, (float)averageY, (float)(left + width), (float)averageY, averagePaint);
            }
        }
        using (SKPaint barPaint = new SKPaint
        {
            Color = SKColor.Parse("#ff6b6b"),
            Style = SKPaintStyle.Fill,
            IsAntialias = true
        })
        {
            // Bar width is about one 240th of the chart and at least 1 px. Example: a width of
            // 1820 gives bars about 7.58 px wide.
            double barWidth = Math.Max(1.0, (double)width / 240.0);
            for (int i = 0; i < processIntervals.Count; i++)
            {
                TransferStats stats = processIntervals[i];
                if (stats.BytesIn >= windowStart)
                {
                    double position = (double)(stats.BytesIn - windowStart) / (double)windowMs;
                    int barX = left + (int)(position * (double)width);
                    // Only a peak above the 100000 cap in NiceMaxScale can exceed scaleMax, so
                    // clamping keeps such bars inside the chart.
                    double value = Math.Min(stats.BytesOut, scaleMax);
                    int barHeight = (int)(value / scaleMax * (double)height);
                    int barY = top + height - barHeight;
                    canvas.DrawRect((float)barX, (float)barY, (float)barWidth, (float)barHeight, barPaint);
                }
            }
        }
        // The average label is drawn after the bars so they do not cover it.
        if (average.HasValue && average.Value > 0.0 && average.Value <= scaleMax)
        {
            using SKPaint averageTextPaint = new SKPaint
            {
                Color = SKColor.Parse("#ffffff"),
                TextSize = 9f,
                IsAntialias = true
            };
            // The average is in microseconds, so dividing by 1000 shows milliseconds. Example:
            // 16667 shows as "Avg 16.667ms".
            string averageText = $"Avg {average.Value / 1000.0:F3}ms";
            averageTextPaint.TextAlign = SKTextAlign.Right;
            int textX = left + width - 5;
            // The label sits 5 px above the average line. When the line is near the top edge, the
            // label is moved down to top + 15 so it stays inside the chart.
            int textY = top + height - (int)(average.Value / scaleMax * (double)height) - 5;
            if (textY < top + 10)
            {
                textY = top + 15;
            }
            canvas.DrawText(averageText, (float)textX, (float)textY, averageTextPaint);
        }
        using SKPaint legendPaint = new SKPaint
        {
            Color = SKColor.Parse("#ff6b6b"),
            TextSize = 9f,
            IsAntialias = true
        };
        int legendX = left + 5;
        // At a 113 px height this 12 px offset always passes the check below.
        int legendY = top + 12;
        if (legendY < top + height - 10)
        {
            canvas.DrawText("OnProcess interval", (float)legendX, (float)legendY, legendPaint);
        }
    }
    
    /// <summary>
    /// Draws each named series as coloured bars on one shared fitted scale over the last 60
    /// seconds. The series are ranked by their in-window peak, and names are listed as a legend in
    /// rank order.
    /// </summary>
    private void DrawSeriesChart(SKCanvas canvas, int left, int top, int width, int height, long now, int windowMs)
    {
        if (seriesSamples.Count == 0)
        {
            return;
        }
        long windowStart = now - windowMs;
        // The peak is taken across all names, so every series shares one vertical scale.
        double peak = 0.0;
        foreach (KeyValuePair<string, List<TimedSample>> pair in seriesSamples)
        {
            List<TimedSample> samples = pair.Value;
            for (int i = 0; i < samples.Count; i++)
            {
                TimedSample sample = samples[i];
                if (sample.TimestampMs >= windowStart && sample.ElapsedUs > peak)
                {
                    peak = sample.ElapsedUs;
                }
            }
        }
        // When every series has aged out of the window or holds only zeros, nothing is drawn, not
        // even the backing.
        if (peak <= 0.0)
        {
            return;
        }
        double scaleMax = NiceMaxScale(peak);
        // Uses the same rounding and grid-line thresholds as the interval chart, so both charts
        // label alike for the same peak.
        int gridLines = GetSeriesGridLines(scaleMax);
        using (SKPaint backgroundPaint = new SKPaint
        {
            Color = SKColor.Parse("#00000099"),
            Style = SKPaintStyle.Fill
        })
        {
            canvas.DrawRect((float)left, (float)top, (float)width, (float)height, backgroundPaint);
        }
        using (SKPaint gridPaint = new SKPaint
        {
            Color = SKColor.Parse("#333355"),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 0.5f
        })
        {
            for (int step = 0; step <= gridLines; step++)
            {
                double value = (double)step / (double)gridLines * scaleMax;
                int lineY = top + height - (int)(value / scaleMax * (double)height);
                canvas.DrawLine((float)left, (float)lineY, (float)(left + width), (float)lineY, gridPaint);
            }
            for (int step = 0; step <= 6; step++)
            {
                int lineX = left + (int)((double)step / 6.0 * (double)width);
                canvas.DrawLine((float)lineX, (float)top, (float)lineX, (float)(top + height), gridPaint);
            }
        }
        using (SKPaint axisPaint = new SKPaint
        {
            Color = SKColor.Parse("#666688"),
            Style = SKPaintStyle.Stroke,
            StrokeWidth = 1f
        })
        {
            canvas.DrawLine((float)left, (float)top, (float)left, (float)(top + height), axisPaint);
            canvas.DrawLine((float)left, (float)(top + height), (float)(left + width), (float)(top + height), axisPaint);
        }
        using (SKPaint labelPaint = new SKPaint
        {
            Color = SKColor.Parse("#aaaaaa"),
            TextSize = 10f,
            IsAntialias = true
        })
        {
            labelPaint.TextAlign = SKTextAlign.Right;
            for (int step = 0; step <= gridLines; step++)
            {
                double value = (double)step / (double)gridLines * scaleMax;
                int labelY = top + height - (int)(value / scaleMax * (double)height);
                string label;
                // Same unit rule as the interval chart: microseconds below 1000, one-decimal
                // milliseconds below 10000, whole milliseconds above.
                if (scaleMax < 1000.0)
                {
                    label = $"{(int)value}us";
                }
                else if (scaleMax < 10000.0)
                {
                    label = $"{value / 1000.0:F1}ms";
                }
                else
                {
                    label = $"{(int)(value / 1000.0)}ms";
                }
                canvas.DrawText(label, (float)(left - 5), (float)(labelY + 3), labelPaint);
                using SKPaint linePaint = new SKPaint
                {
                    Color = SKColor.Parse("#44333355"),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 0.3f
                };
                canvas.DrawLine((float)left, (float)labelY, (float)(left + width), (float)labelY, linePaint);
            }
            labelPaint.TextAlign = SKTextAlign.Center;
            for (int step = 0; step <= 6; step++)
            {
                int labelX = left + (int)((double)step / 6.0 * (double)width);
                int seconds = step * 10;
                string label = $"{seconds}s";
                canvas.DrawText(label, (float)labelX, (float)(top + height + 18), labelPaint);
                using SKPaint tickPaint = new SKPaint
                {
                    Color = SKColor.Parse("#666688"),
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 0.5f
                };
                // Minor ticks at each whole second between labels. As in the interval chart, the
                // last label breaks at tickSecond 61.
                for (int subStep = 1; subStep < 10; subStep++)
                {
                    if (step != 6 || subStep != 10)
                    {
                        int tickSecond = step * 10 + subStep;
                        if (tickSecond > 60)
                        {
                            break;
                        }
                        int tickX = left + (int)((double)tickSecond / 60.0 * (double)width);
                        canvas.DrawLine((float)tickX, (float)(top + height), (float)tickX, (float)(top + height + 5), tickPaint);
                    }
                }
            }
        }
        // Colours are picked by rank, not by name, so a series can change colour when its peak
        // moves it up or down the order. An eleventh series reuses the first colour.
        SKColor[] palette = new SKColor[]
        {
            SKColor.Parse("#ff4444"),
            SKColor.Parse("#44cc44"),
            SKColor.Parse("#6699ff"),
            SKColor.Parse("#ff8833"),
            SKColor.Parse("#cccc44"),
            SKColor.Parse("#aa55cc"),
            SKColor.Parse("#44cccc"),
            SKColor.Parse("#ff55aa"),
            SKColor.Parse("#88cc66"),
            SKColor.Parse("#ffaa55")
        };
        // Sorts by each series' largest in-window sample, highest first. A series with nothing in
        // the window ranks with a peak of zero.
        var sortedSeries = seriesSamples.OrderByDescending((KeyValuePair<string, List<TimedSample>> series) =>
        {
            TimedSample current = default;
            double seriesPeak = 0.0;
            foreach (TimedSample item in series.Value)
            {
                if (item.TimestampMs < windowStart)
                {
                    continue;
                }
                current = item;
                if (current.ElapsedUs > seriesPeak)
                {
                    seriesPeak = current.ElapsedUs;
                }
            }
            return seriesPeak;
        }).ToList();
        // The rank index chooses both the colour and the legend row, and it advances for skipped
        // series too, so rows and colours never shift between them.
        int seriesIndex = 0;
        foreach (KeyValuePair<string, List<TimedSample>> series in sortedSeries)
        {
            string seriesName = series.Key;
            List<TimedSample> samples = series.Value;
            SKColor color = palette[seriesIndex % palette.Length];
            // A series with fewer than two stored samples gets only its name. The count covers all
            // buffered samples, not only those inside the window.
            if (samples.Count < 2)
            {
                using (SKPaint namePaint = new SKPaint
                {
                    Color = color,
                    TextSize = 9f,
                    IsAntialias = true
                })
                {
                    int nameX = left + 5;
                    // Rows step 13 px down in rank order. With a height of 113 only ranks 0 to 6
                    // fit above the cut-off at top + 103.
                    int nameY = top + 12 + seriesIndex * 13;
                    if (nameY < top + height - 10)
                    {
                        canvas.DrawText(seriesName, (float)nameX, (float)nameY, namePaint);
                    }
                }
                seriesIndex++;
                continue;
            }
            // Bars are drawn in rank order, so lower-peak series paint over taller ones wherever
            // they share an x position.
            using (SKPaint barPaint = new SKPaint
            {
                Color = color,
                Style = SKPaintStyle.Fill,
                IsAntialias = true
            })
            {
                double barWidth = Math.Max(1.0, (double)width / 240.0);
                for (int i = 0; i < samples.Count; i++)
                {
                    TimedSample sample = samples[i];
                    if (sample.TimestampMs >= windowStart)
                    {
                        double position = (double)(sample.TimestampMs - windowStart) / (double)windowMs;
                        int barX = left + (int)(position * (double)width);
                        double value = Math.Min(sample.ElapsedUs, scaleMax);
                        int barHeight = (int)(value / scaleMax * (double)height);
                        int barY = top + height - barHeight;
                        canvas.DrawRect((float)barX, (float)barY, (float)barWidth, (float)barHeight, barPaint);
                    }
                }
            }
            using (SKPaint namePaint = new SKPaint
            {
                Color = color,
                TextSize = 9f,
                IsAntialias = true
            })
            {
                int nameX = left + 5;
                int nameY = top + 12 + seriesIndex * 13;
                if (nameY < top + height - 10)
                {
                    canvas.DrawText(seriesName, (float)nameX, (float)nameY, namePaint);
                }
            }
            seriesIndex++;
        }
        using SKPaint titlePaint = new SKPaint
        {
            Color = SKColor.Parse("#aaaaaa"),
            TextSize = 9f,
            IsAntialias = true
        };
        int titleX = left + 5;
        // The title sits on the same y where legend rows stop being drawn, so the two do not
        // overlap.
        int titleY = top + height - 10;
        canvas.DrawText("Presenter execution time", (float)titleX, (float)titleY, titlePaint);
    }
    
    /// <summary>
    /// Rounds a peak up to a round scale maximum of the form 1, 2, 5 or 10 times a power of ten,
    /// capped at 100000. Non-positive input gets a fixed scale of 10000.
    /// </summary>
    private double NiceMaxScale(double value)
    {
        if (value <= 0.0)
        {
            return 10000.0;
        }
        // Splits the value into a power of ten and a fraction between 1 and 10. Example: 1234
        // gives an exponent of 3, a magnitude of 1000 and a fraction of 1.234.
        int exponent = (int)Math.Floor(Math.Log10(value));
        double magnitude = Math.Pow(10.0, exponent);
        double fraction = value / magnitude;
        // A fraction up to 1.5 rounds up to the next whole number: 1.234 becomes 2000, while
        // exactly 1000 stays 1000.
        if (fraction <= 1.5)
        {
            return Math.Min(Math.Ceiling(fraction) * magnitude, 100000.0);
        }
        // Example: 1800 has a fraction of 1.8 and becomes 2000.
        if (fraction <= 2.0)
        {
            return Math.Min(2.0 * magnitude, 100000.0);
        }
        // Any fraction above 2 and up to 5 becomes 5. Example: 3700 becomes 5000.
        if (fraction <= 5.0)
        {
            return Math.Min(Math.Ceiling(fraction / 5.0) * 5.0 * magnitude, 100000.0);
        }
        // Any fraction above 5 becomes 10 times the magnitude. Example: 7000 becomes 10000. A
        // value of 250000 would give 500000 but is capped to 100000.
        return Math.Min(Math.Ceiling(fraction / 10.0) * 10.0 * magnitude, 100000.0);
    }
    
    private int GetIntervalGridLines(double scaleMax)
    {
        if (scaleMax <= 5000.0)
        {
            return 4;
        }
        if (scaleMax <= 20000.0)
        {
            return 4;
        }
        return 5;
    }
    
    /// <summary>
    /// Same thresholds as GetIntervalGridLines: 4 divisions up to 20000, otherwise 5.
    /// </summary>
    private int GetSeriesGridLines(double scaleMax)
    {
        if (scaleMax <= 5000.0)
        {
            return 4;
        }
        if (scaleMax <= 20000.0)
        {
            return 4;
        }
        return 5;
    }
    
    /// <summary>
    /// Mean of the gaps whose sample time in BytesIn lies in the inclusive range from fromMs to
    /// toMs, in microseconds. Returns null when no sample falls inside the range, so callers never
    /// divide by zero.
    /// </summary>
    private double? AverageInterval(List<TransferStats> intervals, long fromMs, long toMs)
    {
        double sum = 0.0;
        int count = 0;
        for (int i = 0; i < intervals.Count; i++)
        {
            TransferStats stats = intervals[i];
            if (stats.BytesIn >= fromMs && stats.BytesIn <= toMs)
            {
                sum += stats.BytesOut;
                count++;
            }
        }
        if (count == 0)
        {
            return null;
        }
        return sum / (double)count;
    }
    
    /// <summary>
    /// Empties every buffer under the lock, including the dictionary keys. The Stopwatch baseline
    /// for intervals is kept.
    /// </summary>
    public void Reset()
    {
        lock (syncRoot)
        {
            seriesSamples.Clear();
            processIntervals.Clear();
            frameDiffs.Clear();
            sourceFpsSamples.Clear();
            rawSourceFpsSamples.Clear();
        }
    }

    // Names the PerformanceProfiler callers use (joined from src/PerformanceProfiler.cs).
    public void RecordPresenterExecution(string name, long elapsedUs) => RecordSeriesSample(name, elapsedUs);
    /// <summary>
    /// Each RecordFrame call closes one interval, so the middle chart shows the time between
    /// consecutive RecordFrame calls.
    /// </summary>
    public void RecordFrame() => RecordProcessInterval();
    /// <summary>
    /// Passes the canvas size straight to DrawCharts, which derives all chart positions from it.
    /// </summary>
    public void Draw(SKCanvas canvas, int width, int height) => DrawCharts(canvas, width, height);
    // Both presenters call it so; the frame difference it passes is what RecordFrameDiff plots.
    public void RecordFrameDelta(long diff) => RecordFrameDiff(diff);
}
