/*
 * Runs one process-wide UDP endpoint for the LSS 4 device, plus a plain record type that describes
 * a network adapter. MeshNetwork listens on its own port and hands packets to subscribed handlers.
 * A background thread sends a short announcement to the sibling ports on loopback every 1500 ms
 * and decides whether this instance should hold the shared broadcast port. While it holds that
 * port, packets from remote hosts are delivered locally and relayed to the sibling ports with the
 * sender's IPv4 address prepended. The receive path on the own port strips that prefix again when
 * such a packet arrives from a local address.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;
using System.Linq;
using System.Threading;
using System.Drawing.Printing;
using System.Collections.Concurrent;
using System.Runtime.Serialization.Formatters.Binary;
using System.ComponentModel;
using System.Data;

namespace FenbeRa.Ethernet

{
    /// <summary>
    /// Reachable only through LSS4Instance, since the constructor is private; Dispose stops the
    /// timer loop and closes both listeners.
    /// </summary>
    public sealed class MeshNetwork : IDisposable
    {
        /// <summary>
        /// Port 25000 is the contested broadcast port and the others are per-device listen ports;
        /// when deciding who holds 25000, a device with a lower port number outranks one with a
        /// higher number.
        /// </summary>
        public const int BroadcastPort = 25000;
        public const int MeshPortLSSRemote = 25002;
        public const int MeshPortLSSManagement = 25003;
        public const int MeshPortLSS4 = 25004;

        /// <summary>
        /// Receives the buffer, the count of valid bytes in it and the sender the handler should
        /// treat as the source.
        /// </summary>
        public delegate void UdpReceiveHandler(byte[] data, int size, IPEndPoint remoteEP);

        private static MeshNetwork _lss4Instance;

        private readonly int _udpListenPort;
        private readonly byte _deviceType;
        private readonly int[] _meshForwardPorts;
        private readonly IPAddress[] _localIPv4Addresses;

        private SharedUdpListener _udpSocket;      // listens on _udpListenPort
        private SharedUdpListener _lssUdpListener; // listens on BroadcastPort while this instance owns it
        private Thread _forwardTimerThread;

        private volatile bool _disposed;
        /// <summary>
        /// Set only by TakeLssPort and ReleaseLssPort, read by the timer thread and copied into
        /// byte 8 of each heartbeat.
        /// </summary>
        private volatile bool _ownsLssPortRecently;

        private readonly object _lockObject_ = new object();
        private readonly List<UdpReceiveHandler> _udpReceiveHandlers_ = new List<UdpReceiveHandler>();

        /// <summary>
        /// Tick timestamps where long.MinValue means never seen; UpdateLssOwnership turns that into
        /// an infinite age instead of subtracting and overflowing.
        /// </summary>
        private long _lastLocalLssPacketUtc = long.MinValue;
        private long _lastLssPortTrafficUtc = long.MinValue;

        /// <summary>
        /// Builds the local address list once, so interfaces that come up later are not treated as
        /// local; the timer thread starts last, after the listener exists, so its first heartbeat
        /// already has a socket.
        /// </summary>
        private MeshNetwork(
            int udpListenPort,
            byte deviceType,
            int[] meshForwardPorts)
        {
            _udpListenPort = udpListenPort;
            _deviceType = deviceType;
            _meshForwardPorts = meshForwardPorts;
            _localIPv4Addresses = GetLocalIPv4Addresses().ToArray();

            _udpSocket = new SharedUdpListener(IPAddress.Any, _udpListenPort);
            _udpSocket.Subscribe(OnLocalPortReceive);

            _forwardTimerThread = new Thread(ForwardTimerThread);
            _forwardTimerThread.IsBackground = true;
            _forwardTimerThread.Name = nameof(NetworkAdapter);
            _forwardTimerThread.Start();
        }

        /// <summary>
        /// Mesh announcements are recognised by these bytes at the start of the buffer, while
        /// heartbeats copy only the first seven of them.
        /// </summary>
        private static readonly byte[] HeaderAscii = Encoding.ASCII.GetBytes(nameof(NetworkAdapter));
        private static readonly object _lock_ = new object();

        public static MeshNetwork LSS4Instance
        {
            get
            {
                // The lock makes the lazy creation happen once even when several threads read the
                // property at the same time, and later reads return that same instance.
                lock (_lock_)
                {
                    if (_lss4Instance == null)
                    {
                        _lss4Instance = new MeshNetwork(
                            udpListenPort: MeshPortLSS4,
                            deviceType: (byte)'4',          // LSS 4 device type
                            meshForwardPorts: new[] { MeshPortLSSRemote, MeshPortLSSManagement });
                    }

                    return _lss4Instance;
                }
            }
        }

        /// <summary>
        /// Null is ignored, and the same handler may be added more than once, in which case it is
        /// called once per registration.
        /// </summary>
        public void SubscribeDevicePackets(UdpReceiveHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (_lockObject_)
            {
                _udpReceiveHandlers_.Add(handler);
            }
        }

        /// <summary>
        /// Removes one registration only, so a handler added twice stays subscribed until it is
        /// removed twice.
        /// </summary>
        public void UnsubscribeDevicePackets(UdpReceiveHandler handler)
        {
            if (handler == null)
            {
                return;
            }

            lock (_lockObject_)
            {
                _udpReceiveHandlers_.Remove(handler);
            }
        }

        public bool SendTo(
            byte[] data,
            int offset,
            int size,
            IPEndPoint target)
        {
            // Reads the field once so a concurrent Dispose that nulls it cannot cause a null
            // dereference between the check and the call; after Dispose this returns false.
            SharedUdpListener socket = _udpSocket;

            if (socket == null)
            {
                return false;
            }

            return socket.SendTo(data, offset, size, target);
        }

        private void OnLocalPortReceive(
            byte[] data,
            int size,
            IPEndPoint remoteEP)
        {
            if (data == null || size <= 0)
            {
                return;
            }

            // Any packet on the own port counts as traffic, which keeps UpdateLssOwnership from
            // taking the broadcast port while this port is busy.
            _lastLssPortTrafficUtc = DateTime.UtcNow.Ticks;

            // A mesh announcement only updates priority bookkeeping and never reaches subscribers.
            if (size >= 11 && StartsWithHeader(data, HeaderAscii))
            {
                HandleMeshPacketLocal(data);

                return;
            }

            // Packets from one of this machine's addresses are treated as relayed by a sibling:
            // the first four bytes carry the original sender's IPv4 address and the rest is the
            // payload. For example, a 30-byte datagram yields sender a.b.c.d:25000 and a 26-byte
            // payload, while anything under four bytes is dropped.
            if (IsLocalEndpoint(remoteEP))
            {
                if (size < 4)
                {
                    return;
                }

                byte[] originalPayload = new byte[4];

                Buffer.BlockCopy(
                    data,
                    0,
                    originalPayload,
                    0,
                    4);

                // The prefix carries no source port, so BroadcastPort is used for the rebuilt
                // sender.
                IPEndPoint originalRemote = new IPEndPoint(
                    new IPAddress(originalPayload),
                    BroadcastPort);

                byte[] payload = new byte[size - 4];

                Buffer.BlockCopy(
                    data,
                    4,
                    payload,
                    0,
                    size - 4);

                DeliverPacket(
                    payload,
                    size - 4,
                    originalRemote);

                return;
            }

            // Packets that remote hosts send straight to this port are passed on unchanged.
            DeliverPacket(
                data,
                size,
                remoteEP);
        }

        /// <summary>
        /// Handles the broadcast port while this instance holds it. Local-origin packets and
        /// announcements are dropped, so self-sent or relayed traffic is not fed back into the
        /// mesh. Everything else goes to subscribers first and is then relayed to each sibling
        /// port.
        /// </summary>
        private void DeliverMeshPacket(
            byte[] data,
            int size,
            IPEndPoint remoteEP)
        {
            if (data == null || size <= 0)
            {
                return;
            }

            if (IsLocalEndpoint(remoteEP))
            {
                return;
            }

            if (size >= 11 && StartsWithHeader(data, HeaderAscii))
            {
                return;
            }

            DeliverPacket(
                data,
                size,
                remoteEP);

            ForwardToLocalMeshPorts(
                data,
                size,
                remoteEP.Address);
        }

        /// <summary>
        /// Byte 7 is the sender's device type and byte 8 its ownership flag; the caller has checked
        /// size &gt;= 11, so both indexes are in range. Only a lower-port sender counts: for this
        /// instance on 25004, an owning 'R' (25002) or 'M' (25003) refreshes the timestamp, while
        /// '4' or an unknown type (int.MaxValue) does not.
        /// </summary>
        private void HandleMeshPacketLocal(byte[] data)
        {
            byte senderType = data[7];
            bool hasLss = data[8] == 1;

            if (hasLss && GetLocalPortForDeviceType(senderType) < _udpListenPort)
            {
                _lastLocalLssPacketUtc = DateTime.UtcNow.Ticks;
            }
        }

        private void DeliverPacket(
            byte[] data,
            int size,
            IPEndPoint remoteEP)
        {
            // Handlers are copied under the lock and called outside it, so a handler may subscribe
            // or unsubscribe without deadlocking or changing the list mid-iteration; exceptions
            // from one handler are swallowed so the rest still run.
            UdpReceiveHandler[] handlers;

            lock (_lockObject_)
            {
                handlers = _udpReceiveHandlers_.ToArray();
            }

            foreach (UdpReceiveHandler handler in handlers)
            {
                try
                {
                    handler(data, size, remoteEP);
                }
                catch (Exception)
                {
                }
            }
        }

        private void ForwardToLocalMeshPorts(
            byte[] data,
            int size,
            IPAddress visitorIP)
        {
            // The same prefixed buffer is sent to every sibling port, and the send results are
            // ignored.
            SharedUdpListener socket = _udpSocket;

            if (socket == null)
            {
                return;
            }

            byte[] forwarded = PrefixVisitorIP(
                data,
                size,
                visitorIP);

            foreach (int port in _meshForwardPorts)
            {
                socket.SendTo(
                    forwarded,
                    0,
                    forwarded.Length,
                    new IPEndPoint(
                        IPAddress.Loopback,
                        port));
            }
        }

        /// <summary>
        /// Builds a new buffer of 4 + size bytes, holding four address bytes followed by the
        /// payload, so 20 data bytes become 24. Expects an IPv4 address, whose GetAddressBytes
        /// returns exactly four bytes.
        /// </summary>
        private static byte[] PrefixVisitorIP(
            byte[] data,
            int size,
            IPAddress visitorIP)
        {
            byte[] forwarded = new byte[4 + size];

            Buffer.BlockCopy(
                visitorIP.GetAddressBytes(),
                0,
                forwarded,
                0,
                4);

            Buffer.BlockCopy(
                data,
                0,
                forwarded,
                4,
                size);

            return forwarded;
        }

        // ---------- Heartbeat ----------

        private void SendMeshHeartbeat()
        {
            SharedUdpListener socket = _udpSocket;

            if (socket == null)
            {
                return;
            }

            // The 11 bytes are seven header bytes, the device type at index 7, the ownership flag
            // at 8 and two zero bytes, matching the offsets HandleMeshPacketLocal reads.
            byte[] packet = new byte[11];

            Array.Copy(
                HeaderAscii,
                0,
                packet,
                0,
                7);

            packet[7] = _deviceType;
            packet[8] = _ownsLssPortRecently ? (byte)1 : (byte)0;
            packet[9] = 0;
            packet[10] = 0;

            foreach (int port in _meshForwardPorts)
            {
                socket.SendTo(
                    packet,
                    0,
                    packet.Length,
                    new IPEndPoint(
                        IPAddress.Loopback,
                        port));
            }
        }

        /// <summary>
        /// Runs until Dispose sets _disposed and exits at most one 1500 ms sleep later; a failing
        /// heartbeat or ownership check is swallowed so the loop keeps going.
        /// </summary>
        private void ForwardTimerThread()
        {
            while (!_disposed)
            {
                try
                {
                    SendMeshHeartbeat();
                    UpdateLssOwnership();
                }
                catch (Exception)
                {
                }

                Thread.Sleep(1500);
            }
        }

        // ---------- Broadcast port ownership ----------

        private void UpdateLssOwnership()
        {
            // Ages are in milliseconds, and with the 5000 ms threshold and the 1500 ms tick, a
            // change is acted on after about 5 to 6.5 seconds.
            long now = DateTime.UtcNow.Ticks;

            long localAgeMs = _lastLocalLssPacketUtc == long.MinValue
                ? long.MaxValue
                : (now - _lastLocalLssPacketUtc) / TimeSpan.TicksPerMillisecond;

            long bcastAgeMs = _lastLssPortTrafficUtc == long.MinValue
                ? long.MaxValue
                : (now - _lastLssPortTrafficUtc) / TimeSpan.TicksPerMillisecond;

            // Ownership is released as soon as a higher-ranked owner has been heard within 5 s,
            // but taken only when both ages reach 5 s. For example, 6 s since the last
            // announcement but 2 s since own-port traffic keeps waiting.
            if (_ownsLssPortRecently)
            {
                // A higher-priority local LSS has recently announced itself:
                // hand the broadcast port back.
                if (localAgeMs < 5000)
                {
                    ReleaseLssPort();
                }
            }
            else
            {
                // Take over only when neither a local LSS nor any traffic
                // on the own port has been seen for a while.
                if (localAgeMs >= 5000 && bcastAgeMs >= 5000)
                {
                    TakeLssPort();
                }
            }
        }

        /// <summary>
        /// Does nothing if a listener already exists; if creating one throws, ownership stays false
        /// and the next tick tries again.
        /// </summary>
        private void TakeLssPort()
        {
            lock (_lockObject_)
            {
                if (_lssUdpListener != null)
                {
                    return;
                }

                try
                {
                    _lssUdpListener = new SharedUdpListener(IPAddress.Any, BroadcastPort);
                    _lssUdpListener.Subscribe(DeliverMeshPacket);
                    _ownsLssPortRecently = true;
                }
                catch (Exception)
                {
                    _lssUdpListener = null;
                    _ownsLssPortRecently = false;
                }
            }
        }

        private void ReleaseLssPort()
        {
            lock (_lockObject_)
            {
                // The field and flag are cleared before disposing under the same lock, so no other
                // locked path sees a disposed listener in the field.
                SharedUdpListener listener = _lssUdpListener;
                _lssUdpListener = null;
                _ownsLssPortRecently = false;

                if (listener != null)
                {
                    listener.Dispose();
                }
            }
        }

        // ---------- Misc ----------

        private bool IsLocalEndpoint(IPEndPoint remoteEP)
        {
            // Compares against the addresses captured at construction, and loopback is always
            // among them.
            IPAddress address = remoteEP.Address;

            foreach (IPAddress local in _localIPv4Addresses)
            {
                if (local.Equals(address))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when the array is shorter than the header, and otherwise compares byte by
        /// byte from index 0.
        /// </summary>
        private static bool StartsWithHeader(
            byte[] data,
            byte[] header)
        {
            if (data.Length < header.Length)
            {
                return false;
            }

            for (int i = 0; i < header.Length; i++)
            {
                if (data[i] != header[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Maps a device-type byte to its listen port, and the port doubles as rank, lower meaning
        /// higher priority; unknown types get int.MaxValue, so they never outrank anyone.
        /// </summary>
        private static int GetLocalPortForDeviceType(byte deviceType)
        {
            switch (deviceType)
            {
                case (byte)'M':
                    return MeshPortLSSManagement;

                case (byte)'4':
                    return MeshPortLSS4;

                case (byte)'R':
                    return MeshPortLSSRemote;

                default:
                    return int.MaxValue;
            }
        }

        /// <summary>
        /// Lazily yields loopback first, then the IPv4 unicast addresses of each interface that is
        /// up and is neither loopback nor tunnel. Interfaces whose properties cannot be read are
        /// skipped rather than failing the whole scan.
        /// </summary>
        private static IEnumerable<IPAddress> GetLocalIPv4Addresses()
        {
            yield return IPAddress.Loopback;

            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }

                IPInterfaceProperties properties;

                try
                {
                    properties = networkInterface.GetIPProperties();
                }
                catch
                {
                    continue;
                }

                foreach (UnicastIPAddressInformation address in properties.UnicastAddresses)
                {
                    IPAddress ip = address.Address;

                    if (ip.AddressFamily != AddressFamily.InterNetwork)
                    {
                        continue;
                    }

                    yield return ip;
                }
            }
        }

        public void Dispose()
        {
            // Set before taking the lock so the timer loop stops at its next check; the thread is
            // not joined.
            _disposed = true;

            lock (_lockObject_)
            {
                if (_udpSocket != null)
                {
                    // Nulling the field afterwards makes SendTo, forwarding and heartbeats return
                    // early from then on.
                    _udpSocket.Unsubscribe(OnLocalPortReceive);
                    _udpSocket.Dispose();
                    _udpSocket = null;
                }

                if (_lssUdpListener != null)
                {
                    _lssUdpListener.Dispose();
                    _lssUdpListener = null;
                }

                // Once cleared, packets delivered after this point reach no handler.
                _udpReceiveHandlers_.Clear();
            }
        }
    }

	/// <summary>
	/// Holds a copy of the given IP list together with the adapter's name, description and
	/// connection state.
	/// </summary>
	public struct NetworkAdapter
	{
        private List<IPAddress> listOfIps;
        private string adapterName;
        private string description;
        private Connection isConnected;

        public NetworkAdapter(List<IPAddress> listOfIps, string adapterName, string description, Connection isConnected)
        {
            // The list is copied, so later changes to the caller's list do not show here, but
            // AllIPAddrs returns this copy itself.
            this.listOfIps      = new List<IPAddress>(listOfIps);
            this.adapterName    = adapterName;
            this.isConnected    = isConnected;
            this.description    = description;
        }

        public List<IPAddress> AllIPAddrs    { get { return listOfIps; } }

        /// <summary>
        /// Joins the addresses with " | " and no trailing separator, so two addresses give "a | b";
        /// a null entry contributes an empty string.
        /// </summary>
        public string IpsToString
        {
            get
            {
                string rtn = string.Empty;

                for (int i = 0; i < listOfIps.Count; i++)
                {
                    rtn += listOfIps[i]?.ToString();

                    if (i != listOfIps.Count - 1)
                    {
                        rtn += " | ";
                    }
                }

                return rtn;
            }
        }

        public string AdapterName { get { return adapterName; } }

        public string Description { get { return description; } }

        public Connection Connection { get { return isConnected; } }
    }
}
