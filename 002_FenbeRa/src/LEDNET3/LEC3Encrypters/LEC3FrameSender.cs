using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.Performance;

namespace FenbeRa.LEDNET3
{
    /// <summary>
    /// Sends commands on a session's TCP socket, and packs RGBW frames into the RGB frame layout
    /// for controllers that take only that.
    /// </summary>
    internal static class LEC3FrameSender
    {
        public static bool SendCommand(ControllerSession ctl, LEC3Command.Commands cmd, byte[] data)
        {
            var socket = ctl.GetSocket();
            if (socket == null || data == null)
            {
                return false;
            }
            var command = new LEC3Command();
            command.Init((uint)cmd, data);
            return socket.Send(command.ConvertToRaw(), 0);
        }

        /// <summary>
        /// An RGBW frame (RGBWFrame.ExportRawRGBW) in the RGB layout (RGBWFrame.ExportRawRGB).
        /// </summary>
        public static ByteArray PackData(byte[] rgbwFrame)
        {
            var frame = new RGBWFrame();
            using (var stream = new System.IO.MemoryStream(rgbwFrame))
            {
                frame.ImportFromLN2(stream);
            }
            return frame.ExportRawRGB();
        }
    }
}
