/*
 * Records an undoable change of the selected grid index. RememberOrigValue stores the context's
 * current SelGridIndex before Execute writes the new one, and InvExecute writes the stored value
 * back. Both directions branch on whether the shell's active view is a MappingView: if it is, they
 * work with its Workspace and refresh it; if not, they go through the docked MappingWindow and its
 * strip editor. An index of -1 means no grid is selected.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.Mapping;
using ReactiveUI;
using System.Linq;

public sealed class SelectGridCommand : IEditCommand
{
    /// <summary>
    /// Both fields default to -1, the value meaning no selection. iSelIndex is the target of
    /// Execute and iOrigSelIndex is the value captured for InvExecute.
    /// </summary>
    int iSelIndex = -1, iOrigSelIndex = -1;

    public override string TypeName => "SelectGrid";
    public override ActionKind ActionType => ActionKind.Select;

    public override string GenerateDescription(ActionContext exec)
    {
        // The description depends only on the target index, so a command built with -1 reads as an
        // unselect.
        return iSelIndex == -1 ? "Unselect grid" : "Select grid";
    }

    public SelectGridCommand()
    {
    }

    public SelectGridCommand(int index)
    {
        if (index != -1)
            iSelIndex = index;
    }

    public override void Clear()
    {
        iSelIndex = -1;
        iOrigSelIndex = -1;
    }

    public override void Copy(IEditCommand other)
    {
        Clear();

        // The cast throws if other is not a SelectGridCommand.
        SelectGridCommand command = (SelectGridCommand)other;

        iSelIndex = command.iSelIndex;
        iOrigSelIndex = command.iOrigSelIndex;
    }

    public override IEditCommand Clone()
    {
        SelectGridCommand commandClone = new SelectGridCommand();
        commandClone.Copy(this);
        return commandClone;
    }

    public override void Execute(ActionContext exec)
    {
        MappingView? mappingview = exec.NewShellWindow?.ActiveView as MappingView;
        if (mappingview is not null)
        {
            if (iSelIndex == -1)
            {
                mappingview.Workspace.SelectedGrid = null;
            }
            else
            {
                // ElementAtOrDefault returns null for an index past the end, for example 5 in a
                // three-grid list. In that case the workspace selection is left as it was, while
                // SelGridIndex below still becomes 5.
                var grid = exec.WEGrids.Grids.ElementAtOrDefault(iSelIndex);
                if (grid != null)
                    mappingview.Workspace.SelectGrid(grid);
            }

            // The change is raised explicitly so bindings on SelGridIndex see the new value before
            // the view refreshes.
            exec.SelGridIndex = iSelIndex;
            exec.RaisePropertyChanged(nameof(exec.SelGridIndex));
            mappingview.Refresh();
        }
        else
        {
            var win = exec.GetDockWindow(typeof(MappingWindow)) as MappingWindow;
            var sec = win.StripEditorDockWindow.UC;
            exec.SelGridIndex = iSelIndex;
            exec.RaisePropertyChanged(nameof(exec.SelGridIndex));
            win.UpdateControls();
            sec.Redraw();
        }
    }

    public override void InvExecute(ActionContext exec)
    {
        MappingView? mappingview = exec.NewShellWindow?.ActiveView as MappingView;
        if (mappingview is not null)
        {
            exec.SelGridIndex = iOrigSelIndex;
            exec.RaisePropertyChanged(nameof(exec.SelGridIndex));
            mappingview.Refresh();
        }
        else
        {
            var win = exec.GetDockWindow(typeof(MappingWindow)) as MappingWindow;
            var sec = win.StripEditorDockWindow.UC;
            exec.SelGridIndex = iOrigSelIndex;
            exec.RaisePropertyChanged(nameof(exec.SelGridIndex));
            win.UpdateControls();
            sec.Redraw();
        }
    }

    public override void RememberOrigValue(ActionContext exec)
    {
        if (exec.NewShellWindow is null || (exec.NewShellWindow.ActiveView as MappingView) is null)
        {
            var win = exec.GetDockWindow(typeof(MappingWindow)) as MappingWindow;
            var _ = win.StripEditorDockWindow.UC;
        }
        // The index is read after the branch, so it is the one in effect before Execute runs.
        iOrigSelIndex = exec.SelGridIndex;
    }

    public override bool CopyOrigValue(IEditCommand cmd)
    {
        if (CompareProperty(cmd))
        {
            // When the other command is also a SelectGrid, the stored original is reset to -1 and
            // true is returned; any other type leaves it unchanged and returns false.
            iOrigSelIndex = -1;
            return true;
        }

        return false;
    }

    public override bool CompareProperty(IEditCommand cmd)
    {
        // Matches on TypeName alone, so any two SelectGrid commands compare equal whatever their
        // indices.
        return cmd.TypeName == TypeName;
    }
}
