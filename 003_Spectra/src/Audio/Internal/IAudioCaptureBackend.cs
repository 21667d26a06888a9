/*
 * Contract for a capture backend. It lists inputs, opens a selection with sample and error
 * callbacks, then starts and stops. The sample callback's arguments match
 * AudioProcessingPipeline.Submit.
 */
using System;
using System.Collections.Generic;

namespace Spectra.Audio.Internal;

internal delegate void AudioSamplesAvailable(float[] interleavedSamples, int frameCount, int sourceChannelCount, long timestamp);

internal interface IAudioCaptureBackend : IDisposable
{
    IReadOnlyList<AvailableAudioInputDevice> GetAvailableInputs();
    AudioStartResult Open(AudioInputSelection selection, AudioSamplesAvailable samplesAvailable, Action<string> captureError);
    void Start();
    void Stop();
}
