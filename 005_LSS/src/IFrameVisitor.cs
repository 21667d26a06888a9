global using IRequestHandler = IFrameVisitor;
/// <summary>
/// Single-method contract that receives an ActionContext through Handle.
/// </summary>
public interface IFrameVisitor
{
    void Handle(ActionContext context);
}
