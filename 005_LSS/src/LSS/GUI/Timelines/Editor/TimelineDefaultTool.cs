/*
 * A timeline tool that adds nothing to its base initialization and deinitialization.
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
