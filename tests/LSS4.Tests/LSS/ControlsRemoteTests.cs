using System.Net.Http;
using System.Threading;
using Xunit;

namespace LSS4.Tests.LSS;

// LSS Remote job: the remote's HTTP server takes /setautoplay.html?brightness=&speed= from this
// machine and hands the clamped values to the listeners the remote control registers.
[Collection("RemoteHttp")]
public class ControlsRemoteTests
{
    [Fact]
    public void SetAutoplayRequestHandsOnClampedBrightnessAndSpeed()
    {
        var server = AutoPlayHttpServer.GetInstance();
        int brightness = -1, speed = -1;
        void OnBrightness(int v) => brightness = v;
        void OnSpeed(int v) => speed = v;
        server.AddBrightnessListener(OnBrightness);
        server.AddSpeedListener(OnSpeed);
        server.Start();
        try
        {
            Assert.True(server.IsRunning());
            using var client = new HttpClient();
            string page = client.GetStringAsync("http://127.0.0.1:80/setautoplay.html?brightness=300&speed=40").Result;
            Assert.Equal(255, brightness);
            Assert.Equal(40, speed);
            Assert.NotEmpty(page);

            var missing = client.GetAsync("http://127.0.0.1:80/other.html").Result;
            Assert.Equal(System.Net.HttpStatusCode.NotFound, missing.StatusCode);
        }
        finally
        {
            server.RemoveBrightnessListener(OnBrightness);
            server.RemoveSpeedListener(OnSpeed);
            server.Stop();
        }
    }
}
