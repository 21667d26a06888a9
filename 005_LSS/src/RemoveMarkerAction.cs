/*
 * Undoable command that removes one marker, chosen by timeline selection and index. Execute
 * records the marker's time before removing it, and InvExecute inserts that time back at the same
 * index. Both then redraw the timeline control and the previews where they are open, and resync
 * the new main window's preview time from the live rendering data.
 */
using LSS.ExceptionHandler;
using System.Linq;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;

// Remove marker : remove a marker from the timeline/markers.
// This remembers the marker removed and allows it to be inserted again at a later time.
public sealed class RemoveMarkerAction : CommandBase2
{

	// timeline where the marker has to be removed
	private ShowSelection FTimeLineType = ShowSelection.Empty;

	// marker index to be removed
	private int FMarkerIndex = -1;

	// marker time that was removed
	private long FMarketTime = -1;

	public RemoveMarkerAction()
	{
	}

	public RemoveMarkerAction(ShowSelection timelineType, int index)
	{
		this.FTimeLineType = timelineType;
		this.FMarkerIndex = index;
	}

	public override string TypeName
	{
		get
		{
			return "InsertScene";
		}
	}

	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Edit;
		}
	}

	public override string GenerateDescription(MainViewModel context)
	{
		return "Remove marker at " + FMarkerIndex;
	}

	/// <summary>
	/// Sets the index and time back to -1 and clears the timeline selection.
	/// </summary>
	public override void Clear()
	{
		FTimeLineType.Clear();
		FMarkerIndex = -1;
		FMarketTime = -1;
	}

	/// <summary>
	/// Copies all three fields, including the recorded time, so a clone taken after Execute can
	/// still undo.
	/// </summary>
	public override void Copy(CommandBase2 src)
	{
		RemoveMarkerAction impl = (RemoveMarkerAction)src;
		this.FTimeLineType = impl.FTimeLineType;
		this.FMarkerIndex = impl.FMarkerIndex;
		this.FMarketTime = impl.FMarketTime;
	}

	public override CommandBase2 Clone()
	{
		RemoveMarkerAction clone = new RemoveMarkerAction();
		clone.Copy(this);
		return clone;
	}

	public override void Execute(MainViewModel context)
	{
		Timeline timeline = Timeline.GetInstanceByType(FTimeLineType);

		// The time is read before RemoveMarker, since afterwards this index no longer points at
		// the removed marker.
		FMarketTime = timeline.GetMarkers()[FMarkerIndex];
		timeline.RemoveMarker(FMarkerIndex);

		// redraw...
		TimelineUC tlUC = context.GetMainWindowTimeline(timeline);
		if (tlUC != null)
		{
			tlUC.Redraw();
		}

		var window = context.MainOpenedWindow;
		if (window != null)
		{
			window.RedrawPreviews();
		}

		var mainView = context.NewMainWindow;
		if (mainView != null)
		{
			mainView.MainWindowModel.PreviewTime = context.RenderingContext.GetLiveData().GetTimeInMS();
		}
	}

	public override void InvExecute(MainViewModel context)
	{
		Timeline timeline = Timeline.GetInstanceByType(FTimeLineType);
		// Reuses the stored index and time, so the marker returns to its former position when the
		// list is as Execute left it.
		timeline.InsertMarker(FMarkerIndex, FMarketTime);

		// redraw...
		TimelineUC tlUC = context.GetMainWindowTimeline(timeline);
		if (tlUC != null)
		{
			tlUC.Redraw();
		}

		var window = context.MainOpenedWindow;
		if (window != null)
		{
			window.RedrawPreviews();
		}

		var mainView = context.NewMainWindow;
		if (mainView != null)
		{
			mainView.MainWindowModel.PreviewTime = context.RenderingContext.GetLiveData().GetTimeInMS();
		}
	}
}
