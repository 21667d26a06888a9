using FenbeRa.Ethernet;
using FenbeRa.LEDNET3.FrameConstruct;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

/// <summary>
/// Sends rendered LED frames to network devices over UDP.
/// </summary>
internal sealed class UdpLedController : IFrameOutput
{
    private ArtNetController artNetController;
    private LedStripCollection ledStrips;
    private byte[] headerBuffer;
    private SoltetixUDPSocket udpSocket;
    private byte sequenceNumber;
    private ArtNetMapping settings;
    private List<ArtNetEndpoint> devices;
    private UniverseBuilder universeBuilder;
    private List<IPEndPoint> e131DestEndpoints;
    private List<(ArtNetEndpoint device, List<PacketBuffer> packets)> outputResponses;
    private int maxPacketsPerFrame;
    private FenbeRa.Performance.ByteArray discoveryPacketData;

    /// <summary>
    /// Initializes a new instance of the <see cref="UdpLedController"/> class
    /// </summary>
    public UdpLedController(MainViewModel viewModel)
    {
        this.settings = new ArtNetMapping();
        this.devices = new List<ArtNetEndpoint>();
        this.universeBuilder = new UniverseBuilder();
        this.e131DestEndpoints = new List<IPEndPoint>();
        this.outputResponses = new List<(ArtNetEndpoint device, List<PacketBuffer> packets)>();
        this.discoveryPacketData = new FenbeRa.Performance.ByteArray(DetectResponse.Length);

        Init(viewModel);
    }

    /// <summary>
    /// Gets an indication whether networking is currently active.
    /// </summary>
    public bool IsActive
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Retrieves a list of IP addresses of local hosts which may be used for
    /// binding network sockets for communication with remote devices.
    /// </summary>
    public List<IPAddress> GetLocalAddresses()
    {
        return FenbeRa.Network.NetworkUtilities.GetHostAddresses();
    }

    /// <summary>
    /// Sends the frame header to all destination endpoints.
    /// </summary>
    public void SendBlackFrame()
    {
        if (this.udpSocket != null && this.headerBuffer != null)
        {
            this.e131DestEndpoints.ForEach(endPoint => this.udpSocket.Send(this.headerBuffer, 0, this.headerBuffer.Length, endPoint));
        }
    }

    /// <summary>
    /// Closes the UDP connection and stops the devices.
    /// </summary>
    public void Close()
    {
        if (this.udpSocket != null)
        {
            this.udpSocket.Close();
            this.udpSocket = null;
        }

        this.devices.ForEach(x => x.Stop());
    }

    /// <summary>
    /// Sends the universes of a rendered frame to the devices.
    /// </summary>
    /// <param name="frame">Rendered frame.</param>
    /// <param name="renderer">Layer transition renderer.</param>
    /// <param name="clipState">Clip state.</param>
    /// <param name="colorDurationTicks">Duration of the previous rendering operation.</param>
    public void Present(RenderContext frame, LayerTransitionRenderer renderer, ClipState clipState, long colorDurationTicks)
    {
        sequenceNumber++;

        List<int> channelIndices = this.ledStrips?.Where(x => x.IsDigital).Select(x => x.Id).ToList() ?? new List<int>();
        int sentCount = 0;

        this.outputResponses.Clear();

        this.devices.ForEach(device =>
        {
            this.universeBuilder.FlushUniverses();
            List<PacketBuffer> packets = this.universeBuilder.BuildUniverses(device.GetSource(), frame, this.sequenceNumber, channelIndices);
            packets.ForEach(packet =>
            {
                if (sentCount >= this.maxPacketsPerFrame)
                {
                    return;
                }

                this.udpSocket?.Send(packet.GetData().Array, 0, packet.GetData().UsedLength, device.GetEndPoint());
                sentCount++;
            });
            this.outputResponses.Add((device, packets));
        });

        if (this.headerBuffer != null)
        {
            this.e131DestEndpoints.ForEach(endPoint => this.udpSocket?.Send(this.headerBuffer, 0, this.headerBuffer.Length, endPoint));
        }
    }

    /// <summary>
    /// Applies the mapping and sends the discovery message to the known outputs.
    /// </summary>
    public void SendSettings(ArtNetMapping settings)
    {
        this.settings = settings;

        SendDiscoveryResponseTo(this.e131DestEndpoints);
    }

    private void Init(MainViewModel viewModel)
    {
        this.maxPacketsPerFrame = int.MaxValue;

        this.outputResponses.Clear();

        InitDeviceDetection();
    }

    private void InitDeviceDetection()
    {
        BinaryDataHelper.ConvertStructToByteArrayBigEndian(new DetectMessage(), this.discoveryPacketData.Array);
    }

    private void SendDiscoveryResponseTo(List<IPEndPoint> endpoints)
    {
        foreach (var ep in endpoints)
        {
            this.udpSocket?.Send(this.discoveryPacketData.Array, 0, this.discoveryPacketData.Array.Length, ep);
        }
    }
}
