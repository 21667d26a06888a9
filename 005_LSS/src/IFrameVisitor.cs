/// <summary>
/// Single-method contract that receives an ActionContext through Accept.
/// </summary>
public interface IFrameVisitor
{
    void Accept(ActionContext context);
}
