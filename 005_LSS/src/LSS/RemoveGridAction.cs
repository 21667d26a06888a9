/*
 * An undoable grid removal. RememberOrigValue must run before Execute, so that removedGrid holds a
 * clone of the grid at gridIndex. Execute passes the index to WEGrids.jpq. InvExecute passes the
 * index and a fresh clone of the snapshot to jpp. Both refresh the active MappingView, if there is
 * one.
 */
global using RemoveGridAction = LSS.RemoveGridAction;
namespace LSS;

public sealed class RemoveGridAction : CommandBase2 {
    private AnnotationElement removedGrid;
    /// <summary>
    /// -1 means no index has been set; Clear restores it.
    /// </summary>
    private int gridIndex = -1;
    public RemoveGridAction() {
    }

    public RemoveGridAction(
        int index
    ) {
        gridIndex = index;
    }

    public override string TypeName => "RemoveGrid";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel model) {
        return "Remove grid";
    }

    public override void Clear() {
        gridIndex = -1;
        removedGrid = null;
    }

    public override void Copy(CommandBase2 source) {
        Clear();
        var n = (RemoveGridAction)source;
        gridIndex = n.gridIndex;
        // The snapshot reference is shared with the source. InvExecute clones it before each use,
        // so the shared object itself is never inserted.
        removedGrid = n.removedGrid;
    }

    public override CommandBase2 Clone() {
        RemoveGridAction copy = new RemoveGridAction();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel model) {
        Avalonia.Collections.AvaloniaList<AnnotationElement> ls = model.WEGrids.Grids;
        var g = ls[gridIndex];

        model.WEGrids.jpq(gridIndex);
        // A refresh happens only when a shell window exists and its active view is a MappingView.
        var sh_w = model.NewShellWindow;
        if (sh_w != null) {
            GUI.NewDesign.Mapping.MappingView m;
            m = sh_w.ActiveView as GUI.NewDesign.Mapping.MappingView;
            if (m != null) {
                m.Refresh();
            }
        }
    }

    public override void InvExecute(MainViewModel model) {
        // Cloning on every undo lets repeated undo/redo cycles each insert a separate instance.
        model.WEGrids.jpp(gridIndex, removedGrid.Clone());
        var sh_w = model.NewShellWindow;
        if (sh_w != null) {
            GUI.NewDesign.Mapping.MappingView m;
            m = sh_w.ActiveView as GUI.NewDesign.Mapping.MappingView;
            if (m != null) {
                m.Refresh();
            }
        }
    }

    public override void RememberOrigValue(MainViewModel model) {
        // The snapshot is a clone, so later edits to the live grid don't change what undo
        // restores.
        removedGrid = model.WEGrids.Grids[gridIndex].Clone();
    }
}
