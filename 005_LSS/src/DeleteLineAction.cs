/*
 * An undoable edit command that deletes one line from the timeline found through a stored
 * selection. Execute deletes the line at lineIndex, and InvExecute inserts a line at that same
 * index. ExecuteCore redraws the timeline and previews of the older main window and sets the new
 * view's preview time to the player's seek position. Clone builds an empty command and fills it
 * through Copy.
 */
global using DeleteTimelineLineAction = DeleteLineAction;
public sealed class DeleteLineAction : CommandBase2
{
    private ShowSelection selection = ShowSelection.Empty;
    /// <summary>
    /// -1 marks no line, which is the state of the parameterless constructor and of Clear.
    /// </summary>
    private int lineIndex = -1;

    public DeleteLineAction()
    {
    }

    public DeleteLineAction(ShowSelection selection, int lineIndex)
    {
        this.selection = selection;
        this.lineIndex = lineIndex;
    }

    public override string TypeName
    {
        get { return "DeleteTimelineLine"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public string Description
    {
        get { return description5; }
    }

    public override string GenerateDescription(MainViewModel model)
    {
        return "Delete line";
    }

    public override void Copy(CommandBase2 source)
    {
        // The cast throws InvalidCastException when source is a different command type.
        DeleteLineAction other = (DeleteLineAction)source;
        selection = other.selection;
        lineIndex = other.lineIndex;
    }

    public override CommandBase2 Clone()
    {
        DeleteLineAction clone = new DeleteLineAction();
        clone.Copy(this);
        return clone;
    }

    public override void Clear()
    {
        selection.Clear();
        lineIndex = -1;
    }

    public override void Execute(MainViewModel model)
    {
        Timeline timeline = Timeline.FromSelection(selection);
        timeline.DeleteLine(lineIndex);
    }

    public override void InvExecute(MainViewModel model)
    {
        Timeline timeline = Timeline.FromSelection(selection);
        timeline.InsertLine(lineIndex);
    }

    public override void ExecuteCore(MainViewModel model)
    {
        LSS.GUI.MainWindow.MainWindow mainWindow = model.MainOpenedWindow;
        if (mainWindow != null)
        {
            mainWindow.RedrawTimeline();
            mainWindow.RedrawPreviews();
        }
        LSS.GUI.NewDesign.MainWindow.MainView mainView = model.NewMainWindow;
        if (mainView != null)
        {
            mainView.MainWindowModel.PreviewTime = model.RenderingContext.GetPlayer().GetSeekPosition();
        }
    }
}
