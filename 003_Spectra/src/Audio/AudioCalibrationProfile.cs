/*
 * Immutable record of RMS bounds, noise floor, timestamp span and frame count.
 */
namespace Spectra.Audio;

public sealed record AudioCalibrationProfile(
    double MinimumRms,
    double MaximumRms,
    double NoiseFloorRms,
    long FirstTimestamp,
    long LastTimestamp,
    long FrameCount);
