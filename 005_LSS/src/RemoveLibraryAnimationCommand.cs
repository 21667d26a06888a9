/*
 * Removes one animation from the library at a grid cell. The cell's row selects the group and its
 * column selects the animation within that group. The preview is dropped before the list entry is
 * removed. The refresh prefers the new shell window and falls back to redrawing the last opened
 * window.
 */
using LSS.GUI.AnimationLibrary;

public sealed class RemoveLibraryAnimationCommand : CommandBase2
{
    #region Constants and fields

    private GridCell2 cell = new GridCell2();

    #endregion

    #region Constructors

    public RemoveLibraryAnimationCommand()
    {
    }

    public RemoveLibraryAnimationCommand(GridCell2 cell)
    {
        this.cell = cell;
    }

    #endregion

    #region Public Properties

    public override string TypeName => "RemoveLibAnim";

    public override ActionKind ActionType => ActionKind.EditLibrary;

    #endregion

    #region Public Methods

    public override void Clear()
    {
        // Reset changes the cell object this command currently holds, in place.
        cell.Reset();
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();
        var source = (RemoveLibraryAnimationCommand)other;
        cell = source.cell;
    }

    public override CommandBase2 Clone()
    {
        var copy = new RemoveLibraryAnimationCommand();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel model)
    {
        var library = model.Library;
        var group = library.Groups[cell.row];
        // The preview is removed first, while the cell still refers to the animation that is about
        // to be removed.
        ALPreviewManager.RemovePreview(cell);
        group.Animations.RemoveAt(cell.column);

        var shellWindow = model.NewShellWindow;
        if (shellWindow != null)
        {
            shellWindow.ActiveView?.Refresh();
            // Returning here means the last opened window is not redrawn when a shell window
            // exists.
            return;
        }

        model.LastOpenedWindow?.Redraw();
    }

    #endregion
}
