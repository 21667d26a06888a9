/*
 * Base class that returns two read-only names through virtual getters and has empty virtual
 * Initialize, Attach and Detach hooks for subclasses to override.
 */
#region NamedItem

[ByteTag(1)]
public class NamedItem
{
    private readonly string name;

    private readonly string secondaryName;

    public virtual void Initialize()
    {
    }

    public virtual string GetName()
    {
        return name;
    }

    public virtual string GetSecondaryName()
    {
        return secondaryName;
    }

    public virtual void Attach()
    {
    }

    public virtual void Detach()
    {
    }
}
#endregion
