/*
 * The global alias lets every file in the project name this type SelectLayerCommand. The command
 * selects a layer by index in the open multi-scene editor and can undo to the previous selection,
 * with -1 meaning no layer. Each editor-facing method first tries the last opened shell view as a
 * MultiSceneView with a MultiSceneWindowModel workspace. Otherwise it falls back to the last
 * opened window, cast to the older MultiSceneWindow. RememberOrigValue must run before InvExecute,
 * or undo can only restore "no selection".
 */
global using SelectLayerCommand = SelectLayerAction;
using LSS.Data.Scenes.MultiScenes;
using LSS.GUI.NewDesign.MultiSceneWindow;

public sealed class SelectLayerAction : IEditCommand
{
    /// <summary>
    /// Target index passed to the constructor; -1 unselects.
    /// </summary>
    private int _selectedLayer = -1;
    /// <summary>
    /// The selection before the command ran, filled by RememberOrigValue or CopyOrigValue and used
    /// only by InvExecute.
    /// </summary>
    private int _origSelectedLayer = -1;

    public SelectLayerAction() { }
    public SelectLayerAction(int selLayer)
    {
        _selectedLayer = selLayer;
    }

    public override string TypeName => "SelectMultiSceneLayer";
    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(ActionContext tracingManager)
    {
        // There are three outcomes. -1 gives "Unselect layer", and a shell view whose workspace is
        // not a MultiSceneWindowModel gives plain "Select layer". Otherwise the text names the
        // target layer's scene; for example, index 2 names Layers[2].Scene.
        if (_selectedLayer == -1)
        {
            return $"Unselect layer";
        }
        else
        {
            if (tracingManager.LastOpenedShellView is MultiSceneView msv)
            {
                if (msv.Workspace is not MultiSceneWindowModel multiSceneWorkspace)
                {
                    return "Select layer";
                }

                SceneLayer layer = multiSceneWorkspace.Scene.Layers[_selectedLayer];
                return $"Select layer {layer.Scene.Name}";
            }
            
            LSS.GUI.MultiScenes.MultiSceneWindow LastOpenedWindow = tracingManager.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
            LSS.GUI.MultiScenes.MultiSceneWindowModel msw = LastOpenedWindow.MultiSceneWindowModel;
            SceneLayer theLayer = msw.MultiScene.Layers[_selectedLayer];
            return $"Select layer {theLayer.Scene.Name}";
        }
    }

    public override void Clear()
    {
        _selectedLayer = -1;
        _origSelectedLayer = -1;
    }


    public override void Copy(IEditCommand mocb)
    {
        SelectLayerAction cmd;
        Clear();

        cmd = mocb as SelectLayerAction;


        _selectedLayer = cmd._selectedLayer;
        _origSelectedLayer = cmd._origSelectedLayer;
    }

    public override IEditCommand Clone()
    {
        SelectLayerAction newCmd = new SelectLayerAction();
        newCmd.Copy(this);
        return newCmd;
    }


    public override void Execute(ActionContext tracingManager)
    {
        if (tracingManager.LastOpenedShellView is MultiSceneView msv)
        {
            if (msv.Workspace is not MultiSceneWindowModel multiSceneWorkspace)
            {
                return;
            }

            // A shell view without the expected workspace leaves the selection unchanged. Unlike
            // the window path, this path calls no UpdateControls.
            multiSceneWorkspace.SelectedLayer = _selectedLayer == -1 ?
                                    null : multiSceneWorkspace.Scene.Layers[_selectedLayer];

            return;
        }
        
        LSS.GUI.MultiScenes.MultiSceneWindow LastOpenedWindow = tracingManager.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
        LSS.GUI.MultiScenes.MultiSceneWindowModel msw = LastOpenedWindow.MultiSceneWindowModel;
        msw.SelectedLayer = _selectedLayer == -1 ?
                                    null : msw.MultiScene.Layers[_selectedLayer];

        // The older window is refreshed explicitly after its selected layer changes.
        tracingManager.LastOpenedWindow.UpdateControls();
    }

    public override void InvExecute(ActionContext tracingManager)
    {
        if (tracingManager.LastOpenedShellView is MultiSceneView msv)
        {
            if (msv.Workspace is not MultiSceneWindowModel multiSceneWorkspace)
            {
                return;
            }

            multiSceneWorkspace.SelectedLayer = _origSelectedLayer == -1 ?
                                                            null :
                                                            multiSceneWorkspace.Scene.Layers[_origSelectedLayer];

            return;
        }

        
        LSS.GUI.MultiScenes.MultiSceneWindow LastOpenedWindow = tracingManager.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
        LSS.GUI.MultiScenes.MultiSceneWindowModel msw = LastOpenedWindow.MultiSceneWindowModel;
        msw.SelectedLayer = _origSelectedLayer == -1 ?
                                null :
                                msw.MultiScene.Layers[_origSelectedLayer];
        tracingManager.LastOpenedWindow.UpdateControls();
    }

    public override void RememberOrigValue(ActionContext tracingManager)
    {
        if (tracingManager.LastOpenedShellView is MultiSceneView msv)
        {
            if (msv.Workspace is not MultiSceneWindowModel multiSceneWorkspace)
            {
                return;
            }

            // Stores the index of the workspace's currently selected layer, as looked up by the
            // scene.
            _origSelectedLayer = multiSceneWorkspace.Scene.LayerIndexOf(multiSceneWorkspace.SelectedLayer);
            return;
        }
        
        LSS.GUI.MultiScenes.MultiSceneWindow LastOpenedWindow = tracingManager.LastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow;
        LSS.GUI.MultiScenes.MultiSceneWindowModel msw = LastOpenedWindow.MultiSceneWindowModel;
        _origSelectedLayer = msw.MultiScene.LayerIndexOf(msw.SelectedLayer);
    }

    public override bool CopyOrigValue(IEditCommand mocb)
    {
        // Only commands with the same TypeName qualify. The source's original index then replaces
        // this one, so undoing this command returns to the selection the source recorded.
        if (!CompareProperty(mocb))
            return false;

        SelectLayerAction source;
        source = mocb as SelectLayerAction;

        _origSelectedLayer = source._origSelectedLayer;

        return true;
    }

    public override bool CompareProperty(IEditCommand mocb)
    {
        // Matches on type name alone, so any two layer selections compare equal whatever their
        // indices.
        return mocb.TypeName == TypeName;

    }

}
