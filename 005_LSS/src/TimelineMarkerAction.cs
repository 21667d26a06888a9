/*
 * Adds a marker at a stored position to the timeline that owns a show selection. Undo removes that
 * timeline's last marker, and ExecuteCore then redraws the old and new main windows.
 */
global using AddTimelineMarkerCommand = TimelineMarkerAction;
public sealed class TimelineMarkerAction : IEditCommand
{
    private ShowSelection selection = ShowSelection.Empty;
    /// <summary>
    /// -1 marks a position that has not been set; Clear returns the field to it.
    /// </summary>
    private long position = -1L;

    public TimelineMarkerAction()
    {
    }

    public TimelineMarkerAction(ShowSelection _selection, long _pos)
    {
        selection = _selection;
        position = _pos;
    }

    public override string TypeName
    {
        get
        {
            return "AddTimelineMarker";
        }
    }

    public override ActionKind ActionType => ActionKind.Edit;

    public string Description
    {
        get
        {
            return descriptionText;
        }
    }

    public override string GenerateDescription(ActionContext context)
    {
        return "Add marker";
    }

    /// <summary>
    /// Overwrites both fields without calling Clear, and assigns the selection directly rather than
    /// cloning it.
    /// </summary>
    public override void Copy(IEditCommand _othr)
    {
        TimelineMarkerAction other = (TimelineMarkerAction)_othr;
        selection = other.selection;
        position = other.position;
    }

    public override IEditCommand Clone()
    {
        TimelineMarkerAction copy = new TimelineMarkerAction();
        copy.Copy(this);

        return copy;
    }

    public override void Clear()
    {
        selection.Reset();
        position = -1L;
    }

    public override void Execute(ActionContext namespace_Rendering_Context)
    {
        Timeline timeline = Timeline.GetTimelineOf(selection);

        timeline.AddMarker(position);
    }

    /// <summary>
    /// Removes the marker at the highest index, Count - 1, rather than searching for the stored
    /// position.
    /// </summary>
    public override void InvExecute(ActionContext namespace_Rendering_Context)
    {
        Timeline timeline = Timeline.GetTimelineOf(selection);
        timeline.RemoveMarker(timeline.GetMarkers().Count - 1);
    }

    public override void ExecuteCore(ActionContext namespace_Rendering_Context)
    {
        LSS.GUI.MainWindow.MainWindow mainWindow = namespace_Rendering_Context.MainOpenedWindow;
        mainWindow?.RedrawTimeline();
        mainWindow?.RedrawPreviews();
        // The new main window gets its preview time set to the current playback position. The old
        // window's redraw calls are skipped when that window is null.
        LSS.GUI.NewDesign.MainWindow.MainView newMainWindow = namespace_Rendering_Context.NewMainWindow;
        if (newMainWindow != null)
        {
            newMainWindow.MainWindowModel.PreviewTime = namespace_Rendering_Context.RenderingContext.GetPlayback().GetTimePosition();
        }
    }
}
