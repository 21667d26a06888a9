using System.Runtime.CompilerServices;

namespace FenbeRa.Xml
{
    /// <summary>
    /// The message texts of the XML loader. The table's text is not part of the sources, so each
    /// entry gives a placeholder made from its own name.
    /// </summary>
    internal static class Strings
    {
        static string Placeholder([CallerMemberName] string name = "") => "[" + name + "]";

        internal static string Oh0022 => Placeholder();
        internal static string Oh0023 => Placeholder();
        internal static string Oh0024 => Placeholder();
        internal static string Oh0025 => Placeholder();
        internal static string Oh0026 => Placeholder();
        internal static string Oh0027 => Placeholder();
        internal static string Oh0028 => Placeholder();
        internal static string Oh0029 => Placeholder();
        internal static string Oh0030 => Placeholder();
        internal static string Oh0031 => Placeholder();
        internal static string Oh0032 => Placeholder();
        internal static string Oh0033 => Placeholder();
        internal static string Oh0034 => Placeholder();
        internal static string Oh0035 => Placeholder();
        internal static string Oh0036 => Placeholder();
        internal static string Oh0037 => Placeholder();
        internal static string Oh0038 => Placeholder();
        internal static string Oh0039 => Placeholder();
        internal static string Oh0040 => Placeholder();
        internal static string Oh0041 => Placeholder();
        internal static string Oh0042 => Placeholder();
        internal static string Oh0043 => Placeholder();
        internal static string Oh0044 => Placeholder();
        internal static string Oh0045 => Placeholder();
        internal static string Oh0046 => Placeholder();
    }
}
