/// <summary>
/// Undoable removal of one object from a group: groupUID locates both the group and, through
/// SecondIndex, the object's position in it. Execute keeps the item found at that location before
/// removing it, and InvExecute inserts that kept item back at the same index, so undo needs Execute
/// to have run first. Copy duplicates the backup so clones do not share it, while Execute keeps the
/// item GetItem returned as is. Clear resets the location to Empty.
/// </summary>
public sealed class GroupObjectArgument : IEditCommand
{
    private ExampleWorkspaceItem groupObjectBackup;
    private ExampleLocation groupUID = ExampleLocation.Empty;

    public GroupObjectArgument()
    {
    }

    public GroupObjectArgument(ExampleLocation groupUID)
    {
        this.groupUID = groupUID;
    }

    public override string TypeName => "RemoveExampleGroupObject";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext context)
    {
        return "Remove group object";
    }
    
    public override void Clear()
    {
        this.groupUID = ExampleLocation.Empty;
        this.groupObjectBackup = null;
    }

    public override void Copy(IEditCommand action1)
    {
        this.Clear();

        var action = (GroupObjectArgument)action1;

        this.groupUID = action.groupUID;
        this.groupObjectBackup = action.groupObjectBackup?.Duplicate();
    }

    public override IEditCommand Clone()
    {
        var action = new GroupObjectArgument();

        action.Copy(this);

        return action;
    }

    public override void Execute(ActionContext context)
    {
        this.groupObjectBackup = context.WEExamples.GetItem(this.groupUID);

        var group = context.WEExamples.GetGroup(this.groupUID);
        group.RemoveObjectAt(this.groupUID.SecondIndex);
    }

    public override void InvExecute(ActionContext context)
    {
        var group = context.WEExamples.GetGroup(this.groupUID);
        group.InsertObject(this.groupUID.SecondIndex, this.groupObjectBackup);
    }
}
