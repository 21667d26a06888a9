/*
 * Undoable library edit that adds a new animation group with the stored name to the context's
 * library, then repaints the display. It repaints the active view of the new shell window when one
 * exists, otherwise the last opened window. The global alias lets the longer name refer to this
 * same class.
 */
global using AddLibraryGroupAction = AddLibGroupAction;
[ByteTag(1)]
public sealed class AddLibGroupAction : IEditCommand
{
    public AddLibGroupAction() { }

    public AddLibGroupAction(string name)
    {
        _Name = name;
    }

    public override string TypeName => "AddLibGroup";

    public override ActionKind ActionType => ActionKind.EditLibrary;

    private string _Name;

    public override void Clear()
    {
        _Name = "";
    }

    public override void Copy(IEditCommand action)
    {
        Clear();
        // The cast throws if the given command is of another type.
        var v = (AddLibGroupAction)action;
        _Name = v._Name;
    }

    public override IEditCommand Clone()
    {
        var v = new AddLibGroupAction();
        v.Copy(this);

        return v;
    }


    public override void Execute(ActionContext oper_data)
    {
        var lib = oper_data.Library;
        lib.Groups.Add(new AnimationGroup(_Name));

        var shell_window = oper_data.NewShellWindow;
        if (shell_window is not null)
        {
            shell_window.ActiveView?.Refresh();
        }
        else
        {
            var lss_window = oper_data.LastOpenedWindow;
            lss_window?.Redraw();
        }
    }
}
