using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3;

internal sealed partial class LEC3ConnectionInstance
{
    /// <summary>
    /// The device took the ChaCha20 key: asks it over TCP to use the UDP port picked for it
    /// (command 200 with LEC3UDPConfig); its answer opens the UDP socket in
    /// ProcessIncomingTcpCommand.
    /// </summary>
    private void TcpReloginPacketReceived(ILEC3TransportCommunicator ltc)
    {
        _lastTcpReloginReceivedTime = MiscSystemUtils.CurrentTimeMs;
        var udpConfig = new LEC3Structs.LEC3UDPConfig { version = 0x100, udpPort = (ushort)_udpEndpoint.Port };
        ltc.SendCommand(200, 2000);
        ltc.GetConfig().Send(LEC3Structs.LEC3Cmd.CreateCommand(200, MarshalUtils.ConvertStructureToByte(udpConfig)), 0);
    }
}
