/*
 * Undoable edit that adds one scene layer to the multi-scene being edited; Execute adds the stored
 * layer and InvExecute removes that same instance, so undo depends on the command keeping its
 * reference. Both methods pick their target the same way: a MultiSceneView as the last opened
 * shell view wins, using its Workspace when present, otherwise the last opened window is used as a
 * MultiSceneWindow and its controls are refreshed after the change. The alias lets code that names
 * AddMultiSceneLayerCommand use this type.
 */
global using AddMultiSceneLayerCommand = AddSceneLayerCommand;
using LSS.GUI.MultiScenes;

public sealed partial class AddSceneLayerCommand : IEditCommand
{
    private SceneLayer sceneLayer;

    public AddSceneLayerCommand() { }

    public AddSceneLayerCommand(SceneLayer sceneLayer)
    {
        // Side effect on the caller's object: the layer's scene loses its Bank before the command
        // stores it. A null layer throws here.
        sceneLayer.Scene.Bank = null;
        this.sceneLayer = sceneLayer;
    }
    public override string TypeName
    {
        get
        {
            return "AddMultiSceneLayer";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    public override string GenerateDescription(ActionContext controller)
    {
        // Dereferences the layer, so calling this after Clear, or on a command built with the
        // parameterless constructor and never copied, throws.
        return "Add " + this.sceneLayer.Scene.Name;
    }

    public override void Clear()
    {
        this.sceneLayer = null;
    }

    public override void Copy(IEditCommand absMethodCare)
    {
        // Clearing first means copying from a command of another type leaves this one with no
        // layer.
        this.Clear();

        AddSceneLayerCommand org;

        if ((org = absMethodCare as AddSceneLayerCommand) != null)
        {
            // A new SceneLayer around the same Scene, so a clone owns a distinct layer object and
            // its undo removes only that object.
            this.sceneLayer = new SceneLayer(org.sceneLayer.Scene);
        }
    }

    public override IEditCommand Clone()
    {
        AddSceneLayerCommand addLayerControl = new AddSceneLayerCommand();
        addLayerControl.Copy(this);

        return addLayerControl;
    }

    public override void Execute(ActionContext controller)
    {
        LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView multiSceneView;

        if ((multiSceneView = controller.LastOpenedShellView as LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView) != null)
        {
            LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneWindowModel workspace = multiSceneView.Workspace;

            if (workspace != null)
            {
                workspace.Scene.AddLayer(this.sceneLayer);
            }
        }
        else
        {
            // This branch requires the last opened window to be a MultiSceneWindow; the member
            // access below relies on it.
            MultiSceneWindow window = controller.LastOpenedWindow as MultiSceneWindow;

            MultiSceneWindowModel multiScene = window.MultiSceneWindowModel;

            multiScene.MultiScene.AddLayer(this.sceneLayer);

            // Only this window path refreshes controls; the shell-view path changes the model
            // alone.
            window.UpdateControls();

        }
    }

    public override void InvExecute(ActionContext controller)
    {
        LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView multiSceneView;

        if ((multiSceneView = controller.LastOpenedShellView as LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneView) != null)
        {
            LSS.GUI.NewDesign.MultiSceneWindow.MultiSceneWindowModel workspace = multiSceneView.Workspace;

            if (workspace != null)
            {
                workspace.Scene.RemoveLayer(this.sceneLayer);
            }
        }
        else
        {

            MultiSceneWindowModel multiScene = (controller.LastOpenedWindow as MultiSceneWindow).MultiSceneWindowModel;

            multiScene.MultiScene.RemoveLayer(this.sceneLayer);

            controller.LastOpenedWindow.UpdateControls();
        }
    }
}
