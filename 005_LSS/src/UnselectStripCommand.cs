/// <summary>
/// Select-kind command that names one slot, which stays -1 unless the constructor sets it; Clone
/// copies only the slot. It keeps no original value: RememberOrigValue does nothing, CopyOrigValue
/// reports true, and CompareProperty reports false for any command.
/// </summary>
public sealed class UnselectStripCommand : CommandBase2
{
    private int slot = -1;
    public UnselectStripCommand()
    {
    }

    public UnselectStripCommand(int slot)
    {
        this.slot = slot;
    }

    public override string TypeName => "UnselectStrip";
    public override ActionKind ActionType => ActionKind.Select;

    public override void Clear()
    {
        slot = -1;
    }

    public override void Copy(CommandBase2 command)
    {
        Clear();

        UnselectStripCommand removeChannel = (UnselectStripCommand)command;
        this.slot = removeChannel.slot;
    }

    public override CommandBase2 Clone()
    {
        UnselectStripCommand c = new UnselectStripCommand();
        c.Copy(this);
        return c;
    }

    public override void RememberOrigValue(MainViewModel context)
    {

    }

    public override bool CopyOrigValue(CommandBase2 command)
    {
        return true;
    }

    public override bool CompareProperty(CommandBase2 command)
    {
        return false;
    }
}
