/// <summary>
/// Undoable edit that replaces the contents of the example object kept for one channel slot. The
/// constructor stores a Duplicate of the given value. RememberOrigValue or CopyOrigValue must set
/// origValue from the slot's current object before InvExecute can restore it. Execute and
/// InvExecute look the object up again through context.WEExamples and overwrite it in place with
/// CopyFrom, so the same object instance stays in the slot. CompareProperty accepts any action with
/// the same TypeName, whatever its slot.
/// </summary>
public sealed class ChangeExampleGroupAction : CommandBase2
{
    private ExampleWorkspaceObject newValue;
    private ExampleWorkspaceObject origValue;
    private ChannelSlot3 slot = ChannelSlot3.Unassigned;

    public ChangeExampleGroupAction() { }

    public ChangeExampleGroupAction(ChannelSlot3 slot, ExampleWorkspaceObject value)
    {
        this.slot = slot;
        newValue = value.Duplicate();
    }

    public override string TypeName => "ChangeExampleGroupObject";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel context)
    {
        return "Change object";
    }

    public override void Clear()
    {
        newValue = null;
        origValue = null;
    }

    public override void Copy(CommandBase2 context)
    {
        Clear();

        // The cast is unchecked, so context must be a ChangeExampleGroupAction.
        ChangeExampleGroupAction data = (ChangeExampleGroupAction)context;

        slot = data.slot;
        newValue = data.newValue.Duplicate();
        origValue = data.origValue != null ? data.origValue.Duplicate() : null;
    }

    public override CommandBase2 Clone()
    {
        ChangeExampleGroupAction context = new ChangeExampleGroupAction();

        context.Copy(this);

        return context;
    }

    public override void Execute(MainViewModel context)
    {
        ExampleWorkspaceObject example = context.WEExamples.GetExampleFor(slot);

        example.CopyFrom(newValue);
    }

    public override void InvExecute(MainViewModel context)
    {
        ExampleWorkspaceObject example = context.WEExamples.GetExampleFor(slot);

        example.CopyFrom(origValue);
    }

    public override void RememberOrigValue(MainViewModel context)
    {
        ExampleWorkspaceObject example = context.WEExamples.GetExampleFor(slot);

        origValue = example.Duplicate();
    }

    public override bool CopyOrigValue(CommandBase2 context)
    {
        ChangeExampleGroupAction data = (ChangeExampleGroupAction)context;

        origValue = data.origValue != null ? data.origValue.Duplicate() : null;

        return true;
    }

    public override bool CompareProperty(CommandBase2 context)
    {
        return context.TypeName == this.TypeName;
    }
}
