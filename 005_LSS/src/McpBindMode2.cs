/// <summary>
/// Where the MCP server listens: this machine only, or the local network (MainViewModel's
/// McpBindAddress). The settings file saves it as "local"/"network"; the software settings combo
/// shows it in this order. The other names are the ones its callers use for the same two.
/// </summary>
public enum McpBindMode2
{
    Localhost,
    Network,

    BindToLocalhost = Localhost,
    BindToAll = Network,
    LAN = Network,
    LocalNetwork = Network,
}
