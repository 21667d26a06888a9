namespace FenbeRa.Ethernet;

internal sealed partial class EthDevice
{
    /// <summary>
    /// Where the device's connection stands: stopped, being set up, or ready.
    /// </summary>
    public enum State
    {
        Stopped,
        InProgress,
        Initialized
    }
}
