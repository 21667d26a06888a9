using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

/// <summary>
/// Set IGText size
/// </summary>
public sealed class SetDrawSizeCommand : IEditCommand
{
	/// <summary>
	/// Index of element (on all frames)
	/// </summary>
	int elementIndex = -1;

	/// <summary>
	/// Size to set
	/// </summary>
	float size = -1;

	/// <summary>
	/// Saved original size (when action was added)
	/// </summary>
	float savedSize = -1;

	/// <summary>
	/// Parameter-less constructor
	/// </summary>
	public SetDrawSizeCommand()
	{
	}

	/// <summary>
	/// Constructor
	/// </summary>
	/// <param name="elementIndex">Index of element (on all frames)</param>
	/// <param name="size">Size to set</param>
	public SetDrawSizeCommand(int elementIndex, float size)
	{
		this.elementIndex = elementIndex;
		this.size = size;
	}

	/// <summary>
	/// Type name
	/// </summary>
	public override string TypeName
	{
		get { return "SetIGTextSize"; }
	}

	/// <summary>
	/// Action type
	/// </summary>
	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Edit;
		}
	}

	/// <summary>
	/// Generate action description
	/// </summary>
	/// <remarks>Should be fast so it can be used all over the program like in action list</remarks>
	public override string GenerateDescription(ActionContext actionData)
	{
		var scene = actionData.VideoSceneForEdit;
		var element = scene.Elements[elementIndex];
		// Only the new size appears in the text. elementIndex must still be in range, because the
		// element is looked up first.
		var text = $"Set size: {size}";
		return text;
	}

	/// <summary>
	/// Set to non-selected all properties
	/// </summary>
	public override void Clear()
	{
		// Only elementIndex is reset. size and savedSize keep their values, but Copy overwrites
		// all three afterwards.
		elementIndex = -1;
	}

	/// <summary>
	/// Copy properties from source
	/// </summary>
	public override void Copy(IEditCommand a)
	{
		Clear();
		// This is a hard cast, so a source of another command type throws InvalidCastException.
		SetDrawSizeCommand action = (SetDrawSizeCommand)a;

		elementIndex = action.elementIndex;
		this.size = action.size;
		savedSize = action.savedSize;
	}

	/// <summary>
	/// Create clone
	/// </summary>
	public override IEditCommand Clone()
	{
		SetDrawSizeCommand a = new SetDrawSizeCommand();
		a.Copy(this);
		return a;
	}

	/// <summary>
	/// Execute action (ignores ts)
	/// </summary>
	public override void Execute(ActionContext actionData)
	{
		var scene = actionData.VideoSceneForEdit;
		// The element's IG must be an IGText; the cast result is used directly.
		var igText = scene.Elements[elementIndex].IG as IGText;

		igText.DrawSize = size;

		var sw = actionData.NewShellWindow;
		// With the shell window, only an active VideoSceneView is refreshed. The return skips the
		// update of the last opened window.
		if (sw != null)
		{
			var vw = sw.ActiveView as VideoSceneView;
			if (vw != null)
			{
				vw.Refresh();
			}
			return;
		}

		var lssWindow = actionData.LastOpenedWindow;
		if (lssWindow != null)
			lssWindow.UpdateControls();

	}

	/// <summary>
	/// Inverse execute action
	/// </summary>
	public override void InvExecute(ActionContext actionData)
	{
		var scene = actionData.VideoSceneForEdit;
		var igText = scene.Elements[elementIndex].IG as IGText;

		// Undo writes back the size captured by RememberOrigValue or CopyOrigValue. Until one of
		// those runs it is -1.
		igText.DrawSize = savedSize;

		var sw = actionData.NewShellWindow;
		if (sw != null)
		{
			var vw = sw.ActiveView as VideoSceneView;
			if (vw != null)
			{
				vw.Refresh();
			}
            return;
		}

		var lssWindow = actionData.LastOpenedWindow;
		if (lssWindow != null)
			lssWindow.UpdateControls();

	}

	/// <summary>
	/// Used when first time navigated to action
	/// </summary>
	/// <remarks>Used to get and save original values from current env</remarks>
	/// <remarks>Executed before clone is placed into action list</remarks>
	public override void RememberOrigValue(ActionContext actionData)
	{
		// This runs before the clone enters the action list, so undo gets the size as it was
		// before this edit.
		var scene = actionData.VideoSceneForEdit;
		var element = scene.Elements[elementIndex];
		var igText = element.IG as IGText;
		savedSize = igText.DrawSize;
	}

	/// <summary>
	/// copy original value/properties from source to me after getting new properties
	/// </summary>
	/// <param name="a">Action to copy from</param>
	/// <returns>Did copy succeeded (we could sting something wrong/old)</returns>
	public override bool CopyOrigValue(IEditCommand a)
	{
		// Only a command for the same element passes on its saved size. A newer size for that
		// element then still undoes to the first original value.
		if (!CompareProperty(a))
			return false;
		SetDrawSizeCommand src = a as SetDrawSizeCommand;
		savedSize = src.savedSize;
		return true;
	}

	/// <summary>
	/// Compare class properties with another object but ignoring TS property
	/// </summary>
	public override bool CompareProperty(IEditCommand a)
	{
		if (a.TypeName != TypeName)
			return false;
		SetDrawSizeCommand si = a as SetDrawSizeCommand;
		// The size is ignored, so commands with different sizes for the same element compare
		// equal.
		return elementIndex == si.elementIndex;
	}
}
