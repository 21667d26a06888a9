/// <summary>
/// Undoable edit that removes the track at a stored index from the timeline found for a stored
/// selection, and on undo inserts a track at that same index. ExecuteCore then redraws the timeline
/// and previews in the older main window and sets the newer main window's preview time to the
/// player's current position. Either window may be absent.
/// </summary>
public sealed class DeleteTimelineLineAction : IEditCommand
{
    private ShowSelection _selection = ShowSelection.Empty;

    private int _lineIndex = -1;

    public DeleteTimelineLineAction()
    {
    }

    public DeleteTimelineLineAction(ShowSelection selection, int lineIndex)
    {
        _selection = selection;
        _lineIndex = lineIndex;
    }

    public override string TypeName => "DeleteTimelineLine";

    public override ActionKind ActionType => ActionKind.Edit;

    public string Description => description;

    public override string GenerateDescription(ActionContext program)
    {
        return "Delete line";
    }

    public override void Copy(IEditCommand ca)
    {
        // A hard cast, so passing any other command type throws InvalidCastException.
        var other = (DeleteTimelineLineAction)ca;
        _selection = other._selection;
        _lineIndex = other._lineIndex;
    }

    public override IEditCommand Clone()
    {
        var ca = new DeleteTimelineLineAction();
        ca.Copy(this);
        return ca;
    }

    public override void Clear()
    {
        _selection.Reset();
        // -1 marks that no line is set.
        _lineIndex = -1;
    }

    public override void Execute(ActionContext program)
    {
        // The timeline is looked up again on every call, so Execute and InvExecute act on
        // whichever timeline the selection maps to at that moment.
        var timeline = Timeline.GetTimelineOf(_selection);
        timeline.RemoveTrack(_lineIndex);
    }

    public override void InvExecute(ActionContext program)
    {
        var timeline = Timeline.GetTimelineOf(_selection);
        timeline.InsertTrack(_lineIndex);
    }

    public override void ExecuteCore(ActionContext program)
    {
        var mainWindow = program.MainOpenedWindow;
        if (mainWindow != null)
        {
            mainWindow.RedrawTimeline();
            mainWindow.RedrawPreviews();
        }

        // Handled separately from the older window above, so both windows are updated when both
        // exist.
        var newMainWindow = program.NewMainWindow;
        if (newMainWindow != null)
            newMainWindow.MainWindowModel.PreviewTime = program.RenderingContext.GetPlayer().GetPosition();
    }
}
