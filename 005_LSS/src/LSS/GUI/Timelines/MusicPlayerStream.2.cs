/*
 * Exposes a whole sound file, read into memory, as an NAudio wave provider. Reads are done under a
 * lock on the wave player given at construction. Position is counted from dataPosition and snapped
 * to the wave format's block alignment. Close releases the buffer and resets the format and
 * offset.
 */
using System;
using System.IO;
using NAudio.Wave;

namespace LSS.GUI.Timelines
{
    public class MusicPlayerStream : IWaveProvider
    {
        private readonly IWavePlayer mwp;
        private byte[]? buffer;
        private MemoryStream? waveStream;
        private long dataPosition;
        private WaveFormat waveFormat = new WaveFormat();

        public MusicPlayerStream(IWavePlayer wavePlayer, string? filePath)
        {
            mwp = wavePlayer;
            // The whole file is loaded at once, so memory use grows with the file's size.
            buffer = System.IO.File.ReadAllBytes(filePath);
            waveStream = new MemoryStream(buffer);
        }

        public long Position
        {
            get => waveStream.Position - dataPosition;
            set
            {
                // Clamps to the buffer length, then rounds down to a whole block. With NAudio's
                // default format (16-bit stereo, BlockAlign 4), 10 becomes 8.
                value = Math.Min(value, buffer.Length);
                value -= (value % waveFormat.BlockAlign);
                waveStream.Position = value + dataPosition;
            }
        }
        public WaveFormat WaveFormat => waveFormat;

        public IWavePlayer WavePlayer => mwp;

        public int Read(byte[] buffer, int offset, int count)
        {
            // Locks the same player object that the owning player code locks around Stop, Open and
            // Dispose.
            lock (WavePlayer)
            {
                return waveStream.Read(buffer, offset, count);
            }
        }
        public void Close()
        {
            buffer = null;
            if (waveStream != null)
            {
                waveStream.Close();
                waveStream = null;
            }
            waveFormat = new WaveFormat();
            dataPosition = 0;
        }
    }
}
