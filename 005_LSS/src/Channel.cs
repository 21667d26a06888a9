/*
 * Abstract reactive base for a named, titled, coloured channel that has no value by default and
 * whose XML hooks do nothing, with ReadXml reporting success so loading carries on.
 */
using System.Runtime.CompilerServices;
using Avalonia.Media;
using FenbeRa.Xml;
using System.Xml;
using ReactiveUI;

public abstract class Channel : ReactiveObject
{
    public abstract string Name { get; }

    public abstract string Title { get; }

    public abstract IBrush ViewColor { get; }

    public abstract Channel Clone();

    public virtual bool HasValue
    {
        get { return false; }
    }

    public bool HasNoValue
    {
        get { return !HasValue; }
    }

    public virtual void WriteXml(XmlSaveFile sf, XmlElement strgNode)
    {
    }

    public virtual bool ReadXml(XmlLoadFile sf, XmlNode strgNode)
    {
        return true;
    }
}
