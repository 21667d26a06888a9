/// <summary>
/// Adds a marker at a stored time to the timeline found from a stored selection, as an undoable
/// edit. Execute looks the timeline up and adds the marker at _time. InvExecute looks it up again
/// and removes the marker at the last index of its marker list. ExecuteCore then redraws the old
/// main window's timeline and previews, when that window is open. It also sets the new main
/// window's preview time to the player's current play time. Copy and Clone carry both fields, and
/// Clear resets the time to -1.
/// </summary>
public sealed class AddTimelineMarkerCommand : CommandBase2
{
  private ShowSelection _timelineGuid = ShowSelection.Empty;
  private long _time = -1;

  public AddTimelineMarkerCommand() { }
  public AddTimelineMarkerCommand(ShowSelection timelineGuid, long time)
  {
    _timelineGuid = timelineGuid;
    _time = time;
  }
  public override string TypeName { get { return "AddTimelineMarker"; } }
  public override ActionKind ActionType { get { return ActionKind.Edit; } }

  public string Description => description5;
  public override string GenerateDescription(MainViewModel parameters)
  {
    return "Add marker";
  }

  public override void Copy(CommandBase2 other)
  {
    var action = (AddTimelineMarkerCommand)other;
    _timelineGuid = action._timelineGuid;
    _time = action._time;
  }
  public override CommandBase2 Clone()
  {
    AddTimelineMarkerCommand clone = new AddTimelineMarkerCommand();
    clone.Copy(this);
    return clone;
  }

  public override void Clear()
  {
    _timelineGuid.Clear();
    _time = -1;
  }

  public override void Execute(MainViewModel parameters)
  {
    Timeline timeline = Timeline.FindTimeline(_timelineGuid);
    timeline.AddMarker(_time);
  }
  public override void InvExecute(MainViewModel parameters)
  {
    Timeline timeline = Timeline.FindTimeline(_timelineGuid);
    timeline.RemoveMarkerByIndex(timeline.GetMarkers().Count - 1);
  }
  public override void ExecuteCore(MainViewModel parameters)
  {
    LSS.GUI.MainWindow.MainWindow mainWindow = parameters.MainOpenedWindow;
    if (mainWindow != null)
    {
      mainWindow.RedrawTimeline();
      mainWindow.RedrawPreviews();
    }
    var mainView = parameters.NewMainWindow;
    if (mainView != null)
      mainView.MainWindowModel.PreviewTime = parameters.RenderingContext.GetPlayer().GetPlayTime();
  }
}
