/// <summary>
/// Base rule that never applies, and whose Process leaves the context and thumbnails untouched.
/// </summary>
public class RuleBase
{
    public virtual bool IsApplicable() => false;

    public virtual void Process(ref RenderContext context, ref List<ThumbnailPair> thumbnails)
    {
    }
}
