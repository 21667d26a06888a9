using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Spectra.Audio.Internal;

/// <summary>
/// Live analyzer over one platform capture backend. The backend delivers device blocks to an
/// <see cref="AudioProcessingPipeline"/>, whose worker thread raises FrameAvailable and
/// EventAvailable; recent events are kept for polling through ReadEventsAfter.
/// </summary>
internal sealed class LiveAudioAnalyzer : IAudioAnalyzer
{
    /// <summary>
    /// Stands in for LatestFrame until the first analysis frame arrives: silent, with no bands and
    /// an unavailable clock.
    /// </summary>
    private static readonly AudioAnalysisFrame NoFrame = new(
        -1,
        0,
        0,
        0,
        0,
        false,
        Array.Empty<double>(),
        Array.Empty<double>(),
        Array.Empty<double>(),
        Array.Empty<double>(),
        Array.Empty<double>(),
        0,
        0,
        0,
        MusicalClockState.Unavailable,
        Array.Empty<AudioAnalysisEvent>());

    private readonly IAudioCaptureBackend _backend;
    private readonly object _gate = new();
    private readonly Queue<AudioAnalysisEvent> _events = new();
    private AudioProcessingPipeline? _pipeline;
    private AudioCaptureFormat? _format;
    private AudioAnalysisFrame _latestFrame = NoFrame;
    private int _eventHistoryCapacity = 1;
    private string? _lastError;
    private bool _running;
    private bool _disposed;

    public LiveAudioAnalyzer(IAudioCaptureBackend backend)
    {
        _backend = backend ?? throw new ArgumentNullException(nameof(backend));
    }

    public event Action<AudioAnalysisFrame>? FrameAvailable;
    public event Action<AudioAnalysisEvent>? EventAvailable;
    public event Action? StateChanged;

    public bool IsRunning
    {
        get { lock (_gate) return _running; }
    }

    public bool IsSignalPresent => LatestFrame.IsSignalPresent;

    /// <summary>The format the backend negotiated for the current capture; null before a successful Start.</summary>
    public AudioCaptureFormat EffectiveFormat
    {
        get { lock (_gate) return _format!; }
    }

    public AudioAnalysisFrame LatestFrame
    {
        get { lock (_gate) return _latestFrame; }
    }

    public MusicalClockState Clock => LatestFrame.Clock;

    public AudioAnalyzerTelemetry Telemetry
    {
        get
        {
            lock (_gate)
            {
                return _pipeline?.GetTelemetry(_format, _lastError)
                    ?? AudioAnalyzerTelemetry.Empty with { LastError = _lastError };
            }
        }
    }

    public IReadOnlyList<AvailableAudioInputDevice> GetAvailableInputs()
    {
        ThrowIfDisposed();
        return _backend.GetAvailableInputs();
    }

    /// <summary>
    /// Returns the kept events whose ID is above <paramref name="lastEventId"/>, oldest first and
    /// at most <paramref name="maximumCount"/>; pass -1 to read from the oldest kept event.
    /// </summary>
    public IReadOnlyList<AudioAnalysisEvent> ReadEventsAfter(long lastEventId, int maximumCount)
    {
        if (maximumCount < 0) throw new ArgumentOutOfRangeException(nameof(maximumCount));
        lock (_gate)
        {
            return _events
                .Where(analysisEvent => analysisEvent.Id > lastEventId)
                .Take(maximumCount)
                .ToArray();
        }
    }

    public AudioStartResult Start(AudioInputSelection selection, AudioAnalysisConfiguration configuration)
    {
        ArgumentNullException.ThrowIfNull(selection);
        ArgumentNullException.ThrowIfNull(configuration);
        ThrowIfDisposed();
        lock (_gate)
        {
            if (_running)
                return AudioStartResult.Failure("The audio analyzer is already running.");
        }

        AudioStartResult opened = _backend.Open(selection, OnSamplesAvailable, OnError);
        if (!opened.Succeeded || opened.EffectiveFormat is null)
        {
            lock (_gate) _lastError = opened.Error;
            StateChanged?.Invoke();
            return opened;
        }

        AudioProcessingPipeline pipeline;
        try
        {
            pipeline = new AudioProcessingPipeline(
                opened.EffectiveFormat,
                selection,
                configuration,
                OnFrameAnalyzed,
                OnError);
        }
        catch (ArgumentException exception)
        {
            _backend.Stop();
            lock (_gate) _lastError = exception.Message;
            StateChanged?.Invoke();
            return AudioStartResult.Failure(exception.Message);
        }

        lock (_gate)
        {
            // Event IDs restart with every pipeline, so history from an earlier capture is dropped.
            _events.Clear();
            _eventHistoryCapacity = configuration.EventHistoryCapacity;
            _latestFrame = NoFrame;
            _format = opened.EffectiveFormat;
            _lastError = null;
            _pipeline = pipeline;
            _running = true;
        }

        try
        {
            pipeline.Start();
            _backend.Start();
        }
        catch (Exception exception) when (exception is InvalidOperationException or PlatformNotSupportedException)
        {
            StopCapture();
            lock (_gate) _lastError = exception.Message;
            StateChanged?.Invoke();
            return AudioStartResult.Failure(exception.Message);
        }

        StateChanged?.Invoke();
        return opened;
    }

    /// <summary>
    /// Clears the analysis state and the kept events; capture keeps running. Does nothing when the
    /// analyzer is not running.
    /// </summary>
    public void ResetAnalysis()
    {
        AudioProcessingPipeline? pipeline;
        lock (_gate) pipeline = _pipeline;
        if (pipeline is null)
            return;
        pipeline.ResetAnalysis();
        lock (_gate)
        {
            _events.Clear();
            _latestFrame = NoFrame;
        }
        StateChanged?.Invoke();
    }

    public void Stop()
    {
        if (StopCapture())
            StateChanged?.Invoke();
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        Stop();
        _disposed = true;
        _backend.Dispose();
    }

    /// <summary>
    /// Stops the device before the pipeline, so no callback submits into a stopped pipeline.
    /// Returns false when nothing was running.
    /// </summary>
    private bool StopCapture()
    {
        AudioProcessingPipeline? pipeline;
        lock (_gate)
        {
            pipeline = _pipeline;
            _pipeline = null;
            _running = false;
        }
        if (pipeline is null)
            return false;
        _backend.Stop();
        pipeline.Dispose();
        return true;
    }

    private void OnSamplesAvailable(float[] interleavedSamples, int frameCount, int sourceChannelCount, long timestamp)
    {
        Volatile.Read(ref _pipeline)?.Submit(interleavedSamples, frameCount, sourceChannelCount, timestamp);
    }

    private void OnFrameAnalyzed(AudioAnalysisFrame frame)
    {
        lock (_gate)
        {
            _latestFrame = frame;
            foreach (AudioAnalysisEvent analysisEvent in frame.Events)
            {
                _events.Enqueue(analysisEvent);
                while (_events.Count > _eventHistoryCapacity)
                    _events.Dequeue();
            }
        }
        FrameAvailable?.Invoke(frame);
        foreach (AudioAnalysisEvent analysisEvent in frame.Events)
            EventAvailable?.Invoke(analysisEvent);
    }

    /// <summary>A capture or processing error: kept as the last error.</summary>
    private void OnError(string message)
    {
        lock (_gate) _lastError = message;
        StateChanged?.Invoke();
    }

    private void ThrowIfDisposed()
    {
        if (_disposed)
            throw new ObjectDisposedException(nameof(LiveAudioAnalyzer));
    }
}
