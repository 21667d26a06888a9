/*
 * Writes plugins into an XML save file and rebuilds them from it, using the element's "type"
 * attribute to pick the class. SavePlugin stores the plugin's TypeName as that attribute and lets
 * the plugin fill in the element itself. TryToLoadPlugin and CreatePlugin resolve a type name the
 * same way: first through InheritedFinder in the given assembly, then the base class itself, then
 * InheritedFinder in the application assembly. TryToLoadPlugin then checks the node name
 * beforehand and calls the plugin's Load afterwards.
 */
using FenbeRa.Xml;
using System;
using System.Linq;
using System.Reflection;
using System.Xml;

namespace FenbeRa.SystemUtils.Plugins
{
    /// <summary>
    /// Utilities for handling application plugins
    /// </summary>
    public class PluginUtils
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public PluginUtils()
        {
        }

        /// <summary>
        /// Saves a plugin
        /// </summary>
        /// <param name="xmlElemName">The XML element name</param>
        /// <param name="plugin">The plugin</param>
        /// <param name="saveFile">The <see cref="XmlSaveFile"/></param>
        /// <param name="parent">The parent<see cref="XmlElement"/></param>
        /// <returns>The <see cref="XmlElement"/></returns>
        public static XmlElement SavePlugin(string xmlElemName, IPlugin plugin, XmlSaveFile saveFile, XmlElement parent)
        {
            XmlElement pluginElem;

            // The element is created from saveFile.XmlDoc so that it can be appended to a parent
            // in that same document.
            pluginElem = saveFile.XmlDoc.CreateElement(xmlElemName);

            // This attribute is the key that TryToLoadPlugin reads back to choose the class to
            // construct.
            XmlUtils.AppendAttribute(saveFile.XmlDoc, pluginElem, "type", plugin.TypeName);

            plugin.Save(saveFile, pluginElem);

            parent.AppendChild(pluginElem);

            return pluginElem;
        }

        /// <summary>
        /// Tries to load a plugin
        /// </summary>
        /// <param name="requiredNodeName">The node name</param>
        /// <param name="loadFile">The <see cref="XmlLoadFile"/></param>
        /// <param name="parent">The <see cref="XmlNode"/> parent</param>
        /// <param name="baseClassType">The base class type</param>
        /// <param name="useAssembly">The assembly to use</param>
        /// <param name="loadedPlugin">The loaded plugin</param>
        /// <returns>True if loaded</returns>
        public static bool TryToLoadPlugin(string requiredNodeName, XmlLoadFile loadFile, XmlNode parent, Type baseClassType, Assembly? useAssembly, out IPlugin? loadedPlugin)
        {
            loadedPlugin = null;
            // A node with a different name is rejected before any type lookup, leaving
            // loadedPlugin null.
            if (parent.Name != requiredNodeName)
            {
                return false;
            }

            if (!XmlUtils.GetNodeAttribute(parent, "type", out string? typeName))
            {
                return false;
            }

            // The first attempt builds a class derived from baseClassType that matches typeName,
            // searching useAssembly and the standard plugin namespace.
            if (!InheritedFinder.ConstructInheritedInstance(baseClassType, useAssembly, typeName!, Resource.StandardPluginNamespace, out object? source))
            {
                // As a fallback, the base class itself is tried; a MissingMethodException from
                // CreateInstance leaves source null instead of propagating.
                try
                {
                    source = Activator.CreateInstance(baseClassType);
                }
                catch(MissingMethodException)
                {
                    source = null;
                }

                loadedPlugin = (IPlugin?)source;
                // The base instance is kept only if its own TypeName equals the requested one; for
                // example, a request for a derived type name gets the base instance discarded and
                // a second search in the application assembly.
                if (source != null && loadedPlugin!.TypeName != typeName)
                {
                    if (!InheritedFinder.ConstructInheritedInstance(baseClassType, InheritedFinder.ApplicationAssembly, typeName!, Resource.StandardPluginNamespace, out source))
                    {
                        source = null;
                    }
                }
            }

            loadedPlugin = (IPlugin?)source;

            // Whichever path produced source, a null result or a TypeName that differs from the
            // attribute value is reported and treated as failure.
            if (source == null || loadedPlugin!.TypeName != typeName)
            {
                EZLogger.Error("Could not load plugin source " + typeName + " as " + baseClassType.Name);
                return false;
            }

            // A plugin that is constructed but fails to read its own data is dropped, so the
            // caller never receives a half-loaded instance.
            if (!loadedPlugin.Load(loadFile, parent))
            {
                loadedPlugin = null;
                EZLogger.Error("Could not load data uplink from image sequence " + typeName);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Creates a plugin
        /// </summary>
        /// <param name="typeName">Type name</param>
        /// <param name="baseClassType">The base class type</param>
        /// <param name="assembly">The assembly to use</param>
        /// <returns>The created plugin</returns>
        public static IPlugin? CreatePlugin(string typeName, Type baseClassType, Assembly? assembly)
        {
            IPlugin? plugin = null;

            // Same three-step resolution as TryToLoadPlugin, but with no node checks and no Load
            // call, so the plugin comes back in its freshly constructed state.
            if (!InheritedFinder.ConstructInheritedInstance(baseClassType, assembly, typeName, Resource.StandardPluginNamespace, out object? source))
            {
                try
                {
                    source = Activator.CreateInstance(baseClassType);
                }
                catch (MissingMethodException)
                {
                    source = null;
                }

                plugin = (IPlugin?)source;
                if (source != null && plugin!.TypeName != typeName)
                {
                    if (!InheritedFinder.ConstructInheritedInstance(baseClassType, InheritedFinder.ApplicationAssembly, typeName!, Resource.StandardPluginNamespace, out source))
                    {
                        source = null;
                    }
                }
            }
            plugin = (IPlugin?)source;

            // Every failure path ends here with an error log and a null return.
            if (source == null || plugin!.TypeName != typeName)
            {
                EZLogger.Error("Could not load plugin source " + typeName + " as " + baseClassType.Name);
                return null;
            }

            return plugin;
        }
    }
}
