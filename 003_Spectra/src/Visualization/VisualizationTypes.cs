/*
 * Enumerations for audio-field blending, geometry and sampling, and for visualizer blending,
 * generators, masks and resize handling; System supplies the Flags attribute.
 */
using System;

namespace Spectra.Visualization;

public enum AudioFieldBlendMode
{
    Replace,
    Add,
    Multiply,
    Screen,
    Maximum
}

public enum AudioFieldGeometry
{
    Planar,
    Radial,
    Ellipse,
    Rectangle,
    Rhombus,
    AngularSweep,
    SpectrumRibbon,
    BandGrid
}

public enum AudioFieldSamplingMode
{
    Envelope,
    OnsetImpulse,
    BeatImpulse,
    Spectrum,
    FrequencyBands
}

public enum AudioVisualizerBlendMode
{
    Add,
    Screen,
    Maximum,
    Multiply
}

/// <summary>
/// Each generator is a separate power of two, so several can be combined with a bitwise OR;
/// WaveformRibbon | Rings gives 5, and None (0) means no generator is selected.
/// </summary>
[Flags]
public enum AudioVisualizerGenerators
{
    None = 0,
    WaveformRibbon = 1,
    RadialSpectrum = 2,
    Rings = 4,
    Vortex = 8,
    BeatPulse = 16,
    OnsetParticles = 32
}

public enum AudioVisualizerMask
{
    None,
    Circle,
    Rhombus
}

public enum VisualizerResizeBehavior
{
    Clear,
    ResamplePreviousFrame
}
