using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class LEC3DeviceTests
{
    private static byte[] ConfigReply(byte firmwareHigh)
    {
        var bl = new LEC3Structs.BLConfig3();
        // serial 0: a controller without a key, whose session runs without encryption
        bl.Fill(LEC3Structs.BLConfig3.ProductType.LEC3, new byte[6], new byte[6], new byte[] { 0, 1 }, new byte[] { 1, 1, 0xE8, 0x07 });
        bl.reserved = new byte[10];
        var config = new LEC3Structs.LEC3Config { firmwareVersionHigh = firmwareHigh, firmwareVersionLow = 0, maxBufferSize = 1450, blConfig = bl };
        var reply = new LEC3Command();
        reply.Init(1, MarshalUtils.ConvertStructureToByte(config));
        return reply.ConvertToRaw();
    }

    private static async Task<LEC3Command> ReadCommand(NetworkStream stream)
    {
        var header = new byte[12];
        int read = 0;
        while (read < 12) read += await stream.ReadAsync(header.AsMemory(read));
        var raw = new byte[12 + BitConverter.ToInt32(header, 8)];
        header.CopyTo(raw, 0);
        while (read < raw.Length) read += await stream.ReadAsync(raw.AsMemory(read));
        var cmd = new LEC3Command();
        Assert.True(cmd.TryConvertFromRaw(raw, raw.Length));
        return cmd;
    }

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
