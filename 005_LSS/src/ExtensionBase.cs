using System.Collections.Generic;

/// <summary>
/// Base for extensions; defaults report no serial IO and read nothing.
/// </summary>
public class ExtensionBase
{
    public virtual bool UsesSerialIos()
    {
        return false;
    }

    public virtual void ReadItems(ref LedStripSet stripSet, ref List<BlendSample> samples)
    {
    }
}
