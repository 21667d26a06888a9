using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Avalonia.Headless.XUnit;
using Xunit;

namespace LSS4.Tests.LSS;

// MCP jobs: with the rendering machine started and the main window registered as the start registers it,
// POST /execute runs the catalogue's commands on the running program.
[Collection("McpServer")]
public class LooseMRMcpExecuteTests
{
    private static async Task Run(System.Func<System.Func<string, Task<string>>, Task> body)
    {
        var host = ApplicationHost.GetInstance();
        host.StartSubsystems();
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        host.Context.McpEnabled = true;
        host.Context.McpPort = port;
        host.RenderingMachine.Start();
        while (host.RenderingMachine.Context == null)
            await Task.Delay(10);
        McpCommands.RegisterComponent(new global::LSS.GUI.MainWindow.MainWindow());

        McpServer.Instance().Start();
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
}
