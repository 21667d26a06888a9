namespace Spectra.Capture.TextureShare;

/// <summary>
/// A pixel position in source texture pixels, origin top-left. Points outside the source frame
/// are sampled as transparent.
/// </summary>
public readonly record struct SamplePoint(int X, int Y);
