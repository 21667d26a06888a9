using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;

namespace FenbeRa
{
    internal sealed partial class EthernetLightingDevice
    {
        /// <summary>
        /// Asks the device over TCP to send and take frames on the UDP port picked for it
        /// (command 200 with LEC3UDPConfig); its answer opens the UDP socket in Device_HandleCommand.
        /// </summary>
        private void SendServerReconnectRequest(IDevice device)
        {
            var udpConfig = new LEC3Structs.LEC3UDPConfig { version = 0x100, udpPort = (ushort)m_remoteEndpoint.Port };
            device.Device_SetCommandToExpect(200, 2000);
            device.Device_GetChannelId().Send(LEC3Structs.LEC3Cmd.CreateCommand(200, MarshalUtils.ConvertStructureToByte(udpConfig)), 0);
        }
    }
}
