/*
 * Undoable rename of the strip scene being edited. Execute sets the new name and InvExecute the
 * remembered one, and both then refresh the scene view in the new shell, or else the last opened
 * window's controls.
 */
using Avalonia.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.StripSceneWindow;

public sealed class RenameSceneCommand2 : IEditCommand
{
    private string newvalue;
    private string oldvalue;
    public override string TypeName => "SetStripSceneName";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext ap)
    {
        return "Set name " + newvalue;
    }

    public override void Clear()
    {
        newvalue = "";
        oldvalue = "";
    }

    /// <summary>
    /// a must be a RenameSceneCommand2; any other type leaves A null and the next line throws.
    /// </summary>
    public override void Copy(IEditCommand a)
    {
        Clear();
        var A = a as RenameSceneCommand2;
        newvalue = A.newvalue;
        oldvalue = A.oldvalue;
    }

    public override IEditCommand Clone()
    {
        var ls = new RenameSceneCommand2();
        ls.Copy(this);
        return ls;
    }

    public override void Execute(ActionContext ap)
    {
        ap.StripSceneForEdit.Name = newvalue;
        var xShellWindow = ap.NewShellWindow;
        if (xShellWindow != null)
        {
            if (xShellWindow.ActiveView is StripSceneView view)
            {
                view.Refresh();
            }
        }
        else
        {
            ap.LastOpenedWindow?.UpdateControls();
        }
    }

    public override void InvExecute(ActionContext ap)
    {
        ap.StripSceneForEdit.Name = oldvalue;
        var xShellWindow = ap.NewShellWindow;
        if (xShellWindow != null)
        {
            if (xShellWindow.ActiveView is StripSceneView view)
            {
                view.Refresh();
            }
        }
        else
        {
            ap.LastOpenedWindow?.UpdateControls();
        }
    }

    public override void RememberOrigValue(ActionContext ap)
    {
        // This must run before Execute so that undo has a name to restore.
        oldvalue = ap.StripSceneForEdit.Name;
    }

    /// <summary>
    /// Taking the other command's old name means undo restores the name from before that earlier
    /// command.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand astbase)
    {
        if (!CompareProperty(astbase))
        {
            return false;
        }

        var ast = astbase as RenameSceneCommand2;
        oldvalue = ast.oldvalue;
        return true;
    }

    /// <summary>
    /// Any two renames match by type name alone, whatever scene they edit.
    /// </summary>
    public override bool CompareProperty(IEditCommand act)
    {
        return act.TypeName == TypeName;
    }
}
