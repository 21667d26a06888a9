using System.Collections.Generic;

namespace FenbeRa.Video.MJpeg
{
    /// <summary>
    /// Walks an AVI file's chunks and collects what MJpegFileReader needs: the offset of every
    /// video frame ("##dc" or "##db") and audio chunk ("##wb") in the movie list, the frame rate
    /// (from the video stream header's rate/scale, else from the main header's microseconds per
    /// frame) and the audio stream's rate and sample size.
    /// </summary>
    public class DecodeHeader
    {
        private static readonly int VideoStream = RiffParser.ToFourCC("vids");
        private static readonly int AudioStream = RiffParser.ToFourCC("auds");

        private readonly RiffParser riff;
        private int microSecPerFrame;
        private double streamFrameRate;

        public DecodeHeader(RiffParser riff)
        {
            this.riff = riff;
        }

        public List<JPGFrameOffset> FrameOffsets { get; } = new List<JPGFrameOffset>();

        public List<AudioFrameOffset> AudioFrameOffsets { get; } = new List<AudioFrameOffset>();

        public int DWAudioRate { get; private set; }

        public int DWAudioSampleSize { get; private set; }

        /// <summary>
        /// Frames per second; 0 when the file states no rate.
        /// </summary>
        public double FrameRateDouble
        {
            get
            {
                if (streamFrameRate > 0)
                {
                    return streamFrameRate;
                }
                return microSecPerFrame > 0 ? 1000000.0 / microSecPerFrame : 0;
            }
        }

        /// <summary>
        /// Reads every chunk after the RIFF header.
        /// </summary>
        public void ProcessMainAVI()
        {
            riff.Seek(12);
            ProcessElements(riff.DataEnd, false);
        }

        private void ProcessElements(long end, bool inMovie)
        {
            while (riff.ReadChunkHeader(end, out int fourCC, out int length))
            {
                long dataPos = riff.Position;
                int paddedLength = length + (length & 1);

                if (fourCC == RiffTags.List)
                {
                    int listType = riff.ReadInt32();
                    ProcessElements(System.Math.Min(dataPos + length, end), inMovie || listType == RiffTags.MovieList);
                }
                else if (inMovie)
                {
                    AddMovieChunk(fourCC, dataPos, paddedLength);
                }
                else if (fourCC == RiffTags.AviHeader && length >= 4)
                {
                    microSecPerFrame = riff.ReadInt32();
                }
                else if (fourCC == RiffTags.StreamHeader && length >= 48)
                {
                    ReadStreamHeader();
                }

                riff.Seek(dataPos + paddedLength);
            }
        }

        /// <summary>
        /// AVIStreamHeader: fccType, fccHandler, flags, priority and language, initial frames,
        /// scale, rate, start, length, buffer size, quality, sample size.
        /// </summary>
        private void ReadStreamHeader()
        {
            int type = riff.ReadInt32();
            riff.ReadInt32();
            riff.ReadInt32();
            riff.ReadInt32();
            riff.ReadInt32();
            int scale = riff.ReadInt32();
            int rate = riff.ReadInt32();
            riff.ReadInt32();
            riff.ReadInt32();
            riff.ReadInt32();
            riff.ReadInt32();
            int sampleSize = riff.ReadInt32();

            if (type == VideoStream && scale > 0 && rate > 0)
            {
                streamFrameRate = (double)rate / scale;
            }
            else if (type == AudioStream)
            {
                DWAudioRate = rate;
                DWAudioSampleSize = sampleSize;
            }
        }

        private void AddMovieChunk(int fourCC, long dataPos, int paddedLength)
        {
            string kind = RiffParser.FromFourCC(fourCC).Substring(2);
            if (kind == "dc" || kind == "db")
            {
                FrameOffsets.Add(new JPGFrameOffset { FilePos = (int)dataPos, PaddedLength = paddedLength });
            }
            else if (kind == "wb")
            {
                AudioFrameOffsets.Add(new AudioFrameOffset { FilePos = (int)dataPos, PaddedLength = paddedLength });
            }
        }
    }
}
