/*
 * Undoable edit that removes the layer at insertIndex from the multi scene being edited. The scene
 * comes from a MultiSceneView open in the shell if there is one, otherwise from the last opened
 * window cast to MultiSceneWindow. RememberOrigValue must run before Execute so that origLayer
 * holds the removed layer for InvExecute to insert back at the same index. On the shell path, a
 * view without a workspace ends each method early.
 */
using LSS.GUI.NewDesign.MultiSceneWindow;
using MultiSceneWindow = LSS.GUI.MultiScenes.MultiSceneWindow;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class RemoveLayerAction : CommandBase2
{
    private SceneItemViewModel origLayer;
    /// <summary>
    /// -1 until set by the constructor or Copy; every operation indexes Layers with it.
    /// </summary>
    private int insertIndex = -1;

    public RemoveLayerAction()
    {
    }

    public RemoveLayerAction(int insertIndex)
    {
        this.insertIndex = insertIndex;
    }

    public override string TypeName => "RemoveMultiSceneLayer";

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Reads the layer's name from the live scene, so it is only correct before Execute removes it.
    /// </summary>
    public override string GenerateDescription(MainViewModel context)
    {
        // If a multi scene window is opened in a ShellView...
        var msView = context.LastOpenedShellView as MultiSceneView;
        if (msView != null)
        {
            var workspace = msView.Workspace;
            if (workspace == null)
                return "Remove layer";

            var layer = workspace.Scene.Layers[insertIndex];

            return "Remove " + layer.Scene.Name;
        }

        var window = (MultiSceneWindow)context.LastOpenedWindow;

        var workspaceModel = window.MultiSceneWindowModel;
        var multiScene = workspaceModel.MultiScene;

        var layer2 = multiScene.Layers[insertIndex];

        return "Remove " + layer2.Scene.Name;
    }

    public override void Clear()
    {
        insertIndex = -1;
        origLayer = null;
    }

    /// <summary>
    /// Expects another RemoveLayerAction whose layer was remembered; the copy wraps the same Scene
    /// in a new SceneItemViewModel instead of sharing the view model.
    /// </summary>
    public override void Copy(CommandBase2 action)
    {
        Clear();

        var removeAction = action as RemoveLayerAction;
        insertIndex = removeAction.insertIndex;
        origLayer = new SceneItemViewModel(removeAction.origLayer.Scene);
    }

    public override CommandBase2 Clone()
    {
        // Clone starts from the default constructor, and Copy then sets the index and the layer.
        var removeAction = new RemoveLayerAction();
        removeAction.Copy(this);

        return removeAction;
    }

    public override void Execute(MainViewModel context)
    {
        // If a multi scene window is opened in a ShellView...
        var msView = context.LastOpenedShellView as MultiSceneView;
        if (msView != null)
        {
            var workspace = msView.Workspace;
            if (workspace == null)
                return;

            var layer = workspace.Scene.Layers[insertIndex];
            // The shell path does not refresh controls, unlike the window path below.
            workspace.Scene.RemoveLayer(layer);

            return;
        }

        var window = (MultiSceneWindow)context.LastOpenedWindow;

        var workspaceModel = window.MultiSceneWindowModel;
        var multiScene = workspaceModel.MultiScene;

        var layer2 = multiScene.Layers[insertIndex];
        workspaceModel.MultiScene.RemoveLayer(layer2);

        context.LastOpenedWindow.UpdateControls();
    }

    public override void InvExecute(MainViewModel context)
    {
        // If a multi scene window is opened in a ShellView...
        var msView = context.LastOpenedShellView as MultiSceneView;
        if (msView != null)
        {
            var workspace = msView.Workspace;
            if (workspace == null)
                return;

            // Puts the remembered layer back at the index it was removed from.
            workspace.Scene.InsertLayer(insertIndex, origLayer);
            return;
        }

        var window = (MultiSceneWindow)context.LastOpenedWindow;
        var workspaceModel = window.MultiSceneWindowModel;
        workspaceModel.MultiScene.InsertLayer(insertIndex, origLayer);
        context.LastOpenedWindow.UpdateControls();
    }

    /// <summary>
    /// Keeps the layer object itself rather than a copy.
    /// </summary>
    public override void RememberOrigValue(MainViewModel context)
    {
        // If a multi scene window is opened in a ShellView...
        var msView = context.LastOpenedShellView as MultiSceneView;
        if (msView != null)
        {
            var workspace = msView.Workspace;
            if (workspace == null)
                return;

            var layer = workspace.Scene.Layers[insertIndex];
            origLayer = layer;

            return;
        }

        var window = (MultiSceneWindow)context.LastOpenedWindow;

        var workspaceModel = window.MultiSceneWindowModel;
        var multiScene = workspaceModel.MultiScene;

        var layer2 = multiScene.Layers[insertIndex];
        origLayer = layer2;
    }
}
