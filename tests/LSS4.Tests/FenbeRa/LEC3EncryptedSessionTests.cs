using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using FenbeRa.Cryptography;
using FenbeRa.LEDNET3;
using FenbeRa.LEDNET3.LEC3Keys;
using FenbeRa.SystemUtils;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class LEC3EncryptedSessionTests
{
    private static async Task<(string head, LEC3Command cmd)> ReadPacket(NetworkStream stream)
    {
        var header = new byte[12];
        int read = 0;
        while (read < 12) read += await stream.ReadAsync(header.AsMemory(read));
        var data = new byte[BitConverter.ToInt32(header, 8)];
        read = 0;
        while (read < data.Length) read += await stream.ReadAsync(data.AsMemory(read));
        var cmd = new LEC3Command();
        cmd.Init(BitConverter.ToUInt32(header, 4), data);
        return (System.Text.Encoding.ASCII.GetString(header, 0, 4), cmd);
    }

    private static byte[] Command(uint type, byte[] data)
    {
        var cmd = new LEC3Command();
        cmd.Init(type, data);
        return cmd.ConvertToRaw();
    }

    [Fact]
    public async Task Firmware34SessionTakesTheChaChaKeyAndSendsEncryptedFrames()
    {
        var keys = new LEC3KeyDatabase();
        keys.GenerateDatabase(1, 1, 1024);
        var database = new MemoryStream();
        keys.SaveBinaryPublicDB(database);
        LEC3Device.BinaryKeyDatabase = database;

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var device = new LEC3Device(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        try
        {
            using var controller = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var stream = controller.GetStream();
            Assert.Equal(1u, (await ReadPacket(stream)).cmd.CmdType);

            var bl = new LEC3Structs.BLConfig3();
            bl.Fill(LEC3Structs.BLConfig3.ProductType.LEC3, new byte[6], new byte[] { 1, 0, 0, 0, 0, 0 }, new byte[] { 0, 1 }, new byte[] { 1, 1, 0xE8, 0x07 });
            bl.reserved = new byte[10];
            var config = new LEC3Structs.LEC3Config { firmwareVersionHigh = 3, firmwareVersionLow = 4, maxBufferSize = 1450, blConfig = bl };
            await stream.WriteAsync(Command(1, MarshalUtils.ConvertStructureToByte(config)));

            // The ChaCha20 key comes RSA-encrypted under the controller's public key.
            var (head, keyCmd) = await ReadPacket(stream).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(("LMMC", 7u), (head, keyCmd.CmdType));
            var keyData = keys.GetKeyForSerial(1).DecryptOverRSA(keyCmd.CmdData);
            byte[] key = keyData[..32], nonce = keyData[32..44];
            uint counter = BitConverter.ToUInt32(keyData, 44);
            Assert.False(device.IsConnected());
            await stream.WriteAsync(Command(7, new byte[] { 0, 0 }));
            Assert.True(device.WaitForConnection(3000));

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
        }
        finally
        {
            device.Close();
            listener.Stop();
        }
    }
    [Fact]
    public async Task Firmware30SessionTakesTheAesKeyAndSendsEncryptedFrames()
    {
        var keys = new LEC3KeyDatabase();
        keys.GenerateDatabase(1, 1, 1024);
        var database = new MemoryStream();
        keys.SaveBinaryPublicDB(database);
        LEC3Device.BinaryKeyDatabase = database;

        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var device = new LEC3Device(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        try
        {
            using var controller = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var stream = controller.GetStream();
            await ReadPacket(stream);

            var bl = new LEC3Structs.BLConfig3();
            bl.Fill(LEC3Structs.BLConfig3.ProductType.LEC3, new byte[6], new byte[] { 1, 0, 0, 0, 0, 0 }, new byte[] { 0, 1 }, new byte[] { 1, 1, 0xE8, 0x07 });
            bl.reserved = new byte[10];
            var config = new LEC3Structs.LEC3Config { firmwareVersionHigh = 3, firmwareVersionLow = 0, maxBufferSize = 1450, blConfig = bl };
            await stream.WriteAsync(Command(1, MarshalUtils.ConvertStructureToByte(config)));

            var (head, keyCmd) = await ReadPacket(stream).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(("LMMC", 6u), (head, keyCmd.CmdType));
            var keyData = keys.GetKeyForSerial(1).DecryptOverRSA(keyCmd.CmdData);
            await stream.WriteAsync(Command(6, new byte[] { 0, 0 }));
            Assert.True(device.WaitForConnection(3000));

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
        }
        finally
        {
            device.Close();
            listener.Stop();
        }
    }
}

