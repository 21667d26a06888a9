using System;
using System.Collections.Generic;
using Spectra.Capture.TextureShare;

namespace Spectra.Capture.TextureShare.Windows;

/// <summary>
/// Connects to a Spout DX2.0 sender and samples colors from its received frames.
///
/// All 4-byte pixel formats (BGRA, RGBA, BGRX, RGBX) are treated uniformly —
/// the DLL always converts to RGBA before returning data.
///
/// Color sampling uses a square window average centered on each point.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed class SpoutPixelSampler : IPixelSampler, IDisposable
{
    /// <summary>
    /// The sampler owns this receiver and releases it in Dispose.
    /// </summary>
    private readonly SpoutReceiver _receiver = new();
    private int _frameW;
    private int _frameH;
    private byte[] _frameBuf = Array.Empty<byte>();
    private byte[] _downscaledFrameBuf = Array.Empty<byte>();
    private int[] _gpuPoints = Array.Empty<int>();
    private byte[] _gpuColors = Array.Empty<byte>();
    private TextureShareProcessingMode _activeMode = TextureShare.SnapshotMode();
    private bool _started;

    /// <summary>
    /// Starts the Spout receiver.
    /// </summary>
    /// <param name="appName">
    /// The host application name used to scope Spout sender discovery.
    /// Runtime discovery is filtered to only senders that match this name.
    /// </param>
    /// <param name="serverName">
    /// Required sender name to bind to. The specified sender must match both <paramref name="appName"/> and this name.
    /// </param>
    /// <returns>True if the receiver was initialized successfully.</returns>
    public bool Start(string appName, string serverName)
    {
        // Cached sizes are cleared before starting so a size from an earlier sender is never
        // reported for the new one.
        _frameW = 0;
        _frameH = 0;
        _started = _receiver.Start(appName, serverName);
        return _started;
    }

    /// <summary>True if a sender is currently connected and its frames can be sampled.</summary>
    public bool IsConnected
    {
        get
        {
            if (!_started) return false;
            if (!_receiver.IsConnected)
            {
                // Sender disconnected — clear the cached dimensions so that the caller
                // can detect the disconnection when this property is polled, and so that
                // stale dimensions are not returned when a new sender connects later.
                _frameW = 0;
                _frameH = 0;
                return false;
            }

            // A connected sender whose size is still unknown gets one size probe here; a known
            // size is kept and not probed again.
            EnsureSenderSize();
            return true;
        }
    }

    /// <summary>Width of the connected Spout sender in pixels (0 if not connected).</summary>
    public int SenderWidth
    {
        get
        {
            EnsureSenderSize();
            return _frameW;
        }
    }

    /// <summary>Height of the connected Spout sender in pixels (0 if not connected).</summary>
    public int SenderHeight
    {
        get
        {
            EnsureSenderSize();
            return _frameH;
        }
    }

    /// <summary>
    /// Spout sender FPS as reported by the sender/runtime.
    ///
    /// Callers may remain source-paced if the sender leaves its reported FPS at zero.
    /// </summary>
    public double SourceFps => ReportedSourceFps;

    /// <summary>Sender-reported Spout FPS, or zero if this Spout sender does not report one.</summary>
    public double ReportedSourceFps => _receiver.ReportedSourceFps;

    /// <summary>Reports Spout frame-pulse availability and whether it is native telemetry or observed from unverified reported FPS.</summary>
    public TextureSourceFpsOrigin SourceFpsOrigin
    {
        get
        {
            if (ReportedSourceFps <= 0d)
            {
                return TextureSourceFpsOrigin.Unavailable;
            }

            // In GPU mode the sender's FPS is reported as unverified; in any other mode it counts
            // as native telemetry.
            return _activeMode != TextureShareProcessingMode.Gpu
                ? TextureSourceFpsOrigin.NativeTelemetry
                : TextureSourceFpsOrigin.ReportedUnverified;
        }
    }

    /// <summary>Sender frame counter forwarded from Spout, or -1 if unavailable.</summary>
    public long SourceFrameNumber => _receiver.SourceFrameNumber;

    private void EnsureSenderSize()
    {
        if (!_started) return;
        // A zero width or height means "unknown", so the size is probed only until a real size is
        // cached.
        if (_frameW <= 0 || _frameH <= 0)
        {
            TryRefreshSenderSize();
        }
    }

    /// <summary>
    /// Enumerates available Spout senders visible to the local runtime.
    /// </summary>
    public IReadOnlyList<AvailableTextureServer> GetAvailableServers()
    {
        return _receiver.GetAvailableServers();
    }

    /// <summary>
    /// Reads each point using the mode captured at frame admission. CPU reads snapshot the frame
    /// once so all points observe the same source image; GPU resources are latest-wins.
    /// </summary>
    public bool ReadColors(SamplePoint[] points, PixelColor[] colors, int windowSize = 1)
    {
        // An empty request succeeds even before Start, because there is nothing to fill.
        if (points.Length == 0) return true;
        if (!_started) return false;

        // colors may be longer than points; only the first points.Length entries are written.
        if (colors.Length < points.Length)
            throw new ArgumentException("colors array must be at least as large as points array.");

        ValidateWindowSize(windowSize);

        // The mode is read once and used for the whole call, so the buffer reset and the choice of
        // read path always agree.
        var mode = TextureShare.SnapshotMode();
        ApplyModeTransition(mode);

        // This probes the size on every call, so a sender that changes resolution is seen before
        // points are bounds-checked.
        if (!TryRefreshSenderSize()) return false;

        return mode != TextureShareProcessingMode.Gpu
            ? TryReadColorsCpu(points, colors, windowSize)
            : TryReadColorsGpu(points, colors, windowSize);
    }

    /// <summary>
    /// Copies the last captured Spout frame as RGBA and optionally downscales it to the requested target size.
    ///
    /// Returns:
    /// 1 = success, 0 = no frame available, -1 = invalid arguments / buffer too small.
    /// </summary>
    public int CopyLastFrameRgbaDownscaled(nint destData, int destLength, out int srcWidth, out int srcHeight, int targetWidth, int targetHeight)
    {
        srcWidth = 0;
        srcHeight = 0;
        if (!_started) return 0;

        if (targetWidth <= 0 || targetHeight <= 0) return -1;
        // The size is computed in long so a large target cannot overflow int. For example, 40000 x
        // 40000 x 4 is 6.4e9, which is rejected here.
        long requiredOutputLength = (long)targetWidth * targetHeight * 4L;
        if (requiredOutputLength <= 0 || requiredOutputLength > int.MaxValue || destData == IntPtr.Zero || destLength < requiredOutputLength)
        {
            return -1;
        }

        var mode = TextureShare.SnapshotMode();
        ApplyModeTransition(mode);
        // GPU mode returns the native result as is. Cached dimensions change only on success.
        if (mode == TextureShareProcessingMode.Gpu)
        {
            var gpuResult = SpoutClientBridge.spout_receiver_copy_last_frame_rgba_downscaled_gpu(
                _receiver.Handle,
                destData,
                destLength,
                out srcWidth,
                out srcHeight,
                targetWidth,
                targetHeight);
            if (gpuResult == 1)
            {
                _frameW = srcWidth;
                _frameH = srcHeight;
            }

            return gpuResult;
        }

        // The CPU path does not fetch a new frame. It downscales whatever ReadColors last copied
        // into _frameBuf.
        return CopyLastFrameRgbaDownscaledCpu(destData, destLength, out srcWidth, out srcHeight, targetWidth, targetHeight);
    }

    /// <summary>Disconnects from the Spout sender and releases resources.</summary>
    public void Stop()
    {
        _frameW = 0;
        _frameH = 0;
        _started = false;
        _receiver.Stop();
    }

    /// <summary>Releases all resources held by this instance.</summary>
    public void Dispose()
    {
        _frameW = 0;
        _frameH = 0;
        _started = false;
        _receiver.Dispose();
    }

    private void ApplyModeTransition(TextureShareProcessingMode mode)
    {
        if (_activeMode == mode) return;
        _activeMode = mode;
        // Buffers sized for the old mode are dropped so the new path allocates its own, and the
        // native side clears its buffers to match.
        _frameBuf = Array.Empty<byte>();
        _gpuPoints = Array.Empty<int>();
        _gpuColors = Array.Empty<byte>();
        SpoutClientBridge.ClearProcessingBuffers(_receiver.Handle);
    }

    private bool TryReadColorsGpu(SamplePoint[] points, PixelColor[] colors, int windowSize)
    {
        // The native call takes two ints (x, y) per point and returns four bytes (RGBA) per point.
        int pointArrayLength = points.Length * 2;
        if (_gpuPoints.Length < pointArrayLength) _gpuPoints = new int[pointArrayLength];
        int colorArrayLength = points.Length * 4;
        if (_gpuColors.Length < colorArrayLength) _gpuColors = new byte[colorArrayLength];

        // Both loops use the same snapshot of the size, so a point is masked in the first loop
        // exactly when it is replaced in the second.
        int width = _frameW, height = _frameH;
        for (int i = 0; i < points.Length; i++)
        {
            bool outside = IsOutsideSourceBounds(points[i].X, points[i].Y, width, height);
            // An out-of-range point is sent as (0,0) so the native side only sees valid
            // coordinates. Its result is discarded below and replaced with Transparent.
            _gpuPoints[i * 2] = outside ? 0 : points[i].X;
            _gpuPoints[i * 2 + 1] = outside ? 0 : points[i].Y;
        }

        if (SpoutClientBridge.spout_receiver_sample_pixel_colors_gpu(_receiver.Handle, _gpuPoints, points.Length, windowSize, _gpuColors) != 1)
        {
            return false;
        }

        for (int i = 0; i < points.Length; i++)
        {
            int colorIndex = i * 4;
            colors[i] = IsOutsideSourceBounds(points[i].X, points[i].Y, width, height)
                ? Transparent
                : new PixelColor(_gpuColors[colorIndex], _gpuColors[colorIndex + 1], _gpuColors[colorIndex + 2], _gpuColors[colorIndex + 3]);
        }

        return true;
    }

    private int CopyLastFrameRgbaDownscaledCpu(
        nint destData,
        int destLength,
        out int srcWidth,
        out int srcHeight,
        int targetWidth,
        int targetHeight)
    {
        srcWidth = _frameW;
        srcHeight = _frameH;
        // With no known size there is no frame to copy, and the result is 0 rather than -1.
        if (srcWidth <= 0 || srcHeight <= 0) return 0;

        long requiredSrcLength = (long)srcWidth * srcHeight * 4L;
        long requiredTargetLength = (long)targetWidth * targetHeight * 4L;
        // _frameBuf must still hold a whole source frame. Right after a mode change it is empty,
        // so the result is 0 until a CPU ReadColors refills it.
        if (requiredSrcLength <= 0 || requiredSrcLength > _frameBuf.Length ||
            requiredTargetLength <= 0 || requiredTargetLength > int.MaxValue)
        {
            return 0;
        }

        int targetBufferLength = (int)requiredTargetLength;
        if (destData == IntPtr.Zero || destLength < targetBufferLength) return -1;

        if (_downscaledFrameBuf.Length < targetBufferLength)
        {
            _downscaledFrameBuf = new byte[targetBufferLength];
        }

        // Nearest-neighbor resampling is deterministic.
        DownscaleNearestRgba(_frameBuf, srcWidth, srcHeight, _downscaledFrameBuf, targetWidth, targetHeight);
        System.Runtime.InteropServices.Marshal.Copy(_downscaledFrameBuf, 0, destData, targetBufferLength);
        return 1;
    }

    private static void DownscaleNearestRgba(byte[] source, int sourceWidth, int sourceHeight, byte[] output, int targetWidth, int targetHeight)
    {
        for (int y = 0; y < targetHeight; y++)
        {
            // The first and last target rows map to the first and last source rows. For example,
            // with a source of 1920 and a target of 3, the indices are 0, 960 (959.5 rounds to
            // even) and 1919. A single-pixel target takes the center.
            int sourceY = targetHeight == 1
                ? sourceHeight / 2
                : (int)Math.Round(y / (double)(targetHeight - 1) * (sourceHeight - 1));

            for (int x = 0; x < targetWidth; x++)
            {
                int sourceX = targetWidth == 1
                    ? sourceWidth / 2
                    : (int)Math.Round(x / (double)(targetWidth - 1) * (sourceWidth - 1));

                int sourceIndex = (sourceY * sourceWidth + sourceX) * 4;
                int outputIndex = (y * targetWidth + x) * 4;
                output[outputIndex] = source[sourceIndex];
                output[outputIndex + 1] = source[sourceIndex + 1];
                output[outputIndex + 2] = source[sourceIndex + 2];
                output[outputIndex + 3] = source[sourceIndex + 3];
            }
        }
    }

    private bool TryReadColorsCpu(SamplePoint[] points, PixelColor[] colors, int windowSize)
    {
        int w = _frameW, h = _frameH;
        // The buffer only grows. When the frame is smaller, the copy writes just its leading
        // bytes.
        int bufLen = w * h * 4;
        if (_frameBuf.Length < bufLen) _frameBuf = new byte[bufLen];

        // The buffer is pinned so the native copy can write into it, and the pin is released even
        // if the copy throws.
        var pinned = System.Runtime.InteropServices.GCHandle.Alloc(
            _frameBuf, System.Runtime.InteropServices.GCHandleType.Pinned);
        int result;
        try
        {
            // w and h are overwritten with the size actually copied. A frame that grew past the
            // buffer returns -1, and the next call allocates from the refreshed size.
            result = _receiver.CopyFrameRgba(pinned.AddrOfPinnedObject(), _frameBuf.Length, out w, out h);
        }
        finally
        {
            pinned.Free();
        }

        if (result != 1) return false;
        _frameW = w;
        _frameH = h;

        // For example, a windowSize of 5 gives a radius of 2, which is a 5 x 5 window of 25
        // samples.
        int radius = windowSize / 2;
        for (int i = 0; i < points.Length; i++)
        {
            colors[i] = SampleWindow(points[i].X, points[i].Y, radius, w, h);
        }

        return true;
    }

    /// <summary>
    /// Force a frame copy to get accurate dimensions when they are unknown.
    /// Spout does not provide a standalone "get dimensions" call so we use a
    /// zero-sized destination buffer: the DLL still reports width/height.
    /// </summary>
    private bool TryRefreshSenderSize()
    {
        if (!_started) return false;

        int w, h;
        int result = _receiver.CopyFrameRgba(IntPtr.Zero, 0, out w, out h);
        // The cached size is updated whenever the sender reports a positive size, even if the
        // return code is not a success.
        if (w <= 0 || h <= 0) return false;

        _frameW = w;
        _frameH = h;
        // A zero-length destination normally yields -1, and the reported size is still valid in
        // that case.
        return result == 1 || result == -1; // 1 = new frame, -1 = buffer too small (dims are still valid)
    }

    /// <summary>
    /// Samples a square window of radius <paramref name="radius"/> centered at (<paramref name="centerX"/>,
    /// <paramref name="centerY"/>) and returns the average color.
    /// Coordinates are clamped to sender bounds so edge sampling is safe.
    /// </summary>
    private PixelColor SampleWindow(int centerX, int centerY, int radius, int width, int height)
    {
        // Only the center is bounds-checked. Window pixels that fall outside are clamped to the
        // edge, so edge pixels are counted more than once.
        if (IsOutsideSourceBounds(centerX, centerY, width, height))
        {
            return Transparent;
        }

        if (radius == 0)
        {
            // Single pixel fast path.
            int x = Math.Clamp(centerX, 0, width - 1);
            int y = Math.Clamp(centerY, 0, height - 1);
            int i = (y * width + x) * 4;
            return new PixelColor(_frameBuf[i], _frameBuf[i + 1], _frameBuf[i + 2], _frameBuf[i + 3]);
        }

        // Accumulate sum over the window then average.
        long rSum = 0, gSum = 0, bSum = 0, aSum = 0;
        int count = 0;

        int maxX = width - 1;
        int maxY = height - 1;

        for (int dy = centerY - radius; dy <= centerY + radius; dy++)
        {
            int clampedY = Math.Clamp(dy, 0, maxY);
            int rowBase = clampedY * width * 4;
            for (int dx = centerX - radius; dx <= centerX + radius; dx++)
            {
                int clampedX = Math.Clamp(dx, 0, maxX);
                int i = rowBase + clampedX * 4;
                rSum += _frameBuf[i];
                gSum += _frameBuf[i + 1];
                bSum += _frameBuf[i + 2];
                aSum += _frameBuf[i + 3];
                count++;
            }
        }

        // count is always (2r+1)^2, so it is never zero. Integer division truncates each average.
        return new PixelColor(
            (byte)(rSum / count),
            (byte)(gSum / count),
            (byte)(bSum / count),
            (byte)(aSum / count));
    }

    private static void ValidateWindowSize(int windowSize)
    {
        // Only odd sizes have a center pixel. Examples: 1, 3 and 5 are accepted; 0, 2 and negative
        // values throw.
        if (windowSize < 1 || (windowSize & 1) == 0)
            throw new ArgumentOutOfRangeException(nameof(windowSize), "windowSize must be an odd positive integer.");
    }

    private static PixelColor Transparent => new(0, 0, 0, 0);

    private static bool IsOutsideSourceBounds(int x, int y, int width, int height)
    {
        return x < 0 || y < 0 || x >= width || y >= height;
    }
}
