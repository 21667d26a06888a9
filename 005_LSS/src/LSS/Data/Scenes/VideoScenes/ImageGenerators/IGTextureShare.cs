/*
 * Places a live picture from a Texture Share server at a fixed pixel rectangle in a video scene. A
 * server key names the sender. Setting, loading, copying, clearing or disposing the item first
 * releases the old key with the application's texture server manager and then requests the new
 * one, so each item holds one request for its non-blank key. The render pass hands a
 * TextureSharePresenter the key, the settings and the buffers sized here. The preview path instead
 * pulls the server's latest RGBA buffer itself, mirrors it and draws it, and falls back to a
 * placeholder picture. Playback calls do nothing because the source is live.
 */
using Avalonia;
using Avalonia.Platform;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;
using Spectra.Capture.TextureShare;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace LSS.Data.Scenes.VideoScenes.ImageGenerators;

/// <summary>
/// A scene item showing the image shared by a Texture Share server.
/// </summary>
public sealed class IGTextureShare : VideoClip, IDisposable
{
    /// <summary>
    /// Cached decoded placeholder image drawn while the server delivers no picture.
    /// </summary>
    private SKBitmap? mServerOfflineImage;

    // Default geometry applied by Clear.
    private static PixelPoint sDefaultLocation = new PixelPoint(100, 100);
    /// <summary>
    /// Clear copies these into mLocation and mSize; PixelPoint and PixelSize are structs, so no
    /// instance can change the shared statics through its own fields.
    /// </summary>
    private static PixelSize sDefaultSize = new PixelSize(200, 200);
    private PixelPoint mLocation;
    private PixelSize mSize;
    /// <summary>
    /// Texture Share server key that identifies the sender to connect to.
    /// </summary>
    private string mServerKey;

    /// <summary>
    /// Optional source FPS override.
    /// <c>0</c> means no override.
    /// </summary>
    private double mPhaseLockSourceFpsOverride;

    /// <summary>
    /// Sampling window size; always odd and at least one.
    /// </summary>
    private int mSamplingWindowSize;

    /// <summary>
    /// Sampling points, one for each point of the scene's paths.
    /// </summary>
    private SamplePoint[] mSamplePoints;

    /// <summary>
    /// Sampled pixels, in the same order as the sample points.
    /// </summary>
    private PixelColor[] mSampleBuffer;

    /// <summary>
    /// Reusable RGBA buffer sized for the square video preview.
    /// </summary>
    private byte[] mChannelNameBuffer;

    public override string TypeName => "IGTextureShare";
    public override string DisplayName => "Texture Share";

    /// <summary>
    /// Top-left position of the output rectangle in video coordinates.
    /// </summary>
    public PixelPoint Location
    {
        get { return mLocation; }
        set
        {
            // Returning on equal values keeps bindings from getting change events when nothing
            // moved.
            if (mLocation == value)
                return;

            mLocation = value;
            // X, Y and Rect are computed from mLocation, so each must be announced as well or
            // bound views keep stale values.
            this.RaisePropertyChanged(nameof(Location));
            this.RaisePropertyChanged(nameof(X));
            this.RaisePropertyChanged(nameof(Y));
            this.RaisePropertyChanged(nameof(Rect));
        }
    }

    /// <summary>
    /// Size of the output rectangle in video coordinates.
    /// </summary>
    public PixelSize Size
    {
        get { return mSize; }
        set
        {
            if (mSize == value)
                return;

            mSize = value;
            // Width, Height and Rect are computed from mSize and are announced with it.
            this.RaisePropertyChanged(nameof(Size));
            this.RaisePropertyChanged(nameof(Width));
            this.RaisePropertyChanged(nameof(Height));
            this.RaisePropertyChanged(nameof(Rect));
        }
    }

    // Convenience members used by designer bindings.
    public int X => mLocation.X;
    public int Y => mLocation.Y;
    public int Width => mSize.Width;
    public int Height => mSize.Height;
    /// <summary>
    /// Built from the computed members on each read; location (100,100) and size (200,200) give a
    /// rectangle spanning 100,100 to 300,300.
    /// </summary>
    public PixelRect Rect => new PixelRect(X, Y, Width, Height);

    // Texture Share is a live source, not a timeline clip.
    public override bool IsReadyToRendering => true;

    /// <summary>
    /// Texture Share items are live sources rather than timed clips.
    /// </summary>
    public override long DurationMs
    {
        // Fixed one-second length; the setter ignores any value, so timeline edits cannot change
        // it.
        get { return 1000; }
        set { }
    }

    public override long PreviewTimeMs => 0L;

    /// <summary>
    /// Original item size.
    /// </summary>
    public override PixelSize OriginalSize
    {
        // Reports the current output size, so a resize changes the original size too.
        get { return mSize; }
    }

    public override bool IsClearColorRequired => false;

    /// <summary>
    /// Name of the Texture Share server advertised by a sending application.
    /// Changing the key releases the previously requested server and
    /// requests the new one.
    /// </summary>
    public string ServerKey
    {
        get { return mServerKey; }
        set
        {
            if (mServerKey == value)
                return;

            // Releasing must run while mServerKey still holds the old key, and requesting must run
            // after the assignment, because both helpers read the field; in the other order the
            // new key would be released and the old one left requested.
            ClearTextureServerState();
            mServerKey = value;
            ApplyTextureServerState();

            this.RaisePropertyChanged(nameof(ServerKey));
        }
    }

    /// <summary>
    /// Processing mode used while copying from the remote server.
    /// </summary>
    public TextureShareProcessingMode ProcessingMode => default;

    /// <summary>
    /// Synchronisation mode for the current operating system.
    /// </summary>
    public SyncMode ReadMode
    {
        get
        {
            // Windows reads through D3D11 compute and every other system through tiled OpenGL; the
            // value is worked out on each read and handed to the presenter.
            return OperatingSystem.IsWindows()
                ? SyncMode.D3D11Compute
                : SyncMode.OpenGLTiled;
        }
    }

    /// <summary>
    /// Optional source frame-rate override.
    /// Zero means no override.
    /// </summary>
    public double PhaseLockSourceFpsOverride
    {
        get { return mPhaseLockSourceFpsOverride; }
        set
        {
            if (mPhaseLockSourceFpsOverride.Equals(value))
                return;

            // NaN, infinities and negatives such as -1 are rejected before storing, while 0 stays
            // allowed as no override.
            if (double.IsNaN(value) || double.IsInfinity(value) || value < 0)
                throw new ArgumentOutOfRangeException(
                    nameof(value),
                    "Phase-lock source FPS override must be zero or a positive finite value.");

            mPhaseLockSourceFpsOverride = value;
            this.RaisePropertyChanged(nameof(PhaseLockSourceFpsOverride));
        }
    }

    /// <summary>
    /// Sampling window size; values are raised to the next odd number of at least one.
    /// </summary>
    public int SamplingWindowSize
    {
        get { return mSamplingWindowSize; }
        set
        {
            if (mSamplingWindowSize == value)
                return;

            // Normalised after storing: 0 or -3 become 1, 4 becomes 5 and 7 stays 7. The equality
            // test above compares the raw input, so setting 4 while 5 is stored still runs and
            // raises change events.
            mSamplingWindowSize = value;

            if (mSamplingWindowSize < 1)
                mSamplingWindowSize = 1;

            if (mSamplingWindowSize % 2 == 0)
                mSamplingWindowSize++;

            this.RaisePropertyChanged(nameof(SamplingWindowSize));
            // The combo index is computed from the size and must be refreshed with it.
            this.RaisePropertyChanged(nameof(SamplingWindowComboIndex));
        }
    }

    /// <summary>
    /// ComboBox index for the odd window sizes.
    /// </summary>
    public int SamplingWindowComboIndex
    {
        // Maps the odd sizes 1, 3, 5 and 7 to indices 0, 1, 2 and 3.
        get { return (SamplingWindowSize - 1) / 2; }
    }

    /// <summary>
    /// Reports ready at once; this and the playback members below do no work because frames come
    /// from the server, not from a timeline.
    /// </summary>
    public override bool PrepareToPlay()
    {
        return true;
    }

    public override void Play()
    {
    }

    public override void SetSpeed(int speed)
    {
    }

    public override void Pause()
    {
    }

    public override void ForcePause(long timeMs)
    {
    }

    public void ClearPreviewState()
    {
    }

    public override void Stop()
    {
    }

    /// <summary>
    /// Render pass: adds the rendering data of this item.
    /// </summary>
    public override void PrepareForRender(
        ref List<RuleBase> aRenderingData,
        CanvasState aPreview,
        byte aAlphaLevel,
        bool aIsPreviewMode)
    {
        // A zero-sized rectangle or a blank key adds nothing, which matches
        // ApplyTextureServerState requesting no server for blank keys.
        if (Size.Width == 0 || Size.Height == 0)
            return;

        if (string.IsNullOrWhiteSpace(mServerKey))
            return;

        // Reversed viewport edges mean the output is mirrored.
        bool flipHorizontal = aPreview.GetViewport().Region.Right < aPreview.GetViewport().Region.Left;
        bool flipVertical = aPreview.GetViewport().Region.Bottom < aPreview.GetViewport().Region.Top;

        // The selection and the palette both go to the presenter, and the selection also sizes the
        // sample buffers, so either one missing ends the pass.
        if (aPreview.GetSelection() == null || aPreview.GetPalette() == null)
            return;

        // Buffers are resized before the presenter is built because it receives these array
        // instances themselves; a later pass with the same sample count and preview size hands
        // over the same arrays again.
        UpdateSamplingBuffers(aPreview.GetSelection());
        UpdateSnapshotBuffer(ApplicationHost.GetInstance().Context.VideoPreviewSize);

        TextureSharePresenter item = new TextureSharePresenter(
            this,
            aPreview.GetSelection(),
            aPreview.GetPalette(),
            mServerKey,
            ProcessingMode,
            ReadMode,
            PhaseLockSourceFpsOverride,
            mSamplingWindowSize,
            aAlphaLevel,
            aPreview.GetBounds(),
            flipHorizontal,
            flipVertical,
            mSamplePoints,
            mSampleBuffer,
            mChannelNameBuffer);

        // aRenderingData is passed by ref but only appended to here.
        aRenderingData.Add(item);
    }

    /// <summary>
    /// Preview path.
    /// Draws the latest buffer of the server, or the placeholder while none is available.
    /// </summary>
    public override void RenderPreview(
        SKCanvas aCanvas,
        PreviewContext aPreview,
        ColorAdjustments aColorAdjustments,
        SKRect aRenderingRect,
        byte aAlphaLevel)
    {
        // Blank keys draw nothing at all, not even the placeholder.
        if (string.IsNullOrWhiteSpace(mServerKey))
            return;

        int snapshotWidth = 0;
        int snapshotHeight = 0;
        byte[]? snapshot = null;

        try
        {
            // Sets a static mode on the TextureShare type before asking for the server, so the
            // setting reaches every user of that type.
            TextureShare.Mode = ProcessingMode;

            ICaptureSession? server = ApplicationHost.GetInstance().TextureServerManager.GetServer(mServerKey);

            if (server == null)
            {
                DrawServerOfflineImage(aCanvas, aRenderingRect, aAlphaLevel);
                return;
            }

            // With no buffer yet, asks the server for a square sample at the preview size, for
            // example 512×512, so a later frame can deliver one, and shows the placeholder
            // meanwhile; a non-positive preview size skips the request.
            if (!server.TryGetBuffer(out snapshot, out snapshotWidth, out snapshotHeight))
            {
                int previewSize = ApplicationHost.GetInstance().Context.VideoPreviewSize;

                if (previewSize > 0)
                    server.UpdateSampleRequest(previewSize, previewSize);

                DrawServerOfflineImage(aCanvas, aRenderingRect, aAlphaLevel);
                return;
            }

            // Four bytes per RGBA pixel, so a 640×360 snapshot needs 921,600 bytes; the check
            // below rejects a shorter buffer before the span copy.
            int requiredLength = snapshotWidth * snapshotHeight * 4;

            if (snapshot == null || snapshotWidth <= 0 || snapshotHeight <= 0 || snapshot.Length < requiredLength)
            {
                DrawServerOfflineImage(aCanvas, aRenderingRect, aAlphaLevel);
                return;
            }

            // The snapshot bytes are copied in unchanged and read as premultiplied RGBA; the using
            // declaration disposes the bitmap when the method ends.
            using var decodedBitmap = new SKBitmap(
                snapshotWidth,
                snapshotHeight,
                SKColorType.Rgba8888,
                SKAlphaType.Premul);

            {
                // PeekPixels exposes the bitmap's own memory; if it is unavailable or smaller than
                // the snapshot, the method returns and nothing is drawn this frame.
                SKPixmap? pixmap = decodedBitmap.PeekPixels();

                if (pixmap == null)
                    return;

                Span<byte> destination = pixmap.GetPixelSpan<byte>();

                if (destination.Length < requiredLength)
                    return;

                new ReadOnlySpan<byte>(snapshot, 0, requiredLength)
                    .CopyTo(destination);
            }

            if (decodedBitmap.Width == 0 || decodedBitmap.Height == 0)
                return;

            // A second bitmap of the same size receives the mirrored copy; this constructor uses
            // the platform's default color type.
            using var sourceBitmap = new SKBitmap(
                snapshotWidth,
                snapshotHeight,
                false);

            // Apply horizontal/vertical mirroring before the image is drawn.
            bool flipHorizontal = aRenderingRect.Right < aRenderingRect.Left;
            bool flipVertical = aRenderingRect.Bottom < aRenderingRect.Top;

            {
                using var mirrorCanvas = new SKCanvas(sourceBitmap);

                mirrorCanvas.Clear(SKColors.Transparent);

                using var mirrorPaint = new SKPaint
                {
                    Color = SKColors.White,
                    Style = SKPaintStyle.Fill
                };

                // Translating and then scaling by -1 maps x to width − x (and y to height − y):
                // with width 640, source column 0 lands at 640 and column 639 at 1, so the picture
                // is mirrored inside the same bounds.
                mirrorCanvas.Translate(
                    flipHorizontal ? sourceBitmap.Width : 0,
                    flipVertical ? sourceBitmap.Height : 0);

                mirrorCanvas.Scale(
                    flipHorizontal ? -1.0f : 1.0f,
                    flipVertical ? -1.0f : 1.0f);

                mirrorCanvas.DrawBitmap(
                    decodedBitmap,
                    new SKRect(0f, 0f, snapshotWidth, snapshotHeight),
                    mirrorPaint);
            }

            // For a bitmap draw only the paint's alpha matters, so aAlphaLevel sets the preview
            // opacity.
            using var paint = new SKPaint
            {
                Color = new SKColor(255, 255, 255, aAlphaLevel),
                Style = SKPaintStyle.Fill
            };

            // Save with Restore in finally keeps the translation from leaking into later drawing
            // on the shared canvas, even when drawing throws.
            aCanvas.Save();
            try
            {
                aCanvas.Translate(aRenderingRect.Left, aRenderingRect.Top);

                // The pixels are already mirrored through the source canvas.
                // Draw the source buffer directly into the destination rectangle.
                aCanvas.DrawBitmap(
                    sourceBitmap,
                    new SKRect(0f, 0f, aRenderingRect.Width, aRenderingRect.Height),
                    paint);
            }
            finally
            {
                aCanvas.Restore();
            }
        }
        catch (Exception)
        {
            // Preview errors are ignored.
        }
    }

    /// <summary>
    /// Draws the cached placeholder scaled to cover aRenderingRect and decodes it from the
    /// application's assets on first use. If loading throws, a dark grey rectangle at aAlphaLevel
    /// is drawn instead and the cache stays empty, so the next call tries again.
    /// </summary>
    private void DrawServerOfflineImage(
        SKCanvas aCanvas,
        SKRect aRenderingRect,
        byte aAlphaLevel)
    {
        if (mServerOfflineImage == null)
        {
            try
            {
                Stream? stream = AssetLoader.Open(
                    new Uri("avares://LSS4/Assets/Ribbon/texture-sharing.png"));

                mServerOfflineImage = SKBitmap.Decode(stream);
            }
            catch
            {
                using var fallbackPaint = new SKPaint
                {
                    Color = new SKColor(50, 50, 50, aAlphaLevel),
                    Style = SKPaintStyle.Fill
                };

                aCanvas.Save();
                try
                {
                    aCanvas.Translate(aRenderingRect.Left, aRenderingRect.Top);

                    aCanvas.DrawRect(
                        new SKRect(
                            0,
                            0,
                            aRenderingRect.Width,
                            aRenderingRect.Height),
                        fallbackPaint);
                }
                finally
                {
                    aCanvas.Restore();
                }

                return;
            }
        }

        // Server-offline placeholder only.
        // Scale uniformly enough to cover the destination rectangle, then crop evenly.
        float imageWidth = mServerOfflineImage.Width;
        float imageHeight = mServerOfflineImage.Height;

        float destinationWidth = aRenderingRect.Width;
        float destinationHeight = aRenderingRect.Height;

        // The cover scale is the larger of the two ratios: a 256×128 image in a 200×200 rectangle
        // gives max(0.78125, 1.5625) = 1.5625, so the image becomes 400×200.
        float scale = Math.Max(
            destinationWidth / imageWidth,
            destinationHeight / imageHeight);

        float coveredWidth = imageWidth * scale;
        float coveredHeight = imageHeight * scale;

        // Centres the scaled image: for the 400-wide case, left = Left + (200 − 400) / 2 = Left −
        // 100, so 100 pixels overhang each side.
        float coveredLeft = aRenderingRect.Left + (destinationWidth - coveredWidth) / 2f;
        float coveredTop = aRenderingRect.Top + (destinationHeight - coveredHeight) / 2f;

        using var paint = new SKPaint
        {
            Color = new SKColor(255, 255, 255, aAlphaLevel),
            Style = SKPaintStyle.Fill
        };

        aCanvas.Save();
        try
        {
            aCanvas.DrawBitmap(
                mServerOfflineImage,
                new SKRect(0f, 0f, imageWidth, imageHeight),
                new SKRect(
                    coveredLeft,
                    coveredTop,
                    coveredLeft + coveredWidth,
                    coveredTop + coveredHeight),
                paint);
        }
        finally
        {
            aCanvas.Restore();
        }
    }

    /// <summary>
    /// Writes Location, Size, ServerKey, SamplingWindowSize and PhaseLockSourceFpsOverride as child
    /// elements of aParent, the five names Load looks for.
    /// </summary>
    public override void Save(XmlSaveFile aSaveFile, XmlElement aParent)
    {
        XmlUtils.SavePoint(aSaveFile.XmlDoc, aParent, "Location", mLocation);
        XmlUtils.SaveSize(aSaveFile.XmlDoc, aParent, "Size", mSize);

        XmlElement serverKeyNode = aSaveFile.XmlDoc.CreateElement("ServerKey");
        serverKeyNode.InnerText = mServerKey;
        aParent.AppendChild(serverKeyNode);

        XmlElement samplingWindowNode = aSaveFile.XmlDoc.CreateElement("SamplingWindowSize");
        samplingWindowNode.InnerText = mSamplingWindowSize.ToString();
        aParent.AppendChild(samplingWindowNode);

        XmlElement phaseLockNode = aSaveFile.XmlDoc.CreateElement("PhaseLockSourceFpsOverride");
        // Uses the current culture's number format, as does the double.TryParse in Load.
        phaseLockNode.InnerText = mPhaseLockSourceFpsOverride.ToString();
        aParent.AppendChild(phaseLockNode);
    }

    public override bool Load(XmlLoadFile aLoadFile, XmlNode aNode)
    {
        // Releases the key held before loading. Fields are then set directly, bypassing the
        // ServerKey setter, so the loaded key is requested once at the end.
        ClearTextureServerState();

        int numLoaded = 0;

        // Child order does not matter and unknown elements are skipped. Values missing from the
        // file keep what the object already had, and no change notifications are raised.
        foreach (XmlNode node in aNode.ChildNodes)
        {
            if (node.Name == "Location" && XmlUtils.TryToLoadPixelPoint(node, "Location", ref mLocation))
                numLoaded++;

            if (node.Name == "Size" && XmlUtils.TryToLoadPixelSize(node, "Size", ref mSize))
                numLoaded++;

            if (node.Name == "ServerKey")
            {
                mServerKey = node.InnerText;
                numLoaded++;
            }

            // Same normalisation as SamplingWindowSize: a stored 6 loads as 7 and a 0 as 1.
            if (node.Name == "SamplingWindowSize"
                && int.TryParse(node.InnerText, out int samplingWindowSize))
            {
                mSamplingWindowSize = samplingWindowSize;

                if (mSamplingWindowSize < 1)
                    mSamplingWindowSize = 1;

                if (mSamplingWindowSize % 2 == 0)
                    mSamplingWindowSize++;

                numLoaded++;
            }

            if (node.Name == "PhaseLockSourceFpsOverride"
                && double.TryParse(node.InnerText, out double phaseLockFpsOverride))
            {
                mPhaseLockSourceFpsOverride = phaseLockFpsOverride;
                numLoaded++;
            }
        }

        ApplyTextureServerState();

        // Success needs at least four counted values, so a file without the phase-lock element
        // still loads; a repeated element counts each time it appears.
        return numLoaded >= 4;
    }

    public void Dispose()
    {
        // Releases this item's server request; a blank key releases nothing.
        ClearTextureServerState();
    }

    public override List<string> GetDependencyNames()
    {
        return new List<string>();
    }

    public override void Clear()
    {
        // Release must happen before the key is blanked. The phase-lock override is left as it is,
        // and no change events are raised.
        ClearTextureServerState();

        mLocation = sDefaultLocation;
        mSize = sDefaultSize;
        mServerKey = "";
        mSamplingWindowSize = 1;
    }

    public override VideoClip Clone()
    {
        // A fresh instance holds no key, so the release in Copy does nothing and its request
        // registers the clone's own hold on the server.
        var copy = new IGTextureShare();
        copy.Copy(this);
        return copy;
    }

    public override void Copy(VideoClip aImageGenerator)
    {
        IGTextureShare other = aImageGenerator as IGTextureShare;

        // Drops this item's current request before adopting the other item's key and then requests
        // that key, so both items hold a request for it.
        ClearTextureServerState();

        mLocation = other.mLocation;
        mSize = other.mSize;
        mServerKey = other.mServerKey;
        ApplyTextureServerState();

        mSamplingWindowSize = other.mSamplingWindowSize;
        mPhaseLockSourceFpsOverride = other.mPhaseLockSourceFpsOverride;
    }

    public override string ToString()
    {
        return TypeName + " - " + Rect;
    }

    /// <summary>
    /// Counts every point of every run of every scene item source and keeps both arrays at that
    /// length. Both are reallocated only when the count changes, so steady frames reuse them; with
    /// no points they become empty.
    /// </summary>
    private void UpdateSamplingBuffers(LayerCollection aTimelineManager)
    {
        int totalSampleCount = 0;

        foreach (KeyValuePair<int, StripPath> sourcePair in aTimelineManager.GetAllSceneItemSources())
        {
            foreach (PointSeries itemRenderingData in sourcePair.Value.GetRuns())
                totalSampleCount += itemRenderingData.GetPointCount();
        }

        if (mSamplePoints == null || mSamplePoints.Length != totalSampleCount)
        {
            mSamplePoints = new SamplePoint[totalSampleCount];
            mSampleBuffer = new PixelColor[totalSampleCount];
        }
    }

    private void UpdateSnapshotBuffer(int aSnapshotSize)
    {
        // Computed in long so a large size cannot overflow int: 512 gives 1,048,576 bytes, while
        // 50,000 gives 10,000,000,000, over int.MaxValue, which leaves the buffer null.
        long requiredByteCount = (long)aSnapshotSize * aSnapshotSize * 4L;

        if (aSnapshotSize <= 0
            || requiredByteCount <= 0
            || requiredByteCount > int.MaxValue)
        {
            mChannelNameBuffer = null;
            return;
        }

        // Reallocated only when the byte count changes.
        if (mChannelNameBuffer == null || mChannelNameBuffer.Length != requiredByteCount)
            mChannelNameBuffer = new byte[(int)requiredByteCount];
    }

    private void ApplyTextureServerState()
    {
        // Blank or whitespace keys are never requested, and ClearTextureServerState uses the same
        // test so requests and releases pair up.
        if (!string.IsNullOrWhiteSpace(mServerKey))
            ApplicationHost.GetInstance().TextureServerManager.RequestTextureServer(mServerKey);
    }

    private void ClearTextureServerState()
    {
        if (!string.IsNullOrWhiteSpace(mServerKey))
            ApplicationHost.GetInstance().TextureServerManager.ReleaseTextureServer(mServerKey);
    }
}
