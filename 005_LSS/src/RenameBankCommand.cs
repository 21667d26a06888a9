/*
 * Renames one bank in the workspace's bank list and can undo it. RememberOrigValue must run before
 * InvExecute so that the old name is there to restore. Execute also looks for a few fixed command
 * words in the new name, compared in lower case, and acts on them before it renames the bank.
 */
#nullable disable
/// <summary>
/// Action item that renames a specific bank to a specified name.
/// </summary>
public sealed class RenameBankCommand : IEditCommand
{
  private string bankName;
  private string oldBankName;
  private int index;

  public override string TypeName => "RenameBank";

  public override ActionKind ActionType => ActionKind.Edit;

  public override string GenerateDescription(ActionContext context)
  {
    return "Rename " + this.bankName;
  }

  /// <summary>
  /// An index of -1 means no bank is set, so Execute or InvExecute would fail if called before Copy
  /// sets a real index.
  /// </summary>
  public override void Clear()
  {
    this.bankName = "";
    this.oldBankName = "";
    this.index = -1;
  }

  public override void Copy(IEditCommand otherItem)
  {
    this.Clear();
    RenameBankCommand renameBank = (RenameBankCommand) otherItem;
    this.bankName = renameBank.bankName;
    this.oldBankName = renameBank.oldBankName;
    this.index = renameBank.index;
  }

  public override IEditCommand Clone()
  {
    RenameShowAction renameBank = new RenameShowAction();
    renameBank.Copy(this);
    return renameBank;
  }

  public override void Execute(ActionContext context)
  {
    // Each check is a separate if, so these words never stop the rename: the bank still gets the
    // typed text as its name, for example "/debug on".
    if (this.bankName.ToLower() == "crash please" || this.bankName.ToLower() == "please crash")
      LSS.ExceptionHandler.LSSUnhandledExceptionHandler.TestCrash();
    if (this.bankName.ToLower() == "/debug on")
      context.DebugPresenterTiming = true;
    if (this.bankName.ToLower() == "/debug off")
      context.DebugPresenterTiming = false;
    if (this.bankName.ToLower() == "/newdesign on")
      context.UseNewDesign = true;
    if (this.bankName.ToLower() == "/newdesign off")
      context.UseNewDesign = false;
    // The index is used directly, with no range check, so it must point at an existing bank in
    // WEBanks.Banks.
    SceneBank wrappedWEBank = context.Workspace.WEBanks.Banks[this.index];
    wrappedWEBank.Name = this.bankName;
  }

  public override void InvExecute(ActionContext context)
  {
    SceneBank wrappedWEBank = context.Workspace.WEBanks.Banks[this.index];
    wrappedWEBank.Name = this.oldBankName;
  }

  /// <summary>
  /// This saves the name the bank has right now, and InvExecute puts that name back.
  /// </summary>
  public override void RememberOrigValue(ActionContext context)
  {
    SceneBank wrappedWEBank = context.Workspace.WEBanks.Banks[this.index];
    this.oldBankName = wrappedWEBank.Name;
  }
}
