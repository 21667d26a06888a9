/*
 * Wraps a TCP socket with a non-blocking connect, an asynchronous send that allows one send in
 * flight at a time, and a continuous asynchronous receive that files each received chunk into a
 * growable ring of fixed-size buffers. Connect only starts BeginConnect and returns false, and
 * ConnectCallback later moves the state to Connected, so callers poll IsConnected;
 * ConnectToExisting skips this by adopting an already connected socket. Once connected,
 * BeginAsyncReceiveing resets the ring and starts the first receive, ReceiveCallback records each
 * chunk and rearms the receive on the slot chosen by GetNextReceiveBuffer, and CopyReceivedData
 * hands chunks out in arrival order. The instance itself is the lock shared by all of these paths,
 * and the send, connect and disconnect paths that close the socket also raise DisconnetEvent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Net;
using System.Diagnostics;
using FenbeRa.SystemUtils;
using FenbeRa.Mathematics;

namespace FenbeRa.Ethernet
{
    public class SoltetixAsyncTCPSocket : IDisposable
    {
        /// <summary>
        /// Connecting lasts from BeginConnect until ConnectCallback runs; Connect refuses a second
        /// attempt during it, and Disconnect returns without acting.
        /// </summary>
        private enum ConnectionState
        {
            Disconnected, Connecting, Connected
        }

        public delegate void DisconnetEventHandler();

        /// <summary>
        /// Every ReceiveBuffer allocates this many bytes, so one receive delivers at most 2048
        /// bytes and CopyReceivedData copies this full length.
        /// </summary>
        public const int MaxRecvBufferSize = 2048;

        private ConnectionState state = ConnectionState.Disconnected;
        private long connectStartFileTime = 0;
        private int lastErrorCode = 0;
        private Socket socket;
        /// <summary>
        /// Handle of the receive currently pending; the teardown paths call EndReceive on it before
        /// closing the socket.
        /// </summary>
        private IAsyncResult receiveResult;
        /// <summary>
        /// Milliseconds a socket may stay unwritable before Send tears the connection down; zero or
        /// less turns the check off.
        /// </summary>
        private long disconnectTimeout = 0;
        /// <summary>
        /// Time of the last Poll that found the socket writable; it stays zero until the first such
        /// Poll.
        /// </summary>
        private long lastWritableTimeMs;
        private int connectedPort = 0;
        /// <summary>
        /// Ring slot being filled by the pending receive.
        /// </summary>
        private int writeIndex = 0;
        /// <summary>
        /// Next ring slot CopyReceivedData will hand out; when it equals writeIndex there is no
        /// unread chunk.
        /// </summary>
        private int readIndex = 0;
        private SocketAsyncEventArgs sendArgs;
        /// <summary>
        /// False while a SendAsync is in flight; SendCompleted, the synchronous-completion path and
        /// every failure path set it back to true.
        /// </summary>
        private bool sendComplete = true;

        public SoltetixAsyncTCPSocket()
        {
        }

        public event DisconnetEventHandler DisconnetEvent;

        /// <summary>
        /// Disconnects only from the Connected state; a socket still Connecting is left for
        /// ConnectCallback to finish or close.
        /// </summary>
        public void Dispose()
        {
            if (this.IsConnected)
            {
                this.Disconnect();
            }
            GC.SuppressFinalize(this);
        }

        public bool IsConnected => this.state == ConnectionState.Connected;
        private IPAddress connectedIPAddress = IPAddress.None;
        public IPAddress ConnectedIPAddress => this.connectedIPAddress;
        public int ConnectedPort => this.connectedPort;

        public long DisconnectTimeout
        {
            get
            {
                return this.disconnectTimeout;
            }
            set
            {
                this.disconnectTimeout = value;
            }
        }

        /// <summary>
        /// A dataLength of 0 means the whole array. Returns false when not connected, when an
        /// earlier send is still pending after the short wait, or when the connection is torn down
        /// here; returns true once SendAsync has been called without throwing.
        /// </summary>
        public bool Send(byte[] data, int dataLength = 0)
        {
            if (dataLength == 0)
            {
                dataLength = data.Length;
            }

            if (this.state != ConnectionState.Connected)
            {
                return false;
            }

            // Waits at most about ten 1 ms sleeps for the previous send to finish.
            int retries = 10;

            while (!this.sendComplete)
            {
                System.Threading.Thread.Sleep(1);
                if (--retries == 0) break;
            }

            lock (this)
            {
                // If the earlier send is still pending, its args are disposed and the flag is
                // reset, so its later SendCompleted finds sendComplete true and returns without
                // touching sendArgs; this call is dropped.
                if (!this.sendComplete || this.socket == null)
                {
                    if (this.sendArgs != null)
                    {
                        this.sendArgs.Dispose();
                        this.sendArgs = null;
                    }
                    this.sendComplete = true;
                    return false;
                }

                // Poll waits 1 microsecond. For example, with a timeout of 5000 and the last
                // writable Poll 6000 ms ago, the difference 6000 exceeds 5000 and the connection
                // is closed.
                if (this.disconnectTimeout > 0)
                {
                    if (this.socket.Poll(1, SelectMode.SelectWrite))
                    {
                        this.lastWritableTimeMs = MiscSystemUtils.CurrentTimeMs;
                    }
                    else if (MiscSystemUtils.CurrentTimeMs - this.lastWritableTimeMs> this.disconnectTimeout)
                    {
                        EZLogger.Warning($"Not able to send data.  Disconnecting from {this.ConnectedIPAddress}");

                        // The pending receive is ended before Close so it does not stay referenced
                        // after the socket goes away.
                        if (this.receiveResult != null)
                        {
                            try
                            {
                                this.socket.EndReceive(this.receiveResult);
                            }
                            catch
                            {
                                EZLogger.Warning($"End receive failed.");
                            }
                            this.receiveResult = null;
                        }

                        if (this.sendArgs != null)
                        {
                            this.sendArgs.Dispose();
                            this.sendArgs = null;
                        }

                        this.socket.Close();
                        this.state = ConnectionState.Disconnected;
                        this.sendComplete = true;

                        this.DisconnetEvent?.Invoke();
                        return false;
                    }
                }

                // Fresh args are created for each send and disposed either by SendCompleted or by
                // the code below.
                this.sendArgs = new SocketAsyncEventArgs();

                try
                {
                    this.sendArgs.SetBuffer(data, 0, dataLength);
                    this.sendArgs.Completed += SendCompleted;
                    // The flag is set before SendAsync so that SendCompleted, which must wait for
                    // this lock, sees a send it still has to clean up.
                    this.sendComplete = false;

                    // SendAsync returns false when it finished synchronously, and Completed is
                    // then not raised, so the cleanup SendCompleted would do happens here.
                    if (!this.socket.SendAsync(this.sendArgs))
                    {
                        bool sendFailed = this.sendArgs.SocketError != SocketError.Success;
                        if (sendFailed)
                        {
                            if (this.receiveResult != null)
                            {
                                try
                                {
                                    this.socket.EndReceive(this.receiveResult);
                                }
                                catch
                                {
                                    EZLogger.Warning($"End receive failed.");
                                }
                                this.receiveResult = null;
                            }

                            this.socket.Close();
                            this.state = ConnectionState.Disconnected;
                            EZLogger.Warning($"End receive failed.");
                            EZLogger.Warning($"Disconnecting {this.ConnectedIPAddress} on {this.sendArgs.SocketError}");
                        }

                        this.sendArgs.Dispose();
                        this.sendArgs = null;
                        this.sendComplete = true;

                        if (sendFailed)
                        {
                            this.DisconnetEvent?.Invoke();
                        }
                        return true;
                    }

                    return true;
                }
                catch (System.Net.Sockets.SocketException ex)
                {
                    // Keeps the socket error code, then runs the same teardown as the timeout
                    // path.
                    this.lastErrorCode = ex.ErrorCode;

                    if (this.receiveResult != null)
                    {
                        try
                        {
                            this.socket.EndReceive(this.receiveResult);
                        }
                        catch
                        {
                            EZLogger.Warning($"End receive failed.");
                        }
                        this.receiveResult = null;
                    }

                    this.sendArgs.Dispose();
                    this.sendArgs = null;
                    this.socket.Close();
                    this.state = ConnectionState.Disconnected;
                    this.sendComplete = true;
                    EZLogger.Warning($"End receive failed.");
                    EZLogger.Warning($"Disconnecting {this.ConnectedIPAddress} on {ex.Message}:{ex.ErrorCode}");
                    this.DisconnetEvent?.Invoke();
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads and writes the socket directly, so it needs a socket from Connect or
        /// ConnectToExisting.
        /// </summary>
        public int ReceiveTimeoutMs
        {
            get
            {
                return this.socket.ReceiveTimeout;
            }
            
            set
            {
                this.socket.ReceiveTimeout = value;
            }
        }

        /// <summary>
        /// Returns false only when not connected. Any unread chunks are discarded, because the ring
        /// is reset to one buffer with both indices at 0. If BeginReceive throws, the exception is
        /// only logged and true is still returned.
        /// </summary>
        public bool BeginAsyncReceiveing(int sizeOfBuffer = MaxRecvBufferSize)
        {
            lock (this)
            {
                if (this.state != ConnectionState.Connected)
                {
                    return false;
                }

                this.WaitForPendingSend();

                this.receiveBuffers.Clear();
                this.receiveBuffers.Add(new ReceiveBuffer());

                this.readIndex = 0;
                this.writeIndex = 0;

                try
                {
                    this.receiveResult = this.socket.BeginReceive(this.receiveBuffers[this.readIndex].Data, 0, this.receiveBuffers[this.readIndex].Data.Length, SocketFlags.None, ReceiveCallback, this);
                }
                catch (System.Exception ex)
                {
                    EZLogger.Info($"BeginAsyncReceiveing");
                    EZLogger.Warning($"BeginAsyncReceiveing on {this.ConnectedIPAddress} socket was closed at due to {ex.Message}");
                }
            }

            return true;
        }

        /// <summary>
        /// Ring of chunks; it grows in GetNextReceiveBuffer when the writer would catch up with the
        /// reader and is only reset by BeginAsyncReceiveing.
        /// </summary>
        private List<ReceiveBuffer> receiveBuffers = new List<ReceiveBuffer>();
        /// <summary>
        /// Length holds the bytes received into Data and is set back to 0 once the chunk is
        /// consumed.
        /// </summary>
        private sealed class ReceiveBuffer
        {
            public byte[] Data;
            public int Length;

            public ReceiveBuffer()
            {
                this.Data = new byte[MaxRecvBufferSize];
                this.Length = 0;
            }
        }

        /// <summary>
        /// Same as the overload below, without reporting the chunk size.
        /// </summary>
        public bool CopyReceivedData(byte[] copyToBuff)
        {
            lock (this)
            {
                int receivedDataSize = 0;
                return this.CopyReceivedData(copyToBuff, out receivedDataSize);
            }
        }

        /// <summary>
        /// Returns one chunk per call, oldest first. The whole Data array is copied, so copyToBuff
        /// must hold at least MaxRecvBufferSize bytes or CopyTo throws, and only the first
        /// receivedDataSize bytes belong to the chunk.
        /// </summary>
        public bool CopyReceivedData(byte[] copyToBuff, out int receivedDataSize)
        {
            receivedDataSize = 0;

            lock (this)
            {
                if (this.readIndex == this.writeIndex)
                {
                    return false;
                }

                receivedDataSize = this.receiveBuffers[this.readIndex].Length;
                this.receiveBuffers[this.readIndex].Data.CopyTo(copyToBuff, 0);
                this.receiveBuffers[this.readIndex].Length = 0;

                // Steps readIndex to the following slot through SafeModulo over the current ring
                // size.
                this.readIndex = MathUtils.SafeModulo(this.readIndex + 1, this.receiveBuffers.Count);
                return true;
            }
        }

        /// <summary>
        /// Static callback; the owning instance comes from the AsyncState passed to BeginReceive.
        /// It does nothing once the state is no longer Connected, and a zero-byte read returns
        /// without rearming, so receiving stops while the state stays Connected.
        /// </summary>
        private static void ReceiveCallback(System.IAsyncResult asyncResult)
        {
            SoltetixAsyncTCPSocket client = (SoltetixAsyncTCPSocket)asyncResult.AsyncState;

            int receivedLength = 0;
            lock (client)
            {
                if (client.state != ConnectionState.Connected)
                {
                    return;
                }

                try
                {
                    receivedLength = client.socket.EndReceive(asyncResult);
                }
                catch (SocketException ex)
                {
                    client.Disconnect();
                    EZLogger.Warning($"ReceiveCallback Disconnecting {client.ConnectedIPAddress} on {ex.Message}");
                    return;
                }

                if (receivedLength == 0)
                {
                    EZLogger.Warning($"ReceiveCallback received 0 from {client.ConnectedIPAddress}.  Likely that the remote host disconnected.");
                    return;
                }

                // Stores this chunk's length in the current slot and picks the slot for the next
                // receive.
                byte[] nextBuffer = client.GetNextReceiveBuffer(receivedLength);

                try
                {
                    if (client.receiveResult != null)
                    {
                        client.socket.EndReceive(client.receiveResult);
                        client.receiveResult = null;
                    }
                    // Rearms the receive on the new slot so data keeps flowing without caller
                    // action.
                    client.receiveResult = client.socket.BeginReceive(nextBuffer, 0, nextBuffer.Length, SocketFlags.None, ReceiveCallback, client);
                } catch (SocketException ex)
                {
                    client.Disconnect();
                    EZLogger.Warning($"ReceiveCallback Disconnecting {client.ConnectedIPAddress} on {ex.Message}");
                    return;
                }
            }
        }

        /// <summary>
        /// Marks the current slot as filled and returns the buffer for the next receive. With one
        /// slot it simply appends a second one. Otherwise, if the next slot is the unread one at
        /// readIndex, a new buffer is inserted there first. For example, with 2 slots, writeIndex 1
        /// and readIndex 0, nextIndex wraps to 0, so a buffer is inserted at 0, readIndex moves to
        /// 1 and writing goes on in the new slot 0, keeping unread chunks in order.
        /// </summary>
        private byte[] GetNextReceiveBuffer(int receivedLength)
        {
            lock (this)
            {
                this.receiveBuffers[this.writeIndex].Length = receivedLength;

                // Here writeIndex goes from 0 to 1 while readIndex stays 0, so the chunk just
                // stored becomes readable.
                if (this.receiveBuffers.Count == 1)
                {
                    this.writeIndex++;
                    this.receiveBuffers.Add(new ReceiveBuffer());
                    return this.receiveBuffers[this.writeIndex].Data;
                }

                int nextIndex = MathUtils.SafeModulo(this.writeIndex + 1, this.receiveBuffers.Count);

                if (nextIndex == this.readIndex)
                {
                    this.receiveBuffers.Insert(this.readIndex, new ReceiveBuffer());
                    this.readIndex++;

                    if (this.receiveBuffers.Count > 1000)
                    {
                        Trace.Write("");
                    }
                }

                this.writeIndex = nextIndex;

                return this.receiveBuffers[this.writeIndex].Data;
            }
        }

        /// <summary>
        /// Adopts a socket that is already connected and marks it Connected at once; the stored
        /// address and port are not updated.
        /// </summary>
        public void ConnectToExisting(Socket connectedSocket)
        {
            this.socket = connectedSocket;
            this.state = ConnectionState.Connected;
        }

        /// <summary>
        /// Returns true only if already connected. While a connect is in progress, and when a new
        /// one is started, it returns false; the result arrives later through ConnectCallback. The
        /// socket is IPv4 and has NoDelay set, which turns off Nagle batching of small sends.
        /// </summary>
        public bool Connect(IPAddress address, int port, int timeOutMs = 1000)
        {
            this.WaitForPendingSend();

            lock (this)
            {
                if (this.state == ConnectionState.Connected)
                {
                    return true;
                }

                if (this.state == ConnectionState.Connecting)
                {
                    return false;
                }

                this.state = ConnectionState.Connecting;
                this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                this.socket.NoDelay = true;
                this.socket.BeginConnect(address, port, ConnectCallback, null);
                this.connectStartFileTime = DateTime.Now.ToFileTime();
                // Keeps its own copy of the address bytes as a new IPAddress.
                this.connectedIPAddress = new IPAddress(address.GetAddressBytes());
                this.connectedPort = port;

                return false;
            }
        }

        /// <summary>
        /// Setting sendComplete first lets WaitForPendingSend return at once and makes any late
        /// SendCompleted return early.
        /// </summary>
        public void Disconnect()
        {
            this.sendComplete = true;

            this.WaitForPendingSend();

            Socket socketToEnd = null;
            IAsyncResult pendingReceive = null;

            lock (this)
            {
                EZLogger.Info($"{this.ConnectedIPAddress}: Disconnecting");
                EZLogger.Warning($"Dispose() is called for {this.ConnectedIPAddress}");
                // A connect in progress is left to ConnectCallback, which closes the socket if the
                // connect fails.
                if (this.state == ConnectionState.Connecting)
                {
                    return;
                }

                if (this.socket == null)
                {
                    return;
                }

                socketToEnd = this.socket;
                pendingReceive = this.receiveResult;
            }

            // EndReceive blocks until the pending receive completes, so it runs outside the lock.
            if (pendingReceive != null)
            {
                try
                {
                    socketToEnd.EndReceive(pendingReceive);
                }
                catch
                {
                    EZLogger.Warning($"End receive failed.");
                    EZLogger.Warning($"Disconnecting {this.ConnectedIPAddress}");
                }
            }

            lock (this)
            {
                this.receiveResult = null;

                if (this.sendArgs != null)
                {
                    this.sendArgs.Dispose();
                    this.sendArgs = null;
                }

                this.socket.Close();
                this.socket = null;
                this.state = ConnectionState.Disconnected;
                // The event is raised while the lock is held, so handlers run inside it.
                this.DisconnetEvent?.Invoke();
            }
        }

        /// <summary>
        /// On success it only sets Connected. On a SocketException it ends any pending receive,
        /// closes the socket, clears the address and port, and raises DisconnetEvent. An
        /// ObjectDisposedException, thrown if the socket was closed meanwhile, is ignored.
        /// </summary>
        private void ConnectCallback(System.IAsyncResult asyncResult)
        {
            this.WaitForPendingSend();

            Socket connectingSocket = null;
            IAsyncResult pendingReceive = null;

            lock (this)
            {
                connectingSocket = this.socket;
                pendingReceive = this.receiveResult;
            }

            try
            {
                connectingSocket.EndConnect(asyncResult);

                lock (this)
                {
                    this.state = ConnectionState.Connected;
                }
            }
            catch (SocketException ex)
            {
                if (pendingReceive != null)
                {
                    try
                    {
                        connectingSocket.EndReceive(pendingReceive);
                    }
                    catch
                    {
                        EZLogger.Warning($"End receive failed.");
                        EZLogger.Warning($"Disconnecting {this.connectedIPAddress}");
                    }
                }

                lock (this)
                {
                    this.receiveResult = null;
                    if (this.sendArgs != null)
                    {
                        this.sendArgs.Dispose();
                        this.sendArgs = null;
                    }
                    this.connectedIPAddress = IPAddress.None;
                    this.connectedPort = 0;

                    this.socket.Close();
                    this.socket = null;
                    this.state = ConnectionState.Disconnected;

                    EZLogger.Warning($"Unable to connect IP : {this.connectedIPAddress}.  Error:{ex.Message}[{ex.ErrorCode}]");
                    this.DisconnetEvent?.Invoke();
                }
            } catch (System.ObjectDisposedException)
            {

            }
        }

        /// <summary>
        /// Sleeps in 10 ms steps with no upper bound until the send finishes or the state becomes
        /// Disconnected.
        /// </summary>
        private void WaitForPendingSend()
        {
            while (!this.sendComplete && this.state != ConnectionState.Disconnected)
            {
                System.Threading.Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Completed handler for SendAsync. If sendComplete is already true, Send or Disconnect has
        /// already disposed the args and reset the flag, so there is nothing left to do.
        /// </summary>
        private void SendCompleted(object sender, SocketAsyncEventArgs e)
        {
            lock (this)
            {
                if (this.sendComplete)
                {
                    return;
                }

                this.sendArgs.Dispose();
                this.sendArgs = null;

                this.sendComplete = true;
            }
        }
    }
}
