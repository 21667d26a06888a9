/*
 * Keeps a WAV file's header and all its bytes in memory for playback code; Buffer stays null until
 * Open succeeds.
 */
using LSS;
using System;
using System.IO;

namespace LSS.GUI.Timelines;
public class WavePlayerMacOSStream : IDisposable
{
    byte[]? buffer = null;

    public byte[]? Buffer => buffer;

    WaveFileInfo wavInfo;

    public WaveFileInfo WavInfo => wavInfo;

    public bool Open(string filePath)
    {
        wavInfo = default;
        if (!FileHeaderReader.TryReadHeader(out wavInfo, filePath))
        {
            wavInfo = default;
            return false;
        }

        // The buffer holds the whole file, header bytes included.
        buffer = File.ReadAllBytes(filePath);
        return true;
    }

    public void Dispose()
    {
        buffer = null;
        wavInfo = default;
    }

    public void Close()
    {
        buffer = null;
        wavInfo = default;
    }
}
