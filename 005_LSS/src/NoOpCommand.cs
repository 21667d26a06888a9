global using NoOpAction = NoOpCommand;
/// <summary>
/// A command whose execute and inverse execute both do nothing. It can fill a command slot without
/// any effect.
/// </summary>
public sealed class NoOpCommand : IEditCommand
{
    private string description;

    public override string TypeName
    {
        get
        {
            return "Nope";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Control;
        }
    }

    public override void Execute(ActionContext a)
    {
    }

    public override void InvExecute(ActionContext a)
    {
    }
}
