using System;
using System.Collections.Generic;
using System.Linq;

using SkiaSharp;

using Avalonia;

using FenbeRa.Performance;
using FenbeRa.Mathematics;
using FenbeRa.SystemUtils;

/// <summary>
/// Renders strips with colors cycling through a sequence of timed color sets, fading from one set into the next.
/// </summary>
public sealed class StripSequenceRenderer : RuleBase
{
    private double _progress;
    private int _renderWidth;
    private int _renderHeight;
    private Dictionary<int, StripPath> _strips = new();
    private List<int> _visibleStripIds = new();
    private List<ColorFadeSettings> _fadeSettings = new();
    private int _selectedIndex = -1;

    /// <summary>
    /// Initializes a new instance of the <see cref="StripSequenceRenderer"/> class with the specified parameters.
    /// </summary>
    /// <param name="strips">The strips to render, keyed by strip id.</param>
    /// <param name="visibleStripIds">The visible strip ids; when empty all strips are visible.</param>
    /// <param name="fadeSettings">The sequence of color sets.</param>
    /// <param name="selectedIndex">The index of a fixed color set, or -1 to cycle.</param>
    /// <param name="progress">The progress within the sequence.</param>
    /// <param name="renderWidth">The width of the preview bitmap.</param>
    /// <param name="renderHeight">The height of the preview bitmap.</param>
    public StripSequenceRenderer(Dictionary<int, StripPath> strips, List<int> visibleStripIds, List<ColorFadeSettings> fadeSettings, int selectedIndex, double progress, int renderWidth, int renderHeight)
    {
        // The collections are copied, so later changes to the caller's lists do not affect this
        // renderer. The StripPath and settings objects are still shared.
        foreach (var kvp in strips)
            _strips.Add(kvp.Key, kvp.Value);

        foreach (int id in visibleStripIds)
            _visibleStripIds.Add(id);

        foreach (var settings in fadeSettings)
            _fadeSettings.Add(settings);

        _selectedIndex = selectedIndex;
        _progress = progress;

        _renderWidth = renderWidth;
        _renderHeight = renderHeight;
    }

    /// <inheritdoc/>
    public override void Process(ref RenderContext context, ref List<ThumbnailPair> thumbnails)
    {
        ColorRGBW[]? colors = ComputeColors(_progress);
        // Null means the total duration is zero. Nothing is rendered and no thumbnail is added.
        if (colors == null || colors.Length == 0)
            return;

        foreach (var kvp in _strips)
            RenderStrip(kvp.Key, kvp.Value, ref context, colors);

        // Strip frames are already set, so a null thumbnail list only skips the preview bitmap.
        if (thumbnails == null)
            return;

        var bitmap = new SKBitmap(_renderWidth, _renderHeight, false);
        var bounds = new Rect(0, 0, bitmap.Width, bitmap.Height);

        using (var canvas = new SKCanvas(bitmap))
        {
            using (var paint = new SKPaint { Color = SKColors.Transparent })
                canvas.DrawBitmap(bitmap, new SKRect(0, 0, _renderWidth, _renderHeight), paint);

            ApplicationHost.GetInstance().Context.PreviewRenderer.RenderPreprocessingForColorLoopToCanvas(context, canvas, bounds, 2f);
        }

        thumbnails.Add(new ThumbnailPair(new FullFrameLayerSource(), bitmap));
    }

    /// <summary>
    /// Computes the colors at the given progress, fading into the next color set at the end of each one.
    /// </summary>
    private ColorRGBW[]? ComputeColors(double progress)
    {
        long total = _fadeSettings.Sum(s => s.GetDuration());
        if (total == 0)
            return null;

        // Scales progress onto the timeline. For example, total 1000 and progress 0.25 give 250.
        long position = (long)(total * progress);

        // A single set is never faded, whatever its fade-out percent.
        if (_fadeSettings.Count == 1)
            return _fadeSettings[0].GetColors().ToArray();

        // A valid selected index fixes that set without fading. -1 or an out-of-range index keeps
        // cycling.
        if (Arrays.IsInArrayRange(_selectedIndex, _fadeSettings))
            return _fadeSettings[_selectedIndex].GetColors().ToArray();

        // Progress above 1 wraps around. For example, 1.3 of 1000 gives 1300 and then 300.
        position %= total;

        int index = 0;
        long segmentStart = 0;
        // Finds the set containing position. With durations 400 and 600, position 500 gives index
        // 1 and segmentStart 400.
        for (; segmentStart < total; index++)
        {
            if (position < segmentStart + _fadeSettings[index].GetDuration())
                break;

            segmentStart += _fadeSettings[index].GetDuration();
        }

        ColorFadeSettings current = _fadeSettings[index];
        // Wraps to the first set, so the last set fades into the first.
        ColorFadeSettings next = _fadeSettings[MathUtils.SafeModulo(index + 1, _fadeSettings.Count)];

        long offset = position - segmentStart;
        // For example, duration 600 with fade-out 0.25 gives fadeLength 150 and fadeStart 450.
        long fadeLength = (long)(current.GetFadeoutPercent() * current.GetDuration());
        long fadeStart = current.GetDuration() - fadeLength;

        if (fadeLength <= 0 || offset < fadeStart)
            return current.GetColors().ToArray();

        List<ColorRGBW> fromColors = current.GetColors();
        List<ColorRGBW> toColors = next.GetColors();

        // An empty set fades as a single all-zero color.
        if (fromColors.Count == 0)
            fromColors = new List<ColorRGBW> { new ColorRGBW(0, 0, 0, 0, 0) };

        if (toColors.Count == 0)
            toColors = new List<ColorRGBW> { new ColorRGBW(0, 0, 0, 0, 0) };

        // Both lists repeat a whole number of times. With 2 and 3 colors, 6 entries are produced.
        int count = MathUtils.LeastCommonMultiple(fromColors.Count, toColors.Count);
        // Runs from 0 at fadeStart toward 1 at the end of the set. For example, offset 525 gives
        // (525-450)/150 = 0.5.
        float t = (float)(offset - fadeStart) / fadeLength;

        var result = new ColorRGBW[count];
        int fromIndex = 0;
        int toIndex = 0;

        for (int i = 0; i < count; i++)
        {
            ColorRGBW from = fromColors[fromIndex++];
            fromIndex %= fromColors.Count;
            ColorRGBW to = toColors[toIndex++];
            toIndex %= toColors.Count;

            // Byte casts truncate the interpolated values.
            result[i] = new ColorRGBW(
                (byte)MathUtils.LinearInterpolation(from.R, to.R, t),
                (byte)MathUtils.LinearInterpolation(from.G, to.G, t),
                (byte)MathUtils.LinearInterpolation(from.B, to.B, t),
                (byte)MathUtils.LinearInterpolation(from.W, to.W, t),
                (byte)MathUtils.LinearInterpolation(from.A, to.A, t));
        }

        return result;
    }

    /// <summary>
    /// Fills the frame of one strip with the given colors, or with a blank frame if the strip is not visible.
    /// </summary>
    private void RenderStrip(int stripId, StripPath path, ref RenderContext context, ColorRGBW[] colors)
    {
        ColorFrame frame;

        if (!IsStripVisible(stripId))
        {
            // A hidden strip gets a blank frame, so its previous colors are replaced rather than
            // kept.
            frame = ColorFrame.CreateBlank(path, 0);
            context.SetFrame(stripId, frame);
            return;
        }

        frame = new ColorFrame();
        int colorIndex = 0;

        foreach (PointSeries run in path.GetRuns())
        {
            int runLength = run.GetPoints().Count;
            // A wrapped path takes one color per point, an unwrapped path takes one color per run.
            if (!path.IsWrapped())
                runLength = 1;

            var runColors = new ColorRGBW[runLength];
            for (int i = 0; i < runColors.Length; i++)
            {
                // The color index carries across runs and restarts at 0 when the colors run out.
                runColors[i] = colors[colorIndex++];
                colorIndex %= colors.Length;
            }

            frame.GetStrips().Add(new ColorSequence(runColors, run.GetInterpolation()));
        }

        context.SetFrame(stripId, frame);
    }

    private bool IsStripVisible(int stripId)
    {
        // An empty list means every strip is visible.
        if (_visibleStripIds.Count == 0)
            return true;

        return _visibleStripIds.Contains(stripId);
    }
}
