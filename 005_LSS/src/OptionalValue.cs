/*
 * Abstract base for channel values, also reachable under the global alias Channel. Subclasses
 * supply the name, title and colour. By default a value reports no content, saves nothing and
 * loads successfully. Clone and Copy both return the result of CreateCopy.
 */
global using Channel = OptionalValue;
using Avalonia;
using Avalonia.Media;
using FenbeRa.Xml;

public abstract class OptionalValue : ReactiveUI.ReactiveObject
{
    public abstract string Name { get; }
    public abstract string Title { get; }
    public abstract IBrush ViewColor { get; }

    public bool HasNoValue
    {
        get
        {
            return !HasValue;
        }
    }

    public virtual bool HasValue
    {
        get
        {
            return false;
        }
    }

    public virtual void SaveXml(XmlSaveFile pr, System.Xml.XmlElement Item)
    {
    }

    public virtual bool LoadXml(XmlLoadFile pr, System.Xml.XmlNode Item)
    {
        return true;
    }

    public abstract OptionalValue CreateCopy();

    // The names the callers of src/Channel.cs (left out) use for CreateCopy.
    public OptionalValue Clone() => CreateCopy();
    public OptionalValue Copy() => CreateCopy();
}
