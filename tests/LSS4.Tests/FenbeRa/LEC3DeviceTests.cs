using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using Xunit;
using static LSS4.Tests.FenbeRa.LEC3FakeController;

namespace LSS4.Tests.FenbeRa;

public class LEC3DeviceTests
{
    // serial 0: a controller without a key, whose session runs without encryption
    private static byte[] ConfigReply(byte firmwareHigh) =>
        Command(1, MarshalUtils.ConvertStructureToByte(Config(0, firmwareHigh, 0)));

    [Fact]
    public async Task DeviceConnectsSendsCommandsAndHandsOnReplies()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var device = new LEC3Device(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        try
        {
            using var controller = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var stream = controller.GetStream();
            Assert.Equal(1u, (await ReadCommand(stream)).CmdType);
            // The caller is already waiting when the config arrives.
            var waiting = Task.Run(() => device.WaitForConnection(3000));
            await Task.Delay(200);
            await stream.WriteAsync(ConfigReply(3));

            Assert.True(await waiting);
            Assert.True(device.SendCommand(LEC3Command.Commands.SpecialSettings, new byte[] { 7, 7 }));
            var sent = await ReadCommand(stream).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal((uint)LEC3Command.Commands.SpecialSettings, sent.CmdType);
            Assert.Equal(new byte[] { 7, 7 }, sent.CmdData);

            var answer = new LEC3Command();
            answer.Init(3, new byte[] { 1, 2, 3 });
            await stream.WriteAsync(answer.ConvertToRaw());
            LEC3Command got = null;
            for (int i = 0; i < 200 && got == null; i++)
            {
                await Task.Delay(10);
                got = device.GetReceivedCommand((LEC3Command.Commands)3);
            }
            Assert.NotNull(got);
            Assert.Equal(new byte[] { 1, 2, 3 }, got.CmdData);
        }
        finally
        {
            device.Close();
            listener.Stop();
        }
    }

    [Fact]
    public async Task FirmwareBelowThreeIsNotConnected()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var device = new LEC3Device(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        try
        {
            using var controller = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var stream = controller.GetStream();
            await ReadCommand(stream);
            await stream.WriteAsync(ConfigReply(2));

            Assert.False(device.WaitForConnection(1000));
            Assert.False(device.SendCommand(LEC3Command.Commands.Info));
        }
        finally
        {
            device.Close();
            listener.Stop();
        }
    }
}
