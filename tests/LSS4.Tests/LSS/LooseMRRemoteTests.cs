using System.Collections.Generic;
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
}
