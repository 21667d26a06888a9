/// <summary>
/// Control command that stops playback of the selected show and moves the active timeline's range
/// start to the elapsed play time (current time minus start time), then pauses the player. For
/// example, with a current time of 12000 and a start of 10000, the range start becomes 2000.
/// RefreshPreviewViews pushes the same elapsed time into whichever main window models exist and
/// redraws the timeline control. The command holds no state, so Clear and Copy do nothing, and
/// CompareProperty treats any two instances of the same runtime type as equal. Clone returns a
/// StopShowAction built with (0L, true) and then runs Copy on it.
/// </summary>
public sealed class StopShowAction2 : IEditCommand
{
	public override string TypeName
	{
		get { return "PauseSelectedShow"; }
	}

	public override ActionKind ActionType
	{
		get { return ActionKind.Control; }
	}

	public override string GenerateDescription(ActionContext context)
	{
		return "Stop show";
	}

	public override bool CompareProperty(IEditCommand other)
	{
		return other.GetType() == GetType();
	}

	public override void Clear()
	{
	}

	public override void Copy(IEditCommand other)
	{
		Clear();
	}

	public override IEditCommand Clone()
	{
		StopShowAction copy = new StopShowAction(0L, true);
		copy.Copy(this);
		return copy;
	}

	public override void Execute(ActionContext context)
	{
		Show selected = context.SelectedShow;
		if (selected == null)
		{
			return;
		}
		context.RenderingContext.GetPlaybackEngine().StopPlayback();
		Timeline timeline = context.RenderingContext.GetPlaybackEngine().GetActiveTimeline();
		if (timeline == null)
		{
			return;
		}
		timeline.SetRangeStart(context.RenderingContext.GetPlaybackEngine().GetCurrentTime() - context.RenderingContext.GetPlaybackEngine().GetStartTime());
		context.RenderingContext.GetPlaybackEngine().SetActiveTimeline(timeline);
		context.Player.Pause();
	}

	public override void RefreshPreviewViews(ActionContext context)
	{
		Timeline timeline = context.RenderingContext.GetPlaybackEngine().GetActiveTimeline();
		if (timeline == null)
		{
			return;
		}
		LSS.GUI.MainWindow.MainWindow mainWindow = context.MainWindow;
		if (mainWindow != null)
		{
			mainWindow.MainWindowModel.PreviewTime = context.RenderingContext.GetPlaybackEngine().GetCurrentTime() - context.RenderingContext.GetPlaybackEngine().GetStartTime();
		}
		LSS.GUI.NewDesign.MainWindow.MainView mainView = context.NewMainWindow;
		if (mainView != null)
		{
			mainView.MainWindowModel.PreviewTime = context.RenderingContext.GetPlaybackEngine().GetCurrentTime() - context.RenderingContext.GetPlaybackEngine().GetStartTime();
		}
		LSS.GUI.MainWindow.TimelineUC timelineControl = context.FindTimelineControl(timeline);
		if (timelineControl != null)
		{
			timelineControl.Redraw();
			timelineControl.UpdateButtons();
			timelineControl.UpdatePlayerControls();
		}
	}
}
