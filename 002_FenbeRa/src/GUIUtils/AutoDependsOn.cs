using System;

namespace FenbeRa.GUIUtils
{
    // Marks a property as depending on other properties.
    // The names of the dependent properties are given as strings!
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class AutoDependsOn : Attribute
    {
        public AutoDependsOn(params string[] dependencyNames)
        {
            DependencyNames = dependencyNames;
        }

        public string[] DependencyNames { get; }
    }
}
