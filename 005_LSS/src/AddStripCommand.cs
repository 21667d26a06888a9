/// <summary>
/// Records an edit that adds a strip, holding an index, a name and a flag. Its description reads
/// "Add strip " plus the name. Clone builds a new command and copies these three fields into it.
/// </summary>
public sealed class AddStripCommand : CommandBase2
{
    int _index = -1;
    string _name = "";
    bool _changeIP;

    public override string TypeName { get { return "AddStrip"; } }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel visualEditor)
    {
        return "Add strip " + _name;
    }

    public override void Clear()
    {
        _index = -1;
        _name = "";
        _changeIP = false;
    }

    public override void Copy(CommandBase2 lwOp)
    {
        Clear();
        // The cast throws if lwOp is not an AddStripCommand, so Copy accepts only its own kind.
        var ctrlc = (AddStripCommand)lwOp;
        _index = ctrlc._index;
        _name = ctrlc._name;
        _changeIP = ctrlc._changeIP;
    }
    public override CommandBase2 Clone()
    {
        var lwOp = new AddStripCommand();
        lwOp.Copy(this);
        return lwOp;
    }
}
