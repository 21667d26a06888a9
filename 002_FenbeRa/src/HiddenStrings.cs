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
