using System;
using System.Collections.Generic;
using FenbeRa.SystemUtils;

internal sealed class ComponentLoader : IResettable
{
    private List<IXmlNodeSerializable> loadedItems = new List<IXmlNodeSerializable>();

    public ComponentLoader() { }

    internal List<IXmlNodeSerializable> GetLoadedItems() { return loadedItems; }

    public void Begin()
    {
        Type[] itemTypes = InheritedFinder.FindInheritedFromInterface(typeof(IXmlNodeSerializable), System.Reflection.Assembly.GetExecutingAssembly());
        foreach (Type itemType in itemTypes)
        {
            IXmlNodeSerializable item = (IXmlNodeSerializable)Activator.CreateInstance(itemType);
            loadedItems.Add(item);
        }
    }

    public void End()
    {
    }
}
