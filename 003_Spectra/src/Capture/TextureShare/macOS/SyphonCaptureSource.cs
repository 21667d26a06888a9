/*
 * Connects to a Syphon texture server on macOS through a native wrapper library, reads pixel
 * colours at requested points and publishes outgoing frames. SyphonClientBridge declares the
 * native entry points and builds the list of visible servers. SyphonPixelSampler creates its
 * native client handle in Start and runs every public call under one lock. ReadColors probes the
 * sender size, samples on the GPU when the snapshot mode asks for it, and falls back to copying
 * the whole frame to the CPU. Source frames are counted from a native callback or, failing that,
 * while polling, and an interlocked flag stops a frame from being counted twice. SyphonPublisher
 * hands initialisation, publishing and shutdown on to SyphonBridge.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;

namespace Spectra.Capture.TextureShare.macOS;

internal static class SyphonClientBridge
{
    /// <summary>
    /// Every DllImport below loads its function from this library name.
    /// </summary>
    private const string Lib = "syphon_client_wrapper";
    /// <summary>
    /// Size of the application-name and server-name buffers in GetAvailableServers; the uuid buffer
    /// uses a smaller fixed 128.
    /// </summary>
    private const int StringBufferCapacity = 1024;

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern IntPtr syphon_client_create();

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_start_handle(IntPtr handle, [MarshalAs(UnmanagedType.LPStr)] string appName, [MarshalAs(UnmanagedType.LPStr)] string serverName);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void syphon_client_set_frame_available_callback_handle(IntPtr handle, FrameAvailableCallback callback);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void syphon_client_set_connection_changed_callback_handle(IntPtr handle, ConnectionChangedCallback callback);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_is_connected_handle(IntPtr handle);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_is_frame_new_handle(IntPtr handle);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_copy_frame_rgba_handle(IntPtr handle, IntPtr data, int dataLength, out int width, out int height);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_copy_frame_rgba_downscaled_handle(IntPtr handle, IntPtr data, int dataLength, out int srcWidth, out int srcHeight, int targetWidth, int targetHeight);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_sample_pixel_colors_gpu_handle(IntPtr handle, IntPtr points, int count, int windowSize, IntPtr outRgba, int outLength);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_capture_phase_frame_gpu_handle(IntPtr handle, int slotCount, out int slotIndex, out ulong generation, out int width, out int height, out double sourceFps, out long sourceFrameNumber, out ulong signature);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_sample_phase_frame_gpu_handle(IntPtr handle, int slotIndex, ulong generation, IntPtr points, int count, int windowSize, IntPtr outRgba, int outLength);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_copy_phase_frame_rgba_downscaled_gpu_handle(IntPtr handle, int slotIndex, ulong generation, IntPtr data, int dataLength, out int srcWidth, out int srcHeight, int targetWidth, int targetHeight);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void syphon_client_release_phase_frame_gpu_handle(IntPtr handle, int slotIndex, ulong generation);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void syphon_client_stop_handle(IntPtr handle);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void syphon_client_destroy(IntPtr handle);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_start([MarshalAs(UnmanagedType.LPStr)] string appName, [MarshalAs(UnmanagedType.LPStr)] string serverName);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void syphon_client_set_frame_available_callback(FrameAvailableCallback callback);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void syphon_client_set_connection_changed_callback(ConnectionChangedCallback callback);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_is_connected();

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_is_frame_new();

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_copy_frame_rgba(IntPtr data, int dataLength, out int width, out int height);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_copy_frame_rgba_downscaled(IntPtr data, int dataLength, out int srcWidth, out int srcHeight, int targetWidth, int targetHeight);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_client_sample_pixel_colors_gpu(IntPtr points, int count, int windowSize, IntPtr outRgba, int outLength);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern int syphon_server_directory_server_count();

    /// <summary>
    /// CharSet.Ansi marshals each StringBuilder as a byte buffer for the native side to fill,
    /// bounded by the length argument that follows it.
    /// </summary>
    [DllImport(Lib, CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
    private static extern int syphon_server_directory_copy_description(
        int index,
        System.Text.StringBuilder appName,
        int appNameLength,
        System.Text.StringBuilder serverName,
        int serverNameLength,
        System.Text.StringBuilder uuid,
        int uuidLength);

    [DllImport(Lib, CallingConvention = CallingConvention.Cdecl)]
    internal static extern void syphon_client_stop();

    /// <summary>
    /// Asks for the server count once, then fetches each index in turn. An index whose description
    /// call returns 0, or whose server name is blank, is skipped, so the list can be shorter than
    /// the count. A negative count would make the List constructor throw
    /// ArgumentOutOfRangeException.
    /// </summary>
    internal static IReadOnlyList<AvailableTextureServer> GetAvailableServers()
    {
        var count = syphon_server_directory_server_count();
        var servers = new List<AvailableTextureServer>(count);
        for (var i = 0; i < count; i++)
        {
            var appName = new System.Text.StringBuilder(StringBufferCapacity);
            var serverName = new System.Text.StringBuilder(StringBufferCapacity);
            var uuid = new System.Text.StringBuilder(128);
            // Each buffer's Capacity is passed as its length limit, which keeps the native write
            // bounded by what was allocated.
            if (syphon_server_directory_copy_description(i, appName, appName.Capacity, serverName, serverName.Capacity, uuid, uuid.Capacity) == 0)
            {
                continue;
            }
            var resolvedServerName = serverName.ToString();
            if (string.IsNullOrWhiteSpace(resolvedServerName))
            {
                continue;
            }
            servers.Add(new AvailableTextureServer(appName.ToString(), resolvedServerName, uuid.ToString()));
        }
        return servers;
    }

    /// <summary>
    /// Cdecl here must match the convention of the native callback slot, or the call would corrupt
    /// the stack.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void FrameAvailableCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ConnectionChangedCallback(int isConnected);
}

[SupportedOSPlatform("macos")]
internal sealed partial class SyphonPixelSampler : IPixelSampler, IDisposable
{
    // Stored as a field so native code can never call back into a collected delegate.
    private readonly SyphonClientBridge.FrameAvailableCallback _frameAvailableCallback;
    /// <summary>
    /// Interleaved x,y pairs for the GPU sampling call, two ints per point; it grows as needed and
    /// never shrinks.
    /// </summary>
    private int[] _pointsBuf = Array.Empty<int>();
    /// <summary>
    /// RGBA results from the GPU call, four bytes per point, read back in the same order as the
    /// points.
    /// </summary>
    private byte[] _sampleColorsBuf = Array.Empty<byte>();
    /// <summary>
    /// Full RGBA frame copied by the CPU path; CopyLastFrameRgbaDownscaled also reads from it, so
    /// it holds the last frame the CPU path copied.
    /// </summary>
    private byte[] _frameBuf = Array.Empty<byte>();
    private byte[] _downscaledFrameBuf = Array.Empty<byte>();
    /// <summary>
    /// Cached sender size; 0 means unknown, and the size properties then probe the native side
    /// again.
    /// </summary>
    private int _frameW;
    private int _frameH;
    /// <summary>
    /// Guards the handle, the cached size, the buffers and the disposed flag; every public member
    /// takes it before touching them.
    /// </summary>
    private readonly object _lifecycleLock = new();
    /// <summary>
    /// Written both by the native callback, which takes no lock, and by
    /// RecordSampledSourceFrameIfNeeded.
    /// </summary>
    private readonly SourceFrameRateCounter _sourceFrames = new();
    /// <summary>
    /// Native client handle; zero until the first Start, then reused by later Starts.
    /// </summary>
    private nint _handle;
    private bool _disposed;
    // 0 = no frame recorded by the native callback since the last sample;
    // 1 = HandleFrameAvailable already recorded a frame.
    private int _callbackFrameRecorded;

    public SyphonPixelSampler()
    {
        // The delegate is created once, so every Start registers the same instance that the field
        // keeps alive.
        _frameAvailableCallback = HandleFrameAvailable;
    }

    /// <summary>
    /// Clears the cached size, the frame counter and the callback flag so that values from an
    /// earlier connection do not carry over. The callback is registered before the client starts,
    /// so frames arriving right after the connection opens are counted. Returns false after
    /// disposal; otherwise it returns whether the native start returned nonzero.
    /// </summary>
    public bool Start(string appName, string serverName)
    {
        lock (_lifecycleLock)
        {
            if (_disposed)
            {
                return false;
            }
            _frameW = 0;
            _frameH = 0;
            _sourceFrames.Reset();
            Interlocked.Exchange(ref _callbackFrameRecorded, 0);
            EnsureHandleNoLock();
            SyphonClientBridge.syphon_client_set_frame_available_callback_handle(_handle, _frameAvailableCallback);
            return SyphonClientBridge.syphon_client_start_handle(_handle, appName, serverName) != 0;
        }
    }

    /// <summary>
    /// Probes the size lazily when nothing is cached; it stays 0 before Start or while the probe
    /// finds no frame.
    /// </summary>
    public int SenderWidth
    {
        get
        {
            lock (_lifecycleLock)
            {
                if (_disposed)
                {
                    return 0;
                }
                if (_frameW <= 0 || _frameH <= 0)
                {
                    TryRefreshSenderSize();
                }
                return _frameW;
            }
        }
    }

    /// <summary>
    /// Same lazy probe as SenderWidth; both fields are always set together, so the two stay
    /// consistent.
    /// </summary>
    public int SenderHeight
    {
        get
        {
            lock (_lifecycleLock)
            {
                if (_disposed)
                {
                    return 0;
                }
                if (_frameW <= 0 || _frameH <= 0)
                {
                    TryRefreshSenderSize();
                }
                return _frameH;
            }
        }
    }

    public double SourceFps
    {
        get
        {
            lock (_lifecycleLock)
            {
                return _sourceFrames.Fps;
            }
        }
    }

    /// <summary>
    /// No rate is reported by the sender here, so SourceFpsOrigin can only be ObservedCadence or
    /// Unavailable.
    /// </summary>
    public double ReportedSourceFps => 0;

    /// <summary>
    /// SourceFps takes the lock itself; the lock can be entered again by the same thread, so this
    /// is also fine inside other locked members.
    /// </summary>
    public TextureSourceFpsOrigin SourceFpsOrigin => SourceFps > 0
        ? TextureSourceFpsOrigin.ObservedCadence
        : TextureSourceFpsOrigin.Unavailable;

    public long SourceFrameNumber
    {
        get
        {
            lock (_lifecycleLock)
            {
                return _sourceFrames.FrameNumber;
            }
        }
    }

    public IReadOnlyList<AvailableTextureServer> GetAvailableServers() => SyphonClientBridge.GetAvailableServers();

    /// <summary>
    /// An empty point array returns true even before Start. A colors array that is too short, or an
    /// even or non-positive windowSize, throws. Otherwise it returns false when disposed or when
    /// the size probe fails, which includes the case of no handle yet. A failed GPU sample falls
    /// back to the CPU copy, and a frame is counted only after a successful sample.
    /// </summary>
    public bool ReadColors(SamplePoint[] points, PixelColor[] colors, int windowSize = 1)
    {
        lock (_lifecycleLock)
        {
            if (_disposed)
            {
                return false;
            }
            if (points.Length == 0)
            {
                return true;
            }
            if (colors.Length < points.Length)
            {
                throw new ArgumentException("colors array must be at least as large as points array.");
            }
            ValidateWindowSize(windowSize);

            // The mode is read once, so a single call stays on one path even if the shared mode
            // changes meanwhile.
            var processingMode = TextureShare.SnapshotMode();
            // Frame newness is captured before the size probe and sampling, then used afterwards
            // to decide whether this sample counts a frame.
            var wasFrameNew = IsFrameNew();
            if (!TryRefreshSenderSize())
            {
                return false;
            }

            var sampled = processingMode == TextureShareProcessingMode.Gpu
                && TryReadColorsGpu(points, colors, windowSize);
            if (!sampled)
            {
                sampled = TryReadColorsCpu(points, colors, windowSize);
            }

            RecordSampledSourceFrameIfNeeded(sampled, wasFrameNew);
            return sampled;
        }
    }

    /// <summary>
    /// Returns 1 on success, -1 for bad target or destination arguments, and 0 when no usable frame
    /// exists. The source is the last CPU-path frame, so it returns 0 if only the GPU path has run
    /// or if a later size probe reported a frame larger than _frameBuf.
    /// </summary>
    public int CopyLastFrameRgbaDownscaled(
        nint destData,
        int destLength,
        out int srcWidth,
        out int srcHeight,
        int targetWidth,
        int targetHeight)
    {
        lock (_lifecycleLock)
        {
            // The out values are assigned before any early return, so callers always receive the
            // cached size, even on failure.
            srcWidth = _frameW;
            srcHeight = _frameH;
            if (_disposed)
            {
                return 0;
            }
            if (targetWidth <= 0 || targetHeight <= 0)
            {
                return -1;
            }

            // The sizes are computed in long to avoid int overflow: 40000×40000×4 is 6.4e9, which
            // is past int.MaxValue.
            var srcSize = (long)srcWidth * srcHeight * 4L;
            var destSize = (long)targetWidth * targetHeight * 4L;
            if (srcSize <= 0 || srcSize > _frameBuf.Length || destSize <= 0 || destSize > int.MaxValue)
            {
                return 0;
            }
            var targetLength = (int)destSize;
            // A null or too-small destination is a caller error (-1), unlike a missing frame (0);
            // for example, a 64×36 target needs 9216 bytes.
            if (destData == nint.Zero || destLength < targetLength)
            {
                return -1;
            }

            // The scratch buffer only grows, so repeated calls at the same target size do not
            // allocate.
            if (_downscaledFrameBuf.Length < targetLength)
            {
                _downscaledFrameBuf = new byte[targetLength];
            }

            DownscaleNearestRgba(_frameBuf, srcWidth, srcHeight, _downscaledFrameBuf, targetWidth, targetHeight);
            Marshal.Copy(_downscaledFrameBuf, 0, destData, targetLength);
            return 1;
        }
    }

    public void Stop()
    {
        lock (_lifecycleLock)
        {
            if (_disposed)
            {
                return;
            }
            StopNoLock();
        }
    }

    /// <summary>
    /// The caller must hold _lifecycleLock; the handle is created only when none exists yet.
    /// </summary>
    private void EnsureHandleNoLock()
    {
        if (_handle == nint.Zero)
        {
            _handle = SyphonClientBridge.syphon_client_create();
        }
    }

    /// <summary>
    /// Points outside the frame are sent as (0,0) so the native call only receives in-range
    /// coordinates, and their results are replaced with Transparent afterwards. Both buffers are
    /// pinned only for the duration of the native call. Any result other than 1 returns false,
    /// which sends ReadColors to the CPU path.
    /// </summary>
    private bool TryReadColorsGpu(SamplePoint[] points, PixelColor[] colors, int windowSize)
    {
        var count = points.Length;
        if (_pointsBuf.Length < count * 2)
        {
            _pointsBuf = new int[count * 2];
        }
        // Uses the size that TryRefreshSenderSize cached just before this call within the same
        // locked ReadColors.
        var senderWidth = _frameW;
        var senderHeight = _frameH;
        for (var idx = 0; idx < count; idx++)
        {
            var outside = IsOutsideSourceBounds(points[idx].X, points[idx].Y, senderWidth, senderHeight);
            _pointsBuf[idx * 2] = outside ? 0 : points[idx].X;
            // The y coordinate is flipped before it goes to the native sampler; for example, with
            // height 1080, y 0 becomes 1079.
            _pointsBuf[idx * 2 + 1] = ToSyphonMetalSourceY(outside ? 0 : points[idx].Y, senderHeight);
        }

        if (_sampleColorsBuf.Length < count * 4)
        {
            _sampleColorsBuf = new byte[count * 4];
        }

        var pinnedPoints = GCHandle.Alloc(_pointsBuf, GCHandleType.Pinned);
        var pinnedSampleColors = GCHandle.Alloc(_sampleColorsBuf, GCHandleType.Pinned);
        int ok;
        try
        {
            ok = SyphonClientBridge.syphon_client_sample_pixel_colors_gpu_handle(
                _handle,
                pinnedPoints.AddrOfPinnedObject(),
                count,
                windowSize,
                pinnedSampleColors.AddrOfPinnedObject(),
                count * 4);
        }
        finally { pinnedPoints.Free(); pinnedSampleColors.Free(); }

        if (ok != 1)
        {
            return false;
        }

        for (var idx = 0; idx < count; idx++)
        {
            var outside = IsOutsideSourceBounds(points[idx].X, points[idx].Y, senderWidth, senderHeight);
            colors[idx] = outside
                ? Transparent
                :
                new PixelColor(_sampleColorsBuf[idx * 4], _sampleColorsBuf[idx * 4 + 1], _sampleColorsBuf[idx * 4 + 2], _sampleColorsBuf[idx * 4 + 3]);
        }

        return true;
    }

    /// <summary>
    /// The buffer is sized from the cached size, and its full length is passed as the capacity. The
    /// native copy reports the frame's real size, which then replaces the cache. A windowSize of 5
    /// gives radius 2, which is a 5×5 average around each point.
    /// </summary>
    private bool TryReadColorsCpu(SamplePoint[] points, PixelColor[] colors, int windowSize)
    {
        var width = _frameW;
        var height = _frameH;
        var neededSize = width * height * 4;
        if (_frameBuf.Length < neededSize)
        {
            _frameBuf = new byte[neededSize];
        }

        var pinned = GCHandle.Alloc(_frameBuf, GCHandleType.Pinned);
        int ok;
        try
        {
            ok = SyphonClientBridge.syphon_client_copy_frame_rgba_handle(_handle, pinned.AddrOfPinnedObject(), _frameBuf.Length, out width, out height);
        }
        finally { pinned.Free(); }

        if (ok != 1)
        {
            return false;
        }
        _frameW = width;
        _frameH = height;

        var radius = windowSize / 2;
        for (var idx = 0; idx < points.Length; idx++)
        {
            colors[idx] = SampleWindow(points[idx].X, points[idx].Y, radius, width, height);
        }

        return true;
    }

    /// <summary>
    /// Returns false before Start, when no handle exists. A positive size is cached even when the
    /// probe result is neither 1 nor -1, but in that case the method still returns false.
    /// </summary>
    private bool TryRefreshSenderSize()
    {
        if (_handle == nint.Zero)
        {
            return false;
        }

        // A zero-length copy only reports the sender's size; -1 is accepted as a size report too.
        var probeResult = SyphonClientBridge.syphon_client_copy_frame_rgba_handle(_handle, nint.Zero, 0, out var width, out var height);
        if (width <= 0 || height <= 0)
        {
            return false;
        }
        _frameW = width;
        _frameH = height;
        return probeResult == 1 || probeResult == -1;
    }

    /// <summary>
    /// Runs on whichever thread the native library invokes it from, without taking the lock.
    /// Setting the flag to 1 tells the next successful sample of a new frame not to count that
    /// frame again.
    /// </summary>
    private void HandleFrameAvailable()
    {
        _sourceFrames.RecordFrame();
        Interlocked.Exchange(ref _callbackFrameRecorded, 1);
    }

    /// <summary>
    /// Counts a frame only when the sample succeeded and the frame was new.
    /// </summary>
    private void RecordSampledSourceFrameIfNeeded(bool sampled, bool wasFrameNew)
    {
        if (!sampled || !wasFrameNew)
        {
            return;
        }

        // If the native callback did not record this frame, count it here for
        // hosts that poll without callbacks; otherwise avoid counting it twice.
        if (Interlocked.Exchange(ref _callbackFrameRecorded, 0) == 0)
        {
            _sourceFrames.RecordFrame();
        }
    }

    /// <summary>
    /// A centre outside the frame yields Transparent, even if part of the window would fall inside
    /// the frame. Window pixels beyond the edges clamp to the nearest edge pixel, so the count is
    /// always (2r+1)². For example, with r=1 at (0,0), pixel (0,0) makes up 4 of the 9 samples. The
    /// averages are truncated by integer division.
    /// </summary>
    private PixelColor SampleWindow(int centerX, int centerY, int radius, int width, int height)
    {
        if (IsOutsideSourceBounds(centerX, centerY, width, height))
        {
            return Transparent;
        }

        if (radius == 0)
        {
            var cx = Math.Clamp(centerX, 0, width - 1);
            var cy = Math.Clamp(centerY, 0, height - 1);
            var i = (cy * width + cx) * 4;
            return new PixelColor(_frameBuf[i], _frameBuf[i + 1], _frameBuf[i + 2], _frameBuf[i + 3]);
        }

        long sr = 0, sg = 0, sb = 0, sa = 0;
        var count = 0;

        for (var y = centerY - radius; y <= centerY + radius; y++)
        {
            for (var x = centerX - radius; x <= centerX + radius; x++)
            {
                var px = Math.Clamp(x, 0, width - 1);
                var py = Math.Clamp(y, 0, height - 1);
                var index = (py * width + px) * 4;
                sr += _frameBuf[index];
                sg += _frameBuf[index + 1];
                sb += _frameBuf[index + 2];
                sa += _frameBuf[index + 3];
                count++;
            }
        }

        return new PixelColor(
            (byte)(sr / count),
            (byte)(sg / count),
            (byte)(sb / count),
            (byte)(sa / count));
    }

    /// <summary>
    /// Nearest-neighbour scaling that maps the first and last target pixels onto the first and last
    /// source pixels. For example, scaling 1920 wide to 64 wide maps x=63 to 1919 and x=1 to
    /// round(30.46)=30. A target dimension of 1 takes the source middle, such as 960.
    /// </summary>
    private static void DownscaleNearestRgba(
        byte[] source,
        int sourceWidth,
        int sourceHeight,
        byte[] output,
        int targetWidth,
        int targetHeight)
    {
        for (var y = 0; y < targetHeight; y++)
        {
            var srcY = targetHeight == 1
                ? sourceHeight / 2
                : (int)Math.Round((double)y / (targetHeight - 1) * (sourceHeight - 1));
            for (var x = 0; x < targetWidth; x++)
            {
                var srcX = targetWidth == 1
                    ? sourceWidth / 2
                    : (int)Math.Round((double)x / (targetWidth - 1) * (sourceWidth - 1));
                var sourceOffset = (srcY * sourceWidth + srcX) * 4;
                var outputOffset = (y * targetWidth + x) * 4;
                output[outputOffset] = source[sourceOffset];
                output[outputOffset + 1] = source[sourceOffset + 1];
                output[outputOffset + 2] = source[sourceOffset + 2];
                output[outputOffset + 3] = source[sourceOffset + 3];
            }
        }
    }

    /// <summary>
    /// An odd size lets the window centre on the sample point: 1, 3 and 5 pass, while 0 and 4
    /// throw.
    /// </summary>
    private static void ValidateWindowSize(int windowSize)
    {
        if (windowSize < 1 || (windowSize & 1) == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(windowSize), "windowSize must be an odd positive integer.");
        }
    }

    /// <summary>
    /// All four channels are zero, alpha included; this marks points that fall outside the frame.
    /// </summary>
    private static PixelColor Transparent => new(0, 0, 0, 0);

    private static bool IsOutsideSourceBounds(int x, int y, int width, int height) =>
        x < 0 || y < 0 || x >= width || y >= height;

    /// <summary>
    /// Mirrors y about the frame's vertical centre; with height 720, y 10 becomes 709, and a height
    /// of 0 leaves y unchanged.
    /// </summary>
    private static int ToSyphonMetalSourceY(int y, int height) => height > 0 ? height - 1 - y : y;
}

/// <summary>
/// Each member forwards directly to SyphonBridge; Dispose stops the server.
/// </summary>
[SupportedOSPlatform("macos")]
internal sealed class SyphonPublisher : ITexturePublisher, IDisposable
{
    public void Initialize(string serverName) => SyphonBridge.syphon_init(serverName);

    public void PublishFrame(nint rgbaData, int width, int height) =>
        SyphonBridge.syphon_publish_rgba(rgbaData, width, height);

    public void Dispose() => SyphonBridge.syphon_stop();
}
