/*
 * Pairs a loaded preset with its diagnostics; success needs both.
 */
namespace Spectra.Reactive;

public sealed record ReactivePresetLoadResult(
    ReactivePreset? Preset,
    IReadOnlyList<string> Diagnostics)
{
    public bool Succeeded => Preset is not null && Diagnostics.Count == 0;
}
