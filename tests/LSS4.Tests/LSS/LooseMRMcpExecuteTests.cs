using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Xunit;
using static LSS4.Tests.LSS.LoopbackPorts;
using static LSS4.Tests.LSS.TestStrips;

namespace LSS4.Tests.LSS;

// MCP jobs: with the rendering machine started and the main window registered as the start registers it,
// POST /execute runs the catalogue's commands on the running program.
[Collection("McpServer")]
public class LooseMRMcpExecuteTests
{
    private static global::LSS.GUI.MainWindow.MainWindow window;

    private static async Task Run(System.Func<System.Func<string, Task<string>>, Task> body)
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        InitializeElementsIfMissing(host.Context);
        int port = EnableMcpOnAFreePort(host.Context);
        host.RenderingMachine.Start();
        while (host.RenderingMachine.Context == null)
            await Task.Delay(10);
        // As at the start, the server runs before the main window registers its names.
        McpServer.Instance().Start();
        window = new global::LSS.GUI.MainWindow.MainWindow();
        McpCommands.RegisterComponent(window);
        try
        {
            using var client = new HttpClient();
            await body(async json =>
            {
                var answer = await client.PostAsync($"http://127.0.0.1:{port}/execute", new StringContent(json, Encoding.UTF8));
                return await answer.Content.ReadAsStringAsync();
            });
        }
        finally
        {
            McpServer.Instance().Stop2();
            host.RenderingMachine.Stop();
        }
    }

    [AvaloniaFact]
    public Task ExecuteAddsABankThatTheGetterLists() => Run(async post =>
    {
        string before = await post("{\"Action\":\"get_banks_scenes\",\"Get\":true}");
        int banks = before.Split("\"name\":").Length;
        Assert.Contains("\"success\":true", await post("{\"Action\":\"add_bank\"}"));
        string after = await post("{\"Action\":\"get_banks_scenes\",\"Get\":true}");
        Assert.Equal(banks + 1, after.Split("\"name\":").Length);
    });

    // Catalogue job: every getter the registration lists in /actions answers through the host.
    [AvaloniaFact]
    public Task EveryListedGetterAnswers() => Run(async post =>
    {
        using var client = new HttpClient();
        string actions = await client.GetStringAsync($"http://127.0.0.1:{ApplicationHost.GetInstance().Context.McpPort}/actions");
        var getters = System.Text.Json.JsonDocument.Parse(actions).RootElement.GetProperty("data").GetProperty("actions")
            .EnumerateArray().Select(a => a.GetProperty("name").GetString()).Where(n => n.StartsWith("get_") || n.StartsWith("is_")).ToList();
        Assert.Contains("get_banks_scenes", getters);
        var failed = new System.Collections.Generic.List<string>();
        foreach (string getter in getters)
        {
            string answer = await post("{\"Action\":\"" + getter + "\",\"Get\":true}");
            if (!answer.Contains("\"error\":null"))
                failed.Add(getter + ": " + answer);
        }
        Assert.Empty(failed);
    });

    // Input job: pointer_down, pointer_move and pointer_up reach the control at the given place of the
    // main window as a press, a move and a release there.
    [AvaloniaFact]
    public Task PointerEventsReachTheControlAtTheirPlace() => Run(async post =>
    {
        ApplicationHost.GetInstance().Context.MainWindow = window;
        window.Show();
        window.UpdateLayout();
        var banks = window.BanksUC;
        var at = banks.TranslatePoint(new Point(banks.Bounds.Width / 2, banks.Bounds.Height / 2), window).Value;
        var got = new System.Collections.Generic.List<string>();
        banks.AddHandler(InputElement.PointerPressedEvent, (_, e) => got.Add("down " + e.GetPosition(window)), handledEventsToo: true);
        banks.AddHandler(InputElement.PointerMovedEvent, (_, e) => got.Add("move " + e.GetPosition(window)), handledEventsToo: true);
        banks.AddHandler(InputElement.PointerReleasedEvent, (_, e) => got.Add("up " + e.GetPosition(window)), handledEventsToo: true);
        foreach (string action in new[] { "pointer_down", "pointer_move", "pointer_up" })
            Assert.Contains("\"success\":true", await post($"{{\"Action\":\"{action}\",\"Params\":{{\"x\":{(int)at.X},\"y\":{(int)at.Y}}}}}"));
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        var place = new Point((int)at.X, (int)at.Y).ToString();
        Assert.Equal(new[] { "down " + place, "move " + place, "up " + place }, got);
    });

    // Mapping job: add_artnet_device adds a controller on the given address to the Art-Net mapping.
    [AvaloniaFact]
    public Task ExecuteAddsAnArtNetController() => Run(async post =>
    {
        var mapping = ApplicationHost.GetInstance().Context.WEArtNet.Mapping;
        Assert.Contains("\"success\":true", await post("{\"Action\":\"add_artnet_device\",\"Params\":{\"ip\":\"127.0.0.2\"}}"));
        for (int i = 0; i < 200 && !mapping.ADevices.Any(d => d.GetIpAddress().ToString() == "127.0.0.2"); i++)
            await Task.Delay(10);
        Assert.Contains(mapping.ADevices, d => d.GetIpAddress().ToString() == "127.0.0.2");
    });

    // Controls job: change_dmxin_control sets the address of the DMX input control at control_index
    // and keeps that control's own command.
    [AvaloniaFact]
    public Task ChangeDmxInControlKeepsTheControlsCommand() => Run(async post =>
    {
        var control = ApplicationHost.GetInstance().Context.WEControls.DMXIn.ControlChanges[2];
        var kind = control.Command.GetType();
        await post("{\"Action\":\"change_dmxin_control\",\"Params\":{\"control_index\":2,\"dmx_address\":7}}");
        Avalonia.Threading.Dispatcher.UIThread.RunJobs();
        Assert.Equal(7, control.DMXAddress);
        Assert.IsType(kind, control.Command);
    });
}
