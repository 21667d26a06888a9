/*
 * Wraps an IPv4 UDP socket bound to a local endpoint and sends datagrams either at once through
 * SendRaw or, when the dispatcher flag is set, by queueing them on the shared
 * SoltetixSendScheduler together with this instance, the inter-packet delay and an optional
 * split-group id. Bind must succeed before any send, because the send paths treat a null
 * serverEndPoint as unbound. SendRaw keeps two per-address timetables. After a host or network
 * unreachable error, sends to that address are dropped for one second. After a logged error,
 * further error logs for that address are muted for five seconds. Close and a successful Bind
 * clear both tables.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using FenbeRa.SystemUtils;

namespace FenbeRa.Ethernet;

public class SoltetixUDPSocket
{
    /// <summary>
    /// Static, so it is shared by every instance. It is incremented atomically, so each
    /// multi-packet dispatcher send gets its own group id starting at 1, while 0 means the packet
    /// belongs to no group.
    /// </summary>
    private static long _sendSeqCounter;

    // When set, packets are handed to the shared dispatcher instead of being sent directly
    private readonly bool UseDispatcher;

    // Minimal delay between two sequential packets (ms)
    private readonly int minInterPacketDelayMs;

    private Socket? socket;
    /// <summary>
    /// Set only by a successful Bind and cleared by Close. SendRaw and SendSplitToPackets use null
    /// here to mean unbound and return false.
    /// </summary>
    private IPEndPoint? serverEndPoint;

    // Backoff for hosts that are temporarily unreachable
    private readonly ConcurrentDictionary<IPAddress, long> skipSendUntilTickMs = new();
    /// <summary>
    /// Per-address tick (Environment.TickCount64 milliseconds) before which error logs for that
    /// address are suppressed.
    /// </summary>
    private readonly ConcurrentDictionary<IPAddress, long> muteInfoUntilTickMs = new();
    
    public SoltetixUDPSocket()
    {
        UseDispatcher = false;
        minInterPacketDelayMs = 2;
    }

    /// <summary>
    /// A negative delay is clamped to 0.
    /// </summary>
    public SoltetixUDPSocket(bool useDispatcher, int minInterPacketDelayMs = 2)
    {
        UseDispatcher = useDispatcher;
        this.minInterPacketDelayMs = Math.Max(0, minInterPacketDelayMs);
    }

    /// <summary>
    /// The setter replaces the socket without touching serverEndPoint or the backoff tables.
    /// </summary>
    public Socket? Socket
    {
        get => socket;
        set => socket = value;
    }

    public void Close()
    {
        if (socket != null)
            socket.Close();
        socket = null;
        serverEndPoint = null;
        skipSendUntilTickMs.Clear();
        muteInfoUntilTickMs.Clear();
    }

    /// <summary>
    /// On any exception it clears serverEndPoint and returns false, so later sends refuse.
    /// ReceiveTimeout is always 50 ms, while SendTimeout is set only in blocking mode.
    /// </summary>
    public bool Bind(IPAddress address, int port, bool blocking = false)
    {
        EZLogger.Info("UDPSocket::Bind: " + address.ToString() + " : " + port.ToString() + " : " + blocking.ToString());
        try
        {
            serverEndPoint = new IPEndPoint(address, port);
            socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            socket.Blocking = blocking;
            socket.ReceiveTimeout = 50;
            if (blocking)
                socket.SendTimeout = 50;
            socket.Bind(serverEndPoint);
        }
        catch (Exception)
        {
            serverEndPoint = null;
            return false;
        }

        skipSendUntilTickMs.Clear();
        muteInfoUntilTickMs.Clear();
        return true;
    }

    /// <summary>
    /// TickCount64 counts milliseconds since system start, so the backoff deadlines do not move
    /// when the wall clock is changed.
    /// </summary>
    private long TickMs()
    {
        return Environment.TickCount64;
    }

    /// <summary>
    /// Example: SetSkipSend at tick 10,000 with 1000 stores 11,000, so this returns true for ticks
    /// up to 10,999. A null address never skips.
    /// </summary>
    private bool ShouldSkipSend(IPAddress? address)
    {
        if (address == null) return false;
        if (!skipSendUntilTickMs.TryGetValue(address, out var until)) return false;
        return TickMs() < until;
    }

    private void SetSkipSend(IPAddress? address, int addMs)
    {
        if (address == null) return;
        skipSendUntilTickMs[address] = TickMs() + addMs;
    }

    /// <summary>
    /// Returns true when there is no entry or the mute has expired; a null address always logs.
    /// </summary>
    private bool ShouldLogInfo(IPAddress? address)
    {
        if (address == null) return true;
        if (!muteInfoUntilTickMs.TryGetValue(address, out var until)) return true;
        return TickMs() >= until;
    }

    private void MuteInfo(IPAddress? address, int muteMs)
    {
        if (address == null) return;
        muteInfoUntilTickMs[address] = TickMs() + muteMs;
    }

    /// <summary>
    /// On the dispatcher path, true only means the packet was queued, not sent, and the packet
    /// carries no group (false, 0).
    /// </summary>
    public bool Send(byte[] buffer, int offset, int size, IPEndPoint ep)
    {
        // Default path: return result synchronously
        if (!UseDispatcher)
            return SendRaw(buffer, offset, size, ep);

        // Dispatcher path: submit to the dispatcher
        return SoltetixSendScheduler.Instance.TryEnqueue(this, buffer, offset, size, ep, minInterPacketDelayMs, false, 0);
    }
    /// <summary>
    /// Every failure is reported as false, never thrown. A partial send also counts as failure
    /// because count must equal size.
    /// </summary>
    internal bool SendRaw(byte[] buffer, int offset, int size, IPEndPoint ep)
    {
        if (serverEndPoint == null)
            return false;
        var socket = this.socket;
        if (socket == null)
            return false;

        if (ep == null)
            return false;

        if (ShouldSkipSend(ep.Address))
            return false;

        int count = 0;
        try
        {
            count = socket.SendTo(buffer, offset, size, SocketFlags.None, ep);
        }
        catch (SocketException ex)
        {
            // Only these reachability errors start the one-second send backoff; other socket
            // errors are just logged, subject to the five-second mute.
            if (ex.SocketErrorCode == SocketError.HostDown ||
                ex.SocketErrorCode == SocketError.HostUnreachable ||
                ex.SocketErrorCode == SocketError.NetworkUnreachable)
            {
                SetSkipSend(ep.Address, 1000);
                if (ShouldLogInfo(ep.Address))
                {
                    MuteInfo(ep.Address, 5000);
                    EZLogger.Error("Send to " + ep.ToString() + " failed with: " + ex.SocketErrorCode.ToString());
                }

                return false;
            }
            if (ShouldLogInfo(ep.Address))
            {
                MuteInfo(ep.Address, 5000);
                EZLogger.Error("Send failed with: " + ex.ToString());
            }

            return false;
        }
        catch (Exception ex)
        {
            if (ShouldLogInfo(ep.Address))
            {
                MuteInfo(ep.Address, 5000);
                EZLogger.Error("Send failed with: " + ex.ToString());
            }

            return false;
        }

        return (count == size);
    }

    /// <summary> 
    /// Sending array by protocol, split to packets of at most maxPacketSize bytes 
    /// </summary>
    public bool SendSplitToPackets(byte[] buffer, int sizeToSend, IPEndPoint ep, int maxPacketSize)
    {
        if (serverEndPoint == null)
            return false;

        if (ep == null)
            return false;

        // The direct path stops at the first failed chunk, and chunks sent before it stay sent.
        // Example: sizeToSend 2500 with maxPacketSize 1000 sends 1000, 1000 and 500 bytes.
        if (!UseDispatcher)
        {
        int offset = 0;
        int packSize;
        while (offset < sizeToSend)
        {
            packSize = sizeToSend - offset;
            if (packSize > maxPacketSize)
                packSize = maxPacketSize;
            if (!SendRaw(buffer, offset, packSize, ep))
                return false;
            offset += packSize;
        }
        return true;
    }

        int off2 = 0;
        int ps2;
        // A group id is taken only when more than one chunk results, so a single-packet send is
        // enqueued like Send with group 0.
        var splitGroup = sizeToSend > maxPacketSize;
        long groupId = 0;
        if (splitGroup)
        {
            groupId = Interlocked.Increment(ref _sendSeqCounter);
        }
        while (off2 < sizeToSend)
        {
            ps2 = sizeToSend - off2;
            if (ps2 > maxPacketSize)
                ps2 = maxPacketSize;

            // If enqueueing fails, false is returned, and chunks already queued remain in the
            // scheduler.
            if (!SoltetixSendScheduler.Instance.TryEnqueue(this, buffer, off2, ps2, ep, minInterPacketDelayMs, splitGroup, groupId))
                return false;

            off2 += ps2;
        }

        return true;
    }

    /// <summary>
    /// Returns 0 when unbound, when no datagram is pending, or on a SocketException, so 0 does not
    /// tell "no data" apart from an error. Checking Available first keeps a blocking socket from
    /// waiting in Receive.
    /// </summary>
    public int Recv(byte[] data)
    {
        if (socket == null)
            return 0;
        if (socket.Available == 0)
            return 0;

        int res = 0;
        try
        {
            res = socket.Receive(data);
        }
        catch (SocketException) // UDP data error
        {
            res = 0;
        }

        return res;
    }
}
