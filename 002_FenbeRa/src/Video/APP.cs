namespace FenbeRa.Video
{
    /// <summary>
    /// The video code's texts: the RIFF codes an MJPEG file must carry, and log and error
    /// messages.
    /// </summary>
    internal static class APP
    {
        internal const string MjpegFileFOurcc_RIFF = "RIFF";
        internal const string MjpegFileFourcc_TYPE = "AVI ";
        internal const string MjpegFileErrorNotAvi = "The file is not an AVI file";
        internal const string MjpegFileErrorNotContainJpegObject = "The file holds no JPEG frames";
        internal const string MjpegFileErrorNotValid = "The first frame is not a valid JPEG";
        internal const string MjpegFileErrorDecoding = "Error decoding MJPEG file ";
        internal const string VideoHandlerMediaObjectOpened = "Media object opened: ";
        internal const string VideoHandlerVideoIDGotoStreamerID = ", video ID: ";
    }
}
