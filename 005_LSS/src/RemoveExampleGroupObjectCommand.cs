/*
 * Undoable removal of one object from an example group, addressed by a slot path. Execute records
 * the object at the path and then removes it from its group. InvExecute reinserts that recorded
 * object at the same group index. Undo therefore relies on Execute having run on this instance, or
 * on a source that Copy duplicated afterwards.
 */
global using GroupObjectArgument = RemoveExampleGroupObjectCommand;
public sealed class RemoveExampleGroupObjectCommand : CommandBase2
{
    #region Constants and fields

    private ExampleWorkspaceObject removedObject;
    /// <summary>
    /// Stays Unassigned until the path constructor or Copy sets it.
    /// </summary>
    private ChannelSlot3 path = ChannelSlot3.Unassigned;

    #endregion

    #region Constructors

    public RemoveExampleGroupObjectCommand()
    {
    }

    public RemoveExampleGroupObjectCommand(ChannelSlot3 path)
    {
        this.path = path;
    }

    #endregion

    #region Public Properties

    public override string TypeName => "RemoveExampleGroupObject";

    public override ActionKind ActionType => ActionKind.Edit;

    #endregion

    #region Public Methods

    public override string GenerateDescription(MainViewModel model)
    {
        return "Remove group object";
    }

    public override void Clear()
    {
        path = ChannelSlot3.Unassigned;
        removedObject = null;
    }

    public override void Copy(CommandBase2 other)
    {
        Clear();
        var source = (RemoveExampleGroupObjectCommand)other;
        path = source.path;
        // The removed object is duplicated so the clone reinserts its own object rather than the
        // source's.
        removedObject = source.removedObject?.Duplicate();
    }

    public override CommandBase2 Clone()
    {
        var copy = new RemoveExampleGroupObjectCommand();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(MainViewModel model)
    {
        // This must be read before the removal below. Once RemoveObjectAt runs, that index holds a
        // different object or none.
        removedObject = model.WEExamples.GetObject(path);
        var group = model.WEExamples.GetGroup(path);
        group.RemoveObjectAt(path.GroupIndex);
    }

    public override void InvExecute(MainViewModel model)
    {
        var group = model.WEExamples.GetGroup(path);
        // Inserting at GroupIndex puts the object back where it was removed from, as long as the
        // group has not changed since.
        group.InsertObject(path.GroupIndex, removedObject);
    }

    #endregion
}
