namespace FenbeRa.Ethernet
{
    /// <summary>
    /// Whether a network adapter is up, as NetworkAdapters finds it.
    /// </summary>
    public enum Connection
    {
        disconnected,
        connected
    }
}
