using System;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using LSS.GUI.Mapping;
using Xunit;
using static LSS4.Tests.LSS.LoopbackPorts;

namespace LSS4.Tests.LSS;

[Collection("ApplicationHost")]
public class MappingWindowTests
{
    // Job 1: the mapping window opens with its docks (LED strips, strip settings, strip editor,
    // mapping, ArtNet), each holding its panel.
    [AvaloniaFact]
    public void MappingWindowOpensWithItsDocks()
    {
        TestHost.Started();
        var window = new MappingWindow();
        window.Show();
        foreach (var name in new[] { "ledStripsDockWindow", "ledStripsSettingsDockWindow", "stripEditorDockWindow", "mappingDockWindow", "artNetDockWindow" })
            Assert.NotNull(window.FindControl<ContentControl>(name)?.Content);
    }

    // Job 2: the mapping panel's Add puts a controller into the workspace's mappings, and the
    // address set in its IP field (the edit the field's timer sends) connects it to the LEC3
    // controller there, which is first asked for its config (command 1).
    [AvaloniaFact]
    public void AddedControllerConnectsToTheControllerAtItsAddress()
    {
        var host = TestHost.Started();
        var window = new MappingWindow();
        window.Show();
        // The controller on this machine listens on a free port; the per-address port table points
        // the device there instead of the default 9764.
        var listener = StartControllerListener();
        var mappings = host.Context.WEMapping.NetMappings;
        int count = mappings.Count;
        NetworkDevice? added = null;
        try
        {
            window.MappingDockWindow.UC.FindControl<Button>("addMappingButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            Assert.Equal(count + 1, mappings.Count);
            added = host.Context.SelectedMapping;
            Assert.NotNull(added);

            window.WindowContext.ExecuteCommand(new MultiCommand2(new ChangeIpAddressEdit(IPAddress.Loopback), new OrderMappingsAction(), true, "Change IP address"), false);

            var accept = Task.Run(listener.AcceptTcpClient);
            Assert.True(accept.Wait(TimeSpan.FromSeconds(5)));
            using var controller = accept.Result;
            var header = new byte[12];
            int read = 0;
            while (read < 12) read += controller.GetStream().Read(header, read, 12 - read);
            Assert.Equal(1u, BitConverter.ToUInt32(header, 4));
        }
        finally
        {
            // Removing the controller closes its connection.
            if (added != null)
                using (global::FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                    host.Context.WEMapping.RemoveMapping(added);
            EthernetDevice.ConnectionCounts.Remove("127.0.0.1");
            listener.Stop();
        }
    }

    // Job 7: a Cartesian grid added and selected in the mapping window gets its view, whose
    // resolution field sets the grid's resolution.
    [AvaloniaFact]
    public void CartesianGridViewSetsTheGridsResolution()
    {
        var host = TestHost.Started();
        var window = new MappingWindow();
        window.Show();
        var grids = host.Context.WEGrids.Grids;
        int index = grids.Count;

        window.WindowContext.ExecuteCommand(new MultiCommand2(new SelectGridAction(-1), new AddGridAction(new CartesianGridShape()), new SelectGridAction(index), true, "Add grid"), false);
        var view = Assert.IsType<global::LSS.GUI.Grids.CartesianGridUC>(Assert.Single(window.FindControl<StackPanel>("selGridPanel")!.Children));
        view.FindControl<NumericUpDown>("horizontalNumEdit")!.Value = 7;

        Assert.Equal(7, ((CartesianGridShape)host.Context.WEGrids.Grids[index]).HorizResolution);
    }

    // Job 3: with a controller and an analog strip selected, the DMX panel's insert puts the
    // strip into the controller's DMX output at the first free address.
    [AvaloniaFact]
    public void DmxInsertPutsTheSelectedStripIntoTheControllersDmxOutput()
    {
        var host = TestHost.Started();
        var window = new MappingWindow();
        window.Show();
        NetworkDevice? added = null;
        try
        {
            window.MappingDockWindow.UC.FindControl<Button>("addMappingButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            added = host.Context.SelectedMapping!;
            window.WindowContext.ExecuteCommand(new AddStripAction(-1, "Lamp", true), false);
            var strip = host.Context.WEStrips.LEDStrips[host.Context.WEStrips.LEDStrips.Count - 1];
            window.WindowContext.ExecuteCommand(new SelectStripAction(host.Context.WEStrips.LEDStrips.Count - 1), false);

            var dmxView = window.MappingDockWindow.UC.FindControl<DMXUC>("DMXUC")!;
            typeof(DMXUC).GetMethod("insertDMXUC_OnClick", BindingFlags.NonPublic | BindingFlags.Instance)!.Invoke(dmxView, new object?[] { null, null });

            var item = Assert.Single(added.DMX.Items);
            Assert.Equal(0, item.Address);
            Assert.Equal(strip.Id, item.AnalogStripIndex);
        }
        finally
        {
            if (added != null)
                using (global::FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
                    host.Context.WEMapping.RemoveMapping(added);
        }
    }
}
