/*
 * Default timeline tool that adds no behaviour and passes Init and Deinit through to TimelineTool.
 */
namespace LSS.GUI.Timelines.Editor;

public class TimelineDefaultTool : TimelineTool
{
    protected override void Init()
    {
        base.Init();
    }

    protected override void Deinit()
    {
        base.Deinit();
    }
}
