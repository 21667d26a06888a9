using System.Net;
using System.Net.Sockets;

namespace LSS4.Tests.LSS;

// The ports on this machine (127.0.0.1) that the tests' servers and fake controllers listen on.
internal static class LoopbackPorts
{
    // MCP enabled on a loopback port that was free a moment ago, as --mcp and --mcp-port set them
    // on the context; the port is returned.
    internal static int EnableMcpOnAFreePort(MainViewModel context)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        context.McpEnabled = true;
        context.McpPort = port;
        return port;
    }

    // A fake controller's listener on a free loopback port, started: the program's per-address
    // port table points the devices at 127.0.0.1 there instead of the LEC3 port.
    internal static TcpListener StartControllerListener()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        EthernetDevice.ConnectionCounts["127.0.0.1"] = ((IPEndPoint)listener.LocalEndpoint).Port;
        return listener;
    }
}
