using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Media;
using SkiaSharp;

/// <summary>
///     Bitmap painter.
/// </summary>
public sealed class BitmapPainter : RuleBase
{
    /// <summary>
    ///     Target.
    /// </summary>
    private IHasRect _target;
    /// <summary>
    ///     Layers.
    /// </summary>
    private LayerCollection _layers;
    /// <summary>
    ///     Color adjustments.
    /// </summary>
    private ColorAdjustments _adjustments;
    /// <summary>
    ///     Image.
    /// </summary>
    private SKBitmap _image;
    /// <summary>
    ///     Image pixels.
    /// </summary>
    private SKColor[] _pixels;
    /// <summary>
    ///     Bitmap width.
    /// </summary>
    private int _bitmapWidth;
    /// <summary>
    ///     Bitmap height.
    /// </summary>
    private int _bitmapHeight;
    /// <summary>
    ///     Rectangle.
    /// </summary>
    private SKRect _rect;
    /// <summary>
    ///     Flag for horz flip.
    /// </summary>
    private bool _horzFlip;
    /// <summary>
    ///     Flag for vert flip.
    /// </summary>
    private bool _vertFlip;
    /// <summary>
    ///     Level.
    /// </summary>
    private byte _level = 255;

    /// <summary>
    ///     Constructor.
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="layers">Layers.</param>
    /// <param name="adjustments">Color adjustments.</param>
    /// <param name="image">Image.</param>
    /// <param name="pixels">Image pixels.</param>
    /// <param name="bmpWidth">Bitmap width.</param>
    /// <param name="bmpHeight">Bitmap height.</param>
    /// <param name="level">Level.</param>
    /// <param name="rect">Rectangle.</param>
    /// <param name="horzFlip">Flag for horz flip.</param>
    /// <param name="vertFlip">Flag for vert flip.</param>
    public BitmapPainter(IHasRect target, LayerCollection layers, ColorAdjustments adjustments, SKBitmap image, SKColor[] pixels, int bmpWidth, 
        int bmpHeight, byte level, SKRect rect, bool horzFlip, bool vertFlip)
        : base()
    {
        // Every field is set from its argument, so the 255 default on _level never survives
        // construction.
        _target = target;
        _layers = layers;
        _adjustments = adjustments;
        _image = image;
        _pixels = pixels;
        _bitmapWidth = bmpWidth;
        _bitmapHeight = bmpHeight;
        _rect = rect;
        _level = level;
        _horzFlip = horzFlip;
        _vertFlip = vertFlip;
    }
    /// <summary>
    ///     Output frames.
    /// </summary>
    /// <param name="context">Render context.</param>
    /// <param name="bitmaps">Bitmaps.</param>
    public override void Process(ref RenderContext context, ref List<ThumbnailPair> bitmaps)
    {
        // Apply colors.
        ColorMapping.ApplyColors(_pixels, _image.Width, _image.Height, _layers, _rect, _horzFlip, _vertFlip);
        // If parallel.
        if (ApplicationHost.GetInstance().Context.UseParallel)
        {
            // The strip paths are copied into a list so each one has a fixed position. Results go
            // into that position and are added below in the same order the sequential branch uses.
            List<KeyValuePair<int, StripPath>> l = _layers.lox().ToList();
            int[] ls = new int[l.Count];
            ColorFrame[] la = new ColorFrame[l.Count];
            // Each slot is addressed as the partition offset (Item2) plus the local index. This
            // relies on every entry of l landing in exactly one slot, so workers write disjoint
            // elements of ls and la without locking.
            Parallel.ForEach(ParallelHelper.hlc(l, ParallelHelper.hla), new ParallelOptions
            {
                MaxDegreeOfParallelism = System.Environment.ProcessorCount
            }, (partition) =>
            {
                for (int i = 0; i < partition.Item1.Count; i++)
                {
                    KeyValuePair<int, StripPath> entry = partition.Item1[i];
                    int key = entry.Key;
                    StripPath path = entry.Value;
                    // When no frame is built the slot stays null, and the loop after the parallel
                    // run skips it.
                    if (LedStrip.BuildFrame(path) is ColorFrame frame)
                    {
                        _adjustments.ApplyAdjustments(frame.GetStrips());
                        // The level is applied after the colour adjustments, in both branches.
                        frame.ScaleAlphaUnlessOpaque(_level);
                        ls[partition.Item2 + i] = key;
                        la[partition.Item2 + i] = frame;
                    }
                }
            });
            // Frames reach context only on this thread, because a ref parameter cannot be captured
            // by the lambda. The add order also stays independent of thread timing.
            for (int i = 0; i < l.Count; i++)
            {
                int k = ls[i];
                ColorFrame frame = la[i];
                if (frame != null)
                    context.hou(k, frame);
            }
        }
        else
        {
            // Process all strip paths.
            foreach (KeyValuePair<int, StripPath> dt in _layers.lox())
            {
                int key = dt.Key;
                // Strip path.
                var path = dt.Value;
                // Frame.
                ColorFrame frame = LedStrip.BuildFrame(path);
                // Exists?
                if (frame != null)
                {
                    // Adjust colors.
                    _adjustments.ApplyAdjustments(frame.GetStrips());
                    // Level.
                    frame.ScaleAlphaUnlessOpaque(_level);
                    // Add.
                    context.hou(key, frame);
                }
            }
        }
        // If no bitmaps.
        if (bitmaps == null) return;
        // Alloc bitmap.
        SKBitmap result = new SKBitmap(_bitmapWidth, _bitmapHeight);
        // Strip frames are already in context by now; a null bitmaps list skips only the
        // thumbnail. The destination covers the whole thumbnail, so the image is stretched to the
        // thumbnail size.
        SKRect rect = new SKRect(0, 0, result.Width, result.Height);
        // Create canvas.
        using SKCanvas canvas = new SKCanvas(result);
        // Create paint.
        using SKPaint paint = new SKPaint();
        // Clear.
        canvas.Clear(SKColors.Transparent);
        paint.Color = SKColors.White;
        paint.Style = SKPaintStyle.Fill;
        // If bitmap exists.
        if (_image != null)
        {
            // Draw.
            canvas.Translate(_horzFlip ? rect.Width : 0, _vertFlip ? rect.Height : 0);
            // Together with the translate above, this mirrors within the thumbnail: with width
            // 100, x = 10 lands at 100 - 10 = 90. Scaling without the translate would put the
            // image at negative coordinates, off the canvas.
            canvas.Scale(_horzFlip ? -1 : 1, _vertFlip ? -1 : 1);
            canvas.DrawBitmap(_image, rect, paint);
        }
        // Add thumbnail.
        bitmaps.Add(new ThumbnailPair(_target, result));
    }
}
