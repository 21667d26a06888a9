namespace FenbeRa.Video.MJpeg
{
    /// <summary>
    /// Position of one JPEG frame's data in the file and its length including padding.
    /// </summary>
    public class JPGFrameOffset
    {
        public int FilePos { get; set; }

        public int PaddedLength { get; set; }
    }
}
