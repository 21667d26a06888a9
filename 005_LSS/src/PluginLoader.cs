/*
 * Builds a list of ActivationBase instances when Open is called, using InheritedFinder to find the
 * types in the executing assembly and each type's parameterless constructor. The global alias lets
 * other files refer to it as ComponentLoader.
 */
global using ComponentLoader = PluginLoader;
using System;
using System.Collections.Generic;
using System.Reflection;

using FenbeRa.SystemUtils;

// Creates an instance of every activation type found in this assembly.
internal sealed class PluginLoader : IConnectionLifecycle
{
    #region Constructor
    public PluginLoader() { }
    #endregion // Constructor

    #region Methods
    internal List<ActivationBase> GetPlugins()
    {
        return _plugins;
    }
    public void Open()
    {
        // Each call appends new instances without clearing the list, so calling Open twice gives
        // duplicates. GetPlugins returns this live list, which is empty before Open.
        Type[] pluginTypes = InheritedFinder.FindInheritedFromInterface(typeof(ActivationBase), Assembly.GetExecutingAssembly());

        foreach (Type pluginType in pluginTypes)
        {
            ActivationBase plugin = (ActivationBase)Activator.CreateInstance(pluginType);
            _plugins.Add(plugin);
        }
    }
    public void Shutdown()
    {
    }
    #endregion // Methods

    #region Private Data Members
    private List<ActivationBase> _plugins = new List<ActivationBase>();
    #endregion // Private Data Members
}
