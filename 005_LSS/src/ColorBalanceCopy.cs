/*
 * Undoable edit that removes one colour balance entry from a set at a stored index, and on undo
 * puts a copy of that entry back at the same index. Both directions refresh the shell's active
 * view when it is a mapping view. RememberOrigValue must run while the entry is still in the set,
 * before Execute, because InvExecute reinserts only what it saved.
 */
using Avalonia.Media;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.ServerLogs;
using LSS.GUI.NewDesign.StartWindow;
using LSS.Data;
using FenbeRa.Performance;

public sealed class ColorBalanceCopy : IEditCommand
{
    private ColorBalanceSet? _colorBalances;

    /// <summary>
    /// -1 means no position has been set; Clear restores it.
    /// </summary>
    private int _index = -1;

    private ColorBalancePreset? _origColorBalances;

    public ColorBalanceCopy()
    {
    }

    public ColorBalanceCopy(ColorBalanceSet cbs, int index)
    {
        _colorBalances = cbs;
        _index = index;
    }

    #region implemented abstract members of IEditCommand

    public override string TypeName => "RemoveColorBalances";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext program)
    {
        return "Remove color balance";
    }

    public override void Clear()
    {
        _colorBalances = null;
        _index = -1;
        _origColorBalances = null;
    }

    public override void Copy(IEditCommand ca)
    {
        Clear();
        ColorBalanceCopy cctca = ca as ColorBalanceCopy;
        _colorBalances = cctca._colorBalances;
        _index = cctca._index;
        // The set reference is shared, but the remembered entry gets its own Clone2 copy, so a
        // clone and its source never hold the same saved item.
        _origColorBalances = cctca._origColorBalances is null ? null : cctca._origColorBalances.Clone2();
    }

    public override IEditCommand Clone()
    {
        ColorBalanceCopy ca = new ColorBalanceCopy();
        ca.Copy(this);
        return ca;
    }

    public override void Execute(ActionContext program)
    {
        _colorBalances.RemoveItemAt(_index);
        var mappingView = program.NewShellWindow?.ActiveView as MappingView;
        mappingView?.Refresh();
    }

    public override void InvExecute(ActionContext program)
    {
        // A fresh clone is inserted, so the saved entry stays separate from the set and undo can
        // run again after a redo.
        _colorBalances.InsertItem(_index, _origColorBalances.Clone2());
        
        var mappingView = program.NewShellWindow?.ActiveView as MappingView;
        mappingView?.Refresh();
    }

    public override void RememberOrigValue(ActionContext program)
    {
        // Reads the entry by index, so it must run before Execute removes it, or it captures
        // whatever entry has moved into that slot.
        _origColorBalances = _colorBalances.Items[_index].Clone2();
    }
    #endregion
}
