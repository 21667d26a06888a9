using System.Net;
using System.Threading;
using FenbeRa.Ethernet;
using FenbeRa.SystemUtils;

namespace FenbeRa.LEDNET3
{
    /// <summary>
    /// The device used directly, without the worker task: the file up- and downloaders connect,
    /// write commands and wait for the answers on the caller's thread.
    /// </summary>
    public partial class LEC3Device
    {
        private IPAddress directIP;
        private int directPort = DefaultLEC3TCPPort;
        private long cmdTimeoutMs = 5000;
        private SoltetixAsyncTCPSocket directSocket;

        public LEC3Device()
        {
        }

        public void SetIP(IPAddress ip)
        {
            directIP = ip;
        }

        /// <summary>
        /// The port the file commands go to.
        /// </summary>
        public void SetUDPTarget(int port)
        {
            directPort = port;
        }

        public void SetCmdTimeout(long timeoutMs)
        {
            cmdTimeoutMs = timeoutMs;
        }

        public long GetCmdTimeout()
        {
            return cmdTimeoutMs;
        }

        public SoltetixAsyncTCPSocket GetBaseDevice()
        {
            return directSocket;
        }

        /// <summary>
        /// Connects when not connected yet, trying for up to the command timeout.
        /// </summary>
        public bool EnsureConnected()
        {
            if (directSocket != null && directSocket.IsConnected)
            {
                return true;
            }
            directSocket?.Dispose();
            directSocket = new SoltetixAsyncTCPSocket();
            MeasureDuration md = new MeasureDuration(true);
            while (!directSocket.Connect(directIP, directPort, 1000))
            {
                if (md.MeasuredTime > cmdTimeoutMs)
                {
                    return false;
                }
            }
            return directSocket.BeginAsyncReceiveing(DefaultRecvBufferSize);
        }

        public bool WriteLEC3Cmd(LEC3Command.Commands cmd, byte[] data)
        {
            if (directSocket == null || !directSocket.IsConnected)
            {
                return false;
            }
            LEC3Command command = new LEC3Command();
            command.Init((uint)cmd, data);
            return directSocket.Send(command.ConvertToRaw(), 0);
        }

        /// <summary>
        /// Waits up to timeoutMs for the next received chunk; a timeout of 0 only looks once.
        /// </summary>
        public bool TryRecvLEC3CmdPacket(byte[] buffer, out int size, long timeoutMs)
        {
            size = 0;
            if (directSocket == null)
            {
                return false;
            }
            MeasureDuration md = new MeasureDuration(true);
            while (true)
            {
                if (directSocket.CopyReceivedData(buffer, out size) && size > 0)
                {
                    return true;
                }
                if (md.MeasuredTime >= timeoutMs || !directSocket.IsConnected)
                {
                    return false;
                }
                Thread.Sleep(1);
            }
        }

        public bool TryRecvLEC3CmdPacket(out byte[] buffer, out int size, long timeoutMs)
        {
            buffer = new byte[DefaultRecvBufferSize];
            return TryRecvLEC3CmdPacket(buffer, out size, timeoutMs);
        }

        public void CloseConnection()
        {
            if (directSocket != null)
            {
                directSocket.Disconnect();
                directSocket.Dispose();
                directSocket = null;
            }
        }
    }
}
