using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Avalonia.Threading;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using LSS.GUI.SDCards;
using Xunit;
using static LSS4.Tests.FenbeRa.LEC3FakeController;
using static LSS4.Tests.LSS.LoopbackPorts;

namespace LSS4.Tests.LSS;

// Job 4 of the loose D-L files: the SD-card export window's job (FileUploadJob) renders the
// card's filled slot into EFF001.LN2 in <folder>/<card>/<device IP> and uploads it to the
// controller on 127.0.0.1, on the port the window reads from the connected device.
[Collection("ApplicationHost")]
public class LooseDLSdCardUploadTests
{
    [AvaloniaFact]
    public void SlotIsRenderedToAnLn2FileAndUploadedToTheController()
    {
        var listener = StartControllerListener();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        host.TaskMachine.Start();
        System.Threading.SynchronizationContext.SetSynchronizationContext(new AvaloniaSynchronizationContext());
        var context = host.Context;
        var mapping = new NetworkDevice { IP = IPAddress.Loopback };
        context.WEMapping.AddMapping(mapping);
        var bank = new SceneBank("Card scenes");
        context.WEBanks.Banks.Add(bank);
        bank.AddScene(new LedStripScene { Name = "Intro", Duration = 500 });
        string dir = Path.Combine(Path.GetTempPath(), "sd-" + Guid.NewGuid().ToString("N"));
        var card = new ExportSettings("Card") { OutputDirPath = dir, UploadToDevice = true };
        card.Devices.Add(new DeviceSlot(context.WEMapping.NetMappings.IndexOf(mapping), true));
        card.SetFileSlot(0, new SdCardFileEntry { SceneAddr = new SceneAddress(0, context.WEBanks.Banks.IndexOf(bank)) });
        try
        {
            context.WEMapping.CloseMappings();
            var controller = Task.Run(() => Controller(listener));
            VideoHeadless.RunUntil(() => mapping.IsConnected);
            var connected = new ExportingToFilesWindowModel(FileUploadJob.ExportFormat.LN2, card).ConnectedDevices[0];
            Assert.Equal(port, connected.tcpPort);

            var job = new FileUploadJob(FileUploadJob.ExportFormat.LN2, card, card.Devices[0], true, connected.deviceType, connected.firmwareVersion, connected.tcpPort);
            host.TaskMachine.AddTask(job);
            VideoHeadless.RunUntil(() => controller.IsCompleted);

            var (name, data) = controller.Result;
            Assert.Equal("EFF001.LN2", name);
            Assert.Equal(File.ReadAllBytes(Path.Combine(dir, "Card", "127.0.0.1", "EFF001.LN2")), data);
            VideoHeadless.RunUntil(() => job.IsFinished);
            Assert.True(job.IsFinishedSuccessfully, job.Error);
        }
        finally
        {
            host.TaskMachine.Stop();
            mapping.RefreshDevice();
            context.WEMapping.NetMappings.Remove(mapping);
            context.WEBanks.Banks.Remove(bank);
            EthernetDevice.ConnectionCounts.Remove("127.0.0.1");
            listener.Stop();
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
        }
    }

    // A controller: answers the device's config request, then stores the uploaded file, asking for
    // the next packet until it is whole.
    private static async Task<(string name, byte[] data)> Controller(TcpListener listener)
    {
        using var link = await listener.AcceptTcpClientAsync();
        await ReadCommand(link.GetStream());
        await link.GetStream().WriteAsync(Command(1, MarshalUtils.ConvertStructureToByte(Config(0, 4, 3))));
        using var upload = await listener.AcceptTcpClientAsync();
        var stream = upload.GetStream();
        var stored = new MemoryStream();
        int headerSize = Marshal.SizeOf<LEC3Structs.PacketUpload2025>();
        while (true)
        {
            var cmd = await ReadCommand(stream);
            var header = (LEC3Structs.PacketUpload2025)MarshalUtils.ConvertByteToStruct(cmd.CmdData, 0, typeof(LEC3Structs.PacketUpload2025));
            stored.Write(cmd.CmdData, headerSize, header.dataSize);
            bool whole = stored.Length == (long)header.fileSize;
            var status = whole ? LEC3Structs.UploadError.Ok : LEC3Structs.UploadError.NeedNewPacket;
            await stream.WriteAsync(Command((uint)LEC3Command.Commands.PacketedUpload, BitConverter.GetBytes((ushort)status)));
            if (whole)
            {
                string name;
                unsafe { name = new string((sbyte*)header.fileName, 0, 12).TrimEnd('\0'); }
                return (name, stored.ToArray());
            }
        }
    }
}
