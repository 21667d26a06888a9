/// <summary>
/// Where MessageBus looks for a remote action first: the default (Commands) prefers the
/// command-mode handlers registered through RegisterUi, Mouse the main program's pointer-driven
/// ones. The MCP's execution mode sets it ("mouse" or commands, Commands by default).
/// </summary>
public enum ActiveTarget
{
    Commands,
    Mouse,
}
