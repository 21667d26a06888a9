/*
 * Registry module that, on Init, creates one instance of every type in the executing assembly that
 * InheritedFinder reports as implementing IMappingPlugin. The instances are looked up by TypeName
 * or by exact runtime type, taking the first match. They are persisted as one Singleton XML
 * element each, keyed by a Type attribute, with the content written and read by the plugin itself.
 * Clear calls Deactivate and CloseSoftware calls Activate on every entry.
 */
using System;
using System.Linq;
using System.Reflection;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;

public sealed class SingletonRegistry : IModule
{
    private readonly AvaloniaList<IMappingPlugin> _enumerableSingletons = new();

    public SingletonRegistry()
    {
    }

    public string Name => "Singletons";

    public IAvaloniaReadOnlyList<IMappingPlugin> GetEntries()
    {
        return _enumerableSingletons;
    }

    public IMappingPlugin? FindByName(string name)
    {
        return _enumerableSingletons.FirstOrDefault(a => a.TypeName == name);
    }

    public IMappingPlugin? FindByType(Type type)
    {
        // GetType() equality matches only the exact runtime type, not derived types or interfaces.
        return _enumerableSingletons.FirstOrDefault(a => a.GetType() == type);
    }

    // The names the callers use for FindByName, FindByType and GetEntries.
    public IMappingPlugin? FindByTypeName(string name) => FindByName(name);
    public IMappingPlugin? GetByTypeName(string name) => FindByName(name);
    public IMappingPlugin? Get(string name) => FindByName(name);
    public IMappingPlugin? GetSingleton(string name) => FindByName(name);
    public IMappingPlugin? GetValueOrDefault(string name) => FindByName(name);
    public IMappingPlugin? Get(Type type) => FindByType(type);
    public IMappingPlugin? GetSingleton(Type type) => FindByType(type);
    public IAvaloniaReadOnlyList<IMappingPlugin> GetPlugins() => GetEntries();

    public void Init()
    {
        // Clearing first means a second Init rebuilds the list rather than adding a second set of
        // instances.
        _enumerableSingletons.Clear();

        var assa = Assembly.GetExecutingAssembly();
        Type[] arr = InheritedFinder.FindInheritedFromInterface(typeof(IMappingPlugin), assa);
        foreach (var type in arr)
        {
            // Activator.CreateInstance needs a public parameterless constructor, and the cast
            // throws when the created object is not an IMappingPlugin.
            _enumerableSingletons.Add((IMappingPlugin) Activator.CreateInstance(type));
        }
    }

    public void CloseSoftware()
    {
        foreach (IMappingPlugin singleton in _enumerableSingletons)
        {
            singleton.Activate();
        }
    }

    public void Save(XmlSaveFile sf, System.Xml.XmlElement root)
    {
        foreach (var singleton in _enumerableSingletons)
        {
            var node = (System.Xml.XmlElement) sf.XmlDoc.CreateElement("Singleton");

            XmlUtils.AppendAttribute(sf.XmlDoc, node, "Type", singleton.TypeName);

            singleton.Save(sf, node);
            root.AppendChild(node);
        }
    }

    public void Load(XmlLoadFile lf, System.Xml.XmlNode root)
    {
        foreach (System.Xml.XmlNode node in root.ChildNodes)
        {
            // Child nodes with any other name, such as text or comments, are skipped.
            if (node.Name != "Singleton")
                continue;

            IPlugin? singleton = null;

            if (XmlUtils.GetNodeAttribute(node, "Type", out string type))
            {
                singleton = _enumerableSingletons.FirstOrDefault(a => a.TypeName == type);
            }

            // Elements with no Type attribute or an unregistered type name leave singleton null
            // and are ignored.
            singleton?.Load(lf, node);
        }
    }

    public void Preclear()
    {
    }

    public void Clear()
    {
        foreach (IMappingPlugin singleton in _enumerableSingletons)
        {
            singleton.Deactivate();
        }
    }

    public void Copy(IModule origValue)
    {
        // The current entries are deactivated before they are replaced.
        Clear();
        // as yields null for another module type, and the next line then throws
        // NullReferenceException.
        var models = origValue as SingletonRegistry;
        for (int i = 0; i < models._enumerableSingletons.Count; i++)
        {
            var singleton = models._enumerableSingletons[i];
            // Entries are replaced by index, so this list must already hold at least as many
            // entries as the source, or the indexer throws ArgumentOutOfRangeException.
            _enumerableSingletons[i] = singleton.CreateCopy();
        }
    }
}
