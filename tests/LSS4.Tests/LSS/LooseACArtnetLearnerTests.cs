using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace LSS4.Tests.LSS;

// ArtNet job: the input learner binds UDP 6454; an OpDmx packet sent there from this machine, on
// the workspace's ArtNet net/universe, becomes the command of the enabled row for its channel.
[Collection("ArtNet port 6454")]
public class LooseACArtnetLearnerTests
{
    [Fact]
    public void AnOpDmxPacketToThisMachineBecomesTheBoundRowsCommand()
    {
        TestHost.Started();
        var artnet = ApplicationHost.GetInstance().Context.Workspace.WEControls.Artnet;
        artnet.ControlChanges[0].IsEnabled = true; // channel 1: BrightnessAction
        var learner = new ArtnetLearner();
        learner.Start();
        try
        {
            var packet = new byte[18 + 512];
            System.Text.Encoding.ASCII.GetBytes("Art-Net\0").CopyTo(packet, 0);
            packet[9] = 0x50;   // OpDmx, low byte first
            packet[11] = 14;    // protocol version 14
            packet[16] = 2;     // 512 channels, high byte first
            using (var sender = new UdpClient())
            {
                // The first packet only primes the received values; the second changes channel 1.
                sender.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, 6454));
                packet[18] = 200;
                sender.Send(packet, packet.Length, new IPEndPoint(IPAddress.Loopback, 6454));
            }
            Thread.Sleep(200);

            var actions = new List<IEditCommand>();
            learner.ApplyDelta(ref actions, 0);
            Assert.Single(actions.OfType<BrightnessAction>());
        }
        finally
        {
            learner.Stop();
            artnet.ControlChanges[0].IsEnabled = false;
        }
    }
}
