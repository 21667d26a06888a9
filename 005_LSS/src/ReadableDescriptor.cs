/*
 * Base type that exposes a label and a description through overridable getters, with empty
 * Initialize, Finish and Release hooks; the alias NamedItem names it.
 */
global using NamedItem = ReadableDescriptor;
[ByteMarker(1)]
[ByteTag(0)]
public class ReadableDescriptor
{
    private readonly string mLabel;
    private readonly string mDescription;

    public virtual void Initialize()
    {
    }

    public virtual string GetLabel()
    {
        return mLabel;
    }

    public virtual string GetDescription()
    {
        return mDescription;
    }

    public virtual void Finish()
    {
    }

    public virtual void Release()
    {
    }
}
