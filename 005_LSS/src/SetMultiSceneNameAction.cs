/*
 * Sets the name of the multi-scene being edited as an undoable command. RememberOrigValue stores
 * the current name in PrevSourceReturn, Execute applies PrevSource, and InvExecute restores the
 * stored name. Each direction then refreshes the controls of the last opened window so the new
 * name shows.
 */
#region GUI

#region Plugins

public sealed class SetMultiSceneNameAction : CommandBase2
{
    private string? PrevSource;
    private string? PrevSourceReturn;

    public override string TypeName => "SetMultiSceneName";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel MasterController)
    {
        return "Set name " + this.PrevSource;
    }

    public override void Clear()
    {
        // Clearing sets both names to empty strings rather than null.
        this.PrevSource = string.Empty;
        this.PrevSourceReturn = string.Empty;
    }

    public override void Copy(CommandBase2 Obj)
    {
        Clear();

        // Obj must be a SetMultiSceneNameAction, otherwise the null-forgiving dereference below
        // throws.
        var lsAct = Obj as SetMultiSceneNameAction;

        this.PrevSource = lsAct!.PrevSource;
        this.PrevSourceReturn = lsAct.PrevSourceReturn;
    }

    public override CommandBase2 Clone()
    {
        var Res = new SetMultiSceneNameAction();

        Res.Copy(this);

        return Res;
    }

    public override void Execute(MainViewModel loMasterController)
    {
        // Assumes MultiSceneForEdit and LastOpenedWindow are both set when the command runs.
        loMasterController.MultiSceneForEdit.Name = this.PrevSource;
        loMasterController.LastOpenedWindow.UpdateControls();
    }

    public override void InvExecute(MainViewModel loMasterController)
    {
        loMasterController.MultiSceneForEdit.Name = this.PrevSourceReturn;
        loMasterController.LastOpenedWindow.UpdateControls();
    }

    public override void RememberOrigValue(MainViewModel MasterController)
    {
        this.PrevSourceReturn = MasterController.MultiSceneForEdit.Name;
    }

    public override bool CopyOrigValue(CommandBase2 actionNode)
    {
        if (!CompareProperty(actionNode))
            return false;

        var atTitle = actionNode as SetMultiSceneNameAction;

        // Only the original name is copied; this command keeps its own new name.
        this.PrevSourceReturn = atTitle!.PrevSourceReturn;

        return true;
    }

    public override bool CompareProperty(CommandBase2 actionNode)
    {
        return actionNode.TypeName == TypeName;
    }
}

#endregion

#endregion
