/*
 * Undoable edit that inserts a line into one effect timeline: the timeline is found from a stored
 * selection state, Execute adds a line at the stored index, InvExecute removes the line at that
 * same index, and ExecuteCore refreshes whichever main windows are open. The alias lets other code
 * name the action InsertTimelineLineCommand.
 */
global using InsertTimelineLineCommand = InsertTimelineLineAction;
using ReactiveUI;

public sealed class InsertTimelineLineAction: CommandBase2
{
    /// <summary>
    /// A fresh or cleared action holds ShowSelection.Empty and the index -1.
    /// </summary>
    private ShowSelection _oldTimelineNodeState = ShowSelection.Empty;
    private int _oldSelectedEffectLineIndex = -1;

    public InsertTimelineLineAction()
    {
    }

    public InsertTimelineLineAction(ShowSelection pytl, int selectedEffectLineIndex)
    {
        _oldTimelineNodeState = pytl;
        _oldSelectedEffectLineIndex = selectedEffectLineIndex;
    }

    public override string TypeName => "InsertTImelineLine";
    public override ActionKind ActionType => ActionKind.Edit;
    public string Description => description5;

    public override string GenerateDescription(MainViewModel executionContext)
    {
        return "Add new line";
    }

    public override void Copy(CommandBase2 from)
    {
        // Throws InvalidCastException when from is a different command type.
        var val = (InsertTimelineLineAction)from;
        _oldTimelineNodeState = val._oldTimelineNodeState;
        _oldSelectedEffectLineIndex = val._oldSelectedEffectLineIndex;
    }

    public override CommandBase2 Clone()
    {
        // Clone reuses Copy, so any field that Copy carries over is cloned too.
        InsertTimelineLineAction val = new ();
        val.Copy(this);

        return val;
    }

    public override void Clear()
    {
        _oldTimelineNodeState.Clear();
        _oldSelectedEffectLineIndex = -1;
    }

    public override void Execute(MainViewModel executionContext)
    {
        // The timeline is looked up from the stored state on every run rather than held, so undo
        // and redo act on whatever view model that state resolves to at that time.
        var timeline = Timeline.GetWebEffectTimelineViewModelByState (_oldTimelineNodeState);
        timeline.AddNewLine(_oldSelectedEffectLineIndex);
    }

    public override void InvExecute(MainViewModel executionContext)
    {
        var timeline = Timeline.GetWebEffectTimelineViewModelByState (_oldTimelineNodeState);
        timeline.RemoveLine(_oldSelectedEffectLineIndex);
    }

    /// <summary>
    /// Update the UI after execution and inverse execution
    /// </summary>
    public override void ExecuteCore(MainViewModel executionContext)
    {
        // update classic main window
        LSS.GUI.MainWindow.MainWindow mw = executionContext.MainOpenedWindow;

        mw?.RedrawTimeline();
        mw?.RedrawPreviews();

        // update new design main window
        var mainView = executionContext.NewMainWindow;

        if (mainView != null)
            mainView.MainWindowModel.PreviewTime = executionContext.RenderingContext.GetTimer().GetCurrentSceneTime();
    }
}
