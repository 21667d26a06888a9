/*
 * Undoable edit that sets the current effect of the 2D color-effect image generator on one element
 * of the video scene being edited. RememberOrigValue snapshots the generator's effect before
 * Execute runs, and InvExecute restores that snapshot. Both directions assign clones, so the scene
 * and the action never hold the same effect instance. CompareProperty treats two actions as
 * matching when they have the same type name and item index, and CopyOrigValue uses that to take
 * another action's original effect.
 */
global using SetColorEffectAction = SetColorEffect2DAction;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.VideoScenes.ImageGenerators._2DColorEffect;
using LSS.GUI.NewDesign.VideoSceneWindow;

/// <summary>
/// Represents an action to set the 2D image generator color effect.
/// </summary>
public sealed class SetColorEffect2DAction : CommandBase2
{
	/// <summary>
	/// -1 means no element is chosen. Execute, InvExecute and RememberOrigValue index Elements with
	/// it directly and do not check its range.
	/// </summary>
	int _itemIndex = -1;
	I2DEffect? _effect;
	I2DEffect? _originalEffect;

	/// <summary>
	/// Initializes a new instance of the <see cref="SetColorEffect2DAction"/> class.
	/// </summary>
	public SetColorEffect2DAction()
	{
	}

	/// <summary>
	/// Initializes a new instance of the <see cref="SetColorEffect2DAction"/> class with the specified item index and effect.
	/// </summary>
	/// <param name="itemIndex">The index of the item.</param>
	/// <param name="effect">The effect to set.</param>
	public SetColorEffect2DAction(int itemIndex, I2DEffect effect)
	{
		_itemIndex = itemIndex;
		_effect = effect;
	}

	/// <inheritdoc/>
	public override string TypeName => "SetIGCE2DEffect";

	/// <inheritdoc/>
	public override ActionKind ActionType => ActionKind.Edit;

	/// <inheritdoc/>
	public override string GenerateDescription(MainViewModel context)
	{
		VideoScene scene = context.VideoSceneForEdit;
		// The element lookup result is discarded, and the text uses only the effect's string form.
		_ = scene.Elements[_itemIndex];

		return $"Set effect: {_effect}";
	}

	/// <inheritdoc/>
	public override void Clear()
	{
		// Only the index is reset here. Copy overwrites both effects right after calling this.
		_itemIndex = -1;
	}

	/// <inheritdoc/>
	public override void Copy(CommandBase2 source)
	{
		Clear();

		SetColorEffect2DAction p = (SetColorEffect2DAction) source;

		_itemIndex = p._itemIndex;
		// The effects are cloned so the copy can be executed without touching the source's
		// instances.
		_effect = p._effect?.Clone();
		_originalEffect = p._originalEffect?.Clone();
	}

	/// <inheritdoc/>
	public override CommandBase2 Clone()
	{
		SetColorEffect2DAction result = new SetColorEffect2DAction();
		result.Copy(this);
		return result;
	}


	/// <inheritdoc/>
	public override void Execute(MainViewModel context)
	{
		VideoScene scene = context.VideoSceneForEdit;
		// The element's generator must be an IGColorEffect2D; otherwise the as-cast gives null and
		// the next line throws.
		var ig = (scene.Elements[_itemIndex].IG as IGColorEffect2D)!;

		// set effect
		ig.CurrentEffect = _effect!.Clone();

		// force refresh 
		LSS.GUI.NewDesign.Shell.ShellWindow? newShellWindow = context.NewShellWindow;

		// In the new shell, only an active VideoSceneView is refreshed. Without the new shell, the
		// last opened window updates its controls instead.
		if (newShellWindow is not null)
		{
			var videoSceneView = newShellWindow.ActiveView as VideoSceneView;

			if (videoSceneView is not null)
				videoSceneView.Refresh();
		}
		else
		{
			LSS.GUI.LSSWindow? lastOpenedWindow = context.LastOpenedWindow;
			if (lastOpenedWindow is not null)
				lastOpenedWindow.UpdateControls();
		}
	}

	/// <inheritdoc/>
	public override void InvExecute(MainViewModel context)
	{
		VideoScene scene = context.VideoSceneForEdit;
		// _originalEffect must already be set by RememberOrigValue or CopyOrigValue, or the next
		// line throws on null.
		var ig = (scene.Elements[_itemIndex].IG as IGColorEffect2D)!;

		// set effect
		ig.CurrentEffect = _originalEffect!.Clone();

		// force refresh 
		LSS.GUI.NewDesign.Shell.ShellWindow? newShellWindow = context.NewShellWindow;

		if (newShellWindow is not null)
		{
			var videoSceneView = (newShellWindow.ActiveView as VideoSceneView);
			if (videoSceneView is not null)
				videoSceneView.Refresh();
		}
		else
		{
			LSS.GUI.LSSWindow? lastOpenedWindow = context.LastOpenedWindow;
			if (lastOpenedWindow is not null)
				lastOpenedWindow.UpdateControls();
		}
	}

	/// <inheritdoc/>
	public override void RememberOrigValue(MainViewModel context)
	{
		VideoScene scene = context.VideoSceneForEdit;
		var ig = (scene.Elements[_itemIndex].IG as IGColorEffect2D)!;

		// A clone is stored so later edits to the live effect cannot alter the undo value.
		_originalEffect = ig.CurrentEffect.Clone();
	}

	/// <inheritdoc/>
	public override bool CopyOrigValue(CommandBase2 source)
	{
		if (!CompareProperty(source))
			return false;

		var sourceAction = source as SetColorEffect2DAction;
		// Here the reference is taken as is, not cloned, unlike in Copy.
		_originalEffect = sourceAction!._originalEffect;
		return true;
	}

	/// <inheritdoc/>
	public override bool CompareProperty(CommandBase2 source)
	{
		// The type name is checked first, so the cast below cannot give null.
		if (source.TypeName != TypeName)
			return false;

		SetColorEffect2DAction? setSpecifiedEffect = source as SetColorEffect2DAction;

		return _itemIndex == setSpecifiedEffect!._itemIndex;
	}
}
