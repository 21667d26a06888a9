/// <summary>
/// Where MessageBus looks for a remote action first: the default (None) prefers the editors'
/// handlers, the others the main program's. The MCP's execution mode sets it ("mouse" or
/// commands); the values are in plain order.
/// </summary>
public enum ActiveTarget
{
    None,
    Mouse,
    Commands,
}
