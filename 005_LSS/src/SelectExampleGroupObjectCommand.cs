/// <summary>
/// Undoable change of the selected example group object path. Execute sets the model's selected
/// path, and InvExecute restores the path captured by RememberOrigValue. CompareProperty matches
/// any command of this type regardless of path. CopyOrigValue takes the other command's original
/// path and always reports success.
/// </summary>
public sealed class SelectExampleGroupObjectCommand : CommandBase2
{
    #region Constants and fields

    private ChannelSlot3 path = ChannelSlot3.Unassigned;
    private ChannelSlot3 origPath = ChannelSlot3.Unassigned;

    #endregion

    #region Constructors

    public SelectExampleGroupObjectCommand()
    {
    }

    public SelectExampleGroupObjectCommand(ChannelSlot3 path)
    {
        this.path = path;
    }

    #endregion

    #region Public Properties

    public override string TypeName => "SelectExampleGroupObject";

    public override ActionKind ActionType => ActionKind.Select;

    #endregion

    #region Public Methods

    public override string GenerateDescription(MainViewModel model)
    {
        // The description prefers the object's example text. It falls back to the group name when
        // the path resolves only to a group, and to the unselect text when neither resolves.
        var exampleObject = model.WEExamples.GetObject(path);
        if (exampleObject != null)
            return "Select example group " + exampleObject.ExampleText;

        var group = model.WEExamples.GetGroup(path);
        if (group != null)
            return "Select example group " + group.Name;

        return "Unselect example group";
    }

    public override void Clear()
    {
        path = ChannelSlot3.Unassigned;
        origPath = ChannelSlot3.Unassigned;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();
        var source = (SelectExampleGroupObjectCommand)other;
        // The original path is copied along with the target so a clone can undo to the same
        // selection.
        path = source.path;
        origPath = source.origPath;
    }

    public override CommandBase2 Clone()
    {
        var copy = new SelectExampleGroupObjectCommand();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel model)
    {
        model.SelExampleGroupObjectPath = path;
    }

    public override void InvExecute(MainViewModel model)
    {
        model.SelExampleGroupObjectPath = origPath;
    }

    public override bool CompareProperty(CommandBase2 other)
    {
        return other.TypeName == TypeName;
    }

    public override void RememberOrigValue(MainViewModel model)
    {
        // This must run before Execute replaces the selection, or origPath would capture the new
        // path instead of the old one.
        origPath = model.SelExampleGroupObjectPath;
    }

    public override bool CopyOrigValue(CommandBase2 other)
    {
        // The cast throws an InvalidCastException when other is a different command type.
        var source = (SelectExampleGroupObjectCommand)other;
        origPath = source.origPath;
        return true;
    }

    #endregion
}
