namespace Spectra.Capture.TextureShare;

/// <summary>
/// One Spout sender or Syphon directory entry visible to this process. Spout has no app name or
/// uuid of its own, so it passes an empty app name and the raw sender name as the uuid.
/// </summary>
public sealed record AvailableTextureServer(string AppName, string ServerName, string Uuid);
