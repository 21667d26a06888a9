using System.Net;
using FenbeRa.Performance;

internal sealed class ArtNetEndpoint
{
    /// <summary>
    /// Endpoint of the board the connection is connected to.
    /// </summary>
    private IPEndPoint endPoint;
    /// <summary>
    /// Controller the connection is a part of.
    /// </summary>
    private ControllerConfig source;

    public ArtNetEndpoint(ControllerConfig controller)
    {
        SetSource(controller);
        // 6454 is the Art-Net UDP port. The address is read only here, so a later SetSource does
        // not move the endpoint.
        endPoint = new IPEndPoint(controller.GetIpAddress(), 6454);
    }

    /// <summary>
    /// Controller the connection is a part of.
    /// </summary>
    public ControllerConfig GetSource()
    {
        return source;
    }

    /// <summary>
    /// Sets the controller the connection is a part of.
    /// </summary>
    public void SetSource(ControllerConfig controller)
    {
        source = controller;
    }

    /// <summary>
    /// Endpoint of the board the connection is connected to.
    /// </summary>
    public IPEndPoint GetEndPoint()
    {
        return endPoint;
    }

    /// <summary>
    /// Whether the connection is open for sending DMX.
    /// </summary>
    public bool IsEnabled()
    {
        return true;
    }

    public void Stop()
    {

    }
}
