using System.Net;
using System.Net.Sockets;

namespace FenbeRa.Ethernet;

public sealed class SharedUdpListener : IDisposable
{
    private static SharedUdpListener? _BroadcastPortListener;

    private readonly Socket _Socket;

    private static readonly object _BroadcastPortListenerLock = new();
    /// <summary>
    /// Created lazily on first access under the lock. If binding fails the field stays null, so
    /// every later access tries to bind again.
    /// </summary>
    public static SharedUdpListener? BroadcastPortListener
    {
        get
        {
            lock (_BroadcastPortListenerLock)
            {
                if (_BroadcastPortListener == null)
                {
                    try
                    {
                        //Bind port 25000 because scanner always broadcasts port 25000
                        _BroadcastPortListener = new SharedUdpListener(IPAddress.Any, 25000);
                    }
                    catch (Exception ex)
                    {
                        _BroadcastPortListener = null;
                        //Port is not free (already binded or network available), ignore and return null
                    }
                }
                return _BroadcastPortListener;
            }
        }
    }

    private readonly Thread _ListenerThread;

    private volatile bool _IsDisposing;

    private readonly List<UdpReceiveHandler> _Listeners = new();
    private readonly object _ListenersLock = new();

    /// <summary>
    /// Create shared UDP listener 
    /// </summary>
    /// <param name="bindAddress"></param>
    /// <param name="port"></param>
    public SharedUdpListener(IPAddress bindAddress, int port)
    {
        _Socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        _Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.IpTimeToLive, true);
        _Socket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

        try
        {
            // On bind failure the socket is closed before rethrowing, and no receiver thread is
            // started.
            _Socket.Bind(new IPEndPoint(bindAddress, port));
        }
        catch (Exception)
        {
            _Socket.Close(); //Fatal error, release socket
            throw;
        }

        _ListenerThread = new Thread(this.ListenLeftBroadcast);
        // Background thread, so a blocked receive never keeps the process alive.
        _ListenerThread.IsBackground = true;
        _ListenerThread.Name = "Left scanner Broadcast Port Listener";
        _ListenerThread.Start();
    }

    /// <summary>
    /// Subscribe a delegate to be executed when UDP packet arrives
    /// </summary>
    /// <param name="handler"></param>
    public void Subscribe(UdpReceiveHandler handler)
    {
        if (handler == null)
            return;

        lock (_ListenersLock)
        {
            // Duplicates are not checked, so a handler added twice is called twice per datagram.
            _Listeners.Add(handler);
        }
    }

    /// <summary>
    /// Unsubscribe a delegate previously added
    /// </summary>
    /// <param name="handler"></param>
    public void Unsubscribe(UdpReceiveHandler handler)
    {
        if (handler == null)
            return;

        lock (_ListenersLock)
        {
            // Removes one occurrence only; an unknown handler is ignored.
            _Listeners.Remove(handler);
        }
    }

    /// <summary>
    /// Delegate definition for listeners
    /// </summary>
    /// <param name="data"></param>
    /// <param name="size"></param>
    /// <param name="remoteEP"></param>
    public delegate void UdpReceiveHandler(byte[] data, int size, IPEndPoint remoteEP);

    /// <summary>
    /// Send data to a target using Socket.SendTo() method
    /// </summary>
    /// <param name="data"></param>
    /// <param name="offset"></param>
    /// <param name="size"></param>
    /// <param name="target"></param>
    /// <returns></returns>
    public bool SendTo(byte[] data, int offset, int size, IPEndPoint target)
    {
        // Only null arguments and SocketException give false; an out-of-range offset or size still
        // throws.
        if (data == null || target == null)
        {
            return false;
        }

        try
        {
            _Socket.SendTo(data, offset, size, SocketFlags.None, target);
            return true;
        }
        catch (SocketException)
        {
            return false;
        }
    }

    /// <summary>
    /// Receiver thread function
    /// </summary>
    private void ListenLeftBroadcast()
    {
        while (!_IsDisposing)
        {
            try
            {
                // 65535 bytes fits any UDP datagram, so none is cut short.
                byte[] buffer = new byte[65535];
                EndPoint tempEP = new IPEndPoint(IPAddress.Any, 0);
                int size = _Socket.ReceiveFrom(buffer, ref tempEP);

                if (size <= 0)
                    continue;

                // Each delivery gets its own array of exactly size bytes.
                var packetData = new byte[size];
                Buffer.BlockCopy(buffer, 0, packetData, 0, size);

                NotifyListeners(packetData, size, (IPEndPoint)tempEP);
            }
            catch (SocketException)
            {
                // Dispose closes the socket, which makes the blocked ReceiveFrom throw; the flag
                // tells that apart from an ordinary error.
                if (_IsDisposing)
                    break;

                Thread.Sleep(10); //handle non-critical exception, avoid CPU burning
            }
        }
    }

    private void NotifyListeners(byte[] data, int size, IPEndPoint remoteEP)
    {
        UdpReceiveHandler[] listeners;
        lock (_ListenersLock)
        {
            // Handlers run outside the lock, so they may subscribe or unsubscribe during a
            // callback.
            listeners = _Listeners.ToArray(); //Make a copy
        }

        foreach (var callback in listeners)
        {
            // A throwing handler neither stops the others nor ends the receiver thread.
            try
            {
                callback?.Invoke(data, size, remoteEP);
            }
            catch (Exception ex)
            {
                //ignore exceptions from listeners
            }
        }
    }

    public void Dispose()
    {
        // Set before closing so the receiver sees it when ReceiveFrom throws.
        _IsDisposing = true;
        try
        {
            _Socket.Close();
        }
        catch (SocketException)
        {
            //Ignore
        }
    }
}
