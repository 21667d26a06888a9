/*
 * Defines an undoable edit command that removes a library group by its index, and makes the type
 * available across the project under two more alias names. Execute clears the group's previews,
 * removes the group, then refreshes whichever window is in use.
 */
global using RemoveLibGroupEffect = IndexPosition;
global using GroupRemovalAct = IndexPosition;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;

/// <summary>
/// Remove a library group.
/// </summary>
public sealed class IndexPosition : IEditCommand
{
    /// <summary>
    /// -1 means no group is set; Clear resets it to this value.
    /// </summary>
    private int mGroupIndex = -1;
    /* Constructor */

    public IndexPosition()
    {
    }

    public IndexPosition(int index)
    {
        mGroupIndex = index;
    }

    /* Action Interface */

    public override string TypeName => "RemoveLibGroup";

    public override ActionKind ActionType => ActionKind.EditLibrary;

    public override void Clear()
    {
        mGroupIndex = -1;
    }

    public override void Copy(IEditCommand action)
    {
        Clear();

        // The cast throws if the action is a different command type.
        IndexPosition cmd = (IndexPosition)action;

        mGroupIndex = cmd.mGroupIndex;
    }

    public override IEditCommand Clone()
    {
        IndexPosition result = new();
        result.Copy(this);
        return result;
    }

    public override void Execute(ActionContext context)
    {
        AnimationLibrary2 lib = context.Library;

        // Previews are removed before the group while the index still refers to that group; after
        // RemoveAt, every later group moves down one index.
        LSS.GUI.AnimationLibrary.ALPreviewManager.RemoveAllPreviewsForGroup(mGroupIndex);
        
        lib.Groups.RemoveAt(mGroupIndex);

        // The new shell's active view is refreshed when a shell exists; otherwise the last opened
        // window, if any, is redrawn.
        ShellWindow shell = context.NewShellWindow;
        if (shell != null)
        {
            shell.ActiveView?.Refresh();
        }
        else
        {
            LSSWindow window = context.LastOpenedWindow;

            window?.Redraw();
        }
    }
}
