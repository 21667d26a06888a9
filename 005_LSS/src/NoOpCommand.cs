global using NoOpAction = NoOpCommand;
/// <summary>
/// A command whose execute and inverse execute both do nothing. It can fill a command slot without
/// any effect.
/// </summary>
public sealed class NoOpCommand : IEditCommand
{
    private string description = "";

    public NoOpCommand()
    {
    }

    /// <summary>
    /// An empty step named by its description, as the window's history opens with "(Start)".
    /// Written by area start (WindowContext creates it).
    /// </summary>
    public NoOpCommand(string description)
    {
        this.description = description;
    }

    public override string GenerateDescription(ActionContext a) => description;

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
