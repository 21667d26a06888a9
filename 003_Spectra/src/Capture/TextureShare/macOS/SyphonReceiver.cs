/*
 * Wraps a native Syphon client handle from SyphonClientBridge and exposes it as a texture receiver
 * with frame events, CPU copies and slot-based GPU phase frames. Start creates the handle lazily,
 * registers two callbacks, starts the native client and launches a background watcher thread. That
 * thread polls the connection every 250 ms and raises OnConnectionChanged only when the state
 * flips. Frames are counted either by the native frame callback or, if no callback came, by a
 * successful copy of a new frame; a shared flag stops one frame from being counted twice. GPU
 * phase frames are identified by a slot index plus generation pair that the capture, sample, copy
 * and release calls all pass back to the native side.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Threading;

using FenbeRa.SystemUtils;

namespace Spectra.Capture.TextureShare.macOS;

[SupportedOSPlatform("macos")]
internal sealed partial class SyphonReceiver : ITextureReceiver, IDisposable, ITextureReceiverFrameEvents, ITextureReceiverGpuPhase
{
    /// <summary>
    /// Milliseconds between watcher iterations, converted to stopwatch ticks on every pass.
    /// </summary>
    private const double DisconnectedWatchIntervalMs = 250;
    /// <summary>
    /// Minimum gap, in Environment.TickCount64 milliseconds, between native "is connected" checks.
    /// </summary>
    private const int ReconnectPollIntervalMs = 250;

    /// <summary>
    /// The delegates are kept in readonly fields so that the instances handed to native code stay
    /// reachable for the receiver's whole lifetime and are not garbage-collected while native code
    /// can still call them.
    /// </summary>
    private readonly SyphonClientBridge.FrameAvailableCallback _frameAvailableCallback;
    private readonly SyphonClientBridge.ConnectionChangedCallback _connectionChangedCallback;
    private Thread? _watchThread;
    private bool _watchRunning;
    private bool _lastConnected;
    /// <summary>
    /// A 0/1 guard, set with Interlocked.Exchange, that keeps two WatchReceiverState passes from
    /// overlapping.
    /// </summary>
    private int _watching;
    private bool _disposed;
    private IntPtr _handle;
    private long _nextReconnectPollTicks;
    /// <summary>
    /// Set to 1 when the native callback counts a frame and cleared by the next counted copy or by
    /// a disconnect, so each frame is counted at most once.
    /// </summary>
    private int _callbackFrameRecorded;
    private readonly object _gpuPhaseLock = new();
    /// <summary>
    /// Scratch buffer for flipped sample points, grown on demand and reused; it is touched only
    /// under _gpuPhaseLock.
    /// </summary>
    private int[] _gpuPhasePoints = Array.Empty<int>();
    private readonly SourceFrameRateCounter _sourceFrames = new();
    private readonly SourceFrameRateCounter _gpuPhasePublishedFrames = new();
    /// <summary>
    /// Starts at -1 so a first published frame number of 0 is still counted.
    /// </summary>
    private long _lastGpuPhasePublishedFrameNumber = -1;

    public SyphonReceiver()
    {
        _frameAvailableCallback = HandleFrameAvailable;
        _connectionChangedCallback = HandleConnectionChanged;
    }

    public event Action? OnFrameAvailable;

    public event Action? OnConnectionChanged;

    public bool UsesNativeFrameAvailableEvents => true;

    /// <summary>
    /// Callbacks are registered before the native start call so that no early event is missed. The
    /// watcher starts whether or not the native start succeeded, and the final update raises
    /// OnConnectionChanged if the current state differs from the initial false.
    /// </summary>
    public bool Start(string appName, string serverName)
    {
        EnsureHandle();
        SyphonClientBridge.syphon_client_set_frame_available_callback_handle(_handle, _frameAvailableCallback);
        SyphonClientBridge.syphon_client_set_connection_changed_callback_handle(_handle, _connectionChangedCallback);
        var started = SyphonClientBridge.syphon_client_start_handle(_handle, appName, serverName) != 0;
        StartWatcher();
        UpdateConnectionState(IsConnected);
        return started;
    }

    public double SourceFps => _sourceFrames.Fps;

    public double ReportedSourceFps => 0;

    /// <summary>
    /// Reports observed cadence only once the frame counter has produced a positive rate.
    /// </summary>
    public TextureSourceFpsOrigin SourceFpsOrigin =>
        SourceFps > 0 ? TextureSourceFpsOrigin.ObservedCadence : TextureSourceFpsOrigin.Unavailable;

    public long SourceFrameNumber => _sourceFrames.FrameNumber;

    /// <summary>
    /// Without a handle it returns 0 with zero dimensions. Frame newness is read before the copy,
    /// and a frame is counted only when the copy returns 1 and the frame was new.
    /// </summary>
    public int CopyFrameRgba(nint data, int dataLength, out int width, out int height)
    {
        if (_handle == IntPtr.Zero)
        {
            width = 0;
            height = 0;
            return 0;
        }

        var wasFrameNew = SyphonClientBridge.syphon_client_is_frame_new_handle(_handle) != 0;
        var result = SyphonClientBridge.syphon_client_copy_frame_rgba_handle(_handle, data, dataLength, out width, out height);
        RecordCopiedFrameIfNeeded(result, wasFrameNew);
        return result;
    }

    public int CopyFrameRgbaDownscaled(nint destData, int destLength, out int srcWidth, out int srcHeight, int targetWidth, int targetHeight)
    {
        if (_handle == IntPtr.Zero)
        {
            srcWidth = 0;
            srcHeight = 0;
            return 0;
        }

        var wasFrameNew = SyphonClientBridge.syphon_client_is_frame_new_handle(_handle) != 0;
        var result = SyphonClientBridge.syphon_client_copy_frame_rgba_downscaled_handle(
            _handle,
            destData,
            destLength,
            out srcWidth,
            out srcHeight,
            targetWidth,
            targetHeight);
        RecordCopiedFrameIfNeeded(result, wasFrameNew);
        return result;
    }

    /// <summary>
    /// The capture is rejected unless the native result is 1 and the slot, generation, size and
    /// frame number are all plausible. The reported FPS prefers the locally observed publish rate
    /// and falls back to the native sourceFps until that rate is positive; the last argument is
    /// true only when a Syphon frame number was supplied.
    /// </summary>
    public bool TryCaptureGpuPhaseFrame(int slotCount, out GpuPhaseFrame frame)
    {
        frame = default;
        if (_handle == IntPtr.Zero)
        {
            return false;
        }

        var result = SyphonClientBridge.syphon_client_capture_phase_frame_gpu_handle(
            _handle,
            slotCount,
            out var slotIndex,
            out var generation,
            out var width,
            out var height,
            out var sourceFps,
            out var sourceFrameNumber,
            out var syphonFrameNumber);
        if (result != 1 || slotIndex < 0 || generation == 0 || width <= 0 || height <= 0 || sourceFrameNumber < 0)
        {
            return false;
        }

        RecordGpuPhasePublishedFrame(sourceFrameNumber);
        var displayFps = _gpuPhasePublishedFrames.Fps > 0 ? _gpuPhasePublishedFrames.Fps : sourceFps;
        frame = new GpuPhaseFrame(
            slotIndex,
            generation,
            width,
            height,
            displayFps,
            sourceFrameNumber,
            PreciseTiming.GetTimestamp(),
            syphonFrameNumber,
            syphonFrameNumber != 0);
        return true;
    }

    /// <summary>
    /// Points are packed as x,y pairs, so count 3 needs at least 6 ints in points and 12 bytes in
    /// outRgba; short buffers or a negative count return 0 without sampling.
    /// </summary>
    public int SampleGpuPhaseFrame(GpuPhaseFrame frame, int[] points, int count, int windowSize, byte[] outRgba)
    {
        if (_handle == IntPtr.Zero || count < 0 || points.Length < count * 2 || outRgba.Length < count * 4)
        {
            return 0;
        }

        // The lock protects the shared scratch buffer, which concurrent callers would otherwise
        // overwrite mid-call.
        lock (_gpuPhaseLock)
        {
            var requiredPointValues = count * 2;
            if (_gpuPhasePoints.Length < requiredPointValues)
            {
                _gpuPhasePoints = new int[requiredPointValues];
            }

            for (var i = 0; i < count; i++)
            {
                _gpuPhasePoints[i * 2] = points[i * 2];
                // Worked example: with a height of 1080, y 0 becomes 1079 and y 1079 becomes 0.
                _gpuPhasePoints[i * 2 + 1] = ToSyphonMetalSourceY(points[i * 2 + 1], frame.Height);
            }

            // Both arrays are pinned so the garbage collector cannot move them while native code
            // uses their addresses; the finally block frees the pins even if the native call
            // throws.
            var pinnedPoints = GCHandle.Alloc(_gpuPhasePoints, GCHandleType.Pinned);
            var pinnedOut = GCHandle.Alloc(outRgba, GCHandleType.Pinned);
            try
            {
                return SyphonClientBridge.syphon_client_sample_phase_frame_gpu_handle(
                    _handle,
                    frame.SlotIndex,
                    frame.Generation,
                    pinnedPoints.AddrOfPinnedObject(),
                    count,
                    windowSize,
                    pinnedOut.AddrOfPinnedObject(),
                    outRgba.Length);
            }
            finally
            {
                pinnedPoints.Free();
                pinnedOut.Free();
            }
        }
    }

    public int CopyGpuPhaseFrameRgbaDownscaled(
        GpuPhaseFrame frame,
        nint destData,
        int destLength,
        out int srcWidth,
        out int srcHeight,
        int targetWidth,
        int targetHeight)
    {
        if (_handle == IntPtr.Zero)
        {
            srcWidth = 0;
            srcHeight = 0;
            return 0;
        }

        return SyphonClientBridge.syphon_client_copy_phase_frame_rgba_downscaled_gpu_handle(
            _handle,
            frame.SlotIndex,
            frame.Generation,
            destData,
            destLength,
            out srcWidth,
            out srcHeight,
            targetWidth,
            targetHeight);
    }

    /// <summary>
    /// Without a handle this does nothing; otherwise it passes the slot and generation of the frame
    /// to the native release call.
    /// </summary>
    public void ReleaseGpuPhaseFrame(GpuPhaseFrame frame)
    {
        if (_handle == IntPtr.Zero)
        {
            return;
        }

        SyphonClientBridge.syphon_client_release_phase_frame_gpu_handle(
            _handle,
            frame.SlotIndex,
            frame.Generation);
    }

    /// <summary>
    /// Queries the bridge statically, so it works before Start and without a handle.
    /// </summary>
    public IReadOnlyList<AvailableTextureServer> GetAvailableServers() =>
        SyphonClientBridge.GetAvailableServers();

    /// <summary>
    /// Creates the native client at most once; later Start calls reuse the same handle.
    /// </summary>
    private void EnsureHandle()
    {
        if (_handle == IntPtr.Zero)
        {
            _handle = SyphonClientBridge.syphon_client_create();
        }
    }

    private void HandleFrameAvailable()
    {
        _sourceFrames.RecordFrame();
        System.Threading.Interlocked.Exchange(ref _callbackFrameRecorded, 1);
        OnFrameAvailable?.Invoke();
    }

    private void HandleConnectionChanged(int isConnected)
    {
        UpdateConnectionState(isConnected != 0);
    }

    /// <summary>
    /// The event fires only on a real change. Clearing the callback flag on disconnect lets the
    /// copy path count the next new frame.
    /// </summary>
    private void UpdateConnectionState(bool isConnected)
    {
        if (_lastConnected == isConnected)
        {
            return;
        }

        _lastConnected = isConnected;
        if (!isConnected)
        {
            System.Threading.Interlocked.Exchange(ref _callbackFrameRecorded, 0);
        }

        OnConnectionChanged?.Invoke();
    }

    /// <summary>
    /// A second Start does not spawn a second thread. The thread is a background thread, so it
    /// never keeps the process alive.
    /// </summary>
    private void StartWatcher()
    {
        if (_watchThread != null)
        {
            return;
        }

        Volatile.Write(ref _watchRunning, true);
        _watchThread = new Thread(WatchLoop)
        {
            IsBackground = true,
            Name = "Spectra Syphon Receiver Watcher",
        };
        _watchThread.Start();
    }

    /// <summary>
    /// Interlocked.Exchange takes the thread reference, so only one caller joins it. The join is
    /// skipped when called from the watcher itself, which would otherwise wait on its own thread,
    /// and it waits at most one second.
    /// </summary>
    private void StopWatcher()
    {
        Volatile.Write(ref _watchRunning, false);
        var watchThread = Interlocked.Exchange(ref _watchThread, null);
        if (watchThread != null && watchThread.IsAlive && !ReferenceEquals(watchThread, Thread.CurrentThread))
        {
            watchThread.Join(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Deadlines advance by a fixed interval from the previous deadline so timing does not drift.
    /// After an overrun the next deadline is rebased from now: if one pass takes 600 ms, the next
    /// runs 250 ms later instead of firing back-to-back to catch up.
    /// </summary>
    private void WatchLoop()
    {
        var watchIntervalTicks = GetWatchIntervalTicks();
        var nextWatchDeadline = PreciseTiming.GetTimestamp() + watchIntervalTicks;
        try
        {
            while (Volatile.Read(ref _watchRunning))
            {
                WatchReceiverState();
                watchIntervalTicks = GetWatchIntervalTicks();
                nextWatchDeadline += watchIntervalTicks;
                var afterWatch = PreciseTiming.GetTimestamp();
                if (nextWatchDeadline <= afterWatch)
                {
                    nextWatchDeadline = afterWatch + watchIntervalTicks;
                }

                PreciseTiming.SleepUntil(nextWatchDeadline);
            }
        }
        finally
        {
            PreciseTiming.DisposeCurrentThreadResources();
        }
    }

    /// <summary>
    /// While disconnected, each pass polls, and a failed poll returns early. Once connected, the
    /// native handle is checked only when the throttle allows, and a zero handle counts as
    /// disconnected.
    /// </summary>
    private void WatchReceiverState()
    {
        if (_disposed || Interlocked.Exchange(ref _watching, 1) != 0)
        {
            return;
        }

        try
        {
            if (!_lastConnected)
            {
                if (!PollConnection())
                {
                    UpdateConnectionState(false);
                    return;
                }

                UpdateConnectionState(true);
            }

            if (ShouldCheckConnectedState() && (_handle == IntPtr.Zero || SyphonClientBridge.syphon_client_is_connected_handle(_handle) == 0))
            {
                UpdateConnectionState(false);
            }
        }
        finally
        {
            Interlocked.Exchange(ref _watching, 0);
        }
    }

    /// <summary>
    /// Worked example: with now = 1000 and a stored deadline of 1200 it returns false; at now =
    /// 1250 it stores 1500 and returns true.
    /// </summary>
    private bool ShouldCheckConnectedState()
    {
        var now = Environment.TickCount64;
        if (now < Interlocked.Read(ref _nextReconnectPollTicks))
        {
            return false;
        }

        Interlocked.Exchange(ref _nextReconnectPollTicks, now + ReconnectPollIntervalMs);
        return true;
    }

    private long GetWatchIntervalTicks()
    {
        return PreciseTiming.MillisecondsToStopwatchTicks(DisconnectedWatchIntervalMs);
    }

    /// <summary>
    /// The exchange both reads and clears the flag, so a frame already counted by the callback is
    /// not counted again here, while a frame with no callback is counted once.
    /// </summary>
    private void RecordCopiedFrameIfNeeded(int copyResult, bool wasFrameNew)
    {
        if (copyResult != 1 || !wasFrameNew)
        {
            return;
        }

        var callbackRecorded = Interlocked.Exchange(ref _callbackFrameRecorded, 0);
        if (callbackRecorded == 0)
        {
            _sourceFrames.RecordFrame();
        }
    }

    /// <summary>
    /// Only strictly increasing frame numbers are recorded, so capturing the same frame again does
    /// not raise the rate; a drop back to frame 0 after higher numbers resets the counter.
    /// </summary>
    private void RecordGpuPhasePublishedFrame(long sourceFrameNumber)
    {
        if (sourceFrameNumber < 0)
        {
            return;
        }

        if (sourceFrameNumber == 0 && _lastGpuPhasePublishedFrameNumber > 0)
        {
            _gpuPhasePublishedFrames.Reset();
        }

        if (sourceFrameNumber > _lastGpuPhasePublishedFrameNumber)
        {
            _gpuPhasePublishedFrames.RecordFrame();
            _lastGpuPhasePublishedFrameNumber = sourceFrameNumber;
        }
    }

    /// <summary>
    /// Flips y within the frame height; when the height is not positive, y is passed through
    /// unchanged.
    /// </summary>
    private static int ToSyphonMetalSourceY(int y, int height)
    {
        return height > 0
            ? height - 1 - y
            : y;
    }
}
