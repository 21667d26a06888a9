/*
 * Names the Metal and Direct3D11 backends and defines a disposable renderer that reports
 * telemetry, resizes its output, and draws an audio field or a visualizer preset at a given
 * timestamp.
 */
namespace Spectra.Visualization.Gpu;

public enum AudioReactiveGpuBackend
{
    Metal,
    Direct3D11
}

public interface IAudioReactiveGpuRenderer : System.IDisposable
{
    AudioReactiveGpuBackend Backend { get; }

    VisualizationTelemetry Telemetry { get; }

    /// <summary>
    /// The behavior chooses whether the frame is cleared or the previous frame is resampled to the
    /// new size.
    /// </summary>
    void Resize(int width, int height, VisualizerResizeBehavior behavior);

    void RenderAudioField(AudioVisualInput input, AudioFieldParameters parameters, long renderTimestamp);

    void RenderAudioVisualizer(AudioVisualInput input, AudioVisualizerPreset preset, long renderTimestamp);
}
