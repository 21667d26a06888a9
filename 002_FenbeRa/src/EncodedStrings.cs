/// <summary>
/// Messages hidden by number in the first commit. Decode gives a placeholder made from the number,
/// not the hidden text.
/// </summary>
internal static class EncodedStrings
{
    public static string Decode(int key)
    {
        return "EncodedStrings_" + key.ToString();
    }
}

/// <summary>
/// Messages hidden by number in the first commit. Get gives a placeholder made from the number, not
/// the hidden text.
/// </summary>
internal static class EncryptedStrings
{
    public static string Get(int key)
    {
        return "EncryptedStrings_" + key.ToString();
    }
}
