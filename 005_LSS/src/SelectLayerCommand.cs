/*
 * An undoable command that selects one layer of a multi-scene, or clears the selection when its
 * index is -1. Each method first checks whether the last opened shell view is a MultiSceneView and
 * uses its workspace; if not, it treats the last opened window as a legacy multi-scene window.
 * Execute applies mLayerFrom. RememberOrigValue stores the index of the selected layer in
 * mLayerTo, which InvExecute brings back. CopyOrigValue lets a command of the same type pass on
 * its stored original selection.
 */
using LSS.GUI.NewDesign.MultiSceneWindow;
using LegacyMultiSceneWindow = LSS.GUI.MultiScenes.MultiSceneWindow;
using LegacyMultiSceneModel = LSS.GUI.MultiScenes.MultiSceneWindowModel;

public sealed class SelectLayerCommand : CommandBase2
{
    /// <summary>
    /// Index of the layer that Execute selects; -1 clears the selection.
    /// </summary>
    private int mLayerFrom = -1;
    /// <summary>
    /// Index that was selected before the command, set by RememberOrigValue or CopyOrigValue; -1
    /// makes undo clear the selection.
    /// </summary>
    private int mLayerTo = -1;   
    
    public SelectLayerCommand()
    {
    }
    public SelectLayerCommand(int aFrom)
    {
        mLayerFrom = aFrom;
    }

    public override string TypeName => "SelectMultiSceneLayer";
    
    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(MainViewModel aSender)
    {
        // An index of -1 needs no layer lookup, so it is described before any view is used.
        if (mLayerFrom == -1) return "Unselect layer";
        if (aSender.LastOpenedShellView is MultiSceneView multiSceneView)
        {
            MultiSceneWindowModel? multiScene = multiSceneView.Workspace;
            // A MultiSceneView with no workspace gets a general description without a layer name.
            if (multiScene == null) return "Select layer";
            SceneItemViewModel? to = multiScene.Scene.Layers[mLayerFrom];
            return "Select layer "+to.Scene.Name;
        }else
        {
            LegacyMultiSceneWindow? multiSceneWindow = aSender.LastOpenedWindow as LegacyMultiSceneWindow;
            LegacyMultiSceneModel? multiScene = multiSceneWindow.MultiSceneWindowModel;
            SceneItemViewModel? to = multiScene.MultiScene.Layers[mLayerFrom];
            return "Select layer "+to.Scene.Name;
        }      
    }
    
    public override void Clear()
    {
        mLayerFrom = -1;
        mLayerTo = -1;
    }
    
    public override void Copy(CommandBase2 aFrom)
    {
        Clear();
        
        SelectLayerCommand? from = (SelectLayerCommand)aFrom;
        mLayerFrom = from.mLayerFrom;
        mLayerTo = from.mLayerTo;
    }
    
    public override CommandBase2 Clone()
    {
        var cmd = new SelectLayerCommand();
        cmd.Copy(this);
        return cmd;
    }


    public override void Execute(MainViewModel aSender)
    {
        if (aSender.LastOpenedShellView is MultiSceneView multiSceneView)
        {
            MultiSceneWindowModel? multiScene = multiSceneView.Workspace;
            if (multiScene == null) return;
            multiScene.SelectedLayer = mLayerFrom == -1? null: multiScene.Scene.Layers[mLayerFrom];;
        }else
        {
            LegacyMultiSceneWindow? multiSceneWindow = aSender.LastOpenedWindow as LegacyMultiSceneWindow;
            LegacyMultiSceneModel? multiScene = multiSceneWindow.MultiSceneWindowModel;
            multiScene.SelectedLayer = mLayerFrom == -1? null: multiScene.MultiScene.Layers[mLayerFrom];
            // Only the legacy window is told to update its controls after the model changes; the
            // MultiSceneView branch does nothing more.
            multiSceneWindow.UpdateControls();
        }   
    }

    public override void InvExecute(MainViewModel aSender)
    {
        if (aSender.LastOpenedShellView is MultiSceneView multiSceneView)
        {
            MultiSceneWindowModel? multiScene = multiSceneView.Workspace;
            if (multiScene == null) return;
            multiScene.SelectedLayer = mLayerTo == -1? null: multiScene.Scene.Layers[mLayerTo];;
        }else
        {
            LegacyMultiSceneWindow? multiSceneWindow = aSender.LastOpenedWindow as LegacyMultiSceneWindow;
            LegacyMultiSceneModel? multiScene = multiSceneWindow.MultiSceneWindowModel;
            multiScene.SelectedLayer = mLayerTo == -1? null: multiScene.MultiScene.Layers[mLayerTo];
            multiSceneWindow.UpdateControls();
        }
    }
    
    public override void RememberOrigValue(MainViewModel aSender)
    {
        if (aSender.LastOpenedShellView is MultiSceneView multiSceneView)
        {
            MultiSceneWindowModel? multiScene = multiSceneView.Workspace;
            if (multiScene == null) return;
            // The index of the current selection becomes the undo target; if it comes back as -1,
            // InvExecute clears the selection.
            mLayerTo = multiScene.Scene.LayerIndexOf(multiScene.SelectedLayer);;
        }else
        {
            LegacyMultiSceneWindow? multiSceneWindow = aSender.LastOpenedWindow as LegacyMultiSceneWindow;
            LegacyMultiSceneModel? multiScene = multiSceneWindow.MultiSceneWindowModel;
            mLayerTo = multiScene.MultiScene.LayerIndexOf(multiScene.SelectedLayer);
        }
    }
    
    public override bool CopyOrigValue(CommandBase2 aFrom)
    {
        // Only commands with the same TypeName pass this check, so the cast below always gets a
        // SelectLayerCommand.
        if (!CompareProperty(aFrom)) return false;

        SelectLayerCommand? from = (SelectLayerCommand)aFrom;
        mLayerTo = from.mLayerTo;
        
        return true;
    }

    public override bool CompareProperty(CommandBase2 aCmd)
    {
        return aCmd.TypeName == TypeName;
    }
}
