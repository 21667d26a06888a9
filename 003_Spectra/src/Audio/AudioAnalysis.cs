/*
 * Picks a live capture backend by operating system, wrapping Core Audio on macOS or WASAPI on
 * Windows in a live analyzer, and hands out a WAVE file analyzer for offline input.
 */
using Spectra.Audio.Internal;
using Spectra.Audio.macOS;
using Spectra.Audio.Windows;
using Spectra.Audio.Offline;

namespace Spectra.Audio;

/// <summary>
/// Creates production-oriented Spectra.Audio analyzer instances.
/// </summary>
public static class AudioAnalysis
{
    public static IAudioAnalyzer CreateLiveAnalyzer()
    {
        if (OperatingSystem.IsMacOS())
        {
            return new LiveAudioAnalyzer(new CoreAudioCaptureBackend());
        }

        if (OperatingSystem.IsWindows())
        {
            return new LiveAudioAnalyzer(new WasapiCaptureBackend());
        }

        // Every other platform gets this exception instead of an analyzer.
        throw new PlatformNotSupportedException("Live Spectra audio capture is currently implemented for macOS and Windows.");
    }

    public static IAudioFileAnalyzer CreateFileAnalyzer()
    {
        return new WaveFileAudioAnalyzer();
    }
}
