/*
 * Declares the contracts for a live audio analyzer and a file analyzer. The live analyzer is
 * started with an input selection and a configuration. It exposes its latest frame, clock and
 * telemetry, raises events for frames, analysis events and state changes, and lets callers poll
 * events by id, capped by a count. It is disposable. The file analyzer takes a wave file path.
 */
using System;
using System.Collections.Generic;

namespace Spectra.Audio;

public interface IAudioAnalyzer : IDisposable
{
    bool IsRunning { get; }
    bool IsSignalPresent { get; }
    AudioCaptureFormat EffectiveFormat { get; }
    AudioAnalysisFrame LatestFrame { get; }
    MusicalClockState Clock { get; }
    AudioAnalyzerTelemetry Telemetry { get; }

    event Action<AudioAnalysisFrame>? FrameAvailable;
    event Action<AudioAnalysisEvent>? EventAvailable;
    event Action? StateChanged;

    IReadOnlyList<AvailableAudioInputDevice> GetAvailableInputs();
    IReadOnlyList<AudioAnalysisEvent> ReadEventsAfter(long lastEventId, int maximumCount);
    AudioStartResult Start(AudioInputSelection selection, AudioAnalysisConfiguration configuration);
    void ResetAnalysis();
    void Stop();
}

public interface IAudioFileAnalyzer
{
    AudioFileAnalysisResult AnalyzeWaveFile(
        string path,
        AudioInputSelection channelSelection,
        AudioAnalysisConfiguration configuration);
}
