/// <summary>
/// Command class for making edits to a grid on the Mapping Tab Grid Editor.
/// </summary>
public sealed class ChangeGridAction : CommandBase2
{
    /// <summary>
    /// Position in parent.WEGrids.Grids of the grid that Execute, InvExecute and RememberOrigValue
    /// address.
    /// </summary>
    private int gridIndex;
    /// <summary>
    /// Content applied by Execute through CopyFrom, so the list keeps its existing grid object and
    /// only that object's content changes.
    /// </summary>
    private AnnotationElement newGrid;
    /// <summary>
    /// Snapshot taken by RememberOrigValue or adopted through CopyOrigValue, and written back by
    /// InvExecute.
    /// </summary>
    private AnnotationElement origGrid;
    private string description;

    public override string TypeName => "ChangeGrid";

    public override ActionKind ActionType => ActionKind.Edit;

    #region CommandBase2 Methods

    /// <summary>
    /// Falls back to the fixed text only when description is exactly the empty string.
    /// </summary>
    public override string GenerateDescription(MainViewModel parent) => description != "" ? description : "Change grid";

    /// <summary>
    /// Drops both grids; description and gridIndex are left as they are.
    /// </summary>
    public override void Clear()
    {
        newGrid = null;
        origGrid = null;
    }

    public override void Copy(CommandBase2 source)
    {
        Clear();

        // The cast throws InvalidCastException when source is a different command type.
        ChangeGridAction other = (ChangeGridAction)source;

        // Both grids of the source must be set, since each is cloned here.
        newGrid = other.newGrid.Clone();
        origGrid = other.origGrid.Clone();
        description = other.description;
    }

    public override CommandBase2 Clone()
    {
        ChangeGridAction action = new ChangeGridAction();
        action.Copy(this);
        return action;
    }

    public override void Execute(MainViewModel parent)
    {
        // Applies the new content first, then redraws whichever editor shows it. The new-design
        // mapping view takes precedence over the classic MappingWindow, and with neither open only
        // the data changes.
        parent.WEGrids.Grids[gridIndex].CopyFrom(newGrid);

        if (parent.NewShellWindow is LSS.GUI.NewDesign.Shell.ShellWindow shell &&
                shell.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mappingView)
        {
            mappingView.RedrawEditor();
            mappingView.Workspace.RefreshSelectedGrid(isLoading: true); // Refresh highlighting on GridMappingView
        }
        else if (parent.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) is LSS.GUI.Mapping.MappingWindow mappingWindow)
        {
            var editor = mappingWindow.StripEditorDockWindow.UC;
            mappingWindow.UpdateControls();
            editor.Redraw();
        }
    }

    public override void InvExecute(MainViewModel parent)
    {
        if (parent.NewShellWindow is LSS.GUI.NewDesign.Shell.ShellWindow shell &&
                shell.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mappingView)
        {
            parent.WEGrids.Grids[gridIndex].CopyFrom(origGrid);
            mappingView.RedrawEditor();
            mappingView.Workspace.RefreshSelectedGrid(isLoading: true); // Refresh highlighting on GridMappingView
        }
        else if (parent.FindOpenedWindowOfType(typeof(LSS.GUI.Mapping.MappingWindow)) is LSS.GUI.Mapping.MappingWindow mappingWindow)
        {
            var editor = mappingWindow.StripEditorDockWindow.UC;
            parent.WEGrids.Grids[gridIndex].CopyFrom(origGrid);
            mappingWindow.UpdateControls();
            editor.Redraw();
        }
    }

    public override void RememberOrigValue(MainViewModel parent)
    {
        // Cloning keeps later edits to the live grid out of the undo snapshot.
        origGrid = parent.WEGrids.Grids[gridIndex].Clone();
    }

    public override bool CopyOrigValue(CommandBase2 source)
    {
        ChangeGridAction other = (ChangeGridAction)source;

        // Takes the source's snapshot as this command's undo state. Unlike Copy, the grid object
        // is shared rather than cloned, and the method always returns true.
        origGrid = other.origGrid;
        return true;
    }

    #endregion CommandBase2 Methods

    #region Local Methods

    /// <summary>
    /// Matches any command whose TypeName is ChangeGrid, without comparing grid index or content.
    /// </summary>
    public override bool CompareProperty(CommandBase2 nValue) =>
        nValue.TypeName != TypeName ? false : true;

    #endregion Local Methods
}
