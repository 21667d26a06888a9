/// <summary>
/// Sets the color balance index on either a scene or a device, and restores the previous index on
/// undo. The scene reference is checked first. For a device, its output is changed if present, or
/// else its layer; with neither, nothing changes. RememberOrigValue records the current index
/// before Execute. CopyOrigValue lets an action take another's recorded index when both target the
/// same scene and device. Only the new-design mapping view is refreshed.
/// </summary>
public sealed class SetColorBalanceAction : IEditCommand
{
    /// <summary>
    /// Each constructor with arguments sets one of sceneAdd and vcDevAdd and leaves the other at
    /// its unset value.
    /// </summary>
    private VideoElementRef sceneAdd = VideoElementRef.Unset;
    private ElementKey vcDevAdd = ElementKey.Empty();
    private int newIndex = -1;
    /// <summary>
    /// Stays -1 until RememberOrigValue or CopyOrigValue fills it, and RememberOrigValue leaves it
    /// unchanged for a device with neither output nor layer.
    /// </summary>
    private int origIndex = -1;

    public SetColorBalanceAction() { }

    public SetColorBalanceAction(VideoElementRef aSceneAdd, int aNewIndex)
    {
        sceneAdd = aSceneAdd;
        newIndex = aNewIndex;
    }

    public SetColorBalanceAction(ElementKey aVCDevAdd, int aNewIndex)
    {
        vcDevAdd = aVCDevAdd;
        newIndex = aNewIndex;
    }

    public override string TypeName { get { return "SetColorBalance"; } }

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext execContext)
    {
        return "Set color balance";
    }

    public override void Clear()
    {
        sceneAdd = VideoElementRef.Unset;
        vcDevAdd = ElementKey.Empty();
        newIndex = -1;
        origIndex = -1;
    }

    public override void Copy(IEditCommand actionTo)
    {
        Clear();
        SetColorBalanceAction action = actionTo as SetColorBalanceAction;
        sceneAdd = action.sceneAdd;
        vcDevAdd = action.vcDevAdd;
        newIndex = action.newIndex;
        origIndex = action.origIndex;
    }

    public override IEditCommand Clone()
    {
        SetColorBalanceAction copy = new SetColorBalanceAction();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(ActionContext execContext)
    {
        if (sceneAdd != VideoElementRef.Unset)
        {
            var scene = execContext.Workspace.GetScene(sceneAdd);
            scene.ColorBalanceIndex = newIndex;
        }
        else if (vcDevAdd != ElementKey.Empty())
        {
            var vcDev = execContext.Workspace.GetVCDevice(vcDevAdd);
            // The device output takes priority over the layer, in the same order RememberOrigValue
            // reads them.
            if (vcDev.devOutput != null)
                vcDev.devOutput.ColorBalanceIndex = newIndex;
            else if (vcDev.Layer != null)
                vcDev.Layer.ColorBalanceIndex = newIndex;
        }

        var wnd = execContext.NewShellWindow;
        if (wnd != null)
        {
            var activeView = wnd.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
            activeView?.Refresh();
        }
    }

    public override void InvExecute(ActionContext execContext)
    {
        if (sceneAdd != VideoElementRef.Unset)
        {
            var scene = execContext.Workspace.GetScene(sceneAdd);
            scene.ColorBalanceIndex = origIndex;
        }
        else if (vcDevAdd != ElementKey.Empty())
        {
            var vcDev = execContext.Workspace.GetVCDevice(vcDevAdd);
            if (vcDev.devOutput != null)
                vcDev.devOutput.ColorBalanceIndex = origIndex;
            else if (vcDev.Layer != null)
                vcDev.Layer.ColorBalanceIndex = origIndex;
        }

        var wnd = execContext.NewShellWindow;
        if (wnd != null)
        {
            var activeView = wnd.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
            activeView?.Refresh();
        }
    }

    public override void RememberOrigValue(ActionContext execContext)
    {
        if (sceneAdd != VideoElementRef.Unset)
        {
            var scene = execContext.Workspace.GetScene(sceneAdd);
            origIndex = scene.ColorBalanceIndex;
            return;
        }
        if (vcDevAdd != ElementKey.Empty())
        {
            var vcDev = execContext.Workspace.GetVCDevice(vcDevAdd);
            if (vcDev.devOutput != null)
                origIndex = vcDev.devOutput.ColorBalanceIndex;
            else if (vcDev.Layer != null)
                origIndex = vcDev.Layer.ColorBalanceIndex;
        }
    }

    public override bool CopyOrigValue(IEditCommand actionFrom)
    {
        // Returns false without copying when the other action targets a different scene or device.
        if (!this.CompareProperty(actionFrom))
            return false;

        SetColorBalanceAction action = actionFrom as SetColorBalanceAction;
        origIndex = action.origIndex;
        return true;
    }

    public override bool CompareProperty(IEditCommand action)
    {
        if (action.TypeName != this.TypeName)
            return false;

        SetColorBalanceAction aAction = action as SetColorBalanceAction;
        // Both addresses must match, and newIndex is ignored, so two changes to the same target
        // compare equal whatever index each sets.
        if (aAction.vcDevAdd == vcDevAdd && aAction.sceneAdd == sceneAdd)
            return true;
        return false;
    }
}
