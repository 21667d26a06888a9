using System.Runtime.CompilerServices;

namespace FenbeRa.Bezier
{
    /// <summary>
    /// The Bezier files' hidden XML names. Their text is not part of the sources, so each name is
    /// its own key, which is a valid element name and reads back as it was saved.
    /// </summary>
    internal static class StringProvider
    {
        static string Placeholder([CallerMemberName] string name = "") => name;

        internal static string B_1S9B1 => Placeholder();
        internal static string B_1S9BC => Placeholder();
        internal static string B_1S9B1D => Placeholder();
        internal static string B_1S9Q4 => Placeholder();
        internal static string B_1S9B1N => Placeholder();
        internal static string B_1S9B1S => Placeholder();
    }
}
