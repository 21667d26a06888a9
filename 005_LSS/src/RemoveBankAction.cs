global using RemoveBankCommand = RemoveBankAction;
using System;
using LSS.GUI.NewDesign.Shell;
using FenbeRa.SystemUtils;

/// <summary>
/// removes a bank in the banks list.
/// </summary>
public sealed class RemoveBankAction : IEditCommand
{
  /// <summary>
  /// Set by RememberOrigValue so undo can put the same bank object back.
  /// </summary>
  SceneBank _RemoveBank;
  int _RemoveIndex = -1;

  /// <summary>
  /// Default constructor (for initialization).
  /// </summary>
  public RemoveBankAction() { }

  public RemoveBankAction(int removeIndex)
  {
    _RemoveIndex = removeIndex;
  }

  /// <summary>
  /// Returns the type name.
  /// </summary>
  public override string TypeName { get { return "RemoveBank"; } }
  public override ActionKind ActionType { get { return ActionKind.Edit; } }

  /// <summary>
  /// Returns the description.
  /// </summary>
  /// <returns>removes bank(banks[i].Name)</returns>
  public override string GenerateDescription(ActionContext proj)
  {
    // Reads the bank now at _RemoveIndex, so the name matches the removed bank only before Execute
    // runs.
    return ("Remove bank " + (proj.WEBanks[_RemoveIndex].Name));
  }

  /// <summary>
  /// Clears indexand bank.
  /// </summary>
  public override void Clear()
  {
    _RemoveIndex = -1;
    _RemoveBank = null;
  }

  /// <summary>
  /// Copies an action to replicate the type of action it is.
  /// </summary>
  /// <param name="action">Action to copy.</param>
  public override void Copy(IEditCommand action)
  {
    this.Clear();
    RemoveBankAction removeAction = (RemoveBankAction)action;
    this._RemoveIndex = removeAction._RemoveIndex;
    // The bank reference is shared, not copied, so both commands restore the same object.
    this._RemoveBank = removeAction._RemoveBank;
  }

  /// <summary>
  /// Clones this action.
  /// </summary>
  /// <returns>removeAction clone</returns>
  public override IEditCommand Clone()
  {
    RemoveBankAction removeAction = new RemoveBankAction();
    removeAction.Copy(this);
    return removeAction;
  }

  /// <summary>
  /// Removes this index.
  /// </summary>
  public override void Execute(ActionContext proj)
  {
    // Cleared before removal. Undo does not restore it.
    proj.LastSelectedScene = null;

    proj.WEBanks.RemoveBankAt(_RemoveIndex);
  }

  /// <summary>
  /// Inverse executes a remove.
  /// </summary>
  public override void InvExecute(ActionContext proj)
  {
    // Needs RememberOrigValue to have run before Execute, so that _RemoveBank holds the removed
    // bank to reinsert at its old index.
    proj.WEBanks.InsertBank(_RemoveIndex, _RemoveBank);
  }

  /// <summary>
  /// Remembers the bank to be removed.
  /// </summary>
  public override void RememberOrigValue(ActionContext proj)
  {
    // Must run before Execute, while the bank is still at _RemoveIndex.
    _RemoveBank = proj.WEBanks[_RemoveIndex];
  }
}
