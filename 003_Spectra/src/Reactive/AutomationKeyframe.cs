/*
 * Defines an immutable record pairing a long timestamp with a double value.
 */
namespace Spectra.Reactive;

public sealed record AutomationKeyframe(long Timestamp, double Value);
