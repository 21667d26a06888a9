/*
 * Renames a library group as an undoable edit-library command. Copy and Clone carry the group
 * index and the new name, and Execute writes that name into the library group at the index. After
 * that it refreshes the new shell window's active view or, if there is none, redraws the last
 * opened window.
 */
using LSS.SystemUtils;
using LSS.Labeling;
using LSS.GUI.MainWindow.MenuBar.ShowsMenu;

public sealed class RenameGroupCommand : IEditCommand
{
    int index;
    string name;

    //implementation of abstract methods
    public override string TypeName
    {
        get
        {
            return "SetLibGroupName";
        }
    }

    public override ActionKind ActionType => ActionKind.EditLibrary;

    public override void Clear()
    {
        this.index = -1;
    }

    public override void Copy(IEditCommand action)
    {
        Clear();

        var a = (RenameGroupCommand)action;
        this.index = a.index;

        this.name = a.name;
    }
    public override IEditCommand Clone()
    {
        var a = new RenameGroupCommand();
        a.Copy(this);
        return a;
    }

    public override void Execute(ActionContext runner)
    {
        var LIB = runner.Library;

        // Groups is indexed directly, so the index must be a valid position; the -1 that Clear
        // sets is not.
        var g = LIB.Groups[index];
        g.Name = this.name;

        var NSW = runner.NewShellWindow;
        if (NSW != null)
        {
            NSW.ActiveView?.Refresh();
        }
        else
        {
            var LSSW = runner.LastOpenedWindow;
            if (LSSW != null)
            {
                LSSW.Redraw();
            }
        }
    }
}
