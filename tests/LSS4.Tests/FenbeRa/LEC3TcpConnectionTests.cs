using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using Xunit;
using static LSS4.Tests.FenbeRa.LEC3FakeController;

namespace LSS4.Tests.FenbeRa;

public class LEC3TcpConnectionTests
{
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
            await stream.WriteAsync(Command(replyCmd, MarshalUtils.ConvertStructureToByte(Config(12345, 3, 6))));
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
