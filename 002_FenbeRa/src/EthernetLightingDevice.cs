/*
 * Runs an encrypted UDP link to a lighting device after a two-step handshake over the device's
 * communicator. Device_NeedsMaintenance makes a fresh ChaCha20 key, nonce and counter and sends
 * them. The type 7 answer triggers a server reconnect request, and the type 200 answer binds the
 * UDP socket and sends a ping. After that, Device_ProcessCommunication polls incoming packets, and
 * a type 8 packet marks that the device wants data, which releases the pending command vector and
 * then the latest frame. Outgoing payloads are compressed, framed with a checksum, encrypted with
 * the shared key state and split into packets of at most 1450 bytes.
 */
using FenbeRa.Cryptography;
using FenbeRa.Ethernet;
using FenbeRa.LEDNET3;
using FenbeRa.LEDNET3.LEC3Communicators;
using static FenbeRa.LEDNET3.LEC3FrameStructs;
using static FenbeRa.LEDNET3.LEC3Structs;
using FenbeRa.Performance;
using FenbeRa.Performance.FrameTrackers;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Cryptography;

namespace FenbeRa
{
    internal sealed partial class EthernetLightingDevice : IDeviceConnection
    {
        private SoltetixUDPSocket m_udp = null;
        private IPEndPoint m_remoteEndpoint = null;
        /// <summary>
        /// Key, nonce and counter are set once per handshake, and every cipher instance is built
        /// fresh from these three values.
        /// </summary>
        private uint m_chachaCounter = 0;
        /// <summary>
        /// Poll sets this when it accepts a type 8 request, and SendNewChaCha clears it after
        /// sending a command vector; nothing is sent while it is false.
        /// </summary>
        private bool m_hasNewData = false;
        /// <summary>
        /// Pending command payload; a newer one replaces it, and it waits for a type 8 request.
        /// </summary>
        private byte[] m_chachaData = null;
        private int m_currFrameIndex;
        /// <summary>
        /// Only the newest frame from Device_SendData is kept, and it goes out only right after a
        /// command vector.
        /// </summary>
        private byte[] m_currFrameData = null;
        /// <summary>
        /// Id byte of the last accepted type 8 packet, used to ignore repeats of the same request.
        /// </summary>
        private byte? m_discoveryId = null;
        private long m_lastFrameSentTime;
        private long m_lastSentPerfCounter_Ms;
        private long m_lastCommTime;
        private int m_trackerCounter;
        private byte[] m_chachaKey = new byte[32];
        private byte[] m_chachaNonce = new byte[12];
        private MiniLZO2 m_decompressor = new MiniLZO2();
        private DALDARELCompleteFrame m_frameManager = new DALDARELCompleteFrame();
        /// <summary>
        /// Reused output of ConvertDataInPlace; it is only ever grown here, never shrunk.
        /// </summary>
        private ByteArray m_currentEncrypted = new ByteArray();
        private LEC3StaticCmd m_pingCommand = new LEC3StaticCmd();
        private byte[] m_recvBuf = new byte[2048];

        private List<LEC3Command> m_incomingCommands = new List<LEC3Command>();
        private FrameTimeTracker m_outTracker = new FrameTimeTracker() { Name = "Eth send time" };
        private FrameTimeTracker m_inTracker = new FrameTimeTracker() { Name = "Eth recv time" };

        public EthernetLightingDevice()
        {
        }

        public bool Device_IsCommunicationTimedOut(IDevice device)
        {
            // Counts from the last received packet or handshake step; for example, last contact at
            // 10000 with a timeout of 3000 reports timed out from 10001 past that, i.e. 13001.
            return MiscSystemUtils.CurrentTimeMs > m_lastCommTime + device.Device_GetTimeoutInMaintenance();
        }

        public bool Device_NeedsMaintenance(IDevice device)
        {
            // The port comes from the serial number, and the type 200 branch later binds the same
            // port locally.
            m_remoteEndpoint = new IPEndPoint(device.Device_GetContactIPAddress(), LEC3UdpManager.GetPortForDevice(device.Device_GetConfig().Value.blConfig.SerialNumber));

            for (int c = 0; c < m_chachaNonce.Length; c++)
            {
                m_chachaNonce[c] = (byte)RandomNumberGenerator.GetInt32(0, 255);
            }

            for (int a = 0; a < m_chachaKey.Length; a++)
            {
                m_chachaKey[a] = (byte)RandomNumberGenerator.GetInt32(0, 255);
            }
            // GetInt32(int.MaxValue) is never negative, so the cast to uint keeps the counter
            // below 2^31.
            m_chachaCounter = (uint)RandomNumberGenerator.GetInt32(int.MaxValue);

            device.Device_GetCommunicator().SendChaChaKey(device.Device_GetChannelId(), m_chachaKey, m_chachaNonce, m_chachaCounter);
            // The device is told to expect the type 7 key answer, with 2000 as the wait argument.
            device.Device_SetCommandToExpect(7, 2000);

            if (LEC3Device.TrackTimes)
            {
                StaticTimeTrackers.AddTracker(m_inTracker);
                StaticTimeTrackers.AddTracker(m_outTracker);
            }

            // Restarts the timeout clock so the handshake gets a full timeout window.
            Device_CommunicationSuccessOccured();

            return true;
        }

        public void Device_ProcessCommunication(IDevice device)
        {
            // Polling first lets a type 8 request that has just arrived release pending data in
            // this same call.
            Poll();


            SendNewChaCha(device);
        }

        public bool Device_HandleCommand(IDevice device, LEC3Command cmd, byte[] inData, int inOffset)
        {
            // Each branch runs only when the expected type matches the received type; an answer
            // out of order falls through and returns false.
            if (device.Device_GetCommandToExpect() == 7 && cmd.CmdType == 7)
            {
                if (cmd.CmdData.Length != 2)
                    throw new Exception("Returned chacha key data length must be 2");

                if (cmd.CmdData[0] != 0)
                    throw new Exception("Returned data in chacha key answer must be 0, but is: " + cmd.CmdData[0].ToString());

                EZLogger.Info(device.Device_GetConnString() + ": Got confirmation to chacha key reception.");

                device.Device_HandshakeSuccessOccured();
                // The next branch handles the type 200 answer to this request.
                SendServerReconnectRequest(device);
                Device_CommunicationSuccessOccured();
                return true;
            }
            else if (device.Device_GetCommandToExpect() == 200 && cmd.CmdType == 200)
            {
                if (cmd.CmdData.Length != 2)
                    throw new Exception("Returned server reconnect answer length must be 2");

                if (cmd.CmdData[0] != 0)
                    throw new Exception("Returned data in server reconnect answer must be 0, but is: " + cmd.CmdData[0].ToString());

                // The UDP socket exists only from here on, and Poll, SendVector and
                // SendPingViaPerfCounter do nothing while it is null.
                m_udp = new SoltetixUDPSocket(true, 2);
                m_udp.Bind(IPAddress.Any, m_remoteEndpoint.Port, true);

                EZLogger.Info(device.Device_GetConnString() + ": Got confirmation to server reconnect. New bound port:" + m_remoteEndpoint.Port + ", sending ping...");

                device.Device_HandshakeSuccessOccured();
                Device_CommunicationSuccessOccured();

                LEC3Command pingCmd = new LEC3Command()
                {
                    CmdType = 0,
                    CmdData = new byte[0]
                };
                byte[] pingData = pingCmd.ConvertToRaw();
                // An empty type 0 command, sent unencrypted as the first packet on the new socket.
                m_udp.Send(pingData, 0, pingData.Length, m_remoteEndpoint);


                return true;
            }

            return false;
        }

        public bool Device_ShouldPostCommands(IDevice device, List<LEC3Command> commandsPostedThisRun)
        {
            if (m_incomingCommands.Count > 0)
            {
                // Hands over every buffered command and then empties the buffer, so each command
                // is posted once.
                m_incomingCommands.ForEach(new Action<LEC3Command>((c) => commandsPostedThisRun.Add(c)));
                m_incomingCommands.Clear();
                return true;
            }

            return false;
        }

        public bool Device_SendCommand(IDevice device, byte[] data)
        {
            // The payload is only stored here; it goes out once the device has sent a type 8
            // request, which may already be pending.
            m_chachaData = data;
            SendNewChaCha(device);
            return true;
        }

        public bool Device_SendCommand_SkipPerfLog(IDevice device, byte[] cmd)
        {
            // The input arrives compressed and is decompressed here, because SendVector compresses
            // it again; unlike Device_SendCommand, this returns false.
            ByteArray decompressed = LZOHelper.Decompress(cmd);
            m_chachaData = decompressed.ToArray();
            SendNewChaCha(device);
            return false;
        }

        public bool Device_SendData(IDevice device, byte[] data)
        {
            // Nothing is sent here; SendCurrentFrameData sends the newest stored frame after the
            // next command vector.
            m_currFrameData = data;
            return true;
        }

        public bool DeviceHash_ConvertRecvData(byte[] data, out byte[] res)
        {
            // ChaCha20 is symmetric, so received data is decrypted with the same EncryptBytes call
            // and the handshake key state.
            ChaCha20Cipher cipher = new ChaCha20Cipher(m_chachaKey, m_chachaNonce, m_chachaCounter);
            res = new byte[data.Length];
            cipher.EncryptBytes(res, data, res.Length);
            return true;
        }

        public void Device_Destroy()
        {
            if (m_udp != null)
            {
                EZLogger.Info(m_remoteEndpoint.Address + ": Closing socket on port: " + m_remoteEndpoint.Port);
                m_udp.Close();
                m_udp = null;
            }

            // Clearing the id makes the next type 8 packet count as a new request.
            m_discoveryId = null;
        }

        private void SendNewChaCha(IDevice device)
        {
            if (!m_hasNewData || m_chachaData == null)
                return;

            // The order matters: the command vector goes first as type 8, then the pending frame
            // as type 9.
            SendVector(device, m_chachaData);
            m_chachaData = null;
            m_hasNewData = false;
            SendCurrentFrameData(device);
        }

        private void SendCurrentFrameData(IDevice device)
        {
            if (m_currFrameData == null)
                return;

            SendPingViaPerfCounter(device, m_currFrameData);
            // The frame is dropped even if the 25 ms throttle kept it from being sent.
            m_currFrameData = null;
        }

        private bool SendVector(IDevice device, byte[] data)
        {
            if (m_udp == null)
            {
                return false;
            }

            // The payload is compressed and then wrapped with its checksum, compressed length and
            // raw length, and the whole frame is encrypted into m_currentEncrypted.
            ByteArray encrypted = m_decompressor.Compress(data);
            m_frameManager.SetFrameData(LEC3Utils.CountChecksum(data, (uint)data.Length), (uint)encrypted.UsedLength, (uint)data.Length, encrypted);
            ConvertDataInPlace(m_frameManager.CompleteFrame);

            if (LEC3Device.TrackTimes)
                this.m_outTracker.RememberTime(null);

            m_currFrameIndex++;
            m_lastFrameSentTime = MiscSystemUtils.CurrentTimeMs;

            // Sent as command type 8, while frames use type 9; packets are split at 1450 bytes.
            m_pingCommand.InitAndCopyDataFrom(8, m_currentEncrypted);
            return m_udp.SendSplitToPackets(m_pingCommand.Data.Array, m_pingCommand.Data.UsedLength, m_remoteEndpoint, 1450);
        }

        public bool SendPingViaPerfCounter(IDevice device, byte[] data)
        {
            // Throttles frames to one every 25 ms, and a frame that comes too early returns false;
            // for example, after a send at 1000 the next frame can go from 1025.
            if (m_udp == null || MiscSystemUtils.CurrentTimeMs < m_lastSentPerfCounter_Ms + 25) // 25ms = ~40fps max
                return false;

            ByteArray encrypted = m_decompressor.Compress(data);
            m_frameManager.SetFrameData(LEC3Utils.CountChecksum(data, (uint)data.Length), (uint)encrypted.UsedLength, (uint)data.Length, encrypted);
            ConvertDataInPlace(m_frameManager.CompleteFrame);
            m_lastSentPerfCounter_Ms = MiscSystemUtils.CurrentTimeMs;

            m_pingCommand.InitAndCopyDataFrom(9, m_currentEncrypted);
            return m_udp.SendSplitToPackets(m_pingCommand.Data.Array, m_pingCommand.Data.UsedLength, m_remoteEndpoint, 1450);
        }

        private void ConvertDataInPlace(ByteArray data)
        {
            ChaCha20Cipher cipher = new ChaCha20Cipher(m_chachaKey, m_chachaNonce, m_chachaCounter);

            // Grows the output to at least the frame length so EncryptBytes can write the whole
            // frame.
            if (m_currentEncrypted.MaxLength < data.UsedLength)
            {
                m_currentEncrypted.IncreaseMaxSize(data.UsedLength);
            }

            m_currentEncrypted.Clear();
            cipher.EncryptBytes(m_currentEncrypted.Array, data.Array, data.UsedLength);
            m_currentEncrypted.UsedLength = data.UsedLength;
        }


        private void Poll()
        {
            if (m_udp == null)
                return;

            int read = 0;

            do
            {
                // Drains the queued datagrams one by one, and a zero read ends the call.
                read = m_udp.Recv(m_recvBuf);

                if (read == 0)
                    return;

                Device_CommunicationSuccessOccured();

                LEC3Command raw = new LEC3Command();
                // A packet that fails to parse ends this poll, so later datagrams wait for the
                // next call.
                if (!raw.TryConvertFromRaw(m_recvBuf, read))
                    return;

                if (raw.CmdType == 8)
                {
                    if (LEC3Device.TrackTimes)
                        m_inTracker.RememberTime(null);

                    // A request is new if there is no earlier id, if the id byte differs, or if
                    // more than 100 ms have passed since the last command vector; for example, the
                    // same id 80 ms after a send is ignored, and at 150 ms it is accepted.
                    if (!m_discoveryId.HasValue || m_discoveryId.Value != raw.CmdData[0] || MiscSystemUtils.CurrentTimeMs > m_lastFrameSentTime + 100)
                    {
                        m_hasNewData = true;
                        m_discoveryId = raw.CmdData[0];

                        if (LEC3Device.TrackTimes)
                        {
                            m_trackerCounter++;
                            m_outTracker.Counter = m_trackerCounter;
                            m_inTracker.Counter = m_trackerCounter;
                        }
                    }

                }
                else if (raw.CmdType == 3)
                {
                    // Keeps only the newest type 3 command by removing older ones before adding
                    // this one.
                    m_incomingCommands = m_incomingCommands.Where((f) => f.CmdType != 3).ToList();
                    m_incomingCommands.Add(raw);
                }
            }
            while (read != 0);
        }

        private void Device_CommunicationSuccessOccured()
        {
            m_lastCommTime = MiscSystemUtils.CurrentTimeMs;
        }
    }
}
