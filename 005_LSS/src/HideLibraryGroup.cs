/*
 * An undoable-library command that collapses one library group, chosen by its index. Execute marks
 * the group collapsed and then refreshes the new shell's active view when one exists. Otherwise it
 * updates the controls of the last opened window.
 */
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;

public sealed class HideLibraryGroup : CommandBase2
{
    /// <summary>
    /// -1 is the cleared state; Execute needs an index that is valid in library.Groups.
    /// </summary>
    private int groupIndex = -1;

    public HideLibraryGroup()
    {
    }

    public HideLibraryGroup(int groupIndex)
    {
        this.groupIndex = groupIndex;
    }

    public override string TypeName
    {
        get { return "HideLibGroup"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.EditLibrary; }
    }

    public override void Clear()
    {
        groupIndex = -1;
    }

    public override void Copy(CommandBase2 source)
    {
        Clear();
        HideLibraryGroup other = (HideLibraryGroup)source;
        groupIndex = other.groupIndex;
    }

    public override CommandBase2 Clone()
    {
        HideLibraryGroup copy = new HideLibraryGroup();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel context)
    {
        AnimationLibrary2 library = context.Library;
        library.Groups[groupIndex].IsExpandedControl = false;

        ShellWindow shell = context.NewShellWindow;
        if (shell != null)
        {
            // When a new shell exists it takes precedence, and the return skips the older window
            // path.
            shell.ActiveView?.Refresh();
            return;
        }

        LSSWindow window = context.LastOpenedWindow;
        if (window != null)
        {
            window.UpdateControls();
        }
    }
}
