/// <summary>
/// The program's hidden string table, read by number. Its text is not part of the sources, so
/// each entry is a placeholder made from its key: "S" and the key's eight hex digits, which is
/// also a valid XML name, so what is saved under it reads back.
/// </summary>
internal static class dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd
{
    internal static string dje_zXRHBEJBK_ejd(int key)
    {
        return "S" + ((uint)key).ToString("X8");
    }
}

/// <summary>
/// The same numbered string table under the name the image-processing code uses.
/// </summary>
internal static class StringName
{
    internal static string Get(int key)
    {
        return dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(key);
    }
}

/// <summary>
/// The same numbered string table under the name the colour picker's templates use.
/// </summary>
internal static class StringTable
{
    internal static string Get(int key)
    {
        return dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(key);
    }
}

namespace FenbeRa
{
    /// <summary>
    /// The GUI utilities' hidden strings, read by number. Their text is not part of the sources,
    /// so each gives a placeholder made from its key, built as the table above builds it.
    /// </summary>
    public static class ProtectedStrings
    {
        public static string GetString(int key)
        {
            return global::dje_z9QKZCDQWZ3MJ6AUGUQG7ZUNTSL7AWLDDWX_ejd.dje_zXRHBEJBK_ejd(key);
        }
    }
}
