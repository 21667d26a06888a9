/*
 * An undoable edit command that sets the start frame of the IGMjpeg generator on one element of
 * the scene open for editing. RememberOrigValue must read the current frame before Execute runs,
 * so that InvExecute can restore it. CompareProperty and CopyOrigValue let a later command for the
 * same element take over an earlier command's remembered value. After changing the frame, Execute
 * and InvExecute refresh the active video scene view in the shell window, or else update the last
 * opened window.
 */
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.VideoSceneWindow;
using LSS.Data.Scenes;
using LSS.Video;
using LSS.GUI;
using LSS.Data.Macro.Control;
using LSS.Data.Macros;
using LSS.GUI.VideoSceneWindow.FindTracker;
using LSS.GUI.VideoSceneWindow.Fingerprinting;
using LSS.Data;
using LSS.GUI.VideoSceneWindow.Playlist;
using LSS.GUI.VideoSceneWindow.Playlists;
using LSS.Data.Controls;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetStartFrameCommand : CommandBase2
{
	/// <summary>
	/// -1 stands for an element or frame that has not been set.
	/// </summary>
	int elementIndex = -1;
	int startFrame = -1;
	int originalStartFrame = -1;
	public SetStartFrameCommand()
	{
	}
	public SetStartFrameCommand(int elementIndex, int startFrame)
	{
		this.elementIndex = elementIndex;
		this.startFrame = startFrame;
	}
	/// <summary>
	/// This identifier is what CompareProperty compares between commands.
	/// </summary>
	public override string TypeName => "SetIGMjpegStartFrame";
	public override ActionKind ActionType => ActionKind.Edit;
	/// <summary>
	/// The text shows only the target frame, for example "Set start frame: 120".
	/// </summary>
	public override string GenerateDescription(MainViewModel model)
	{
		LSS.Data.Scenes.VideoScenes.VideoScene scene = model.VideoSceneForEdit;
		_ = scene.Elements[elementIndex];
		return "Set start frame: " + startFrame;
	}
	/// <summary>
	/// Resets only the element index. Both frame values keep their current contents.
	/// </summary>
	public override void Clear()
	{
		elementIndex = -1;
	}
	/// <summary>
	/// The cast throws if other is a different command type.
	/// </summary>
	public override void Copy(CommandBase2 other)
	{
		Clear();
		SetStartFrameCommand source = (SetStartFrameCommand)other;
		elementIndex = source.elementIndex;
		startFrame = source.startFrame;
		originalStartFrame = source.originalStartFrame;
	}
	public override CommandBase2 Clone()
	{
		SetStartFrameCommand copy = new SetStartFrameCommand();
		copy.Copy(this);
		return copy;
	}
	public override void Execute(MainViewModel model)
	{
		LSS.Data.Scenes.VideoScenes.VideoScene scene = model.VideoSceneForEdit;
		IGMjpeg generator = scene.Elements[elementIndex].IG as IGMjpeg;
		generator.StartFrame = startFrame;
		ShellWindow shell = model.NewShellWindow;
		if (shell != null)
		{
			VideoSceneView view = shell.ActiveView as VideoSceneView;
			if (view != null)
				view.Refresh();
		}
		else
		{
			LSSWindow window = model.LastOpenedWindow;
			if (window != null)
				window.UpdateControls();
		}
	}
	public override void InvExecute(MainViewModel model)
	{
		LSS.Data.Scenes.VideoScenes.VideoScene scene = model.VideoSceneForEdit;
		IGMjpeg generator = scene.Elements[elementIndex].IG as IGMjpeg;
		generator.StartFrame = originalStartFrame;
		ShellWindow shell = model.NewShellWindow;
		if (shell != null)
		{
			VideoSceneView view = shell.ActiveView as VideoSceneView;
			if (view != null)
				view.Refresh();
		}
		else
		{
			LSSWindow window = model.LastOpenedWindow;
			if (window != null)
				window.UpdateControls();
		}
	}
	/// <summary>
	/// Reads the live value from the element's generator, so it must run before Execute changes it.
	/// </summary>
	public override void RememberOrigValue(MainViewModel model)
	{
		LSS.Data.Scenes.VideoScenes.VideoScene scene = model.VideoSceneForEdit;
		IGMjpeg generator = scene.Elements[elementIndex].IG as IGMjpeg;
		originalStartFrame = generator.StartFrame;
	}
	/// <summary>
	/// Takes the other command's remembered value only when both target the same element. Undo then
	/// returns to that value rather than one remembered later.
	/// </summary>
	public override bool CopyOrigValue(CommandBase2 other)
	{
		if (!CompareProperty(other))
			return false;
		SetStartFrameCommand source = other as SetStartFrameCommand;
		originalStartFrame = source.originalStartFrame;
		return true;
	}
	/// <summary>
	/// The type name is checked before the cast. The start frames are not compared, so two edits of
	/// the same element count as the same property.
	/// </summary>
	public override bool CompareProperty(CommandBase2 other)
	{
		if (other.TypeName != TypeName)
			return false;
		SetStartFrameCommand source = other as SetStartFrameCommand;
		return elementIndex == source.elementIndex;
	}
}
