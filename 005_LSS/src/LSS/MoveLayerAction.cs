/*
 * Undoable command that moves one layer from sourceIndex to targetIndex. It acts on the new-design
 * multi-scene view's scene when that is the last opened shell view, and otherwise on the older
 * multi-scene window's MultiScene. Execute removes the layer and reinserts it, while InvExecute
 * finds the layer at its new position and puts it back at sourceIndex. Both indices start at -1,
 * and the constructor or Copy must set them before use.
 */
global using MoveLayerAction = LSS.MoveLayerAction;
global using MoveMultiSceneLayerAction = LSS.MoveLayerAction;
using System.Collections.Generic;
using LSS.GUI.NewDesign.MultiSceneWindow;


namespace LSS;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class MoveLayerAction : CommandBase2
{
	/// <summary>
	/// This is an insertion position counted before the layer is removed, which is why a move
	/// downward subtracts one.
	/// </summary>
	private int targetIndex = -1;     // destination
	private int sourceIndex = -1;     // source

	public override string TypeName => "MoveMultiSceneLayer";

	public override ActionKind ActionType { get; } = ActionKind.Edit;

	public MoveLayerAction()
	{
	}

	public MoveLayerAction(int sourceIndex, int targetIndex)
	{
		this.sourceIndex = sourceIndex;
		this.targetIndex = targetIndex;
	}

	public override string GenerateDescription(MainViewModel mainViewModel)
	{
		// In the new view without a workspace the text is generic; outside that view, the name
		// comes from the selection group at sourceIndex.
		if (mainViewModel.LastOpenedShellView is MultiSceneView multiSceneView)
		{
			MultiSceneWindowModel workspace = multiSceneView.Workspace;
			if (workspace == null)
			{
				return "Move layer";
			}
			SceneItemViewModel layer = ((IReadOnlyList<SceneItemViewModel>)workspace.Scene.Layers)[sourceIndex];
			return "Move " + layer.Scene.Name;
		}
		HotkeyStrip group = mainViewModel.WESelectionGroups.Groups[sourceIndex];
		return "Move " + group.Name;
	}

	public override void Clear()
	{
		targetIndex = -1;
		sourceIndex = -1;
	}

	public override void Copy(CommandBase2 rAction)
	{
		Clear();
		MoveLayerAction other = (MoveLayerAction)rAction;
		targetIndex = other.targetIndex;
		sourceIndex = other.sourceIndex;
	}

	public override CommandBase2 Clone()
	{
		MoveLayerAction copy = new MoveLayerAction();
		copy.Copy(this);
		return copy;
	}

	public override void Execute(MainViewModel mainViewModel)
	{
		if (mainViewModel.LastOpenedShellView is MultiSceneView multiSceneView)
		{
			MultiSceneWindowModel workspace = multiSceneView.Workspace;
			if (workspace != null)
			{
				SceneItemViewModel layer = ((IReadOnlyList<SceneItemViewModel>)workspace.Scene.Layers)[sourceIndex];
				workspace.Scene.RemoveLayer(layer);
				// Example: with layers A, B, C, D, source 0 and target 3, removing A leaves B, C,
				// D, and inserting at 2 gives B, C, A, D.
				workspace.Scene.InsertLayer((sourceIndex < targetIndex) ? (targetIndex - 1) : targetIndex, layer);
			}
			return;
		}
		// This branch requires the last opened window to be the older multi-scene window.
		LSS.GUI.MultiScenes.MultiSceneWindow multiSceneWindow = mainViewModel.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
		LSS.GUI.MultiScenes.MultiSceneWindowModel defaultWorkspace = multiSceneWindow.MultiSceneWindowModel;
		SceneItemViewModel layer2 = ((IReadOnlyList<SceneItemViewModel>)defaultWorkspace.MultiScene.Layers)[sourceIndex];
		defaultWorkspace.MultiScene.RemoveLayer(layer2);
		defaultWorkspace.MultiScene.InsertLayer((sourceIndex < targetIndex) ? (targetIndex - 1) : targetIndex, layer2);
	}

	public override void InvExecute(MainViewModel mainViewModel)
	{
		if (mainViewModel.LastOpenedShellView is MultiSceneView multiSceneView)
		{
			MultiSceneWindowModel workspace = multiSceneView.Workspace;
			if (workspace != null)
			{
				// Uses the same index arithmetic as Execute: with source 0 and target 3 the layer
				// now sits at 2, and moving it back to 0 restores A, B, C, D.
				int index = ((sourceIndex < targetIndex) ? (targetIndex - 1) : targetIndex);
				SceneItemViewModel layer = ((IReadOnlyList<SceneItemViewModel>)workspace.Scene.Layers)[index];
				workspace.Scene.RemoveLayer(layer);
				workspace.Scene.InsertLayer(sourceIndex, layer);
			}
			return;
		}
		LSS.GUI.MultiScenes.MultiSceneWindow multiSceneWindow = mainViewModel.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
		LSS.GUI.MultiScenes.MultiSceneWindowModel defaultWorkspace = multiSceneWindow.MultiSceneWindowModel;
		int index2 = ((sourceIndex < targetIndex) ? (targetIndex - 1) : targetIndex);
		SceneItemViewModel layer2 = ((IReadOnlyList<SceneItemViewModel>)defaultWorkspace.MultiScene.Layers)[index2];
		defaultWorkspace.MultiScene.RemoveLayer(layer2);
		defaultWorkspace.MultiScene.InsertLayer(sourceIndex, layer2);
	}
}
