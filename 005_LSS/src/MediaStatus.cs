global using AudioLoadError = MediaStatus;

/// <summary>
/// The load state of a show's music file (AudioSynchronizer.GetStatus): read (Ready), or the file
/// is missing, or its header could not be read; the timeline's music label shows the title, "Music
/// not found" or nothing. Nothing saves the numbers: the plain order. The other names are the
/// timeline's names for the same states.
/// </summary>
public enum MediaStatus
{
    Ready,
    TriedToReadButFileMissing,
    TriedToReadButImportFailed,

    Loaded = Ready,
    NotFound = TriedToReadButFileMissing,
}
