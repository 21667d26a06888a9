/*
 * Records renaming the strip scene being edited as an undoable command. RememberOrigValue must run
 * before Execute so that InvExecute has the earlier name to restore. Execute and InvExecute both
 * act on whichever strip scene is open for editing at the time of the call and then refresh the
 * open window. CopyOrigValue and CompareProperty let one rename command take over another's
 * remembered original name.
 */
global using RenameSceneCommand2 = SetStripSceneNameAction;
using LSS.GUI.NewDesign.StripSceneWindow;

public sealed class SetStripSceneNameAction : CommandBase2
{
    private string m_newName;
    private string m_origName;

    public SetStripSceneNameAction()
    { }

    /// <summary>
    /// m_origName stays null until RememberOrigValue or Copy fills it.
    /// </summary>
    public SetStripSceneNameAction(string newName)
    {
        m_newName = newName;
    }

    public override string TypeName { get { return "SetStripSceneName"; } }
    public override ActionKind ActionType { get { return ActionKind.Edit; } }

    public override void Clear()
    {
        this.m_newName = "";
        this.m_origName = "";
    }

    public override void Copy(CommandBase2 p_command)
    {
        this.Clear();
        SetStripSceneNameAction command = p_command as SetStripSceneNameAction;
        this.m_newName = command.m_newName;
        this.m_origName = command.m_origName;
    }
    public override CommandBase2 Clone()
    {
        SetStripSceneNameAction command = new SetStripSceneNameAction();
        command.Copy(this);
        return command;
    }

    //Do the command
    public override void Execute(MainViewModel p_param)
    {
        p_param.StripSceneForEdit.Name = this.m_newName;

        // The new shell takes precedence and returns early even when its active view is not a
        // strip scene view.
        var shellWindow = p_param.NewShellWindow;
        if (shellWindow != null)
        {
            StripSceneView view = shellWindow.ActiveView as StripSceneView;
            if (view != null)
                view.Refresh();
            return;
        }

        LSS.GUI.LSSWindow lSSWindow = p_param.LastOpenedWindow;
        if (lSSWindow != null)
        {
            lSSWindow.UpdateControls();
        }
    }
    //Take the backuped things from the Do state
    public override void InvExecute(MainViewModel p_param)
    {
        p_param.StripSceneForEdit.Name = this.m_origName;

        var shellWindow = p_param.NewShellWindow;
        if (shellWindow != null)
        {
            StripSceneView view = shellWindow.ActiveView as StripSceneView;
            if (view != null)
                view.Refresh();
            return;
        }

        LSS.GUI.LSSWindow lSSWindow = p_param.LastOpenedWindow;
        if (lSSWindow != null)
        {
            lSSWindow.UpdateControls();
        }
    }

    public override string GenerateDescription(MainViewModel p_param)
    {
        // For example, a new name of Intro gives "Set name Intro".
        string strResult = "Set name " + this.m_newName;

        return strResult;
    }

    //BackUp the RestoreState Value
    public override void RememberOrigValue(MainViewModel p_param)
    {
        this.m_origName = p_param.StripSceneForEdit.Name;
    }
    public override bool CopyOrigValue(CommandBase2 p_command)
    {
        // Only the original name is taken, so the receiving command keeps its own new name but
        // reverts to the other command's starting name.
        if (!CompareProperty(p_command))
            return false;

        SetStripSceneNameAction command = p_command as SetStripSceneNameAction;
        this.m_origName = command.m_origName;

        return true;
    }
    //Compare the properties and the state before this command
    public override bool CompareProperty(CommandBase2 p_command)
    {
        // Matches on type name alone, so any two rename commands compare equal whatever names they
        // hold.
        return (p_command.TypeName == this.TypeName);
    }
}
