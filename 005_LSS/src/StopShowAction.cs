/*
 * Control command that stops the selected show at a given time. Execute stops the arrangement
 * movement debug state, rewinds its current test scene to _time and stops the player at that same
 * time. When global, it also records that time as the scene's stop time. ExecuteCore then puts the
 * resulting current time into the main windows' preview time and redraws the test scene's
 * timeline.
 */
using FenbeRa.Xml;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class StopShowAction : CommandBase2
{
    /// <summary>
    /// When true, Execute also stores the time as the scene's CurrentStopTime.
    /// </summary>
    private bool _global = true;
    private long _time = -1;

    /// <summary>
    /// Stops at time 0; both constructors overwrite the -1 field initializer.
    /// </summary>
    public StopShowAction(bool global = true)
    {
        _time = 0;
        _global = global;
    }

    public StopShowAction(long time, bool global = true)
    {
        _time = time;
        _global = global;
    }

    public override string TypeName => "StopSelectedShow"; // never localize this
    public override ActionKind ActionType => ActionKind.Control;

    public override string GenerateDescription(MainViewModel context)
    {
        return "Stop show";
    }

    /// <summary>
    /// Matches any StopShowAction, whatever its time or global flag.
    /// </summary>
    public override bool CompareProperty(CommandBase2 se)
    {
        return (se.GetType() == GetType());
    }

    public override void Clear()
    {
        _time = 0;
        _global = true;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();

        var castedOther = (StopShowAction) other;
        _time = castedOther._time;
        _global = castedOther._global;
    }

    public override CommandBase2 Clone()
    {
        // Copy overwrites these constructor arguments.
        var cmd = new StopShowAction(0, true);
        cmd.Copy(this);
        return cmd;
    }

    public override void Execute(MainViewModel context)
    {
        // Without a selected show nothing is stopped; without a current test scene, only the
        // movement debug state is stopped.
        var show = context.SelectedShow;
        if (show == null)
            return;

        context.RenderingContext.ArrangementMovementDebug.Stop();
        var rss = context.RenderingContext.ArrangementMovementDebug.CurrentTestScene;
        if (rss == null)
            return;

        context.RenderingContext.ArrangementMovementDebug.ResetMovementDebugRenderingState(rss);
        context.RenderingContext.ArrangementMovementDebug.CurrentTime = _time;

        rss.Clear(_time);

        context.Player.Stop(_time);

        if (_global)
            rss.RenderingSettings.CurrentStopTime = _time; // set stop time

    }

    /// <summary>
    /// Only updates the UI. It reads CurrentTime, which Execute set to _time, and does nothing when
    /// there is no current test scene.
    /// </summary>
    public override void ExecuteCore(MainViewModel context)
    {
        var he = context.RenderingContext.ArrangementMovementDebug.CurrentTestScene;
        if (he == null)
            return;

        // The old and the new main window each get the preview time when they exist.
        var mw = context.MainWindow;
        if (mw != null)
            mw.MainWindowModel.PreviewTime = context.RenderingContext.ArrangementMovementDebug.CurrentTime;

        var nmw = context.NewMainWindow;
        if (nmw != null)
            nmw.MainWindowModel.PreviewTime = context.RenderingContext.ArrangementMovementDebug.CurrentTime;

        var tuc = context.GetMainWindowTimeline(he);

        if (tuc != null)
        {
            tuc.Redraw();
            tuc.UpdateButtons();
            tuc.UpdatePlayerControls();
        }
    }
}
