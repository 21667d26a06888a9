/*
 * Undoable command that removes one marker from a timeline, also reachable under the
 * RemoveMarkerAction alias. The timeline is found from a ShowSelection and the marker by index;
 * Execute remembers the removed marker's time so InvExecute can set it back at the same index.
 * After either direction the old timeline control and main window previews are redrawn when
 * present, and the new-design view's preview time is set to the playback position.
 */
global using RemoveMarkerAction = SelectEffectCommand;
using Avalonia.Controls;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Timeline2;

public sealed class SelectEffectCommand : IEditCommand
{
    private ShowSelection timelineType = ShowSelection.Empty;

    private int markerIndex = -1;

    /// <summary>
    /// Filled by Execute from the marker list before removal; -1 until then.
    /// </summary>
    private long markerTime = -1;

    public SelectEffectCommand()
    {
    }

    public SelectEffectCommand(ShowSelection timelineType, int markerIndex)
    {
        this.timelineType = timelineType;
        this.markerIndex = markerIndex;
    }

    public override string TypeName => "InsertScene";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext ctx)
    {
        return $"Remove marker at {markerIndex}";
    }

    public override void Clear()
    {
        timelineType.Reset();
        markerIndex = -1;
        markerTime = -1;
    }

    /// <summary>
    /// Copy does not call Clear first, since all three fields are overwritten.
    /// </summary>
    public override void Copy(IEditCommand other)
    {
        SelectEffectCommand cp = (SelectEffectCommand)other;
        timelineType = cp.timelineType;
        markerIndex = cp.markerIndex;
        markerTime = cp.markerTime;
    }

    public override IEditCommand Clone()
    {
        SelectEffectCommand result = new SelectEffectCommand();
        result.Copy(this);
        return result;
    }

    public override void Execute(ActionContext ctx)
    {
        Timeline tmln = Timeline.GetTimelineOf(timelineType);
        // Read before RemoveMarker so the time is still available at markerIndex.
        markerTime = tmln.GetMarkers()[markerIndex];
        tmln.RemoveMarker(markerIndex);
        TimelineUC tmlnUC = ctx.GetMainTimelineControl(tmln);
        if (tmlnUC != null)
            tmlnUC.Redraw();
        MainWindow mw = ctx.MainOpenedWindow;
        if (mw != null)
            mw.RedrawPreviews();
        MainView newMainWindow = ctx.NewMainWindow;
        if (newMainWindow != null)
        {
            newMainWindow.MainWindowModel.PreviewTime = ctx.RenderingContext.GetPlayback().GetPosition();
        }
    }

    public override void InvExecute(ActionContext ctx)
    {
        Timeline tmln = Timeline.GetTimelineOf(timelineType);
        tmln.SetMarker(markerIndex, markerTime);
        TimelineUC tmlnUC = ctx.GetMainTimelineControl(tmln);
        if (tmlnUC != null)
            tmlnUC.Redraw();
        MainWindow mw = ctx.MainOpenedWindow;
        if (mw != null)
            mw.RedrawPreviews();
        MainView newMainWindow = ctx.NewMainWindow;
        if (newMainWindow != null)
        {
            newMainWindow.MainWindowModel.PreviewTime = ctx.RenderingContext.GetPlayback().GetPosition();
        }
    }
}
