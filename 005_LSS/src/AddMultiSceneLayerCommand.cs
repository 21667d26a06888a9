/*
 * Records adding a layer to a multi-scene as an undoable edit command, where Execute adds the
 * stored layer and InvExecute removes that same layer object. Both first look for the new-design
 * multi-scene shell view and act on its workspace scene. Only when that view is not the last
 * opened shell view do they fall back to the last opened legacy multi-scene window.
 */
using DynamicData;
using Avalonia.Threading;
using FenbeRa.Xml;
using Avalonia.Controls;
using FenbeRa.SystemUtils.Plugins;
using Newtonsoft.Json;
using LSS.GUI.NewDesign;

/// <summary>
/// Add a layer to a multi-scene
/// </summary>
public sealed partial class AddMultiSceneLayerCommand : CommandBase2
{
    private SceneItemViewModel mLayer;
    public AddMultiSceneLayerCommand(SceneItemViewModel layer)
    {
        // The scene's Bank is cleared here, before the layer is stored, so the command is built
        // around a scene with no Bank set.
        layer.Scene.Bank = null;

        mLayer = layer;
    }
    public override string TypeName => "AddMultiSceneLayer";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel context)
    {
        string name = "Add ";
        // For a scene named Intro, the description reads "Add Intro".
        return name + mLayer.Scene.Name;
    }
    public override void Clear()
    {
        mLayer = null;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();
        AddMultiSceneLayerCommand b = other as AddMultiSceneLayerCommand;

        // The copy wraps the other command's Scene in a new SceneItemViewModel rather than sharing
        // the other command's layer object.
        mLayer = new SceneItemViewModel(b.mLayer.Scene);
    }

    public override CommandBase2 Clone()
    {
        AddMultiSceneLayerCommand s = new AddMultiSceneLayerCommand();
        s.Copy(this);
        return s;
    }

    public override void Execute(MainViewModel context)
    {
        if (context.LastOpenedShellView is LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView multiSceneNewView)
        {
            var workspace = multiSceneNewView.Workspace;

            // With a new-design view open but no workspace, the command does nothing and does not
            // fall through to the legacy window.
            if (workspace == null)
                return;

            workspace.Scene.AddLayer(mLayer);

            return;
        }

        var view = context.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
        view.MultiSceneWindowModel.MultiScene.AddLayer(mLayer);
        view.UpdateControls();
    }

    public override void InvExecute(MainViewModel context)
    {
        if (context.LastOpenedShellView is LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView multiSceneNewView)
        {
            var workspace = multiSceneNewView.Workspace;

            if (workspace == null)
                return;

            workspace.Scene.RemoveLayer(mLayer);

            return;
        }

        var view = context.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
        view.MultiSceneWindowModel.MultiScene.RemoveLayer(mLayer);
        // On the legacy path the window is refreshed after the removal so that its controls show
        // the change.
        context.LastOpenedWindow.UpdateControls();
    }
}
