namespace FenbeRa.SystemUtils.Plugins
{
    /// <summary>
    /// Names PluginUtils hands to InheritedFinder.
    /// </summary>
    internal static class Resource
    {
        /// <summary>
        /// The public string property InheritedFinder reads from each candidate class and compares
        /// with the saved type name: IPlugin.TypeName.
        /// </summary>
        internal const string StandardPluginNamespace = nameof(IPlugin.TypeName);
    }
}
