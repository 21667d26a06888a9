/*
 * Removes the bank at a stored index as an undoable edit. RememberOrigValue must run before
 * Execute so InvExecute can reinsert that same bank at the same index. The parameterless
 * constructor leaves index at -1; Clone uses it and then copies index and the captured bank.
 */
using System;

public sealed class RemoveBankCommand : CommandBase2
{
    private SceneBank origValue;
    private int index = -1;

    public RemoveBankCommand()
    {
    }

    public RemoveBankCommand(int index)
    {
        this.index = index;
    }

    public override String TypeName => "RemoveBank";
    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Reads the bank name at index, so this only works while that bank is still present.
    /// </summary>
    public override String GenerateDescription(MainViewModel e) => "Remove bank "+ e.WEBanks[index].Name;

    public override void Clear()
    {
        index = -1;
        origValue = null;
    }

    public override void Copy(CommandBase2 command)
    {
        Clear();

        RemoveBankCommand removeBank = (RemoveBankCommand)command;
        this.index = removeBank.index;
        this.origValue = removeBank.origValue;
    }

    public override CommandBase2 Clone()
    {
        RemoveBankCommand c = new RemoveBankCommand();
        c.Copy(this);
        return c;
    }

    public override void Execute(MainViewModel context)
    {
        context.LastSelectedScene = null;

        context.WEBanks.RemoveBankAt(index);
    }

    public override void InvExecute(MainViewModel context)
    {
        context.WEBanks.InsertBank(index, origValue);
    }

    public override void RememberOrigValue(MainViewModel context)
    {
        this.origValue = context.WEBanks[index];
    }
}
