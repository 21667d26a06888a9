using System.Net;
using System.Net.Sockets;
using Art_Net.Nodes;
using Art_Net.Protocols;
using Xunit;

namespace LSS4.Tests.LSS;

[Collection("ArtNet port 6454")]
public class MappingArtNetTests
{
    // The ArtNet panel's search: an ArtPoll goes out from the Art-Net port, and a node's
    // ArtPollReply comes back as an ArtNetNode with its address, name and MAC.
    [Fact]
    public void SearchFindsTheNodeThatAnswersThePoll()
    {
        var loopback = IPAddress.Loopback;
        using var node = new UdpClient(new IPEndPoint(loopback, 0));
        var nodePort = ((IPEndPoint)node.Client.LocalEndPoint!).Port;

        using var receiver = new Receiver(new UdpView().Open(loopback, 6454), true)
        {
            PollTarget = new IPEndPoint(loopback, nodePort),
        };
        receiver.SendPoll(new OpPoll());

        IPEndPoint? poller = null;
        byte[] poll = node.Receive(ref poller);
        Assert.Equal((byte)0x20, poll[9]);
        var reply = new ArtPollReply { IPAddress = [127, 0, 0, 1], ShortName = "LEC3", MAC = [1, 2, 3, 4, 5, 6] };
        node.Send(reply.ToBytes(), poller);
        // Not every datagram is a reply: one that is not is skipped.
        node.Send(new OpPoll().ToBytes(), poller);

        int error = receiver.ReceivePollReply(500, out ArtNetNode[] results);

        Assert.Equal(0, error);
        var found = Assert.Single(results);
        Assert.Equal(loopback, found.IPAddress);
        Assert.Equal("LEC3", found.Name);
        Assert.Equal("010203040506", found.MAC.ToString());
    }
}
