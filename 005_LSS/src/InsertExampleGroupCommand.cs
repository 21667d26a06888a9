public sealed partial class InsertExampleGroupCommand : CommandBase2
{
    /// <summary>
    /// The example group this command adds; Clear sets it to null.
    /// </summary>
    WorkspaceExample Value { get; set; }

    public InsertExampleGroupCommand(WorkspaceExample val)
    {
        Value = val;
    }

    public override string TypeName
    {
        get
        {
            return "InsertExampleGroup";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    public override string GenerateDescription(MainViewModel appData)
    {
        return "Insert example group \"" + Value.Name + "\"";
    }

    public override void Clear()
    {
        Value = null;
    }

    /// <summary>
    /// Expects o to be an InsertExampleGroupCommand with a non-null Value, and the cast throws
    /// otherwise. The group is cloned so the two commands do not share one instance.
    /// </summary>
    public override void Copy(CommandBase2 o)
    {
        Clear();

        InsertExampleGroupCommand op = (InsertExampleGroupCommand)o;

        Value = op.Value.Clone();
    }

    public override CommandBase2 Clone()
    {
        InsertExampleGroupCommand op = new InsertExampleGroupCommand();
        op.Copy(this);
        return op;
    }

    public override void Execute(MainViewModel appData)
    {
        appData.WEExamples.AddGroup(Value);
    }

    /// <summary>
    /// Undo removes the last entry of ExampleGroups instead of looking for Value, so it reverses
    /// Execute only while the group added there is still the last one.
    /// </summary>
    public override void InvExecute(MainViewModel appData)
    {
        appData.WEExamples.RemoveGroupAt(appData.WEExamples.ExampleGroups.Count - 1);
    }
}
