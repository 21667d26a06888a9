/*
 * Sets the duration of the clip reached through IG on one element of the scene being edited, and
 * puts the saved duration back on undo. RememberOrigValue or CopyOrigValue must fill
 * origDurationMs before InvExecute, or undo writes -1. After either change, the active video scene
 * view is refreshed when a shell window exists; otherwise the last opened window updates its
 * controls.
 */
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class SetIgDurationCommand : CommandBase2
{
	/// <summary>
	/// -1 marks no element chosen; Clear resets only this field.
	/// </summary>
	private int index = -1;

	private long durationMs = -1L;

	private long origDurationMs = -1L;

	public override string TypeName => "SetIGDuration";

	public override ActionKind ActionType => ActionKind.Edit;

	public SetIgDurationCommand()
	{
	}

	public SetIgDurationCommand(int Index, long DurationMs)
	{
		index = Index;
		durationMs = DurationMs;
	}

	public override string GenerateDescription(MainViewModel Opts)
	{
		VideoScene videoSceneForEdit = Opts.VideoSceneForEdit;
		_ = videoSceneForEdit.Elements[index];
		// Reports origDurationMs, the value before the edit, not the new durationMs.
		return $"Set duration: {origDurationMs}";
	}

	public override void Clear()
	{
		index = -1;
	}

	public override void Copy(CommandBase2 SourceAction)
	{
		Clear();
		// Direct cast, so any other command type throws here.
		SetIgDurationCommand obj = (SetIgDurationCommand)SourceAction;
		index = obj.index;
		durationMs = obj.durationMs;
		origDurationMs = obj.origDurationMs;
	}

	public override CommandBase2 Clone()
	{
		SetIgDurationCommand obj = new SetIgDurationCommand();
		obj.Copy(this);
		return obj;
	}

	public override void Execute(MainViewModel Opts)
	{
		VideoScene videoSceneForEdit = Opts.VideoSceneForEdit;
		VideoClip clip = videoSceneForEdit.Elements[index].IG;
		clip.DurationMs = durationMs;
		ShellWindow newShellWindow = Opts.NewShellWindow;
		// Early return: LastOpenedWindow is updated only when there is no shell window.
		if (newShellWindow != null)
		{
			(newShellWindow.ActiveView as VideoSceneView)?.Refresh();
			return;
		}
		LSSWindow lastOpenedWindow = Opts.LastOpenedWindow;
		lastOpenedWindow?.UpdateControls();
	}

	public override void InvExecute(MainViewModel Opts)
	{
		VideoScene videoSceneForEdit = Opts.VideoSceneForEdit;
		VideoClip clip = videoSceneForEdit.Elements[index].IG;
		clip.DurationMs = origDurationMs;
		ShellWindow newShellWindow = Opts.NewShellWindow;
		if (newShellWindow != null)
		{
			(newShellWindow.ActiveView as VideoSceneView)?.Refresh();
			return;
		}
		LSSWindow lastOpenedWindow = Opts.LastOpenedWindow;
		lastOpenedWindow?.UpdateControls();
	}

	public override void RememberOrigValue(MainViewModel Opts)
	{
		VideoScene videoSceneForEdit = Opts.VideoSceneForEdit;
		VideoClip clip = videoSceneForEdit.Elements[index].IG;
		origDurationMs = clip.DurationMs;
	}

	public override bool CopyOrigValue(CommandBase2 SourceAction)
	{
		// Takes the other command's saved value only when both target the same element.
		if (!CompareProperty(SourceAction))
		{
			return false;
		}
		SetIgDurationCommand obj = SourceAction as SetIgDurationCommand;
		origDurationMs = obj.origDurationMs;
		return true;
	}

	public override bool CompareProperty(CommandBase2 SourceAction)
	{
		// Matching ignores durationMs, so edits of one element with different durations count as
		// the same.
		if (SourceAction.TypeName != TypeName)
		{
			return false;
		}
		SetIgDurationCommand obj = SourceAction as SetIgDurationCommand;
		return index == obj.index;
	}
}
