using System;
using System.Net;
using System.Threading.Tasks;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using Xunit;
using static LSS4.Tests.FenbeRa.LEC3FakeController;
using static LSS4.Tests.LSS.LoopbackPorts;
using static LSS4.Tests.LSS.TestStrips;

namespace LSS4.Tests.LSS;

// Mapping job: a controller inserted into the workspace's mappings, with a strip on its first
// output and its address changed to this machine (where a fake LEC3 listens), is connected by the
// address change and gets each render tick's frame as image data.
[Collection("ApplicationHost")]
public class LooseMRMappingTests
{
    [Fact]
    public async Task EachRenderTickSendsTheFrameToTheController()
    {
        // The program's per-address port table points this machine's controllers at the fake.
        var listener = StartControllerListener();
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        InitializeElementsIfMissing(context);
        context.WEStrips.LEDStrips.Add(TenLedsAcross(new LedStrip { Id = 1, MaxBrightness = 100 }, 0.5f));

        var controller = new NetworkDevice();
        controller.Ethernet.Outputs[0].InsertStrip(0, new OutputStrip { StripID = 1 });
        new InsertMappingCommand(0, controller).Execute(context);
        context.SelMappingIndex = 0;
        new ChangeIpAddressEdit(IPAddress.Loopback).Execute(context);
        // The fake controller (serial 1, firmware 3.0) holds a key whose public half the program's
        // key database gives, so the session takes the AES key and frames go out encrypted.
        SetGeneratedKeyDatabase();
        host.RenderingMachine.Start();
        try
        {
            using var device = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var stream = device.GetStream();
            Assert.Equal(1u, (await ReadPacket(stream)).cmd.CmdType);
            await stream.WriteAsync(Command(1, MarshalUtils.ConvertStructureToByte(Config(1, 3, 0))));
            var (head, key) = await ReadPacket(stream).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal(("LMMC", 6u), (head, key.CmdType));
            await stream.WriteAsync(Command(6, new byte[] { 0, 0 }));

            uint type;
            do
                type = (await ReadPacket(stream).WaitAsync(TimeSpan.FromSeconds(5))).cmd.CmdType;
            while (type != (uint)LEC3Command.Commands.CryptedAESFrame);
        }
        finally
        {
            host.RenderingMachine.Stop();
            controller.RefreshDevice();
            EthernetDevice.ConnectionCounts.Remove("127.0.0.1");
            listener.Stop();
        }
    }
}
