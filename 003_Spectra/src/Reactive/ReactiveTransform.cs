namespace Spectra.Reactive;

/// <summary>
/// One step of a mapping's transform chain. What A and B mean depends on the kind: the input or
/// output range ends, gain, gate threshold and closed value, curve exponent, attack and release
/// seconds, invert or clamp ends, scale and offset, or quantize step and origin. The engine checks
/// the values a kind needs when it applies the step.
/// </summary>
public sealed record ReactiveTransform(ReactiveTransformKind Kind, double A, double B = 0);
