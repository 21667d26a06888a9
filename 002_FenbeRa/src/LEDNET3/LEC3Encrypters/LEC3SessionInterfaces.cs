using System.Collections.Generic;
using System.Net;
using FenbeRa.Ethernet;
using FenbeRa.LEDNET3.LEC3Keys;

namespace FenbeRa.LEDNET3
{
    // What each encryption scheme asks of the device it runs for, under the names its own class
    // uses. LEC3DeviceHidden is all of them.

    /// <summary>
    /// The device as the AES scheme (AesFrameEncryption) sees it.
    /// </summary>
    internal interface ControllerSession
    {
        IPAddress GetAddress();
        LEC3Key GetKeySender();
        SoltetixAsyncTCPSocket GetSocket();
        void SetPendingCommand(uint cmd, int timeoutMs);
        uint GetPendingCommand();
        void MarkInitialized();
    }

    /// <summary>
    /// The device as the ChaCha20-over-TCP scheme (EncryptedFrameCmdProcessor) sees it.
    /// </summary>
    internal interface LEC3Connection
    {
        LEC3Key GetKeyExchange();
        SoltetixAsyncTCPSocket GetTransport();
        void WaitForResponse(uint cmd, int timeoutMs);
        uint GetAwaitedResponse();
        long GetWaitTime();
        void ResponseReceived();
    }

    /// <summary>
    /// The device as the ChaCha20-over-UDP scheme with partition packets (LEC3ConnectionInstance)
    /// sees it.
    /// </summary>
    internal interface ILEC3TransportCommunicator
    {
        uint CommsState();
        LEC3Structs.LEC3Config? CurrentConfig();
        SoltetixAsyncTCPSocket GetConfig();
        IPAddress GetTargetAddress();
        void SendCommand(uint cmd, int timeoutMs);
        string SerialNumber();
        void SetUdpOpenedAndEstablished();
        long TcpReloginTimeoutMs();
        LEC3Key TcpCommunicator();
    }

    // What LEC3Device asks of each scheme, under the names each scheme's class uses.

    internal interface IFrameEncryption
    {
        bool CheckReady(ControllerSession ctl);
        bool Initialize(ControllerSession ctl);
        void OnConnected(ControllerSession ctl);
        bool HandleFrame(ControllerSession ctl, LEC3Command frame, byte[] buffer, int len);
        bool HandleFrames(ControllerSession ctl, List<LEC3Command> frame_list);
        bool SendCryptedFrame(ControllerSession ctl, byte[] out_buffer);
        bool SendData(ControllerSession ctl, byte[] out_buffer);
        bool SendRawData(ControllerSession ctl, byte[] out_buffer);
        bool Encrypt(byte[] in_buffer, out byte[] out_buffer);
        void Disconnect();
    }

    internal interface ILEC3CmdProcessor
    {
        bool ShouldReconnect(LEC3Connection connection);
        bool Initialize(LEC3Connection connection);
        void Update(LEC3Connection connection);
        bool ProcessCommand(LEC3Connection connection, LEC3Command command, byte[] data, int length);
        bool ProcessCommands(LEC3Connection connection, List<LEC3Command> commands);
        bool SendFrameData(LEC3Connection connection, byte[] data);
        bool SendRawFrame(LEC3Connection connection, byte[] data);
        bool SendAuxiliaryData(LEC3Connection connection, byte[] data);
        bool Encrypt(byte[] data, out byte[] encrypted);
        void Reset();
    }

    internal interface ILEC3ConnectionInstance
    {
        bool TcpReloginPacketTimeout(ILEC3TransportCommunicator ltc);
        bool StartConnection(ILEC3TransportCommunicator ltc);
        void TasksPerFrame(ILEC3TransportCommunicator ltc);
        bool ProcessIncomingTcpCommand(ILEC3TransportCommunicator ltc, LEC3Command cmd, byte[] cmdData, int cmdDataLength);
        bool FetchOrGetUnprocessedCommands(ILEC3TransportCommunicator ltc, List<LEC3Command> cmdList);
        bool ProcessIncomingTcpPacket(ILEC3TransportCommunicator ltc, byte[] cmdData);
        bool ProcessIncomingMappingPacket(ILEC3TransportCommunicator ltc, byte[] cmdData);
        bool ProcessIncomingStartPartitionPacket(ILEC3TransportCommunicator ltc, byte[] cmdData);
        bool EncryptUdpOutputData(byte[] data, out byte[] dataOutput);
        void Suicide();
    }
}
