/*
 * Undo-stack command that, when executed, sets the library group at libGroupId to expanded and
 * then refreshes the UI, preferring the new shell window's active view and otherwise updating the
 * last opened window.
 */
using LSS.GUI;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

public sealed class MoveGroupDownCommand : IEditCommand
{
    private int libGroupId = -1;

    public MoveGroupDownCommand()
    {
    }

    public MoveGroupDownCommand(int libGroupId)
    {
        this.libGroupId = libGroupId;
    }

    public override string TypeName => "ShowLibGroup";

    public override ActionKind ActionType => ActionKind.EditLibrary;

    public override void Clear()
    {
        libGroupId = -1;
    }

    public override void Copy(IEditCommand other)
    {
        Clear();
        MoveGroupDownCommand cp = (MoveGroupDownCommand)other;
        libGroupId = cp.libGroupId;
    }

    public override IEditCommand Clone()
    {
        MoveGroupDownCommand result = new MoveGroupDownCommand();
        result.Copy(this);
        return result;
    }

    public override void Execute(ActionContext ctx)
    {
        AnimationLibrary2 lib = ctx.Library;
        // libGroupId indexes lib.Groups directly; the parameterless constructor and Clear leave it
        // at -1.
        lib.Groups[libGroupId].IsExpandedControl = true;
        ShellWindow shellWindow = ctx.NewShellWindow;
        // The shell window path returns early, so the last opened window is updated only when no
        // shell window exists.
        if (shellWindow != null)
        {
            shellWindow.ActiveView?.Refresh();
            return;
        }
        LSSWindow lssWindow = ctx.LastOpenedWindow;
        if (lssWindow != null)
            lssWindow.UpdateControls();
    }
}
