using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static LSS4.Tests.LSS.LoopbackPorts;

namespace LSS4.Tests.LSS;

// Job 3 of the start: with MCP enabled (what --mcp and --mcp-port set on the context), the started
// subsystems' McpServer answers GET /state on this machine.
[Collection("ApplicationHost")]
public class StartMcpTests
{
    [Fact]
    public async Task TheStartedMcpServerAnswersTheStateOnThisMachine()
    {
        ApplicationHost.GetInstance().StartSubsystems();
        var context = ApplicationHost.GetInstance().Context;
        int port = EnableMcpOnAFreePort(context);

        McpServer.Instance().Start();
        try
        {
            using var client = new HttpClient();
            string state = await client.GetStringAsync($"http://127.0.0.1:{port}/state");
            Assert.Contains("\"status\":\"running\"", state);
            Assert.Contains("\"mcpEnabled\":true", state);
        }
        finally
        {
            McpServer.Instance().Stop2();
        }
    }
}
