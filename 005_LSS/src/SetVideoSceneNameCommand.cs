/*
 * Undoable edit that renames the video scene being edited in the main view model and refreshes
 * whichever UI shows it. Execute writes the new name and InvExecute writes the name captured by
 * RememberOrigValue. Each then refreshes either the new shell's scene view or the last opened
 * window.
 */
global using SetVideoSceneNameAction = SetVideoSceneNameCommand;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.VideoSceneWindow;

public sealed class SetVideoSceneNameCommand : CommandBase2
{
    private string _Name;

    private string _OrigName;

    public SetVideoSceneNameCommand()
    {
    }

    public SetVideoSceneNameCommand(string name)
    {
        _Name = name;
    }

    public override string TypeName
    {
        get
        {
            return "SetVideoSceneName";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    public override string GenerateDescription(MainViewModel Context)
    {
        return "Set name " + _Name;
    }

    /// <summary>
    /// Sets both names to empty strings. The parameterless constructor leaves them null until Clear
    /// or Copy runs.
    /// </summary>
    public override void Clear()
    {
        _Name = "";

        _OrigName = "";
    }

    public override void Copy(CommandBase2 Template)
    {
        Clear();

        // The template must be a SetVideoSceneNameCommand: for any other type the as-cast gives
        // null and the next line throws.
        SetVideoSceneNameCommand SetSceneNameActionTemplate = Template as SetVideoSceneNameCommand;

        _Name = SetSceneNameActionTemplate._Name;

        _OrigName = SetSceneNameActionTemplate._OrigName;
    }

    public override CommandBase2 Clone()
    {
        CommandBase2 clone_VideoSceneNameAction = new SetVideoSceneNameCommand();

        clone_VideoSceneNameAction.Copy(this);

        return clone_VideoSceneNameAction;
    }

    public override void Execute(MainViewModel Context)
    {
        Context.VideoSceneForEdit.Name = _Name;

        ShellWindow? NewShellWindow = Context.NewShellWindow;

        // When the new shell exists, only it is refreshed, and only if its active view is a
        // VideoSceneView. The last opened window is updated only when there is no new shell.
        if (NewShellWindow != null)
        {
            VideoSceneView? SceneView = NewShellWindow.ActiveView as VideoSceneView;

            if (SceneView != null)
            {
                SceneView.Refresh();
            }

            return;
        }

        LSSWindow? LastOpenedWindow = Context.LastOpenedWindow;

        if (LastOpenedWindow != null)
        {
            LastOpenedWindow.UpdateControls();
        }
    }

    public override void InvExecute(MainViewModel Context)
    {
        Context.VideoSceneForEdit.Name = _OrigName;

        ShellWindow? NewShellWindow = Context.NewShellWindow;

        if (NewShellWindow != null)
        {
            VideoSceneView? SceneView = NewShellWindow.ActiveView as VideoSceneView;

            if (SceneView != null)
            {
                SceneView.Refresh();
            }

            return;
        }

        LSSWindow? LastOpenedWindow = Context.LastOpenedWindow;

        if (LastOpenedWindow != null)
        {
            LastOpenedWindow.UpdateControls();
        }
    }

    public override void RememberOrigValue(MainViewModel Context)
    {
        _OrigName = Context.VideoSceneForEdit.Name;
    }

    /// <summary>
    /// Takes the template's original name but keeps this command's new name, so the pair undoes to
    /// the template's starting name. For a command with another TypeName it returns false and
    /// changes nothing.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 Template)
    {
        if (!CompareProperty(Template))
        {
            return false;
        }

        SetVideoSceneNameCommand SetSceneNameActionTemplate = Template as SetVideoSceneNameCommand;

        _OrigName = SetSceneNameActionTemplate._OrigName;

        return true;
    }

    public override bool CompareProperty(CommandBase2 With)
    {
        CommandBase2 SetSceneNameActionTemplate = With;

        return SetSceneNameActionTemplate.TypeName == TypeName;
    }
}
