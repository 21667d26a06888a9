/*
 * Undoable command that adds a grid: Execute appends the stored grid to the workspace grids and
 * InvExecute removes the last grid. After each step it refreshes the mapping view when the new
 * shell shows one; otherwise it updates the open MappingWindow and redraws its strip editor.
 */
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;

public sealed partial class GridItemCommand : IEditCommand
{
    /// <summary>
    /// Copy shares this reference rather than cloning it, so clones add the same grid object.
    /// </summary>
    private PlotElement origGrid;

    public GridItemCommand(PlotElement origGrid)
    {
        this.origGrid = origGrid;
    }

    public override string TypeName => "AddGrid";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext context)
    {
        return "Add grid";
    }
    
    public override void Clear()
    {
        this.origGrid = null;
    }

    public override void Copy(IEditCommand action1)
    {
        this.Clear();

        var action = (GridItemCommand)action1;
        this.origGrid = action.origGrid;
    }

    public override IEditCommand Clone()
    {
        var action = new GridItemCommand();

        action.Copy(this);

        return action;
    }

    public override void Execute(ActionContext context)
    {
        var weGrids = context.WEGrids;

        weGrids.AddGrid(this.origGrid);

        var shellWindow = context.NewShellWindow;
        if (shellWindow is not null)
        {
            if (shellWindow.ActiveView is MappingView mappingView)
            {
                mappingView.Refresh();
                // The new shell's mapping view was refreshed, so the MappingWindow update is
                // skipped.
                return;
            }
        }

        // Returns without refreshing anything when no MappingWindow is open.
        if (context.FindOpenedWindowByType(typeof (MappingWindow)) is not MappingWindow mappingWindow) return;
        var stripEditorUC = mappingWindow.StripEditorDockWindow.UC;
        mappingWindow.UpdateControls();
        stripEditorUC.Redraw();
    }

    public override void InvExecute(ActionContext context)
    {
        var grids = context.WEGrids;

        // Undo depends on the added grid still being last in the list, which needs at least one
        // grid.
        grids.RemoveGrid(grids.Grids.Count - 1);

        var shellWindow = context.NewShellWindow;
        if (shellWindow is not null)
        {
            if (shellWindow.ActiveView is MappingView mappingView)
            {
                mappingView.Refresh();
                return;
            }
        }

        if (context.FindOpenedWindowByType(typeof (MappingWindow)) is not MappingWindow mappingWindow) return;
        var stripEditorUC = mappingWindow.StripEditorDockWindow.UC;
        mappingWindow.UpdateControls();
        stripEditorUC.Redraw();
    }
}
