/*
 * Undoable edit that moves one track of the timeline that owns the stored selection. Execute moves
 * the track from fromIndex to toIndex and InvExecute moves it back. ExecuteCore then redraws the
 * old-design main window and updates the new view's preview time.
 */
#nullable disable

public sealed class MoveLineAction : IEditCommand
{
    private ShowSelection selection = ShowSelection.Empty;
    /// <summary>
    /// -1 marks an unset index, both after the parameterless constructor and after Clear.
    /// </summary>
    private int fromIndex = -1;
    private int toIndex = -1;

    public MoveLineAction()
    {
    }

    public MoveLineAction(ShowSelection selection, int fromIndex, int toIndex)
    {
        this.selection = selection;
        this.fromIndex = fromIndex;
        this.toIndex = toIndex;
    }

    public override string TypeName => "MoveTimelineLine";

    public override ActionKind ActionType => ActionKind.Edit;

    public string Description => this.ibf;

    public override string GenerateDescription(ActionContext context) => "Move line";

    public override void Copy(IEditCommand source)
    {
        // Throws InvalidCastException if source is not a MoveLineAction.
        MoveLineAction other = (MoveLineAction)source;
        this.selection = other.selection;
        this.fromIndex = other.fromIndex;
        this.toIndex = other.toIndex;
    }

    public override IEditCommand Clone()
    {
        MoveLineAction copy = new MoveLineAction();
        copy.Copy(this);
        return copy;
    }

    public override void Clear()
    {
        this.selection.Reset();
        this.fromIndex = -1;
        this.toIndex = -1;
    }

    public override void Execute(ActionContext context)
    {
        Timeline timeline = Timeline.GetTimelineOf(this.selection);
        timeline.MoveTrack(this.fromIndex, this.toIndex);
    }

    public override void InvExecute(ActionContext context)
    {
        Timeline timeline = Timeline.GetTimelineOf(this.selection);
        // Calls MoveTrack with the indices swapped; for fromIndex 2 and toIndex 5 this moves 5 to
        // 2.
        timeline.MoveTrack(this.toIndex, this.fromIndex);
    }

    public override void ExecuteCore(ActionContext context)
    {
        // Each window is checked on its own, so when both designs are open both are updated.
        LSS.GUI.MainWindow.MainWindow mainWindow = context.MainOpenedWindow;
        if (mainWindow != null)
        {
            mainWindow.RedrawTimeline();
            mainWindow.RedrawPreviews();
        }
        LSS.GUI.NewDesign.MainWindow.MainView mainView = context.NewMainWindow;
        if (mainView != null)
            mainView.MainWindowModel.PreviewTime = context.RenderingContext.dpj().klc();
    }
}
