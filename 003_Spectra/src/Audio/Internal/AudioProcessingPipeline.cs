/*
 * Moves captured audio from the device callback thread to a dedicated analysis thread and turns it
 * into analysis frames. Submit takes a pooled block, copies the selected channels into it and
 * queues it. The worker drains the queue into per-channel rings, and each time a full window is
 * buffered it runs the feature extractor, invokes the frame callback and advances one hop. Both
 * threads share the queues and the stop and reset flags under one lock and wake each other through
 * events. Start launches the worker, Stop and Dispose end it, and ResetAnalysis blocks until the
 * worker has rebuilt its state.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Spectra.Audio.Internal;

namespace Spectra.Audio.Internal;

/// <summary>
/// The realtime boundary owns a bounded block pool and copies incoming device frames into
/// preallocated analysis storage.  The worker uses its own frame ring and emits immutable analysis
/// frames after each hop; no allocation occurs per callback.
/// </summary>
internal sealed class AudioProcessingPipeline : IDisposable
{
    /// <summary>
    /// Holds one callback's selected channels, interleaved frame by frame. Its capacity is fixed at
    /// construction, so FrameCount says how much of Samples is valid.
    /// </summary>
    private sealed class InputBlock(int sampleCapacity)
    {
        public float[] Samples { get; } = new float[sampleCapacity];
        public int FrameCount { get; set; }
        public long Timestamp { get; set; }
    }

    /// <summary>
    /// Guards both block queues and the stop, reset and failure flags. The counters are updated
    /// with Interlocked instead.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Free blocks from a fixed pool of CaptureBufferCount blocks. When it is empty, Submit drops
    /// the whole callback instead of waiting.
    /// </summary>
    private readonly Queue<InputBlock> _availableBlocks;
    /// <summary>
    /// Filled blocks awaiting the worker, kept in FIFO order so capture order is preserved.
    /// </summary>
    private readonly Queue<InputBlock> _pendingBlocks = new();
    private readonly AutoResetEvent _dataAvailable = new(false);
    /// <summary>
    /// Starts signalled. ResetAnalysis clears it and waits on it, and the worker sets it after a
    /// reset or a failure. Stop also sets it so a pending reset cannot wait forever.
    /// </summary>
    private readonly ManualResetEventSlim _resetCompleted = new(true);
    private readonly Thread _worker;
    private readonly AudioInputSelection _selection;
    /// <summary>
    /// Not readonly because ResetAnalysisState replaces it on the worker thread.
    /// </summary>
    private AudioFeatureExtractor _extractor;
    private readonly AudioAnalysisConfiguration _configuration;
    private readonly Action<AudioAnalysisFrame> _frameAvailable;
    private readonly Action<string> _processingError;
    /// <summary>
    /// One array per selected channel, each _ringCapacityFrames long, indexed by the absolute frame
    /// number modulo that capacity.
    /// </summary>
    private readonly float[][] _ring;
    private readonly int _ringCapacityFrames;
    private readonly int _maximumCaptureFrames;
    private readonly int _hopFrames;
    private readonly float[][] _analysisWindow;
    private bool _stopRequested;
    private bool _disposed;
    private bool _resetRequested;
    private bool _workerFailed;
    /// <summary>
    /// Absolute frame counts since the last reset. _nextWindowStart is the first frame of the next
    /// window to analyse.
    /// </summary>
    private long _framesWritten;
    private long _nextWindowStart;
    /// <summary>
    /// Tick timestamp assigned to frame 0. Every frame timestamp is derived from it plus frame
    /// count, not from later block timestamps.
    /// </summary>
    private long _timelineOrigin;
    private bool _hasTimelineOrigin;
    private long _captureCallbacks;
    private long _capturedFrames;
    private long _analysisFrames;
    private long _droppedInputFrames;
    private long _overruns;
    private long _latestAnalysisTimestamp;

    public AudioProcessingPipeline(
        AudioCaptureFormat format,
        AudioInputSelection selection,
        AudioAnalysisConfiguration configuration,
        Action<AudioAnalysisFrame> frameAvailable,
        Action<string> processingError)
    {
        ArgumentNullException.ThrowIfNull(format);
        _selection = selection ?? throw new ArgumentNullException(nameof(selection));
        _frameAvailable = frameAvailable ?? throw new ArgumentNullException(nameof(frameAvailable));
        _processingError = processingError ?? throw new ArgumentNullException(nameof(processingError));
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        foreach (AudioChannelSelection channel in selection.Channels)
        {
            if (channel.ChannelIndex >= format.ChannelCount)
                throw new ArgumentException($"Selected channel {channel.ChannelIndex} is not present in the effective format.");
        }
        SampleRate = format.SampleRate;
        // A block must fit the larger of the requested capture buffer and the device buffer.
        // Callbacks bigger than that are dropped in Submit.
        _maximumCaptureFrames = Math.Max(
            AudioFeatureExtractor.DurationToFrameCount(selection.CaptureBufferDuration, format.SampleRate),
            AudioFeatureExtractor.DurationToFrameCount(format.BufferDuration, format.SampleRate));
        _ringCapacityFrames = AudioFeatureExtractor.DurationToFrameCount(
            configuration.ProcessingBufferDuration,
            format.SampleRate);
        _hopFrames = AudioFeatureExtractor.DurationToFrameCount(configuration.AnalysisHopDuration, format.SampleRate);
        _extractor = new AudioFeatureExtractor(format.SampleRate, selection.Channels, configuration);
        _ring = new float[selection.Channels.Count][];
        _analysisWindow = new float[selection.Channels.Count][];
        for (int channel = 0; channel < selection.Channels.Count; channel++)
        {
            _ring[channel] = new float[_ringCapacityFrames];
            _analysisWindow[channel] = new float[_extractor.WindowFrameCount];
        }
        _availableBlocks = new Queue<InputBlock>(selection.CaptureBufferCount);
        // The checked multiply throws on overflow instead of allocating undersized blocks.
        int blockSamples = checked(_maximumCaptureFrames * selection.Channels.Count);
        for (int block = 0; block < selection.CaptureBufferCount; block++)
            _availableBlocks.Enqueue(new InputBlock(blockSamples));
        // Created here but only started by Start. As a background thread it does not keep the
        // process alive.
        _worker = new Thread(ProcessLoop) { IsBackground = true, Name = "Spectra audio analysis" };
    }

    public int SampleRate { get; }

    public void Start()
    {
        _worker.Start();
    }

    /// <summary>
    /// Runs on the capture thread. Null or empty input is ignored without touching the counters.
    /// Otherwise the callback is counted as captured before any drop decision, so telemetry can
    /// compare captured and dropped frames.
    /// </summary>
    public void Submit(float[]? interleavedSamples, int frameCount, int sourceChannelCount, long timestamp)
    {
        if (interleavedSamples is null || frameCount <= 0 || sourceChannelCount <= 0)
            return;
        Interlocked.Increment(ref _captureCallbacks);
        Interlocked.Add(ref _capturedFrames, frameCount);
        InputBlock? block;
        lock (_gate)
        {
            // When stopped, or when the pool is exhausted because the worker is behind, the
            // callback is counted as dropped and as an overrun rather than blocking the device
            // thread.
            if (_stopRequested || _availableBlocks.Count == 0)
            {
                Interlocked.Add(ref _droppedInputFrames, frameCount);
                Interlocked.Increment(ref _overruns);
                return;
            }
            block = _availableBlocks.Dequeue();
        }
        // Rejects oversized callbacks and short buffers, returning the block to the pool. For
        // example, 512 frames of 2 source channels need at least 1024 samples.
        if (frameCount > _maximumCaptureFrames || interleavedSamples.Length < checked(frameCount * sourceChannelCount))
        {
            Interlocked.Add(ref _droppedInputFrames, frameCount);
            Interlocked.Increment(ref _overruns);
            lock (_gate) _availableBlocks.Enqueue(block);
            return;
        }
        // Copies outside the lock, in selection order. With 4 source channels and selection [3,
        // 1], the block holds f0c3, f0c1, f1c3, f1c1 and so on.
        int destination = 0;
        for (int frame = 0; frame < frameCount; frame++)
        {
            int source = frame * sourceChannelCount;
            for (int channel = 0; channel < _selection.Channels.Count; channel++)
                block.Samples[destination++] = interleavedSamples[source + _selection.Channels[channel].ChannelIndex];
        }
        block.FrameCount = frameCount;
        block.Timestamp = timestamp;
        lock (_gate)
        {
            // Stop may have been requested during the copy. In that case the block goes back to
            // the pool instead of to the worker.
            if (_stopRequested)
            {
                _availableBlocks.Enqueue(block);
                return;
            }
            _pendingBlocks.Enqueue(block);
        }
        _dataAvailable.Set();
    }

    public AudioAnalyzerTelemetry GetTelemetry(AudioCaptureFormat? format, string? lastError)
    {
        long analysisFrames = Interlocked.Read(ref _analysisFrames);
        long latest = Interlocked.Read(ref _latestAnalysisTimestamp);
        long now = MonotonicAudioClock.GetTimestampTicks();
        // Age is measured on the monotonic clock from the latest frame's timestamp. It is zero
        // when there is no frame yet or that timestamp lies ahead of now.
        TimeSpan age = latest > 0 && now >= latest
            ? TimeSpan.FromTicks(now - latest)
            : TimeSpan.Zero;
        // The rate is (frames − 1) divided by the span from the timeline origin to the latest
        // frame timestamp. For example, 101 frames with the latest one second past the origin
        // gives 100 per second.
        double rate = analysisFrames > 1 && latest > _timelineOrigin
            ? (analysisFrames - 1) / TimeSpan.FromTicks(latest - _timelineOrigin).TotalSeconds
            : 0;
        return new AudioAnalyzerTelemetry(
            Interlocked.Read(ref _captureCallbacks),
            Interlocked.Read(ref _capturedFrames),
            analysisFrames,
            Interlocked.Read(ref _droppedInputFrames),
            Interlocked.Read(ref _overruns),
            age,
            format?.BufferDuration ?? TimeSpan.Zero,
            format?.DevicePeriod ?? TimeSpan.Zero,
            format?.StreamLatency ?? TimeSpan.Zero,
            rate,
            lastError);
    }

    public void ResetAnalysis()
    {
        // The caller waits for the worker, so calling this from the worker, such as inside a frame
        // callback, would wait on itself forever.
        if (Thread.CurrentThread == _worker)
            throw new InvalidOperationException("ResetAnalysis cannot be called from an analysis callback. Schedule the explicit reset on another thread.");
        lock (_gate)
        {
            if (_stopRequested)
                throw new InvalidOperationException("A stopped pipeline cannot be reset.");
            if (_workerFailed)
                throw new InvalidOperationException("The analysis worker is unavailable.");
            _resetCompleted.Reset();
            _resetRequested = true;
        }
        _dataAvailable.Set();
        _resetCompleted.Wait();
        // The wait also ends on Stop or on a worker failure, so this checks which of the three
        // actually released it.
        lock (_gate)
        {
            if (_workerFailed)
                throw new InvalidOperationException("The analysis worker failed while resetting.");
            if (_stopRequested)
                throw new InvalidOperationException("The analysis pipeline stopped while resetting.");
        }
    }

    /// <summary>
    /// Idempotent. The worker still processes every queued block before it exits. Joining is
    /// skipped when called on the worker, which cannot join itself, or when the worker was never
    /// started.
    /// </summary>
    public void Stop()
    {
        lock (_gate)
        {
            if (_stopRequested)
                return;
            _stopRequested = true;
        }
        _dataAvailable.Set();
        _resetCompleted.Set();
        if (_worker.IsAlive && Thread.CurrentThread != _worker)
            _worker.Join();
    }

    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        // Stop runs first so that, off the worker thread, the worker has exited before its wait
        // handles are disposed.
        Stop();
        _dataAvailable.Dispose();
        _resetCompleted.Dispose();
    }

    /// <summary>
    /// Each pass first handles a pending reset under the lock, then takes one block, or exits only
    /// when stopped with nothing pending. Blocks are processed outside the lock so Submit can keep
    /// queuing. The wait uses an auto-reset event, which remembers a Set that happens before
    /// WaitOne, so a wake-up arriving between the lock and the wait is not lost.
    /// </summary>
    private void ProcessLoop()
    {
        try
        {
            while (true)
            {
                InputBlock? block = null;
                lock (_gate)
                {
                    if (_resetRequested)
                    {
                        // Queued blocks return to the pool unprocessed, so analysis after a reset
                        // starts only from audio submitted afterwards.
                        while (_pendingBlocks.Count > 0)
                            _availableBlocks.Enqueue(_pendingBlocks.Dequeue());
                        ResetAnalysisState();
                        _resetRequested = false;
                        _resetCompleted.Set();
                    }
                    if (_pendingBlocks.Count > 0)
                        block = _pendingBlocks.Dequeue();
                    else if (_stopRequested)
                        return;
                }
                if (block is null)
                {
                    _dataAvailable.WaitOne();
                    continue;
                }
                ProcessBlock(block);
                lock (_gate) _availableBlocks.Enqueue(block);
            }
        }
        catch (Exception exception)
        {
            // Any exception ends the worker. It is marked failed so later resets throw, a waiting
            // reset is released, and the exception text goes to the error callback.
            lock (_gate) _workerFailed = true;
            _resetCompleted.Set();
            _processingError(exception.ToString());
        }
    }

    /// <summary>
    /// The new extractor drops any history kept by the old one, and the ring is zeroed. The next
    /// block sets a fresh timeline origin. Capture, drop and overrun totals are not reset.
    /// </summary>
    private void ResetAnalysisState()
    {
        _extractor = new AudioFeatureExtractor(SampleRate, _selection.Channels, _configuration);
        foreach (float[] channel in _ring)
            Array.Clear(channel);
        _framesWritten = 0;
        _nextWindowStart = 0;
        _timelineOrigin = 0;
        _hasTimelineOrigin = false;
        Interlocked.Exchange(ref _analysisFrames, 0);
        Interlocked.Exchange(ref _latestAnalysisTimestamp, 0);
    }

    private void ProcessBlock(InputBlock block)
    {
        if (!_hasTimelineOrigin)
        {
            // The first block's timestamp is taken as its end. For example, 480 frames at 48000 Hz
            // span 10 ms, or 100000 ticks, so the origin is the timestamp minus 100000.
            long blockDuration = TimeSpan.FromSeconds(block.FrameCount / (double)SampleRate).Ticks;
            _timelineOrigin = block.Timestamp - blockDuration;
            _hasTimelineOrigin = true;
        }
        int channels = _selection.Channels.Count;
        for (int frame = 0; frame < block.FrameCount; frame++)
        {
            int ringFrame = (int)(_framesWritten % _ringCapacityFrames);
            int source = frame * channels;
            for (int channel = 0; channel < channels; channel++)
                _ring[channel][ringFrame] = block.Samples[source + channel];
            _framesWritten++;
            // If frames the next window needed have been overwritten, the start jumps forward in
            // whole hops to stay on the hop grid. For example, with capacity 4800, hop 480 and
            // 5000 frames written, the oldest frame is 200. A start of 0 drops 200 frames,
            // ceil(200/480) is 1 hop, and the new start is 480.
            long oldestAvailable = Math.Max(0, _framesWritten - _ringCapacityFrames);
            if (_nextWindowStart < oldestAvailable)
            {
                long dropped = oldestAvailable - _nextWindowStart;
                long hops = (dropped + _hopFrames - 1) / _hopFrames;
                _nextWindowStart += hops * _hopFrames;
                Interlocked.Add(ref _droppedInputFrames, dropped);
                Interlocked.Increment(ref _overruns);
            }
            // Emits every window that is fully buffered. A window's timestamp is its end: a
            // 2048-frame window starting at 0 at 48000 Hz ends 42.67 ms, or 426,667 ticks, after
            // the origin.
            while (_framesWritten - _nextWindowStart >= _extractor.WindowFrameCount)
            {
                CopyAnalysisWindow(_nextWindowStart);
                long windowEndFrame = _nextWindowStart + _extractor.WindowFrameCount;
                long frameTimestamp = _timelineOrigin + TimeSpan.FromSeconds(windowEndFrame / (double)SampleRate).Ticks;
                AudioAnalysisFrame analysis = _extractor.Analyze(_analysisWindow, frameTimestamp);
                Interlocked.Increment(ref _analysisFrames);
                Interlocked.Exchange(ref _latestAnalysisTimestamp, frameTimestamp);
                // Runs synchronously on the worker. Time spent here delays draining, and Submit
                // starts dropping input once the pool is empty.
                _frameAvailable(analysis);
                _nextWindowStart += _hopFrames;
            }
        }
    }

    /// <summary>
    /// Unrolls the ring into the contiguous scratch window, wrapping each index modulo the ring
    /// capacity.
    /// </summary>
    private void CopyAnalysisWindow(long startFrame)
    {
        for (int channel = 0; channel < _ring.Length; channel++)
        {
            float[] source = _ring[channel];
            float[] destination = _analysisWindow[channel];
            for (int frame = 0; frame < destination.Length; frame++)
                destination[frame] = source[(startFrame + frame) % _ringCapacityFrames];
        }
    }
}
