using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.Performance;

namespace FenbeRa.LEDNET3.LEC3CmdProcessors
{
    /// <summary>
    /// Turns a frame in the RGB layout (LEC3FrameStructs.LSS_FRAME, the same as an LNT frame) into
    /// the RGBW layout (RGBWFrame.ExportRawRGBW) that the ChaCha20 schemes send.
    /// </summary>
    internal static class FrameDataConverter
    {
        public static ByteArray ConvertRawFrame(byte[] rawFrame)
        {
            var frame = new RGBWFrame();
            using (var stream = new System.IO.MemoryStream(rawFrame))
            {
                frame.ImportFromLNT(stream);
            }
            return frame.ExportRawRGBW();
        }
    }
}
