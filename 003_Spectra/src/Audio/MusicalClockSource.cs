namespace Spectra.Audio;

public enum MusicalClockSource
{
    Unavailable,
    DetectedAudio,
    Manual,
    OfflineBeatGrid,
    External
}
