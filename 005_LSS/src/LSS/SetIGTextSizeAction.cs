/*
 * Undoable command that sets the DrawSize of the IGText generator on one element of the video
 * scene being edited, chosen by elementIndex. oldSize stays -1 until RememberOrigValue reads the
 * current size, and InvExecute restores whatever value it holds. CopyOrigValue takes the stored
 * original from a matching command for the same element. After each change the active video scene
 * view is refreshed, or, when no new shell window exists, the last opened window's controls are
 * updated.
 */
global using SetIGTextSizeAction = LSS.SetIGTextSizeAction;
global using SetDrawSizeCommand = LSS.SetIGTextSizeAction;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;


namespace LSS;

/// <summary>
/// Changes the font size of an IGText element in video scene window.
/// </summary>
[ByteMarker(1)]
[ByteTag(0)]
public sealed class SetIGTextSizeAction : CommandBase2
{
	private int elementIndex = -1;
	private float newSize = -1f;
	private float oldSize = -1f;

	public override string TypeName => "SetIGTextSize";

	public override ActionKind ActionType { get; } = ActionKind.Edit;

	public SetIGTextSizeAction()
	{
	}

	public SetIGTextSizeAction(int elementIndex, float size)
	{
		this.elementIndex = elementIndex;
		newSize = size;
	}

	public override string GenerateDescription(MainViewModel mainViewModel)
	{
		// The looked-up element is discarded. The text uses only newSize, formatted with the
		// current culture, so 12.5 shows as "Set size: 12.5" or "Set size: 12,5".
		_ = mainViewModel.VideoSceneForEdit.Elements[elementIndex];
		return "Set size: " + $"{newSize}";
	}

	public override void Clear()
	{
		// Only the index is reset; Copy overwrites both sizes right afterwards.
		elementIndex = -1;
	}

	public override void Copy(CommandBase2 rAction)
	{
		Clear();
		SetIGTextSizeAction other = (SetIGTextSizeAction)rAction;
		elementIndex = other.elementIndex;
		newSize = other.newSize;
		oldSize = other.oldSize;
	}

	public override CommandBase2 Clone()
	{
		SetIGTextSizeAction copy = new SetIGTextSizeAction();
		copy.Copy(this);
		return copy;
	}

	public override void Execute(MainViewModel mainViewModel)
	{
		// Requires the element's IG to be an IGText.
		IGText iGText = mainViewModel.VideoSceneForEdit.Elements[elementIndex].IG as IGText;
		iGText.DrawSize = newSize;
		ShellWindow newShellWindow = mainViewModel.NewShellWindow;
		if (newShellWindow != null)
		{
			if (newShellWindow.ActiveView is VideoSceneView videoSceneView)
			{
				videoSceneView.Refresh();
			}
		}
		else
		{
			mainViewModel.LastOpenedWindow?.UpdateControls();
		}
	}

	public override void InvExecute(MainViewModel mainViewModel)
	{
		IGText iGText = mainViewModel.VideoSceneForEdit.Elements[elementIndex].IG as IGText;
		iGText.DrawSize = oldSize;
		ShellWindow newShellWindow = mainViewModel.NewShellWindow;
		if (newShellWindow != null)
		{
			if (newShellWindow.ActiveView is VideoSceneView videoSceneView)
			{
				videoSceneView.Refresh();
			}
		}
		else
		{
			mainViewModel.LastOpenedWindow?.UpdateControls();
		}
	}

	public override void RememberOrigValue(MainViewModel mainViewModel)
	{
		IGText iGText = mainViewModel.VideoSceneForEdit.Elements[elementIndex].IG as IGText;
		oldSize = iGText.DrawSize;
	}

	public override bool CopyOrigValue(CommandBase2 rAction)
	{
		// Takes the other command's original only when it has the same type and targets the same
		// element.
		if (!CompareProperty(rAction))
		{
			return false;
		}
		SetIGTextSizeAction other = (SetIGTextSizeAction)rAction;
		oldSize = other.oldSize;
		return true;
	}

	public override bool CompareProperty(CommandBase2 rAction)
	{
		if (rAction.TypeName != TypeName)
		{
			return false;
		}
		SetIGTextSizeAction other = (SetIGTextSizeAction)rAction;
		return elementIndex == other.elementIndex;
	}
}
