/*
 * Undoable edit that sets the start frame of the MJPEG image generator on one element of the video
 * scene being edited. RememberOrigValue captures the current start frame, Execute applies the new
 * one and InvExecute restores the captured one. CopyOrigValue lets a command take the captured
 * value of an earlier command that targets the same element. After each change the active video
 * scene view of the new shell is refreshed, or, when there is no new shell, the controls of the
 * last opened window are updated.
 */
using System.Runtime.CompilerServices;
using Avalonia.Controls;
using Avalonia.Media;
using LSS;
using LSS.Commands;
using LSS.Data.Scenes;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;
using FenbeRa.Xml;

public sealed class SetStartFrameCommand : IEditCommand
{
	/// <summary>
	/// -1 marks the element index and both frame values as unset.
	/// </summary>
	private int videoElementIndex = -1;

	private int startFrame = -1;

	private int originalStartFrame = -1;

	/// <summary>
	/// CompareProperty matches commands by this name.
	/// </summary>
	public override string TypeName => "SetIGMjpegStartFrame";

	public override ActionKind ActionType => ActionKind.Edit;

	public SetStartFrameCommand()
	{
	}

	public SetStartFrameCommand(int videoElInd, int startFrame)
	{
		videoElementIndex = videoElInd;
		this.startFrame = startFrame;
	}

	public override string GenerateDescription(ActionContext ctx)
	{
		VideoScene videoSceneForEdit = ctx.VideoSceneForEdit;
		_ = videoSceneForEdit.Elements[videoElementIndex];
		return "Set start frame: " + startFrame;
	}

	public override void Clear()
	{
		// Only the element index is reset; the two frame values keep their last values until Copy
		// overwrites them.
		videoElementIndex = -1;
	}

	public override void Copy(IEditCommand source)
	{
		Clear();
		SetStartFrameCommand command = (SetStartFrameCommand)source;
		videoElementIndex = command.videoElementIndex;
		startFrame = command.startFrame;
		originalStartFrame = command.originalStartFrame;
	}

	public override IEditCommand Clone()
	{
		SetStartFrameCommand obj = new SetStartFrameCommand();
		obj.Copy(this);
		return obj;
	}

	public override void Execute(ActionContext ctx)
	{
		VideoScene videoSceneForEdit = ctx.VideoSceneForEdit;
		MjpegImageGenerator igMjpeg = videoSceneForEdit.Elements[videoElementIndex].IG as MjpegImageGenerator;
		igMjpeg.StartFrame = startFrame;
		ShellWindow newShellWindow = ctx.NewShellWindow;
		// The return keeps the last opened window from also being updated when a new shell exists.
		if (newShellWindow != null)
		{
			(newShellWindow.ActiveView as VideoSceneView)?.Refresh();
			return;
		}
		LSSWindow lastOpenedWindow = ctx.LastOpenedWindow;
		lastOpenedWindow?.UpdateControls();
	}

	public override void InvExecute(ActionContext ctx)
	{
		VideoScene videoSceneForEdit = ctx.VideoSceneForEdit;
		MjpegImageGenerator igMjpeg = videoSceneForEdit.Elements[videoElementIndex].IG as MjpegImageGenerator;
		igMjpeg.StartFrame = originalStartFrame;
		ShellWindow newShellWindow = ctx.NewShellWindow;
		if (newShellWindow != null)
		{
			(newShellWindow.ActiveView as VideoSceneView)?.Refresh();
			return;
		}
		LSSWindow lastOpenedWindow = ctx.LastOpenedWindow;
		lastOpenedWindow?.UpdateControls();
	}

	public override void RememberOrigValue(ActionContext ctx)
	{
		VideoScene videoSceneForEdit = ctx.VideoSceneForEdit;
		MjpegImageGenerator igMjpeg = videoSceneForEdit.Elements[videoElementIndex].IG as MjpegImageGenerator;
		originalStartFrame = igMjpeg.StartFrame;
	}

	/// <summary>
	/// Fails, leaving the captured value untouched, when the other command is of another type or
	/// targets another element.
	/// </summary>
	public override bool CopyOrigValue(IEditCommand heOrigCmd)
	{
		if (!CompareProperty(heOrigCmd))
		{
			return false;
		}
		SetStartFrameCommand obj = heOrigCmd as SetStartFrameCommand;
		originalStartFrame = obj.originalStartFrame;
		return true;
	}

	/// <summary>
	/// The start frame is not compared, so two edits of the same element match whatever frames they
	/// set.
	/// </summary>
	public override bool CompareProperty(IEditCommand other)
	{
		if (other.TypeName != TypeName)
		{
			return false;
		}
		return videoElementIndex == ((SetStartFrameCommand)other).videoElementIndex;
	}
}
