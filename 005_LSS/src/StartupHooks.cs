/*
 * Starts the McpServer singleton when the list starts and stops it through Stop2. ApplyDelta
 * leaves the actions unchanged.
 */
using System.Collections.Generic;

public sealed class StartupHooks : ActionListBase
{
    public override void Start()
    {
        McpServer.Instance().Start();
    }

    public override void Stop()
    {
        McpServer.Instance().Stop2();
    }

    public override void ApplyDelta(ref List<CommandBase2> actions, long delta)
    {
    }
}
