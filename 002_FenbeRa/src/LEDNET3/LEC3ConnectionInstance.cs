/*
 * Manages the encrypted UDP channel of one device connection on top of a TCP transport
 * communicator. StartConnection works out the UDP endpoint, initializes the crypter and sends its
 * key material over TCP. ProcessIncomingTcpCommand then handles the status replies for states 7
 * and 200, and the state 200 reply opens the UDP socket. TasksPerFrame drains incoming UDP
 * datagrams and then flushes pending outgoing data. A pending mapping packet goes out only after a
 * type 8 datagram has set the relogin flag, and any pending partition packet follows it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using FenbeRa.Ethernet;
using FenbeRa.LEDNET3.LEC3Communicators;
using static FenbeRa.LEDNET3.LEC3FrameStructs;
using static FenbeRa.LEDNET3.LEC3Structs;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3;

internal sealed partial class LEC3ConnectionInstance : ILEC3ConnectionInstance
{
    private SoltetixUDPSocket? _udpSocket;
    private IPEndPoint _udpEndpoint;
    /// <summary>
    /// Set by an accepted type 8 datagram and cleared after each outgoing command send, so each
    /// type 8 datagram allows at most one mapping send.
    /// </summary>
    private bool _tcpReloginPacketReceived;
    private byte[]? _udpOutgoingCmdPacket;
    private byte[]? _udpIncomingCmdPacket;
    /// <summary>
    /// Partition byte of the last accepted type 8 datagram, used to ignore repeats of it; Suicide
    /// resets it.
    /// </summary>
    private byte? _partitionStartReceivedPacket;
    private long _lastTcpReloginReceivedTime;
    private long _lastUdpOutgoingDataSent;
    private long _lastCommunicaionTime;
    private LEC3Crypter _lec3Crypter = new();
    private LEC3StaticCmd _tempCommand = new();
    private DALDARELCompleteFrame _tempCompletedFrame = new();
    private ByteArray _tempCompressedData = new();
    /// <summary>
    /// Reused receive buffer, so each datagram is parsed before the next Recv overwrites it.
    /// </summary>
    private byte[] _tempRawCmdData = new byte[2048];
    /// <summary>
    /// Holds at most one command, because each new type 3 command replaces any earlier one.
    /// </summary>
    private List<LEC3Command> _tempCommandList = new();

    public LEC3ConnectionInstance()
    {
    }

    public bool TcpReloginPacketTimeout(ILEC3TransportCommunicator ltc)
    {
        // For example, with a 5000 ms timeout and the last packet at 10000 ms, this returns true
        // once the clock passes 15000.
        return MiscSystemUtils.CurrentTimeMs > _lastCommunicaionTime + ltc.TcpReloginTimeoutMs();
    }

    public bool StartConnection(ILEC3TransportCommunicator ltc)
    {
        // The port comes from the device serial number, and CurrentConfig must not be null here,
        // or .Value throws.
        _udpEndpoint = new IPEndPoint(ltc.GetTargetAddress(), LEC3UdpManager.GetPortForDevice(ltc.CurrentConfig()!.Value.blConfig.SerialNumber));
        // The crypter must be initialized before its key, nonce and counter are sent.
        _lec3Crypter.Init();
        ltc.SendCommand(7, 2000);
        ltc.TcpCommunicator().SendChaChaKey(ltc.GetConfig(), _lec3Crypter.Key, _lec3Crypter.Nonce, _lec3Crypter.Counter);

        PacketArrived();
        return true;
    }

    public void TasksPerFrame(ILEC3TransportCommunicator ltc)
    {
        EmptyUdpIncomingSocket();
        SendUdpOutgoingPacket(ltc);
    }

    public bool ProcessIncomingTcpCommand(ILEC3TransportCommunicator ltc, LEC3Command cmd, byte[] cmdData, int cmdDataLength)
    {
        if (ltc.CommsState() == 7u && cmd.CmdType == 7u)
        {
            // A status reply must be exactly two bytes, with a zero first byte meaning success;
            // anything else throws.
            if (cmd.CmdData.Length != 2)
                throw new Exception("Receiving ChaCha20 Status Failed, Cmd data len not 1");

            if (cmd.CmdData[0] != 0)
                throw new Exception("Receiving ChaCha20 Status Failed, We Got: " + cmd.CmdData[0]);

            EZLogger.Info(ltc.SerialNumber() + ": Succesfully got the ChaCha20 Status.");

            TcpReloginPacketReceived(ltc);
            PacketArrived();
            return true;
        }
        else if (ltc.CommsState() == 200u && cmd.CmdType == 200u)
        {
            if (cmd.CmdData.Length != 2)
                throw new Exception("Couldnt init UDP, UDP Port Status Len not 2");

            if (cmd.CmdData[0] != 0)
                throw new Exception("Couldnt init UDP, UDP Port Status Not 0, We got: " + cmd.CmdData[0]);

            // The socket is created only after a successful status reply and is bound on all
            // interfaces to the device's port.
            _udpSocket = new SoltetixUDPSocket(true, 2);
            _udpSocket.Bind(IPAddress.Any, _udpEndpoint.Port, true);

            SendInitialUdpPacket();

            EZLogger.Info(ltc.SerialNumber() + ": Game UDP Port is " + _udpEndpoint.Port + " Status Good.");

            ltc.SetUdpOpenedAndEstablished();
            PacketArrived();
            return true;
        }

        return false;
    }

    public bool FetchOrGetUnprocessedCommands(ILEC3TransportCommunicator ltc, List<LEC3Command> cmdList)
    {
        // Moves command references into cmdList and returns true only when any were moved.
        List<LEC3Command> commandsToProcess = _tempCommandList;

        commandsToProcess.ForEach(x => cmdList.Add(x));

        if (commandsToProcess.Count > 0)
        {
            commandsToProcess.Clear();
            return true;
        }
        else
        {
            return false;
        }
    }

    public bool ProcessIncomingTcpPacket(ILEC3TransportCommunicator ltc, byte[] cmdData)
    {
        return false;
    }

    public bool ProcessIncomingMappingPacket(ILEC3TransportCommunicator ltc, byte[] cmdData)
    {
        // Replaces any mapping packet still pending; it is sent now if the relogin flag is already
        // set, or on a later frame.
        _udpOutgoingCmdPacket = cmdData;
        SendUdpOutgoingPacket(ltc);
        return true;
    }

    public bool ProcessIncomingStartPartitionPacket(ILEC3TransportCommunicator ltc, byte[] cmdData)
    {
        // Kept until the next mapping send, which forwards it right after the command.
        _udpIncomingCmdPacket = cmdData;
        return true;
    }

    public bool EncryptUdpOutputData(byte[] data, out byte[] dataOutput)
    {
        // The output is sized to the input; the output wrapper starts with a used length of 0.
        dataOutput = new byte[data.Length];

        ByteArray input = new ByteArray(data, data.Length);
        ByteArray output = new ByteArray(dataOutput, 0);

        _lec3Crypter.EncryptFast(input, output);
        return true;
    }

    public void Suicide()
    {
        if (_udpSocket != null)
        {
            EZLogger.Info(_udpEndpoint.Address.ToString() + " Killing UDP on port " + _udpEndpoint.Port);

            _udpSocket.Close();
            _udpSocket = null;
        }

        _partitionStartReceivedPacket = null;
    }

    private void SendUdpOutgoingPacket(ILEC3TransportCommunicator ltc)
    {
        // Both a relogin flag and a pending mapping packet are required.
        if (!_tcpReloginPacketReceived || _udpOutgoingCmdPacket == null) return;
        SendUdpCommandToDevice(ltc, _udpOutgoingCmdPacket);
        _udpOutgoingCmdPacket = null;
        _tcpReloginPacketReceived = false;

        if (_udpIncomingCmdPacket != null)
        {
            SendUdpPacket(ltc, _udpIncomingCmdPacket);
            _udpIncomingCmdPacket = null;
        }
    }

    private bool SendUdpCommandToDevice(ILEC3TransportCommunicator ltc, byte[] data)
    {
        if (_udpSocket == null) return false;
        // Command type 0x0A carries the crypter's CRPT payload, split into packets of at most 1450
        // bytes.
        uint cmdType = 0x0A;

        _tempCommand.InitAndCopyDataFrom(cmdType, _lec3Crypter.CreateCRPTCmd(data));
        return _udpSocket.SendSplitToPackets(_tempCommand.Data.Array, _tempCommand.Data.UsedLength, _udpEndpoint, 1450);
    }

    public bool SendUdpPacket(ILEC3TransportCommunicator ltc, byte[] data)
    {
        // Throttles sends to one per 25 ms: if the last send was at 1000, a call at 1020 returns
        // false and one at 1025 proceeds.
        if (_udpSocket == null || MiscSystemUtils.CurrentTimeMs < _lastUdpOutgoingDataSent + 25) return false;

        ByteArray compressedData = _lec3Crypter.Compress(data);
        // The checksum and raw length are taken from the uncompressed data and the compressed
        // length from the compressed buffer. The whole frame is then encrypted and sent as type
        // 0x09.
        _tempCompletedFrame.SetFrameData(LEC3Utils.CountChecksum(data, (uint)data.Length), (uint)compressedData.UsedLength, (uint)data.Length, compressedData);
        _lec3Crypter.EncryptFast(_tempCompletedFrame.CompleteFrame, _tempCompressedData);

        // The timestamp is stamped before sending, so a failed send still counts toward the
        // throttle.
        _lastUdpOutgoingDataSent = MiscSystemUtils.CurrentTimeMs;

        this._tempCommand.InitAndCopyDataFrom(0x09, _tempCompressedData);

        return _udpSocket.SendSplitToPackets(this._tempCommand.Data.Array, this._tempCommand.Data.UsedLength, _udpEndpoint, 1450);
    }

    private void EmptyUdpIncomingSocket()
    {
        if (_udpSocket == null) return;

        int readResult = 0;

        do
        {
            readResult = _udpSocket.Recv(_tempRawCmdData);
            // A zero read means the socket is empty and ends the drain for this frame.
            if (readResult == 0) return;
            PacketArrived();

            LEC3Command lec3Command = new LEC3Command();

            // A datagram that fails to parse stops the drain, and any later datagrams wait for the
            // next frame.
            if (!lec3Command.TryConvertFromRaw(_tempRawCmdData, readResult))
                return;

            if (lec3Command.CmdType == 8u)
            {
                // A type 8 datagram is accepted when no partition is recorded, when its first byte
                // differs from the recorded one, or when the time window has passed. A repeat of
                // the same byte inside the window is ignored.
                if (!_partitionStartReceivedPacket.HasValue || _partitionStartReceivedPacket.Value != lec3Command.CmdData[0] || MiscSystemUtils.CurrentTimeMs > _lastTcpReloginReceivedTime + 100)
                {
                    _tcpReloginPacketReceived = true;
                    _partitionStartReceivedPacket = lec3Command.CmdData[0];
                }
            }

            if (lec3Command.CmdType == 3u)
            {
                // Builds a new list without the earlier type 3 commands, so only the newest one
                // stays.
                _tempCommandList = _tempCommandList.Where(x => x.CmdType != 3u).ToList();
                _tempCommandList.Add(lec3Command);
            }

        } while (readResult != 0);
    }

    private void SendInitialUdpPacket()
    {
        if (_udpSocket == null) return;

        try
        {
            // Layout: four ASCII bytes followed by two 32-bit zero integers, 12 bytes in all.
            byte[] initialData = new byte[12];

            Encoding.ASCII.GetBytes("siao").CopyTo(initialData, 0);
            BitConverter.GetBytes(0).CopyTo(initialData, 4);
            BitConverter.GetBytes(0).CopyTo(initialData, 8);
            
            _udpSocket.Send(initialData, 0, initialData.Length, _udpEndpoint);
        }
        catch (Exception e)
        {
            // A failure is only printed, and setup goes on without the initial packet.
            System.Console.WriteLine(e.Message);
        }
    }

    private void PacketArrived()
    {
        // This timestamp is the basis for TcpReloginPacketTimeout.
        _lastCommunicaionTime = MiscSystemUtils.CurrentTimeMs;
    }
}
