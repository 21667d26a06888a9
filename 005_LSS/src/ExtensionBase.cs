global using RuleBase = ExtensionBase;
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

    // The names RuleBase's callers use (RuleBase repeats this class under another name, issue 6).
    public virtual bool IsApplicable() => false;

    public void Process(ref LedStripSet context, ref List<BlendSample> thumbnails) => ReadItems(ref context, ref thumbnails);
}
