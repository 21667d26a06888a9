namespace FenbeRa.Ethernet;

/// <summary>
/// Strings hidden by number in the first commit (AppForm's list of embedded assemblies). Get gives
/// a placeholder made from the number, not the hidden text.
/// </summary>
internal static class StringDecryptor
{
    public static string Get(int key)
    {
        return "StringDecryptor_" + key.ToString();
    }
}
