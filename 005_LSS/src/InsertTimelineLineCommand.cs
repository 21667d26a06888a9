/*
 * Undoable edit command that inserts a track into a timeline at a stored index and undoes this by
 * removing the track at that same index. The target is kept as a ShowSelection and resolved to its
 * Timeline again on every Execute and InvExecute call. The two calls cancel out only when both see
 * the same timeline and index. Clone and Copy duplicate the selection and index, and RefreshViews
 * updates whichever main windows are open.
 */
using LSS.GUI.NewDesign.MainWindow;

public sealed class InsertTimelineLineCommand : IEditCommand
{
    ShowSelection timeline = ShowSelection.Empty;
    int iIndex = -1;

    public InsertTimelineLineCommand() { }

    public InsertTimelineLineCommand(ShowSelection tl, int index)
    {
        timeline = tl;
        iIndex = index;
    }

    #region Implementation of IEditCommand

    public override string TypeName { get { return "InsertTImelineLine"; } }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    public string Description
    {
        get
        {
            return description;
        }
    }

    public override string GenerateDescription(ActionContext data)
    {
        return "Add new line";
    }

    public override void Copy(IEditCommand stACommand)
    {
        // The cast throws InvalidCastException when the source is a different command type.
        InsertTimelineLineCommand itlCommand = (InsertTimelineLineCommand)stACommand;
        timeline = itlCommand.timeline;
        iIndex = itlCommand.iIndex;
    }

    public override IEditCommand Clone()
    {
        InsertTimelineLineCommand itlCommand = new InsertTimelineLineCommand();

        itlCommand.Copy(this);

        return itlCommand;
    }

    public override void Clear()
    {
        timeline.Reset();
        iIndex = -1;
    }

    public override void Execute(ActionContext data)
    {
        Timeline tl = Timeline.GetTimelineOf(timeline);
        tl.InsertTrack(iIndex);
    }

    public override void InvExecute(ActionContext data)
    {
        Timeline tl = Timeline.GetTimelineOf(timeline);
        tl.RemoveTrack(iIndex);
    }

    public override void RefreshViews(ActionContext data)
    {
        LSS.GUI.MainWindow.MainWindow wnd = data.MainOpenedWindow;
        if (wnd != null)
        {
            wnd.RedrawTimeline();
            wnd.RedrawPreviews();
        }
        MainView nwnd = data.NewMainWindow;
        if (nwnd != null)
        {
            // The new window is refreshed by moving its preview to the frame queue's current tick
            // position rather than by explicit redraw calls.
            nwnd.MainWindowModel.PreviewTime = data.RenderingContext.GetFrameQueue().GetCurPosInTicks();
        }
    }

    #endregion
}
