namespace FenbeRa.Video.MJpeg
{
    /// <summary>
    /// The audio stream of an MJPEG AVI: the file, where its chunks are and the stream's rate and
    /// sample size, set by MJpegFileReader.Open when the file has audio.
    /// </summary>
    public class MJpegAudioReader
    {
        public string Filename { get; set; } = string.Empty;

        public AudioFrameOffset[] AudioFrameOffsets { get; set; } = new AudioFrameOffset[0];

        public int DWAudioRate { get; set; }

        public int DWAudioSampleSize { get; set; }

        /// <summary>
        /// Forgets the stream, so a file without audio leaves nothing from the previous one.
        /// </summary>
        public void Close()
        {
            Filename = string.Empty;
            AudioFrameOffsets = new AudioFrameOffset[0];
            DWAudioRate = 0;
            DWAudioSampleSize = 0;
        }
    }
}
