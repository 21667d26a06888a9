global using MediaStatus = AudioLoadError;
global using ResourceStatuses = AudioLoadError;

/// <summary>
/// Load state of a show's audio file (AudioSynchronizer): Ready once a file is read or none is
/// set, else why reading it failed. The timeline views read it under the names Loaded/Normal and
/// NotFound/Unknown ("Music not found").
/// </summary>
public enum AudioLoadError
{
    Ready = 0,
    TriedToReadButFileMissing = 1,
    TriedToReadButImportFailed = 2,
    Loaded = Ready,
    Normal = Ready,
    NotFound = TriedToReadButFileMissing,
    Unknown = TriedToReadButFileMissing,
}
