/*
 * Derives beat, bar and subdivision phases from one available clock state. The bar values come
 * from the clock's beat index and the caller's beats-per-bar rather than from the clock's own bar
 * index. Each subdivision is a named number of cycles per beat, and its phase is taken from the
 * absolute beat position.
 */
using Spectra.Audio;

namespace Spectra.Reactive;

public sealed record MusicalClockSignals(
    double BeatPhase,
    double BarPhase,
    long BeatIndex,
    long BarIndex,
    IReadOnlyDictionary<string, double> SubdivisionPhases);

public static class MusicalClockSignalGenerator
{
    public static MusicalClockSignals Generate(
        MusicalClockState clock,
        int beatsPerBar,
        IReadOnlyDictionary<string, double> cyclesPerBeat)
    {
        if (clock is null)
        {
            throw new ArgumentNullException(nameof(clock));
        }
        if (!clock.IsAvailable)
        {
            throw new InvalidOperationException("An unavailable clock cannot generate musical signals.");
        }
        if (beatsPerBar < 1)
        {
            throw new ArgumentOutOfRangeException(nameof(beatsPerBar));
        }
        if (cyclesPerBeat is null)
        {
            throw new ArgumentNullException(nameof(cyclesPerBeat));
        }

        var subdivisions = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var (id, cycles) in cyclesPerBeat)
        {
            if (string.IsNullOrWhiteSpace(id) || !double.IsFinite(cycles) || cycles <= 0)
            {
                throw new ArgumentException("Subdivision IDs and cycles-per-beat must be valid.");
            }
            // Using absolute beats keeps non-integer subdivisions continuous across beat
            // boundaries. Example: beat 3, phase 0.25, at 1.5 cycles per beat gives 4.875, which
            // is phase 0.875.
            var value = (clock.BeatIndex + clock.BeatPhase) * cycles;
            subdivisions[id] = value - Math.Floor(value);
        }

        // Example: beat 6, phase 0.5, with 4 beats per bar gives bar 1 and a bar phase of (2 +
        // 0.5) / 4 = 0.625.
        var barIndex = clock.BeatIndex / beatsPerBar;
        var barPhase = (clock.BeatIndex % beatsPerBar + clock.BeatPhase) / beatsPerBar;
        return new MusicalClockSignals(
            clock.BeatPhase,
            barPhase,
            clock.BeatIndex,
            barIndex,
            subdivisions);
    }
}
