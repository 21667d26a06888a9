namespace FenbeRa.Ethernet.ImplV2
{
    /// <summary>
    /// Network client settings. The language table behind GetLang is not part of the first
    /// commit, so GetLang gives the key itself as a placeholder.
    /// </summary>
    internal sealed class Config
    {
        public static Config I { get; } = new Config();

        public string GetLang(string key)
        {
            return key;
        }
    }
}
