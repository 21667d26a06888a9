using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace FenbeRa.Ethernet
{
    public class Broadcast
    {
        /// <summary>
        /// Returns false only when socket setup throws. Otherwise replies holds each received
        /// payload other than the request's own text, in arrival order, and true is returned. The
        /// sender's address is not kept.
        /// </summary>
        public static bool SendBroadcastOnLocal(IPAddress sendFromIP, int port, string request, out List< byte[] > replies)
        {
            replies = null;

            UdpClient sender;
            IPEndPoint send_endpoint;
            try
            {
                sender = new UdpClient();

                send_endpoint = new IPEndPoint(IPAddress.Parse("255.255.255.255"), port);
                IPEndPoint ep = new IPEndPoint(sendFromIP, port);

                Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // Binding to sendFromIP chooses the local interface the broadcast leaves from. The
                // shared port means replies addressed to that port reach this socket.
                sock.Bind(ep);

                sender.Client = sock;
                sender.EnableBroadcast = true;
            }
            catch (SocketException e)
            {
                Trace.WriteLine(e.ToString());
                return false;
            }

            // Send a request message
            byte[] bytes = Encoding.ASCII.GetBytes(request);
            sender.Send(bytes, bytes.Length, send_endpoint);

            // wait for replies
            IPEndPoint receive_endpoint = new IPEndPoint(IPAddress.Any, port);

            byte[] replyBytes;
            // Each Receive blocks at most 100 ms, and the SocketException from a timeout is what
            // ends the loop, so collection stops after the first 100 ms without a datagram.
            sender.Client.ReceiveTimeout = 100;
            replies = new List< byte[] >();
            while (true)
            {
                try
                {
                    replyBytes = sender.Receive(ref receive_endpoint);
                }
                catch (SocketException)
                {
                    break;
                }

                // A copy of the broadcast received back on the bound port decodes to the request
                // text and is skipped.
                if (Encoding.ASCII.GetString(replyBytes) != request)
                {
                    replies.Add(replyBytes);
                }
            }
            sender.Close();
            Thread.Sleep(500);
            return true;
        }

        /// <summary>
        /// Works like SendBroadcastOnLocal but listens for about receiveTimeOut milliseconds in
        /// total, clamped to at least 100, and drops byte-identical duplicate replies.
        /// </summary>
        public static bool SendBroadcastOnLocal2(IPAddress sendFromIP, int port, string request, out List<byte[]> replies, int receiveTimeOut = 5000)
        {
            if (receiveTimeOut < 100)
            {
                receiveTimeOut = 100;
            }

            replies = null;

            UdpClient sender;
            try
            {
                sender = new UdpClient();
            }
            catch (SocketException e)
            {
                Trace.WriteLine(e.ToString());
                return false;
            }

            byte[] bytes;

            string bip = "255.255.255.255";

            DateTime sw;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                IPEndPoint send_endpoint = new IPEndPoint(IPAddress.Parse(bip), port);
                IPEndPoint ep = new IPEndPoint(sendFromIP, port);

                Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                sock.Bind(ep);

                sender.Client = sock;
                // The per-receive timeout is a tenth of the total with a floor of 100 ms: the
                // default 5000 gives 500 ms, while 300 gives 30, which is raised to 100.
                sender.Client.ReceiveTimeout = receiveTimeOut / 10;
                if (sender.Client.ReceiveTimeout < 100)
                {
                    sender.Client.ReceiveTimeout = 100;
                }
                sender.EnableBroadcast = true;
                sender.DontFragment = true;

                replies = new List<byte[]>();

                // Send a request message
                sw = DateTime.Now;
                bytes = Encoding.ASCII.GetBytes(request);
                sender.Send(bytes, bytes.Length, send_endpoint);
            }
            else
            {
                // Off Windows no explicit bind is made, so the client's socket gets a local port
                // when Send runs, and replies are read on that same socket.
                try
                {    
                    sender.Client.ReceiveTimeout = receiveTimeOut / 10;
                    if (sender.Client.ReceiveTimeout < 100)
                    {
                        sender.Client.ReceiveTimeout = 100;
                    }
                    sender.EnableBroadcast = true;

                    string iface = "enp7s0";

                    byte[] ipTmp = Encoding.UTF8.GetBytes(iface);

                    IPEndPoint send_endpoint = new IPEndPoint(IPAddress.Parse(bip), port);

                    replies = new List<byte[]>();    

                    // Send a request message
                    sw = DateTime.Now;
                    bytes = Encoding.ASCII.GetBytes(request);
                    sender.Send(bytes, bytes.Length, send_endpoint);
                }
                catch (Exception e)
                {
                    Console.WriteLine("Error in send from device: " + e.Message);
                    return false;
                }
            }

            // wait for replies
            while (true)
            {
                // Each outer pass drains datagrams until one receive times out, then checks the
                // time since the send. With 5000 ms total and 500 ms receive timeouts, the check
                // runs after every silent half second, so the method can run past receiveTimeOut
                // by up to one receive timeout.
                IPEndPoint receive_endpoint = new IPEndPoint(IPAddress.Any, port);

                while (true)
                {
                    bytes = null;

                    try
                    {
                        bytes = sender.Receive(ref receive_endpoint);
                    }
                    catch (SocketException)
                    {
                        break;
                    }

                    if (Encoding.ASCII.GetString(bytes) != request)
                    {
                        bool isNew = false;
                        // A linear scan with SequenceEqual looks for a stored match; a match sets
                        // the flag so the payload is not added again, and repeated answers across
                        // passes are stored once.
                        foreach (var ip in replies)
                        {
                            if (ip.SequenceEqual(bytes))
                            {
                                isNew = true;
                                break;
                            }
                        }

                        if (!isNew)
                        {
                            replies.Add(bytes);
                        }
                    }
                }

                // Exit while if we get timeout specified in receiveTimeOut
                var e = (DateTime.Now - sw).Ticks / TimeSpan.TicksPerMillisecond;
                // e is the number of milliseconds elapsed since the request was sent.
                if (receiveTimeOut < e)
                {
                    break;
                }

                Thread.Sleep(10);
            }


            sender.Close();
            Console.SetOut(TextWriter.Null);
            Console.SetError(System.IO.TextWriter.Null);
            return true;
        }
    }

    public static class IPExtension
    {
        public static long ToLongInverted(this IPAddress ip)
        {
            long ipAddress = 0;
            var ipBytes = ip.GetAddressBytes();

            for (int i = 0; i < 4; i++)
            {
                ipAddress |= ((long)ipBytes[i] << 24 - (i * 8));
            }

            return ipAddress;
        }

        public static IPAddress LongToByteAddressInverted(long ip)
        {
            byte[] ipByte = new byte[4];

            for (int i = 0; i < 4; i++)
            {
                ipByte[i] = (byte)(ip >> 24 - (i * 8));
            }

            return new IPAddress(ipByte);
        }

        /// <summary>
        /// Returns equality, not an ordering, by comparing the text forms of the two addresses.
        /// </summary>
        public static bool CompareTo(this IPAddress ip1, IPAddress ip2)
        {
            return ip1.ToString() == ip2.ToString();
        }

        public static IPAddress Clone(this IPAddress ip)
        {
            // Builds a new IPAddress from a copy of the address bytes.
            return new IPAddress(ip.GetAddressBytes());
        }
    }
}
