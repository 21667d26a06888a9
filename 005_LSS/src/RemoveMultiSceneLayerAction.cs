/*
 * Undoable removal of one layer from a multi-scene, addressed by index, working with either the
 * new-design MultiSceneView workspace or the old-design MultiSceneWindow. RememberOrigValue stores
 * the layer at the index, Execute removes the layer at that index and InvExecute reinserts the
 * stored layer at the same index, so the layer has to be remembered before Execute takes it out of
 * the list. Each method uses the new design when the last opened shell view is a MultiSceneView
 * and otherwise treats the last opened window as the old-design window. The global alias lets
 * other files name this command RemoveLayerAction.
 */
global using RemoveLayerAction = RemoveMultiSceneLayerAction;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.SystemUtils.Log;
using LSS.GUI.MultiScenes;

using MSW = LSS.GUI.NewDesign.MultiSceneWindow;

public sealed class RemoveMultiSceneLayerAction : IEditCommand
{
    SceneLayer m_OrigLayer;
    /// <summary>
    /// Stays -1 until set by the constructor or Copy, and Clear resets it; every method indexes the
    /// layer list with it directly.
    /// </summary>
    int m_LayerIndex = -1;

    public RemoveMultiSceneLayerAction() { }

    public RemoveMultiSceneLayerAction(int layerIndex) => m_LayerIndex = layerIndex;

    public override string TypeName => "RemoveMultiSceneLayer";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext recorder)
    {
        // A MultiSceneView whose workspace is not a MultiSceneWindowModel gets the generic "Remove
        // layer" text instead of a scene name.
        if (recorder.LastOpenedShellView is MSW.MultiSceneView multiSceneView)
        {
            if (multiSceneView.Workspace is MSW.MultiSceneWindowModel multiSceneWindowModel)
            {
                SceneLayer l = multiSceneWindowModel.Scene.Layers[m_LayerIndex];
                
                return "Remove " + l.Scene.Name;
            }
            else
            {
                return ("Remove layer");
            }
        }
        else //edit layers window - old design...
        {
            MultiSceneWindow sceneWindow = recorder.LastOpenedWindow as MultiSceneWindow;
            MultiSceneWindowModel model = sceneWindow.MultiSceneWindowModel;

            SceneLayer l = model.MultiScene.Layers[m_LayerIndex];


            return "Remove " + l.Scene.Name;
        }

    }

    public override void Clear()
    {
        m_LayerIndex = -1;
        m_OrigLayer = null;
    }

    public override void Copy(IEditCommand va)
    {
        Clear();
        RemoveMultiSceneLayerAction vao = va as RemoveMultiSceneLayerAction;

        this.m_LayerIndex = vao.m_LayerIndex;
        // A clone holds a new SceneLayer built from the source layer's Scene rather than the same
        // layer object; the source must already have remembered a layer, or reading its Scene
        // fails.
        this.m_OrigLayer = new SceneLayer(vao.m_OrigLayer.Scene);
    }

    public override IEditCommand Clone()
    {
        RemoveMultiSceneLayerAction ret = new RemoveMultiSceneLayerAction();
        ret.Copy(this);
        return (ret);
    }

    public override void Execute(ActionContext recorder)
    {
        // If the view is a MultiSceneView but its workspace is something else, neither branch runs
        // and nothing is removed.
        if (recorder.LastOpenedShellView is MSW.MultiSceneView multiSceneView)
        {
            if (multiSceneView.Workspace is MSW.MultiSceneWindowModel multiSceneWindowModel)
            {
                SceneLayer l = multiSceneWindowModel.Scene.Layers[m_LayerIndex];
                multiSceneWindowModel.Scene.RemoveLayer(l);

                return;
            }
        }
        else //edit layers window - old design...
        {
            MultiSceneWindow sceneWindow = recorder.LastOpenedWindow as MultiSceneWindow;
            MultiSceneWindowModel model = sceneWindow.MultiSceneWindowModel;

            SceneLayer l = model.MultiScene.Layers[m_LayerIndex];
            model.MultiScene.RemoveLayer(l);

            // Only the old-design window is told to update its controls after the list changes;
            // the new-design branch returns without such a call.
            recorder.LastOpenedWindow.UpdateControls();
        }
    }

    public override void InvExecute(ActionContext recorder)
    {
        if (recorder.LastOpenedShellView is MSW.MultiSceneView multiSceneView)
        {
            if (multiSceneView.Workspace is MSW.MultiSceneWindowModel multiSceneWindowModel)
            {
                // Inserting at the saved index restores the old order: with layers A, B, C and
                // index 1, Execute leaves A, C and this puts B back between them.
                multiSceneWindowModel.Scene.InsertLayer(m_LayerIndex, m_OrigLayer);

                return;
            }
        }
        else //edit layers window - old design...
        {
            MultiSceneWindow sceneWindow = recorder.LastOpenedWindow as MultiSceneWindow;
            MultiSceneWindowModel model = sceneWindow.MultiSceneWindowModel;

            model.MultiScene.InsertLayer(m_LayerIndex, m_OrigLayer);

            recorder.LastOpenedWindow.UpdateControls();
        }
    }

    public override void RememberOrigValue(ActionContext recorder)
    {
        if (recorder.LastOpenedShellView is MSW.MultiSceneView multiSceneView)
        {
            if (multiSceneView.Workspace is MSW.MultiSceneWindowModel multiSceneWindowModel)
            {
                SceneLayer l = multiSceneWindowModel.Scene.Layers[m_LayerIndex];
                // Keeps a reference to the layer object itself, so the undo reinserts the same
                // instance that Execute removed.
                m_OrigLayer = l;

                return;
            }
        }
        else //edit layers window - old design...
        {
            MultiSceneWindow sceneWindow = recorder.LastOpenedWindow as MultiSceneWindow;
            MultiSceneWindowModel model = sceneWindow.MultiSceneWindowModel;

            SceneLayer l = model.MultiScene.Layers[m_LayerIndex];
            m_OrigLayer = l;

            return;
        }
    }
}
