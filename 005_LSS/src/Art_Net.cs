using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

// Art-Net discovery as the ArtNet mapping panel's search runs it: an ArtPoll sent on UDP 6454 and
// the ArtPollReply packets of the nodes that answer.
namespace Art_Net.Nodes
{
    /// <summary>
    /// The node data an ArtPollReply carries (Art-Net 4 layout): its IP address, names and MAC.
    /// </summary>
    public sealed class ArtPollReply
    {
        public const int Length = 239;

        public byte[] IPAddress { get; set; } = new byte[4];
        public string ShortName { get; set; } = "";
        public string LongName { get; set; } = "";
        public byte[] MAC { get; set; } = new byte[6];

        /// <summary>
        /// Reads a reply packet; null when the data is no ArtPollReply.
        /// </summary>
        public static ArtPollReply? Parse(byte[] data, int length)
        {
            if (length < 207 || !OpPoll.HasHeader(data, OpPoll.OpPollReply))
                return null;

            var reply = new ArtPollReply
            {
                IPAddress = data[10..14],
                ShortName = ReadString(data, 26, 18),
                LongName = ReadString(data, 44, 64),
                MAC = data[201..207],
            };
            return reply;
        }

        public byte[] ToBytes()
        {
            var data = new byte[Length];
            OpPoll.WriteHeader(data, OpPoll.OpPollReply);
            Array.Copy(IPAddress, 0, data, 10, 4);
            // The port, low byte first.
            data[14] = 0x36;
            data[15] = 0x19;
            Encoding.ASCII.GetBytes(ShortName, 0, Math.Min(ShortName.Length, 17), data, 26);
            Encoding.ASCII.GetBytes(LongName, 0, Math.Min(LongName.Length, 63), data, 44);
            Array.Copy(MAC, 0, data, 201, 6);
            return data;
        }

        static string ReadString(byte[] data, int offset, int length)
        {
            int end = Array.IndexOf(data, (byte)0, offset, length);
            return Encoding.ASCII.GetString(data, offset, (end < 0 ? offset + length : end) - offset);
        }
    }

    /// <summary>
    /// An ArtPoll: the request every node answers with an ArtPollReply. ArtPollReply holds the
    /// poller's own node data.
    /// </summary>
    public sealed class OpPoll
    {
        public const ushort OpPollRequest = 0x2000;
        public const ushort OpPollReply = 0x2100;
        public const ushort ProtocolVersion = 14;

        static readonly byte[] Id = Encoding.ASCII.GetBytes("Art-Net\0");

        public ArtPollReply ArtPollReply { get; set; } = new ArtPollReply();

        /// <summary>
        /// Flags: bit 1 asks the nodes to send a reply whenever their state changes.
        /// </summary>
        public byte TalkToMe { get; set; }

        public byte[] ToBytes()
        {
            var data = new byte[14];
            WriteHeader(data, OpPollRequest);
            data[10] = ProtocolVersion >> 8;
            data[11] = ProtocolVersion & 0xFF;
            data[12] = TalkToMe;
            return data;
        }

        internal static void WriteHeader(byte[] data, ushort opCode)
        {
            Array.Copy(Id, data, Id.Length);
            // The op code, low byte first.
            data[8] = (byte)(opCode & 0xFF);
            data[9] = (byte)(opCode >> 8);
        }

        internal static bool HasHeader(byte[] data, ushort opCode)
        {
            if (data.Length < 10)
                return false;
            for (int i = 0; i < Id.Length; i++)
                if (data[i] != Id[i])
                    return false;
            return data[8] == (opCode & 0xFF) && data[9] == opCode >> 8;
        }
    }

    /// <summary>
    /// Opens the UDP socket the discovery runs on.
    /// </summary>
    public sealed class UdpView
    {
        /// <summary>
        /// A socket bound to the address and port, allowed to broadcast.
        /// </summary>
        public Socket Open(IPAddress localAddress, int port)
        {
            var socket = new Socket(localAddress.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
            socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.EnableBroadcast = true;
            socket.Bind(new IPEndPoint(localAddress, port));
            return socket;
        }
    }
}

namespace Art_Net.Protocols
{
    using Art_Net.Nodes;

    /// <summary>
    /// Sends ArtPolls and collects the ArtPollReplies on one socket.
    /// </summary>
    public sealed class Receiver : IDisposable
    {
        readonly Socket socket;
        readonly bool ownsSocket;

        public Receiver(Socket socket, bool ownsSocket)
        {
            this.socket = socket;
            this.ownsSocket = ownsSocket;
        }

        /// <summary>
        /// Where the polls go: the limited broadcast address on the Art-Net port by default.
        /// </summary>
        public IPEndPoint PollTarget { get; set; } = new IPEndPoint(IPAddress.Broadcast, 6454);

        public IPAddress LocalIP => ((IPEndPoint)socket.LocalEndPoint!).Address;

        public void SendPoll(OpPoll poll)
        {
            socket.SendTo(poll.ToBytes(), PollTarget);
        }

        /// <summary>
        /// Collects the replies that come within the time (ms). Returns 0, or the socket error
        /// code when receiving failed for another reason than the time running out.
        /// </summary>
        public int ReceivePollReply(int timeout, out ArtNetNode[] results)
        {
            var nodes = new List<ArtNetNode>();
            var buffer = new byte[1024];
            DateTime end = DateTime.UtcNow.AddMilliseconds(timeout);
            int error = 0;

            while (true)
            {
                int left = (int)(end - DateTime.UtcNow).TotalMilliseconds;
                if (left <= 0)
                    break;
                socket.ReceiveTimeout = left;
                try
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int length = socket.ReceiveFrom(buffer, ref from);
                    var reply = ArtPollReply.Parse(buffer, length);
                    if (reply != null)
                        nodes.Add(new ArtNetNode(reply));
                }
                catch (SocketException ex)
                {
                    if (ex.SocketErrorCode != SocketError.TimedOut && ex.SocketErrorCode != SocketError.WouldBlock)
                        error = (int)ex.SocketErrorCode;
                    break;
                }
            }

            results = nodes.ToArray();
            return error;
        }

        public void Disconnect()
        {
            if (ownsSocket)
                socket.Close();
        }

        public void Dispose() => Disconnect();
    }
}
