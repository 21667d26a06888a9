/*
 * Feeds NAudio with raw bytes from a file that is read entirely into memory when the stream is
 * constructed. Position is counted from dataPosition and aligned to the format's block size. Reads
 * lock the owning wave player, the same object MusicPlayer locks, so a read never overlaps a stop
 * or close done under that lock. The format is NAudio's default WaveFormat, and Close releases the
 * buffer and stream.
 */
using System;
using NAudio.Wave;

namespace LSS.GUI.Timelines
{
    public class MusicPlayerStream : IWaveProvider
    {
        private readonly IWavePlayer pfs;
        private byte[] buffer;
        private System.IO.MemoryStream waveStream;
        private WaveFormat waveFormat = new WaveFormat();
        /// <summary>
        /// This offset is only ever zero in this class, so Position is the raw offset into the file
        /// bytes.
        /// </summary>
        private long dataPosition;

        public MusicPlayerStream(IWavePlayer wavePlayer, string filePath)
        {
            pfs = wavePlayer;


            buffer = System.IO.File.ReadAllBytes(filePath);
            waveStream = new System.IO.MemoryStream(buffer);
        }

        public long Position
        {
            get => waveStream.Position - dataPosition;
            set
            {
                // The position is clamped to the file size and rounded down to a whole block. For
                // example, with a BlockAlign of 4, 1027 becomes 1024.
                value = Math.Min(value, buffer.Length);
                // make sure we don't get out of sync
                value -= (value % waveFormat.BlockAlign);
                waveStream.Position = (value + dataPosition);
            }
        }

        public WaveFormat WaveFormat => waveFormat;

        public IWavePlayer WavePlayer => pfs;

        public int Read(byte[] buffer, int offset, int count)
        {
            // The lock is on the player object, so reads wait while MusicPlayer holds that
            // player's lock.
            lock (WavePlayer)
            {
                return waveStream.Read(buffer, offset, count);
            }
        }

        public void Close()
        {
            // Read and Position both need waveStream, so the object cannot be used after Close.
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
