public sealed partial class InsertBankCommand : IEditCommand
{
    private SceneBank _bank;

    public InsertBankCommand()
    {
    }

    public InsertBankCommand(SceneBank b)
    {
        _bank = b;
    }

    public override string TypeName => "InsertBank";

    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _bank = null!;
    }

    public override string GenerateDescription(ActionContext ctx)
    {
        return "Insert bank " + _bank.Name;
    }

    public override void Copy(IEditCommand baseSrc)
    {
        Clear();
        var src = (InsertBankCommand)baseSrc;

        // Copy shares the same SceneBank reference; it does not duplicate the bank.
        _bank = src._bank;
    }

    public override IEditCommand Clone()
    {
        var r = new InsertBankCommand();
        r.Copy(this);

        return r;
    }

    public override void Execute(ActionContext ctx)
    {
        // After adding the bank, each of its scenes rebuilds its preview so they show up right
        // away.
        ctx.WEBanks.AddBank(_bank);

        foreach (var s in _bank.Scenes)
        {
            s.UpdateScenePreview(true);
        }
    }

    public override void InvExecute(ActionContext ctx)
    {
        // Undo removes whichever bank is last in the list, not _bank by identity. It therefore
        // matches Execute only while the inserted bank is still the last one.
        ctx.WEBanks.RemoveBankAt(ctx.WEBanks.Banks.Count - 1);
    }
}
