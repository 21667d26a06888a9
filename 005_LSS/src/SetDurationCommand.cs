global using SetIgDurationCommand = SetDurationCommand;
using System;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.Data.Scenes.VideoScenes;

/// <summary>
/// Action to change timings.
/// </summary>
public sealed class SetDurationCommand : IEditCommand
{
	/// <summary>
	/// The element index.
	/// </summary>
	int fElementIndex = -1;

	/// <summary>
	/// New duration, in milliseconds.
	/// </summary>
	long fNewDuration = -1;
	/// <summary>
	/// Original duration.
	/// </summary>
	long fOldDuration = -1;

	/// <summary>
	/// Create the action (for loading from XML, for example).
	/// </summary>
	public SetDurationCommand()
	{
	}

	/// <summary>
	/// Create setting duration action.
	/// </summary>
	/// <param name="elementIndex">Element index.</param>
	/// <param name="newDuration">New duration, in ms.</param>
	public SetDurationCommand( int elementIndex, long newDuration)
	{
		// The old duration stays -1 until RememberOrigValue runs.
		fElementIndex = elementIndex;
		fNewDuration = newDuration;
	}

	/// <summary>
	/// Get type name.
	/// </summary>
	public override string TypeName { get { return "SetIGDuration"; } }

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
		VideoScene vw = context.VideoSceneForEdit;
		_ = vw.Elements[ fElementIndex];
		return "Set duration: " + fNewDuration;
	}

	/// <summary>
	/// Clear all data.
	/// </summary>
	public override void Clear()
	{
		// Only the index is reset, because Copy overwrites both durations right after calling
		// this.
		fElementIndex = -1;
	}

	/// <summary>
	/// Copy from another action.
	/// </summary>
	/// <param name="pAction">The action to copy from.</param>
	public override void Copy( IEditCommand pAction)
	{
		Clear();
		SetDurationCommand otherTyped = (SetDurationCommand)pAction;
		fElementIndex = otherTyped.fElementIndex;
		fNewDuration = otherTyped.fNewDuration;
		fOldDuration = otherTyped.fOldDuration;
	}

	/// <summary>
	/// Create a copy of this object.
	/// </summary>
	/// <returns></returns>
	public override IEditCommand Clone()
	{
		SetDurationCommand result = new SetDurationCommand();
		result.Copy( this);
		return result;
	}

	/// <summary>
	/// Execute the action.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void Execute( ActionContext context)
	{
		VideoScene vw = context.VideoSceneForEdit;
		// The index is a position in Elements. Inserting or removing elements between do and undo
		// would point the command at another element.
		TimedSceneElement ec = vw.Elements[ fElementIndex].IG;
		ec.DurationMs = fNewDuration;

		// Update the GUI
		ShellWindow psw = context.NewShellWindow;
		// The shell window takes priority; the older window is updated only when there is no
		// shell. Only an active VideoSceneView is refreshed.
		if ( psw != null)
		{
			if ( ( psw.ActiveView as VideoSceneView) is VideoSceneView vsv)
				vsv.Refresh();
		}
		else
		{
			LSSWindow wnd = context.LastOpenedWindow;
			wnd?.UpdateControls();
		}
	}

	/// <summary>
	/// Execute the reverse action.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void InvExecute( ActionContext context)
	{
		VideoScene vw = context.VideoSceneForEdit;
		TimedSceneElement ec = vw.Elements[ fElementIndex].IG;
		// This writes whatever RememberOrigValue or CopyOrigValue recorded.
		ec.DurationMs = fOldDuration;

		// Update the GUI
		ShellWindow psw = context.NewShellWindow;
		if ( psw != null)
		{
			if ( ( psw.ActiveView as VideoSceneView) is VideoSceneView vsv)
				vsv.Refresh();
		}
		else
		{
			LSSWindow wnd = context.LastOpenedWindow;
			wnd?.UpdateControls();
		}
	}

	/// <summary>
	/// Remember original value before execution.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void RememberOrigValue( ActionContext context)
	{
		VideoScene vw = context.VideoSceneForEdit;
		TimedSceneElement ec = vw.Elements[ fElementIndex].IG;
		// Must be read before Execute; a second call overwrites the recorded value.
		fOldDuration = ec.DurationMs;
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

		SetDurationCommand otherTyped = pAction as SetDurationCommand;
		// Taking the other command's original lets one undo return to the value from before both
		// edits.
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
		if ( pAction.TypeName != TypeName)
			return false;

		SetDurationCommand otherTyped = pAction as SetDurationCommand;
		// Commands merge only for the same element index.
		return otherTyped.fElementIndex == fElementIndex;
	}
}
