/*
 * Undoable edit that sets the duration of the strip scene being edited. RememberOrigValue must
 * capture the current duration before Execute so that InvExecute can restore it. In either
 * direction, the active strip scene view or the last opened window is then refreshed.
 */
using LSS.GUI.NewDesign.StripSceneWindow;

/// <summary>
/// Sets strip scene object's duration (time of playback)
/// </summary>
public sealed partial class SetSceneDurationCommand : IEditCommand {

	long newDuration;
	long originalDuration;

	public SetSceneDurationCommand(long duration) {
		newDuration = duration;
	}

	public override string TypeName {
		get { return "SetStripSceneDuration"; }
	}

	public override ActionKind ActionType {
		get { return ActionKind.Edit; }
	}

	public override string GenerateDescription(ActionContext context) {
		// The duration is shown in milliseconds, e.g. 5000 gives "Set duration 5000 ms".
		return "Set duration " + newDuration + " ms";
	}

	public override void Clear() {
		newDuration = 0;
		originalDuration = 0;
	}

	public override void Copy(IEditCommand a) {
		Clear();
		// For a command of another type, action is null and the next line throws
		// NullReferenceException.
		SetSceneDurationCommand action = a as SetSceneDurationCommand;
		newDuration = action.newDuration;
		originalDuration = action.originalDuration;
	}

	public override IEditCommand Clone() {
		SetSceneDurationCommand a = new SetSceneDurationCommand();
		a.Copy(this);
		return a;
	}

	public override void Execute(ActionContext context) {
		context.StripSceneForEdit.Duration = newDuration;
		// With a shell window present, only its active view is refreshed, and only if it is a
		// StripSceneView; LastOpenedWindow is used only when there is no shell window.
		if (context.NewShellWindow != null) {
			StripSceneView scene = context.NewShellWindow.ActiveView as StripSceneView;
			if (scene != null) {
				scene.Refresh();
			}
		}
		else if (context.LastOpenedWindow != null) {
			context.LastOpenedWindow.UpdateControls();
		}
	}

	public override void InvExecute(ActionContext context) {
		context.StripSceneForEdit.Duration = originalDuration;
		if (context.NewShellWindow != null) {
			StripSceneView scene = context.NewShellWindow.ActiveView as StripSceneView;
			if (scene != null) {
				scene.Refresh();
			}
		}
		else if (context.LastOpenedWindow != null) {
			context.LastOpenedWindow.UpdateControls();
		}
	}
	#region Utility methods
	public override void RememberOrigValue(ActionContext context) {
		originalDuration = context.StripSceneForEdit.Duration;
	}

	/// <summary>
	/// Takes over the other command's original duration when CompareProperty matches, while this
	/// command's newDuration stays as it is.
	/// </summary>
	public override bool CopyOrigValue(IEditCommand action) {
		if (!CompareProperty(action))
			return false;
		SetSceneDurationCommand move = action as SetSceneDurationCommand;
		originalDuration = move.originalDuration;
		return true;
	}

	public override bool CompareProperty(IEditCommand action) {
		// Any two duration commands match, since the type name is the only thing compared.
		return action.TypeName == TypeName;
	}
	#endregion
}
