/*
 * Keeps one instance of each IResettable type in this assembly, creating all of them through their
 * parameterless constructors before calling Begin on any, and calling End on all before emptying
 * the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FenbeRa.SystemUtils;

internal static class ModuleRegistry
{
    private static List<IResettable> lssInstances = new List<IResettable>();

    public static T GetModule<T>() where T : IResettable
    {
        // Matches the exact runtime type only, so a subclass of T is not found; First throws
        // InvalidOperationException when no instance matches, including after ShutdownModules.
        return (T)lssInstances.First((IResettable a) => a.GetType() == typeof(T));
    }

    public static void InitializeModules()
    {
        Type[] array = FenbeRa.SystemUtils.InheritedFinder.FindInheritedFromInterface(typeof(IResettable), System.Reflection.Assembly.GetExecutingAssembly());
        Type[] array2 = array;
        foreach (Type type in array2)
        {
            lssInstances.Add((IResettable)Activator.CreateInstance(type));
        }

        // Begin runs only once every instance exists, so a module's Begin can already reach any
        // other module through GetModule.
        foreach (IResettable lssInstance in lssInstances)
        {
            lssInstance.Begin();
        }
    }

    public static void ShutdownModules()
    {
        foreach (IResettable lssInstance in lssInstances)
        {
            lssInstance.End();
        }

        lssInstances.Clear();
    }
}
