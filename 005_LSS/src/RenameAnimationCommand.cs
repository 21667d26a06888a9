/*
 * Renames one animation in the library. The AddressKind id selects it: Universe indexes the group
 * and Channel indexes the animation within that group. After renaming, it refreshes the shell's
 * active view if a shell window exists, and otherwise redraws the last opened window.
 */
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Windows;
using FenbeRa;

public sealed class RenameAnimationCommand : IEditCommand
{
    AddressKind animNameId;
    string name;

    public override string TypeName { get { return "SetLibAnimName"; } }

    public override ActionKind ActionType { get { return ActionKind.EditLibrary; } }

    /// <summary>
    /// Only the id is reset; name keeps its value until Copy overwrites it.
    /// </summary>
    public override void Clear()
    {
        animNameId.Reset();
    }

    public override void Copy(IEditCommand command)
    {
        Clear();

        RenameAnimationCommand sce = (RenameAnimationCommand)command;

        animNameId = sce.animNameId;
        name = sce.name;
    }

    public override IEditCommand Clone()
    {
        RenameAnimationCommand sce = new RenameAnimationCommand();
        sce.Copy(this);
        return sce;
    }

    public override void Execute(ActionContext union)
    {
        var lib = union.Library;
        // Universe selects the group and Channel selects the animation inside it.
        AnimationGroup group = lib.Groups[animNameId.Universe];
        LibraryAnimation lib_strip = group.Animations[animNameId.Channel];
        lib_strip.Name = name;

        var newWindow = union.NewShellWindow;
        
        // The shell path returns early, so the last opened window is redrawn only when there is no
        // shell window.
        if (newWindow is not null)
        {
            newWindow.ActiveView?.Refresh();
            return;
        }

        var window = union.LastOpenedWindow;
        window?.Redraw();
    }
}
