using System.Runtime.InteropServices;

/// <summary>
/// Under the program's own hidden names: the header of the DMX packet a DmxMapping sends through
/// its device, the packet type and the length of the channel data that follows it.
/// </summary>
public static class dje_zWAPRBTME4VGCSDTAYCT4LPQCUXBA_ejd
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct dje_zEE38Z7BC_ejd
    {
        public uint PacketType;
        public uint DataLength;

        public void qrj(uint packetType, uint dataLength)
        {
            PacketType = packetType;
            DataLength = dataLength;
        }
    }
}
