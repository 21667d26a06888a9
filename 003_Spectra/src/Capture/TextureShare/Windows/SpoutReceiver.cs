/*
 * Wraps one native Spout receiver handle and a background watcher thread. Every native call takes
 * _handleLock and first checks _disposed and _handle, so these methods return 0, -1 or false, or
 * do nothing, once the handle is gone. The receiver remembers the last CPU or GPU processing mode
 * it used, and a change of mode clears the native processing buffers. GPU phase frames are handled
 * in four steps: capture, then sample or copy, then release, each step naming the frame by its
 * slot index and generation. The watcher raises OnConnectionChanged only when the connection state
 * flips, and raises OnFrameAvailable on each tick while a sender is connected.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Spectra.Capture.TextureShare;
using FenbeRa.SystemUtils;

namespace Spectra.Capture.TextureShare.Windows;

/// <summary>
/// Safe C# wrapper around SpoutClientBridge's native resources.
/// Manages both the Spout sender detector and the DirectX 11 reader,
/// and handles all format conversion internally.
/// </summary>
[System.Runtime.Versioning.SupportedOSPlatform("windows")]
internal sealed partial class SpoutReceiver : ITextureReceiver, IDisposable, ITextureReceiverGpuPhase
{
    /// <summary>
    /// Watch tick used while disconnected or while nothing subscribes to OnFrameAvailable, which
    /// gives four checks per second.
    /// </summary>
    private const double DisconnectedWatchIntervalMs = 250d;
    /// <summary>
    /// Pulse rate used while connected when the sender reports no usable FPS (zero, negative, NaN
    /// or infinite).
    /// </summary>
    private const double DefaultConnectedFramePulseFps = 30d;

    private Thread? _watchThread;
    private bool _watchRunning;
    private bool _lastConnected;
    /// <summary>
    /// Reentrancy flag for WatchReceiverState: 1 while a pass is running and 0 otherwise, set and
    /// cleared with Interlocked.
    /// </summary>
    private int _watching;
    private bool _disposed;
    private readonly object _handleLock = new();
    private nint _handle;
    /// <summary>
    /// A single Environment.TickCount64 deadline in milliseconds, shared by PollConnection and
    /// ShouldCheckConnectedState, so native connection queries run at most once every
    /// ReconnectPollIntervalMs.
    /// </summary>
    private long _nextReconnectPollTicks;
    /// <summary>
    /// Last mode applied to the native handle; ApplyProcessingModeTransitionNoLock compares against
    /// it.
    /// </summary>
    private TextureShareProcessingMode _activeProcessingMode = TextureShare.SnapshotMode();

    private const int ReconnectPollIntervalMs = 250;

    /// <summary>
    /// Called whenever a new frame is ready to read from the Spout sender.
    /// The event is raised from a receiver watcher thread, not the Spout dispatch thread.
    /// </summary>
    public event Action? OnFrameAvailable;

    /// <summary>
    /// Called when this receiver observes Spout sender connection state changes.
    /// The event is raised from a receiver watcher thread, not the Spout dispatch thread.
    /// </summary>
    public event Action? OnConnectionChanged;

    public double SourceFps
    {
        get
        {
            double reportedFps = ReportedSourceFps;
            // A NaN or negative reported value fails the comparison, so callers get 0 instead.
            return reportedFps > 0 ? reportedFps : 0;
        }
    }

    /// <summary>Sender-reported Spout FPS, or zero if this receiver does not connect to a sender or the sender omits timing.</summary>
    public double ReportedSourceFps
    {
        get
        {
            lock (_handleLock)
            {
                return _disposed || _handle == IntPtr.Zero
                    ? 0
                    : SpoutClientBridge.spout_receiver_get_sender_fps(_handle);
            }
        }
    }

    public TextureSourceFpsOrigin SourceFpsOrigin
    {
        get
        {
            lock (_handleLock)
            {
                if (_disposed || _handle == IntPtr.Zero)
                {
                    return TextureSourceFpsOrigin.Unavailable;
                }

                // A zero or negative FPS gives Unavailable. GPU mode labels the value
                // ReportedUnverified and CPU mode labels it NativeTelemetry, the same rule
                // SpoutPixelSampler applies.
                return SpoutClientBridge.spout_receiver_get_sender_fps(_handle) <= 0
                    ? TextureSourceFpsOrigin.Unavailable
                    : _activeProcessingMode == TextureShareProcessingMode.Gpu
                        ? TextureSourceFpsOrigin.ReportedUnverified
                        : TextureSourceFpsOrigin.NativeTelemetry;
            }
        }
    }

    public long SourceFrameNumber
    {
        get
        {
            lock (_handleLock)
            {
                return _disposed || _handle == IntPtr.Zero
                    ? -1
                    : SpoutClientBridge.spout_receiver_get_sender_frame(_handle);
            }
        }
    }

    /// <summary>
    /// Copies the last available Spout frame as RGBA bytes.
    ///
    /// Returns:
    /// 1 = new frame, 0 = timeout/no frame, -1 = buffer too small (dimensions still filled).
    /// </summary>
    /// <param name="data">Pointer to a caller-owned buffer. Do NOT dispose the buffer until this call returns.</param>
    /// <param name="dataLength">Length of the destination buffer in bytes.</param>
    /// <param name="width">Output frame width.</param>
    /// <param name="height">Output frame height.</param>
    public int CopyFrameRgba(nint data, int dataLength, out int width, out int height)
    {
        lock (_handleLock)
        {
            if (_disposed || _handle == IntPtr.Zero)
            {
                width = 0;
                height = 0;
                return 0;
            }

            // Any plain copy forces CPU mode, so calling this after GPU work clears the native
            // processing buffers first.
            ApplyProcessingModeTransitionNoLock(TextureShareProcessingMode.Cpu);

            return SpoutClientBridge.spout_receiver_copy_frame_rgba(
                _handle,
                data,
                dataLength,
                out width,
                out height);
        }
    }

    /// <summary>
    /// Copies and optionally downscales the last available Spout frame as RGBA bytes.
    ///
    /// Target dimensions must be positive. When the source is larger, the frame is
    /// nearest-neighbor downscaled before being written to the destination buffer.
    ///
    /// Returns:
    /// 1 = new frame, 0 = timeout/no frame, -1 = destination buffer was too small or target invalid.
    /// </summary>
    public int CopyFrameRgbaDownscaled(nint destData, int destLength, out int srcWidth, out int srcHeight, int targetWidth, int targetHeight)
    {
        // The global mode is read once, before the lock is taken, and passed down so the
        // transition and the native copy both use the same value.
        var mode = TextureShare.SnapshotMode();
        return CopyFrameRgbaDownscaledLocked(destData, destLength, out srcWidth, out srcHeight, targetWidth, targetHeight, mode);
    }

    public bool TryCaptureGpuPhaseFrame(int slotCount, out GpuPhaseFrame frame)
    {
        frame = default;
        lock (_handleLock)
        {
            if (_disposed || _handle == IntPtr.Zero) return false;
            ApplyProcessingModeTransitionNoLock(TextureShareProcessingMode.Gpu);
            // A capture counts only if the native call returns 1 with a non-negative slot, a
            // non-zero generation and positive dimensions. Anything else leaves frame at default.
            if (SpoutClientBridge.spout_receiver_capture_phase_frame_gpu(
                    _handle,
                    slotCount,
                    out int slotIndex,
                    out ulong generation,
                    out int width,
                    out int height,
                    out double fps,
                    out long frameNumber,
                    out ulong senderId) != 1
                || slotIndex < 0 || generation == 0 || width <= 0 || height <= 0)
            {
                return false;
            }

            // The timestamp is taken while the lock is still held, right after the native capture
            // succeeds.
            frame = new GpuPhaseFrame(
                slotIndex,
                generation,
                width,
                height,
                fps,
                frameNumber,
                PreciseTiming.GetTimestamp(),
                senderId,
                true);
            return true;
        }
    }
    public int SampleGpuPhaseFrame(GpuPhaseFrame frame, int[] points, int count, int windowSize, byte[] outRgba)
    {
        lock (_handleLock)
        {
            if (_disposed || _handle == IntPtr.Zero) return 0;
            ApplyProcessingModeTransitionNoLock(TextureShareProcessingMode.Gpu);
            return SpoutClientBridge.spout_receiver_sample_phase_frame_gpu(
                _handle, frame.SlotIndex, frame.Generation, points, count, windowSize, outRgba);
        }
    }
    public int CopyGpuPhaseFrameRgbaDownscaled(GpuPhaseFrame frame, nint destData, int destLength, out int srcWidth, out int srcHeight, int targetWidth, int targetHeight)
    {
        lock (_handleLock)
        {
            if (_disposed || _handle == IntPtr.Zero)
            {
                srcWidth = 0;
                srcHeight = 0;
                return 0;
            }

            ApplyProcessingModeTransitionNoLock(TextureShareProcessingMode.Gpu);
            return SpoutClientBridge.spout_receiver_copy_phase_frame_rgba_downscaled_gpu(
                _handle, frame.SlotIndex, frame.Generation, destData, destLength, out srcWidth, out srcHeight, targetWidth, targetHeight);
        }
    }

    /// <summary>
    /// Only the handle is checked, not _disposed, so a frame captured earlier can still be released
    /// while the handle remains non-zero.
    /// </summary>
    public void ReleaseGpuPhaseFrame(GpuPhaseFrame frame)
    {
        lock (_handleLock)
        {
            if (_handle == IntPtr.Zero) return;
            SpoutClientBridge.spout_receiver_release_phase_frame_gpu(_handle, frame.SlotIndex, frame.Generation);
        }
    }

    /// <summary>
    /// Enumerates currently visible Spout senders using the native detector.
    /// </summary>
    public IReadOnlyList<AvailableTextureServer> GetAvailableServers() => SpoutClientBridge.GetAvailableServers();

    /// <summary>
    /// Read without the lock; callers that pass it to native calls depend on the handle still being
    /// alive.
    /// </summary>
    internal nint Handle => _handle;

    private int CopyFrameRgbaDownscaledLocked(nint destData, int destLength, out int srcWidth, out int srcHeight, int targetWidth, int targetHeight, TextureShareProcessingMode mode)
    {
        lock (_handleLock)
        {
            if (_disposed || _handle == IntPtr.Zero)
            {
                srcWidth = 0;
                srcHeight = 0;
                return 0;
            }

            ApplyProcessingModeTransitionNoLock(mode);

            return SpoutClientBridge.spout_receiver_copy_frame_rgba_downscaled(
                _handle,
                destData,
                destLength,
                out srcWidth,
                out srcHeight,
                targetWidth,
                targetHeight,
                mode);
        }
    }

    /// <summary>
    /// The caller must already hold _handleLock. Calling with the current mode does nothing, so
    /// repeated calls in the same mode keep the native buffers.
    /// </summary>
    private void ApplyProcessingModeTransitionNoLock(TextureShareProcessingMode mode)
    {
        if (_activeProcessingMode == mode)
        {
            return;
        }

        _activeProcessingMode = mode;
        SpoutClientBridge.ClearProcessingBuffers(_handle);
    }

    /// <summary>
    /// Creates the native receiver only while _handle is zero and keeps an existing handle. The
    /// caller must hold _handleLock.
    /// </summary>
    private void EnsureHandleNoLock()
    {
        if (_handle == IntPtr.Zero)
        {
            _handle = SpoutClientBridge.spout_receiver_create();
        }
    }

    private void StartWatcher()
    {
        if (_disposed) return;
        if (_watchThread is not null) return; // already running
        // The running flag is set before the thread starts, so the loop condition is already true
        // on its first read.
        Volatile.Write(ref _watchRunning, true);
        _watchThread = new Thread(WatchLoop)
        {
            IsBackground = true,
            Name = "Spectra Spout Receiver Watcher",
        };
        _watchThread.Start();
    }

    private void StopWatcher()
    {
        Volatile.Write(ref _watchRunning, false);
        // Exchange hands the thread to exactly one caller. The Join is skipped when the watcher
        // stops itself, for example from an event handler, because a thread joining itself would
        // block for the full timeout.
        Thread? thread = Interlocked.Exchange(ref _watchThread, null);
        if (thread is not null && thread.IsAlive && !ReferenceEquals(thread, Thread.CurrentThread))
        {
            thread.Join(TimeSpan.FromSeconds(1));
        }
    }

    private void WatchLoop()
    {
        // Pacing is deadline based. Each tick adds the interval to the previous deadline, so the
        // average rate holds even when single ticks run late.
        long checkIntervalTicks = GetWatchIntervalTicks();
        long nextCheckTimestamp = PreciseTiming.GetTimestamp() + checkIntervalTicks;
        try
        {
            while (Volatile.Read(ref _watchRunning))
            {
                WatchReceiverState();
                checkIntervalTicks = GetWatchIntervalTicks();
                nextCheckTimestamp += checkIntervalTicks;
                long now = PreciseTiming.GetTimestamp();
                // If a tick overran the deadline, the schedule restarts from now instead of firing
                // catch-up ticks in a burst.
                if (nextCheckTimestamp <= now)
                {
                    nextCheckTimestamp = now + checkIntervalTicks;
                }

                PreciseTiming.SleepUntil(nextCheckTimestamp);
            }
        }
        finally
        {
            // Runs however the loop ends, releasing the timing resources that PreciseTiming holds
            // for this thread.
            PreciseTiming.DisposeCurrentThreadResources();
        }
    }

    private void WatchReceiverState()
    {
        // Returns at once if disposed or if another pass is still running, so handlers are never
        // invoked concurrently from here.
        if (_disposed || Interlocked.Exchange(ref _watching, 1) != 0)
        {
            return;
        }

        try
        {
            // While disconnected, only the throttled poll decides. On success the change event
            // fires and the same pass goes on to the frame pulse.
            if (!_lastConnected)
            {
                if (!PollConnection())
                {
                    UpdateConnectionState(false);
                    return;
                }

                UpdateConnectionState(true);
            }

            // PollConnection has just pushed the shared deadline forward, so the reconnect pass
            // skips this check. After that, IsConnected is queried at most once per 250 ms.
            if (ShouldCheckConnectedState())
            {
                if (!IsConnected)
                {
                    UpdateConnectionState(false);
                    return;
                }
            }

            // The handler is copied to a local so a concurrent unsubscribe cannot null it between
            // the check and the call.
            Action? handler = OnFrameAvailable;
            handler?.Invoke();
        }
        finally
        {
            Interlocked.Exchange(ref _watching, 0);
        }
    }

    private bool PollConnection()
    {
        long now = Environment.TickCount64;
        // Inside the throttle window this returns false, which reads as still disconnected until
        // the window expires.
        if (now < Interlocked.Read(ref _nextReconnectPollTicks))
        {
            return false;
        }

        // The deadline moves forward before the native query, so a failed or slow query still
        // counts against the throttle.
        Interlocked.Exchange(ref _nextReconnectPollTicks, now + ReconnectPollIntervalMs);

        lock (_handleLock)
        {
            if (_disposed || _handle == IntPtr.Zero)
            {
                return false;
            }

            int width;
            int height;

            int connectedNow = SpoutClientBridge.spout_receiver_poll_connection(
                _handle,
                out width,
                out height);

            // A poll counts as connected only with positive dimensions. Otherwise the plain
            // connection flag decides.
            if (connectedNow != 0 && width > 0 && height > 0)
            {
                return true;
            }

            return SpoutClientBridge.spout_receiver_is_connected(_handle) != 0;
        }
    }

    private bool ShouldCheckConnectedState()
    {
        long now = Environment.TickCount64;
        if (now < Interlocked.Read(ref _nextReconnectPollTicks))
        {
            return false;
        }

        Interlocked.Exchange(ref _nextReconnectPollTicks, now + ReconnectPollIntervalMs);
        return true;
    }

    private long GetWatchIntervalTicks()
    {
        if (!_lastConnected || OnFrameAvailable is null)
        {
            return PreciseTiming.MillisecondsToStopwatchTicks(DisconnectedWatchIntervalMs);
        }

        double frameRate = SourceFps;
        if (frameRate <= 0 || double.IsNaN(frameRate) || double.IsInfinity(frameRate))
        {
            frameRate = DefaultConnectedFramePulseFps;
        }

        // Clamping keeps the interval between roughly 4.2 ms (240 fps) and 1 s (1 fps). For
        // example, a reported 0 fps falls back to 30, which with a 10 MHz Stopwatch.Frequency
        // gives 333,333 ticks.
        frameRate = Math.Clamp(frameRate, 1d, 240d);
        // The result is at least one tick, so the loop always advances its deadline.
        return Math.Max(1L, (long)Math.Round(Stopwatch.Frequency / frameRate));
    }

    private void UpdateConnectionState(bool isConnected)
    {
        // Repeated reports of the same state are ignored, so subscribers see only real
        // transitions.
        if (_lastConnected == isConnected)
        {
            return;
        }

        _lastConnected = isConnected;
        OnConnectionChanged?.Invoke();
    }
}
