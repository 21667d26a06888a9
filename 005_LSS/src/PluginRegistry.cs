using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Linq;

internal static class PluginRegistry
{
    private static List<IActionManager> managers = new List<IActionManager>();

    /// <summary>
    /// Will return an action manager by generic argument
    /// </summary>
    public static T GetInstance<T>() where T : IActionManager
    {
        // Matches the exact runtime type only, so a subclass of T is not found; First throws when
        // no such manager is loaded.
        return (T)managers.First(p => p.GetType() == typeof(T));
    }

    /// <summary>
    /// Creates new copies of action managers to remember them in this class, make their global initialization
    /// </summary>
    public static void LoadPlugins()
    {
        // Every type in this assembly that implements IActionManager is created through its
        // parameterless constructor.
        var res = InheritedFinder.FindInheritedFromInterface(typeof(IActionManager), typeof(PluginRegistry).Assembly);

        foreach(var r in res)
        {
            var am = (IActionManager)Activator.CreateInstance(r);

            managers.Add(am);
        }

        // All managers are created before any is initialized, so a GlobalInitialize can look up
        // the other managers through GetInstance.
        foreach(var m in managers)
        {
            // Calling LoadPlugins again adds a second instance of each manager, and GetInstance
            // then returns the first one.
            m.Open();
        }
    }

    /// <summary>
    /// Calls global cleanup of action managers and clears all memorized action managers in this class
    /// </summary>
    public static void ShutdownAll()
    {
        foreach(var m in managers)
        {
            m.Shutdown();
        }

        // The list is cleared after cleanup, so a later LoadPlugins starts from an empty list.
        managers.Clear();
    }
}
