/// <summary>
/// Undoable edit that inserts an example object into the example group at a stored index. Execute
/// adds the object, InvExecute removes the group's last object, and Copy/Clone duplicate the
/// example so that copies do not share it.
/// </summary>
public sealed class ObjectInsertArgument : IEditCommand
{
    ExampleWorkspaceItem example;

    /// <summary>
    /// -1 marks an unset index. Clear restores it but leaves the example reference as it is.
    /// </summary>
    int exampleGroupIndex = -1;

    public ObjectInsertArgument() { }

    public ObjectInsertArgument(int exampleGroupIndex, ExampleWorkspaceItem example)
    {
        this.exampleGroupIndex = exampleGroupIndex;
        this.example = example;
    }

    public override string TypeName => "InsertExampleGroupObject";

    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(ActionContext args)
    {
        return "Insert example object \"" + example.ExampleText + "\"";
    }

    public override void Clear()
    {
        exampleGroupIndex = -1;
    }

    public override void Copy(IEditCommand o)
    {
        Clear();

        ObjectInsertArgument insertingExample = (ObjectInsertArgument)o;

        exampleGroupIndex = insertingExample.exampleGroupIndex;

        // Duplicates the example so that the copy holds its own instance.
        example = insertingExample.example.Duplicate();
    }

    public override IEditCommand Clone()
    {
        ObjectInsertArgument c = new ObjectInsertArgument();
        c.Copy(this);

        return c;
    }

    public override void Execute(ActionContext args)
    {
        ExampleGroup group = args.WEExamples.ExampleGroups[exampleGroupIndex];

        group.AddObject(example);
    }

    public override void InvExecute(ActionContext args)
    {
        ExampleGroup group = args.WEExamples.ExampleGroups[exampleGroupIndex];

        // Removes the last object, which assumes the inserted example is still last, so undo must
        // happen in reverse order.
        group.RemoveObjectAt(group.Objects.Count - 1);
    }

}
