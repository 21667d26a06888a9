global using AddStripOperation = SelectStripAction;
using System.Collections.Generic;

/// <summary>
/// Represents an action to select a strip.
/// </summary>
public sealed class SelectStripAction : CommandBase2
{
    /// <summary>
    /// Holds the selection that Execute applies. A -1 entry is never stored, so an action built
    /// from -1 applies an empty list.
    /// </summary>
    private List<int> _selectStripIndices = new();
    private List<int> _originalSelectStripIndices = new();

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectStripAction"/> class with no selected strip.
    /// </summary>
    public SelectStripAction()
    {
        // _selectStripIndices stays an empty list
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectStripAction"/> class with a selected strip index.
    /// </summary>
    /// <param name="selectStripIndex">The index of the selected strip.</param>
    public SelectStripAction(int selectStripIndex)
    {
        // -1 is dropped, so new SelectStripAction(-1) selects nothing.
        if (selectStripIndex != -1)
            _selectStripIndices.Add(selectStripIndex);
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="SelectStripAction"/> class with a selected strip indices.
    /// </summary>
    /// <param name="selectStripIndices">Lsit of indices of the selected strip.</param>
    public SelectStripAction(IList<int> selectStripIndices)
    {
        foreach (int index in selectStripIndices)
        {
            if (index != -1)
                _selectStripIndices.Add(index);
        }
    }

    /// <inheritdoc/>
    public override string TypeName => "SelectStrip";

    /// <inheritdoc/>
    public override ActionKind ActionType => ActionKind.Select;

    /// <inheritdoc/>
    public override void Clear()
    {
        _selectStripIndices.Clear();
        _originalSelectStripIndices.Clear();
    }

    /// <inheritdoc/>
    public override void Copy(CommandBase2 source)
    {
        Clear();

        // Throws InvalidCastException when the source is another action type.
        SelectStripAction selectStrip = (SelectStripAction)source;

        // Only the indices to apply are copied. The undo list stays empty after Clear until
        // RememberOrigValue or CopyOrigValue fills it.
        foreach (int index in selectStrip._selectStripIndices)
            _selectStripIndices.Add(index);
    }

    /// <inheritdoc/>
    public override CommandBase2 Clone()
    {
        SelectStripAction result = new();
        result.Copy(this);
        return result;
    }

    /// <inheritdoc/>
    public override void Execute(MainViewModel context)
    {
        // Execute adds to the current selection, while InvExecute replaces the whole selection
        // with the remembered list.
        context.AddSelectedStrips(_selectStripIndices);

        // force refresh 
        if (context.NewShellWindow is not null)
        {
            // Only a strip scene view or a mapping view is refreshed. Any other active view is
            // left as it is.
            if (context.NewShellWindow.ActiveView is LSS.GUI.NewDesign.StripSceneWindow.StripSceneView stripSceneView)
                stripSceneView.Refresh();
            else if (context.NewShellWindow.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mappingView)
                mappingView.Refresh();
        }
        else
        {
            if (context.LastOpenedWindow != null)
                context.LastOpenedWindow.UpdateControls();
        }
    }

    /// <inheritdoc/>
    public override void InvExecute(MainViewModel context)
    {
        // If nothing was remembered, this sets an empty selection.
        context.SetSelectedStrips(_originalSelectStripIndices);

        if (context.NewShellWindow is not null)
        {
            if (context.NewShellWindow.ActiveView is LSS.GUI.NewDesign.StripSceneWindow.StripSceneView stripSceneView)
                stripSceneView.Refresh();
            else if (context.NewShellWindow.ActiveView is LSS.GUI.NewDesign.Mapping.MappingView mappingView)
                mappingView.Refresh();
        }
        else
        {
            if (context.LastOpenedWindow != null)
                context.LastOpenedWindow.UpdateControls();
        }
    }

    /// <inheritdoc/>
    public override void RememberOrigValue(MainViewModel context)
    {
        _originalSelectStripIndices.Clear();

        foreach (int origIndex in context.SelStripIndexes)
            _originalSelectStripIndices.Add(origIndex);
    }

    /// <inheritdoc/>
    public override bool CopyOrigValue(CommandBase2 source)
    {
        _originalSelectStripIndices.Clear();

        // The source's applied indices, not its remembered ones, become this action's undo state.
        SelectStripAction selectStrip = (SelectStripAction)source;
        foreach (int index in selectStrip._selectStripIndices)
            _originalSelectStripIndices.Add(index);

        return true;
    }

    /// <inheritdoc/>
    public override bool CompareProperty(CommandBase2 source)
    {
        // Never reports a match with another action.
        return false;
    }

}
