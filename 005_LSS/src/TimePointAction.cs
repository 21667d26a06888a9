/*
 * Immutable render state holding one long time value, aliased project-wide as TimeStamp.
 */
global using TimeStamp = TimePointAction;
using FenbeRa.SystemUtils;

public sealed class TimePointAction : RenderState
{
    readonly long time;

    public TimePointAction()
    {
        time = 0;
    }

    public TimePointAction(long time)
    {
        this.time = time;
    }

    public long Time => time;
}
