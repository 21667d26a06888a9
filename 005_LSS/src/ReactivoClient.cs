using System;
using System.Net;

/// <summary>
/// The kinds of application request a Reactivo trigger device answers (plain order: nothing here
/// fixes their numbers).
/// </summary>
public enum APP_INFO_TYPE
{
    SET_REMOTE_PORT,
    TRIGGER_REACTIVO,
}

/// <summary>
/// Stand-in for the network link to a Reactivo trigger device (a device, not rebuilt here): the
/// requests go nowhere and no reply comes, as with no device on the network.
/// </summary>
public sealed class ReactivoClient : IDisposable
{
    public void SendAppInfo(IPAddress address, int ourPort, uint devicePort, APP_INFO_TYPE type, byte[] data = null)
    {
    }

    public bool TryReceiveAppInfoReply(out APP_INFO_TYPE type, out byte[] data)
    {
        type = default;
        data = Array.Empty<byte>();
        return false;
    }

    public void Dispose()
    {
    }
}
