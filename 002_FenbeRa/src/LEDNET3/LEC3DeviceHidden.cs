using System;
using System.Net;
using FenbeRa.Ethernet;
using FenbeRa.LEDNET3.LEC3Keys;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3
{
    /// <summary>
    /// The connection state behind a LEC3Device: address, socket, config, key and where the
    /// handshake stands. A handshake step waits for one command number until its deadline; the
    /// encryption schemes set and end those steps through the interfaces below, each under its own
    /// names.
    /// </summary>
    internal sealed class LEC3DeviceHidden : ControllerSession, LEC3Connection, ILEC3TransportCommunicator, IDevice
    {
        public enum Statuses
        {
            ShouldConnect,
            InProgress,
            RequireRhandShake,
            Connected
        }

        public readonly uint privateName;

        private readonly IPAddress ip;
        private readonly int tcpPort;
        private Statuses status = Statuses.ShouldConnect;
        private int inProgressStep;
        private long inProgressStart;
        private long inProgressDeadline;

        public event EventHandler ConnectionChanged;

        public LEC3DeviceHidden(uint privateName, IPAddress ip, int tcpPort)
        {
            this.privateName = privateName;
            this.ip = ip;
            this.tcpPort = tcpPort;
        }

        public IPAddress IP => ip;
        public int TcpPort => tcpPort;
        public LEC3Structs.LEC3Config? Config { get; set; }
        public SoltetixAsyncTCPSocket TcpSocket { get; set; }
        public LEC3Key DALDARELKey { get; set; }

        /// <summary>
        /// How long a running session may go without hearing from the device.
        /// </summary>
        public long DisconnectTimeout { get; set; } = 20000;

        public Statuses Status
        {
            get => status;
            set => status = value;
        }

        public int InProgressStep => inProgressStep;

        public string IP_AddressSt()
        {
            return ip.ToString();
        }

        /// <summary>
        /// Starts a handshake step: the device has timeoutMs to answer with command step.
        /// </summary>
        public void SetInProgress(int step, long timeoutMs)
        {
            inProgressStep = step;
            inProgressStart = MiscSystemUtils.CurrentTimeMs;
            inProgressDeadline = inProgressStart + timeoutMs;
            status = Statuses.InProgress;
        }

        public bool TimedOut()
        {
            return MiscSystemUtils.CurrentTimeMs > inProgressDeadline;
        }

        /// <summary>
        /// Ends the handshake: the session runs and LEC3Device may send.
        /// </summary>
        private void HandshakeDone()
        {
            inProgressStep = 0;
            status = Statuses.Connected;
            ConnectionChanged?.Invoke(this, EventArgs.Empty);
        }

        private uint AwaitedCommand()
        {
            return status == Statuses.InProgress ? (uint)inProgressStep : 0u;
        }

        /// <summary>
        /// Back to the start: the next connect reads the config and key again.
        /// </summary>
        public void Close()
        {
            status = Statuses.ShouldConnect;
            inProgressStep = 0;
            Config = null;
            DALDARELKey = null;
        }

        private string SerialText()
        {
            return Config.HasValue ? Config.Value.blConfig.SerialNumber.ToString() : ip.ToString();
        }

        // ControllerSession
        public IPAddress GetAddress() => ip;
        public LEC3Key GetKeySender() => DALDARELKey;
        public SoltetixAsyncTCPSocket GetSocket() => TcpSocket;
        public void SetPendingCommand(uint cmd, int timeoutMs) => SetInProgress((int)cmd, timeoutMs);
        public uint GetPendingCommand() => AwaitedCommand();
        public void MarkInitialized() => HandshakeDone();

        // LEC3Connection
        public LEC3Key GetKeyExchange() => DALDARELKey;
        public SoltetixAsyncTCPSocket GetTransport() => TcpSocket;
        public void WaitForResponse(uint cmd, int timeoutMs) => SetInProgress((int)cmd, timeoutMs);
        public uint GetAwaitedResponse() => AwaitedCommand();
        public long GetWaitTime() => MiscSystemUtils.CurrentTimeMs - inProgressStart;
        public void ResponseReceived() => HandshakeDone();

        // ILEC3TransportCommunicator
        public uint CommsState() => AwaitedCommand();
        public LEC3Structs.LEC3Config? CurrentConfig() => Config;
        public SoltetixAsyncTCPSocket GetConfig() => TcpSocket;
        public IPAddress GetTargetAddress() => ip;
        public void SendCommand(uint cmd, int timeoutMs) => SetInProgress((int)cmd, timeoutMs);
        public string SerialNumber() => SerialText();
        public void SetUdpOpenedAndEstablished() => HandshakeDone();
        public long TcpReloginTimeoutMs() => DisconnectTimeout;
        public LEC3Key TcpCommunicator() => DALDARELKey;

        // IDevice
        public SoltetixAsyncTCPSocket Device_GetChannelId() => TcpSocket;
        public uint Device_GetCommandToExpect() => AwaitedCommand();
        public void Device_SetCommandToExpect(uint cmd, int timeoutMs) => SetInProgress((int)cmd, timeoutMs);
        public LEC3Key Device_GetCommunicator() => DALDARELKey;
        public LEC3Structs.LEC3Config? Device_GetConfig() => Config;
        public string Device_GetConnString() => SerialText() + " (" + ip + ":" + tcpPort + ")";
        public IPAddress Device_GetContactIPAddress() => ip;
        public long Device_GetTimeoutInMaintenance() => DisconnectTimeout;
        public void Device_HandshakeSuccessOccured() => HandshakeDone();
    }
}
