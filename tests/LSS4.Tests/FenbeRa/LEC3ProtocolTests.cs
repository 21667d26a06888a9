using System;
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
