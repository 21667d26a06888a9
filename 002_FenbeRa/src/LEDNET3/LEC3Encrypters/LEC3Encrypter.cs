using System.Collections.Generic;
using FenbeRa.LEDNET3.LEC3CmdProcessors;

namespace FenbeRa.LEDNET3
{
    /// <summary>
    /// The encryption scheme LEC3Device runs once a controller's config is read, chosen by firmware
    /// version and product type. Init starts the key handshake; CheckStatus true means the session
    /// has failed and is torn down.
    /// </summary>
    internal abstract class LEC3Encrypter
    {
        public abstract bool Init(LEC3DeviceHidden device);
        public abstract bool CheckStatus(LEC3DeviceHidden device);
        public abstract void DoWork(LEC3DeviceHidden device);
        public abstract bool CommandWasReceived(LEC3DeviceHidden device, LEC3Command cmd, byte[] data, int length);
        public abstract bool ReceivedCommands(LEC3DeviceHidden device, List<LEC3Command> commands);
        /// <summary>
        /// A frame in the RGB layout (LEC3FrameStructs.LSS_FRAME).
        /// </summary>
        public abstract void SendFrame(LEC3DeviceHidden device, byte[] frame);
        /// <summary>
        /// A frame in the RGBW layout (RGBWFrame.ExportRawRGBW).
        /// </summary>
        public abstract void SendFrameRGBW(LEC3DeviceHidden device, byte[] frame);
        public abstract void SendDMX(LEC3DeviceHidden device, byte[] dmx);
        public abstract bool EncryptData(byte[] data, out byte[] cryptedData);
        public abstract void Close();
    }

    /// <summary>
    /// Controllers that need no key: the session runs at once and frames go out as plain commands.
    /// </summary>
    internal sealed class LEC3EncrypterDefault : LEC3Encrypter
    {
        public override bool Init(LEC3DeviceHidden device)
        {
            device.MarkInitialized();
            return true;
        }

        public override bool CheckStatus(LEC3DeviceHidden device) => false;
        public override void DoWork(LEC3DeviceHidden device) { }
        public override bool CommandWasReceived(LEC3DeviceHidden device, LEC3Command cmd, byte[] data, int length) => false;
        public override bool ReceivedCommands(LEC3DeviceHidden device, List<LEC3Command> commands) => false;
        public override void SendFrame(LEC3DeviceHidden device, byte[] frame) => LEC3FrameSender.SendCommand(device, LEC3Command.Commands.Frame, frame);
        public override void SendFrameRGBW(LEC3DeviceHidden device, byte[] frame) => LEC3FrameSender.SendCommand(device, LEC3Command.Commands.FrameRGBW, frame);
        public override void SendDMX(LEC3DeviceHidden device, byte[] dmx) => LEC3FrameSender.SendCommand(device, LEC3Command.Commands.DMX, dmx);

        public override bool EncryptData(byte[] data, out byte[] cryptedData)
        {
            cryptedData = null;
            return false;
        }

        public override void Close() { }
    }

    /// <summary>
    /// Firmware 3.0 to 3.3: AES key over RSA, AES-encrypted RGB frames over TCP.
    /// </summary>
    internal sealed class LEC3EncrypterV3 : LEC3Encrypter
    {
        private readonly IFrameEncryption scheme = new AesFrameEncryption();

        public override bool Init(LEC3DeviceHidden device) => scheme.Initialize(device);
        public override bool CheckStatus(LEC3DeviceHidden device) => scheme.CheckReady(device);
        public override void DoWork(LEC3DeviceHidden device) => scheme.OnConnected(device);
        public override bool CommandWasReceived(LEC3DeviceHidden device, LEC3Command cmd, byte[] data, int length) => scheme.HandleFrame(device, cmd, data, length);
        public override bool ReceivedCommands(LEC3DeviceHidden device, List<LEC3Command> commands) => scheme.HandleFrames(device, commands);
        public override void SendFrame(LEC3DeviceHidden device, byte[] frame) => scheme.SendCryptedFrame(device, frame);
        public override void SendFrameRGBW(LEC3DeviceHidden device, byte[] frame) => scheme.SendData(device, frame);
        public override void SendDMX(LEC3DeviceHidden device, byte[] dmx) => scheme.SendRawData(device, dmx);
        public override bool EncryptData(byte[] data, out byte[] cryptedData) => scheme.Encrypt(data, out cryptedData);
        public override void Close() => scheme.Disconnect();
    }

    /// <summary>
    /// Firmware 3.4: ChaCha20 key over RSA, encrypted RGBW frames over TCP.
    /// </summary>
    internal sealed class LEC3EncrypterV3_4 : LEC3Encrypter
    {
        private readonly ILEC3CmdProcessor scheme = new EncryptedFrameCmdProcessor();

        public override bool Init(LEC3DeviceHidden device) => scheme.Initialize(device);
        public override bool CheckStatus(LEC3DeviceHidden device) => scheme.ShouldReconnect(device);
        public override void DoWork(LEC3DeviceHidden device) => scheme.Update(device);
        public override bool CommandWasReceived(LEC3DeviceHidden device, LEC3Command cmd, byte[] data, int length) => scheme.ProcessCommand(device, cmd, data, length);
        public override bool ReceivedCommands(LEC3DeviceHidden device, List<LEC3Command> commands) => scheme.ProcessCommands(device, commands);
        public override void SendFrame(LEC3DeviceHidden device, byte[] frame) => scheme.SendRawFrame(device, frame);
        public override void SendFrameRGBW(LEC3DeviceHidden device, byte[] frame) => scheme.SendFrameData(device, frame);
        public override void SendDMX(LEC3DeviceHidden device, byte[] dmx) => scheme.SendAuxiliaryData(device, dmx);
        public override bool EncryptData(byte[] data, out byte[] cryptedData) => scheme.Encrypt(data, out cryptedData);
        public override void Close() => scheme.Reset();
    }

    /// <summary>
    /// Firmware 3.5, and Reactivo and SPILED2 controllers: ChaCha20 key over RSA, encrypted frames
    /// over UDP paced by the device's sync packets.
    /// </summary>
    internal sealed class LEC3EncrypterV3_5 : LEC3Encrypter
    {
        private readonly IDeviceConnection scheme = new EthernetLightingDevice();

        public override bool Init(LEC3DeviceHidden device) => scheme.Device_NeedsMaintenance(device);
        public override bool CheckStatus(LEC3DeviceHidden device) => scheme.Device_IsCommunicationTimedOut(device);
        public override void DoWork(LEC3DeviceHidden device) => scheme.Device_ProcessCommunication(device);
        public override bool CommandWasReceived(LEC3DeviceHidden device, LEC3Command cmd, byte[] data, int length) => scheme.Device_HandleCommand(device, cmd, data, length);
        public override bool ReceivedCommands(LEC3DeviceHidden device, List<LEC3Command> commands) => scheme.Device_ShouldPostCommands(device, commands);
        public override void SendFrame(LEC3DeviceHidden device, byte[] frame) => scheme.Device_SendCommand(device, FrameDataConverter.ConvertRawFrame(frame).ToArray());
        public override void SendFrameRGBW(LEC3DeviceHidden device, byte[] frame) => scheme.Device_SendCommand(device, frame);
        public override void SendDMX(LEC3DeviceHidden device, byte[] dmx) => scheme.Device_SendData(device, dmx);
        public override bool EncryptData(byte[] data, out byte[] cryptedData) => scheme.DeviceHash_ConvertRecvData(data, out cryptedData);
        public override void Close() => scheme.Device_Destroy();
    }

    /// <summary>
    /// Firmware 3.6 on: as 3.5, with mapping and partition packets over UDP.
    /// </summary>
    internal sealed class LEC3EncrypterV3_6 : LEC3Encrypter
    {
        private readonly ILEC3ConnectionInstance scheme = new LEC3ConnectionInstance();

        public override bool Init(LEC3DeviceHidden device) => scheme.StartConnection(device);
        public override bool CheckStatus(LEC3DeviceHidden device) => scheme.TcpReloginPacketTimeout(device);
        public override void DoWork(LEC3DeviceHidden device) => scheme.TasksPerFrame(device);
        public override bool CommandWasReceived(LEC3DeviceHidden device, LEC3Command cmd, byte[] data, int length) => scheme.ProcessIncomingTcpCommand(device, cmd, data, length);
        public override bool ReceivedCommands(LEC3DeviceHidden device, List<LEC3Command> commands) => scheme.FetchOrGetUnprocessedCommands(device, commands);
        public override void SendFrame(LEC3DeviceHidden device, byte[] frame) => scheme.ProcessIncomingMappingPacket(device, FrameDataConverter.ConvertRawFrame(frame).ToArray());
        public override void SendFrameRGBW(LEC3DeviceHidden device, byte[] frame) => scheme.ProcessIncomingMappingPacket(device, frame);
        public override void SendDMX(LEC3DeviceHidden device, byte[] dmx) => scheme.ProcessIncomingStartPartitionPacket(device, dmx);
        public override bool EncryptData(byte[] data, out byte[] cryptedData) => scheme.EncryptUdpOutputData(data, out cryptedData);
        public override void Close() => scheme.Suicide();
    }
}
