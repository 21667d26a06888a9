/*
 * Moves one DMX map item of the selected mapping from one address to another as an undoable edit.
 * Execute finds the item at _index and gives it _addr, and InvExecute finds it at _addr and
 * restores _index. Both then recompute the DMX sizes and refresh the mapping editor. Any two of
 * these commands compare equal, and CopyOrigValue folds an earlier move's start address into this
 * one.
 */
using LSS.GUI;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Mapping;

public sealed class MoveDmxItemCommand : CommandBase2
{
  public override string TypeName { get { return "MoveDMXItem"; } }
  public override ActionKind ActionType { get { return ActionKind.Edit; } }
  public override string GenerateDescription(MainViewModel parameters)
  {
    return "Move DMX item";
  }

  /// <summary>
  /// _index holds the item's starting address, since it is what gets passed to FindByAddress.
  /// </summary>
  private int _index = -1;
  private int _addr = -1;

  public MoveDmxItemCommand() { }
  public MoveDmxItemCommand(int index, int addr)
  {
    _index = index;
    _addr = addr;
  }

  public override void Clear()
  {
    _addr = -1;
  }
  public override void Copy(CommandBase2 src)
  {
    Clear();
    MoveDmxItemCommand action = (MoveDmxItemCommand)src;
    _index = action._index;
    _addr = action._addr;
  }
  public override CommandBase2 Clone()
  {
    MoveDmxItemCommand clone = new MoveDmxItemCommand();
    clone.Copy(this);
    return clone;
  }
  public override void Execute(MainViewModel parameters)
  {
    var mapping = parameters.SelectedMapping;
    var dmx = mapping.DMX;
    var item = dmx.FindByAddress(_index);
    item.Address = _addr;
    dmx.UpdateMaxSizes();

    // When the new shell shows a MappingView, that view is refreshed and the method ends.
    // Otherwise the last opened window must be a MappingWindow, because the cast throws for any
    // other window type.
    var newShell = parameters.NewShellWindow as ShellWindow;
    if (newShell != null && newShell.ActiveView is MappingView mapping1)
    {
      mapping1.Refresh();
      return;
    }
    LSSWindow lssWindow = parameters.LastOpenedWindow;
    MappingWindow mapWindow = (MappingWindow)lssWindow;
    mapWindow.MappingDockWindow.UC.UpdateControls();
  }
  public override void InvExecute(MainViewModel parameters)
  {
    var mapping = parameters.SelectedMapping;
    var dmx = mapping.DMX;

    var item = dmx.FindByAddress(_addr);
    item.Address = _index;
    dmx.UpdateMaxSizes();

    var newShell = parameters.NewShellWindow as ShellWindow;
    if (newShell != null && newShell.ActiveView is MappingView mapping1)
    {
      mapping1.Refresh();
      return;
    }
    LSSWindow lssWindow = parameters.LastOpenedWindow;
    MappingWindow mapWindow = (MappingWindow)lssWindow;
    mapWindow.MappingDockWindow.UC.UpdateControls();
  }
  public override bool CompareProperty(CommandBase2 actionToCompare)
  {
    CommandBase2 action = actionToCompare;
    // Addresses are not compared, so moves of any items count as the same property.
    if (action.TypeName != TypeName)
      return false;

    return true;
  }
  public override bool CopyOrigValue(CommandBase2 actionToCopyFrom)
  {
    // Example: this command holds _index 8 and the other holds 5. The item at address 8 is set to
    // 5 and _index becomes 5, so this command now moves from 5 to _addr. The mapping comes from
    // the application context, not from a parameter.
    MoveDmxItemCommand moveMapItem = (MoveDmxItemCommand)actionToCopyFrom;

    MainViewModel tempParams = ApplicationHost.GetInstance().Context;
    var dmx = tempParams.SelectedMapping.DMX;

    var mapItem = dmx.FindByAddress(_index);
    mapItem.Address = moveMapItem._index;

    _index = moveMapItem._index;
    return true;
  }
}
