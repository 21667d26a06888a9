using System.Xml;
using FenbeRa.Xml;

namespace FenbeRa.SystemUtils
{
    /// <summary>
    /// A class InheritedClassLoader saves by its TypeName and loads back as the matching class.
    /// </summary>
    public interface ISerializedParent
    {
        string TypeName { get; }

        bool Load(XmlLoadFile loadFile, XmlNode parent);
    }
}
