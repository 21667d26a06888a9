/*
 * Edit that does nothing on Execute and only reports its stored change text as its description,
 * under the type name "SomethingWasChangedCmd" for comparisons.
 */
global using DescriptionOnlyAction = SomethingChangedCommand;
public sealed class SomethingChangedCommand : CommandBase2
{        
    private string m_Changes;

    public override string TypeName
    {
        get { return "SomethingWasChangedCmd"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(MainViewModel state)
    {
        return m_Changes;
    }

    public override void Execute(MainViewModel state)
    {
    }
}
