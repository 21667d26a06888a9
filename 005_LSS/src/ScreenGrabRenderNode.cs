/*
 * Renders one timeline item's captured screen image onto LED strips. Under a lock on the capture
 * session, it maps the captured bitmap into the LED snapshot and builds a color cell per strip. It
 * then applies the color adjustment and opacity and writes the cells into the strip set, either in
 * parallel chunks or sequentially depending on the context's UseParallel flag. When a sample list
 * is passed, it also adds a flipped copy of the bitmap as a preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SkiaSharp;

public sealed class ScreenGrabRenderNode : ExtensionBase
{
    private CaptureSession captureSession;
    private ITimelineItem timelineItem;
    private LedSnapshot snapshot;
    private ColorAdjustment colorAdjustment;
    private Byte opacity;
    private SKRect renderArea;
    private Boolean flipHorz;
    private Boolean flipVert;


    public ScreenGrabRenderNode(
        ITimelineItem timelineItem, LedSnapshot snapshot, ColorAdjustment colorAdjustment
        , CaptureSession captureSession, Byte opacity
        , SKRect renderArea, Boolean flipHorz, Boolean flipVert)
    {
        this.timelineItem = timelineItem;
        this.snapshot = snapshot;
        this.colorAdjustment = colorAdjustment;
        this.captureSession = captureSession;
        this.opacity = opacity;
        this.renderArea = renderArea;
        this.flipHorz = flipHorz;
        this.flipVert = flipVert;
    }

    public override void ReadItems(ref LedStripSet stripSet, ref List<BlendSample> samples)
    {
        // Everything from the bitmap checks to the preview copy runs under one lock on
        // captureSession, so code locking the same session cannot interleave with it.
        lock (captureSession)
        {
            // Without a bitmap or a capture area, the method returns before touching stripSet or
            // samples.
            if (captureSession.GetBitmap() == null)
                return;

            if (!captureSession.HasArea())
                return;

            SKBitmap bitmap = captureSession.GetBitmap();

            ColorMapper.ApplyColorMap(bitmap, snapshot, renderArea, flipHorz, flipVert);

            if (ApplicationController.GetInstance().Context.UseParallel)
            {
                var strips = snapshot.GetStrips().ToList();

                // Workers write results into slot offset + i of these arrays, so no two workers
                // share a slot; for example, a chunk with offset 64 and 10 items fills slots 64 to
                // 73. Strips whose cell is null leave their slot null and are skipped below.
                var indices = new int[strips.Count];
                var tiles = new ColorCell[strips.Count];

                Parallel.ForEach(
                    ChunkIterators.ChunkKeyValueTuples(strips, ChunkIterators.DefaultChunkSize)
                    , new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount }
                    , chunk =>
                    {
                        var items = chunk.Item1;
                        int offset = chunk.Item2;

                        for (int i = 0; i < items.Count; i++)
                        {
                            var pair = items[i];

                            ColorCell cell = LedStrip.BuildColorFrames(pair.Value);
                            if (cell != null)
                            {
                                colorAdjustment.ApplyAdjustments(cell.GetColors());
                                cell.ApplyOpacity(opacity);
                                indices[offset + i] = pair.Key;
                                tiles[offset + i] = cell;
                            }
                        }
                    });

                // stripSet is written only here, on the calling thread and in strip order, after
                // Parallel.ForEach has returned.
                for (int i = 0; i < strips.Count; i++)
                {
                    ColorCell cell = tiles[i];
                    if (cell != null)
                        stripSet.SetStrip(indices[i], cell);
                }
            }
            else
            {
                foreach (var pair in snapshot.GetStrips())
                {
                    ColorCell cell = LedStrip.BuildColorFrames(pair.Value);
                    if (cell != null)
                    {
                        colorAdjustment.ApplyAdjustments(cell.GetColors());
                        cell.ApplyOpacity(opacity);
                        stripSet.SetStrip(pair.Key, cell);
                    }
                }
            }

            // A null samples list means the strips are updated but no preview is made.
            if (samples == null)
                return;

            SKBitmap preview = new SKBitmap(bitmap.Width, bitmap.Height, false);
            SKRect previewRect = new SKRect(0f, 0f, preview.Width, preview.Height);

            using (var canvas = new SKCanvas(preview))
            using (var paint = new SKPaint())
            {
                canvas.Clear(SKColors.Transparent);
                paint.Color = SKColors.White;
                paint.Style = SKPaintStyle.Fill;
                // Translating by the full size and then scaling by -1 mirrors the drawing: with
                // flipHorz and a width of 200, source x = 30 lands at 200 - 30 = 170.
                canvas.Translate(flipHorz ? previewRect.Width : 0f, flipVert ? previewRect.Height : 0f);
                canvas.Scale(flipHorz ? -1 : 1, flipVert ? -1 : 1);
                canvas.DrawBitmap(bitmap, previewRect, paint);
            }

            // The preview bitmap is not disposed here; it is handed to the new BlendSample.
            samples.Add(new BlendSample(timelineItem, preview));
        }
    }
}
