/// <summary>
/// An undoable edit that removes one example group by index: Execute keeps the group before
/// removing it, and InvExecute reinserts that same group at the same index. The parameterless
/// constructor leaves the index at -1 for Clone and Copy to fill in.
/// </summary>
public sealed class RemoveExampleGroupAction : IEditCommand
{
    private ExampleGroup _removedExampleGroup = null;
    private int _index = -1;

    public RemoveExampleGroupAction() { }
    public RemoveExampleGroupAction(int exampleGroupIndex)
    {
        _index = exampleGroupIndex;
    }

    public override string TypeName => "RemoveExampleGroup";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext tracingManager)
    {
        return $"Remove example group";
    }

    public override void Clear()
    {
        _index = -1;
        _removedExampleGroup = null;
    }

    public override void Copy(IEditCommand wsocb)
    {
        Clear();

        RemoveExampleGroupAction cmd = (RemoveExampleGroupAction)wsocb;
        _index = cmd._index;
        // The removed group is cloned only when one has been captured; otherwise the copy also
        // holds null.
        _removedExampleGroup = cmd._removedExampleGroup is { } ? cmd._removedExampleGroup.Clone() : null;
    }

    public override IEditCommand Clone()
    {
        RemoveExampleGroupAction newCmd = new RemoveExampleGroupAction();
        newCmd.Copy(this);
        return newCmd;
    }

    public override void Execute(ActionContext tracingManager)
    {
        // Captured before removal, because afterwards the index points at the next group.
        _removedExampleGroup = tracingManager.WEExamples.ExampleGroups[_index];
        tracingManager.WEExamples.RemoveExampleGroup(_index);
    }

    public override void InvExecute(ActionContext tracingManager)
    {
        tracingManager.WEExamples.InsertExampleGroup(_index, _removedExampleGroup);
    }
}
