using System;
using System.Net;
using System.Threading.Tasks;
using System.Drawing;
using System.Xml;
using FenbeRa.Xml;
using FenbeRa.Bezier;
using FenbeRa.Cryptography;
using FenbeRa.LEDNET3;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using Xunit;
using static LSS4.Tests.FenbeRa.LEC3FakeController;
using static LSS4.Tests.LSS.LoopbackPorts;
using static LSS4.Tests.LSS.TestStrips;

namespace LSS4.Tests.LSS;

// Job 5 of the loose D-L files: a rendered frame, handed to the mapping as the render loop's
// mapping presenter hands it on, becomes the pixel data of the controller on 127.0.0.1: the
// strips of the mapping's first Ethernet output, in their order (a keyed controller, firmware 3.0:
// the frames come AES-encrypted under the session key the device sent).
[Collection("ApplicationHost")]
public class LooseDLEthernetOutputTests
{
    [Fact]
    public async Task RenderedStripsReachTheControllerAsItsOutputsPixels()
    {
        // The program's key database is loaded first, then the controller's key stands in for it.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(LedDeviceConnection).TypeHandle);
        var programKeys = LEC3Device.BinaryKeyDatabase;
        var keys = SetGeneratedKeyDatabase();
        var listener = StartControllerListener();
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        InitializeElementsIfMissing(context);
        var red = new LedStrip { Id = -1, Name = "Red", MaxBrightness = 100 };
        red.Curves.Add(Line(2));
        var blue = new LedStrip { Id = -1, Name = "Blue", MaxBrightness = 100 };
        blue.Curves.Add(Line(3));
        int redId, blueId;
        // Under the write lock, as the strip commands change the strips the render loop reads.
        using (LockManager.Instance.WriteLock())
        {
            redId = context.WEStrips.AddStrip(red);
            blueId = context.WEStrips.AddStrip(blue);
        }
        var mapping = new NetworkDevice { IP = IPAddress.Loopback };
        foreach (int id in new[] { blueId, redId })
        {
            // As the mapping window inserts a strip into an output.
            var outputStrip = new OutputStrip(id);
            outputStrip.OutputChannels.SetDefault();
            mapping.Ethernet.Outputs[0].AddStrip(outputStrip);
        }
        context.WEMapping.AddMapping(mapping);
        try
        {
            context.WEMapping.CloseMappings();
            using var controller = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var stream = controller.GetStream();
            await ReadPacket(stream);
            await stream.WriteAsync(Command(1, MarshalUtils.ConvertStructureToByte(Config(1, 3, 0))));
            var (_, keyPacket) = await ReadPacket(stream).WaitAsync(TimeSpan.FromSeconds(5));
            byte[] key = keys.GetKeyForSerial(1).DecryptOverRSA(keyPacket.CmdData);
            await stream.WriteAsync(Command(keyPacket.CmdType, new byte[] { 0, 0 }));
            for (int i = 0; i < 200 && !mapping.IsConnected; i++) await Task.Delay(10);

            var frame = new LedStripSet(context.WEStrips);
            frame.FindStrip(redId).SetAllColors(new ColorRGBW(255, 0, 0, 0, 255));
            frame.FindStrip(blueId).SetAllColors(new ColorRGBW(0, 0, 255, 0, 255));
            mapping.Render(frame, mapping.UsedStrips, false);

            var (_, pixels) = await ReadPacket(stream).WaitAsync(TimeSpan.FromSeconds(5));
            Assert.Equal((uint)LEC3Command.Commands.CryptedAESFrame, pixels.CmdType);
            using var aes = System.Security.Cryptography.Aes.Create();
            aes.Key = key[..16];
            var plain = aes.DecryptCbc(pixels.CmdData, key[16..32]);
            var unpacked = new byte[BitConverter.ToUInt32(plain, 8)];
            MiniLZO.Decompress(plain[12..(12 + (int)BitConverter.ToUInt32(plain, 4))], unpacked);
            // The output's strip section ends the frame: 3 blue LEDs, then 2 red ones, RGB.
            Assert.EndsWith("0000FF" + "0000FF" + "0000FF" + "FF0000" + "FF0000", Convert.ToHexString(unpacked));
        }
        finally
        {
            mapping.RefreshDevice();
            context.WEMapping.NetMappings.Remove(mapping);
            using (LockManager.Instance.WriteLock())
            {
                context.WEStrips.RemoveStrip(red);
                context.WEStrips.RemoveStrip(blue);
            }
            EthernetDevice.ConnectionCounts.Remove("127.0.0.1");
            LEC3Device.BinaryKeyDatabase = programKeys;
            listener.Stop();
        }
    }

    private static Segment Line(int leds)
    {
        var line = new Segment { NumOfLEDs = leds };
        line.Points.Add(new BezierPt(new PointF(0, 0)));
        line.Points.Add(new BezierPt(new PointF(100, 0)));
        return line;
    }

    // A mapping read back from the workspace (into a new device) keeps its outputs' strips, and so
    // does its copy (the mapping window works on one).
    [Fact]
    public void MappingReadBackFromTheWorkspaceKeepsItsOutputStrips()
    {
        ApplicationHost.GetInstance().StartSubsystems();
        var mapping = new NetworkDevice();
        mapping.Ethernet.Outputs[1].AddStrip(new OutputStrip(7));
        var doc = new XmlDocument();
        XmlElement element = doc.CreateElement("NetMapping");
        doc.AppendChild(element);
        mapping.SaveXml(new XmlSaveFile(doc, "ws.xml"), element);

        var loaded = new NetworkDevice();
        loaded.LoadXml(new XmlLoadFile(doc, "ws.xml"), element);

        Assert.Equal(7, Assert.Single(loaded.Clone().Ethernet.Outputs[1].Strips).StripID);
    }
}
