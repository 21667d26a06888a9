/*
 * Undoable edit that adds a scene bank. Execute appends it to the workspace banks and refreshes
 * the preview of each of its scenes. InvExecute removes the last bank, which is the inserted one
 * only while no other bank has been added after it.
 */
using ReactiveUI;
using FenbeRa.Xml;

public sealed partial class InsertBankCommand : CommandBase2
{
    private SceneBank _bank;

    public override string TypeName => "InsertBank";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _bank = null;
    }

    public override string GenerateDescription(MainViewModel dataModel)
    {
        return "Insert bank " + _bank.Name;
    }

    public override void Copy(CommandBase2 src)
    {
        this.Clear();
        InsertBankCommand ops = (InsertBankCommand)src;
        // The copy refers to the same bank object, not a duplicate.
        this._bank = ops._bank;
    }

    public override CommandBase2 Clone()
    {
        InsertBankCommand op = new InsertBankCommand();
        op.Copy(this);
        return op;
    }

    public InsertBankCommand(SceneBank bank)
    {
        this._bank = bank;
    }

    public override void Execute(MainViewModel dat)
    {
        dat.WEBanks.AddBank(_bank);

        foreach (Scene sc in _bank.Scenes)
            sc.UpdateScenePreview(true);
    }

    public override void InvExecute(MainViewModel dat)
    {
        dat.WEBanks.RemoveBankAt(dat.WEBanks.Banks.Count - 1);
    }

}
