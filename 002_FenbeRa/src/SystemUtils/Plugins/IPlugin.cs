using System.Xml;
using FenbeRa.Xml;

namespace FenbeRa.SystemUtils.Plugins
{
    /// <summary>
    /// A class saved by PluginUtils: TypeName goes into the element's "type" attribute and picks
    /// the class again when loading; the plugin saves and loads its own data.
    /// </summary>
    public interface IPlugin
    {
        string TypeName { get; }

        void Save(XmlSaveFile saveFile, XmlElement parent);

        bool Load(XmlLoadFile loadFile, XmlNode parent);
    }
}
