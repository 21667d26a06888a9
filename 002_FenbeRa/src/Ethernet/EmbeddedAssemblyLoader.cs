using System.IO;
using System.Reflection;

namespace FenbeRa.Ethernet;

/// <summary>
/// Loads an assembly that FenbeRa carries as an embedded resource of the given name.
/// </summary>
internal static class EmbeddedAssemblyLoader
{
    /// <summary>
    /// Null when FenbeRa has no resource of that name.
    /// </summary>
    public static Assembly Load(string resourceName)
    {
        using Stream stream = typeof(EmbeddedAssemblyLoader).Assembly.GetManifestResourceStream(resourceName);
        if (stream == null)
        {
            return null;
        }
        using var bytes = new MemoryStream();
        stream.CopyTo(bytes);
        return Assembly.Load(bytes.ToArray());
    }
}
