/*
 * Records opening the time-graph editor for an effect as an undoable select command. The
 * constructor stores an undo handle for the effect's parent event. Execute and InvExecute both
 * resolve that handle back to the event and its timeline. Execute notes the player frame and opens
 * the graph in each main window that exists, legacy and new design. InvExecute closes the graph
 * there and puts the player back at the noted frame.
 */
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Timeline2;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class OpenTimeGraphAction : CommandBase2
{
	/// <summary>
	/// Player frame captured by Execute. InvExecute seeks the player and the timeline's play state
	/// back to it.
	/// </summary>
	long MovePointFrame = -1;

	/// <summary>
	/// Handle filled by Timeline.CreateUndoInfo. Both Execute and InvExecute pass it to
	/// Timeline.GetTimelineParent to reach the event again.
	/// </summary>
	ShowHandle OrigTimelineAction = ShowHandle.Empty;

	/// <summary>
	/// Parameterless constructor used by Clone, which then fills the handle through CopyFrom.
	/// </summary>
	OpenTimeGraphAction()
	{ }

	/// <summary>
	/// Only the parent event of aEffect is recorded. Execute reaches the effect again through that
	/// event's Effect property.
	/// </summary>
	public OpenTimeGraphAction(EffectBase aEffect)
	{
		TimelineEvent timelineParent = aEffect.ParentEvent;
		Timeline.CreateUndoInfo(out OrigTimelineAction, timelineParent);
	}

	public override string TypeName => "Open time graph";

	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Select;
		}
	}

	public override void Clear()
	{
		MovePointFrame = 0;
		OrigTimelineAction.ResetHandle();
	}

	/// <summary>
	/// Copies only the undo handle. MovePointFrame is set again by the next Execute.
	/// </summary>
	public void CopyFrom(CommandBase2 aObj)
	{
		Clear();
		OpenTimeGraphAction obj = (OpenTimeGraphAction)aObj;
		OrigTimelineAction = obj.OrigTimelineAction;
	}

	public override CommandBase2 Clone()
	{
		OpenTimeGraphAction effect = new OpenTimeGraphAction();
		effect.CopyFrom(this);
		return effect;
	}

	public override void Execute(MainViewModel aCmd)
	{
		TimelineEvent parent = Timeline.GetTimelineParent(OrigTimelineAction);
		Timeline timeline = parent.Timeline;
		// Taken before any window is touched, so undo returns to the frame the player was on when
		// the command ran.
		MovePointFrame = aCmd.RenderingContext.GetPlayer().GetPosFrame();
		LSS.GUI.MainWindow.MainWindow win = aCmd.MainOpenedWindow;
		// This block and the new-design block below both run when both windows are open, so each
		// window keeps its own graph in step.
		if (win != null)
		{
			TimelineUC timelineUC = aCmd.GetMainWindowTimeline(timeline);
			timelineUC.OpenGraphWindow(parent.Effect);
			TimelineGraphUC graphUC = timelineUC.GraphWindow;
			if (graphUC != null)
			{
				graphUC.UpdateControls();
				graphUC.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
			}
			timelineUC.Redraw();
			if (win.MainWindowModel.ActiveTimelineUC != null)
			{
				win.MainWindowModel.ActiveTimelineUC.Redraw();
			}
			win.MainWindowModel.PreviewTime = aCmd.RenderingContext.GetPlayer().GetPosFrame();
			win.RedrawPreviews();
		}
		MainView mainView = aCmd.NewMainWindow;
		if (mainView != null)
		{
			TimelineUC2 timelineUC2 = aCmd.GetNewDesignTimeline(timeline);
			timelineUC2.OpenGraphWindow(parent.Effect);
			TimelineGraphUC2 graphUC2 = timelineUC2.GraphWindow;
			if (graphUC2 != null)
			{
				graphUC2.UpdateControls();
				graphUC2.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
			}
			timelineUC2.Redraw();
			mainView.MainWindowModel.PreviewTime = aCmd.RenderingContext.GetPlayer().GetPosFrame();
		}
	}

	public override void InvExecute(MainViewModel aCmd)
	{
		TimelineEvent parent = Timeline.GetTimelineParent(OrigTimelineAction);
		Timeline timeline = parent.Timeline;
		LSS.GUI.MainWindow.MainWindow win = aCmd.MainOpenedWindow;
		if (win != null)
		{
			TimelineUC timelineUC = aCmd.GetMainWindowTimeline(timeline);
			timelineUC.CloseGraphWindow();
			// The seek comes after the timeline leaves the complex buffer and before
			// UpdatePlayerControls, so the controls show the restored frame.
			aCmd.RenderingContext.GetPlayer().RemoveTimelineFromComplexBuffer(timeline);
			aCmd.RenderingContext.GetPlayer().SetPosFrame(MovePointFrame);
			// The timeline's own current frame goes to 0, while its play state takes the saved
			// frame.
			timeline.SetCurrentFrame(0);
			timeline.GetPlayState().PosFrame = MovePointFrame;
			timelineUC.UpdatePlayerControls();
			timelineUC.Redraw();
			if (win.MainWindowModel.ActiveTimelineUC != null)
			{
				win.MainWindowModel.ActiveTimelineUC.Redraw();
			}
			win.MainWindowModel.PreviewTime = aCmd.RenderingContext.GetPlayer().GetPosFrame();
			win.RedrawPreviews();
		}
		MainView mainView = aCmd.NewMainWindow;
		if (mainView != null)
		{
			TimelineUC2 timelineUC2 = aCmd.GetNewDesignTimeline(timeline);
			timelineUC2.CloseGraphWindow();
			aCmd.RenderingContext.GetPlayer().RemoveTimelineFromComplexBuffer(timeline);
			aCmd.RenderingContext.GetPlayer().SetPosFrame(MovePointFrame);
			timeline.SetCurrentFrame(0);
			timeline.GetPlayState().PosFrame = MovePointFrame;
			timelineUC2.UpdatePlayerControls();
			timelineUC2.Redraw();
			mainView.MainWindowModel.PreviewTime = aCmd.RenderingContext.GetPlayer().GetPosFrame();
		}
	}
}
