/*
 * Undoable edit that switches the animation type of the text generator on one element of the video
 * scene being edited, with the element chosen by its index. RememberOrigValue records the current
 * type before Execute so that InvExecute can put it back. Both directions then refresh the active
 * video scene view or the last opened window. CompareProperty treats commands for the same element
 * index as the same property, and CopyOrigValue then takes over the other command's old type.
 */
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.NewDesign.VideoSceneWindow;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using static LSS.Data.Scenes.VideoScenes.ImageGenerators.IGText;

public sealed class SetTextTypeCommand : IEditCommand {

	/// <summary>
	/// -1 marks no element; the parameterless constructor and Clear leave it there until Copy fills
	/// it in.
	/// </summary>
	int elementIndex = -1;
	TextAnimationType newType = TextAnimationType.Unknown;
	TextAnimationType oldType = TextAnimationType.Unknown;

	public SetTextTypeCommand() {
	}

	public SetTextTypeCommand(int elementIndex, TextAnimationType newType) {
		this.elementIndex = elementIndex;
		this.newType = newType;
	}

	public override string TypeName {
		get { return "SetIGTextType"; }
	}

	public override ActionKind ActionType {
		get { return ActionKind.Edit; }
	}

	public override string GenerateDescription(ActionContext context) {

		VideoScene scene = context.VideoSceneForEdit;
		// Reading the element still throws when the index lies outside the scene's elements.
		_ = scene.Elements[elementIndex];
		return "Set type: " + newType.ToString();
	}

	public override void Clear() {
		// Only the index is reset; both types keep their values, and Copy overwrites them right
		// after calling this.
		elementIndex = -1;
	}

	public override void Copy(IEditCommand a) {
		Clear();
		// The direct cast throws InvalidCastException when copying from another command type.
		SetTextTypeCommand action = (SetTextTypeCommand)a;
		elementIndex = action.elementIndex;
		newType = action.newType;
		oldType = action.oldType;
	}

	public override IEditCommand Clone() {
		SetTextTypeCommand o = new SetTextTypeCommand();
		o.Copy(this);
		return o;
	}

	public override void Execute(ActionContext context) {
		VideoScene scene = context.VideoSceneForEdit;
		// The element's generator has to be an IGText; for any other generator the cast yields
		// null and setting TextType throws.
		IGText igText = scene.Elements[elementIndex].IG as IGText;
		igText.TextType = newType;
		if (context.NewShellWindow != null) {
			VideoSceneView vi = context.NewShellWindow.ActiveView as VideoSceneView;
			if (vi != null) {
				vi.Refresh();
			}
		}
		else if (context.LastOpenedWindow != null) {
			context.LastOpenedWindow.UpdateControls();
		}
	}

	public override void InvExecute(ActionContext context) {
		VideoScene scene = context.VideoSceneForEdit;
		IGText igText = scene.Elements[elementIndex].IG as IGText;
		igText.TextType = oldType;
		if (context.NewShellWindow != null) {
			VideoSceneView vi = context.NewShellWindow.ActiveView as VideoSceneView;
			if (vi != null) {
				vi.Refresh();
			}
		}
		else if (context.LastOpenedWindow != null) {
			context.LastOpenedWindow.UpdateControls();
		}
	}
	#region Utility methods
	public override void RememberOrigValue(ActionContext context) {
		VideoScene scene = context.VideoSceneForEdit;
		IGText igText = scene.Elements[elementIndex].IG as IGText;
		oldType = igText.TextType;
	}

	public override bool CopyOrigValue(IEditCommand action) {
		if (!CompareProperty(action))
			return false;
		SetTextTypeCommand igAction = action as SetTextTypeCommand;
		oldType = igAction.oldType;
		return true;
	}

	public override bool CompareProperty(IEditCommand action) {
		if (action.TypeName != TypeName)
			return false;
		// This is reached only when the type names match, so the cast succeeds, and commands for
		// different elements never match.
		SetTextTypeCommand igAction = action as SetTextTypeCommand;
		return elementIndex == igAction.elementIndex;
	}
	#endregion
}
