using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;
using static LSS4.Tests.LSS.LoopbackPorts;

namespace LSS4.Tests.LSS;

// MCP job: with a token set in the context, the started McpServer refuses /actions without
// "Authorization: Bearer <token>" and answers it with the token.
[Collection("McpServer")]
public class LooseMRMcpTokenTests
{
    [Fact]
    public async Task ActionsWithoutTheBearerTokenAreRefused()
    {
        ApplicationHost.GetInstance().StartSubsystems();
        var context = ApplicationHost.GetInstance().Context;
        int port = EnableMcpOnAFreePort(context);
        context.McpToken = "secret";

        McpServer.Instance().Start();
        try
        {
            using var client = new HttpClient();
            var refused = await client.GetAsync($"http://127.0.0.1:{port}/actions");
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
            Assert.Contains("UNAUTHORIZED", await refused.Content.ReadAsStringAsync());

            var request = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{port}/actions");
            request.Headers.Add("Authorization", "Bearer secret");
            var answered = await client.SendAsync(request);
            Assert.Equal(HttpStatusCode.OK, answered.StatusCode);
        }
        finally
        {
            McpServer.Instance().Stop2();
            context.McpToken = "";
        }
    }
}
