using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace LSS4.Tests.LSS;

// Remote job: an enabled frame starts the remote's HTTP server, and what a request sets comes
// back on the next frame as the brightness and speed commands the program runs.
[Collection("RemoteHttp")]
public class LooseMRRemoteTests
{
    [Fact]
    public async Task ARequestsBrightnessAndSpeedComeBackAsCommandsOnTheNextFrame()
    {
        var remote = new RemoteController();
        remote.Start();
        var project = new ShowProject { IsEnabled = true, Items = new() };
        var operations = new List<IEditCommand>();
        try
        {
            remote.ProcessFrame(project, ref operations);
            Assert.Empty(operations);
            using var client = new HttpClient();
            await client.GetStringAsync("http://127.0.0.1:80/setautoplay.html?brightness=128&speed=128");

            remote.ProcessFrame(project, ref operations);
            Assert.Contains(operations, o => o is BrightnessAction);
            Assert.Contains(operations, o => o is SpeedCommand);
        }
        finally
        {
            project.IsEnabled = false;
            remote.ProcessFrame(project, ref operations);
            remote.Stop();
        }
    }

    // A remote's info query reaching the remote's UDP handler (as MeshNetwork delivers it) is
    // answered on the next frame to the sender with the "LEDN" header (it crashed the frame loop).
    [Fact]
    public void AnInfoQueryIsAnsweredWithATaggedHeader()
    {
        var remote = new RemoteController();
        remote.Start();
        var project = new ShowProject { IsEnabled = true, Items = new() };
        var operations = new List<IEditCommand>();
        using var client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        client.Client.ReceiveTimeout = 2000;
        try
        {
            byte[] query = Encoding.ASCII.GetBytes("Get LEC3 Info");
            typeof(RemoteController).GetMethod("UdpReceiveHandler", BindingFlags.NonPublic | BindingFlags.Instance)!
                .Invoke(remote, new object[] { query, query.Length, (IPEndPoint)client.Client.LocalEndPoint! });
            remote.ProcessFrame(project, ref operations);

            IPEndPoint? from = null;
            byte[] reply = client.Receive(ref from);
            Assert.Equal("LEDN", Encoding.ASCII.GetString(reply, 0, 4));
            Assert.Equal(151u, System.BitConverter.ToUInt32(reply, 4));
        }
        finally
        {
            project.IsEnabled = false;
            remote.ProcessFrame(project, ref operations);
            remote.Stop();
        }
    }
}
