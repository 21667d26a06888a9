using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using FenbeRa.SystemUtils;

namespace Spectra.Capture.TextureShare;

/// <summary>
/// Implements the phase-locked reader over an ITextureReceiver and owns that receiver, disposing it
/// in Dispose. If the receiver also implements ITextureReceiverGpuPhase, frames can be captured and
/// sampled on the GPU; if it raises native frame-available events, collection is event-driven
/// rather than timed.
/// </summary>
internal sealed class PhaseLockedTextureReader : IPhaseLockedTextureReader, IDisposable
{
    /// <summary>
    /// How long the collector waits between checks while the receiver is disconnected or no
    /// destination rate is set, in milliseconds; any wake signal ends the wait early.
    /// </summary>
    private const int DisconnectedPollMs = 15;
    /// <summary>
    /// Upper clamp for the buffer depth computed by CalculateBufferFrameCount, and so for how many
    /// frames of latency the buffer can hold.
    /// </summary>
    private const int DefaultMaxBufferFrames = 12;
    /// <summary>
    /// Source rate assumed by GetEffectiveSourceFpsNoLock when nothing has been measured; with a
    /// destination set, the larger of this and the destination rate is used.
    /// </summary>
    private const double DefaultSourceFpsFallback = 60.0;
    /// <summary>
    /// Every source rate passes through ClampSourceFps into this 1 to 240 range, and an override
    /// outside it makes ConfigurePhaseLock throw.
    /// </summary>
    private const double MinSourceFps = 1.0;
    private const double MaxSourceFps = 240.0;
    /// <summary>
    /// Absolute tolerance in frames per second used across the class to decide when two rates count
    /// as the same, for example when the collector rate is replaced or a frame-number anchor is
    /// re-based.
    /// </summary>
    private const double SourceFpsResetTolerance = 0.5;
    /// <summary>
    /// Collector phase corrections grow 1, 2, then 4 ms with each consecutive skipped source frame,
    /// as chosen by GetCorrectionMilliseconds.
    /// </summary>
    private const double InitialCorrectionMs = 1.0;
    private const double SecondCorrectionMs = 2.0;
    private const double MaxCorrectionMs = 4.0;
    /// <summary>
    /// Caps a single phase correction at 40% of one source frame period; at 240 fps the period is
    /// about 4.17 ms, so the 4 ms step is cut to about 1.67 ms.
    /// </summary>
    private const double MaxPhaseOffsetFraction = 0.4;
    /// <summary>
    /// How close an input-to-destination rate ratio must be to a whole number to be treated as
    /// exactly that number; 1.93 counts as 2, 2.5 does not.
    /// </summary>
    private const double IntegerRatioTolerance = 0.08;
    /// <summary>
    /// Relative tolerance of 6% for snapping a rate onto a common video rate and for deciding
    /// whether two measured rates agree; at 60 fps the window is 3.6 fps.
    /// </summary>
    private const double CommonFpsSnapToleranceFraction = 0.06;
    /// <summary>
    /// StabilizeSourceFpsNoLock holds the latest published rate when a new rate lies within the
    /// larger of 5 fps and 15% of it, which damps jitter in measured rates.
    /// </summary>
    private const double SourceFpsHoldToleranceFraction = 0.15;
    private const double SourceFpsHoldMinimumTolerance = 5.0;
    /// <summary>
    /// A lower candidate rate replaces a measured or established one only when it is at least 80%
    /// of it; 60 may replace a measured 70, but not a measured 100.
    /// </summary>
    private const double ObservedFpsLowerOverrideFraction = 0.8;
    /// <summary>
    /// The polling collector wakes twice per source frame period.
    /// </summary>
    private const double CollectorPollPeriodFraction = 0.5;
    /// <summary>
    /// Callback-counted rates are measured over at least 1.5 seconds, and a gap longer than this
    /// between collected callback-only frames is treated as a stall that restarts cadence tracking.
    /// </summary>
    private const double ObservedSourceFpsWindowSeconds = 1.5;
    /// <summary>
    /// Counting content-signature changes on GPU frames needs at least 0.75 seconds of samples
    /// before a rate is produced.
    /// </summary>
    private const double ObservedSignatureCadenceWindowSeconds = 0.75;
    /// <summary>
    /// Lead in milliseconds the polling collector subtracts when the source is no faster than the
    /// destination; it is also the shortest wait the polling collector will ever return.
    /// </summary>
    private const double SlowSourceCollectorLeadMs = 1.0;
    /// <summary>
    /// GPU capture polls run at the capture clock times this percentage; environment values other
    /// than 125, 150, 175 or 200 fall back to it.
    /// </summary>
    private const double DefaultGpuPhaseCaptureMultiplierPercent = 175.0;
    /// <summary>
    /// Environment variable carrying the GPU capture multiplier percentage; the second variable
    /// below is consulted only when this one is empty or whitespace.
    /// </summary>
    private const string GpuPhaseCaptureMultiplierEnvironmentVariable =
        "SPECTRA_GPU_PHASE_CAPTURE_MULTIPLIER_PERCENT";
    private const string LegacyMacOsGpuPhaseCaptureMultiplierEnvironmentVariable =
        "SPECTRA_MACOS_GPU_PHASE_CAPTURE_MULTIPLIER_PERCENT";
    /// <summary>
    /// Canonical video rates that measured rates snap to; SanitizeSourceFps returns the first entry
    /// whose window contains the value, so list order decides where windows overlap.
    /// </summary>
    private static readonly double[] CommonSourceFpsValues =
    [
        23.976,
        24.0,
        25.0,
        29.97,
        30.0,
        50.0,
        60.0,
        59.94,
        120.0,
    ];
    /// <summary>
    /// Passed to PreciseTiming.SleepUntil with each timed wait; SanitizeSourceFps also uses it as
    /// the floor of its snap tolerance.
    /// </summary>
    private const double SpinTailMs = 0.25;

    private readonly ITextureReceiver _receiver;
    /// <summary>
    /// Non-null only when the receiver supports GPU phase frames; GPU capture, GPU sampling, GPU
    /// downscaling and GPU frame release all go through it.
    /// </summary>
    private readonly ITextureReceiverGpuPhase? _gpuReceiver;
    /// <summary>
    /// True when the receiver raises native frame-available events; the collector then sleeps until
    /// an event instead of polling, unless GPU phase capture is active.
    /// </summary>
    private readonly bool _collectOnFrameAvailableEvents;
    /// <summary>
    /// Guards the frame buffer, the buffer pool, every timing and identity estimator, the read
    /// timeline, the sender size and the scratch buffers; methods ending in NoLock must run while
    /// it is held.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Auto-reset, so any number of Set calls before a wait collapse into one wake; it is set by
    /// frame events, connection changes, configuration changes and StopCollector.
    /// </summary>
    private readonly AutoResetEvent _wakeSignal = new(false);
    /// <summary>
    /// Retained frames in collection order, oldest first; the selectors search it by
    /// UniqueFrameIndex, and trimming always removes from the front.
    /// </summary>
    private readonly List<BufferedFrame> _frames = [];
    /// <summary>
    /// Pool of CPU frame buffers recycled from trimmed, repeated or rejected frames, capped at
    /// _maxBufferFrames + 2 entries.
    /// </summary>
    private readonly Stack<byte[]> _freeFrameBuffers = new();
    /// <summary>
    /// Read from the environment once per instance.
    /// </summary>
    private readonly double _gpuPhaseCaptureMultiplier = ReadGpuPhaseCaptureMultiplier();

    /// <summary>
    /// _minBufferFrames comes from ConfigurePhaseLock; _maxBufferFrames is recomputed from source
    /// and destination rates and bounds the buffer, the pool, the GPU slot count and the selection
    /// lag.
    /// </summary>
    private int _minBufferFrames = 2;
    private int _maxBufferFrames = 5;
    private Thread? _collectorThread;
    /// <summary>
    /// Read by the collector loop without the lock; StopCollector clears it and then signals the
    /// wake event so the loop sees the change.
    /// </summary>
    private bool _collectorRunning;
    private bool _started;
    private bool _disposed;
    private double _destinationFps;
    /// <summary>
    /// Destination period in stopwatch ticks, rounded and at least 1; 0 means phase lock is
    /// disabled and nothing is collected or read.
    /// </summary>
    private long _destinationFrameTicks;
    /// <summary>
    /// Caller-supplied source rate; when positive it replaces the measured cadence as the
    /// phase-lock clock, and 0 means no override.
    /// </summary>
    private double _phaseLockSourceFpsOverride;
    private int _senderWidth;
    private int _senderHeight;
    /// <summary>
    /// Values exposed through the public properties, refreshed from each collected frame and
    /// cleared on stop, reconnect or mode change.
    /// </summary>
    private double _latestSourceFps;
    private double _latestReportedSourceFps;
    private TextureSourceFpsOrigin _latestSourceFpsOrigin = TextureSourceFpsOrigin.Unavailable;
    private long _latestSourceFrameNumber = -1;
    private TextureFrameNumberSource _latestSourceFrameNumberSource = TextureFrameNumberSource.Unavailable;
    /// <summary>
    /// Collector working rate and its period in ticks; the rate is replaced only when the effective
    /// rate moves by more than SourceFpsResetTolerance.
    /// </summary>
    private double _collectorSourceFps;
    private long _sourceFrameTicks;
    /// <summary>
    /// Negative adjustment for the next polling interval after skipped frames;
    /// ConsumeNextCollectorIntervalTicks applies it once and clears it.
    /// </summary>
    private long _nextIntervalOffsetTicks;
    /// <summary>
    /// Capture number and timestamp of the previously collected frame, used for capture deltas and
    /// stall detection; -1 means none yet.
    /// </summary>
    private long _previousCollectedCaptureFrameNumber = -1;
    private long _previousCollectedTimestamp = -1;
    /// <summary>
    /// Start of the window in which CPU frame numbers are counted to measure an observed source
    /// rate.
    /// </summary>
    private long _observedWindowStartTimestamp = -1;
    private long _observedWindowStartSourceFrameNumber = -1;
    private int _consecutiveCollectorErrors;
    /// <summary>
    /// Rates measured from counting frames or signature changes; the raw value is only clamped, the
    /// other is snapped or stabilized.
    /// </summary>
    private double _observedSourceFps;
    private double _observedRawSourceFps;
    /// <summary>
    /// Window state for measuring GPU cadence from changes of the content signature.
    /// </summary>
    private long _observedSignatureWindowStartTimestamp = -1;
    private int _observedSignatureChangeCount;
    private ulong _observedLastContentSignature;
    private bool _hasObservedLastContentSignature;
    /// <summary>
    /// Frame-number anchor: the last number assigned, when it was captured, at what rate and with
    /// which content signature; later identities are derived from it by elapsed time or by
    /// signature change.
    /// </summary>
    private long _frameNumberAnchorFrameNumber = -1;
    private long _frameNumberAnchorTimestamp = -1;
    private double _frameNumberAnchorSourceFps;
    private ulong _frameNumberAnchorContentSignature;
    private bool _hasFrameNumberAnchorContentSignature;
    /// <summary>
    /// Source-clock anchor mapping observed callback numbers onto slots of the override clock,
    /// together with the two rates it was set for.
    /// </summary>
    private long _sourceClockAnchorObservedFrameNumber = -1;
    private long _sourceClockAnchorSlot = -1;
    private double _sourceClockAnchorClockFps;
    private double _sourceClockAnchorObservedFps;
    /// <summary>
    /// Callback-only anchor mapping observed callback numbers onto frame numbers when callbacks
    /// arrive faster than the cadence rate, with the rates it was set for.
    /// </summary>
    private long _callbackOnlyFrameNumberAnchorObservedSourceFrameNumber = -1;
    private long _callbackOnlyFrameNumberAnchorFrameNumber = -1;
    private double _callbackOnlyFrameNumberAnchorSourceFps;
    private double _callbackOnlyFrameNumberAnchorMeasuredSourceFps;
    /// <summary>
    /// Origin of the read timeline: the presentation time, source frame number and unique index of
    /// destination slot 0; -1 means no timeline yet.
    /// </summary>
    private long _readStartTimestamp = -1;
    private long _readStartSourceFrameNumber = -1;
    private long _readStartUniqueFrameIndex = -1;
    /// <summary>
    /// Last frame handed to a reader and the destination slot and time it was handed out at; the
    /// selectors use these to keep choices monotonic.
    /// </summary>
    private long _lastSelectedSourceFrameNumber = -1;
    private long _lastSelectedUniqueFrameIndex = -1;
    private long _lastSelectedDestinationIndex = -1;
    private long _lastSelectedPresentationTimestamp = -1;
    /// <summary>
    /// Rates captured when the read timeline started or was refreshed; slot-to-frame offsets use
    /// these stored values, so the mapping changes only on a real rate change.
    /// </summary>
    private double _selectorSourceFps;
    private double _selectorInputFps;
    /// <summary>
    /// Processing mode the buffered state was built for; a different snapshot triggers a full reset
    /// in ApplyModeTransitionNoLock.
    /// </summary>
    private TextureShareProcessingMode _activeMode = TextureShare.SnapshotMode();
    /// <summary>
    /// Scratch buffers reused across reads under the lock and grown on demand, never shrunk.
    /// </summary>
    private byte[] _downscaleBuffer = [];
    private int[] _gpuSamplePoints = [];
    private byte[] _gpuSampleColors = [];

    /// <summary>
    /// A null receiver throws; whether GPU capture and event-driven collection are possible is
    /// decided once here from the receiver's interfaces, and nothing is subscribed or started until
    /// Start.
    /// </summary>
    public PhaseLockedTextureReader(ITextureReceiver receiver)
    {
        _receiver = receiver ?? throw new ArgumentNullException(nameof(receiver));
        _gpuReceiver = receiver as ITextureReceiverGpuPhase;
        _collectOnFrameAvailableEvents =
            receiver is ITextureReceiverFrameEvents frameEvents &&
            frameEvents.UsesNativeFrameAvailableEvents;
    }

    /// <summary>
    /// A repeated call only reports the connection state. Handlers are attached before
    /// receiver.Start so a connection change raised during start is handled, and the collector
    /// thread starts even when the receiver is not yet connected; the loop idles until both a
    /// connection and a destination rate exist.
    /// </summary>
    public bool Start(string? appName, string? serverName)
    {
        ThrowIfDisposed();
        if (_started)
        {
            return _receiver.IsConnected;
        }

        _receiver.OnConnectionChanged += HandleConnectionChanged;
        if (_collectOnFrameAvailableEvents)
        {
            _receiver.OnFrameAvailable += HandleFrameAvailable;
        }
        bool connected = _receiver.Start(appName, serverName);
        _started = true;
        StartCollector();
        return connected;
    }

    /// <summary>
    /// Arguments are checked before the lock, so invalid input leaves all state unchanged. A
    /// destination of 0 disables reading and collection, and an override of 0 means none. Settings
    /// equal within 0.0001 return without any reset; any change clears buffered frames, the read
    /// timeline and every estimator, then wakes the collector.
    /// </summary>
    public void ConfigurePhaseLock(
        double destinationFps,
        int minBufferFrames = 2,
        double phaseLockSourceFpsOverride = 0.0)
    {
        ThrowIfDisposed();
        if (destinationFps < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(destinationFps), "Destination FPS must be zero or positive.");
        }
        if (minBufferFrames < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(minBufferFrames), "Minimum buffer frame count must be positive.");
        }
        phaseLockSourceFpsOverride = NormalizePhaseLockSourceFpsOverride(phaseLockSourceFpsOverride);

        lock (_lock)
        {
            if (Math.Abs(_destinationFps - destinationFps) < 0.0001 &&
                _minBufferFrames == minBufferFrames &&
                Math.Abs(_phaseLockSourceFpsOverride - phaseLockSourceFpsOverride) < 0.0001)
            {
                return;
            }

            _destinationFps = destinationFps;
            // For example, with a 10 MHz stopwatch a 60 fps destination gives a period of 166,667
            // ticks.
            _destinationFrameTicks = destinationFps > 0
                ? Math.Max(1L, (long)Math.Round(StopwatchFrequency / destinationFps))
                : 0L;
            _phaseLockSourceFpsOverride = phaseLockSourceFpsOverride;
            _minBufferFrames = minBufferFrames;
            // Buffer depth follows from the clock rate and destination: 60 in and 60 out gives 5
            // frames, 120 in and 30 out gives 7.
            _maxBufferFrames = CalculateBufferFrameCount(GetPhaseLockClockFpsNoLock(), _destinationFps, _minBufferFrames);
            ResetSelectionNoLock(clearFrames: true);
            ResetFrameNumberEstimatorNoLock();
            ResetCollectorTimingNoLock();
        }
        // Wakes the collector so it acts on the new configuration now instead of after its current
        // wait.
        WakeCollector();
    }

    public bool IsConnected => _receiver.IsConnected;

    public int SenderWidth
    {
        // Each property reads under the lock so values written together by the collector are seen
        // consistently.
        get
        {
            lock (_lock)
            {
                return _senderWidth;
            }
        }
    }

    public int SenderHeight
    {
        get
        {
            lock (_lock)
            {
                return _senderHeight;
            }
        }
    }

    public double SourceFps
    {
        get
        {
            lock (_lock)
            {
                return _latestSourceFps;
            }
        }
    }

    public double ReportedSourceFps
    {
        get
        {
            lock (_lock)
            {
                return _latestReportedSourceFps;
            }
        }
    }

    public double PhaseLockSourceFpsOverride
    {
        get
        {
            lock (_lock)
            {
                return _phaseLockSourceFpsOverride;
            }
        }
    }

    public TextureSourceFpsOrigin SourceFpsOrigin
    {
        get
        {
            lock (_lock)
            {
                return _latestSourceFpsOrigin;
            }
        }
    }

    public long SourceFrameNumber
    {
        get
        {
            lock (_lock)
            {
                return _latestSourceFrameNumber;
            }
        }
    }

    public TextureFrameNumberSource SourceFrameNumberSource
    {
        get
        {
            lock (_lock)
            {
                return _latestSourceFrameNumberSource;
            }
        }
    }

    /// <summary>
    /// Samples the frame that belongs to presentationTimestamp, a stopwatch timestamp. Returns true
    /// with frame details in info when a frame is selected; on any failure it zeroes colors and
    /// reports the reason through info. windowSize must be odd and positive, giving a square
    /// averaging window of that side.
    /// </summary>
    public bool ReadColorsAtTime(
        SamplePoint[] points,
        PixelColor[] colors,
        long presentationTimestamp,
        out TextureFrameInfo info,
        int windowSize = 1)
    {
        if (points.Length == 0)
        {
            info = TextureFrameInfo.Unavailable(TextureFrameStatus.Available);
            return true;
        }
        if (colors.Length < points.Length)
        {
            throw new ArgumentException("colors array must be at least as large as points array.");
        }
        ValidateWindowSize(windowSize);

        lock (_lock)
        {
            // The processing mode is checked first; a mode change since the last call discards
            // everything buffered before a frame is selected.
            ApplyModeTransitionNoLock(TextureShare.SnapshotMode());
            if (_destinationFps <= 0)
            {
                Array.Clear(colors, 0, colors.Length);
                info = TextureFrameInfo.Unavailable(TextureFrameStatus.PhaseLockDisabled);
                return false;
            }

            // Selection moves the read timeline forward, so each call with a later timestamp
            // advances the reader.
            BufferedFrame? selected = SelectFrameNoLock(presentationTimestamp, out TextureFrameStatus status, out info);
            if (selected is null)
            {
                Array.Clear(colors, 0, colors.Length);
                info = TextureFrameInfo.Unavailable(status);
                return false;
            }

            if (SampleColorsNoLock(selected, points, colors, windowSize))
            {
                return true;
            }

            // Sampling fails when the GPU receiver rejects the request or a CPU frame has no
            // buffer.
            Array.Clear(colors, 0, colors.Length);
            info = TextureFrameInfo.Unavailable(TextureFrameStatus.Unavailable);
            return false;
        }
    }

    /// <summary>
    /// Returns -1 for bad arguments (target size or destination), 0 when phase lock is off or no
    /// frame is ready, and 1 after copying a CPU frame; for GPU frames the GPU receiver's own
    /// result is returned. srcWidth and srcHeight report the selected frame's size.
    /// </summary>
    public int CopyFrameRgbaDownscaledAtTime(
        IntPtr destData,
        int destLength,
        out int srcWidth,
        out int srcHeight,
        int targetWidth,
        int targetHeight,
        long presentationTimestamp,
        out TextureFrameInfo info)
    {
        srcWidth = 0;
        srcHeight = 0;
        if (targetWidth <= 0 || targetHeight <= 0)
        {
            info = TextureFrameInfo.Unavailable(TextureFrameStatus.InvalidTargetSize);
            return -1;
        }
        // Computed in 64 bits so oversized targets are rejected rather than overflowing; a 640x360
        // target needs 921,600 bytes.
        long required = (long)targetWidth * targetHeight * 4L;
        if (required <= 0 || required > int.MaxValue)
        {
            info = TextureFrameInfo.Unavailable(TextureFrameStatus.InvalidTargetSize);
            return -1;
        }
        int requiredInt = (int)required;
        if (destData == IntPtr.Zero || destLength < requiredInt)
        {
            info = TextureFrameInfo.Unavailable(TextureFrameStatus.BufferTooSmall);
            return -1;
        }

        lock (_lock)
        {
            ApplyModeTransitionNoLock(TextureShare.SnapshotMode());
            if (_destinationFps <= 0)
            {
                info = TextureFrameInfo.Unavailable(TextureFrameStatus.PhaseLockDisabled);
                return 0;
            }

            BufferedFrame? selected = SelectFrameNoLock(presentationTimestamp, out TextureFrameStatus status, out info);
            if (selected is null)
            {
                info = TextureFrameInfo.Unavailable(status);
                return 0;
            }

            srcWidth = selected.Width;
            srcHeight = selected.Height;
            if (selected.IsGpu)
            {
                if (_gpuReceiver is null)
                {
                    info = TextureFrameInfo.Unavailable(TextureFrameStatus.Unavailable);
                    return 0;
                }
                // The GPU receiver downscales and writes straight into destData, overwriting the
                // source size outputs set above.
                return _gpuReceiver.CopyGpuPhaseFrameRgbaDownscaled(
                    selected.GpuFrame,
                    destData,
                    destLength,
                    out srcWidth,
                    out srcHeight,
                    targetWidth,
                    targetHeight);
            }

            // The scratch buffer only grows, so an earlier larger target keeps its allocation.
            if (_downscaleBuffer.Length < requiredInt)
            {
                _downscaleBuffer = new byte[requiredInt];
            }

            // Buffer is set here because non-GPU frames are only buffered from CPU captures.
            DownscaleNearestRgba(
                selected.Buffer!,
                selected.Width,
                selected.Height,
                _downscaleBuffer,
                targetWidth,
                targetHeight);
            // Only the target-sized prefix is copied, even when the scratch buffer is larger.
            Marshal.Copy(_downscaleBuffer, 0, destData, requiredInt);
            return 1;
        }
    }

    public IReadOnlyList<AvailableTextureServer> GetAvailableServers() => _receiver.GetAvailableServers();

    /// <summary>
    /// Stops the collector first so no capture runs while handlers are removed and the receiver
    /// stops, then clears frames, timing and published state under the lock. Start can be called
    /// again afterwards and creates a new collector thread, since StopCollector cleared the handle.
    /// </summary>
    public void Stop()
    {
        StopCollector();
        if (_collectOnFrameAvailableEvents)
        {
            _receiver.OnFrameAvailable -= HandleFrameAvailable;
        }
        _receiver.OnConnectionChanged -= HandleConnectionChanged;
        _receiver.Stop();

        lock (_lock)
        {
            ResetSelectionNoLock(clearFrames: true);
            ResetCollectorTimingNoLock();
            _senderWidth = 0;
            _senderHeight = 0;
            ResetLatestSourceFpsNoLock();
            _latestSourceFrameNumber = -1;
            _latestSourceFrameNumberSource = TextureFrameNumberSource.Unavailable;
        }
        _started = false;
    }

    /// <summary>
    /// Later calls do nothing. The wake event is disposed last; WakeCollector, WaitForWake and
    /// ConsumeWakeSignal swallow the resulting ObjectDisposedException from any late caller.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        Stop();
        _receiver.Dispose();
        _wakeSignal.Dispose();
    }

    /// <summary>
    /// Does nothing when a thread already exists. The thread is a background thread, so it does not
    /// keep the process alive.
    /// </summary>
    private void StartCollector()
    {
        if (_collectorThread is not null)
        {
            return;
        }

        _collectorRunning = true;
        _collectorThread = new Thread(CollectorLoop)
        {
            IsBackground = true,
            Name = "Spectra Phase-Locked Texture Collector",
        };
        _collectorThread.Start();
    }

    /// <summary>
    /// Clears the run flag and signals the event so a waiting loop notices at once. The exchange
    /// hands the thread to exactly one caller; the join waits at most one second and then returns,
    /// leaving the thread to finish on its own.
    /// </summary>
    private void StopCollector()
    {
        _collectorRunning = false;
        WakeCollector();
        Thread? thread = Interlocked.Exchange(ref _collectorThread, null);
        if (thread?.IsAlive == true)
        {
            thread.Join(TimeSpan.FromSeconds(1));
        }
    }

    /// <summary>
    /// Collector thread body. It idles while disconnected or unconfigured, captures on every wake
    /// in event mode, and otherwise polls on a timer whose next deadline comes from the CPU or GPU
    /// interval calculators. PreciseTiming thread resources are released on exit, exceptions
    /// included.
    /// </summary>
    private void CollectorLoop()
    {
        long nextTick = PreciseTiming.GetTimestamp();
        try
        {
            while (_collectorRunning)
            {
                // Polls every DisconnectedPollMs until connected and configured, and any wake cuts
                // the wait short; the deadline is then reset to now so no backlog of missed ticks
                // runs afterwards.
                if (!_receiver.IsConnected || !IsConfigured())
                {
                    WaitForWake(DisconnectedPollMs);
                    nextTick = PreciseTiming.GetTimestamp();
                    continue;
                }

                bool useGpuPhaseCapture = ShouldUseGpuPhaseCapture();
                bool useEventGuidedGpuPhaseCapture = ShouldUseEventGuidedGpuPhaseCapture();

                // Event mode: each frame-available notification, coalesced by the auto-reset
                // event, triggers one capture attempt. GPU phase capture is excluded and uses the
                // timed path below.
                if (_collectOnFrameAvailableEvents && !useGpuPhaseCapture)
                {
                    WaitForWake(Timeout.Infinite);
                    // StopCollector also sets the event, so the run flag is re-checked after every
                    // wake.
                    if (!_collectorRunning)
                    {
                        return;
                    }

                    // Connection and configuration may have changed during the wait, so both are
                    // checked again before capturing.
                    if (_receiver.IsConnected && IsConfigured() &&
                        TryReceiveSourceFrame(out SourceFrame sourceFrame))
                    {
                        HandleCollectedFrame(sourceFrame);
                    }
                    continue;
                }

                // Timed mode: sleep until the scheduled deadline only when it still lies in the
                // future.
                long timestamp = PreciseTiming.GetTimestamp();
                if (nextTick > timestamp)
                {
                    PreciseTiming.SleepUntil(nextTick, SpinTailMs);
                }

                if (!_collectorRunning)
                {
                    return;
                }

                if (_receiver.IsConnected && TryReceiveSourceFrame(out SourceFrame frame))
                {
                    HandleCollectedFrame(frame);
                }

                // GPU capture waits one period of the capture clock times the multiplier; CPU
                // polling waits half a source period adjusted by the phase offset.
                long delay = useGpuPhaseCapture
                    ? ConsumeNextGpuPhaseCaptureIntervalTicks()
                    : ConsumeNextCollectorIntervalTicks();
                timestamp = PreciseTiming.GetTimestamp();
                // Deadlines advance from the previous deadline to avoid drift; if capture overran,
                // the next deadline is taken from now so missed ticks are skipped rather than run
                // in a burst. With deadline 100, delay 8 and now 112, the next deadline is 120,
                // not 108.
                nextTick += delay;
                if (nextTick <= timestamp)
                {
                    nextTick = timestamp + delay;
                }

                if (useEventGuidedGpuPhaseCapture)
                {
                    // Native callbacks notify on every sender publish. At high device
                    // rates that is far faster than Spectra needs to refresh GPU phase
                    // slots, so clear the notification and let the PTP loop capture.
                    ConsumeWakeSignal();
                }
                else if (ConsumeWakeSignal())
                {
                    // A source frame-available event has already arrived. Do not wait
                    // an extra timer interval before capturing it.
                    nextTick = PreciseTiming.GetTimestamp();
                }
            }
        }
        finally
        {
            PreciseTiming.DisposeCurrentThreadResources();
        }
    }

    /// <summary>
    /// The processing mode is read fresh for each capture; GPU capture needs both GPU mode and a
    /// GPU-capable receiver, otherwise a CPU copy is taken.
    /// </summary>
    private bool TryReceiveSourceFrame(out SourceFrame sourceFrame)
    {
        sourceFrame = default;
        if (TextureShare.SnapshotMode() == TextureShareProcessingMode.Gpu && _gpuReceiver is not null)
        {
            return TryReceiveGpuSourceFrame(out sourceFrame);
        }
        return TryReceiveCpuSourceFrame(out sourceFrame);
    }

    /// <summary>
    /// Asks the GPU receiver for a phase frame with one slot more than the buffer depth. In
    /// event-guided mode the rate comes only from the frame's own cadence, marked as observed with
    /// no reported rate; otherwise rates come from the receiver, with its measured rate preferred
    /// for timing and its reported rate for reporting.
    /// </summary>
    private bool TryReceiveGpuSourceFrame(out SourceFrame sourceFrame)
    {
        sourceFrame = default;
        if (_gpuReceiver is null || !_gpuReceiver.TryCaptureGpuPhaseFrame(GetGpuPhaseSlotCount(), out GpuPhaseFrame gpuFrame))
        {
            return false;
        }

        UpdateSenderSize(gpuFrame.Width, gpuFrame.Height);
        double sourceFpsForTiming;
        double reportedSourceFps;
        double rawSourceFps;
        TextureSourceFpsOrigin sourceFpsOrigin;
        if (ShouldUseEventGuidedGpuPhaseCapture())
        {
            rawSourceFps = ClampSourceFps(gpuFrame.SourceFps);
            sourceFpsForTiming = SanitizeSourceFps(rawSourceFps);
            reportedSourceFps = 0.0;
            sourceFpsOrigin = TextureSourceFpsOrigin.ObservedCadence;
        }
        else
        {
            double frameRawSourceFps = ClampSourceFps(gpuFrame.SourceFps);
            double texturesReportedSourceFps = ClampSourceFps(_receiver.ReportedSourceFps);
            double bridgeReportedSourceFps = SanitizeSourceFps(texturesReportedSourceFps);
            TextureSourceFpsOrigin bridgeOrigin = _receiver.SourceFpsOrigin;
            double textureRawSourceFps = ClampSourceFps(_receiver.SourceFps);
            double textureSourceFpsForTiming = SanitizeSourceFps(textureRawSourceFps);
            // The reported rate falls back to the frame's cadence only when the receiver marks its
            // rate as reported but unverified; otherwise no reported rate is given.
            reportedSourceFps = bridgeReportedSourceFps > 0
                ? bridgeReportedSourceFps
                : bridgeOrigin == TextureSourceFpsOrigin.ReportedUnverified
                    ? SanitizeSourceFps(frameRawSourceFps)
                    : 0.0;
            // Timing prefers the receiver's measured rate, then the reported one; the raw rate
            // prefers measured, then reported, then the frame's own cadence.
            sourceFpsForTiming = textureSourceFpsForTiming > 0 ? textureSourceFpsForTiming : reportedSourceFps;
            rawSourceFps = textureRawSourceFps > 0
                ? textureRawSourceFps
                : texturesReportedSourceFps > 0 ? texturesReportedSourceFps : frameRawSourceFps;
            // Without a usable timing rate the origin drops to Unavailable.
            sourceFpsOrigin = sourceFpsForTiming > 0
                ? bridgeOrigin
                : TextureSourceFpsOrigin.Unavailable;
        }

        long nativeFrameNumber = gpuFrame.NativeSourceFrameNumber;
        // A native frame number is not trusted when the rate is only observed and nothing is
        // reported; the untrusted number is still passed on as the observed number so callback
        // counting can use it.
        long trustedNativeFrameNumber = IsUnreportedObservedSourceFps(
            isGpu: true,
            sourceFpsOrigin,
            reportedSourceFps)
            ? -1
            : nativeFrameNumber;
        sourceFrame = new SourceFrame(
            gpuFrame,
            trustedNativeFrameNumber,
            nativeFrameNumber,
            sourceFpsForTiming,
            rawSourceFps,
            reportedSourceFps,
            sourceFpsOrigin,
            gpuFrame.CapturedTimestamp,
            gpuFrame.ContentSignature,
            gpuFrame.HasContentSignature);
        return true;
    }

    /// <summary>
    /// Copies the sender texture as packed RGBA into a pooled, pinned buffer. The size comes from
    /// the last known sender size or a probe; when the copy reports a different size with result
    /// -1, the loop retries once at that size. Every path that yields no frame returns the rented
    /// buffer to the pool.
    /// </summary>
    private bool TryReceiveCpuSourceFrame(out SourceFrame sourceFrame)
    {
        sourceFrame = default;
        if (!TryGetKnownSenderSize(out int width, out int height) &&
            !TryProbeSenderSize(out width, out height))
        {
            return false;
        }

        for (int attempt = 0; attempt < 2; attempt++)
        {
            long packedRequired = (long)width * height * 4;
            // Sizes whose byte count overflows an int are rejected; 1920x1080 needs 8,294,400
            // bytes.
            if (packedRequired <= 0 || packedRequired > int.MaxValue)
            {
                return false;
            }

            int required = (int)packedRequired;
            byte[] buffer = RentFrameBuffer(required);
            // Pinned so the native copy can write through a raw pointer; the handle is freed in
            // finally whatever the result.
            GCHandle handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                int result = _receiver.CopyFrameRgba(handle.AddrOfPinnedObject(), buffer.Length, out int copiedWidth, out int copiedHeight);
                if (result == 1)
                {
                    if (copiedWidth <= 0 || copiedHeight <= 0)
                    {
                        ReturnFrameBuffer(buffer);
                        return false;
                    }
                    UpdateSenderSize(copiedWidth, copiedHeight);
                    double reportedSourceFps = ClampSourceFps(_receiver.ReportedSourceFps);
                    double bridgeSourceFps = SanitizeSourceFps(reportedSourceFps);
                    TextureSourceFpsOrigin sourceFpsOrigin = _receiver.SourceFpsOrigin;
                    double bridgeSourceFpsRaw = ClampSourceFps(_receiver.SourceFps);
                    // The reported rate drives timing when its origin is native telemetry and it
                    // snaps to a positive rate; otherwise the receiver's measured rate, snapped,
                    // is used.
                    double sourceFpsForTiming = sourceFpsOrigin == TextureSourceFpsOrigin.NativeTelemetry && bridgeSourceFps > 0
                        ? bridgeSourceFps
                        : SanitizeSourceFps(bridgeSourceFpsRaw);
                    double rawSourceFps = bridgeSourceFpsRaw > 0
                        ? bridgeSourceFpsRaw
                        : reportedSourceFps;
                    long nativeFrameNumber = _receiver.SourceFrameNumber;
                    // When the rate is only observed or unknown and nothing is reported, the
                    // native number is kept only as the observed callback number.
                    long trustedNativeFrameNumber = IsUnreportedObservedSourceFps(
                        isGpu: false,
                        sourceFpsOrigin,
                        bridgeSourceFps)
                        ? -1
                        : nativeFrameNumber;
                    long capturedTimestamp = PreciseTiming.GetTimestamp();
                    // The signature is computed only when no trusted native number exists; frames
                    // with one are numbered from it and carry no signature.
                    bool hasContentSignature = trustedNativeFrameNumber < 0;
                    ulong contentSignature = hasContentSignature
                        ? ComputeContentSignature(buffer, copiedWidth, copiedHeight)
                        : 0ul;
                    sourceFrame = new SourceFrame(
                        buffer,
                        copiedWidth,
                        copiedHeight,
                        trustedNativeFrameNumber,
                        nativeFrameNumber,
                        sourceFpsForTiming,
                        rawSourceFps,
                        bridgeSourceFps,
                        sourceFpsForTiming > 0 ? sourceFpsOrigin : TextureSourceFpsOrigin.Unavailable,
                        capturedTimestamp,
                        contentSignature,
                        hasContentSignature);
                    return true;
                }

                ReturnFrameBuffer(buffer);
                // A -1 result with a differing positive size means the sender changed size, so it
                // is recorded and the copy retried; any other failure ends the attempt.
                if (result == -1 && copiedWidth > 0 && copiedHeight > 0 &&
                    (copiedWidth != width || copiedHeight != height))
                {
                    width = copiedWidth;
                    height = copiedHeight;
                    UpdateSenderSize(width, height);
                    continue;
                }
                return false;
            }
            finally
            {
                handle.Free();
            }
        }

        return false;
    }

    /// <summary>
    /// Does all per-frame bookkeeping under the lock: it resolves a source rate and frame identity,
    /// updates timing and published state, then either appends the frame or releases it. Ownership
    /// of the frame's pixel buffer or GPU frame passes here, and every exit path either buffers or
    /// returns it.
    /// </summary>
    private void HandleCollectedFrame(SourceFrame sourceFrame)
    {
        lock (_lock)
        {
            ApplyModeTransitionNoLock(TextureShare.SnapshotMode());
            // Phase lock was switched off while this frame was being captured, so it is released
            // without buffering.
            if (_destinationFps <= 0)
            {
                ReturnSourceFrameNoLock(sourceFrame);
                return;
            }

            // If the recorded sender size differs from this frame, frames of the old size and the
            // numbering anchors are dropped.
            if ((_senderWidth > 0 && _senderWidth != sourceFrame.Width) ||
                (_senderHeight > 0 && _senderHeight != sourceFrame.Height))
            {
                ResetSelectionNoLock(clearFrames: true);
                ResetFrameNumberEstimatorNoLock();
            }

            // The prior timestamp is saved before it is replaced so the stall check compares
            // against the previous capture.
            long previousCollectedTimestamp = _previousCollectedTimestamp;
            _previousCollectedTimestamp = sourceFrame.CapturedTimestamp;
            if (ShouldResetCallbackOnlyCadenceAfterStall(sourceFrame, previousCollectedTimestamp))
            {
                ResetCallbackOnlyCadenceAfterStallNoLock(sourceFrame);
            }

            // GPU cadence is measured from signature changes before the rate is resolved, so this
            // frame's sample counts; CPU cadence is measured further down from frame numbers.
            if (sourceFrame.IsGpu)
            {
                UpdateObservedSourceFpsFromSignatureNoLock(sourceFrame);
            }

            // This first resolution feeds identity resolution; the rate is resolved again below
            // once the observed cadence may have changed.
            FpsIdentity sourceFpsIdentity = ResolveCollectedSourceFpsNoLock(sourceFrame);
            FrameIdentity frameIdentity = ResolveFrameIdentityNoLock(sourceFrame, sourceFpsIdentity);
            // Without an identity the frame cannot be placed on the timeline; published rate and
            // size are still refreshed and the frame is released.
            if (frameIdentity.Source == TextureFrameNumberSource.Unavailable)
            {
                UpdateLatestSourceFpsNoLock(sourceFpsIdentity);
                _latestSourceFrameNumber = -1;
                _latestSourceFrameNumberSource = TextureFrameNumberSource.Unavailable;
                _senderWidth = sourceFrame.Width;
                _senderHeight = sourceFrame.Height;
                ReturnSourceFrameNoLock(sourceFrame);
                return;
            }

            // The first frame after a reset counts as a delta of 1.
            long captureFrameDelta = _previousCollectedCaptureFrameNumber >= 0
                ? frameIdentity.CaptureFrameNumber - _previousCollectedCaptureFrameNumber
                : 1;
            // A frame number going backward resets the buffer and timing, seeds the collector rate
            // from the current cadence and re-resolves the identity against the fresh anchors,
            // then treats the frame as a delta of 1.
            if (captureFrameDelta < 0)
            {
                ResetSelectionNoLock(clearFrames: true);
                ResetCollectorTimingNoLock();
                double resetSourceFps = sourceFpsIdentity.CadenceFps > 0
                    ? sourceFpsIdentity.CadenceFps
                    : GetPhaseLockClockFpsNoLock();
                _collectorSourceFps = resetSourceFps;
                _sourceFrameTicks = SourceFpsToTicks(resetSourceFps);
                frameIdentity = ResolveFrameIdentityNoLock(sourceFrame, sourceFpsIdentity);
                if (frameIdentity.Source == TextureFrameNumberSource.Unavailable)
                {
                    UpdateLatestSourceFpsNoLock(sourceFpsIdentity);
                    _latestSourceFrameNumber = -1;
                    _latestSourceFrameNumberSource = TextureFrameNumberSource.Unavailable;
                    _senderWidth = sourceFrame.Width;
                    _senderHeight = sourceFrame.Height;
                    ReturnSourceFrameNoLock(sourceFrame);
                    return;
                }
                captureFrameDelta = 1;
            }
            // Only forward progress on CPU frames feeds the observed-rate window.
            if (captureFrameDelta > 0 && !sourceFrame.IsGpu)
            {
                UpdateObservedSourceFpsNoLock(sourceFrame, frameIdentity.CaptureFrameNumber);
            }

            // Resolve again so observed cadence can be included in the source FPS snap.
            sourceFpsIdentity = ResolveCollectedSourceFpsNoLock(sourceFrame);
            double effectiveSourceFps = sourceFpsIdentity.CadenceFps > 0
                ? sourceFpsIdentity.CadenceFps
                : GetPhaseLockClockFpsNoLock();
            // The collector rate and period are replaced only on first use or on a change above
            // 0.5 fps, which also clears the run of timing errors.
            if (_collectorSourceFps <= 0 || Math.Abs(_collectorSourceFps - effectiveSourceFps) > SourceFpsResetTolerance)
            {
                _collectorSourceFps = effectiveSourceFps;
                _sourceFrameTicks = SourceFpsToTicks(effectiveSourceFps);
                _consecutiveCollectorErrors = 0;
            }

            // A capture delta above 1 means source frames were skipped between polls, which
            // shortens the next polling interval; 0 or 1 clears any pending correction.
            AdjustCollectorTimingNoLock(GetCollectorTimingCaptureDeltaNoLock(
                captureFrameDelta,
                sourceFrame,
                frameIdentity));
            // Depth tracks the current rate ratio, for example 7 frames for 120 in and 30 out.
            _maxBufferFrames = CalculateBufferFrameCount(
                effectiveSourceFps,
                _destinationFps,
                _minBufferFrames);
            _previousCollectedCaptureFrameNumber = frameIdentity.CaptureFrameNumber;
            UpdateLatestSourceFpsNoLock(sourceFpsIdentity);
            _latestSourceFrameNumber = frameIdentity.FrameNumber;
            _latestSourceFrameNumberSource = frameIdentity.Source;
            _senderWidth = sourceFrame.Width;
            _senderHeight = sourceFrame.Height;

            // A zero delta or a match with the newest buffered frame means this texture is already
            // buffered, so it is released instead of added.
            if (captureFrameDelta == 0 || IsDuplicateFrameNoLock(frameIdentity))
            {
                ReturnSourceFrameNoLock(sourceFrame);
                return;
            }

            AddBufferedFrameNoLock(sourceFrame, frameIdentity, sourceFpsIdentity);
        }
    }

    /// <summary>
    /// Compares only against the newest buffered frame, by unique index or by capture number.
    /// </summary>
    private bool IsDuplicateFrameNoLock(FrameIdentity frameIdentity) =>
        _frames.Count > 0 &&
        (_frames[^1].UniqueFrameIndex == frameIdentity.UniqueFrameIndex ||
         _frames[^1].CaptureFrameNumber == frameIdentity.CaptureFrameNumber);

    /// <summary>
    /// Returns the capture delta the timing loop should react to; deltas of 0 and 1, and all deltas
    /// without an override, pass through unchanged.
    /// </summary>
    private long GetCollectorTimingCaptureDeltaNoLock(
        long captureDelta,
        SourceFrame sourceFrame,
        FrameIdentity frameIdentity)
    {
        if (captureDelta <= 1)
        {
            return captureDelta;
        }

        // With a caller-supplied source FPS, GPU completion events can outrun
        // the inferred sender cadence. Use those events only as timing hints:
        // a confirmed new texture verifies that we did not miss a source
        // publication, so resume at the fixed rate instead of retaining the old
        // minus-time offset. Phase identity below remains completions-driven.
        if (_phaseLockSourceFpsOverride > 0 &&
            sourceFrame.HasContentSignature &&
            frameIdentity.Source == TextureFrameNumberSource.ContentHashConfirmed)
        {
            return 1;
        }

        return captureDelta;
    }

    /// <summary>
    /// True only for callback-only frames when more than 1.5 seconds passed since the previous
    /// collection, so a 2 second gap triggers a reset; the first frame after a reset never does.
    /// </summary>
    private static bool ShouldResetCallbackOnlyCadenceAfterStall(
        SourceFrame sourceFrame,
        long previousCollectedTimestamp)
    {
        if (!IsUnreportedObservedSourceFps(sourceFrame) || previousCollectedTimestamp < 0)
        {
            return false;
        }

        double timestampGapSeconds = (double)(
            sourceFrame.CapturedTimestamp - previousCollectedTimestamp) / StopwatchFrequency;
        return timestampGapSeconds > ObservedSourceFpsWindowSeconds;
    }

    /// <summary>
    /// Restarts callback-based cadence after a stall: observed rates and the source-clock anchor
    /// are cleared, the measurement window and frame-number anchors are re-seeded at this frame,
    /// and the buffer is emptied. Setting the previous capture number one below this frame makes
    /// its capture delta exactly 1.
    /// </summary>
    private void ResetCallbackOnlyCadenceAfterStallNoLock(SourceFrame sourceFrame)
    {
        _observedSourceFps = 0;
        _observedRawSourceFps = 0;
        _observedWindowStartTimestamp = sourceFrame.CapturedTimestamp;
        _observedWindowStartSourceFrameNumber = sourceFrame.ObservedSourceFrameNumber;
        _sourceClockAnchorObservedFrameNumber = -1;
        _sourceClockAnchorSlot = -1;
        _sourceClockAnchorClockFps = 0;
        _sourceClockAnchorObservedFps = 0;
        _nextIntervalOffsetTicks = 0;
        _consecutiveCollectorErrors = 0;

        long observedFrameNumber = sourceFrame.ObservedSourceFrameNumber >= 0
            ? sourceFrame.ObservedSourceFrameNumber
            : 0;
        SetCallbackOnlyFrameNumberAnchorNoLock(
            sourceFrame.ObservedSourceFrameNumber,
            observedFrameNumber,
            GetPhaseLockClockFpsNoLock(),
            SanitizeSourceFps(sourceFrame.SourceFps));
        _previousCollectedCaptureFrameNumber = observedFrameNumber - 1;
        AnchorFrameNumberNoLock(
            observedFrameNumber,
            sourceFrame.CapturedTimestamp,
            GetPhaseLockClockFpsNoLock(),
            sourceFrame.ContentSignature,
            sourceFrame.HasContentSignature);
        ResetSelectionNoLock(clearFrames: true);
    }

    /// <summary>
    /// Chooses a frame number in priority order: a native sender number, a GPU content-signature
    /// sequence, callback counting for unreported rates, then content-hash timing. Each path moves
    /// the frame-number anchor so the next frame is numbered relative to this one; Unavailable is
    /// returned when no path applies.
    /// </summary>
    private FrameIdentity ResolveFrameIdentityNoLock(
        SourceFrame sourceFrame,
        FpsIdentity sourceFpsIdentity)
    {
        double frameSourceFps = GetFrameIdentitySourceFpsNoLock(sourceFrame, sourceFpsIdentity);
        bool useCallbackOnlyFrameNumber = IsUnreportedObservedSourceFps(sourceFrame);
        // A native number is accepted unless it repeats the previous capture number while the
        // content hash differs from the anchor's; that case falls through to the hash-based paths
        // below.
        if (sourceFrame.NativeSourceFrameNumber >= 0 &&
            (_previousCollectedCaptureFrameNumber < 0 ||
             sourceFrame.NativeSourceFrameNumber != _previousCollectedCaptureFrameNumber ||
             !_hasFrameNumberAnchorContentSignature ||
             sourceFrame.ContentSignature == _frameNumberAnchorContentSignature))
        {
            double cadenceSourceFps = GetCadenceSourceFpsNoLock(frameSourceFps);
            AnchorFrameNumberNoLock(
                sourceFrame.NativeSourceFrameNumber,
                sourceFrame.CapturedTimestamp,
                cadenceSourceFps,
                sourceFrame.ContentSignature,
                sourceFrame.HasContentSignature);
            return new FrameIdentity(sourceFrame.NativeSourceFrameNumber, TextureFrameNumberSource.NativeSource);
        }

        if (ShouldUseContentSignatureUniqueFrameIdentity(sourceFrame))
        {
            return ResolveContentSignatureUniqueFrameIdentityNoLock(sourceFrame, frameSourceFps);
        }

        if (useCallbackOnlyFrameNumber)
        {
            return ResolveUnreportedCpuObservedFrameIdentityNoLock(
                sourceFrame,
                frameSourceFps,
                sourceFpsIdentity.SourceFps);
        }

        // Every remaining path needs a content signature.
        if (!sourceFrame.HasContentSignature)
        {
            return FrameIdentity.Unavailable;
        }

        // The first hashed frame starts numbering at 0.
        if (_frameNumberAnchorFrameNumber < 0 || _frameNumberAnchorTimestamp < 0)
        {
            double sourceFps = GetCadenceSourceFpsNoLock(frameSourceFps);
            AnchorFrameNumberNoLock(0, sourceFrame.CapturedTimestamp, sourceFps, sourceFrame.ContentSignature, hasContentSignature: true);
            return new FrameIdentity(0, TextureFrameNumberSource.ContentHashConfirmed);
        }

        double activeSourceFps = GetCadenceSourceFpsNoLock(frameSourceFps);
        // After a rate change the anchor is re-based at the number the old rate predicts for now,
        // so numbering stays continuous across the change.
        if (ShouldReanchorForSourceFpsChangeNoLock(activeSourceFps))
        {
            long estimatedFrameNumber = EstimateFrameNumberFromAnchorNoLock(
                sourceFrame.CapturedTimestamp,
                _frameNumberAnchorSourceFps);
            AnchorFrameNumberNoLock(
                estimatedFrameNumber,
                sourceFrame.CapturedTimestamp,
                activeSourceFps,
                _frameNumberAnchorContentSignature,
                _hasFrameNumberAnchorContentSignature);
        }

        // New content is numbered by elapsed source periods since the anchor, at least 1: an
        // anchor at frame 10 and a frame 50 ms later at 60 fps gives 3 periods, so frame 13.
        if (!_hasFrameNumberAnchorContentSignature || sourceFrame.ContentSignature != _frameNumberAnchorContentSignature)
        {
            long advancedFrameNumber = activeSourceFps > 0
                ? ComputeElapsedFrameBins(_frameNumberAnchorTimestamp, sourceFrame.CapturedTimestamp, activeSourceFps)
                : 1;
            advancedFrameNumber = Math.Max(1, advancedFrameNumber);
            long nextFrameNumber = AddFrameDelta(_frameNumberAnchorFrameNumber, advancedFrameNumber);
            AnchorFrameNumberNoLock(nextFrameNumber, sourceFrame.CapturedTimestamp, activeSourceFps, sourceFrame.ContentSignature, hasContentSignature: true);
            return new FrameIdentity(nextFrameNumber, TextureFrameNumberSource.ContentHashConfirmed);
        }

        // Same content as the anchor: the number is estimated from elapsed time and the anchor is
        // left in place.
        if (activeSourceFps <= 0)
        {
            return FrameIdentity.Unavailable;
        }

        long estimate = EstimateFrameNumberFromAnchorNoLock(sourceFrame.CapturedTimestamp, activeSourceFps);
        return new FrameIdentity(estimate, TextureFrameNumberSource.CadenceEstimated);
    }

    /// <summary>
    /// GPU frames with a signature but no native number are numbered purely by signature changes.
    /// </summary>
    private bool ShouldUseContentSignatureUniqueFrameIdentity(SourceFrame sourceFrame) =>
        sourceFrame.IsGpu &&
        sourceFrame.NativeSourceFrameNumber < 0 &&
        sourceFrame.HasContentSignature;

    /// <summary>
    /// Each signature differing from the anchor's adds exactly one, and a match repeats the anchor
    /// number. Only the immediately preceding signature is compared, so the sequence A, A, B, A
    /// numbers as 0, 0, 1, 2. All three numbers in the identity are equal.
    /// </summary>
    private FrameIdentity ResolveContentSignatureUniqueFrameIdentityNoLock(
        SourceFrame sourceFrame,
        double frameSourceFps)
    {
        double cadenceSourceFps = GetCadenceSourceFpsNoLock(frameSourceFps);
        if (_frameNumberAnchorFrameNumber < 0 || !_hasFrameNumberAnchorContentSignature)
        {
            AnchorFrameNumberNoLock(
                0,
                sourceFrame.CapturedTimestamp,
                cadenceSourceFps,
                sourceFrame.ContentSignature,
                hasContentSignature: true);
            return new FrameIdentity(
                0,
                captureFrameNumber: 0,
                uniqueFrameIndex: 0,
                TextureFrameNumberSource.ContentHashConfirmed);
        }

        if (sourceFrame.ContentSignature == _frameNumberAnchorContentSignature)
        {
            return new FrameIdentity(
                _frameNumberAnchorFrameNumber,
                captureFrameNumber: _frameNumberAnchorFrameNumber,
                uniqueFrameIndex: _frameNumberAnchorFrameNumber,
                TextureFrameNumberSource.ContentHashConfirmed);
        }

        long nextFrameNumber = AddFrameDelta(_frameNumberAnchorFrameNumber, 1);
        AnchorFrameNumberNoLock(
            nextFrameNumber,
            sourceFrame.CapturedTimestamp,
            cadenceSourceFps,
            sourceFrame.ContentSignature,
            hasContentSignature: true);
        return new FrameIdentity(
            nextFrameNumber,
            captureFrameNumber: nextFrameNumber,
            uniqueFrameIndex: nextFrameNumber,
            TextureFrameNumberSource.ContentHashConfirmed);
    }

    /// <summary>
    /// Numbers frames whose rate is only observed, using the receiver's raw frame number as the
    /// observed callback count; without that count no identity can be formed.
    /// </summary>
    private FrameIdentity ResolveUnreportedCpuObservedFrameIdentityNoLock(
        SourceFrame sourceFrame,
        double frameSourceFps,
        double observedContentFps)
    {
        if (sourceFrame.ObservedSourceFrameNumber < 0)
        {
            return FrameIdentity.Unavailable;
        }

        double cadenceSourceFps = GetCadenceSourceFpsNoLock(frameSourceFps);
        if (sourceFrame.HasContentSignature)
        {
            return ResolveUnreportedObservedContentFrameIdentityNoLock(
                sourceFrame,
                cadenceSourceFps,
                observedContentFps);
        }

        // Without a signature the number comes from callback counting, is marked
        // cadence-estimated, and keeps the observed number as its capture number.
        long observedFrameNumber = ResolveCallbackOnlyObservedFrameNumberNoLock(sourceFrame, cadenceSourceFps);
        AnchorFrameNumberNoLock(
            observedFrameNumber,
            sourceFrame.CapturedTimestamp,
            cadenceSourceFps,
            sourceFrame.ContentSignature,
            sourceFrame.HasContentSignature);
        return new FrameIdentity(
            observedFrameNumber,
            captureFrameNumber: sourceFrame.ObservedSourceFrameNumber,
            TextureFrameNumberSource.CadenceEstimated);
    }

    /// <summary>
    /// Signature-aware callback numbering. An override clock takes precedence; a repeat of the
    /// anchor signature keeps the anchor number and reuses the previous capture number, so
    /// HandleCollectedFrame sees a capture delta of 0 and drops it as a repeat. New content is
    /// numbered by callback counting, the very first frame from its own observed number.
    /// </summary>
    private FrameIdentity ResolveUnreportedObservedContentFrameIdentityNoLock(
        SourceFrame sourceFrame,
        double cadenceSourceFps,
        double observedContentFps)
    {
        double measuredSourceFps = SanitizeSourceFps(sourceFrame.SourceFps);
        if (TryResolvePhaseLockOverrideContentFrameIdentityNoLock(
            sourceFrame,
            cadenceSourceFps,
            observedContentFps,
            out FrameIdentity overrideIdentity))
        {
            return overrideIdentity;
        }

        if (_frameNumberAnchorFrameNumber >= 0 &&
            _hasFrameNumberAnchorContentSignature &&
            sourceFrame.ContentSignature == _frameNumberAnchorContentSignature)
        {
            AnchorFrameNumberNoLock(
                _frameNumberAnchorFrameNumber,
                sourceFrame.CapturedTimestamp,
                cadenceSourceFps,
                sourceFrame.ContentSignature,
                hasContentSignature: true);
            return new FrameIdentity(
                _frameNumberAnchorFrameNumber,
                captureFrameNumber: _previousCollectedCaptureFrameNumber >= 0
                    ? _previousCollectedCaptureFrameNumber
                    : sourceFrame.ObservedSourceFrameNumber,
                TextureFrameNumberSource.ContentHashConfirmed);
        }

        long resolvedFrameNumber;
        if (_frameNumberAnchorFrameNumber < 0)
        {
            resolvedFrameNumber = sourceFrame.ObservedSourceFrameNumber;
            SetCallbackOnlyFrameNumberAnchorNoLock(
                sourceFrame.ObservedSourceFrameNumber,
                resolvedFrameNumber,
                cadenceSourceFps,
                measuredSourceFps);
        }
        else
        {
            resolvedFrameNumber = ResolveCallbackOnlyObservedFrameNumberNoLock(sourceFrame, cadenceSourceFps);
        }

        AnchorFrameNumberNoLock(
            resolvedFrameNumber,
            sourceFrame.CapturedTimestamp,
            cadenceSourceFps,
            sourceFrame.ContentSignature,
            hasContentSignature: true);
        return new FrameIdentity(
            resolvedFrameNumber,
            captureFrameNumber: sourceFrame.ObservedSourceFrameNumber,
            TextureFrameNumberSource.ContentHashConfirmed);
    }

    /// <summary>
    /// With an override rate, maps new content onto slots of the override clock. Returns false when
    /// there is no override, no cadence rate, no signature or no observed number, leaving callback
    /// counting to the caller.
    /// </summary>
    private bool TryResolvePhaseLockOverrideContentFrameIdentityNoLock(
        SourceFrame sourceFrame,
        double cadenceSourceFps,
        double observedContentFps,
        out FrameIdentity frameIdentity)
    {
        frameIdentity = FrameIdentity.Unavailable;
        if (_phaseLockSourceFpsOverride <= 0 ||
            cadenceSourceFps <= 0 ||
            !sourceFrame.HasContentSignature ||
            sourceFrame.ObservedSourceFrameNumber < 0)
        {
            return false;
        }

        if (_frameNumberAnchorFrameNumber >= 0 &&
            _hasFrameNumberAnchorContentSignature &&
            sourceFrame.ContentSignature == _frameNumberAnchorContentSignature)
        {
            frameIdentity = new FrameIdentity(
                _frameNumberAnchorFrameNumber,
                captureFrameNumber: _previousCollectedCaptureFrameNumber >= 0
                    ? _previousCollectedCaptureFrameNumber
                    : sourceFrame.ObservedSourceFrameNumber,
                TextureFrameNumberSource.ContentHashConfirmed);
            return true;
        }

        long sourceClockSlot = ResolveSourceClockSlotNoLock(
            sourceFrame.ObservedSourceFrameNumber,
            cadenceSourceFps,
            observedContentFps);
        AnchorFrameNumberNoLock(
            sourceClockSlot,
            sourceFrame.CapturedTimestamp,
            cadenceSourceFps,
            sourceFrame.ContentSignature,
            hasContentSignature: true);
        frameIdentity = new FrameIdentity(
            sourceClockSlot,
            captureFrameNumber: sourceFrame.ObservedSourceFrameNumber,
            TextureFrameNumberSource.ContentHashConfirmed);
        return true;
    }

    /// <summary>
    /// Turns an observed callback number into a slot on the source clock by scaling its distance
    /// from the source-clock anchor by clock rate over observed rate; the anchor resets on first
    /// use, a backward step or a rate change. With an anchor observed 100 at slot 40, a 24 fps
    /// clock and 60 fps observed, observed 110 maps to 40 + 4 = 44. When a frame-number anchor
    /// exists, the result is kept above it.
    /// </summary>
    private long ResolveSourceClockSlotNoLock(
        long observedFrameNumber,
        double sourceClockFps,
        double observedContentFps)
    {
        if (observedFrameNumber < 0)
        {
            return -1;
        }

        double observedFps = ResolveSourceClockObservedFpsNoLock(observedContentFps, sourceClockFps);
        if (ShouldResetSourceClockAnchorNoLock(observedFrameNumber, sourceClockFps, observedFps))
        {
            long transitionSlot = EstimateSourceClockSlotFromCurrentAnchorNoLock(
                observedFrameNumber,
                sourceClockFps,
                observedFps);
            SetSourceClockAnchorNoLock(observedFrameNumber, transitionSlot, sourceClockFps, observedFps);
        }

        long resolvedSlot = EstimateSourceClockSlotFromCurrentAnchorNoLock(
            observedFrameNumber,
            sourceClockFps,
            observedFps);
        if (_frameNumberAnchorFrameNumber >= 0 && resolvedSlot <= _frameNumberAnchorFrameNumber)
        {
            return AddFrameDelta(_frameNumberAnchorFrameNumber, 1);
        }
        return resolvedSlot;
    }

    /// <summary>
    /// Observed callback rate: the supplied content rate if it snaps to a positive value, else the
    /// tracked observed rate, else the clock rate itself, which makes the scale 1.
    /// </summary>
    private double ResolveSourceClockObservedFpsNoLock(double observedContentFps, double sourceClockFps)
    {
        double observedFps = SanitizeSourceFps(observedContentFps);
        if (observedFps > 0)
        {
            return observedFps;
        }

        if (_observedSourceFps > 0)
        {
            return SanitizeSourceFps(_observedSourceFps);
        }

        return sourceClockFps;
    }

    /// <summary>
    /// Re-anchor when there is no anchor, the observed number moved backward, or either rate
    /// changed beyond tolerance.
    /// </summary>
    private bool ShouldResetSourceClockAnchorNoLock(
        long observedFrameNumber,
        double sourceClockFps,
        double observedContentFps)
    {
        if (_sourceClockAnchorObservedFrameNumber < 0 ||
            _sourceClockAnchorSlot < 0 ||
            observedFrameNumber < _sourceClockAnchorObservedFrameNumber)
        {
            return true;
        }

        return HasSourceClockScaleChangedNoLock(sourceClockFps, observedContentFps);
    }

    /// <summary>
    /// Both rates must stay within the larger of 0.5 fps and 6% of the anchored values, 1.44 fps at
    /// 24; a missing anchored rate counts as a change.
    /// </summary>
    private bool HasSourceClockScaleChangedNoLock(double sourceClockFps, double observedContentFps)
    {
        if (_sourceClockAnchorClockFps <= 0 || _sourceClockAnchorObservedFps <= 0)
        {
            return true;
        }

        double clockTolerance = Math.Max(
            SourceFpsResetTolerance,
            _sourceClockAnchorClockFps * CommonFpsSnapToleranceFraction);
        if (Math.Abs(sourceClockFps - _sourceClockAnchorClockFps) > clockTolerance)
        {
            return true;
        }

        double observedTolerance = Math.Max(
            SourceFpsResetTolerance,
            _sourceClockAnchorObservedFps * CommonFpsSnapToleranceFraction);
        return Math.Abs(observedContentFps - _sourceClockAnchorObservedFps) > observedTolerance;
    }

    /// <summary>
    /// With no anchor the observed number itself becomes the slot; a backward step yields one past
    /// the frame-number anchor, or the observed number when no anchor exists.
    /// </summary>
    private long EstimateSourceClockSlotFromCurrentAnchorNoLock(
        long observedFrameNumber,
        double sourceClockFps,
        double observedContentFps)
    {
        if (_sourceClockAnchorObservedFrameNumber < 0 || _sourceClockAnchorSlot < 0)
        {
            return observedFrameNumber;
        }

        long observedDelta = observedFrameNumber - _sourceClockAnchorObservedFrameNumber;
        if (observedDelta < 0)
        {
            if (_frameNumberAnchorFrameNumber < 0)
            {
                return observedFrameNumber;
            }
            return AddFrameDelta(_frameNumberAnchorFrameNumber, 1);
        }

        long sourceClockDelta = ScaleObservedFrameDelta(observedDelta, sourceClockFps, observedContentFps);
        return AddFrameDelta(_sourceClockAnchorSlot, sourceClockDelta);
    }

    private void SetSourceClockAnchorNoLock(
        long observedFrameNumber,
        long sourceClockSlot,
        double sourceClockFps,
        double observedContentFps)
    {
        _sourceClockAnchorObservedFrameNumber = observedFrameNumber;
        _sourceClockAnchorSlot = sourceClockSlot;
        _sourceClockAnchorClockFps = sourceClockFps > 0 ? sourceClockFps : 0;
        _sourceClockAnchorObservedFps = observedContentFps > 0 ? observedContentFps : 0;
    }

    /// <summary>
    /// Scales a forward delta by clock over observed rate, rounding halves away from zero: 5
    /// callbacks at 60 on a 24 clock give 2, and 3 give 1.2, so 1. Non-positive deltas give 0,
    /// unknown rates leave the delta unscaled and huge results saturate.
    /// </summary>
    private static long ScaleObservedFrameDelta(
        long observedDelta,
        double sourceClockFps,
        double observedContentFps)
    {
        if (observedDelta <= 0)
        {
            return 0;
        }

        if (sourceClockFps <= 0 || observedContentFps <= 0)
        {
            return observedDelta;
        }

        double scaled = Math.Round(
            observedDelta * sourceClockFps / observedContentFps,
            MidpointRounding.AwayFromZero);
        if (scaled <= 0)
        {
            return 0;
        }
        return scaled >= long.MaxValue
            ? long.MaxValue
            : (long)scaled;
    }

    /// <summary>
    /// Maps callback numbers to frame numbers when callbacks arrive faster than the cadence rate,
    /// scaling the distance from the callback anchor by cadence over measured rate; at or below
    /// cadence plus 0.5 the observed number is used unchanged. With cadence 60, measured 120 and an
    /// anchor of observed 200 at frame 150, observed 210 gives 150 + 5 = 155.
    /// </summary>
    private long ResolveCallbackOnlyObservedFrameNumberNoLock(
        SourceFrame sourceFrame,
        double cadenceSourceFps)
    {
        long observedFrameNumber = sourceFrame.ObservedSourceFrameNumber;
        double measuredSourceFps = SanitizeSourceFps(sourceFrame.SourceFps);
        if (cadenceSourceFps <= 0 ||
            measuredSourceFps <= 0 ||
            measuredSourceFps <= cadenceSourceFps + SourceFpsResetTolerance)
        {
            SetCallbackOnlyFrameNumberAnchorNoLock(
                observedFrameNumber,
                observedFrameNumber,
                cadenceSourceFps,
                measuredSourceFps);
            return observedFrameNumber;
        }

        // On first use or a scale change, numbering continues from the previous capture number so
        // it does not jump when the ratio changes.
        if (_callbackOnlyFrameNumberAnchorObservedSourceFrameNumber < 0 ||
            _callbackOnlyFrameNumberAnchorFrameNumber < 0 ||
            HasCallbackOnlyFrameNumberScaleChanged(cadenceSourceFps, measuredSourceFps))
        {
            long transitionFrameNumber = _previousCollectedCaptureFrameNumber >= 0
                ? _previousCollectedCaptureFrameNumber
                : observedFrameNumber;
            SetCallbackOnlyFrameNumberAnchorNoLock(
                observedFrameNumber,
                transitionFrameNumber,
                cadenceSourceFps,
                measuredSourceFps);
            return transitionFrameNumber;
        }

        long observedDelta = observedFrameNumber - _callbackOnlyFrameNumberAnchorObservedSourceFrameNumber;
        // A backward step falls back to the raw observed number.
        if (observedDelta < 0)
        {
            return observedFrameNumber;
        }

        double scaledDelta = Math.Round(
            observedDelta * cadenceSourceFps / _callbackOnlyFrameNumberAnchorMeasuredSourceFps,
            MidpointRounding.AwayFromZero);
        // A delta that rounds to zero, such as 1 callback at 150 against a 60 cadence (0.4),
        // repeats the anchor frame number.
        if (scaledDelta <= 0)
        {
            return _callbackOnlyFrameNumberAnchorFrameNumber;
        }

        long scaledDeltaValue = scaledDelta >= long.MaxValue ? long.MaxValue : (long)scaledDelta;
        return AddFrameDelta(_callbackOnlyFrameNumberAnchorFrameNumber, scaledDeltaValue);
    }

    /// <summary>
    /// Same tolerance test as the source-clock anchor, the larger of 0.5 fps and 6%, applied to the
    /// cadence and measured rates.
    /// </summary>
    private bool HasCallbackOnlyFrameNumberScaleChanged(double cadenceSourceFps, double measuredSourceFps)
    {
        if (_callbackOnlyFrameNumberAnchorSourceFps <= 0 ||
            _callbackOnlyFrameNumberAnchorMeasuredSourceFps <= 0)
        {
            return true;
        }

        double cadenceTolerance = Math.Max(
            SourceFpsResetTolerance,
            _callbackOnlyFrameNumberAnchorSourceFps * CommonFpsSnapToleranceFraction);
        if (Math.Abs(cadenceSourceFps - _callbackOnlyFrameNumberAnchorSourceFps) > cadenceTolerance)
        {
            return true;
        }

        double measuredTolerance = Math.Max(
            SourceFpsResetTolerance,
            _callbackOnlyFrameNumberAnchorMeasuredSourceFps * CommonFpsSnapToleranceFraction);
        return Math.Abs(measuredSourceFps - _callbackOnlyFrameNumberAnchorMeasuredSourceFps) > measuredTolerance;
    }

    /// <summary>
    /// Non-positive rates are stored as 0, which the scale check treats as a change on the next
    /// frame.
    /// </summary>
    private void SetCallbackOnlyFrameNumberAnchorNoLock(
        long observedFrameNumber,
        long frameNumber,
        double cadenceSourceFps,
        double measuredSourceFps)
    {
        _callbackOnlyFrameNumberAnchorObservedSourceFrameNumber = observedFrameNumber;
        _callbackOnlyFrameNumberAnchorFrameNumber = frameNumber;
        _callbackOnlyFrameNumberAnchorSourceFps = cadenceSourceFps > 0 ? cadenceSourceFps : 0;
        _callbackOnlyFrameNumberAnchorMeasuredSourceFps = measuredSourceFps > 0
            ? measuredSourceFps
            : 0;
    }

    /// <summary>
    /// Callback-only frames number against the resolved cadence rate; all others use the rate
    /// captured with the frame.
    /// </summary>
    private static double GetFrameIdentitySourceFpsNoLock(
        SourceFrame sourceFrame,
        FpsIdentity sourceFpsIdentity)
    {
        return IsUnreportedObservedSourceFps(sourceFrame)
            ? sourceFpsIdentity.CadenceFps
            : sourceFrame.SourceFps;
    }

    /// <summary>
    /// Rate for converting elapsed time into frame numbers: override, then the frame's rate, then
    /// the observed rate, then the anchor's rate; 0 when none is known.
    /// </summary>
    private double GetCadenceSourceFpsNoLock(double frameSourceFps)
    {
        if (_phaseLockSourceFpsOverride > 0)
        {
            return _phaseLockSourceFpsOverride;
        }
        if (frameSourceFps > 0)
        {
            return frameSourceFps;
        }
        if (_observedSourceFps > 0)
        {
            return _observedSourceFps;
        }
        if (_frameNumberAnchorSourceFps > 0)
        {
            return _frameNumberAnchorSourceFps;
        }
        return 0;
    }

    /// <summary>
    /// Re-anchor only when both rates are known and differ by more than 0.5 fps.
    /// </summary>
    private bool ShouldReanchorForSourceFpsChangeNoLock(double sourceFps)
    {
        if (sourceFps <= 0 || _frameNumberAnchorSourceFps <= 0)
        {
            return false;
        }
        return Math.Abs(_frameNumberAnchorSourceFps - sourceFps) > SourceFpsResetTolerance;
    }

    /// <summary>
    /// Anchor number plus elapsed source periods; -1 without an anchor, and the anchor number
    /// itself when the rate is unknown.
    /// </summary>
    private long EstimateFrameNumberFromAnchorNoLock(long timestamp, double sourceFps)
    {
        if (_frameNumberAnchorFrameNumber < 0)
        {
            return -1;
        }
        if (sourceFps <= 0)
        {
            return _frameNumberAnchorFrameNumber;
        }

        long bins = ComputeElapsedFrameBins(_frameNumberAnchorTimestamp, timestamp, sourceFps);
        return AddFrameDelta(_frameNumberAnchorFrameNumber, bins);
    }

    /// <summary>
    /// Non-positive rates are stored as 0 so later checks treat the anchor rate as unknown.
    /// </summary>
    private void AnchorFrameNumberNoLock(
        long frameNumber,
        long timestamp,
        double sourceFps,
        ulong contentSignature,
        bool hasContentSignature)
    {
        _frameNumberAnchorFrameNumber = frameNumber;
        _frameNumberAnchorTimestamp = timestamp;
        _frameNumberAnchorSourceFps = sourceFps > 0 ? sourceFps : 0;
        _frameNumberAnchorContentSignature = contentSignature;
        _hasFrameNumberAnchorContentSignature = hasContentSignature;
    }

    /// <summary>
    /// Clears all three anchors (frame number, source clock, callback-only), so the next frame
    /// starts numbering afresh.
    /// </summary>
    private void ResetFrameNumberEstimatorNoLock()
    {
        _frameNumberAnchorFrameNumber = -1;
        _frameNumberAnchorTimestamp = -1;
        _frameNumberAnchorSourceFps = 0;
        _frameNumberAnchorContentSignature = 0;
        _hasFrameNumberAnchorContentSignature = false;
        _sourceClockAnchorObservedFrameNumber = -1;
        _sourceClockAnchorSlot = -1;
        _sourceClockAnchorClockFps = 0;
        _sourceClockAnchorObservedFps = 0;
        _callbackOnlyFrameNumberAnchorObservedSourceFrameNumber = -1;
        _callbackOnlyFrameNumberAnchorFrameNumber = -1;
        _callbackOnlyFrameNumberAnchorSourceFps = 0;
        _callbackOnlyFrameNumberAnchorMeasuredSourceFps = 0;
    }

    private void ResetLatestSourceFpsNoLock()
    {
        _latestSourceFps = 0;
        _latestReportedSourceFps = 0;
        _latestSourceFpsOrigin = TextureSourceFpsOrigin.Unavailable;
    }

    /// <summary>
    /// Appends the frame and trims the oldest ones beyond the buffer depth; the buffer takes
    /// ownership of the frame's pixel buffer or GPU frame.
    /// </summary>
    private void AddBufferedFrameNoLock(
        SourceFrame sourceFrame,
        FrameIdentity frameIdentity,
        FpsIdentity sourceFpsIdentity)
    {
        _frames.Add(new BufferedFrame(
            sourceFrame.Buffer,
            sourceFrame.GpuFrame,
            sourceFrame.IsGpu,
            sourceFrame.Width,
            sourceFrame.Height,
            frameIdentity.FrameNumber,
            frameIdentity.UniqueFrameIndex,
            frameIdentity.CaptureFrameNumber,
            frameIdentity.Source,
            sourceFpsIdentity.SourceFps,
            sourceFpsIdentity.RawSourceFps,
            sourceFrame.ReportedSourceFps,
            sourceFpsIdentity.Origin,
            sourceFrame.CapturedTimestamp));
        TrimFramesForCapacityNoLock(reserveOne: false);
    }

    /// <summary>
    /// Picks the frame for a presentation time. The first call after a reset starts the timeline at
    /// a lagged frame as destination slot 0; later calls convert the time to a slot and the slot to
    /// a source index. Status is NotConnected without a sender and Buffering whenever no frame can
    /// be chosen yet.
    /// </summary>
    private BufferedFrame? SelectFrameNoLock(
        long presentationTimestamp,
        out TextureFrameStatus status,
        out TextureFrameInfo info)
    {
        info = TextureFrameInfo.Unavailable(TextureFrameStatus.Unavailable);
        if (!_receiver.IsConnected)
        {
            status = TextureFrameStatus.NotConnected;
            return null;
        }
        if (_frames.Count == 0)
        {
            status = TextureFrameStatus.Buffering;
            return null;
        }

        // Starting needs enough frames to sit the selection lag behind the newest; until then
        // reads report Buffering.
        if (_readStartTimestamp < 0)
        {
            BufferedFrame? initial = SelectLaggedBufferedFrameNoLock();
            if (initial is null)
            {
                status = TextureFrameStatus.Buffering;
                return null;
            }

            InitializeReadTimelineNoLock(initial, presentationTimestamp);
            status = TextureFrameStatus.Available;
            info = CreateSelectedInfo(initial, destinationIndex: 0);
            return initial;
        }

        // A real change in the clock or input rate refreshes the stored selector rates, which
        // rescales later slot-to-frame offsets from the existing timeline origin.
        if (HasSelectorSourceFpsChangedNoLock())
        {
            _selectorSourceFps = GetPhaseLockClockFpsNoLock();
            _selectorInputFps = GetSelectorInputFpsNoLock();
        }

        long requestedDestinationIndex = GetDestinationIndexNoLock(presentationTimestamp);
        BufferedFrame? selected = SelectFrameForDestinationNoLock(requestedDestinationIndex, out long destinationIndex);
        if (selected is null)
        {
            status = TextureFrameStatus.Buffering;
            return null;
        }

        status = TextureFrameStatus.Available;
        info = CreateSelectedInfo(selected, destinationIndex);
        MarkSelectedNoLock(selected, destinationIndex, info.SourceFrameNumber, presentationTimestamp);
        return selected;
    }

    /// <summary>
    /// Starts the timeline with this frame as slot 0 at presentationTimestamp; a source number
    /// override lets a restarted timeline keep counting from where the previous one stopped.
    /// </summary>
    private void InitializeReadTimelineNoLock(BufferedFrame frame, long presentationTimestamp, long sourceFrameNumberOverride = -1)
    {
        _readStartTimestamp = presentationTimestamp;
        _readStartSourceFrameNumber = sourceFrameNumberOverride >= 0
            ? sourceFrameNumberOverride
            : frame.SourceFrameNumber;
        _readStartUniqueFrameIndex = frame.UniqueFrameIndex;
        _selectorSourceFps = GetPhaseLockClockFpsNoLock();
        _selectorInputFps = GetSelectorInputFpsNoLock();
        _lastSelectedDestinationIndex = -1;
        MarkSelectedNoLock(frame, destinationIndex: 0, _readStartSourceFrameNumber, presentationTimestamp);
    }

    /// <summary>
    /// Reports a change when the clock rate moves by more than the larger of 0.5 and 5%, or the
    /// input rate by more than the larger of 0.5 and 6%, of the stored values, 3 and 3.6 fps at 60.
    /// Before the selector rates are set it never reports a change.
    /// </summary>
    private bool HasSelectorSourceFpsChangedNoLock()
    {
        if (_selectorSourceFps <= 0 || _selectorInputFps <= 0)
        {
            return false;
        }

        double phaseLockClockFps = GetPhaseLockClockFpsNoLock();
        double outputTolerance = Math.Max(SourceFpsResetTolerance, _selectorSourceFps * 0.05);
        if (Math.Abs(_selectorSourceFps - phaseLockClockFps) > outputTolerance)
        {
            return true;
        }

        double inputFps = GetSelectorInputFpsNoLock();
        double inputTolerance = Math.Max(
            SourceFpsResetTolerance,
            _selectorInputFps * CommonFpsSnapToleranceFraction);
        return Math.Abs(_selectorInputFps - inputFps) > inputTolerance;
    }

    /// <summary>
    /// Maps a time to the nearest destination slot since the timeline start, then keeps it
    /// monotonic and limits how far it may run ahead of the last selection.
    /// </summary>
    private long GetDestinationIndexNoLock(long presentationTimestamp)
    {
        if (_destinationFrameTicks <= 0 || presentationTimestamp <= _readStartTimestamp)
        {
            return 0;
        }

        // Adding 0.5 before flooring rounds to the nearest slot, so 2.6 periods after the start is
        // slot 3.
        double rawIndex = Math.Floor(
            (presentationTimestamp - _readStartTimestamp) / (double)_destinationFrameTicks + 0.5);
        if (rawIndex <= 0)
        {
            return 0;
        }
        long index = rawIndex >= long.MaxValue ? long.MaxValue : (long)rawIndex;
        if (_lastSelectedDestinationIndex < 0)
        {
            // A fresh timing epoch may preserve continuous destination slots.
            // The first reader query establishes the epoch at slot 0.
            return index;
        }
        // Slots never move backward; an earlier or equal time repeats the last slot.
        if (index <= _lastSelectedDestinationIndex)
        {
            return _lastSelectedDestinationIndex;
        }

        long allowedAdvance = GetAllowedDestinationAdvanceSinceLastSelectionNoLock(presentationTimestamp);
        if (allowedAdvance <= 0)
        {
            // A slow C# caller should sample the texture it sees once. The C
            // bridge may advance to the next texture while the caller is busy,
            // but synthesizing a paced read at every missed destination slot
            // would then move backward through the held texture window.
            return _lastSelectedDestinationIndex;
        }

        // With a last slot of 10, a requested slot of 14 and one period elapsed since that read,
        // slot 11 is returned.
        long requestedDelta = index - _lastSelectedDestinationIndex;
        return _lastSelectedDestinationIndex + Math.Min(requestedDelta, allowedAdvance);
    }

    /// <summary>
    /// Destination periods since the last selection, rounded to nearest; 0 for less than half a
    /// period, and unlimited before any selection or without a destination period.
    /// </summary>
    private long GetAllowedDestinationAdvanceSinceLastSelectionNoLock(long presentationTimestamp)
    {
        if (_lastSelectedPresentationTimestamp < 0 || _destinationFrameTicks <= 0)
        {
            return long.MaxValue;
        }

        long elapsed = presentationTimestamp - _lastSelectedPresentationTimestamp;
        if (elapsed <= 0)
        {
            return 0;
        }

        double rawBins = Math.Floor(elapsed / (double)_destinationFrameTicks + 0.5);
        if (rawBins <= 0)
        {
            return 0;
        }
        return rawBins >= long.MaxValue ? long.MaxValue : Math.Max(1, (long)rawBins);
    }

    private long GetRequestedSourceFrameNumberNoLock(long destinationIndex)
    {
        if (destinationIndex <= 0)
        {
            return _readStartSourceFrameNumber;
        }

        double ratio = GetSelectorSourceToDestinationRatioNoLock();
        long sourceDelta = (long)Math.Floor(destinationIndex * ratio + 0.0000001);
        return _readStartSourceFrameNumber + sourceDelta;
    }

    /// <summary>
    /// Unique index at slot 0 plus the cadence offset for the slot; with 60 fps input and a 30 fps
    /// destination, slot 5 lands 10 frames past the start.
    /// </summary>
    private long GetRequestedUniqueFrameIndexNoLock(long destinationIndex)
    {
        if (destinationIndex <= 0)
        {
            return _readStartUniqueFrameIndex;
        }

        double inputFps = _selectorInputFps > 0
            ? _selectorInputFps
            : GetSelectorInputFpsNoLock();
        long sourceDelta = ComputeCadenceFrameOffset(destinationIndex, inputFps, _destinationFps);
        return AddFrameDelta(_readStartUniqueFrameIndex, sourceDelta);
    }

    /// <summary>
    /// Searches from the newest frame backward and stops once indices fall below the target,
    /// relying on ascending UniqueFrameIndex order; null when absent or when the target is
    /// negative.
    /// </summary>
    private BufferedFrame? FindFrameNoLock(long uniqueFrameIndex)
    {
        if (uniqueFrameIndex < 0)
        {
            return null;
        }

        for (int i = _frames.Count - 1; i >= 0; i--)
        {
            BufferedFrame candidate = _frames[i];
            if (candidate.UniqueFrameIndex == uniqueFrameIndex)
            {
                return candidate;
            }
            if (candidate.UniqueFrameIndex < uniqueFrameIndex)
            {
                break;
            }
        }
        return null;
    }

    /// <summary>
    /// Newest frame whose index is at or below the target; null when all are above it.
    /// </summary>
    private BufferedFrame? FindFrameAtOrBeforeNoLock(long uniqueFrameIndex)
    {
        for (int i = _frames.Count - 1; i >= 0; i--)
        {
            BufferedFrame candidate = _frames[i];
            if (candidate.UniqueFrameIndex <= uniqueFrameIndex)
            {
                return candidate;
            }
        }
        return null;
    }

    /// <summary>
    /// Oldest frame whose index lies above the target.
    /// </summary>
    private BufferedFrame? FindFrameAfterNoLock(long uniqueFrameIndex)
    {
        if (uniqueFrameIndex < 0)
        {
            return null;
        }

        for (int i = 0; i < _frames.Count; i++)
        {
            BufferedFrame candidate = _frames[i];
            if (candidate.UniqueFrameIndex > uniqueFrameIndex)
            {
                return candidate;
            }
        }
        return null;
    }

    /// <summary>
    /// Picks the frame a fixed lag behind the newest, so frames 10 to 14 with a lag of 2 give frame
    /// 12, and returns null while the buffer is too short for that lag. After an earlier selection
    /// it never goes backward: it takes the next frame after the last one when within the allowed
    /// advance, otherwise repeats the last.
    /// </summary>
    private BufferedFrame? SelectLaggedBufferedFrameNoLock()
    {
        if (_frames.Count == 0)
        {
            return null;
        }

        BufferedFrame oldest = _frames[0];
        BufferedFrame newest = _frames[^1];
        long lagSourceFrames = GetSelectionLagSourceFramesNoLock();
        long targetUniqueFrameIndex = newest.UniqueFrameIndex - lagSourceFrames;
        if (targetUniqueFrameIndex < oldest.UniqueFrameIndex)
        {
            return null;
        }

        BufferedFrame? selected = FindFrameAtOrBeforeNoLock(targetUniqueFrameIndex);
        if (selected is null)
        {
            return null;
        }

        if (_lastSelectedUniqueFrameIndex < 0)
        {
            return selected;
        }
        if (selected.UniqueFrameIndex <= _lastSelectedUniqueFrameIndex)
        {
            BufferedFrame? next = FindFrameAfterNoLock(_lastSelectedUniqueFrameIndex);
            if (next is not null &&
                next.UniqueFrameIndex - _lastSelectedUniqueFrameIndex <=
                GetMaxSelectedAdvanceNoLock(_lastSelectedDestinationIndex + 1))
            {
                return next;
            }
            return FindFrameNoLock(_lastSelectedUniqueFrameIndex);
        }

        return LimitSelectedAdvanceNoLock(selected, _lastSelectedDestinationIndex + 1);
    }

    /// <summary>
    /// Resolves a destination slot to a buffered frame. If the requested index has fallen out of
    /// the buffer, the timeline restarts at a lagged frame and the slot is reported as 0; if it is
    /// past the newest, the newest is used within the advance limit. Otherwise the exact frame or
    /// the nearest earlier one is taken, never behind the last selection.
    /// </summary>
    private BufferedFrame? SelectFrameForDestinationNoLock(long destinationIndex, out long selectedDestinationIndex)
    {
        selectedDestinationIndex = destinationIndex;
        if (_frames.Count == 0)
        {
            return null;
        }

        BufferedFrame oldest = _frames[0];
        BufferedFrame newest = _frames[^1];
        long requestedUniqueFrameIndex = GetRequestedUniqueFrameIndexNoLock(destinationIndex);
        if (requestedUniqueFrameIndex < oldest.UniqueFrameIndex)
        {
            BufferedFrame? restarted = SelectLaggedBufferedFrameNoLock();
            if (restarted is not null)
            {
                long requestedSourceFrameNumber = GetReanchoredSourceFrameNumberNoLock(
                    restarted,
                    destinationIndex);
                // The restarted timeline begins at the time of the requested slot so later slots
                // keep their spacing.
                InitializeReadTimelineNoLock(
                    restarted,
                    _readStartTimestamp + destinationIndex * _destinationFrameTicks,
                    requestedSourceFrameNumber);
                selectedDestinationIndex = 0;
            }
            return restarted;
        }
        if (requestedUniqueFrameIndex > newest.UniqueFrameIndex)
        {
            return LimitSelectedAdvanceNoLock(newest, destinationIndex);
        }

        BufferedFrame? selected = FindFrameNoLock(requestedUniqueFrameIndex) ??
            FindFrameAtOrBeforeNoLock(requestedUniqueFrameIndex);
        if (selected is null)
        {
            return null;
        }

        if (_lastSelectedUniqueFrameIndex < 0)
        {
            return selected;
        }
        if (selected.UniqueFrameIndex <= _lastSelectedUniqueFrameIndex)
        {
            if (requestedUniqueFrameIndex <= _lastSelectedUniqueFrameIndex)
            {
                // A slow synchronous caller can outlast several source
                // publishes without changing the destination slot it requested.
                // Replay the last selected frame instead of latching onto a
                // transient duplicate.
                return FindFrameNoLock(_lastSelectedUniqueFrameIndex);
            }

            BufferedFrame? next = FindFrameAfterNoLock(_lastSelectedUniqueFrameIndex);
            if (next is not null && next.UniqueFrameIndex <= requestedUniqueFrameIndex)
            {
                return LimitSelectedAdvanceNoLock(next, destinationIndex);
            }
            return FindFrameNoLock(_lastSelectedUniqueFrameIndex);
        }

        return LimitSelectedAdvanceNoLock(selected, destinationIndex);
    }

    /// <summary>
    /// Lag of the first selection behind the newest frame: the input-to-destination ratio rounded
    /// when near an integer, else floored, at least 2 when the buffer allows, and at most depth
    /// minus 1. 60 in and 60 out with depth 5 gives 2; 120 in and 30 out with depth 7 gives 4.
    /// </summary>
    private long GetSelectionLagSourceFramesNoLock()
    {
        if (_destinationFps <= 0)
        {
            return 1;
        }
        double selectorInputToDestinationRatio = GetSelectorInputToDestinationRatioNoLock();
        double roundedTwoInputToOne = Math.Round(selectorInputToDestinationRatio);
        long cadenceLag = roundedTwoInputToOne >= 1 &&
            Math.Abs(selectorInputToDestinationRatio - roundedTwoInputToOne) <= IntegerRatioTolerance
                ? (long)roundedTwoInputToOne
                : (long)Math.Floor(selectorInputToDestinationRatio);
        int maxBufferLag = Math.Max(1, _maxBufferFrames - 1);
        long desiredLag = Math.Max(maxBufferLag >= 2 ? 2L : 1L, cadenceLag);
        return Math.Clamp(desiredLag, 1, maxBufferLag);
    }

    /// <summary>
    /// Caps how many unique frames a selection may advance past the last one. When the cap reaches
    /// no newer frame, a source no faster than the destination repeats the last frame, while a
    /// faster source takes the next frame after it.
    /// </summary>
    private BufferedFrame LimitSelectedAdvanceNoLock(BufferedFrame selectedFrame, long destinationIndex)
    {
        if (_lastSelectedUniqueFrameIndex < 0)
        {
            return selectedFrame;
        }
        if (selectedFrame.UniqueFrameIndex <= _lastSelectedUniqueFrameIndex)
        {
            return FindFrameNoLock(_lastSelectedUniqueFrameIndex) ??
                FindFrameAfterNoLock(_lastSelectedUniqueFrameIndex) ??
                selectedFrame;
        }

        long maxAdvance = GetMaxSelectedAdvanceNoLock(destinationIndex);
        if (selectedFrame.UniqueFrameIndex - _lastSelectedUniqueFrameIndex <= maxAdvance)
        {
            return selectedFrame;
        }

        long uniqueFrameIndex = _lastSelectedUniqueFrameIndex + maxAdvance;
        BufferedFrame? limited = FindFrameAtOrBeforeNoLock(uniqueFrameIndex);
        if (limited is not null && limited.UniqueFrameIndex > _lastSelectedUniqueFrameIndex)
        {
            return limited;
        }

        // A fast C# caller may observe several callback frames between
        // semantic destination slots. Replaying a slightly stale source frame
        // is better than waiting for the destination timeline to catch up.
        BufferedFrame? last = FindFrameNoLock(_lastSelectedUniqueFrameIndex);
        if (last is not null && GetSelectorInputFpsNoLock() <= _destinationFps)
        {
            return last;
        }

        return FindFrameAfterNoLock(_lastSelectedUniqueFrameIndex) ?? selectedFrame;
    }

    /// <summary>
    /// The allowed advance is the input-to-destination ratio times the slots elapsed, rounded up
    /// and at least 1; at 120 in and 60 out one slot allows 2 frames.
    /// </summary>
    private long GetMaxSelectedAdvanceNoLock(long destinationIndex)
    {
        if (_destinationFps <= 0)
        {
            return 1;
        }

        long destinationDelta = _lastSelectedDestinationIndex >= 0
            ? Math.Max(1, destinationIndex - _lastSelectedDestinationIndex)
            : 1;
        double selectorInputToDestinationRatio = GetSelectorInputToDestinationRatioNoLock();
        double sourceBins = selectorInputToDestinationRatio * destinationDelta;
        return Math.Max(1, (long)Math.Ceiling(sourceBins));
    }

    private double GetSelectorSourceToDestinationRatioNoLock()
    {
        if (_destinationFps <= 0)
        {
            return 1;
        }

        double sourceFps = _selectorSourceFps > 0 ? _selectorSourceFps : GetPhaseLockClockFpsNoLock();
        double ratio = sourceFps / _destinationFps;
        return SnapObservedSelectorIntegerRatioNoLock(ratio);
    }

    /// <summary>
    /// Ratio for selection limits and lag, snapped to an integer for observed cadences.
    /// </summary>
    private double GetSelectorInputToDestinationRatioNoLock()
    {
        if (_destinationFps <= 0)
        {
            return 1;
        }

        double inputFps = _selectorInputFps > 0
            ? _selectorInputFps
            : GetSelectorInputFpsNoLock();
        double ratio = inputFps / _destinationFps;
        return SnapObservedSelectorIntegerRatioNoLock(ratio);
    }

    /// <summary>
    /// Input rate fallback chain: latest resolved rate, then the collector rate when there is no
    /// override, then the destination rate, then the clock rate.
    /// </summary>
    private double GetSelectorInputFpsNoLock()
    {
        if (_latestSourceFps > 0)
        {
            return _latestSourceFps;
        }

        // Without a latest sample, fall back to the collector cadence before
        // falling back to the destination rate.
        if (_phaseLockSourceFpsOverride <= 0 && _collectorSourceFps > 0)
        {
            return _collectorSourceFps;
        }
        if (_destinationFps > 0)
        {
            return _destinationFps;
        }
        return GetPhaseLockClockFpsNoLock();
    }

    /// <summary>
    /// Only observed cadences with no reported rate are snapped, and only within 0.08 of a whole
    /// number of at least 1, so 1.93 becomes 2 while 2.5 stays.
    /// </summary>
    private double SnapObservedSelectorIntegerRatioNoLock(double ratio)
    {
        if (_latestReportedSourceFps > 0 ||
            _latestSourceFpsOrigin != TextureSourceFpsOrigin.ObservedCadence)
        {
            return ratio;
        }

        double rounded = Math.Round(ratio);
        return rounded >= 1 && Math.Abs(ratio - rounded) <= IntegerRatioTolerance
            ? rounded
            : ratio;
    }

    /// <summary>
    /// Records the last selection that the selectors use to stay monotonic and to bound the next
    /// advance.
    /// </summary>
    private void MarkSelectedNoLock(
        BufferedFrame frame,
        long destinationIndex,
        long selectedSourceFrameNumber,
        long presentationTimestamp)
    {
        _lastSelectedSourceFrameNumber = selectedSourceFrameNumber;
        _lastSelectedUniqueFrameIndex = frame.UniqueFrameIndex;
        _lastSelectedDestinationIndex = destinationIndex;
        _lastSelectedPresentationTimestamp = presentationTimestamp;
    }

    /// <summary>
    /// The frame's slot spans [start, end) on the destination timeline, one destination period
    /// wide.
    /// </summary>
    private TextureFrameInfo CreateSelectedInfo(BufferedFrame frame, long destinationIndex)
    {
        long start = _readStartTimestamp + destinationIndex * _destinationFrameTicks;
        long end = start + _destinationFrameTicks;
        return new TextureFrameInfo(
            GetSelectedSourceFrameNumberNoLock(frame, destinationIndex),
            frame.SourceFps,
            frame.RawSourceFps,
            frame.ReportedSourceFps,
            frame.SourceFpsOrigin,
            frame.Width,
            frame.Height,
            frame.CapturedTimestamp,
            start,
            end,
            isPhaseLocked: true,
            frame.FrameNumberSource,
            TextureFrameStatus.Available);
    }

    /// <summary>
    /// With an override, the reported frame number is derived from the slot on the override clock
    /// so reported numbers follow the override rate; otherwise the frame's own number is reported.
    /// </summary>
    private long GetSelectedSourceFrameNumberNoLock(BufferedFrame frame, long destinationIndex)
    {
        if (_phaseLockSourceFpsOverride <= 0 || _destinationFps <= 0 || _readStartSourceFrameNumber < 0)
        {
            return frame.SourceFrameNumber;
        }

        if (destinationIndex <= 0)
        {
            return _readStartSourceFrameNumber;
        }

        double phaseLockClockFps = GetPhaseLockClockFpsNoLock();
        long sourceDelta = ComputeCadenceFrameOffset(destinationIndex, phaseLockClockFps, _destinationFps);
        return AddFrameDelta(_readStartSourceFrameNumber, sourceDelta);
    }

    /// <summary>
    /// Source number for a restarted timeline: continues from the last selected number by the
    /// override-clock offset for the slots elapsed, at least one slot, so reported numbers stay
    /// continuous across a restart.
    /// </summary>
    private long GetReanchoredSourceFrameNumberNoLock(BufferedFrame frame, long destinationIndex)
    {
        if (_phaseLockSourceFpsOverride <= 0 || _destinationFps <= 0 || _lastSelectedSourceFrameNumber < 0)
        {
            return frame.SourceFrameNumber;
        }

        long destinationDelta = _lastSelectedDestinationIndex >= 0
            ? Math.Max(1, destinationIndex - _lastSelectedDestinationIndex)
            : 1;
        double phaseLockClockFps = GetPhaseLockClockFpsNoLock();
        long sourceDelta = ComputeCadenceFrameOffset(destinationDelta, phaseLockClockFps, _destinationFps);
        return AddFrameDelta(_lastSelectedSourceFrameNumber, sourceDelta);
    }

    /// <summary>
    /// Skipped frames count consecutive errors and set a negative offset that shortens the next
    /// polling interval by 1 ms, then 2 ms, then 4 ms, never more than 40% of a source period.
    /// </summary>
    private void AdjustCollectorTimingNoLock(long captureDelta)
    {
        if (captureDelta <= 1)
        {
            // A contiguous source capture does not prove the collector wake
            // phase is fixed. Wakeup jitter can make one retained interval 0.1 ms
            // late; clearing the next interval's compensation and then measuring
            // the earlier capture as the following interval would double-correct
            // the PLL. Once clean captures resume, leave the established phase
            // alone rather than resetting a lock that needs no correction.
            _consecutiveCollectorErrors = 0;
            _nextIntervalOffsetTicks = 0;
            return;
        }

        _consecutiveCollectorErrors++;
        long correctionTicks = PreciseTiming.MillisecondsToStopwatchTicks(GetCorrectionMilliseconds(
            _consecutiveCollectorErrors));
        // At 240 fps the 40% cap is about 1.67 ms, so the third correction is limited to that.
        long maxCorrectionTicks = Math.Max(
            1,
            (long)Math.Round(GetSourceFrameTicksNoLock() * MaxPhaseOffsetFraction));
        correctionTicks = Math.Min(correctionTicks, maxCorrectionTicks);

        // The next interval is deliberately shortened by the offset consumed in
        // ConsumeNextCollectorIntervalTicks. Do not also capture here or later:
        // doing either would obtain two frames in one sender interval and send
        // the phase even further away from the target.
        _nextIntervalOffsetTicks = -correctionTicks;
    }

    /// <summary>
    /// Returns the next CPU polling wait and clears the pending offset. At 60 fps, half a period of
    /// 8.33 ms minus the 1 ms lead (source no faster than destination) gives 7.33 ms, and 6.33 ms
    /// after a first skipped frame; the result never drops below 1 ms.
    /// </summary>
    private long ConsumeNextCollectorIntervalTicks()
    {
        lock (_lock)
        {
            long sourceTicks = GetSourceFrameTicksNoLock();
            // Poll twice per sender publish, holding each wake one fixed phase
            // lead. Poll faster to reduce capture age; keep one lead to guarantee
            // the capture occurs before the next publish. A tiny extra lead is
            // needed when the sender is slower than the wake clock, otherwise a
            // second wake can consume the publish before the capture returns.
            long collectorPeriodTicks = Math.Max(
                1,
                (long)Math.Round(sourceTicks * CollectorPollPeriodFraction));
            long response = GetPhaseLockClockFpsNoLock() <= _destinationFps
                ? PreciseTiming.MillisecondsToStopwatchTicks(SlowSourceCollectorLeadMs)
                : 0;
            long nextInterval = collectorPeriodTicks - response + _nextIntervalOffsetTicks;
            _nextIntervalOffsetTicks = 0;
            return Math.Max(PreciseTiming.MillisecondsToStopwatchTicks(SlowSourceCollectorLeadMs), nextInterval);
        }
    }

    /// <summary>
    /// GPU polling runs at the capture clock times the multiplier, clamped to 1 to 240: 60 fps at
    /// 1.75 polls at 105 fps, about every 9.5 ms.
    /// </summary>
    private long ConsumeNextGpuPhaseCaptureIntervalTicks()
    {
        lock (_lock)
        {
            double captureFps = GetEventGuidedGpuPhaseCaptureClockFpsNoLock() * _gpuPhaseCaptureMultiplier;
            return SourceFpsToTicks(ClampSourceFps(captureFps));
        }
    }

    /// <summary>
    /// Clock for GPU capture scheduling: the override, else the receiver's measured rate after
    /// callback-rate validation, else the phase-lock clock.
    /// </summary>
    private double GetEventGuidedGpuPhaseCaptureClockFpsNoLock()
    {
        if (_phaseLockSourceFpsOverride > 0)
        {
            return _phaseLockSourceFpsOverride;
        }

        // Sender notifications are not a phase clock: sender polling and bursty
        // callback coalescing can produce a noisy event-derived period. Use the
        // measured callback cadence for wake scheduling once available, retaining
        // the previous trusted cadence only as a start-up fallback.
        double callbackCadence = SanitizeSourceFps(_receiver.SourceFps);
        if (callbackCadence > 0)
        {
            double observedCaptureFps = ResolveCallbackOnlyObservedSourceFpsNoLock(
                callbackCadence,
                observedSourceFps: 0);
            if (observedCaptureFps > 0)
            {
                return observedCaptureFps;
            }
        }

        return GetPhaseLockClockFpsNoLock();
    }

    /// <summary>
    /// Chosen per loop iteration from the current processing mode.
    /// </summary>
    private bool ShouldUseGpuPhaseCapture() =>
        _gpuReceiver is not null && TextureShare.SnapshotMode() == TextureShareProcessingMode.Gpu;

    /// <summary>
    /// Native frame events exist but GPU capture runs on the timed loop, so events are only
    /// drained.
    /// </summary>
    private bool ShouldUseEventGuidedGpuPhaseCapture() =>
        _collectOnFrameAvailableEvents && ShouldUseGpuPhaseCapture();

    /// <summary>
    /// Caches the period lazily; resets set it to 0 so the next call recomputes it from the clock
    /// rate.
    /// </summary>
    private long GetSourceFrameTicksNoLock()
    {
        if (_sourceFrameTicks > 0)
        {
            return _sourceFrameTicks;
        }

        double sourceFps = GetPhaseLockClockFpsNoLock();
        _sourceFrameTicks = SourceFpsToTicks(sourceFps);
        return _sourceFrameTicks;
    }

    /// <summary>
    /// Picks the rate for a collected frame. Callback-only frames go through callback validation.
    /// Otherwise an observed cadence wins when the frame's rate is unverified or missing, or when
    /// native telemetry claims more than 0.5 fps above it; then the trusted frame rate, then the
    /// unverified reported rate. Every result passes through the override, which replaces only the
    /// cadence rate.
    /// </summary>
    private FpsIdentity ResolveCollectedSourceFpsNoLock(SourceFrame sourceFrame)
    {
        double reportedSourceFps = sourceFrame.ReportedSourceFps > 0 ? sourceFrame.ReportedSourceFps : 0;
        if (IsUnreportedObservedSourceFps(sourceFrame))
        {
            return ApplyPhaseLockSourceFpsOverrideNoLock(
                ResolveCallbackOnlyObservedSourceFpsNoLock(sourceFrame, reportedSourceFps));
        }

        // Holding at the latest rate is allowed only when the origin is unchanged or none was
        // known, so a change of origin does not keep the previous rate.
        bool allowLatestHold = _latestSourceFpsOrigin == TextureSourceFpsOrigin.Unavailable ||
            _latestSourceFpsOrigin == sourceFrame.SourceFpsOrigin;
        double trustedSourceFps = sourceFrame.SourceFps > 0 &&
                                  sourceFrame.SourceFpsOrigin != TextureSourceFpsOrigin.ReportedUnverified
            ? StabilizeSourceFpsNoLock(sourceFrame.SourceFps, allowLatestHold)
            : 0.0;
        double observedSourceFps = _observedSourceFps > 0
            ? StabilizeSourceFpsNoLock(_observedSourceFps, allowLatestHold: false)
            : 0.0;
        if (observedSourceFps > 0 &&
            ShouldPreferObservedSourceFps(
                sourceFrame.SourceFpsOrigin,
                trustedSourceFps,
                observedSourceFps))
        {
            return ApplyPhaseLockSourceFpsOverrideNoLock(new FpsIdentity(
                observedSourceFps,
                reportedSourceFps,
                TextureSourceFpsOrigin.ObservedCadence,
                cadenceFps: observedSourceFps,
                rawSourceFps: _observedRawSourceFps));
        }

        if (trustedSourceFps > 0)
        {
            TextureSourceFpsOrigin origin = sourceFrame.SourceFpsOrigin == TextureSourceFpsOrigin.Unavailable
                ? TextureSourceFpsOrigin.NativeTelemetry
                : sourceFrame.SourceFpsOrigin;
            return ApplyPhaseLockSourceFpsOverrideNoLock(new FpsIdentity(
                trustedSourceFps,
                reportedSourceFps,
                origin,
                cadenceFps: trustedSourceFps,
                rawSourceFps: sourceFrame.RawSourceFps));
        }

        if (reportedSourceFps > 0)
        {
            return ApplyPhaseLockSourceFpsOverrideNoLock(new FpsIdentity(
                reportedSourceFps,
                reportedSourceFps,
                TextureSourceFpsOrigin.ReportedUnverified,
                cadenceFps: reportedSourceFps,
                rawSourceFps: sourceFrame.RawSourceFps));
        }

        return ApplyPhaseLockSourceFpsOverrideNoLock(FpsIdentity.Unavailable);
    }

    /// <summary>
    /// Replaces only the cadence rate; the source rate, reported rate and origin still describe
    /// what was measured.
    /// </summary>
    private FpsIdentity ApplyPhaseLockSourceFpsOverrideNoLock(FpsIdentity sourceFpsIdentity)
    {
        if (_phaseLockSourceFpsOverride <= 0)
        {
            return sourceFpsIdentity;
        }

        return new FpsIdentity(
            sourceFpsIdentity.SourceFps,
            sourceFpsIdentity.ReportedSourceFps,
            sourceFpsIdentity.Origin,
            _phaseLockSourceFpsOverride,
            sourceFpsIdentity.RawSourceFps);
    }

    private static bool IsUnreportedObservedSourceFps(SourceFrame sourceFrame) =>
        IsUnreportedObservedSourceFps(
            sourceFrame.IsGpu,
            sourceFrame.SourceFpsOrigin,
            sourceFrame.ReportedSourceFps);

    /// <summary>
    /// True when no rate is reported and the rate is at most observed: GPU frames need an
    /// ObservedCadence origin, while for CPU frames an Unavailable origin also counts.
    /// </summary>
    private static bool IsUnreportedObservedSourceFps(
        bool isGpu,
        TextureSourceFpsOrigin sourceFpsOrigin,
        double reportedSourceFps)
    {
        bool originLacksCallbackRate = sourceFpsOrigin == TextureSourceFpsOrigin.Unavailable ||
            sourceFpsOrigin == TextureSourceFpsOrigin.ObservedCadence;
        return reportedSourceFps <= 0 &&
            (isGpu
                ? sourceFpsOrigin == TextureSourceFpsOrigin.ObservedCadence
                : originLacksCallbackRate);
    }

    /// <summary>
    /// Resolves a callback-only rate from the frame's raw measured rate and the tracked observed
    /// rate; the raw rate attached is whichever input matches the chosen rate.
    /// </summary>
    private FpsIdentity ResolveCallbackOnlyObservedSourceFpsNoLock(
        SourceFrame sourceFrame,
        double reportedSourceFps)
    {
        double measuredSourceFps = ClampSourceFps(sourceFrame.RawSourceFps);
        double measuredObservedSourceFps = SanitizeSourceFps(measuredSourceFps);
        double observedRawSourceFps = _observedRawSourceFps > 0
            ? ClampSourceFps(_observedRawSourceFps)
            : 0.0;
        double observedSourceFps = _observedSourceFps > 0
            ? SanitizeSourceFps(_observedSourceFps)
            : 0.0;
        double resolvedObservedSourceFps = ResolveCallbackOnlyObservedSourceFpsNoLock(
            measuredObservedSourceFps,
            observedSourceFps);
        if (resolvedObservedSourceFps <= 0)
        {
            return FpsIdentity.Unavailable;
        }
        return new FpsIdentity(
            resolvedObservedSourceFps,
            reportedSourceFps,
            TextureSourceFpsOrigin.ObservedCadence,
            cadenceFps: resolvedObservedSourceFps,
            SelectRawSourceFpsForResolvedSourceFps(
                resolvedObservedSourceFps,
                measuredSourceFps,
                observedRawSourceFps));
    }

    /// <summary>
    /// Decides which callback rate to trust. A measured common rate is accepted when it matches the
    /// established rate within 0.5 or is confirmed by the observed rate, and a much lower confirmed
    /// rate is accepted too. Otherwise the nearest lower common rate is used if within 80%, else
    /// the established rate: a measured 70 becomes 60, a measured 100 falls back.
    /// </summary>
    private double ResolveCallbackOnlyObservedSourceFpsNoLock(
        double measuredSourceFps,
        double observedSourceFps)
    {
        double effectiveSourceFps = GetEffectiveSourceFpsNoLock();
        // Established means any earlier rate from the collector, the published values or a
        // frame-number anchor.
        bool hasEstablishedSourceFps = _latestSourceFps > 0 ||
            _collectorSourceFps > 0 ||
            _frameNumberAnchorSourceFps > 0;

        // With no measurement, the observed rate is used only if it passes the same checks;
        // otherwise the effective rate is returned.
        if (measuredSourceFps <= 0)
        {
            return CanUseCallbackOnlyObservedSourceFps(
                observedSourceFps,
                observedSourceFps,
                effectiveSourceFps,
                hasEstablishedSourceFps)
                ? observedSourceFps
                : effectiveSourceFps;
        }

        if (CanUseCallbackOnlyObservedSourceFps(
            measuredSourceFps,
            observedSourceFps,
            effectiveSourceFps,
            hasEstablishedSourceFps))
        {
            return measuredSourceFps;
        }

        if (CanUseConfirmedLowerCallbackOnlySourceFps(measuredSourceFps, observedSourceFps, effectiveSourceFps))
        {
            return measuredSourceFps;
        }

        if (TryGetLowerCommonSourceFps(measuredSourceFps, out double lowerCommonSourceFps) &&
            lowerCommonSourceFps / measuredSourceFps >= ObservedFpsLowerOverrideFraction)
        {
            return lowerCommonSourceFps;
        }

        return effectiveSourceFps > 0
            ? effectiveSourceFps
            : StabilizeSourceFpsNoLock(measuredSourceFps, allowLatestHold: false);
    }

    /// <summary>
    /// Before a rate is established, a common rate no higher than the effective rate plus 0.5 is
    /// accepted outright, while a higher one needs confirmation from the observed rate.
    /// </summary>
    private static bool CanUseCallbackOnlyObservedSourceFps(
        double measuredSourceFps,
        double observedSourceFps,
        double effectiveSourceFps,
        bool hasEstablishedSourceFps)
    {
        if (!IsCommonSourceFps(measuredSourceFps))
        {
            return false;
        }

        if (!hasEstablishedSourceFps)
        {
            return measuredSourceFps <= effectiveSourceFps + SourceFpsResetTolerance ||
                IsObservedSourceFpsConfirmed(measuredSourceFps, observedSourceFps);
        }

        if (Math.Abs(measuredSourceFps - effectiveSourceFps) <= SourceFpsResetTolerance)
        {
            return true;
        }

        return IsObservedSourceFpsConfirmed(measuredSourceFps, observedSourceFps);
    }

    /// <summary>
    /// Two rates agree when within the larger of 0.5 fps and 6% of the first, as 30 and 29.5 do.
    /// </summary>
    private static bool IsObservedSourceFpsConfirmed(double sourceFps, double observedSourceFps) =>
        observedSourceFps > 0 &&
        Math.Abs(sourceFps - observedSourceFps) <= Math.Max(
            SourceFpsResetTolerance,
            sourceFps * CommonFpsSnapToleranceFraction);

    /// <summary>
    /// Prefers the measured raw rate when it snaps to within 0.5 of the resolved rate, then the
    /// observed raw rate, then whichever raw rate is positive.
    /// </summary>
    private static double SelectRawSourceFpsForResolvedSourceFps(
        double resolvedSourceFps,
        double measuredRawSourceFps,
        double observedRawSourceFps)
    {
        if (measuredRawSourceFps > 0 &&
            Math.Abs(SanitizeSourceFps(measuredRawSourceFps) - resolvedSourceFps) <= SourceFpsResetTolerance)
        {
            return measuredRawSourceFps;
        }
        if (observedRawSourceFps > 0 &&
            Math.Abs(SanitizeSourceFps(observedRawSourceFps) - resolvedSourceFps) <= SourceFpsResetTolerance)
        {
            return observedRawSourceFps;
        }
        return measuredRawSourceFps > 0 ? measuredRawSourceFps : observedRawSourceFps;
    }

    /// <summary>
    /// Accepts a drop below 80% of the established rate only when the observed rate confirms it; 30
    /// against an established 60 qualifies when about 30 is observed.
    /// </summary>
    private static bool CanUseConfirmedLowerCallbackOnlySourceFps(
        double measuredSourceFps,
        double observedSourceFps,
        double effectiveSourceFps)
    {
        if (measuredSourceFps <= 0 || effectiveSourceFps <= 0)
        {
            return false;
        }
        if (measuredSourceFps >= effectiveSourceFps * ObservedFpsLowerOverrideFraction)
        {
            return false;
        }
        return IsObservedSourceFpsConfirmed(measuredSourceFps, observedSourceFps);
    }

    /// <summary>
    /// Native telemetry of 60 with an observed 30 prefers 30; the observed rate must sit more than
    /// 0.5 below the trusted one.
    /// </summary>
    private static bool ShouldPreferObservedSourceFps(
        TextureSourceFpsOrigin sourceFpsOrigin,
        double trustedSourceFps,
        double observedSourceFps)
    {
        if (observedSourceFps <= 0)
        {
            return false;
        }
        if (sourceFpsOrigin == TextureSourceFpsOrigin.ReportedUnverified || trustedSourceFps <= 0)
        {
            return true;
        }
        return sourceFpsOrigin == TextureSourceFpsOrigin.NativeTelemetry &&
               observedSourceFps < trustedSourceFps - SourceFpsResetTolerance;
    }

    private void UpdateLatestSourceFpsNoLock(FpsIdentity sourceFpsIdentity)
    {
        _latestSourceFps = sourceFpsIdentity.SourceFps;
        _latestReportedSourceFps = sourceFpsIdentity.ReportedSourceFps;
        _latestSourceFpsOrigin = sourceFpsIdentity.Origin;
    }

    /// <summary>
    /// Rate used when nothing better is known: collector rate, then latest published rate, then 60,
    /// or the destination rate if higher, clamped to 240; a 144 fps destination assumes 144.
    /// </summary>
    private double GetEffectiveSourceFpsNoLock()
    {
        if (_collectorSourceFps > 0)
        {
            return _collectorSourceFps;
        }
        if (_latestSourceFps > 0)
        {
            return _latestSourceFps;
        }
        if (_destinationFps <= 0)
        {
            return DefaultSourceFpsFallback;
        }
        return Math.Clamp(Math.Max(_destinationFps, DefaultSourceFpsFallback), MinSourceFps, MaxSourceFps);
    }

    /// <summary>
    /// Clock the phase lock runs on: the override when set, else the effective source rate.
    /// </summary>
    private double GetPhaseLockClockFpsNoLock()
    {
        return _phaseLockSourceFpsOverride > 0
            ? _phaseLockSourceFpsOverride
            : GetEffectiveSourceFpsNoLock();
    }

    /// <summary>
    /// Measures the CPU source rate by counting frame numbers over time. Identity-based counting
    /// waits for at least a buffer depth of frames, callback counting for at least 1.5 seconds; a
    /// number at or below the window start restarts the window. 90 frames over 1.5 s gives 60 fps.
    /// </summary>
    private void UpdateObservedSourceFpsNoLock(SourceFrame sourceFrame, long frameIdentityNumber)
    {
        bool useCallbackOnlyFrameNumber = IsUnreportedObservedSourceFps(sourceFrame);
        long numberToMeasure = useCallbackOnlyFrameNumber
            ? sourceFrame.ObservedSourceFrameNumber
            : frameIdentityNumber;
        if (numberToMeasure < 0)
        {
            return;
        }

        if (_observedWindowStartTimestamp < 0 ||
            _observedWindowStartSourceFrameNumber < 0 ||
            numberToMeasure <= _observedWindowStartSourceFrameNumber)
        {
            _observedWindowStartTimestamp = sourceFrame.CapturedTimestamp;
            _observedWindowStartSourceFrameNumber = numberToMeasure;
            return;
        }

        long sampledFrames = numberToMeasure - _observedWindowStartSourceFrameNumber;
        if (!useCallbackOnlyFrameNumber && sampledFrames < GetObservedCadenceSampleFrameCountNoLock())
        {
            return;
        }

        long sampledTicks = sourceFrame.CapturedTimestamp - _observedWindowStartTimestamp;
        if (sampledTicks <= 0)
        {
            return;
        }

        double sampledSeconds = sampledTicks / (double)StopwatchFrequency;
        if (useCallbackOnlyFrameNumber && sampledSeconds < ObservedSourceFpsWindowSeconds)
        {
            return;
        }

        if (sampledFrames > 0)
        {
            double rawObservedSourceFps = sampledFrames / sampledSeconds;
            _observedRawSourceFps = ClampSourceFps(rawObservedSourceFps);
            _observedSourceFps = useCallbackOnlyFrameNumber
                ? SanitizeSourceFps(rawObservedSourceFps)
                : StabilizeSourceFpsNoLock(rawObservedSourceFps, allowLatestHold: false);
        }

        _observedWindowStartTimestamp = sourceFrame.CapturedTimestamp;
        _observedWindowStartSourceFrameNumber = numberToMeasure;
    }

    /// <summary>
    /// Counts signature changes over a window of at least 0.75 s and at least a buffer depth of
    /// changes, so 45 changes over 0.75 s gives 60 fps; a repeated signature adds nothing.
    /// </summary>
    private void UpdateObservedSourceFpsFromSignatureNoLock(SourceFrame sourceFrame)
    {
        // Measure the GPU source cadence from changes of the content signature.
        if (!sourceFrame.HasContentSignature)
        {
            return;
        }

        if (!_hasObservedLastContentSignature)
        {
            _observedLastContentSignature = sourceFrame.ContentSignature;
            _hasObservedLastContentSignature = true;
            _observedSignatureWindowStartTimestamp = sourceFrame.CapturedTimestamp;
            _observedSignatureChangeCount = 0;
            return;
        }

        if (sourceFrame.ContentSignature == _observedLastContentSignature)
        {
            return;
        }

        _observedLastContentSignature = sourceFrame.ContentSignature;
        if (_observedSignatureWindowStartTimestamp < 0)
        {
            _observedSignatureWindowStartTimestamp = sourceFrame.CapturedTimestamp;
            _observedSignatureChangeCount = 0;
            return;
        }

        long sampledTicks = sourceFrame.CapturedTimestamp - _observedSignatureWindowStartTimestamp;
        if (sampledTicks <= 0)
        {
            return;
        }

        _observedSignatureChangeCount++;
        double sampledSeconds = sampledTicks / (double)StopwatchFrequency;
        if (_observedSignatureChangeCount < GetObservedCadenceSampleFrameCountNoLock() ||
            sampledSeconds < ObservedSignatureCadenceWindowSeconds)
        {
            return;
        }

        if (_observedSignatureChangeCount > 0)
        {
            double rawObservedSourceFps = _observedSignatureChangeCount / sampledSeconds;
            _observedRawSourceFps = ClampSourceFps(rawObservedSourceFps);
            _observedSourceFps = StabilizeSourceFpsNoLock(
                rawObservedSourceFps,
                allowLatestHold: false);
        }

        _observedSignatureWindowStartTimestamp = sourceFrame.CapturedTimestamp;
        _observedSignatureChangeCount = 0;
    }

    /// <summary>
    /// The larger of the two buffer bounds, which is at least 5 once the depth has been computed.
    /// </summary>
    private int GetObservedCadenceSampleFrameCountNoLock()
    {
        return Math.Max(_minBufferFrames, _maxBufferFrames);
    }

    /// <summary>
    /// Snaps a rate, and an invalid one becomes the effective rate. With holding enabled, a rate
    /// within the larger of 5 fps and 15% of the latest published rate returns the latest, so 66
    /// against a latest 60 returns 60.
    /// </summary>
    private double StabilizeSourceFpsNoLock(double reportedSourceFps, bool allowLatestHold = true)
    {
        double sanitizedSourceFps = SanitizeSourceFps(reportedSourceFps);
        if (sanitizedSourceFps <= 0)
        {
            return GetEffectiveSourceFpsNoLock();
        }

        if (allowLatestHold && _latestSourceFps > 0)
        {
            double tolerance = Math.Max(SourceFpsHoldMinimumTolerance, _latestSourceFps * SourceFpsHoldToleranceFraction);
            if (Math.Abs(sanitizedSourceFps - _latestSourceFps) <= tolerance)
            {
                return _latestSourceFps;
            }
        }

        return sanitizedSourceFps;
    }

    /// <summary>
    /// Clamps, then returns the first listed rate within the larger of 0.25 and 6% of it, else the
    /// clamped rate: 58.5 becomes 60 and 100 stays 100.
    /// </summary>
    private static double SanitizeSourceFps(double sourceFps)
    {
        sourceFps = ClampSourceFps(sourceFps);
        if (sourceFps <= 0)
        {
            return 0;
        }

        foreach (double commonFps in CommonSourceFpsValues)
        {
            double tolerance = Math.Max(SpinTailMs, commonFps * CommonFpsSnapToleranceFraction);
            if (Math.Abs(sourceFps - commonFps) <= tolerance)
            {
                return commonFps;
            }
        }

        return sourceFps;
    }

    /// <summary>
    /// 0 turns the override off; any other value must be finite and within 1 to 240 or an exception
    /// is thrown.
    /// </summary>
    private static double NormalizePhaseLockSourceFpsOverride(double sourceFps)
    {
        if (sourceFps == 0)
        {
            return 0;
        }

        if (double.IsNaN(sourceFps) || double.IsInfinity(sourceFps) || sourceFps < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(sourceFps),
                "Phase-lock source FPS override must be zero or a positive finite value.");
        }

        if (sourceFps < MinSourceFps || sourceFps > MaxSourceFps)
        {
            throw new ArgumentOutOfRangeException(
                nameof(sourceFps),
                $"Phase-lock source FPS override must be between {MinSourceFps.ToString(CultureInfo.InvariantCulture)} and {MaxSourceFps.ToString(CultureInfo.InvariantCulture)}.");
        }

        // Snap common video cadences to their canonical representation so PTP
        // ratios such as 23.976/60 do not inherit an arbitrary supplied decimal.
        return SanitizeSourceFps(sourceFps);
    }

    /// <summary>
    /// True within 0.5 fps of a listed rate, for example 60.3.
    /// </summary>
    private static bool IsCommonSourceFps(double sourceFps)
    {
        foreach (double commonFps in CommonSourceFpsValues)
        {
            if (Math.Abs(sourceFps - commonFps) <= SourceFpsResetTolerance)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Largest listed rate strictly below the input: 62 gives 60, and 23 gives none.
    /// </summary>
    private static bool TryGetLowerCommonSourceFps(double sourceFps, out double lowerCommonSourceFps)
    {
        lowerCommonSourceFps = 0;
        foreach (double commonFps in CommonSourceFpsValues)
        {
            if (commonFps >= sourceFps)
            {
                continue;
            }
            if (commonFps > lowerCommonSourceFps)
            {
                lowerCommonSourceFps = commonFps;
            }
        }
        return lowerCommonSourceFps > 0;
    }

    /// <summary>
    /// NaN, infinity and non-positive values become 0; others are clamped, so 500 becomes 240 and
    /// 0.5 becomes 1.
    /// </summary>
    private static double ClampSourceFps(double sourceFps)
    {
        if (sourceFps <= 0 || double.IsNaN(sourceFps) || double.IsInfinity(sourceFps))
        {
            return 0;
        }
        return Math.Clamp(sourceFps, MinSourceFps, MaxSourceFps);
    }

    /// <summary>
    /// Reads the primary variable, then the second, as an invariant-culture percentage. Only 125,
    /// 150, 175 and 200 are accepted, becoming 1.25 to 2.0; anything else, or no value, yields
    /// 1.75.
    /// </summary>
    private static double ReadGpuPhaseCaptureMultiplier()
    {
        const double DefaultMultiplier = 1.75;
        const double DefaultMultiplierPercent = DefaultGpuPhaseCaptureMultiplierPercent;

        string? value = Environment.GetEnvironmentVariable(
            GpuPhaseCaptureMultiplierEnvironmentVariable);
        if (string.IsNullOrWhiteSpace(value))
        {
            value = Environment.GetEnvironmentVariable(
                LegacyMacOsGpuPhaseCaptureMultiplierEnvironmentVariable);
        }

        if (string.IsNullOrWhiteSpace(value))
        {
            return DefaultMultiplier;
        }

        if (!double.TryParse(
            value, NumberStyles.Float, CultureInfo.InvariantCulture, out double percent) ||
            (!(Math.Abs(percent - 125.0) < 0.001) &&
             !(Math.Abs(percent - 150.0) < 0.001) &&
             !(Math.Abs(percent - DefaultMultiplierPercent) < 0.001) &&
             !(Math.Abs(percent - 200.0) < 0.001)))
        {
            return DefaultMultiplier;
        }
        return percent / 100.0;
    }

    /// <summary>
    /// Period in ticks for a rate clamped to 1 to 240, at least one tick.
    /// </summary>
    private static long SourceFpsToTicks(double sourceFps)
    {
        return Math.Max(1, (long)Math.Round(StopwatchFrequency / Math.Clamp(sourceFps, MinSourceFps, MaxSourceFps)));
    }

    // Destination-rate positions do not wait for source-rate accumulation.
    // Even source bins make integer ratios such as 60 source frames at 120 Hz
    // visit all source frames instead of sampling every second callback.
    private static long ComputeCadenceFrameOffset(long tickIndex, double numeratorFps, double denominatorFps)
    {
        // Non-positive inputs give 0. The exact integer path floors: 60 against 24 reduces to 5/2,
        // so tick 3 gives 15/2 = 7.
        if (tickIndex <= 0 || numeratorFps <= 0 || denominatorFps <= 0)
        {
            return 0;
        }
        if (TryCreateCadenceRatio(numeratorFps, denominatorFps, out long numerator, out long denominator) &&
            tickIndex <= long.MaxValue / Math.Max(1L, numerator))
        {
            return tickIndex * numerator / denominator;
        }

        // Used when the product could overflow: a floating-point floor with a tiny bias so a
        // quotient such as 6.9999999 from rounding error still counts as 7, saturating at
        // long.MaxValue.
        double rawOffset = Math.Floor(tickIndex * numeratorFps / denominatorFps + 0.0000001);
        if (rawOffset <= 0)
        {
            return 0;
        }
        return rawOffset >= long.MaxValue ? long.MaxValue : (long)rawOffset;
    }

    // Reduce FPS doubles to exact integer ratios at millihertz precision
    // (for example 29.97 against 60 becomes 999/2000) so the cadence offset
    // can use ordinary 64-bit arithmetic.
    private static bool TryCreateCadenceRatio(
        double numeratorFps,
        double denominatorFps,
        out long numerator,
        out long denominator)
    {
        numerator = 0;
        denominator = 0;
        if (numeratorFps <= 0 || denominatorFps <= 0)
        {
            return false;
        }

        double scale = 1000.0;
        numerator = (long)Math.Round(numeratorFps * scale, MidpointRounding.AwayFromZero);
        denominator = (long)Math.Round(denominatorFps * scale, MidpointRounding.AwayFromZero);
        // Rates below 0.0005 round to 0 and fail, sending the caller to the floating-point path.
        if (numerator <= 0 || denominator <= 0)
        {
            return false;
        }

        long divisor = GreatestCommonDivisor(numerator, denominator);
        numerator /= divisor;
        denominator /= divisor;
        return true;
    }

    /// <summary>
    /// Euclid's algorithm on absolute values; returns 1 when both inputs are 0 so dividing by the
    /// result is always defined.
    /// </summary>
    private static long GreatestCommonDivisor(long a, long b)
    {
        a = Math.Abs(a);
        b = Math.Abs(b);
        while (b != 0)
        {
            long remainder = a % b;
            a = b;
            b = remainder;
        }
        return a == 0 ? 1 : a;
    }

    /// <summary>
    /// 1 ms for the first consecutive error, 2 ms for the second, 4 ms from the third on.
    /// </summary>
    private static double GetCorrectionMilliseconds(int consecutiveErrors)
    {
        return consecutiveErrors switch
        {
            <= 1 => InitialCorrectionMs,
            2 => SecondCorrectionMs,
            _ => MaxCorrectionMs,
        };
    }

    /// <summary>
    /// Reads the size under the lock; both dimensions must be positive.
    /// </summary>
    private bool TryGetKnownSenderSize(out int width, out int height)
    {
        lock (_lock)
        {
            width = _senderWidth;
            height = _senderHeight;
        }

        return width > 0 && height > 0;
    }

    /// <summary>
    /// Asks the receiver with a null, zero-length destination; a result of 1 or -1 with a positive
    /// size is taken as the sender size and recorded.
    /// </summary>
    private bool TryProbeSenderSize(out int width, out int height)
    {
        int result = _receiver.CopyFrameRgba(IntPtr.Zero, 0, out width, out height);
        if ((result == 1 || result == -1) && width > 0 && height > 0)
        {
            UpdateSenderSize(width, height);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Ignores non-positive sizes; it is called from the collector outside the lock, so it takes
    /// the lock itself.
    /// </summary>
    private void UpdateSenderSize(int width, int height)
    {
        if (width <= 0 || height <= 0)
        {
            return;
        }

        lock (_lock)
        {
            _senderWidth = width;
            _senderHeight = height;
        }
    }

    /// <summary>
    /// Trims the buffer to depth minus one first, so the frame about to be captured fits without
    /// exceeding the depth and the trimmed buffers can be reused. Pooled buffers smaller than
    /// needed are popped and discarded; a new array is allocated when none fits.
    /// </summary>
    private byte[] RentFrameBuffer(int required)
    {
        lock (_lock)
        {
            TrimFramesForCapacityNoLock(reserveOne: true);
            while (_freeFrameBuffers.Count > 0)
            {
                byte[] candidate = _freeFrameBuffers.Pop();
                if (candidate.Length >= required)
                {
                    return candidate;
                }
            }
        }

        return new byte[required];
    }

    /// <summary>
    /// Buffer depth plus one slot.
    /// </summary>
    private int GetGpuPhaseSlotCount()
    {
        lock (_lock)
        {
            return _maxBufferFrames + 1;
        }
    }

    private void ReturnFrameBuffer(byte[] buffer)
    {
        if (buffer.Length == 0)
        {
            return;
        }

        lock (_lock)
        {
            ReturnFrameBufferNoLock(buffer);
        }
    }

    /// <summary>
    /// Buffers beyond depth plus two are not pooled and are left to the garbage collector.
    /// </summary>
    private void ReturnFrameBufferNoLock(byte[] buffer)
    {
        if (buffer.Length == 0)
        {
            return;
        }
        // Let the pool keep a couple more buffers than the selector retains.
        if (_freeFrameBuffers.Count < _maxBufferFrames + 2)
        {
            _freeFrameBuffers.Push(buffer);
        }
    }

    /// <summary>
    /// Releases a frame that was never buffered: GPU frames go back to the GPU receiver, CPU
    /// buffers to the pool.
    /// </summary>
    private void ReturnSourceFrameNoLock(SourceFrame frame)
    {
        if (frame.IsGpu)
        {
            if (_gpuReceiver is not null)
            {
                _gpuReceiver.ReleaseGpuPhaseFrame(frame.GpuFrame);
            }
            return;
        }

        if (frame.Buffer is not null)
        {
            ReturnFrameBufferNoLock(frame.Buffer);
        }
    }

    /// <summary>
    /// Same release for frames leaving the buffer through trimming or reset.
    /// </summary>
    private void ReturnBufferedFrameNoLock(BufferedFrame frame)
    {
        if (frame.IsGpu)
        {
            if (_gpuReceiver is not null)
            {
                _gpuReceiver.ReleaseGpuPhaseFrame(frame.GpuFrame);
            }
            return;
        }

        if (frame.Buffer is not null)
        {
            ReturnFrameBufferNoLock(frame.Buffer);
        }
    }

    private void TrimFramesForCapacityNoLock(bool reserveOne)
    {
        // The configured buffer is the maximum latency the user is about to
        // pay, so never retain more frames than that.
        int ceiling = Math.Max(1, _maxBufferFrames);
        // reserveOne leaves room for one frame about to be captured; with depth 5 the buffer is
        // trimmed to 4 before renting and to 5 after adding.
        int max = reserveOne ? ceiling - 1 : ceiling;
        while (_frames.Count > max)
        {
            BufferedFrame oldest = _frames[0];
            ReturnBufferedFrameNoLock(oldest);
            _frames.RemoveAt(0);
        }
    }

    /// <summary>
    /// Forgets the read timeline so the next read starts a new one; with clearFrames, every
    /// buffered frame is released as well.
    /// </summary>
    private void ResetSelectionNoLock(bool clearFrames)
    {
        _readStartTimestamp = -1;
        _readStartSourceFrameNumber = -1;
        _readStartUniqueFrameIndex = -1;
        _selectorSourceFps = 0;
        _selectorInputFps = 0;
        _lastSelectedSourceFrameNumber = -1;
        _lastSelectedUniqueFrameIndex = -1;
        _lastSelectedDestinationIndex = -1;
        _lastSelectedPresentationTimestamp = -1;

        if (!clearFrames)
        {
            return;
        }

        foreach (BufferedFrame frame in _frames)
        {
            ReturnBufferedFrameNoLock(frame);
        }
        _frames.Clear();
    }

    /// <summary>
    /// Clears collector timing, both observed-rate windows and, through the estimator reset, every
    /// frame-number anchor.
    /// </summary>
    private void ResetCollectorTimingNoLock()
    {
        _collectorSourceFps = 0;
        _sourceFrameTicks = 0;
        _nextIntervalOffsetTicks = 0;
        _previousCollectedCaptureFrameNumber = -1;
        _previousCollectedTimestamp = -1;
        _consecutiveCollectorErrors = 0;
        _observedWindowStartTimestamp = -1;
        _observedWindowStartSourceFrameNumber = -1;
        _observedSourceFps = 0;
        _observedRawSourceFps = 0;
        _observedSignatureWindowStartTimestamp = -1;
        _observedSignatureChangeCount = 0;
        _observedLastContentSignature = 0;
        _hasObservedLastContentSignature = false;
        ResetFrameNumberEstimatorNoLock();
    }

    /// <summary>
    /// A change of processing mode discards everything built under the old mode: frames, timing,
    /// sender size, published values and the downscale scratch buffer.
    /// </summary>
    private void ApplyModeTransitionNoLock(TextureShareProcessingMode mode)
    {
        if (_activeMode == mode)
        {
            return;
        }

        ResetSelectionNoLock(clearFrames: true);
        ResetCollectorTimingNoLock();
        _senderWidth = 0;
        _senderHeight = 0;
        ResetLatestSourceFpsNoLock();
        _latestSourceFrameNumber = -1;
        _latestSourceFrameNumberSource = TextureFrameNumberSource.Unavailable;
        _downscaleBuffer = [];
        _activeMode = mode;
    }

    /// <summary>
    /// Configured means both a positive destination rate and a positive destination period.
    /// </summary>
    private bool IsConfigured()
    {
        lock (_lock)
        {
            return _destinationFps > 0 && _destinationFrameTicks > 0;
        }
    }

    /// <summary>
    /// Raised by the receiver when the connection changes; everything learned from the old
    /// connection is dropped and the collector is woken to re-check the connection.
    /// </summary>
    private void HandleConnectionChanged()
    {
        lock (_lock)
        {
            ResetSelectionNoLock(clearFrames: true);
            ResetCollectorTimingNoLock();
            _senderWidth = 0;
            _senderHeight = 0;
            ResetLatestSourceFpsNoLock();
            _latestSourceFrameNumber = -1;
            _latestSourceFrameNumberSource = TextureFrameNumberSource.Unavailable;
        }
        WakeCollector();
    }

    /// <summary>
    /// Only signals; the capture itself happens on the collector thread.
    /// </summary>
    private void HandleFrameAvailable()
    {
        WakeCollector();
    }

    /// <summary>
    /// Setting a disposed event throws ObjectDisposedException, which is swallowed so late events
    /// after Dispose are ignored.
    /// </summary>
    private void WakeCollector()
    {
        try
        {
            _wakeSignal.Set();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// A disposed event ends the wait immediately instead of throwing.
    /// </summary>
    private void WaitForWake(int milliseconds)
    {
        try
        {
            _wakeSignal.WaitOne(milliseconds);
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// A zero-timeout wait reports whether a signal was pending and resets the event if so.
    /// </summary>
    private bool ConsumeWakeSignal()
    {
        try
        {
            return _wakeSignal.WaitOne(0);
        }
        catch (ObjectDisposedException)
        {
            return false;
        }
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
        {
            throw new ObjectDisposedException(nameof(PhaseLockedTextureReader));
        }
    }

    /// <summary>
    /// Odd so the window has a center pixel: 1, 3 and 5 give radii 0, 1 and 2.
    /// </summary>
    private static void ValidateWindowSize(int windowSize)
    {
        if (windowSize < 1 || (windowSize & 1) == 0)
        {
            throw new ArgumentOutOfRangeException(nameof(windowSize), "windowSize must be an odd positive integer.");
        }
    }

    /// <summary>
    /// ceil(source / destination) + 3, raised to the minimum and to 5, capped at 12; without a
    /// destination the minimum is used, still raised to 5.
    /// </summary>
    private static int CalculateBufferFrameCount(double sourceFps, double destinationFps, int minBufferFrames)
    {
        int cadenceFrames = destinationFps > 0
            ? (int)Math.Ceiling(sourceFps / destinationFps) + 3
            : minBufferFrames;
        return Math.Clamp(Math.Max(Math.Max(minBufferFrames, cadenceFrames), 5), 2, DefaultMaxBufferFrames);
    }

    /// <summary>
    /// CPU frames are sampled here with a square window; GPU frames are handed to the GPU receiver.
    /// </summary>
    private bool SampleColorsNoLock(BufferedFrame frame, SamplePoint[] points, PixelColor[] colors, int windowSize)
    {
        if (frame.IsGpu)
        {
            return SampleGpuColorsNoLock(frame, points, colors, windowSize);
        }
        if (frame.Buffer is null)
        {
            return false;
        }

        int radius = windowSize / 2;
        for (int i = 0; i < points.Length; i++)
        {
            colors[i] = SampleWindow(frame.Buffer, points[i].X, points[i].Y, radius, frame.Width, frame.Height);
        }
        return true;
    }

    /// <summary>
    /// Packs points as x,y pairs into reusable scratch arrays. Out-of-bounds points are sent as (0,
    /// 0) and their results replaced by transparent black; any receiver result other than 1 fails
    /// the whole read.
    /// </summary>
    private bool SampleGpuColorsNoLock(BufferedFrame frame, SamplePoint[] points, PixelColor[] colors, int windowSize)
    {
        if (_gpuReceiver is null)
        {
            return false;
        }

        int pointValueCount = points.Length * 2;
        if (_gpuSamplePoints.Length < pointValueCount)
        {
            _gpuSamplePoints = new int[pointValueCount];
        }
        int colorByteCount = points.Length * 4;
        if (_gpuSampleColors.Length < colorByteCount)
        {
            _gpuSampleColors = new byte[colorByteCount];
        }

        for (int i = 0; i < points.Length; i++)
        {
            bool outside = IsOutsideSourceBounds(points[i].X, points[i].Y, frame.Width, frame.Height);
            _gpuSamplePoints[i * 2] = outside ? 0 : points[i].X;
            _gpuSamplePoints[i * 2 + 1] = outside ? 0 : points[i].Y;
        }

        if (_gpuReceiver.SampleGpuPhaseFrame(frame.GpuFrame, _gpuSamplePoints, points.Length, windowSize, _gpuSampleColors) != 1)
        {
            return false;
        }

        for (int i = 0; i < points.Length; i++)
        {
            int offset = i * 4;
            colors[i] = IsOutsideSourceBounds(points[i].X, points[i].Y, frame.Width, frame.Height)
                ? Transparent
                : new PixelColor(
                    _gpuSampleColors[offset],
                    _gpuSampleColors[offset + 1],
                    _gpuSampleColors[offset + 2],
                    _gpuSampleColors[offset + 3]);
        }
        return true;
    }

    /// <summary>
    /// Three numbers for one frame: FrameNumber is the reported source number, CaptureFrameNumber
    /// drives capture deltas and repeat checks, and UniqueFrameIndex orders the buffer for
    /// selection. Missing values default down that chain, and a negative frame number makes the
    /// identity Unavailable.
    /// </summary>
    private readonly struct FrameIdentity
    {
        public static readonly FrameIdentity Unavailable = new(
            frameNumber: -1,
            captureFrameNumber: -1,
            uniqueFrameIndex: -1,
            TextureFrameNumberSource.Unavailable);

        public FrameIdentity(
            long frameNumber,
            TextureFrameNumberSource source)
            : this(frameNumber, frameNumber, frameNumber, source)
        {
        }

        public FrameIdentity(
            long frameNumber,
            long captureFrameNumber,
            TextureFrameNumberSource source)
            : this(frameNumber, captureFrameNumber, captureFrameNumber, source)
        {
        }

        public FrameIdentity(
            long frameNumber,
            long captureFrameNumber,
            long uniqueFrameIndex,
            TextureFrameNumberSource source)
        {
            FrameNumber = frameNumber;
            CaptureFrameNumber = captureFrameNumber >= 0 ? captureFrameNumber : frameNumber;
            UniqueFrameIndex = uniqueFrameIndex >= 0 ? uniqueFrameIndex : CaptureFrameNumber;
            Source = frameNumber >= 0 ? source : TextureFrameNumberSource.Unavailable;
        }

        public long FrameNumber { get; }

        public long CaptureFrameNumber { get; }

        public long UniqueFrameIndex { get; }

        public TextureFrameNumberSource Source { get; }
    }

    /// <summary>
    /// Non-positive rates are stored as 0; without a source rate the origin becomes Unavailable,
    /// and a missing cadence rate defaults to the source rate.
    /// </summary>
    private readonly struct FpsIdentity
    {
        public static readonly FpsIdentity Unavailable = new(
            0.0,
            0.0,
            TextureSourceFpsOrigin.Unavailable,
            0.0,
            0.0);

        public FpsIdentity(double sourceFps, double reportedSourceFps, TextureSourceFpsOrigin origin)
            : this(sourceFps, reportedSourceFps, origin, sourceFps, sourceFps)
        {
        }

        public FpsIdentity(
            double sourceFps,
            double reportedSourceFps,
            TextureSourceFpsOrigin origin,
            double cadenceFps)
            : this(sourceFps, reportedSourceFps, origin, cadenceFps, sourceFps)
        {
        }

        public FpsIdentity(
            double sourceFps,
            double reportedSourceFps,
            TextureSourceFpsOrigin origin,
            double cadenceFps,
            double rawSourceFps)
        {
            SourceFps = sourceFps > 0 ? sourceFps : 0;
            RawSourceFps = rawSourceFps > 0 ? rawSourceFps : 0;
            ReportedSourceFps = reportedSourceFps > 0 ? reportedSourceFps : 0;
            Origin = SourceFps > 0 ? origin : TextureSourceFpsOrigin.Unavailable;
            CadenceFps = cadenceFps > 0 ? cadenceFps : SourceFps;
        }

        public double SourceFps { get; }

        public double RawSourceFps { get; }

        public double ReportedSourceFps { get; }

        public TextureSourceFpsOrigin Origin { get; }

        public double CadenceFps { get; }
    }

    /// <summary>
    /// A freshly captured frame before it is buffered or released, holding either a CPU buffer or a
    /// GPU frame. NativeSourceFrameNumber is -1 when the native number is not trusted, while
    /// ObservedSourceFrameNumber keeps the receiver's raw number.
    /// </summary>
    private readonly struct SourceFrame
    {
        public SourceFrame(
            byte[] buffer,
            int width,
            int height,
            long nativeSourceFrameNumber,
            long observedSourceFrameNumber,
            double sourceFps,
            double rawSourceFps,
            double reportedSourceFps,
            TextureSourceFpsOrigin sourceFpsOrigin,
            long capturedTimestamp,
            ulong contentSignature,
            bool hasContentSignature)
        {
            Buffer = buffer;
            GpuFrame = default;
            IsGpu = false;
            Width = width;
            Height = height;
            NativeSourceFrameNumber = nativeSourceFrameNumber;
            ObservedSourceFrameNumber = observedSourceFrameNumber;
            SourceFps = sourceFps;
            RawSourceFps = rawSourceFps;
            ReportedSourceFps = reportedSourceFps;
            SourceFpsOrigin = sourceFpsOrigin;
            CapturedTimestamp = capturedTimestamp;
            ContentSignature = contentSignature;
            HasContentSignature = hasContentSignature;
        }

        public SourceFrame(
            GpuPhaseFrame gpuFrame,
            long nativeSourceFrameNumber,
            long observedSourceFrameNumber,
            double sourceFps,
            double rawSourceFps,
            double reportedSourceFps,
            TextureSourceFpsOrigin sourceFpsOrigin,
            long capturedTimestamp,
            ulong contentSignature,
            bool hasContentSignature)
        {
            Buffer = null;
            GpuFrame = gpuFrame;
            IsGpu = true;
            Width = gpuFrame.Width;
            Height = gpuFrame.Height;
            NativeSourceFrameNumber = nativeSourceFrameNumber;
            ObservedSourceFrameNumber = observedSourceFrameNumber;
            SourceFps = sourceFps;
            RawSourceFps = rawSourceFps;
            ReportedSourceFps = reportedSourceFps;
            SourceFpsOrigin = sourceFpsOrigin;
            CapturedTimestamp = capturedTimestamp;
            ContentSignature = contentSignature;
            HasContentSignature = hasContentSignature;
        }

        public byte[]? Buffer { get; }

        public GpuPhaseFrame GpuFrame { get; }

        public bool IsGpu { get; }

        public int Width { get; }

        public int Height { get; }

        public long NativeSourceFrameNumber { get; }

        public long ObservedSourceFrameNumber { get; }

        public double SourceFps { get; }

        public double RawSourceFps { get; }

        public double ReportedSourceFps { get; }

        public TextureSourceFpsOrigin SourceFpsOrigin { get; }

        public long CapturedTimestamp { get; }

        public ulong ContentSignature { get; }

        public bool HasContentSignature { get; }
    }

    /// <summary>
    /// A retained frame; its buffer or GPU frame stays in use until the frame is trimmed or the
    /// buffer is reset.
    /// </summary>
    private sealed class BufferedFrame
    {
        public BufferedFrame(
            byte[]? buffer,
            GpuPhaseFrame gpuFrame,
            bool isGpu,
            int width,
            int height,
            long sourceFrameNumber,
            long uniqueFrameIndex,
            long captureFrameNumber,
            TextureFrameNumberSource frameNumberSource,
            double sourceFps,
            double rawSourceFps,
            double reportedSourceFps,
            TextureSourceFpsOrigin sourceFpsOrigin,
            long capturedTimestamp)
        {
            Buffer = buffer;
            GpuFrame = gpuFrame;
            IsGpu = isGpu;
            Width = width;
            Height = height;
            SourceFrameNumber = sourceFrameNumber;
            UniqueFrameIndex = uniqueFrameIndex;
            CaptureFrameNumber = captureFrameNumber;
            FrameNumberSource = frameNumberSource;
            SourceFps = sourceFps;
            RawSourceFps = rawSourceFps;
            ReportedSourceFps = reportedSourceFps;
            SourceFpsOrigin = sourceFpsOrigin;
            CapturedTimestamp = capturedTimestamp;
        }

        public byte[]? Buffer { get; }

        public GpuPhaseFrame GpuFrame { get; }

        public bool IsGpu { get; }

        public int Width { get; }

        public int Height { get; }

        public long SourceFrameNumber { get; }

        public long UniqueFrameIndex { get; }

        public long CaptureFrameNumber { get; }

        public TextureFrameNumberSource FrameNumberSource { get; }

        public double SourceFps { get; }

        public double RawSourceFps { get; }

        public double ReportedSourceFps { get; }

        public TextureSourceFpsOrigin SourceFpsOrigin { get; }

        public long CapturedTimestamp { get; }
    }

    /// <summary>
    /// Out-of-bounds centers give transparent black. Radius 0 reads one pixel; larger radii average
    /// a (2r+1) square with edge pixels repeated, so radius 1 averages 9 samples with truncating
    /// division.
    /// </summary>
    private static PixelColor SampleWindow(byte[] frame, int centerX, int centerY, int radius, int width, int height)
    {
        if (IsOutsideSourceBounds(centerX, centerY, width, height))
        {
            return Transparent;
        }

        if (radius == 0)
        {
            int x = Math.Clamp(centerX, 0, width - 1);
            int offset = (Math.Clamp(centerY, 0, height - 1) * width + x) * 4;
            return new PixelColor(frame[offset], frame[offset + 1], frame[offset + 2], frame[offset + 3]);
        }

        long sumR = 0;
        long sumG = 0;
        long sumB = 0;
        long sumA = 0;
        int count = 0;
        for (int y = centerY - radius; y <= centerY + radius; y++)
        {
            int rowOffset = Math.Clamp(y, 0, height - 1) * width * 4;
            for (int x = centerX - radius; x <= centerX + radius; x++)
            {
                int offset = rowOffset + Math.Clamp(x, 0, width - 1) * 4;
                sumR += frame[offset];
                sumG += frame[offset + 1];
                sumB += frame[offset + 2];
                sumA += frame[offset + 3];
                count++;
            }
        }

        return new PixelColor((byte)(sumR / count), (byte)(sumG / count), (byte)(sumB / count), (byte)(sumA / count));
    }

    /// <summary>
    /// A new value on each access, with every channel 0.
    /// </summary>
    private static PixelColor Transparent => new(0, 0, 0, 0);

    private static bool IsOutsideSourceBounds(int x, int y, int width, int height) =>
        x < 0 || y < 0 || x >= width || y >= height;

    /// <summary>
    /// Nearest-neighbour downscale that maps the first and last output pixels onto the source
    /// edges, while a target of 1 takes the middle; 1920 columns down to 4 picks 0, 640, 1279 and
    /// 1919.
    /// </summary>
    private static void DownscaleNearestRgba(
        byte[] source,
        int sourceWidth,
        int sourceHeight,
        byte[] output,
        int targetWidth,
        int targetHeight)
    {
        for (int y = 0; y < targetHeight; y++)
        {
            int sourceY = targetHeight == 1 ? sourceHeight / 2 : (int)Math.Round(y / (double)(targetHeight - 1) * (sourceHeight - 1));
            for (int x = 0; x < targetWidth; x++)
            {
                int sourceX = targetWidth == 1 ? sourceWidth / 2 : (int)Math.Round(x / (double)(targetWidth - 1) * (sourceWidth - 1));
                int sourceOffset = (sourceY * sourceWidth + sourceX) * 4;
                int outputOffset = (y * targetWidth + x) * 4;
                output[outputOffset] = source[sourceOffset];
                output[outputOffset + 1] = source[sourceOffset + 1];
                output[outputOffset + 2] = source[sourceOffset + 2];
                output[outputOffset + 3] = source[sourceOffset + 3];
            }
        }
    }

    /// <summary>
    /// Elapsed source periods between two timestamps, rounded half away from zero, so 1.5 periods
    /// gives 2; zero when the anchor is missing, time did not advance or the rate is unknown.
    /// </summary>
    private static long ComputeElapsedFrameBins(long anchorTimestamp, long timestamp, double sourceFps)
    {
        if (anchorTimestamp < 0 || timestamp <= anchorTimestamp || sourceFps <= 0)
        {
            return 0;
        }

        long elapsedTicks = timestamp - anchorTimestamp;
        double sourceFrameTicks = StopwatchFrequency / sourceFps;
        double bins = Math.Round(elapsedTicks / sourceFrameTicks, MidpointRounding.AwayFromZero);
        if (bins <= 0)
        {
            return 0;
        }
        return bins >= long.MaxValue ? long.MaxValue : (long)bins;
    }

    /// <summary>
    /// A negative base stays -1, a non-positive delta leaves the number unchanged, and the sum
    /// saturates at long.MaxValue.
    /// </summary>
    private static long AddFrameDelta(long frameNumber, long delta)
    {
        if (frameNumber < 0)
        {
            return -1;
        }
        if (delta <= 0)
        {
            return frameNumber;
        }
        return frameNumber <= long.MaxValue - delta
            ? frameNumber + delta
            : long.MaxValue;
    }

    // FNV-1a hash over the frame size and its RGBA bytes, used as a frame
    // identity when the sender provides no usable frame number.
    private static ulong ComputeContentSignature(byte[] buffer, int width, int height)
    {
        ulong hash = 14695981039346656037UL;
        const ulong prime = 1099511628211UL;
        hash = HashUInt32(hash, (uint)width, prime);
        hash = HashUInt32(hash, (uint)height, prime);

        long byteCount = (long)width * height * 4;
        if (byteCount <= 0)
        {
            return hash;
        }

        // Pooled buffers can be longer than the frame, so only width x height x 4 bytes are
        // hashed, never more than the buffer holds.
        int count = (int)Math.Min(byteCount, buffer.Length);
        for (int i = 0; i < count; i++)
        {
            hash ^= buffer[i];
            hash *= prime;
        }
        return hash;
    }

    /// <summary>
    /// Feeds the four bytes of a value into the hash, lowest byte first.
    /// </summary>
    private static ulong HashUInt32(ulong hash, uint value, ulong prime)
    {
        for (int shift = 0; shift < 32; shift += 8)
        {
            hash ^= (byte)(value >> shift);
            hash *= prime;
        }
        return hash;
    }

    /// <summary>
    /// Tick rate that every timestamp and period in this class is converted with.
    /// </summary>
    private static long StopwatchFrequency => System.Diagnostics.Stopwatch.Frequency;
}
