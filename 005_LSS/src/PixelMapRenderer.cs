/*
 * Reads a rendered pixel buffer at the position of each LED point in a layer collection, turns
 * each strip path into a colour frame and can also draw a thumbnail of a rendered pool. Process
 * hands each indexed path to SamplePath, either one after another or in parallel chunks, and adds
 * each non-null frame to the render context under the path's key. When a thumbnail list is given
 * and the chosen pool exists, it draws the pool into a square preview bitmap and stretches that
 * into a frame-sized thumbnail, mirrored as the preview rectangle requires. Each return from
 * Process unlocks the pools through the handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FenbeRa.Performance.Memory;
using SkiaSharp;

public sealed partial class PixelMapRenderer : RuleBase
{
    private IHasRect mRectSource;
    private LayerCollection mLayers;
    private ColorAdjustments mAdjustments;
    private byte mAlpha;
    private SKRect mBounds;
    private bool mFlipX;
    private bool mFlipY;
    private double mFactor;
    private SKRect mPreviewRect;
    /// <summary>
    /// Chooses which pool feeds the thumbnail and whether it is read with frame or source
    /// dimensions; sampling always reads the primary pool.
    /// </summary>
    private bool mUsePrimaryPool;
    private long mFrameTime;
    private int mFrameWidth;
    private int mFrameHeight;
    private int mSourceWidth;
    private int mSourceHeight;
    private int mSourceIndex;
    private double mRate;
    private int mOriginX;
    private int mOriginY;
    private int mSampleWidth;
    private int mSampleHeight;
    private MemoryPoolHandler mPoolHandler;
    private IMemoryPool mPrimaryPool;
    private IMemoryPool mSecondaryPool;

    public PixelMapRenderer(IHasRect rectSource, LayerCollection layers, ColorAdjustments adjustments, double factor, byte alpha,
        SKRect bounds, bool flipX, bool flipY, SKRect previewRect, bool usePrimaryPool, MemoryPoolHandler poolHandler,
        IMemoryPool primaryPool, IMemoryPool secondaryPool, long frameTime, int frameWidth, int frameHeight,
        int sourceWidth, int sourceHeight, int sourceIndex, double rate, int originX, int originY,
        int sampleWidth, int sampleHeight)
    {
        mRectSource = rectSource;
        mLayers = layers;
        mAdjustments = adjustments;
        mFactor = factor;
        mAlpha = alpha;
        mBounds = bounds;
        mFlipX = flipX;
        mFlipY = flipY;
        mPreviewRect = previewRect;
        mUsePrimaryPool = usePrimaryPool;
        mPoolHandler = poolHandler;
        mPrimaryPool = primaryPool;
        mSecondaryPool = secondaryPool;
        mFrameTime = frameTime;
        mFrameWidth = frameWidth;
        mFrameHeight = frameHeight;
        mSourceWidth = sourceWidth;
        mSourceHeight = sourceHeight;
        mSourceIndex = sourceIndex;
        mRate = rate;
        mOriginX = originX;
        mOriginY = originY;
        mSampleWidth = sampleWidth;
        mSampleHeight = sampleHeight;
    }

    public override void Process(ref RenderContext context, ref List<ThumbnailPair> thumbnails)
    {
        if (context != null)
        {
            // Each sample pixel takes four bytes, so one row of the primary buffer is 4 ×
            // mSampleWidth bytes; a width of 64 gives 256.
            int rowStride = 4 * mSampleWidth;
            if (ApplicationHost.GetInstance().Context.UseParallel)
            {
                // The paths are turned into a list so each has a fixed position; every chunk
                // writes its items at its start offset plus i into the arrays below, so workers
                // need no lock.
                List<KeyValuePair<int, StripPath>> paths = mLayers.GetIndexedPaths().ToList();
                int[] keys = new int[paths.Count];
                ColorFrame?[] results = new ColorFrame?[paths.Count];
                Parallel.ForEach(ParallelHelper.Partition(paths, ParallelHelper.ChunkSize),
                    new ParallelOptions { MaxDegreeOfParallelism = Environment.ProcessorCount },
                    chunk =>
                    {
                        IList<KeyValuePair<int, StripPath>> items = chunk.Item1;
                        int start = chunk.Item2;
                        for (int i = 0; i < items.Count; i++)
                        {
                            KeyValuePair<int, StripPath> item = items[i];
                            ColorFrame? frame = SamplePath(item.Value, rowStride);
                            keys[start + i] = item.Key;
                            results[start + i] = frame;
                        }
                    });
                // Frames are added on the calling thread in path order, and paths that gave no
                // frame are skipped.
                for (int i = 0; i < paths.Count; i++)
                {
                    ColorFrame? frame = results[i];
                    if (frame != null)
                        context.AddFrame(keys[i], frame);
                }
            }
            else
            {
                foreach (KeyValuePair<int, StripPath> pair in mLayers.GetIndexedPaths())
                {
                    ColorFrame? frame = SamplePath(pair.Value, rowStride);
                    if (frame != null)
                        context.AddFrame(pair.Key, frame);
                }
            }
        }

        // With no thumbnail list there is nothing to draw, but the pools still have to be
        // unlocked.
        if (thumbnails == null)
        {
            ReleasePools();
            return;
        }

        IMemoryPool pool = mUsePrimaryPool ? mPrimaryPool : mSecondaryPool;
        if (pool == null)
        {
            ReleasePools();
            return;
        }

        int previewSize = ApplicationHost.GetInstance().Context.VideoPreviewSize;
        // The preview is a square of the configured preview size; the primary pool is read with
        // frame dimensions and the secondary with source dimensions.
        var preview = new SKBitmap(previewSize, previewSize, false);
        if (mUsePrimaryPool)
            RenderPoolToBitmap(preview, pool, mFrameWidth, mFrameHeight);
        else
            RenderPoolToBitmap(preview, pool, mSourceWidth, mSourceHeight);

        var thumbnail = new SKBitmap(mFrameWidth, mFrameHeight, false);
        var rect = new SKRect(0f, 0f, thumbnail.Width, thumbnail.Height);
        // A preview rectangle whose right is left of its left (or bottom above top) means a
        // mirrored preview; translating by the full size and scaling by -1 maps x to width - x, so
        // with width 100, x 10 becomes 90.
        bool mirrorX = mPreviewRect.Right < mPreviewRect.Left;
        bool mirrorY = mPreviewRect.Bottom < mPreviewRect.Top;
        using (var canvas = new SKCanvas(thumbnail))
        {
            canvas.Clear(SKColors.Transparent);
            using (var paint = new SKPaint())
            {
                paint.Color = SKColors.White;
                paint.Style = SKPaintStyle.Fill;
                canvas.Translate(mirrorX ? rect.Width : 0f, mirrorY ? rect.Height : 0f);
                canvas.Scale(mirrorX ? -1 : 1, mirrorY ? -1 : 1);
                // The square preview is stretched to the whole frame-sized rectangle.
                canvas.DrawBitmap(preview, rect, paint);
            }
        }

        thumbnails.Add(new ThumbnailPair(mRectSource, thumbnail));
        ReleasePools();
    }

    private ColorFrame? SamplePath(StripPath path, int rowStride)
    {
        foreach (PointSeries series in path.GetRuns())
        {
            List<PositionedColor> points = series.GetPoints();
            for (int i = 0; i < series.GetPointCount(); i++)
            {
                PositionedColor point = points[i];
                float x = point.X;
                float y = point.Y;

                // Normalises x to the 0..1 range across the bounds; a width near zero takes the
                // bounds' left value and avoids the division. With left 10, width 100 and x 35
                // this gives 0.25, and 0.75 when flipped.
                if (mBounds.Width > 0.0001f)
                    x = (x - mBounds.Left) / mBounds.Width;
                else
                    x = mBounds.Left;
                if (mFlipX)
                    x = 1f - x;

                if (mBounds.Height > 0.0001f)
                    y = (y - mBounds.Top) / mBounds.Height;
                else
                    y = mBounds.Top;
                if (mFlipY)
                    y = 1f - y;

                // Truncation maps the unit range onto sample cells: x of exactly 1 gives column
                // mSampleWidth and is skipped, values just below 0 truncate to cell 0, and skipped
                // points keep their current colour.
                int column = (int)(x * mSampleWidth);
                int row = (int)(y * mSampleHeight);
                if (column < 0 || column >= mSampleWidth || row < 0 || row >= mSampleHeight)
                    continue;

                // Each pixel holds brightness, red, green and blue in that order; row 2, column 3
                // at width 64 starts at 2 × 256 + 12 = 524.
                int offset = row * rowStride + column * 4;
                point.Brightness = mPrimaryPool.Buffer[offset];
                point.Red = mPrimaryPool.Buffer[offset + 1];
                point.Green = mPrimaryPool.Buffer[offset + 2];
                point.Blue = mPrimaryPool.Buffer[offset + 3];
                points[i] = point;
            }
        }

        // Once every run has been read, the path is built into a frame, and colour adjustments and
        // this renderer's alpha are applied only when a frame comes back.
        ColorFrame? frame = LedStrip.BuildFrame(path);
        if (frame != null)
        {
            mAdjustments.ApplyAdjustments(frame.GetStrips());
            frame.ScaleAlphaUnlessOpaque(mAlpha);
        }
        return frame;
    }

    private void ReleasePools()
    {
        if (mPrimaryPool != null)
            mPoolHandler.UnlockPool(mPrimaryPool);
        // The secondary pool is unlocked only when it is a different object, so one pool held in
        // both slots is unlocked once.
        if (mSecondaryPool != null && !ReferenceEquals(mSecondaryPool, mPrimaryPool))
            mPoolHandler.UnlockPool(mSecondaryPool);
    }
}
