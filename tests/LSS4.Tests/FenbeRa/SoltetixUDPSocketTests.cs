using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using FenbeRa.Ethernet;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class SoltetixUDPSocketTests
{
    [Fact]
    public async Task PacketQueuedOnTheSendSchedulerReachesTheDevice()
    {
        using var device = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        var socket = new SoltetixUDPSocket(true, 2);
        Assert.True(socket.Bind(IPAddress.Loopback, 0, true));
        var payload = new byte[] { (byte)'s', (byte)'i', (byte)'a', (byte)'o', 1, 2, 3 };

        Assert.True(socket.Send(payload, 0, payload.Length, (IPEndPoint)device.Client.LocalEndPoint));
        var received = device.ReceiveAsync();
        var done = await Task.WhenAny(received, Task.Delay(3000));
        socket.Close();

        Assert.Same(received, done);
        Assert.Equal(payload, received.Result.Buffer);
    }
}
