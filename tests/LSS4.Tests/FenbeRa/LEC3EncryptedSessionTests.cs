using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using FenbeRa.Cryptography;
using FenbeRa.LEDNET3;
using FenbeRa.LEDNET3.LEC3Keys;
using FenbeRa.SystemUtils;
using Xunit;
using static LSS4.Tests.FenbeRa.LEC3FakeController;

namespace LSS4.Tests.FenbeRa;

public class LEC3EncryptedSessionTests
{
    /// <summary>
    /// A controller with serial 1 and firmware 3.firmwareLow: the device reads its config, sends the
    /// session key (command keyCmd, RSA-encrypted under the controller's public key), and connects
    /// once the controller answers. Returns the key data.
    /// </summary>
    private static async Task<byte[]> OpenSession(LEC3Device device, NetworkStream stream, LEC3KeyDatabase keys, byte firmwareLow, uint keyCmd)
    {
        Assert.Equal(1u, (await ReadPacket(stream)).cmd.CmdType);
        await stream.WriteAsync(Command(1, MarshalUtils.ConvertStructureToByte(Config(1, 3, firmwareLow))));

        var (head, keyPacket) = await ReadPacket(stream).WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(("LMMC", keyCmd), (head, keyPacket.CmdType));
        var keyData = keys.GetKeyForSerial(1).DecryptOverRSA(keyPacket.CmdData);
        Assert.False(device.IsConnected());
        await stream.WriteAsync(Command(keyCmd, new byte[] { 0, 0 }));
        Assert.True(device.WaitForConnection(3000));
        return keyData;
    }

    /// <summary>
    /// Runs test against a device connected to a controller on 127.0.0.1 whose public key the
    /// device's key database holds.
    /// </summary>
    private static async Task WithController(Func<LEC3Device, NetworkStream, LEC3KeyDatabase, Task> test)
    {
        var keys = SetGeneratedKeyDatabase();

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var device = new LEC3Device(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        try
        {
            using var controller = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            await test(device, controller.GetStream(), keys);
        }
        finally
        {
            device.Close();
            listener.Stop();
        }
    }

    [Fact]
    public Task Firmware34SessionTakesTheChaChaKeyAndSendsEncryptedFrames() => WithController(async (device, stream, keys) =>
    {
        var keyData = await OpenSession(device, stream, keys, firmwareLow: 4, keyCmd: 7);
        byte[] key = keyData[..32], nonce = keyData[32..44];
        uint counter = BitConverter.ToUInt32(keyData, 44);

        var frame = new byte[300];
        for (int i = 0; i < frame.Length; i++) frame[i] = (byte)(i % 5 * 40);
        Assert.True(device.SendCommand(LEC3Command.Commands.FrameRGBW, frame));
        var (_, frameCmd) = await ReadPacket(stream).WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal(8u, frameCmd.CmdType);

        var plain = new byte[frameCmd.CmdData.Length];
        new ChaCha20Cipher(key, nonce, counter).EncryptBytes(plain, frameCmd.CmdData, plain.Length);
        Assert.Equal(LEC3Utils.CountChecksum(frame), BitConverter.ToUInt32(plain, 0));
        Assert.Equal((uint)frame.Length, BitConverter.ToUInt32(plain, 8));
        var unpacked = new byte[frame.Length];
        MiniLZO.Decompress(plain[12..(12 + (int)BitConverter.ToUInt32(plain, 4))], unpacked);
        Assert.Equal(frame, unpacked);
    });

    [Fact]
    public Task Firmware30SessionTakesTheAesKeyAndSendsEncryptedFrames() => WithController(async (device, stream, keys) =>
    {
        var keyData = await OpenSession(device, stream, keys, firmwareLow: 0, keyCmd: 6);

        var frame = new byte[200];
        for (int i = 0; i < frame.Length; i++) frame[i] = (byte)(i % 3 * 90);
        Assert.True(device.SendCommand(LEC3Command.Commands.Frame, frame));
        var (_, frameCmd) = await ReadPacket(stream).WaitAsync(TimeSpan.FromSeconds(5));
        Assert.Equal((uint)LEC3Command.Commands.CryptedAESFrame, frameCmd.CmdType);

        using var aes = System.Security.Cryptography.Aes.Create();
        aes.Key = keyData[..16];
        aes.IV = keyData[16..32];
        var plain = aes.DecryptCbc(frameCmd.CmdData, aes.IV);
        Assert.Equal(LEC3Utils.CountChecksum(frame), BitConverter.ToUInt32(plain, 0));
        Assert.Equal((uint)frame.Length, BitConverter.ToUInt32(plain, 8));
        var unpacked = new byte[frame.Length];
        MiniLZO.Decompress(plain[12..(12 + (int)BitConverter.ToUInt32(plain, 4))], unpacked);
        Assert.Equal(frame, unpacked);
    });
}
