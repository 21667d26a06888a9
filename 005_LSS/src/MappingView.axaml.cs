/*
 * Produces one frame of LED strip colours. Each strip gets its animation's frame at the stored
 * part and brightness, or black if it has no animation. The frames are merged into the caller's
 * set. If a preview list is supplied, the frame is also drawn into a new bitmap. When the merge
 * colour has nonzero alpha and is not black, the preview shows every animated strip at full
 * brightness with that colour applied, instead of the merged result. A context flag chooses
 * between parallel chunked work and a plain loop.
 */
global using StripRender = StripSceneRenderer;
using Avalonia.Media;
using FenbeRa.Performance;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using StripAnimation = LSS.Data.Scenes.StripScene.StripAnimation;

public sealed class StripSceneRenderer : ExtensionBase
{
    private double _part;
    private byte _maxBrightness;
    public int Width;
    public int Height;
    private Dictionary<int, StripAnimation?> _stripAnimations = new Dictionary<int, StripAnimation?>();
    private Dictionary<int, StripLayout> _strips = new Dictionary<int, StripLayout>();
    private ColorRGBW _mergeColor = new ColorRGBW();

    public StripSceneRenderer(
        Dictionary<int, StripAnimation?> combinedStripAnimations,
        Dictionary<int, StripLayout> combinedStrips,
        double part,
        byte maxBrightness,
        ColorRGBW mergeColor,
        int width,
        int height)
    {
        // Entries are copied into private dictionaries, so later changes to the caller's
        // dictionaries do not change which strips are drawn. The animation and layout objects
        // themselves are still shared.
        foreach (var pair in combinedStripAnimations)
            _stripAnimations.Add(pair.Key, pair.Value);

        foreach (var pair in combinedStrips)
            _strips.Add(pair.Key, pair.Value);

        _part = part;
        _maxBrightness = maxBrightness;
        _mergeColor = mergeColor;
        Width = width;
        Height = height;
    }

    public override void ReadItems(ref LedStripSet result, ref List<BlendSample> previews)
    {
        var stripFrames = new LedStripSet();

        if (ApplicationController.GetInstance().Context.UseParallel)
        {
            var stripItems = _strips.ToList();
            // One slot per strip. Each worker writes only the slots at batchIndex + itemIndex,
            // treating batchIndex as the chunk's start in stripItems, so no locking is needed.
            var sids = new int[stripItems.Count];
            var frames = new ColorCell[stripItems.Count];
            System.Threading.Tasks.Parallel.ForEach(
                ChunkIterators.ChunkKeyValueTuples(stripItems, ChunkIterators.DefaultChunkSize),
                new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                LocalFunc);

            // SetStrip runs afterwards on one thread, in stripItems order.
            for (int frameIndex = 0; frameIndex < stripItems.Count; frameIndex++)
            {
                var sid = sids[frameIndex];
                stripFrames.SetStrip(sid, frames[frameIndex]);
            }

            void LocalFunc(
                (IList<KeyValuePair<int, StripLayout>>, int) batchSetup)
            {
                var (batch, batchIndex) = batchSetup;

                // Process each item in the batch
                for (var itemIndex = 0; itemIndex < batch.Count; itemIndex++)
                {
                    var (stripId, strip) = batch[itemIndex];
                    // This branch walks _strips, so every strip id must also be a key in
                    // _stripAnimations, or the indexer throws KeyNotFoundException.
                    var animation = _stripAnimations[stripId];
                    sids[batchIndex + itemIndex] = stripId;

                    if (animation == null)
                        frames[batchIndex + itemIndex] = ColorCell.FromStrip(strip, 0);
                    else
                        frames[batchIndex + itemIndex] = animation.GenerateStripFrame(_part, _maxBrightness, strip);
                }
            }
        }
        else
        {
            // This branch walks the animation keys instead, so each must have a layout in _strips.
            foreach (int stripId in _stripAnimations.Keys)
            {
                var animation = _stripAnimations[stripId];
                var strip = _strips[stripId];
                if (animation == null)
                    stripFrames.SetStrip(stripId, ColorCell.FromStrip(strip, 0)); // Black strip
                else
                    stripFrames.SetStrip(stripId, animation.GenerateStripFrame(_part, _maxBrightness, strip));
            }
        }

        // The caller's set is updated whether or not a preview is requested.
        result.MergeFrom(stripFrames);

        var previewFrames = result;
        // For example, a merge colour with alpha 0, or any black colour, leaves the preview
        // showing the merged result itself.
        if (_mergeColor.A > 0 && !_mergeColor.IsBlack)
        {
            var mergedFrames = new LedStripSet();
            foreach (int sid in _stripAnimations.Keys)
            {
                var strip = _strips[sid];
                mergedFrames.SetStrip(sid, ColorCell.FromStrip(strip, _maxBrightness));
            }

            ColorApplier.ApplyColor(mergedFrames, _mergeColor);
            previewFrames = mergedFrames;
        }

        // A null list skips only the bitmap; result has already been updated.
        if (previews == null)
            return;

        var bitmap = new SKBitmap(Width, Height, false);
        var rect = new Avalonia.Rect(0, 0, bitmap.Width, bitmap.Height);
        using (var canvas = new SKCanvas(bitmap))
        {
            using (var paint = new SKPaint { Color = SKColors.Transparent })
            {
                canvas.DrawBitmap(bitmap, new SKRect(0, 0, Width, Height), paint);
            }

            ApplicationController.GetInstance().Context.PreviewRenderer.RenderToPreview(previewFrames, canvas, rect, 1.35f);
        }

        // The bitmap is not disposed here; it is handed on through the preview list.
        previews.Add(new BlendSample(new UnitRectProvider(), bitmap));
    }
}
