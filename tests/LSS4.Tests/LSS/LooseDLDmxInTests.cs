using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using FenbeRa.LEDNET3;
using FenbeRa.SystemUtils;
using Xunit;
using static LSS4.Tests.FenbeRa.LEC3FakeController;
using static LSS4.Tests.LSS.LoopbackPorts;

namespace LSS4.Tests.LSS;

// Job 6 of the loose D-L files: the DMX data a controller on 127.0.0.1 sends to the mapping the
// DMX input uses becomes, through the control loop's DMX process, the enabled control's command,
// and running it sets the live value (channel 1: brightness, 128 of 255).
[Collection("ApplicationHost")]
public class LooseDLDmxInTests
{
    [Fact]
    public async Task ControllersDmxChannelSetsTheLiveBrightness()
    {
        // The controller's port for this address, in place of the LEC3 port.
        var listener = StartControllerListener();
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var context = host.Context;
        var mapping = new NetworkDevice { IP = IPAddress.Loopback };
        context.WEMapping.AddMapping(mapping);
        try
        {
            // As a loaded workspace connects its mappings.
            context.WEMapping.CloseMappings();
            using var controller = await listener.AcceptTcpClientAsync().WaitAsync(TimeSpan.FromSeconds(5));
            var stream = controller.GetStream();
            Assert.Equal(1u, (await ReadCommand(stream)).CmdType);
            await stream.WriteAsync(Command(1, MarshalUtils.ConvertStructureToByte(Config(0, 3, 0))));
            var dmxIn = context.WEControls.DMXIn;
            dmxIn.UsedEthernet = context.WEMapping.NetMappings.IndexOf(mapping);
            dmxIn.ControlChanges[0].IsEnabled = true;
            var dmx = new byte[512];
            dmx[0] = 128;
            for (int i = 0; i < 200 && !mapping.IsConnected; i++) await Task.Delay(10);
            await stream.WriteAsync(Command((uint)LEC3Command.Commands.CMD_IMAGE_DATA, dmx));

            var process = host.ControlMachine.FindProcessOfType(typeof(DmxProcess));
            var commands = new List<IEditCommand>();
            for (int i = 0; i < 200 && commands.Count == 0; i++)
            {
                await Task.Delay(10);
                process.ApplyDelta(ref commands, 0);
            }
            Assert.IsType<BrightnessAction>(Assert.Single(commands));
            host.ExecuteCommand(commands[0], ActionKind.None, false, true);
            Assert.Equal(128 / 255.0, context.LiveSettings.BrightnessDbl, 3);
        }
        finally
        {
            context.WEControls.DMXIn.ControlChanges[0].IsEnabled = false;
            mapping.RefreshDevice();
            context.WEMapping.NetMappings.Remove(mapping);
            EthernetDevice.ConnectionCounts.Remove("127.0.0.1");
            listener.Stop();
        }
    }
}
