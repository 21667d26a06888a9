namespace Spectra
{
    /// <summary>An output device that a controller is reached through over TCP, on Port.</summary>
    public interface TCPOutputDevice
    {
        int Port { get; }
    }
}
