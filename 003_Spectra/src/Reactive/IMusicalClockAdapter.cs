/*
 * Keeps a musical clock state that is advanced or reset by timestamp.
 */
using Spectra.Audio;

namespace Spectra.Reactive;

public interface IMusicalClockAdapter
{
    MusicalClockState Current { get; }

    MusicalClockState Advance(long timestamp);

    void Reset(long timestamp);
}
