using System;
using System.Collections.Generic;
using System.Net;
using FenbeRa.Ethernet;
using FenbeRa.Performance;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

sealed partial class EthernetOutput : IPresenter
{
    ArtNetMappingModel _mappingModel;
    StripCollection _strips;
    byte[] _buffer;
    SoltetixUDPSocket _networkClient;
    byte _count;
    DeviceList _devices;
    List<ArtNetEndpoint> _endpoints;
    UniverseBuilder _universeBuilder;
    List<IPEndPoint> _WebClients;
    List<(ArtNetEndpoint, List<StructBuffer>)> _sentPackets;
    int _maxPacketCount;
    ByteArray _sharedMemory;

    public EthernetOutput(ActionContext context)
    {
        InitTheOtherVariables(ref _devices, ref _endpoints, ref _universeBuilder, ref _WebClients, ref _sentPackets, ref _sharedMemory);
        InitializeArtNet(context);
    }

    public bool IsActive { get { return true; } }

    sealed class FrameSendContext
    {
        public EthernetOutput owner;
        public LedStripSet frame;
        public List<int> indexes;
        public int sentCount;

        internal void SendDeviceFrames(ArtNetEndpoint endpoint)
        {
            DeviceSendContext deviceContext = new DeviceSendContext();
            deviceContext.context = this;
            deviceContext.device = endpoint;
            owner._universeBuilder.FlushAll();
            List<StructBuffer> packets = owner._universeBuilder.BuildUniverses(deviceContext.device.GetNetworkAdapter(), frame, owner._count, indexes);
            packets.ForEach(deviceContext.SendBlock);
            owner._sentPackets.Add((deviceContext.device, packets));
        }

        internal void SendPacket(IPEndPoint address)
        {
            owner._networkClient.Send(owner._buffer, 0, owner._buffer.Length, address);
        }
    }

    sealed class DeviceSendContext
    {
        public ArtNetEndpoint device;
        public FrameSendContext context;

        internal void SendBlock(StructBuffer block)
        {
            if (context.sentCount >= context.owner._maxPacketCount) return;
            context.owner._networkClient.Send(block.GetBuffer().Array, 0, block.GetBuffer().UsedLength, device.GetEndpoint());
            context.sentCount++;
        }
    }

    sealed class AddressFilter
    {
        public IPAddress address;

        internal bool MatchesAddress(IPEndPoint endpoint)
        {
            return Equals(address, endpoint.Address);
        }
    }

    sealed class CachedSelectors
    {
        public static Func<ArtNetEndpoint, IPAddress> AddressSelector;
        public static Func<LedStrip, bool> DigitalSelector;
        public static Func<LedStrip, int> IdSelector;
        public static Action<ArtNetEndpoint> DeviceReset;
        public static readonly CachedSelectors Instance = new CachedSelectors();

        internal IPAddress GetDeviceAddress(ArtNetEndpoint device)
        {
            return device.GetEndpoint().Address;
        }

        internal bool IsDigitalChannel(LedStrip strip)
        {
            return strip.IsDigital;
        }

        internal int GetChannelId(LedStrip strip)
        {
            return strip.Id;
        }

        internal void ResetDevice(ArtNetEndpoint device)
        {
            device.Shutdown();
        }
    }

    sealed class BlockSendContext
    {
        public (ArtNetEndpoint, List<StructBuffer>) deviceBlock;
        public EthernetOutput owner;

        internal void SendBlockData(StructBuffer block)
        {
            owner._networkClient.Send(block.GetBuffer().Array, 0, block.GetBuffer().UsedLength, deviceBlock.Item1.GetEndpoint());
        }
    }
}
