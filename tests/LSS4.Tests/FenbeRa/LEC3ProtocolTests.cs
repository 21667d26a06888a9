using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using FenbeRa.Cryptography;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Parameters;
using Xunit;

namespace LSS4.Tests.FenbeRa;

public class LEC3ProtocolTests
{
    [Fact]
    public void CommandIsPackedAndParsedBack()
    {
        var sent = new LEC3Command();
        sent.Init((uint)LEC3Command.Commands.UDPConfig, new byte[] { 0, 1, 0x39, 0x26 });

        var raw = sent.ConvertToRaw();
        var received = new LEC3Command();

        Assert.Equal("LEDN"u8.ToArray(), raw[..4]);
        Assert.Equal(new byte[] { 200, 0, 0, 0, 4, 0, 0, 0 }, raw[4..12]);
        Assert.True(received.TryConvertFromRaw(raw, raw.Length));
        Assert.Equal(sent.CmdType, received.CmdType);
        Assert.Equal(sent.CmdData, received.CmdData);
    }

    [Fact]
    public void ForeignOrCutPacketsAreNotTakenForCommands()
    {
        var raw = new LEC3Command();
        raw.Init(1, new byte[] { 1, 2, 3 });
        var bytes = raw.ConvertToRaw();
        var foreign = (byte[])bytes.Clone();
        foreign[0] = (byte)'X';

        Assert.False(new LEC3Command().TryConvertFromRaw(foreign, foreign.Length));
        Assert.False(new LEC3Command().TryConvertFromRaw(bytes, bytes.Length - 1));
        Assert.False(new LEC3Command().TryConvertFromRaw(bytes, 11));
    }

    [Fact]
    public void StaticCommandCarriesTheEncryptedFrameWithItsType()
    {
        var frame = new global::FenbeRa.Performance.ByteArray(new byte[] { 9, 8, 7, 6, 5 }, 5);
        var cmd = new LEC3StaticCmd();

        cmd.InitAndCopyDataFrom(0x08, frame);
        var parsed = new LEC3Command();

        Assert.Equal(8u, cmd.CmdType);
        Assert.True(parsed.TryConvertFromRaw(cmd.Data.Array, cmd.Data.UsedLength));
        Assert.Equal(new byte[] { 9, 8, 7, 6, 5 }, parsed.CmdData);
    }

    [Fact]
    public void FrameIsCompressedAndChaCha20EncryptedBehindACrptHeader()
    {
        var frame = new byte[600];
        for (int i = 0; i < frame.Length; i++) frame[i] = (byte)(i % 4 == 3 ? 0 : 255);
        var crypter = new LEC3Crypter();

        var packet = crypter.CreateCRPTCmd(frame).ToArray();

        int headerSize = Marshal.SizeOf<LEC3Structs.CryptedDataHeader>();
        var header = (LEC3Structs.CryptedDataHeader)MarshalUtils.ConvertByteToStruct(packet, 0, typeof(LEC3Structs.CryptedDataHeader));
        Assert.Equal(32, headerSize);
        Assert.Equal("CRPT"u8.ToArray(), packet[..4]);
        Assert.True(header.IsCompressed && header.IsCrypted);
        Assert.Equal((uint)frame.Length, header.rawSize);
        Assert.Equal(LEC3Utils.CountChecksum(frame), header.dataChecksum);
        Assert.Equal((int)header.cryptedSize, packet.Length - headerSize);

        // The device decrypts with standard ChaCha20 (RFC 7539) under the crypter's key, nonce and
        // counter, then unpacks LZO1X.
        var chacha = new ChaCha7539Engine();
        chacha.Init(false, new ParametersWithIV(new KeyParameter(crypter.Key), crypter.Nonce));
        var compressed = new byte[header.compressedSize];
        chacha.ProcessBytes(packet, headerSize, compressed.Length, compressed, 0);
        var unpacked = new byte[header.rawSize];
        MiniLZO.Decompress(compressed, unpacked);
        Assert.Equal(frame, unpacked);
    }
}

public class LEC3SearchReplyTests
{
    [Fact]
    public void BroadcastReplyOfADeviceIsParsed()
    {
        var reply = new byte[Marshal.SizeOf<LEC3Structs.LEC3BroadcastReply>()];
        new byte[] { 192, 168, 1, 50 }.CopyTo(reply, 0);          // ipv4, first octet in the low byte
        new byte[] { 255, 255, 255, 0 }.CopyTo(reply, 4);         // mask
        BitConverter.GetBytes(12345u).CopyTo(reply, 8);          // serial
        BitConverter.GetBytes((ushort)1).CopyTo(reply, 12);       // master/slave
        BitConverter.GetBytes((ushort)0x0105).CopyTo(reply, 14);  // hardware 1.5
        BitConverter.GetBytes((ushort)0x0306).CopyTo(reply, 16);  // firmware 3.6
        new byte[] { 0x00, 0x11, 0x22, 0x33, 0x44, 0xAB }.CopyTo(reply, 18);
        new byte[] { 24, 0, 6, 15 }.CopyTo(reply, 24);            // 2000 + 24, June 15th

        var parsed = (LEC3Structs.LEC3BroadcastReply)MarshalUtils.ConvertByteToStruct(reply, 0, typeof(LEC3Structs.LEC3BroadcastReply));

        Assert.Equal(52, reply.Length);
        Assert.Equal(12345u, parsed.deviceSerial);
        Assert.Equal("00.11.22.33.44.ab", parsed.MAC);
        Assert.Equal(new DateTime(2024, 6, 15), parsed.ProductionDate);
        Assert.StartsWith("IP: 192.168.1.50\nDevice serial number: 12345\nMaster/Slave ID: 1\nHardware version: 1.5\nFirmware version: 3.6", parsed.ToString());
    }

    [Fact]
    public void SearchKeepsEachStaticReplyAsACommand()
    {
        var staticReply = new byte[12];
        new byte[] { 1, 48, 16, 33 }.CopyTo(staticReply, 0);       // search header, static reply
        BitConverter.GetBytes((uint)LEC3Command.Commands.Config).CopyTo(staticReply, 4);
        var otherKind = new byte[] { 1, 48, 16, 7, 0, 0, 0, 0 };

        var found = LEC3Search.ReadReplies(new List<byte[]> { otherKind, staticReply });

        var cmd = Assert.Single(found);
        Assert.Equal((uint)LEC3Command.Commands.Config, cmd.CmdType);
        Assert.Equal(staticReply, cmd.Data.ToArray());
    }
}
