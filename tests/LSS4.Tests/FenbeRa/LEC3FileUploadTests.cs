using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using Xunit;
using static LSS4.Tests.FenbeRa.LEC3FakeController;

namespace LSS4.Tests.FenbeRa;

public class LEC3FileUploadTests
{
    private static byte[] Status(LEC3Structs.UploadError status) =>
        Command((uint)LEC3Command.Commands.PacketedUpload, BitConverter.GetBytes((ushort)status));

    [Fact]
    public async Task FileIsUploadedInNumberedPacketsToASdCard()
    {
        var file = new byte[10000];
        new Random(5).NextBytes(file);
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // A controller on 127.0.0.1 that stores what it is sent and asks for more until the file is whole.
        var card = Task.Run(async () =>
        {
            using var client = await listener.AcceptTcpClientAsync();
            var stream = client.GetStream();
            var stored = new MemoryStream();
            var indices = new List<uint>();
            string name = null;
            int headerSize = Marshal.SizeOf<LEC3Structs.PacketUpload2025>();
            while (true)
            {
                var cmd = await ReadCommand(stream);
                Assert.Equal((uint)LEC3Command.Commands.PacketedUpload, cmd.CmdType);
                var header = (LEC3Structs.PacketUpload2025)MarshalUtils.ConvertByteToStruct(cmd.CmdData, 0, typeof(LEC3Structs.PacketUpload2025));
                unsafe { name = new string((sbyte*)header.fileName, 0, 12).TrimEnd('\0'); }
                Assert.Equal(LEC3Utils.CountChecksum(cmd.CmdData, (uint)headerSize, header.dataSize), header.checksum);
                indices.Add(header.packetIndex);
                stored.Write(cmd.CmdData, headerSize, header.dataSize);
                bool whole = stored.Length == (long)header.fileSize;
                await stream.WriteAsync(Status(whole ? LEC3Structs.UploadError.Ok : LEC3Structs.UploadError.NeedNewPacket));
                if (whole) return (name, stored.ToArray(), indices);
            }
        });

        var uploader = new LEC3FileUploader2025(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        string error = null;
        int lastSent = 0;
        uploader.ErrorOccurredEvent += (n, i, e) => error = e;
        uploader.UploadedDataEvent += (sent, total) => lastSent = sent;
        uploader.UploadMultipleFiles(new List<(string, Stream)> { ("show_long_name.ln2", new MemoryStream(file)) });
        var (storedName, storedData, packetIndices) = await card.WaitAsync(TimeSpan.FromSeconds(5));
        listener.Stop();

        Assert.Null(error);
        Assert.True(uploader.EndStatus);
        Assert.Equal("show_lon.ln2", storedName);
        Assert.Equal(file, storedData);
        Assert.Equal(new uint[] { 0, 1, 2 }, packetIndices);
        Assert.Equal(file.Length, lastSent);
    }
}
