using System.Collections.Generic;
using System.Net;
using FenbeRa.Ethernet;
using FenbeRa.LEDNET3;
using FenbeRa.LEDNET3.LEC3Keys;

namespace FenbeRa
{
    /// <summary>
    /// The device as the ChaCha20-over-UDP scheme (EthernetLightingDevice) sees it.
    /// </summary>
    internal interface IDevice
    {
        SoltetixAsyncTCPSocket Device_GetChannelId();
        uint Device_GetCommandToExpect();
        void Device_SetCommandToExpect(uint cmd, int timeoutMs);
        LEC3Key Device_GetCommunicator();
        LEC3Structs.LEC3Config? Device_GetConfig();
        string Device_GetConnString();
        IPAddress Device_GetContactIPAddress();
        long Device_GetTimeoutInMaintenance();
        void Device_HandshakeSuccessOccured();
    }

    /// <summary>
    /// What LEC3Device asks of the ChaCha20-over-UDP scheme, under that class's names.
    /// </summary>
    internal interface IDeviceConnection
    {
        bool Device_IsCommunicationTimedOut(IDevice device);
        bool Device_NeedsMaintenance(IDevice device);
        void Device_ProcessCommunication(IDevice device);
        bool Device_HandleCommand(IDevice device, LEC3Command cmd, byte[] inData, int inOffset);
        bool Device_ShouldPostCommands(IDevice device, List<LEC3Command> commandsPostedThisRun);
        bool Device_SendCommand(IDevice device, byte[] data);
        bool Device_SendData(IDevice device, byte[] data);
        bool DeviceHash_ConvertRecvData(byte[] data, out byte[] res);
        void Device_Destroy();
    }
}
