using System;
using System.Collections.Generic;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;

/// <summary>
/// Action to change the timeline properties (duration or start time).
/// </summary>
public sealed class AdjustDurationCommand : IEditCommand
{
	/// <summary>
	/// Flag: whether to change individual timings also.
	/// </summary>
	bool fTimingsToo;
	/// <summary>
	/// A link to the timeline being edited.
	/// </summary>
	ShowSelection fTimelineLink = ShowSelection.Empty;
	/// <summary>
	/// New timeline start time; -1 if should not be set.
	/// </summary>
	long fNewTime = -1;
	/// <summary>
	/// New timeline duration; -1 if should not be set.
	/// </summary>
	long fNewDuration = -1;

	/// <summary>
	/// Old timeline start time; -1 if should not be set.
	/// </summary>
	long fOldTime = -1;
	/// <summary>
	/// Old timeline duration; -1 if should not be set.
	/// </summary>
	long fOldDuration = -1;

	/// <summary>
	/// Old entry timings: item id according to <see cref="Timeline.TryGetClipIndex"/>, mapped to the entry timings.
	/// </summary>
	Dictionary<int, long> fOldEntryTimings = new Dictionary<int, long>();
	/// <summary>
	/// Old entry durations: item id according to <see cref="Timeline.TryGetClipIndex"/>, mapped to the entry durations.
	/// </summary>
	Dictionary<int, long> fOldEntryDurations = new Dictionary<int, long>();

	/// <summary>
	/// Create the action instance (for loading from XML, for example).
	/// </summary>
	public AdjustDurationCommand()
	{
	}

	/// <summary>
	/// Create setting timeline duration action.
	/// </summary>
	/// <param name="pTimelineLink">The timeline link.</param>
	/// <param name="newTimelineDuration">New timeline duration.</param>
	public AdjustDurationCommand( ShowSelection pTimelineLink, long newTimelineDuration)
	{
		// This form rescales every clip in proportion to the new duration; the start time stays -1
		// and is left alone.
		fTimingsToo = true;
		fTimelineLink = pTimelineLink;
		fNewDuration = newTimelineDuration;
	}

	/// <summary>
	/// Create setting timing action.
	/// </summary>
	/// <param name="pTimelineLink">The timeline link.</param>
	/// <param name="pNewTime">New time.</param>
	/// <param name="pNewDuration">New duration.</param>
	public AdjustDurationCommand( ShowSelection pTimelineLink, long pNewTime, long pNewDuration)
	{
		// This form never rescales clips; either value may be -1 to leave that end of the range
		// unchanged.
		fTimelineLink = pTimelineLink;
		fNewTime = pNewTime;
		fNewDuration = pNewDuration;
	}

	/// <summary>
	/// Get type name.
	/// </summary>
	public override string TypeName { get { return "SetTimelineDuration"; } }

	/// <summary>
	/// Get action type.
	/// </summary>
	public override ActionKind ActionType { get { return ActionKind.Edit; } }

	/// <summary>
	/// Generate action description.
	/// </summary>
	/// <param name="context">The undo/redo context.</param>
	/// <returns>Description.</returns>
	public override string GenerateDescription( ActionContext context)
	{
		return fNewTime != -1 ? "Set timeline time {newTime} ms" : "Set timeline duration {newDuration} ms";
	}

	/// <summary>
	/// Clear all data.
	/// </summary>
	public override void Clear()
	{
		fTimelineLink.Reset();
		fTimingsToo = false;
		fNewTime = -1;
		fOldDuration = -1;
		fNewDuration = -1;
		fOldTime = -1;

		fOldEntryTimings.Clear();
		fOldEntryDurations.Clear();
	}

	/// <summary>
	/// Copy from another action.
	/// </summary>
	/// <param name="pAction">The action to copy from.</param>
	public override void Copy( IEditCommand pAction)
	{
		AdjustDurationCommand otherTyped = (AdjustDurationCommand)pAction;

		// The old entry maps are appended to, not replaced, so the target should be new or
		// cleared; a duplicate item id makes Dictionary.Add throw.
		fTimelineLink = otherTyped.fTimelineLink;
		fTimingsToo = otherTyped.fTimingsToo;
		fNewTime = otherTyped.fNewTime;
		fOldDuration = otherTyped.fOldDuration;
		fNewDuration = otherTyped.fNewDuration;
		fOldTime = otherTyped.fOldTime;

		foreach ( int itemId in otherTyped.fOldEntryTimings.Keys)
			fOldEntryTimings.Add( itemId, otherTyped.fOldEntryTimings[itemId]);
		foreach ( int itemId in otherTyped.fOldEntryDurations.Keys)
			fOldEntryDurations.Add( itemId, otherTyped.fOldEntryDurations[itemId]);
	}

	/// <summary>
	/// Create a copy of this object.
	/// </summary>
	/// <returns></returns>
	public override IEditCommand Clone()
	{
		AdjustDurationCommand result = new AdjustDurationCommand();
		result.Copy( this);
		return result;
	}

	/// <summary>
	/// Execute the action.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void Execute( ActionContext context)
	{
		Timeline timeline = Timeline.GetTimelineOf( fTimelineLink);
		double durationFactor;

		if ( fTimingsToo)
		{
			// Needs the old duration recorded by RememberOrigValue. For example, 10000 to 15000 ms
			// gives 1.5, so a clip at 2000 ms lasting 1000 ms moves to 3000 ms and lasts 1500 ms.
			durationFactor = (double)fNewDuration / fOldDuration;
			foreach ( EventTrack branch in timeline.GetTracks())
				foreach ( TimelineEvent item in branch.GetEvents())
				{
					int eid;
					Timeline.TryGetClipIndex( out eid, item);
					// Old values come from the snapshot, not from the clip, so running again after
					// an undo gives the same result instead of scaling twice. Every clip must be
					// in the snapshot.
					long oldTime = fOldEntryTimings[eid];
					long oldDuration = fOldEntryDurations[eid];
					long newTime = (long)(oldTime * durationFactor);
					// Duration is the scaled end minus the scaled start, computed in double and
					// truncated once.
					long newDuration = (long)((oldTime + oldDuration) * durationFactor - oldTime * durationFactor);
					item.Time = newTime;
					item.Duration = newDuration;
				}
		}

		if ( fNewTime != -1)
		{
			long theTime = fNewTime;
			// The new start is the range start only while rendering and stopping the player. The
			// range start then goes back to 0, and the value remains only as the state time.
			timeline.SetRangeStart( theTime);
			context.RenderingMachine.Context.MachineState.DoSomeRender( timeline);
			context.RenderingMachine.Context.MachineState.PlayerStop( theTime);
			timeline.SetRangeStart( 0);
			timeline.GetState().Time = theTime;
		}

		if ( fNewDuration != -1)
		{
			long theDuration = fNewDuration;
			// The range end keeps the new duration. The range start is reset to 0 and the cursor
			// placed at the end.
			timeline.SetRangeEnd( theDuration);
			context.RenderingMachine.Context.MachineState.DoSomeRender( timeline);
			context.RenderingMachine.Context.MachineState.PlayerStop( theDuration);
			timeline.SetRangeStart( 0);
			timeline.GetState().Time = theDuration;
		}

	}

	/// <summary>
	/// Execute the reverse action.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void InvExecute( ActionContext context)
	{
		Timeline timeline = Timeline.GetTimelineOf( fTimelineLink);

		// Undo restores the exact recorded values rather than dividing by the factor, so
		// truncation never builds up.
		if ( fTimingsToo)
			foreach ( EventTrack branch in timeline.GetTracks())
				foreach ( TimelineEvent item in branch.GetEvents())
				{
					int eid = -1;
					Timeline.TryGetClipIndex( out eid, item);
					long oldTime = fOldEntryTimings[eid];
					long oldDuration = fOldEntryDurations[eid];
					item.Time = oldTime;
					item.Duration = oldDuration;
				}

		// -1 means this command did not change the start, so nothing was recorded.
		if ( fOldTime != -1)
		{
			timeline.SetRangeStart( fOldTime);
			context.RenderingMachine.Context.MachineState.DoSomeRender( timeline);
			context.RenderingMachine.Context.MachineState.PlayerStop(fOldTime);
			timeline.SetRangeStart( 0);
			timeline.GetState().Time = fOldTime;
		}

		if ( fOldDuration != -1)
		{
			timeline.SetRangeEnd( fOldDuration);
			context.RenderingMachine.Context.MachineState.DoSomeRender( timeline);
			context.RenderingMachine.Context.MachineState.PlayerStop( fOldDuration);
			timeline.SetRangeStart(0);
			timeline.GetState().Time = fOldDuration;
		}
	}

	/// <summary>
	/// Update the GUI at the end of the execution.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void ExecuteCore( ActionContext context)
	{
		MainWindow? mw = context.MainOpenedWindow;
		MainView nmv;

		if ( mw != null)
		{
			Timeline t = mw.ShowsUC.SelectedShow.Timeline;
			TimelineUC? tuc = context.GetMainTimelineControl( t);
			if ( tuc != null)
			{
				// The player time here is the one set by PlayerStop in Execute or InvExecute.
				mw.MainWindowModel.PreviewTime = context.RenderingContext.MachineState.GetPlayerTime();
				tuc.StopPlayer();
				tuc.UpdateButtons();
				tuc.UpdatePlayerControls();
				tuc.Redraw();
			}
			mw.RedrawPreviews();
		}

		nmv = context.NewMainWindow;
		if ( nmv != null)
			nmv.MainWindowModel.PreviewTime = context.RenderingContext.MachineState.GetPlayerTime();
	}

	/// <summary>
	/// Remember original value before execution.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void RememberOrigValue( ActionContext context)
	{
		// The snapshot is taken only once, so a redo keeps the first originals. Without timing
		// changes the maps stay empty, and the old start and duration are read again on every
		// call.
		if ( fOldEntryTimings.Count > 0 || fOldEntryDurations.Count > 0)
			return;

		Timeline t = Timeline.GetTimelineOf( fTimelineLink);

		if ( fNewTime != -1)
			fOldTime = t.GetRangeStart();
		if ( fNewDuration != -1)
			fOldDuration = t.GetRangeEnd();
		if ( fTimingsToo)
			foreach ( EventTrack branch in t.GetTracks())
				foreach ( TimelineEvent entry in branch.GetEvents())
				{
					// The clip index is the key. It must resolve to the same clip on execute and
					// undo.
					Timeline.TryGetClipIndex( out int eid, entry);
					fOldEntryTimings.Add( eid, entry.Time);
					fOldEntryDurations.Add( eid, entry.Duration);
				}
	}

	/// <summary>
	/// Copy original property value from the other action.
	/// </summary>
	/// <param name="pAction">Action to copy property from.</param>
	/// <returns></returns>
	public override bool CopyOrigValue( IEditCommand pAction)
	{
		if ( !CompareProperty( pAction))
			return false;

		AdjustDurationCommand otherTyped = (AdjustDurationCommand)pAction;

		// Rebuilt from the other command's values for the current clips, so the merged command
		// keeps the earlier originals. A clip missing from that map throws.
		if ( fTimingsToo)
		{
			fOldEntryTimings.Clear();
			fOldEntryDurations.Clear();
			Timeline t = Timeline.GetTimelineOf( fTimelineLink);
			foreach ( EventTrack branch in t.GetTracks())
				foreach ( TimelineEvent entry in branch.GetEvents())
				{
					Timeline.TryGetClipIndex( out int eid, entry);
					fOldEntryTimings.Add( eid, otherTyped.fOldEntryTimings[eid]);
					fOldEntryDurations.Add( eid, otherTyped.fOldEntryDurations[eid]);
				}
		}
		fOldTime = otherTyped.fOldTime;
		fOldDuration = otherTyped.fOldDuration;

		return true;

	}

	/// <summary>
	/// Compare "self" property with other action's property (to understand whether can be replaced).
	/// </summary>
	/// <param name="pAction">Consequent action.</param>
	/// <returns><b>true</b> is can be replaced.</returns>
	public override bool CompareProperty( IEditCommand pAction)
	{
		if ( pAction.GetType() != GetType())
			return false;

		AdjustDurationCommand otherTyped = (AdjustDurationCommand)pAction;
		// Only the timeline link is compared; whether the start or the duration changes plays no
		// part in merging.
		return otherTyped.fTimelineLink == this.fTimelineLink;
	}
}
