/*
 * Holds the controller settings and a UDP target endpoint built from their IP address on port
 * 6454, the standard Art-Net port, and exposes both through two sets of accessor names.
 */
using System.Net;

internal sealed class ArtNetEndpoint
{
    IPEndPoint targetEndpoint;
    ControllerSettings controllerSettings;

    public ArtNetEndpoint(ControllerSettings settings)
    {
        SetNetworkAdapter(settings);
        targetEndpoint = new IPEndPoint(settings.GetIpAddress(), 6454);
    }

    public ControllerSettings GetNetworkAdapter()
    {
        return controllerSettings;
    }

    /// <summary>
    /// Only the stored settings are replaced; the endpoint built in the constructor keeps its
    /// original address.
    /// </summary>
    public void SetNetworkAdapter(ControllerSettings settings)
    {
        controllerSettings = settings;
    }

    public IPEndPoint GetEndpoint()
    {
        return targetEndpoint;
    }

    public bool CanSend()
    {
        return true;
    }

    public void Shutdown()
    {
        // currently nothing to do
    }

    // The names UdpLedController calls (joined from src/ArtNetEndpoint.cs).
    public ControllerSettings GetSource() => GetNetworkAdapter();

    public IPEndPoint GetEndPoint() => GetEndpoint();

    public void Stop() => Shutdown();
}
