/*
 * Renders a text bitmap onto LED strips and into a bitmap for blending. ReadItems first calls
 * SampleStripColors, which maps every strip point into the source text image and writes
 * interpolated colors into the snapshot's points. It then builds each strip's color frames, tints
 * and adjusts them and stores them in the strip set. When a blend list is supplied, it also draws
 * the text into a width by height bitmap with DrawFitted or DrawScrolling, mirrors it when
 * target_rect is reversed and adds it as a BlendSample. Strip sampling and the two drawing methods
 * use the same fit and scroll geometry, so the LED colors match the blended image.
 */
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using FenbeRa.Bitmaps.PixelInterpolation;
using FenbeRa.Performance;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

/// <summary>
/// Holds one frame's render settings, captured in the constructor; ReadItems writes into the
/// snapshot's points on each call.
/// </summary>
public sealed class TextRenderTask : ExtensionBase
{
    ITimelineItem timeline_item;
    LedSnapshot snapshot;
    ColorAdjustment color_adjustment;
    SKBitmap source_bitmap;
    /// <summary>
    /// Scroll progress, where 0 puts the text just beyond the right edge and 1 just beyond the left
    /// edge.
    /// </summary>
    float position;
    IGText.TextAnimationType animation_type = IGText.TextAnimationType.Unknown;
    int width;
    int height;
    ColorRGBW color = ColorRGBWs.White;
    /// <summary>
    /// Area of strip coordinates that is mapped onto the unit square before the image is sampled.
    /// </summary>
    SKRect bounds;
    bool flip_x;
    bool flip_y;
    /// <summary>
    /// Multiplies the fitted text size around its center; 1 fills the longer fitted side.
    /// </summary>
    float scale = 1f;
    /// <summary>
    /// Used only for its orientation: a reversed horizontal or vertical edge pair mirrors the
    /// blended output.
    /// </summary>
    SKRect target_rect;

    public TextRenderTask(ITimelineItem timeline_item, LedSnapshot snapshot, ColorAdjustment color_adjustment, SKBitmap source_bitmap, float position, IGText.TextAnimationType animation_type, int width, int height, float scale, ColorRGBW color, SKRect bounds, bool flip_x, bool flip_y, SKRect target_rect)
    {
        this.timeline_item = timeline_item;
        this.snapshot = snapshot;
        this.color_adjustment = color_adjustment;
        this.source_bitmap = source_bitmap;
        this.position = position;
        this.animation_type = animation_type;
        this.width = width;
        this.height = height;
        this.scale = scale;
        this.color = color;
        this.bounds = bounds;
        this.flip_x = flip_x;
        this.flip_y = flip_y;
        this.target_rect = target_rect;
    }

    /// <summary>
    /// Sampling must run before the frames are built, because BuildColorFrames reads the point
    /// colors that SampleStripColors has just written.
    /// </summary>
    public override void ReadItems(ref LedStripSet strips, ref List<BlendSample> items)
    {
        SampleStripColors();

        if (ApplicationController.GetInstance().Context.UseParallel)
        {
            // The list fixes an order so each chunk can write its results into the arrays at its
            // own start offset plus position.
            List<KeyValuePair<int, StripLayout>> layouts = snapshot.GetStrips().ToList();
            int[] indices = new int[layouts.Count];
            ColorCell[] results = new ColorCell[layouts.Count];
            Parallel.ForEach(ChunkIterators.ChunkKeyValueTuples(layouts, ChunkIterators.DefaultChunkSize), new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, chunk =>
            {
                IList<KeyValuePair<int, StripLayout>> part = chunk.Item1;
                int start = chunk.Item2;
                for (int i = 0; i < part.Count; i++)
                {
                    KeyValuePair<int, StripLayout> entry = part[i];
                    ColorCell cell = LedStrip.BuildColorFrames(entry.Value);
                    if (cell != null)
                    {
                        ColorAdjustment.TintByColorBrightness(color, cell.GetColors());
                        color_adjustment.ApplyAdjustments(cell.GetColors());
                        indices[start + i] = entry.Key;
                        results[start + i] = cell;
                    }
                }
            });
            // SetStrip is called afterwards on one thread, in list order; slots whose cell was
            // null are skipped and their index stays unused.
            for (int i = 0; i < layouts.Count; i++)
            {
                ColorCell cell = results[i];
                if (cell != null)
                {
                    strips.SetStrip(indices[i], cell);
                }
            }
        }
        else
        {
            foreach (KeyValuePair<int, StripLayout> entry in snapshot.GetStrips())
            {
                ColorCell cell = LedStrip.BuildColorFrames(entry.Value);
                if (cell != null)
                {
                    ColorAdjustment.TintByColorBrightness(color, cell.GetColors());
                    color_adjustment.ApplyAdjustments(cell.GetColors());
                    strips.SetStrip(entry.Key, cell);
                }
            }
        }

        // Without a blend list only the strips are updated.
        if (items == null) return;

        SKBitmap text_bitmap = new SKBitmap(width, height, false);
        SKCanvas text_canvas = new SKCanvas(text_bitmap);
        // Other animation types draw no text into this bitmap.
        if (animation_type == IGText.TextAnimationType.Static)
        {
            DrawFitted(text_bitmap, text_canvas);
        }
        else if (animation_type == IGText.TextAnimationType.Scrolling)
        {
            DrawScrolling(text_bitmap, text_canvas, position);
        }

        SKBitmap output = new SKBitmap(width, height, false);
        SKRect output_rect = new SKRect(0f, 0f, output.Width, output.Height);
        // A target rectangle with its right edge left of its left edge, or its bottom above its
        // top, asks for a mirrored output.
        bool mirror_x = target_rect.Right < target_rect.Left;
        bool mirror_y = target_rect.Bottom < target_rect.Top;
        using (SKCanvas canvas = new SKCanvas(output))
        {
            canvas.Clear(SKColors.Transparent);
            using (SKPaint paint = new SKPaint())
            {
                paint.Color = SKColors.White;
                paint.Style = SKPaintStyle.Fill;
                // Shifting by the full size before scaling by -1 keeps the flipped image inside
                // the output instead of drawing it at negative coordinates.
                canvas.Translate(mirror_x ? output_rect.Width : 0f, mirror_y ? output_rect.Height : 0f);
                canvas.Scale(mirror_x ? -1 : 1, mirror_y ? -1 : 1);
                canvas.DrawBitmap(text_bitmap, output_rect, paint);
            }
        }
        items.Add(new BlendSample(timeline_item, output));
    }

    /// <summary>
    /// Maps normalized strip coordinates to source pixels with offset and scale, then linearly
    /// blends each point's color from three neighboring pixels in its row. Points that fall outside
    /// the image keep their previous colors.
    /// </summary>
    void SampleStripColors()
    {
        if (source_bitmap == null) return;

        int source_width = source_bitmap.Width;
        int source_height = source_bitmap.Height;
        SKColor[] source_pixels = source_bitmap.Pixels;
        double offset_x = 0d;
        double offset_y = 0d;
        double scale_x = 0d;
        double scale_y = 0d;

        // Static fit: the longer side spans scale and the image is centered. For a 200x50 source
        // with scale 1, scale_x is 1, scale_y is 0.25 and offset_y is 0.375, so y 0.5 maps to row
        // (0.5-0.375)/0.25*50 = 25.
        if (animation_type == IGText.TextAnimationType.Static)
        {
            if (source_width > source_height)
            {
                scale_x = scale;
                scale_y = (double)source_height / (double)source_width * scale;
                offset_x = (1d - scale_x) / 2d;
                offset_y = (1d - scale_y) / 2d;
            }
            else
            {
                scale_x = (double)source_width / (double)source_height * scale;
                scale_y = scale;
                offset_x = (1d - scale_x) / 2d;
                offset_y = (1d - scale_y) / 2d;
            }
        }
        // Scrolling: height spans scale and width follows the aspect ratio; offset_x runs from 1
        // at position 0 to -scale_x at position 1, as in DrawScrolling.
        if (animation_type == IGText.TextAnimationType.Scrolling)
        {
            scale_x = (double)source_bitmap.Width / (double)source_bitmap.Height * scale;
            scale_y = scale;
            offset_x = -scale_x + (1d + scale_x) * (1f - position);
            offset_y = (1d - scale_y) / 2d;
        }

        if (ApplicationController.GetInstance().Context.UseParallel)
        {
            List<KeyValuePair<int, StripLayout>> layouts = snapshot.GetStrips().ToList();
            // Each chunk holds whole strips, so each point is written by only one task.
            Parallel.ForEach(ChunkIterators.ChunkKeyValueRanges(layouts, ChunkIterators.DefaultChunkSize), new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }, chunk =>
            {
                foreach (KeyValuePair<int, StripLayout> entry in chunk)
                {
                    foreach (PixelGroup2 group in entry.Value.Entries())
                    {
                        List<Vertex> points = group.GetPoints();
                        for (int i = 0; i < group.GetPointCount(); i++)
                        {
                            Vertex point = points[i];
                            float x = point.X;
                            float y = point.Y;
                            // A near-zero extent would divide by almost nothing, so the edge
                            // coordinate is used instead.
                            if (bounds.Width > 0.0001f)
                            {
                                x = (float)((x - bounds.Left) / bounds.Width);
                            }
                            else
                            {
                                x = (float)bounds.Left;
                            }
                            if (flip_x)
                            {
                                x = 1f - x;
                            }
                            if (bounds.Height > 0.0001f)
                            {
                                y = (float)((y - bounds.Top) / bounds.Height);
                            }
                            else
                            {
                                y = (float)bounds.Top;
                            }
                            if (flip_y)
                            {
                                y = 1f - y;
                            }
                            double source_x = (x - offset_x) / scale_x * source_width;
                            double source_y = (y - offset_y) / scale_y * source_height;
                            int pixel_x = (int)source_x;
                            int pixel_y = (int)source_y;
                            // The pixel must be at least one away from every edge so its left and
                            // right neighbors exist, and the normalized point must lie inside the
                            // unit square.
                            if (pixel_x >= 1 && pixel_x < source_width - 1 && pixel_y >= 1 && pixel_y < source_height - 1 && !(x < 0f) && !(1f < x) && !(y < 0f) && !(1f < y))
                            {
                                SKColor center = source_pixels[pixel_y * source_width + pixel_x];
                                SKColor left = source_pixels[pixel_y * source_width + (pixel_x - 1)];
                                SKColor right = source_pixels[pixel_y * source_width + (pixel_x + 1)];
                                // Fractional position within the center pixel; the interpolation
                                // runs only along x, and alpha goes into Mode.
                                float fraction = (float)(source_x - pixel_x);
                                point.Red = PixelInterpolator.Get1DValue(fraction, left.Red, center.Red, right.Red);
                                point.Green = PixelInterpolator.Get1DValue(fraction, left.Green, center.Green, right.Green);
                                point.Blue = PixelInterpolator.Get1DValue(fraction, left.Blue, center.Blue, right.Blue);
                                point.Mode = PixelInterpolator.Get1DValue(fraction, left.Alpha, center.Alpha, right.Alpha);
                                // The changed copy is stored back into the list slot.
                                points[i] = point;
                            }
                        }
                    }
                }
            });
            // The sequential loop below runs only when parallelism is off.
            return;
        }

        foreach (KeyValuePair<int, StripLayout> entry in snapshot.GetStrips())
        {
            foreach (PixelGroup2 group in entry.Value.Entries())
            {
                List<Vertex> points = group.GetPoints();
                for (int i = 0; i < group.GetPointCount(); i++)
                {
                    Vertex point = points[i];
                    float x = point.X;
                    float y = point.Y;
                    if (bounds.Width > 0.0001f)
                    {
                        x = (float)((x - bounds.Left) / bounds.Width);
                    }
                    else
                    {
                        x = (float)bounds.Left;
                    }
                    if (flip_x)
                    {
                        x = 1f - x;
                    }
                    if (bounds.Height > 0.0001f)
                    {
                        y = (float)((y - bounds.Top) / bounds.Height);
                    }
                    else
                    {
                        y = (float)bounds.Top;
                    }
                    if (flip_y)
                    {
                        y = 1f - y;
                    }
                    double source_x = (x - offset_x) / scale_x * source_width;
                    double source_y = (y - offset_y) / scale_y * source_height;
                    int pixel_x = (int)source_x;
                    int pixel_y = (int)source_y;
                    if (pixel_x >= 1 && pixel_x < source_width - 1 && pixel_y >= 1 && pixel_y < source_height - 1 && !(x < 0f) && !(1f < x) && !(y < 0f) && !(1f < y))
                    {
                        SKColor center = source_pixels[pixel_y * source_width + pixel_x];
                        SKColor left = source_pixels[pixel_y * source_width + (pixel_x - 1)];
                        SKColor right = source_pixels[pixel_y * source_width + (pixel_x + 1)];
                        float fraction = (float)(source_x - pixel_x);
                        point.Red = PixelInterpolator.Get1DValue(fraction, left.Red, center.Red, right.Red);
                        point.Green = PixelInterpolator.Get1DValue(fraction, left.Green, center.Green, right.Green);
                        point.Blue = PixelInterpolator.Get1DValue(fraction, left.Blue, center.Blue, right.Blue);
                        point.Mode = PixelInterpolator.Get1DValue(fraction, left.Alpha, center.Alpha, right.Alpha);
                        group.GetPoints()[i] = point;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Fits the source into the target while keeping its aspect ratio, then scales its corners
    /// about the target center. For example, 200x50 into 100x100 at scale 0.5 fits to 0..100 by
    /// 37..62, which becomes 25..75 by 44..56.
    /// </summary>
    void DrawFitted(SKBitmap target, SKCanvas canvas)
    {
        if (source_bitmap == null) return;

        // Wider images fill the target width and are centered vertically; taller or square ones
        // fill the height and are centered horizontally.
        if (source_bitmap.Height < source_bitmap.Width)
        {
            int fitted_height = source_bitmap.Height * target.Width / source_bitmap.Width;
            int left = 0;
            int top = (target.Height - fitted_height) / 2;
            int right = left + target.Width;
            int bottom = top + fitted_height;
            int center_x = target.Width / 2;
            int center_y = target.Height / 2;
            left = (int)((left - center_x) * scale) + center_x;
            top = (int)((top - center_y) * scale) + center_y;
            right = (int)((right - center_x) * scale) + center_x;
            bottom = (int)((bottom - center_y) * scale) + center_y;
            canvas.Clear(SKColors.Transparent);
            using (SKPaint paint = new SKPaint())
            {
                // SrcIn with a solid color keeps the text's alpha and replaces its color with the
                // configured one.
                paint.ColorFilter = SKColorFilter.CreateBlendMode(color.ToSKColor(), SKBlendMode.SrcIn);
                canvas.DrawBitmap(source_bitmap, new SKRect(left, top, right, bottom), paint);
            }
        }
        else
        {
            int fitted_width = source_bitmap.Width * target.Height / source_bitmap.Height;
            int left = (target.Width - fitted_width) / 2;
            int top = 0;
            int right = left + fitted_width;
            int bottom = top + target.Height;
            int center_x = target.Width / 2;
            int center_y = target.Height / 2;
            left = (int)((left - center_x) * scale) + center_x;
            top = (int)((top - center_y) * scale) + center_y;
            right = (int)((right - center_x) * scale) + center_x;
            bottom = (int)((bottom - center_y) * scale) + center_y;
            canvas.Clear(SKColors.Transparent);
            using (SKPaint paint = new SKPaint())
            {
                paint.ColorFilter = SKColorFilter.CreateBlendMode(color.ToSKColor(), SKBlendMode.SrcIn);
                canvas.DrawBitmap(source_bitmap, new SKRect(left, top, right, bottom), paint);
            }
        }
    }

    /// <summary>
    /// Draws the text at full scaled height, moving it from the right edge to the left as progress
    /// rises; a missing source leaves a cleared canvas.
    /// </summary>
    void DrawScrolling(SKBitmap target, SKCanvas canvas, float progress)
    {
        if (source_bitmap == null)
        {
            canvas.Clear(SKColors.Transparent);
            return;
        }

        int text_width = (int)(scale * target.Width * source_bitmap.Width / source_bitmap.Height);
        int text_height = (int)(scale * target.Height);
        // Left edge goes from target.Width at progress 0 to -text_width at 1. For a target 100
        // wide, text 200 wide and progress 0.5, this gives -200 + 300*0.5 = -50.
        int left = (int)(-text_width + (text_width + target.Width) * (1f - progress));
        int top = (target.Height - text_height) / 2;
        canvas.Clear(SKColors.Transparent);
        using (SKPaint paint = new SKPaint())
        {
            paint.ColorFilter = SKColorFilter.CreateBlendMode(color.ToSKColor(), SKBlendMode.SrcIn);
            canvas.DrawBitmap(source_bitmap, new SKRect(left, top, left + text_width, top + text_height), paint);
        }
    }
}
