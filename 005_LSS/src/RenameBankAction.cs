/*
 * Undoable command that renames one scene bank, found by its bankId in the workspace's bank list.
 * RememberOrigValue must run before Execute so that prevName holds the old name that InvExecute
 * writes back. Execute also reads a few command texts as switches before renaming: one pair of
 * texts triggers a test crash, and others turn engine debug timing or the new design on or off.
 */
global using RenameBankCommand = RenameBankAction;
using LSS.ExceptionHandler;
using FenbeRa;
using FenbeRa.Xml;

public sealed class RenameBankAction : CommandBase2
{
    #region Properties 
    public override string TypeName
    {
        get { return "RenameBank"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    private string prevName;
    private string newName;
    private int bankId;
    #endregion

    public RenameBankAction()
    {
    }

    public RenameBankAction(int bankId, string newName)
    {
        this.bankId = bankId;
        this.newName = newName;
    }

    public override string GenerateDescription(MainViewModel engine)
    {
        return "Rename " + this.newName;
    }

    #region Copy / Clone / Clear 
    public override void Clear()
    {
        prevName = "";
        newName = "";
        bankId = -1;
    }

    public override void Copy(CommandBase2 actionToCopy)
    {
        Clear();

        // The cast throws if actionToCopy is another command type; prevName is copied along with
        // the target, so a clone can also undo the same rename.
        RenameBankAction a = (RenameBankAction)actionToCopy;
        this.newName = a.newName;
        this.prevName = a.prevName;
        this.bankId = a.bankId;
    }

    public override CommandBase2 Clone()
    {
        RenameBankAction a = new();
        a.Copy(this);

        return a;
    }
    #endregion

    #region Execution / InvExecution
    public override void Execute(MainViewModel engine)
    {
        // Every test lower-cases the name, so "/Debug ON" matches as well; after a debug or design
        // switch the bank is still renamed to the typed text.
        if (newName.ToLower() == "crash please" || newName.ToLower() == "please crash")
        {
            LSSUnhandledExceptionHandler.RunTestCrash();
        }

        if (newName.ToLower() == "/debug on")
        {
            engine.DebugPresenterTiming = true;
        }

        if (newName.ToLower() == "/debug off")
        {
            engine.DebugPresenterTiming = false;
        }

        if (newName.ToLower() == "/newdesign on")
        {
            engine.UseNewDesign = true;
        }

        if (newName.ToLower() == "/newdesign off")
        {
            engine.UseNewDesign = false;
        }

        SceneBank bank = engine.Workspace.WEBanks.Banks[this.bankId];
        bank.Name = this.newName;
    }

    public override void InvExecute(MainViewModel engine)
    {
        SceneBank bank = engine.Workspace.WEBanks.Banks[this.bankId];
        bank.Name = this.prevName;
    }
    #endregion

    #region Orig Value
    /// <summary>
    /// Must run while the bank still has its old name; called after Execute it would store the new
    /// name and undo would change nothing.
    /// </summary>
    public override void RememberOrigValue(MainViewModel engine)
    {
        SceneBank bank = engine.Workspace.WEBanks.Banks[this.bankId];
        this.prevName = bank.Name;
    }
    #endregion
}
