/*
 * Keeps one instance of each IPluginController type found in the executing assembly and manages
 * them as a module. Init discovers and creates them, Save writes one Singleton element per
 * instance tagged with its TypeName, and Load routes each saved element back to the existing
 * instance with that TypeName. Clear stops every instance, and Copy replaces them with duplicates
 * of another registry's instances. Instances are created only by Init, so Load and the lookups
 * find nothing until Init has run.
 */
using System.Linq;
using System.Xml;

using Avalonia.Collections;

using FenbeRa.Xml;

#region DataModel

#region Plugins

public sealed class SingletonRegistry : IModule
{
    private AvaloniaList<IPluginController> knPlugins = new AvaloniaList<IPluginController>();

    public SingletonRegistry() { }

    public string Name => "Singletons";

    public IAvaloniaReadOnlyList<IPluginController> GetSingletons() => knPlugins;

    public IPluginController? FindByTypeName(string typeName)
        => knPlugins.FirstOrDefault(node => node.TypeName == typeName);

    public IPluginController? FindByType(System.Type type)
        => knPlugins.FirstOrDefault(node => node.GetType() == type);

    public void Init()
    {
        // Clearing first lets Init run again without duplicating instances; each found type needs
        // a public parameterless constructor for Activator.CreateInstance.
        knPlugins.Clear();
        var prType = typeof(IPluginController);
        var types = FenbeRa.SystemUtils.InheritedFinder.FindInheritedFromInterface(prType, System.Reflection.Assembly.GetExecutingAssembly());
        foreach (var type in types)
        {
            var node = (IPluginController)System.Activator.CreateInstance(type)!;
            knPlugins.Add(node);
        }
    }

    public void CloseSoftware()
    {
        foreach (IPluginController node in knPlugins)
            node.Start();
    }

    public void Save(XmlSaveFile saveFile, XmlElement parentElement)
    {
        foreach (IPluginController node in knPlugins)
        {
            var nodeXml = saveFile.XmlDoc.CreateElement("Singleton");
            // The Type attribute is the key Load uses to match the element back to an instance.
            XmlUtils.AppendAttribute(saveFile.XmlDoc, nodeXml, "Type", node.TypeName);
            node.Save(saveFile, nodeXml);
            parentElement.AppendChild(nodeXml);
        }
    }

    public void Load(XmlLoadFile loadFile, XmlNode parentNode)
    {
        foreach (XmlNode nodeXml in parentNode.ChildNodes)
        {
            // Non-Singleton children, elements without a Type attribute and types with no loaded
            // instance are all skipped without error.
            if (nodeXml.Name != "Singleton")
                continue;

            IPluginController? prNewNode = null;
            if (XmlUtils.GetNodeAttribute(nodeXml, "Type", out string prType))
                prNewNode = knPlugins.FirstOrDefault(node => node.TypeName == prType);

            prNewNode?.Load(loadFile, nodeXml);
        }
    }

    public void Preclear()
    {
    }

    public void Clear()
    {
        foreach (IPluginController node in knPlugins)
            node.Stop();
    }

    public void Copy(IModule module)
    {
        // Current instances are stopped before being replaced; slot i then receives a duplicate of
        // the source's i-th instance, so module must be a SingletonRegistry.
        Clear();

        var source = module as SingletonRegistry;

        for (int i = 0; i < source!.knPlugins.Count; i++)
            knPlugins[i] = source.knPlugins[i].Duplicate();
    }
}

#endregion

#endregion
