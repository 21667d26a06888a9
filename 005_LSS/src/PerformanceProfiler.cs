/*
 * Keeps five rolling time series under one lock: presenter execution times per name, intervals
 * between RecordFrame calls, frame-diff values, and two fps series. It renders them with SkiaSharp
 * as up to three stacked graphs. Each Record method stamps its sample with the current millisecond
 * time, appends it, and compacts its own list so only samples from the last MAX_AGE_MS remain;
 * other lists are pruned only when they next receive a sample. Draw takes the same lock and fixes
 * a 60-second window ending now. Each graph then filters to that window, scales its Y axis, and
 * paints background, grid, labels, data and legend in that order.
 */
using System;
using System.Collections.Generic;
using FenbeRa.SystemUtils;
/// <summary>
/// Performance profiler that keeps the last minute of presenter execution times, frame intervals,
/// frame diffs and source frame rates, and draws them as graphs.
/// </summary>
public sealed class PerformanceProfiler
{
    // Presenter execution times by name
    private readonly System.Collections.Generic.Dictionary<string, List<MediaSegment>> _func = new();
    /// <summary>
    /// Source fps samples from RecordSourceFps: Ticks is the recording time in ms and Value the
    /// fps, plotted as blue dots against the 0–100 right axis.
    /// </summary>
    private readonly List<TimedValue> _signal = new();
    /// <summary>
    /// Frame intervals from RecordFrame: Sent is the sample time mapped onto the millisecond clock
    /// by BusyTimerNow, and Received is the interval since the previous call in microseconds.
    /// </summary>
    private readonly List<CounterPair> _timing = new();
    /// <summary>
    /// Raw fps samples from RecordRawSourceFps: Start is the recording time in ms and Speed the
    /// fps, plotted as green dots on the same 0–100 scale as _signal.
    /// </summary>
    private readonly List<Timing> _sourceFps = new();
    /// <summary>
    /// Frame diff samples: Read is the recording time in ms and Written the value, drawn as orange
    /// dots against the 0–10 left axis.
    /// </summary>
    private readonly List<TransferCounters> _frameDiff = new();
    /// <summary>
    /// Stopwatch reading taken at construction, paired with _busyTimerStartWallMs from the same
    /// initialization; BusyTimerNow measures elapsed Stopwatch time from here and adds it to that
    /// millisecond value.
    /// </summary>
    private readonly long _busyTimerStart = System.Diagnostics.Stopwatch.GetTimestamp();
    private readonly long _busyTimerStartWallMs = MiscSystemUtils.CurrentTimeMs;
    /// <summary>
    /// Stopwatch timestamp of the previous RecordFrame call, null until the first call, which
    /// therefore records no interval. Reset leaves it untouched, so the first frame after a Reset
    /// still measures from the last frame before it.
    /// </summary>
    private long? _lastProcessTimestamp;
    /// <summary>
    /// Appends one sample for the given name, creating its list on first use. Start takes the
    /// current ms time and End holds the passed value as-is, which DrawFuncGraph uses as the bar
    /// height. Only the lists are pruned: a name's key is never removed, even when its list
    /// empties.
    /// </summary>
    public void RecordPresenterExecution(string name, long ms) {
        lock (_lock)
        {
            long now = MiscSystemUtils.CurrentTimeMs;
            if (!_func.ContainsKey(name))
                _func[name] = new List<MediaSegment>();
            MediaSegment entry = new MediaSegment { Label = name, Start = now, End = ms };
            _func[name].Add(entry);
            PruneFunc(now);
        }
    }
    /// <summary>
    /// Measures the time since the previous call with the high-resolution Stopwatch and stores it
    /// in microseconds. At a 10 MHz Stopwatch frequency, calls 166,670 ticks apart become 16,667
    /// µs.
    /// </summary>
    public void RecordFrame()
    {
        lock (_lock)
        {
            long now = System.Diagnostics.Stopwatch.GetTimestamp();
            // The first call only arms the timer, since there is no earlier frame to measure
            // against.
            if (!_lastProcessTimestamp.HasValue)
            {
                _lastProcessTimestamp = now;
                return;
            }
            long last = _lastProcessTimestamp.Value;
            long us = TicksToMicroseconds(now - last);
            _lastProcessTimestamp = now;
            // The same timestamp feeds both the interval and the sample time, so the bar is placed
            // at the instant the interval ended.
            long wall = BusyTimerNow(now);
            CounterPair entry = new CounterPair { Sent = wall, Received = us };
            _timing.Add(entry);
            // Pruned against the converted time rather than MiscSystemUtils.CurrentTimeMs, keeping
            // the age check in the same base as Sent.
            PruneTiming(wall);
        }
    }
    /// <summary>
    /// Maps a Stopwatch timestamp onto the construction-time anchor: elapsed ticks become rounded
    /// ms added to _busyTimerStartWallMs. Example: with Frequency 10,000,000 and 25,000,000 ticks
    /// since construction, the result is the start value plus 2,500.
    /// </summary>
    private long BusyTimerNow(long ts) {
        long elapsedMs = (long)System.Math.Round((ts - _busyTimerStart) * 1000.0 / System.Diagnostics.Stopwatch.Frequency);
        return _busyTimerStartWallMs + elapsedMs;
    }
    /// <summary>
    /// Records a source fps sample stamped with the current ms time, then drops expired samples
    /// from _signal only.
    /// </summary>
    public void RecordSourceFps(double fps)
    {
        lock (_lock)
        {
            long now = MiscSystemUtils.CurrentTimeMs;
            TimedValue entry = new TimedValue { Ticks = now, Value = fps };
            _signal.Add(entry);
            PruneSignal(now);
        }
    }
    /// <summary>
    /// Same as RecordSourceFps but feeds _sourceFps, drawn in green beside the blue series.
    /// </summary>
    public void RecordRawSourceFps(double fps)
    {
        lock (_lock)
        {
            long now = MiscSystemUtils.CurrentTimeMs;
            Timing entry = new Timing { Start = now, Speed = fps };
            _sourceFps.Add(entry);
            PruneSourceFps(now);
        }
    }
    /// <summary>
    /// Records one frame diff value stamped with the current ms time; negative values are kept here
    /// and only clamped to zero when drawn.
    /// </summary>
    public void RecordFrameDiff(long value)
    {
        lock (_lock)
        {
            long now = MiscSystemUtils.CurrentTimeMs;
            TransferCounters entry = new TransferCounters { Read = now, Written = value };
            _frameDiff.Add(entry);
            PruneFrameDiff(now);
        }
    }
    /// <summary>
    /// Removes samples older than MAX_AGE_MS in one pass by compacting survivors to the front in
    /// order, then cutting the tail with a single RemoveRange. The bound is inclusive: with now =
    /// 100,000, a sample at 40,000 (age 60,000) stays and one at 39,999 goes. Must run under _lock;
    /// the other Prune methods follow the same pattern.
    /// </summary>
    private void PruneFrameDiff(long now)
    {
        int write = 0;
        for (int i = 0; i < _frameDiff.Count; i++) {
            if (now - _frameDiff[i].Read <= MAX_AGE_MS) {
                // Skips the self-copy while nothing has been removed yet.
                if (write != i)
                    _frameDiff[write] = _frameDiff[i];
                write++;
            }
        }
        // Count - write is zero when nothing expired, making RemoveRange a no-op.
        _frameDiff.RemoveRange(write, _frameDiff.Count - write);
    }
    /// <summary>
    /// Same compaction as PruneFrameDiff, keyed on Ticks.
    /// </summary>
    private void PruneSignal(long now)
    {
        int write = 0;
        for (int i = 0; i < _signal.Count; i++) {
            if (now - _signal[i].Ticks <= MAX_AGE_MS) {
                if (write != i)
                    _signal[write] = _signal[i];
                write++;
            }
        }
        _signal.RemoveRange(write, _signal.Count - write);
    }
    /// <summary>
    /// Same compaction, keyed on Start.
    /// </summary>
    private void PruneSourceFps(long now)
    {
        int write = 0;
        for (int i = 0; i < _sourceFps.Count; i++) {
            if (now - _sourceFps[i].Start <= MAX_AGE_MS) {
                if (write != i)
                    _sourceFps[write] = _sourceFps[i];
                write++;
            }
        }
        _sourceFps.RemoveRange(write, _sourceFps.Count - write);
    }
    /// <summary>
    /// Converts Stopwatch ticks to whole microseconds using the reported Frequency, rounding to
    /// nearest. Because 1e6 is a double, the multiplication happens in double and cannot overflow
    /// long.
    /// </summary>
    private static long TicksToMicroseconds(long ticks)
    {
        double us = ticks * 1e6 / System.Diagnostics.Stopwatch.Frequency;
        return (long)System.Math.Round(us);
    }
    /// <summary>
    /// Applies the compaction to each name's list in place. Only the list contents change, not the
    /// dictionary, so iterating it with foreach is allowed. Names whose lists become empty stay as
    /// keys, so _func.Count keeps counting them.
    /// </summary>
    private void PruneFunc(long now)
    {
        foreach (KeyValuePair<string, List<MediaSegment>> kvp in _func) {
            List<MediaSegment> list = kvp.Value;
            int write = 0;
            for (int i = 0; i < list.Count; i++) {
                if (now - list[i].Start <= MAX_AGE_MS) {
                    if (write != i)
                        list[write] = list[i];
                    write++;
                }
            }
            list.RemoveRange(write, list.Count - write);
        }
    }
    /// <summary>
    /// Same compaction for _timing, keyed on Sent; the caller passes the BusyTimerNow-converted
    /// time.
    /// </summary>
    private void PruneTiming(long now)
    {
        int write = 0;
        for (int i = 0; i < _timing.Count; i++) {
            if (now - _timing[i].Sent <= MAX_AGE_MS) {
                if (write != i)
                    _timing[write] = _timing[i];
                write++;
            }
        }
        _timing.RemoveRange(write, _timing.Count - write);
    }
    // --- Draw ---
    private const int MAX_AGE_MS = 60000;
    /// <summary>
    /// Left margin for the row labels; Draw subtracts it on the right as well, where the source
    /// graph's fps labels go.
    /// </summary>
    private const int PAD_LEFT = 50;
    /// <summary>
    /// Distance from the canvas bottom used to place the top of the first graph; Draw subtracts a
    /// further 35 px.
    /// </summary>
    private const int PAD_BOT = 360;
    private const int PAD_GRAPH_SPACING = 10;
    /// <summary>
    /// Guards all five series and _lastProcessTimestamp. Every public method takes it, and the
    /// private Draw, Prune and helper methods expect the caller to hold it.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Renders up to three graphs stacked downward from height - PAD_BOT - 35, each 113 px tall
    /// with 10 px between them, so a graph's position does not depend on whether the ones above it
    /// were drawn. Example: width 1920 and height 1080 give 1820 px wide graphs with tops at 685,
    /// 808 and 931. Nothing is drawn when every series is empty.
    /// </summary>
    public void Draw(SkiaSharp.SKCanvas canvas, int width, int height)
    {
        lock (_lock)
        {
            // One now value is shared by all three graphs so their time windows line up.
            long now = MiscSystemUtils.CurrentTimeMs;
            bool hasData = _func.Count > 0 || _timing.Count > 0 || _frameDiff.Count > 0 || _signal.Count > 0 || _sourceFps.Count > 0;
            if (!hasData)
                return;
            int graphWidth = width - PAD_LEFT * 2;
            int graphHeight = 113;
            int graphX = PAD_LEFT;
            int graphTop = height - PAD_BOT - 35;
            // The source graph is entered only when frame-diff samples exist, so fps samples alone
            // do not draw it even though hasData counts them.
            if (_frameDiff.Count > 0)
                DrawSourceGraph(canvas, graphX, graphTop, graphWidth, graphHeight, now, MAX_AGE_MS);
            if (_timing.Count > 0)
                DrawBusyGraph(canvas, graphX, graphTop + graphHeight + PAD_GRAPH_SPACING, graphWidth, graphHeight, now, MAX_AGE_MS);
            if (_func.Count > 0)
                DrawFuncGraph(canvas, graphX, graphTop + (graphHeight + PAD_GRAPH_SPACING) * 2, graphWidth, graphHeight, now, MAX_AGE_MS);
        }
    }
    /// <summary>
    /// Plots three point series over the window from now - winMs to now: frame diffs against a
    /// fixed 0–10 left scale and both fps series against a fixed 0–100 right scale. Each list is
    /// first copied into a filtered local list, so later steps see only in-window samples. Time
    /// runs left to right from the window start to now.
    /// </summary>
    private void DrawSourceGraph(SkiaSharp.SKCanvas canvas, int gx, int gy, int gw, int gh, long now, int winMs)
    {
        bool hasSource = _frameDiff.Count > 0;
        bool hasSourceFps = _signal.Count > 0;
        bool hasRawFps = _sourceFps.Count > 0;
        if (!hasSource && !hasSourceFps && !hasRawFps)
            return;
        long graphStart = now - winMs;
        List<TransferCounters> raw = new List<TransferCounters>();
        TransferCounters r;
        for (int i = 0; i < _frameDiff.Count; i++) { r = _frameDiff[i]; if (r.Read >= graphStart) raw.Add(r); }
        List<TimedValue> rs = new List<TimedValue>();
        TimedValue s;
        for (int i = 0; i < _signal.Count; i++) { s = _signal[i]; if (s.Ticks >= graphStart) rs.Add(s); }
        List<Timing> rawf = new List<Timing>();
        Timing rf;
        for (int i = 0; i < _sourceFps.Count; i++) { rf = _sourceFps[i]; if (rf.Start >= graphStart) rawf.Add(rf); }
        // Flags are recomputed after filtering, so stale samples not yet pruned do not produce
        // axes, labels or legend entries.
        if (hasSource && raw.Count == 0) hasSource = false;
        if (hasSourceFps && rs.Count == 0) hasSourceFps = false;
        if (hasRawFps && rawf.Count == 0) hasRawFps = false;
        if (!hasSource && !hasSourceFps && !hasRawFps)
            return;
        // Top of the left axis for frame diffs and also the number of grid rows, one unit per row.
        long MAX_FPS = 10;
        // Source FPS: 10 rows, 0-100 range
        double fpsRange = 100;
        // Background
        using (SkiaSharp.SKPaint bg = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#00000099"), Style = SkiaSharp.SKPaintStyle.Fill }) {
            canvas.DrawRect(gx, gy, gw, gh, bg);
        }
        // Grid: 10 rows, 6 verticals for time
        using (SkiaSharp.SKPaint gridPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#335544"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 0.5f }) {
            for (long row = 0; row <= MAX_FPS; row++) {
                double frac = (double)row;
                // Row 5 of 10 with gh = 113 lands 56 px above the bottom, since (int)(0.5 * 113) =
                // 56.
                int y = gy + gh - (int)(frac / MAX_FPS * gh);
                canvas.DrawLine(gx, y, gx + gw, y, gridPaint);
            }
            // Six vertical divisions of 10 s each across the 60 s window.
            for (int v = 0; v <= 6; v++) {
                int x = gx + (int)(v / 6.0 * gw);
                canvas.DrawLine(x, gy, x, gy + gh, gridPaint);
            }
        }
        // Axes
        using (SkiaSharp.SKPaint axisPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#668866"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 1f }) {
            canvas.DrawLine(gx, gy, gx, gy + gh, axisPaint);
            canvas.DrawLine(gx, gy + gh, gx + gw, gy + gh, axisPaint);
        }
        // Right axis for Source FPS
        if (hasSourceFps) {
            // The right axis line appears only with the blue series; the green raw series shares
            // its scale but does not add the axis or its labels.
            using (SkiaSharp.SKPaint fpsLabelPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#6688aa"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 1f }) {
                canvas.DrawLine(gx + gw, gy, gx + gw, gy + gh, fpsLabelPaint);
            }
        }
        // Axis labels
        using (SkiaSharp.SKPaint labelPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#aaaaaa"), TextSize = 10, IsAntialias = true }) {
            // Left labels 0–10 are right-aligned 5 px left of the axis; the +3 shifts the text
            // down toward its grid line.
            if (hasSource)
            {
                labelPaint.TextAlign = SkiaSharp.SKTextAlign.Right;
                for (long row = 0; row <= MAX_FPS; row++) {
                    double prv = row;
                    int rowY = gy + gh - (int)(prv / MAX_FPS * gh);
                    string label = $"{row}";
                    canvas.DrawText(label, gx - 5, rowY + 3, labelPaint);
                }
            }
            if (hasSourceFps) {
                labelPaint.TextAlign = SkiaSharp.SKTextAlign.Left;
                // Right labels step 10 fps per row, matching the 10 grid rows drawn for the left
                // scale.
                for (int row = 0; row <= 10; row++) {
                    double val = row * 10;
                    int rowY = gy + gh - (int)(val / fpsRange * gh);
                    string label = $"{(int)val}";
                    canvas.DrawText(label, gx + gw + 5, rowY + 3, labelPaint);
                }
            }
            labelPaint.TextAlign = SkiaSharp.SKTextAlign.Center;
            // Time labels read 0s at the window start on the left and 60s at now on the right; the
            // text assumes winMs is 60,000.
            for (int v = 0; v <= 6; v++) {
                int labelX = gx + (int)(v / 6.0 * gw);
                int gSec = v * 10;
                string label = $"{gSec}s";
                canvas.DrawText(label, labelX, gy + gh + 18, labelPaint);
            }
        }
        // Frame diff (orange dots)
        if (hasSource)
        {
            using (SkiaSharp.SKPaint dimPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#ff8833"), Style = SkiaSharp.SKPaintStyle.Fill, IsAntialias = true })
                for (int i = 0; i < raw.Count; i++) {
                    TransferCounters e = raw[i];
                    // Fraction of the window elapsed: a sample 15,000 ms after graphStart in a
                    // 60,000 ms window sits at 0.25, which is 455 px into an 1820 px graph.
                    double gsecOfEntry = (double)(e.Read - graphStart) / winMs;
                    int x = gx + (int)(gsecOfEntry * gw);
                    // Negative values are clamped to the bottom edge.
                    double y = System.Math.Max(0, e.Written);
                    int yPixel = gy + gh - (int)(y / MAX_FPS * gh);
                    canvas.DrawCircle(x, yPixel, 1f, dimPaint);
                }
        }
        // Raw source FPS (green dots)
        if (hasRawFps && rawf.Count > 0)
        {
            using (SkiaSharp.SKPaint srcPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#00ff00"), Style = SkiaSharp.SKPaintStyle.Fill, IsAntialias = true })
                for (int i = 0; i < rawf.Count; i++) {
                    Timing e = rawf[i];
                    double gsecOfEntry = (double)(e.Start - graphStart) / winMs;
                    int x = gx + (int)(gsecOfEntry * gw);
                    double y = System.Math.Max(0, e.Speed);
                    int yPixel = gy + gh - (int)(y / fpsRange * gh);
                    canvas.DrawCircle(x, yPixel, 1f, srcPaint);
                }
        }
        // Source FPS (blue dots)
        if (hasSourceFps && rs.Count > 0)
        {
            using (SkiaSharp.SKPaint fpsPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#5588ff"), Style = SkiaSharp.SKPaintStyle.Fill, IsAntialias = true })
                for (int i = 0; i < rs.Count; i++) {
                    TimedValue e = rs[i];
                    double gsecOfEntry = (double)(e.Ticks - graphStart) / winMs;
                    int x = gx + (int)(gsecOfEntry * gw);
                    double y = System.Math.Max(0, e.Value);
                    int yPixel = gy + gh - (int)(y / fpsRange * gh);
                    canvas.DrawCircle(x, yPixel, 1f, fpsPaint);
                }
        }
        // Legend rows start 12 px below the top and move down 13 px only for series actually
        // shown; a row is drawn only while it stays more than 10 px above the bottom.
        int legendY = gy + 12;
        if (hasSource)
        {
            using (SkiaSharp.SKPaint legendPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#ff8833"), TextSize = 9, IsAntialias = true }) {
                int lx = gx + 5;
                if (legendY < gy + gh - 10) canvas.DrawText("Frame diff", lx, legendY, legendPaint);
                legendY += 13;
            }
        }
        if (hasRawFps)
        {
            using (SkiaSharp.SKPaint legendPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#00ff00"), TextSize = 9, IsAntialias = true }) {
                int lx = gx + 5;
                if (legendY < gy + gh - 10) canvas.DrawText("Raw Source FPS", lx, legendY, legendPaint);
                legendY += 13;
            }
        }
        if (hasSourceFps)
        {
            using (SkiaSharp.SKPaint legendPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#5588ff"), TextSize = 9, IsAntialias = true }) {
                int lx = gx + 5;
                if (legendY < gy + gh - 10) canvas.DrawText("Source FPS", lx, legendY, legendPaint);
            }
        }
    }
    /// <summary>
    /// Draws each in-window frame interval as a bar whose height is its microsecond value over a
    /// rounded scale maximum, plus a white line and label for the average of the last 10 seconds.
    /// The scale comes from the largest in-window interval passed through NiceMaxBar. When no
    /// positive interval is in the window, nothing is drawn, not even the background.
    /// </summary>
    private void DrawBusyGraph(SkiaSharp.SKCanvas canvas, int gx, int gy, int gw, int gh, long now, int winMs)
    {
        if (_timing.Count == 0)
            return;
        long graphStart = now - winMs;
        double maxMsMax = 0;
        CounterPair entry;
        // Only samples at or after graphStart count, since _timing is pruned only when a frame is
        // recorded and may still hold older entries.
        for (int i = 0; i < _timing.Count; i++) { entry = _timing[i]; if (entry.Sent >= graphStart) { if (entry.Received > maxMsMax) maxMsMax = entry.Received; } }
        if (maxMsMax <= 0) return;
        // Example: a largest interval of 16,667 µs rounds to 20,000, and MaxRowsForMax gives 4
        // rows labelled 0ms, 5ms, 10ms, 15ms and 20ms.
        double maxMs = NiceMaxBar(maxMsMax);
        int rows = MaxRowsForMax(maxMs);
        // Average over the last 10 seconds
        double? avgMs = MeanInWindow(_timing, now - 10000, now);
        // Background
        using (SkiaSharp.SKPaint bg = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#00000099"), Style = SkiaSharp.SKPaintStyle.Fill }) {
            canvas.DrawRect(gx, gy, gw, gh, bg);
        }
        // Grid
        using (SkiaSharp.SKPaint gridPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#443355"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 0.5f }) {
            for (int row = 0; row <= rows; row++) {
                double ms = (double)row / rows * maxMs;
                int y = gy + gh - (int)(ms / maxMs * gh);
                canvas.DrawLine(gx, y, gx + gw, y, gridPaint);
            }
            for (int v = 0; v <= 6; v++) {
                int x = gx + (int)(v / 6.0 * gw);
                canvas.DrawLine(x, gy, x, gy + gh, gridPaint);
            }
        }
        // Axes
        using (SkiaSharp.SKPaint axisPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#666688"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 1f }) {
            canvas.DrawLine(gx, gy, gx, gy + gh, axisPaint);
            canvas.DrawLine(gx, gy + gh, gx + gw, gy + gh, axisPaint);
        }
        // Vertical (time) labels and grid lines
        using (SkiaSharp.SKPaint labelPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#aaaaaa"), TextSize = 10, IsAntialias = true }) {
            labelPaint.TextAlign = SkiaSharp.SKTextAlign.Right;
            for (int row = 0; row <= rows; row++) {
                double ms = (double)row / rows * maxMs;
                int rowY = gy + gh - (int)(ms / maxMs * gh);
                // Values are microseconds. Below a 1,000 scale they print as whole us, below
                // 10,000 as ms with one decimal (2,500 becomes 2.5ms), and otherwise as whole ms.
                string label = maxMs < 1000 ? $"{(int)ms}us" : maxMs < 10000 ? $"{ms / 1000.0:F1}ms" : $"{(int)(ms / 1000)}ms";
                canvas.DrawText(label, gx - 5, rowY + 3, labelPaint);
                using (SkiaSharp.SKPaint subGridPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#55443355"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 0.5f }) { canvas.DrawLine(gx, rowY, gx + gw, rowY, subGridPaint); }
            }
            // Horizontal (sec) labels and minor grid lines (10 sec/division, 60 sec = 6 divisions)
            labelPaint.TextAlign = SkiaSharp.SKTextAlign.Center;
            for (int v = 0; v <= 6; v++) {
                int labelX = gx + (int)(v / 6.0 * gw);
                int gsec = v * 10;
                string label = $"{gsec}s";
                canvas.DrawText(label, labelX, gy + gh + 18, labelPaint);
                // Each 10 s division gets nine 5 px ticks below the axis, one per second; for v =
                // 6 the first index is 61, so the break stops ticks past the right edge.
                using (SkiaSharp.SKPaint subSmallGridPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#666688"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 0.5f }) { for (int sub = 1; sub < 10; sub++) { if (v == 6 && sub == 10) continue; int subIdx = v * 10 + sub; if (subIdx > 60) break; int subX = gx + (int)(subIdx / 60.0 * gw); canvas.DrawLine(subX, gy + gh, subX, gy + gh + 5, subSmallGridPaint); } }
            }
        }
        // Average line (black outline + white)
        if (avgMs.HasValue && avgMs.Value > 0 && avgMs.Value <= maxMs)
        {
            // The black 3 px line is drawn first and the 1.5 px white line over it, giving a white
            // line with a dark edge; reversing the order would hide the white. The 10 s average
            // window lies inside the 60 s window, so the average cannot exceed the largest
            // interval. The <= maxMs check therefore only fails when NiceMaxBar's 100,000 cap
            // falls below it.
            const float __boundary_width = 3f;
            const float __inner_width = 1.5f;
            using (SkiaSharp.SKPaint boundaryPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#000000"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = __boundary_width, IsAntialias = true }) {
                int avgY = gy + gh - (int)(avgMs.Value / maxMs * gh);
                canvas.DrawLine(gx, avgY, gx + gw, avgY, boundaryPaint);
            }
            using (SkiaSharp.SKPaint avgPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#ffffff"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = __inner_width, IsAntialias = true }) {
                int avgY = gy + gh - (int)(avgMs.Value / maxMs * gh);
                canvas.DrawLine(gx, avgY, gx + gw, avgY, avgPaint);
            }
        }
        // Interval bars
        using (SkiaSharp.SKPaint dimPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#ff6b6b"), Style = SkiaSharp.SKPaintStyle.Fill, IsAntialias = true })
        {
            // Bar width is 1/240 of the graph width, at least 1 px. For 1820 px that is about 7.6
            // px, so bars overlap when frames arrive more than four per second.
            double barWidth = System.Math.Max(1, gw / 240.0);
            for (int i = 0; i < _timing.Count; i++)
            {
                CounterPair e = _timing[i];
                if (e.Sent < graphStart) continue;
                double gsecOfEntry = (double)(e.Sent - graphStart) / winMs;
                int x = gx + (int)(gsecOfEntry * gw);
                // Intervals above the capped scale are drawn at full height rather than past the
                // top.
                double ms = System.Math.Min(e.Received, maxMs);
                int barH = (int)(ms / maxMs * gh);
                int y = gy + gh - barH;
                canvas.DrawRect(x, y, (float)barWidth, barH, dimPaint);
            }
        }
        // Average label
        if (avgMs.HasValue && avgMs.Value > 0 && avgMs.Value <= maxMs)
        {
            using (SkiaSharp.SKPaint labelPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#ffffff"), TextSize = 9, IsAntialias = true }) {
                // Converts µs to ms with three decimals, so 16,667 becomes Avg 16.667ms.
                string avgLabel = $"Avg {avgMs.Value / 1000.0:F3}ms";
                labelPaint.TextAlign = SkiaSharp.SKTextAlign.Right;
                int lx = gx + gw - 5;
                int ly = gy + gh - (int)(avgMs.Value / maxMs * gh) - 5;
                // Keeps the label inside the graph when the average line sits near the top.
                if (ly < gy + 10) ly = gy + 15;
                canvas.DrawText(avgLabel, lx, ly, labelPaint);
            }
        }
        // Legend
        using (SkiaSharp.SKPaint legendPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#ff6b6b"), TextSize = 9, IsAntialias = true })
        {
            int lx = gx + 5;
            int ly = gy + 12;
            if (ly < gy + gh - 10) canvas.DrawText("OnProcess interval", lx, ly, legendPaint);
        }
    }
    /// <summary>
    /// Plots every presenter name's samples as bars in one graph. All names share a scale set by
    /// the largest in-window End value across all names, rounded by NiceMaxBar. Names are ranked by
    /// their own in-window maximum, largest first, and that rank picks the color and label row.
    /// Names with smaller peaks are painted later and stay visible in front of taller bars at the
    /// same x.
    /// </summary>
    private void DrawFuncGraph(SkiaSharp.SKCanvas canvas, int gx, int gy, int gw, int gh, long now, int winMs)
    {
        if (_func.Count == 0)
            return;
        long startTime = now - winMs;
        double maxMsMax = 0;
        MediaSegment entry;
        foreach (KeyValuePair<string, List<MediaSegment>> kvp in _func) {
            List<MediaSegment> list = kvp.Value;
            for (int i = 0; i < list.Count; i++) { entry = list[i]; if (entry.Start >= startTime) { if (entry.End > maxMsMax) maxMsMax = entry.End; } }
        }
        if (maxMsMax <= 0) return;
        double maxMs = NiceMaxBar(maxMsMax);
        // MaxRowsForSource returns the same row counts as MaxRowsForMax.
        int rows = MaxRowsForSource(maxMs);
        // Background
        using (SkiaSharp.SKPaint bg = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#00000099"), Style = SkiaSharp.SKPaintStyle.Fill }) {
            canvas.DrawRect(gx, gy, gw, gh, bg);
        }
        // Grid
        using (SkiaSharp.SKPaint gridPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#333355"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 0.5f }) {
            for (int row = 0; row <= rows; row++) {
                double ms = (double)row / rows * maxMs;
                int y = gy + gh - (int)(ms / maxMs * gh);
                canvas.DrawLine(gx, y, gx + gw, y, gridPaint);
            }
            for (int v = 0; v <= 6; v++) {
                int x = gx + (int)(v / 6.0 * gw);
                canvas.DrawLine(x, gy, x, gy + gh, gridPaint);
            }
        }
        // Axes
        using (SkiaSharp.SKPaint axisPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#666688"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 1f }) {
            canvas.DrawLine(gx, gy, gx, gy + gh, axisPaint);
            canvas.DrawLine(gx, gy + gh, gx + gw, gy + gh, axisPaint);
        }
        // Vertical (time) labels and minor grid lines
        using (SkiaSharp.SKPaint labelPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#aaaaaa"), TextSize = 10, IsAntialias = true }) {
            labelPaint.TextAlign = SkiaSharp.SKTextAlign.Right;
            for (int row = 0; row <= rows; row++) {
                double ms = (double)row / rows * maxMs;
                int rowY = gy + gh - (int)(ms / maxMs * gh);
                string label = maxMs < 1000 ? $"{(int)ms}us" : maxMs < 10000 ? $"{ms / 1000.0:F1}ms" : $"{(int)(ms / 1000)}ms";
                canvas.DrawText(label, gx - 5, rowY + 3, labelPaint);
                using (SkiaSharp.SKPaint subGridPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#44333355"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 0.3f }) { canvas.DrawLine(gx, rowY, gx + gw, rowY, subGridPaint); }
            }
            // Horizontal (sec) labels and minor grid lines (10 sec/division, 60 sec = 6 divisions)
            labelPaint.TextAlign = SkiaSharp.SKTextAlign.Center;
            for (int v = 0; v <= 6; v++) {
                int labelX = gx + (int)(v / 6.0 * gw);
                int gsec = v * 10;
                string label = $"{gsec}s";
                canvas.DrawText(label, labelX, gy + gh + 18, labelPaint);
                using (SkiaSharp.SKPaint subSmallGridPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#666688"), Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 0.5f }) { for (int sub = 1; sub < 10; sub++) { if (v == 6 && sub == 10) continue; int subIdx = v * 10 + sub; if (subIdx > 60) break; int subX = gx + (int)(subIdx / 60.0 * gw); canvas.DrawLine(subX, gy + gh, subX, gy + gh + 5, subSmallGridPaint); } }
            }
        }
        // Per-name colored bars
        string[] colors = { "#ff4444", "#44cc44", "#6699ff", "#ff8833", "#cccc44", "#aa55cc", "#44cccc", "#ff55aa", "#88cc66", "#ffaa55" };
        // The key selector scans each list back to front, which does not change the result, for
        // its largest End among samples no older than startTime. Names with no such sample score 0
        // and sort last.
        List<System.Collections.Generic.KeyValuePair<string, List<MediaSegment>>> sorted = System.Linq.Enumerable.ToList((System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, List<MediaSegment>>>)System.Linq.Enumerable.OrderByDescending(_func, k => { double max = 0; MediaSegment e; for (int i = 0; i < k.Value.Count; i++) { e = k.Value[k.Value.Count - 1 - i]; if (e.Start >= startTime) { if (e.End > max) max = e.End; } } return max; }));
        int colorIdx = 0;
        foreach (System.Collections.Generic.KeyValuePair<string, List<MediaSegment>> kvp in sorted)
        {
            string name = kvp.Key;
            List<MediaSegment> list = kvp.Value;
            // Colors cycle after ten names, so the eleventh name reuses the first color.
            SkiaSharp.SKColor color = SkiaSharp.SKColor.Parse(colors[colorIdx % colors.Length]);
            // A name with fewer than two retained samples gets its label but no bars; list.Count
            // counts the whole list, not just in-window samples.
            if (list.Count < 2)
            {
                using (SkiaSharp.SKPaint labelPaint = new SkiaSharp.SKPaint { Color = color, TextSize = 9, IsAntialias = true })
                {
                    int lx = gx + 5;
                    // Labels stack 13 px apart from gy + 12 and are drawn only above gy + gh - 10.
                    // With gh = 113 that allows ranks 0 to 6, so at most seven names are labelled.
                    int ly = gy + 12 + colorIdx * 13;
                    if (ly < gy + gh - 10) canvas.DrawText(name, lx, ly, labelPaint);
                }
                colorIdx++;
            }
            else
            {
                using (SkiaSharp.SKPaint dimPaint = new SkiaSharp.SKPaint { Color = color, Style = SkiaSharp.SKPaintStyle.Fill, IsAntialias = true })
                {
                    double barWidth = System.Math.Max(1, gw / 240.0);
                    for (int i = 0; i < list.Count; i++)
                    {
                        MediaSegment e = list[i];
                        if (e.Start < startTime) continue;
                        double gsecOfEntry = (double)(e.Start - startTime) / winMs;
                        int x = gx + (int)(gsecOfEntry * gw);
                        double ms = System.Math.Min(e.End, maxMs);
                        int barH = (int)(ms / maxMs * gh);
                        int y = gy + gh - barH;
                        canvas.DrawRect(x, y, (float)barWidth, barH, dimPaint);
                    }
                }
                using (SkiaSharp.SKPaint labelPaint = new SkiaSharp.SKPaint { Color = color, TextSize = 9, IsAntialias = true })
                {
                    int lx = gx + 5;
                    int ly = gy + 12 + colorIdx * 13;
                    if (ly < gy + gh - 10) canvas.DrawText(name, lx, ly, labelPaint);
                }
                colorIdx++;
            }
        }
        // Legend
        using (SkiaSharp.SKPaint legendPaint = new SkiaSharp.SKPaint { Color = SkiaSharp.SKColor.Parse("#aaaaaa"), TextSize = 9, IsAntialias = true })
        {
            int lx = gx + 5;
            // The graph title sits 10 px above the bottom, below the lowest position allowed for
            // name labels.
            int ly = gy + gh - 10;
            canvas.DrawText("Presenter execution time", lx, ly, legendPaint);
        }
    }
    // --- Helpers ---
    private double NiceMax(double v)
    {
        // Rounds v up to 1, 2, 5 or 10 times its power of ten; values with 1 < n <= 1.5 round to
        // 2. Example: 340 gives n = 3.4 and returns 500. Zero or negative input returns 10,000.
        if (v <= 0) return 10000;
        int exp = (int)System.Math.Floor(System.Math.Log10(v));
        double base_ = System.Math.Pow(10, exp);
        double n = v / base_;
        if (n <= 1.5) return System.Math.Ceiling(n) * base_;
        if (n <= 2) return 2 * base_;
        if (n <= 5) return System.Math.Ceiling(n / 5) * 5 * base_;
        return System.Math.Ceiling(n / 10) * 10 * base_;
    }
    /// <summary>
    /// Same rounding as NiceMax but never above 100,000. Examples: 1,200 gives 2,000, 3,400 gives
    /// 5,000, and 70,000 gives 100,000; 250,000 would give 500,000 but is capped to 100,000.
    /// </summary>
    private double NiceMaxBar(double v)
    {
        if (v <= 0) return 10000;
        int exp = (int)System.Math.Floor(System.Math.Log10(v));
        double base_ = System.Math.Pow(10, exp);
        double n = v / base_;
        if (n <= 1.5) return System.Math.Min(System.Math.Ceiling(n) * base_, 100000);
        if (n <= 2) return System.Math.Min(2 * base_, 100000);
        if (n <= 5) return System.Math.Min(System.Math.Ceiling(n / 5) * 5 * base_, 100000);
        return System.Math.Min(System.Math.Ceiling(n / 10) * 10 * base_, 100000);
    }
    /// <summary>
    /// Returns 4 rows for any scale up to 20,000 and 5 above it. NiceMaxBar's only outputs above
    /// 20,000 are 50,000 and 100,000, giving 10,000 or 20,000 per row.
    /// </summary>
    private int MaxRowsForMax(double maxMs)
    {
        if (maxMs <= 5000) return 4;
        if (maxMs <= 20000) return 4;
        return 5;
    }
    private int MaxRowsForSource(double maxFps)
    {
        if (maxFps <= 5000) return 4;
        if (maxFps <= 20000) return 4;
        return 5;
    }
    /// <summary>
    /// Averages Received over samples whose Sent lies between start and end, both ends inclusive.
    /// Returns null rather than 0 when none match, and DrawBusyGraph then skips the average line
    /// and label.
    /// </summary>
    private double? MeanInWindow(List<CounterPair> list, long start, long end)
    {
        double sum = 0;
        int count = 0;
        for (int i = 0; i < list.Count; i++)
        {
            CounterPair e = list[i];
            if (e.Sent >= start && e.Sent <= end) { sum += e.Received; count++; }
        }
        if (count == 0) return null;
        return sum / count;
    }
    /// <summary>
    /// Clears all five series under the lock; _lastProcessTimestamp and the clock anchors are kept.
    /// </summary>
    public void Reset()
    {
        lock (_lock)
        {
            _func.Clear();
            _timing.Clear();
            _frameDiff.Clear();
            _signal.Clear();
            _sourceFps.Clear();
        }
    }
}
