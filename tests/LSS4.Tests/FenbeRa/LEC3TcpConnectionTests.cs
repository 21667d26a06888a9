using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class LEC3TcpConnectionTests
{
    private static LEC3Structs.LEC3Config DeviceConfig()
    {
        var bl = new LEC3Structs.BLConfig3();
        bl.Fill(LEC3Structs.BLConfig3.ProductType.LEC3, new byte[] { 1, 2, 3, 4, 5, 6 }, new byte[] { 0x39, 0x30, 0, 0, 0, 0 },
            new byte[] { 5, 1 }, new byte[] { 15, 6, 0xE8, 0x07 });
        bl.reserved = new byte[10];
        return new LEC3Structs.LEC3Config { firmwareVersionHigh = 3, firmwareVersionLow = 6, maxBufferSize = 1450, blConfig = bl };
    }

    // A controller on 127.0.0.1 that answers the first command with replyCmd and the config.
    private static (TcpListener, Task<byte[]>) FakeDevice(uint replyCmd)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var served = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var request = new byte[12];
            int read = 0;
            while (read < request.Length) read += await stream.ReadAsync(request.AsMemory(read));
            var reply = new LEC3Command();
            reply.Init(replyCmd, MarshalUtils.ConvertStructureToByte(DeviceConfig()));
            await stream.WriteAsync(reply.ConvertToRaw());
            await Task.Delay(300);
            return request;
        });
        return (listener, served);
    }

    [Fact]
    public async Task ConfigReplyOfADeviceIsParsed()
    {
        var (listener, served) = FakeDevice(1);
        var connection = new LEC3TcpConnection();
        connection.SetAddress(IPAddress.Loopback);
        connection.SetPort(((IPEndPoint)listener.LocalEndpoint).Port);

        bool ok = connection.ConnectAndReadConfig();
        var config = connection.GetConfig();
        var request = await served;
        connection.Disconnect();
        listener.Stop();

        Assert.True(ok);
        Assert.Equal(LEC3Structs.LEC3Cmd.CreateCommand(1), request);
        Assert.Equal(36, Marshal.SizeOf<LEC3Structs.LEC3Config>());
        Assert.Equal((3, 6, 1450), (config.firmwareVersionHigh, config.firmwareVersionLow, config.maxBufferSize));
        Assert.Equal(12345, config.blConfig.SerialNumber);
        Assert.Equal((ushort)LEC3Structs.BLConfig3.ProductType.LEC3, config.blConfig.productType);
    }

    [Fact]
    public async Task ReplyToAnotherCommandIsNoConfig()
    {
        var (listener, served) = FakeDevice(2);
        var connection = new LEC3TcpConnection();
        connection.SetAddress(IPAddress.Loopback);
        connection.SetPort(((IPEndPoint)listener.LocalEndpoint).Port);

        bool ok = connection.ConnectAndReadConfig();
        await served;
        listener.Stop();

        Assert.False(ok);
        Assert.Null(connection.GetSocket());
    }
}
