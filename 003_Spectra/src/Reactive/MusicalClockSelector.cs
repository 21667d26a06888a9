/*
 * Holds at most one clock adapter and its source ID, and forwards Current and Advance to it. When
 * nothing is selected, both return the unavailable state.
 */
using Spectra.Audio;

namespace Spectra.Reactive;

/// <summary>Selects one explicit musical clock source for a renderer.</summary>
public sealed class MusicalClockSelector
{
    private IMusicalClockAdapter? _selected;

    public string? SelectedSourceId { get; private set; }
    public MusicalClockState Current => _selected?.Current ?? MusicalClockState.Unavailable;

    public void Select(string sourceId, IMusicalClockAdapter source)
    {
        if (string.IsNullOrWhiteSpace(sourceId))
        {
            throw new ArgumentException("A clock source ID is required.", nameof(sourceId));
        }
        // Selecting a source replaces any previous one without resetting either clock.
        SelectedSourceId = sourceId;
        _selected = source ?? throw new ArgumentNullException(nameof(source));
    }

    public void Clear()
    {
        SelectedSourceId = null;
        _selected = null;
    }

    /// <summary>
    /// Only the selected clock advances; clocks that are not selected keep their last state.
    /// </summary>
    public MusicalClockState Advance(long timestamp) =>
        _selected?.Advance(timestamp) ?? MusicalClockState.Unavailable;
}
