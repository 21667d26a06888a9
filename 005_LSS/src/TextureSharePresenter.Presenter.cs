using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using LSS.GUI.Timelines;
using FenbeRa.Performance;
using SkiaSharp;
using Spectra.Capture.TextureShare;

/// <summary>
/// Rule that samples strip colors from a shared texture and produces a preview image.
/// </summary>
public sealed class TextureSharePresenter : RuleBase
{
    private IHasRect graphicsSource;
    private LayerCollection layers;
    private ColorAdjustments colorAdjustments;
    private string textureName;
    private TextureShareProcessingMode processingMode;
    private SyncMode syncMode;
    private double startTimeInSeconds;
    private int targetFPS;
    private byte alpha;
    private SKRect roi;
    private bool sourceFlipX;
    private bool sourceFlipY;

    // reusable buffers for sampling & returned colors
    private SamplePoint[] samplePoints;
    private PixelColor[] rgbColors;

    // preview pixels are copied from the server into this stable buffer
    private byte[] previewBufferBGRA;
    private long lastValidFrameNumber;
    private long lastValidFrameTimestamp;
    private bool validationCleared;
    private double lastAppliedFps;
    private double lastAppliedOffset;
    private long ticksLastApplied;

    // shared lock for per-texture frame logging (global)
    private static readonly object s_logDedupLock = new object();
    private static readonly Dictionary<string, long> s_lastLoggedFrameByName = new();

    // minimum interval between re-applying performance parameters (one second in Stopwatch ticks)
    private static readonly long ApplyThrottleTicks = Math.Max(1, (Stopwatch.Frequency * 1000L) / 1000L);
    private static readonly double FrameStuckThresholdMs = 500.0;

    private static void LogFrameDelta(long sourceFrameNumber, string name)
    {
        // The dictionary is static and shared by every presenter, so all access goes through this
        // lock. Logging failures are swallowed so they cannot affect sampling.
        lock (s_logDedupLock)
        {
            try
            {
                // The first frame seen for a name is measured against -1, so frame 10 records a
                // delta of 11. A frame number smaller than the last records nothing but still
                // becomes the new baseline.
                if (!s_lastLoggedFrameByName.ContainsKey(name)) s_lastLoggedFrameByName[name] = -1;
                long last = s_lastLoggedFrameByName[name];
                if (sourceFrameNumber >= last)
                {
                    long delta = sourceFrameNumber - last;
                    ApplicationHost.GetInstance().PresenterTimingLogger?.RecordFrameDelta(delta);
                }

                s_lastLoggedFrameByName[name] = sourceFrameNumber;
            }
            catch
            {
            }
        }
    }

    public override void Process(ref RenderContext current_frame, ref List<ThumbnailPair> listOfLayers)
    {
        // Without a texture name, nothing is sampled and no frames are set for this rule.
        if (string.IsNullOrWhiteSpace(textureName))
            return;

        bool hasVideoData = SampleTexture(ref current_frame);
        // Frames are built even when sampling failed, so strips show held or zeroed colors. Only
        // the preview depends on fresh data.
        BuildFrames(ref current_frame);

        if (hasVideoData)
        {
            UpdatePreview(ref listOfLayers);
        }
    }

    private bool SampleTexture(ref RenderContext current_frame)
    {
        TextureShare.Mode = processingMode;
        ITextureShareReceiver consumer = ApplicationHost.GetInstance().TextureServerManager.GetReceiver(textureName);
        if (consumer == null)
            return false;

        // A disconnected receiver or a zero-size texture blanks every point at once instead of
        // waiting for the stale timeout.
        if (!consumer.IsConnected() || consumer.Width() <= 0 ||
            consumer.Height() <= 0)
        {
            foreach (KeyValuePair<int, StripPath> entry in layers.GetLayers())
            {
                StripPath path = entry.Value;

                foreach (PointSeries series in path.GetRuns())
                {
                    List<PositionedColor> listOfPerimeterPoints = series.GetPoints();
                    for (int j = 0; j < series.GetPointCount(); j++)
                    {
                        PositionedColor empty_point = listOfPerimeterPoints[j];

                        empty_point.Red = 0;
                        empty_point.Green = 0;
                        empty_point.Blue = 0;
                        empty_point.Brightness = 0;

                        series.GetPoints()[j] = empty_point;
                    }
                }
            }

            Array.Clear(rgbColors, 0, rgbColors.Length);
            // This marks the outputs as already blanked, so ClearIfStale does not zero them again
            // until a new frame number arrives.
            validationCleared = true;
            return false;
        }

        try
        {
            int srcWidth = consumer.Width();
            int srcHeight = consumer.Height();

            int count = 0;
            bool flipY = ResolveFlipY(sourceFlipY);

            if (ApplicationHost.GetInstance().Context.UseParallel)
            {
                var layerList = layers.GetLayers().ToList();
                for (int li = 0; li < layerList.Count; li++)
                {
                    var kvpTmp = layerList[li];
                    var path = kvpTmp.Value;
                    foreach (PointSeries series in path.GetRuns())
                    {
                        List<PositionedColor> listOfPerimeterPoints = series.GetPoints();
                        for (int i = 0; i < series.GetPointCount(); i++)
                        {
                            float nx = listOfPerimeterPoints[i].X;
                            float ny = listOfPerimeterPoints[i].Y;
                            // ROI cropping: if ROI defined, map normalized mapping coords into ROI
                            if (roi.Width > 0.0001f)
                            {
                                nx = (float)((nx - roi.Left) / roi.Width);
                            }
                            else
                            {
                                nx = (float)roi.Left;
                            }
                            // Mirroring comes after the ROI mapping, so it flips within the ROI
                            // rather than across the whole source.
                            if (sourceFlipX) nx = 1f - nx;

                            if (roi.Height > 0.0001f)
                            {
                                ny = (float)((ny - roi.Top) / roi.Height);
                            }
                            else
                            {
                                ny = (float)roi.Top;
                            }
                            if (flipY) ny = 1f - ny;

                            int X = (int)(nx * srcWidth);
                            int Y = (int)(ny * srcHeight);
                            // count runs across every layer, run and point in enumeration order.
                            // The copy-back loops walk the same order, so rgbColors[count] belongs
                            // to the same point as samplePoints[count]. Both buffers must hold at
                            // least the total point count; a shortfall throws, and the catch turns
                            // that into a false return with the points unchanged.
                            samplePoints[count] = new SamplePoint(X, Y);
                            count++;
                        }
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<int, StripPath> entry in layers.GetLayers())
                {
                    foreach (PointSeries series in entry.Value.GetRuns())
                    {
                        List<PositionedColor> listOfPerimeterPoints = series.GetPoints();
                        for (int j = 0; j < series.GetPointCount(); j++)
                        {
                            float nx = listOfPerimeterPoints[j].X;
                            float ny = listOfPerimeterPoints[j].Y;
                            // ROI cropping for sequential path
                            if (roi.Width > 0.0001f)
                            {
                                nx = (float)((nx - roi.Left) / roi.Width);
                            }
                            else
                            {
                                nx = (float)roi.Left;
                            }
                            if (sourceFlipX) nx = 1f - nx;

                            if (roi.Height > 0.0001f)
                            {
                                ny = (float)((ny - roi.Top) / roi.Height);
                            }
                            else
                            {
                                ny = (float)roi.Top;
                            }
                            if (flipY) ny = 1f - ny;

                            int X = (int)(nx * srcWidth);
                            int Y = (int)(ny * srcHeight);
                            samplePoints[count] = new SamplePoint(X, Y);
                            count++;
                        }
                    }
                }
            }

            long fetchTimestamp = Stopwatch.GetTimestamp();

            bool fetched;
            TextureFrameInfo sourceFrameInfo;
            if (syncMode == SyncMode.None)
            {
                fetched = consumer.TryGetPixels(samplePoints, rgbColors, fetchTimestamp, out sourceFrameInfo, targetFPS);
            }
            else
            {
                // Offset parameters are sent only before the alternate fetch; the plain fetch path
                // never calls ApplyPerformanceParameters.
                ApplyPerformanceParameters(consumer);
                fetched = consumer.TryGetPixelsAlt(samplePoints, rgbColors, fetchTimestamp, out sourceFrameInfo, targetFPS);
            }

            // With no pixels, points keep their previous colors until the stale check zeroes them
            // after FrameStuckThresholdMs.
            if (!fetched)
            {
                ClearIfStale();
                return false;
            }

            LogFrameDelta(sourceFrameInfo.SourceFrameNumber, textureName);

            // Only a new frame number restarts the stale timer. A source that keeps returning the
            // same frame counts as stuck once FrameStuckThresholdMs has passed.
            if (sourceFrameInfo.SourceFrameNumber != lastValidFrameNumber)
            {
                lastValidFrameNumber = sourceFrameInfo.SourceFrameNumber;
                lastValidFrameTimestamp = Stopwatch.GetTimestamp();
                validationCleared = false;
            }

            // This runs even after a successful fetch. If the frame number has not changed for 500
            // ms, it zeroes rgbColors, and the copy below then writes those zeros into every
            // point, so a stuck source shows black.
            ClearIfStale();

            // record server source fps for adapter-level measurement if available
            ApplicationHost.GetInstance().PresenterTimingLogger?.RecordSourceFps(sourceFrameInfo.SourceFps);
            ApplicationHost.GetInstance().PresenterTimingLogger?.RecordRawSourceFps(sourceFrameInfo.RawSourceFps);

            count = 0;
            if (ApplicationHost.GetInstance().Context.UseParallel)
            {
                var layerList = layers.GetLayers().ToList();
                for (int li = 0; li < layerList.Count; li++)
                {
                    var kvpTmp = layerList[li];
                    var path = kvpTmp.Value;
                    foreach (PointSeries series in path.GetRuns())
                    {
                        List<PositionedColor> listOfPerimeterPoints = series.GetPoints();
                        for (int j = 0; j < series.GetPointCount(); j++)
                        {
                            // Brightness takes the sample's alpha channel.
                            PixelColor texColor = rgbColors[count];
                            PositionedColor empty_point = listOfPerimeterPoints[j];

                            empty_point.Red = texColor.R;
                            empty_point.Green = texColor.G;
                            empty_point.Blue = texColor.B;
                            empty_point.Brightness = texColor.A;

                            // The point is written back by index so the change reaches the list
                            // even if PositionedColor is a value type.
                            series.GetPoints()[j] = empty_point;
                            count++;
                        }
                    }
                }
            }
            else
            {
                foreach (KeyValuePair<int, StripPath> entry in layers.GetLayers())
                {
                    foreach (PointSeries series in entry.Value.GetRuns())
                    {
                        List<PositionedColor> listOfPerimeterPoints = series.GetPoints();
                        for (int j = 0; j < series.GetPointCount(); j++)
                        {
                            PixelColor texColor = rgbColors[count];
                            PositionedColor empty_point = listOfPerimeterPoints[j];

                            empty_point.Red = texColor.R;
                            empty_point.Green = texColor.G;
                            empty_point.Blue = texColor.B;
                            empty_point.Brightness = texColor.A;

                            series.GetPoints()[j] = empty_point;
                            count++;
                        }
                    }
                }
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private void BuildFrames(ref RenderContext current_frame)
    {
        ParallelChunkState layerCopy = new ParallelChunkState();
        layerCopy.Owner = this;

        if (ApplicationHost.GetInstance().Context.UseParallel)
        {
            List<KeyValuePair<int, StripPath>> items = layers.GetLayers().ToList();
            // The arrays are sized to the full layer count and filled by position, so results are
            // applied in layer order whichever chunk finishes first. A layer whose frame is null
            // leaves its slot null and is skipped below.
            layerCopy.Indices = new int[items.Count];
            layerCopy.Results = new ColorFrame[items.Count];
            Parallel.ForEach(ParallelHelper.CreateChunks(items, ParallelHelper.ChunkSize),
                new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                layerCopy.ProcessChunk);
            for (int idx = 0; idx < items.Count; idx++)
            {
                int key = layerCopy.Indices[idx];
                ColorFrame frame = layerCopy.Results[idx];
                if (frame != null)
                    current_frame.SetFrame(key, frame);
            }
            return;
        }

        foreach (KeyValuePair<int, StripPath> entry in layers.GetLayers())
        {
            int key = entry.Key;
            StripPath path = entry.Value;
            ColorFrame frame = LedStrip.BuildFrame(path);
            if (frame != null)
            {
                // This is the same order as in ProcessChunk; changing one path without the other
                // makes the output depend on UseParallel.
                colorAdjustments.ApplyAdjustments(frame.GetStrips());
                frame.ScaleAlphaUnlessOpaque(alpha);
                current_frame.SetFrame(key, frame);
            }
        }
    }

    private void UpdatePreview(ref List<ThumbnailPair> a)
    {
        if (a == null)
            return;

        try
        {
            int destSize = ApplicationHost.GetInstance().Context.VideoPreviewSize;
            if (destSize <= 0)
                return;

            // This is computed in long so a large preview size cannot overflow int. A size of 256
            // needs 262,144 bytes, while 50,000 would exceed int.MaxValue and is rejected.
            long needBytesLong = (long)destSize * destSize * 4L;
            if (previewBufferBGRA == null || needBytesLong <= 0 || needBytesLong > previewBufferBGRA.Length || needBytesLong > int.MaxValue)
                return;

            // The bitmap is sized from the rw and rh returned here, not from destSize.
            if (!ApplicationHost.GetInstance().TextureServerManager.TryCopyPreview(textureName, previewBufferBGRA, destSize, destSize, Stopwatch.GetTimestamp(), out int rw, out int rh))
                return;

            int needBytes = (int)needBytesLong;
            if (rw <= 0 || rh <= 0)
                return;

            using var bmp = new SKBitmap(rw, rh, SKColorType.Rgba8888, SKAlphaType.Premul);
            var pixmap = bmp.PeekPixels();
            if (pixmap == null)
                return;

            var dst = pixmap.GetPixelSpan<byte>();
            // The copy always takes destSize × destSize × 4 bytes, so a bitmap smaller than that
            // is skipped rather than overrun.
            if (dst.Length < needBytes)
                return;
            new ReadOnlySpan<byte>(previewBufferBGRA, 0, needBytes).CopyTo(dst);

            if (bmp.Width == 0 || bmp.Height == 0)
                return;
            // flipped is not disposed here; it stays alive inside the ThumbnailPair added below.
            var flipped = new SKBitmap(rw, rh, false);
            using (var canvas = new SKCanvas(flipped))
            {
                canvas.Clear(SKColors.Transparent);
                using var paint = new SKPaint { Color = SKColors.White, Style = SKPaintStyle.Fill };
                // Translating and then scaling by -1 mirrors the image: with width 200 and flipX
                // set, x maps to 200 − x.
                canvas.Translate(sourceFlipX ? flipped.Width : 0, sourceFlipY ? flipped.Height : 0);
                canvas.Scale(sourceFlipX ? -1 : 1, sourceFlipY ? -1 : 1);
                canvas.DrawBitmap(bmp, new SKRect(0, 0, rw, rh), paint);
            }
            a.Add(new ThumbnailPair(graphicsSource, flipped));
        }
        catch (Exception)
        {
        }
    }

    private static bool ResolveFlipY(bool a)
    {
        return a;
    }

    /// <summary>
    /// Applies performance-related parameters to avoid unnecessary server work.
    /// </summary>
    private void ApplyPerformanceParameters(ITextureShareReceiver consumer)
    {
        long nowTs = Stopwatch.GetTimestamp();
        // Throttle redundant calls (only re-apply if FPS or offset changed)
        if (ticksLastApplied > 0)
        {
            // Values are checked at most once per interval, so a change to FPS or offset made
            // within a second of the last check waits until the interval ends. The first call,
            // with ticksLastApplied still 0, always applies.
            if (nowTs - ticksLastApplied < ApplyThrottleTicks) return;
        }

        double fps = ApplicationHost.GetInstance().Context.OutputFPS;
        if (ticksLastApplied > 0)
        {
            if (fps.Equals(lastAppliedFps) && startTimeInSeconds.Equals(lastAppliedOffset))
            {
                // Unchanged values only restart the interval; SetOffset is not called.
                ticksLastApplied = nowTs;
                return;
            }
        }

        consumer.SetOffset(fps, startTimeInSeconds);

        lastAppliedFps = fps;
        lastAppliedOffset = startTimeInSeconds;
        ticksLastApplied = nowTs;
    }

    private void ClearIfStale()
    {
        // Zeroing happens once per stall; a new frame number resets validationCleared.
        if (validationCleared)
            return;

        if (lastValidFrameNumber < 0)
            return;

        long currentTimestamp = Stopwatch.GetTimestamp();
        // This converts ticks to milliseconds: 5,000,000 ticks at 10,000,000 per second gives 500
        // ms, which already counts as stuck.
        double timeSinceLastValidMs = ((currentTimestamp - lastValidFrameTimestamp) * 1000.0) / Stopwatch.Frequency;

        if (timeSinceLastValidMs < FrameStuckThresholdMs)
            return;

        foreach (KeyValuePair<int, StripPath> kvp in layers.GetLayers())
        {
            StripPath layerData = kvp.Value;

            foreach (PointSeries mapping in layerData.GetRuns())
            {
                List<PositionedColor> perimeterPoints = mapping.GetPoints();

                for (int i = 0; i < mapping.GetPointCount(); i++)
                {
                    PositionedColor zeroPoint = perimeterPoints[i];
                    zeroPoint.Red = 0;
                    zeroPoint.Green = 0;
                    zeroPoint.Blue = 0;
                    zeroPoint.Brightness = 0;
                    mapping.GetPoints()[i] = zeroPoint;
                }
            }
        }

        Array.Clear(rgbColors, 0, rgbColors.Length);
        validationCleared = true;
    }

    private sealed class ParallelChunkState
    {
        public TextureSharePresenter Owner;
        public int[] Indices;
        public ColorFrame[] Results;

        internal void ProcessChunk((IList<KeyValuePair<int, StripPath>>, int) chunk)
        {
            IList<KeyValuePair<int, StripPath>> items = chunk.Item1;
            int offset = chunk.Item2;
            // Each item writes to offset + i, its index in the full layer list, so every layer's
            // result lands in its own slot.
            for (int i = 0; i < items.Count; i++)
            {
                KeyValuePair<int, StripPath> entry = items[i];
                int key = entry.Key;
                StripPath path = entry.Value;
                ColorFrame frame = LedStrip.BuildFrame(path);
                if (frame != null)
                {
                    // Adjustments come before alpha scaling, the same order as the sequential
                    // path.
                    Owner.colorAdjustments.ApplyAdjustments(frame.GetStrips());
                    frame.ScaleAlphaUnlessOpaque(Owner.alpha);
                    Indices[offset + i] = key;
                    Results[offset + i] = frame;
                }
            }
        }
    }
}
