using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace LSS4_NORVANIX_CALIBRATION
{
    public sealed class BitmapLayerRenderer : RuleBase
    {
        IScreenRegion m_region;
        IHasRect m_rectSource;
        LayerCollection m_layers;
        ColorAdjustments m_adjustments;
        byte m_opacity;
        SKRect m_selectedArea;
        bool m_flipH;
        bool m_flipV;

        public BitmapLayerRenderer(
            IHasRect rectSource,
            LayerCollection layers,
            ColorAdjustments adjustments,
            IScreenRegion region,
            byte opacity,
            SKRect selectedArea,
            bool flipH, bool flipV
            )
        {
            m_rectSource = rectSource;
            m_layers = layers;
            m_adjustments = adjustments;
            m_region = region;
            m_opacity = opacity;
            m_selectedArea = selectedArea;
            m_flipH = flipH;
            m_flipV = flipV;
        }

        public override void Process(ref RenderContext context, ref List<ThumbnailPair> thumbnails)
        {
            lock (m_region)
            {
                if (m_region.GetBitmap() == null)
                    return;

                if (!m_region.IsEnabled())
                    return;

                SKBitmap bmpToWorkOn = m_region.GetBitmap();
                ColorMapping.ApplyColors(bmpToWorkOn, m_layers, m_selectedArea, m_flipH, m_flipV);

                if (ApplicationHost.GetInstance().Context.UseParallel)
                {
                    List<KeyValuePair<int, StripPath>> paths = m_layers.GetStripPaths().ToList();
                    int[] resultIndices = new int[paths.Count];
                    ColorFrame[] resultLayers = new ColorFrame[paths.Count];

                    Parallel.ForEach(
                        ParallelHelper.Partition(paths, ParallelHelper.ChunkSize),
                        new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                        chunk =>
                        {
                            IList<KeyValuePair<int, StripPath>> items = chunk.Item1;
                            int offset = chunk.Item2;
                            for (int i = 0; i < items.Count; i++)
                            {
                                KeyValuePair<int, StripPath> item = items[i];
                                ColorFrame frame = LedStrip.BuildFrame(item.Value);
                                if (frame != null)
                                {
                                    m_adjustments.ApplyAdjustments(frame.GetStrips());
                                    frame.ScaleAlphaUnlessOpaque(m_opacity);
                                    resultIndices[offset + i] = item.Key;
                                    resultLayers[offset + i] = frame;
                                }
                            }
                        });

                    for (int i = 0; i < paths.Count; i++)
                    {
                        ColorFrame frame = resultLayers[i];
                        if (frame != null)
                            context.SetFrame(resultIndices[i], frame);
                    }
                }
                else
                {
                    foreach (KeyValuePair<int, StripPath> item in m_layers.GetStripPaths())
                    {
                        ColorFrame frame = LedStrip.BuildFrame(item.Value);
                        if (frame != null)
                        {
                            m_adjustments.ApplyAdjustments(frame.GetStrips());
                            frame.ScaleAlphaUnlessOpaque(m_opacity);
                            context.SetFrame(item.Key, frame);
                        }
                    }
                }

                if (thumbnails == null)
                    return;

                SKBitmap skBmp = new SKBitmap(bmpToWorkOn.Width, bmpToWorkOn.Height, false);
                SKRect skSelArea = new SKRect(
                        0, 0,
                        (float)skBmp.Width,
                        (float)skBmp.Height
                    );

                using (SKCanvas skCan = new SKCanvas(skBmp))
                using (SKPaint paint = new SKPaint())
                {
                    skCan.Clear(SKColors.Transparent);
                    paint.Color = SKColors.White;
                    paint.Style = SKPaintStyle.Fill;
                    skCan.Translate(m_flipH ? skSelArea.Width : 0, m_flipV ? skSelArea.Height : 0);
                    skCan.Scale(m_flipH ? -1 : 1, m_flipV ? -1 : 1);
                    skCan.DrawBitmap(bmpToWorkOn, skSelArea, paint);
                }

                thumbnails.Add(new ThumbnailPair(m_rectSource, skBmp));
            }
        }
    }
}
