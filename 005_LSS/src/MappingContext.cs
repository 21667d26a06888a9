/*
 * Keeps an ordered list of network mappings and a color balance set, and ties each mapping to an
 * Ethernet device in NodeRegistry that is found or created by IP address. Add, insert and remove
 * raise change notifications for the list and its emptiness flag. Load builds fresh mappings from
 * XML and passes them to ReplaceMappings, which rebuilds the device bindings and unregisters
 * devices whose addresses no longer appear. Save writes one NetMapping element per mapping, then
 * the color balances, into the same parent element.
 */
using Avalonia.Collections;
using FenbeRa;
using FenbeRa.Ethernet;
using FenbeRa.Xml;
using ReactiveUI;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

public sealed class MappingContext : ReactiveObject, IModule
{
    public static string DefaultName = "Mapping";
    private AvaloniaList<NetMapping> netMappings = new AvaloniaList<NetMapping>();
    private ColorBalanceSet colorBalances = new ColorBalanceSet();

    public ColorBalanceSet ColorBalances => colorBalances;
    public int NetMappingsCount => netMappings.Count;
    public AvaloniaList<NetMapping> NetMappings => netMappings;
    public bool IsNotEmpty => netMappings.Count != 0;

    public NetMapping this[int index]
    {
        get => netMappings[index];
        set => netMappings[index] = value;
    }

    public string Name => DefaultName;

    public void Init()
    {
    }

    public void CloseSoftware()
    {
        // Disposes every registered device, including those still attached to mappings.
        NodeRegistry.DisposeAndClear();
    }

    public int IndexOfMapping(NetMapping mapping)
    {
        return netMappings.IndexOf(mapping);
    }

    public bool ContainsLowByte(int a)
    {
        // Linear scan; true as soon as any mapping has this low byte.
        foreach (NetMapping mapping in netMappings)
        {
            if (mapping.IpLowByte == a)
                return true;
        }
        return false;
    }

    public void ReplaceMappings(AvaloniaList<NetMapping> b)
    {
        List<EthernetDevice> list = NodeRegistry.GetAll();
        // Addresses become longs so that plain list Contains can compare the current and incoming
        // address sets.
        List<long> old = list.Select(item => item.GetAddress().ToLongInverted()).ToList();
        List<long> next = b.Select(item => item.IP.ToLongInverted()).ToList();

        // While devices are rebound, netMappings is an empty list; b only becomes visible at the
        // end, and no change notification is raised.
        AvaloniaList<NetMapping> temp = netMappings;
        netMappings = new AvaloniaList<NetMapping>();

        foreach (NetMapping mapping in temp)
            mapping.DetachDevice();

        // Only devices whose address is missing from the new set are unregistered; shared
        // addresses keep their device.
        foreach (long item in old)
        {
            if (!next.Contains(item))
                NodeRegistry.UnregisterByAddress(IPExtension.LongToByteAddressInverted(item));
        }

        List<EthernetDevice> added = new List<EthernetDevice>();
        foreach (NetMapping item in b)
        {
            // Find returns the first registered device at this IP, so if two mappings in b share
            // an IP, the second finds a device already in added and gets a newly created one.
            EthernetDevice foundCam = NodeRegistry.GetAll().Find((cam) => cam.GetAddress().CompareTo(item.IP));
            if (foundCam == null || added.Contains(foundCam))
                foundCam = NodeRegistry.Create(item.IP);
            added.Add(foundCam);
            item.AttachDevice(foundCam);
        }
        netMappings = b;
    }

    public void AddMapping(NetMapping b)
    {
        netMappings.Add(b);
        // Unlike ReplaceMappings, an already attached device is reused, so two mappings with the
        // same IP share one device.
        EthernetDevice foundCam = NodeRegistry.GetAll().Find((cam) => cam.GetAddress().CompareTo(b.IP));
        if (foundCam == null)
            foundCam = NodeRegistry.Create(b.IP);
        b.AttachDevice(foundCam);
        this.RaisePropertyChanged("NetMappings");
        this.RaisePropertyChanged("IsNotEmpty");
    }

    public void InsertMapping(int index, NetMapping b)
    {
        netMappings.Insert(index, b);
        EthernetDevice foundCam = NodeRegistry.GetAll().Find((cam) => cam.GetAddress().CompareTo(b.IP));
        if (foundCam == null)
            foundCam = NodeRegistry.Create(b.IP);
        b.AttachDevice(foundCam);
        this.RaisePropertyChanged("NetMappings");
        this.RaisePropertyChanged("IsNotEmpty");
    }

    public void RemoveMapping(NetMapping mapping)
    {
        // The device is detached but stays registered in NodeRegistry.
        netMappings.Remove(mapping);
        mapping.DetachDevice();

        this.RaisePropertyChanged("NetMappings");
        this.RaisePropertyChanged("IsNotEmpty");
    }

    public void SortMappings()
    {
        // OrderBy is stable, so mappings with equal low bytes keep their relative order.
        List<NetMapping> items = netMappings.OrderBy(item => item.IpLowByte).ToList();
        // The list is rebuilt only when the order changed, but the notification is raised either
        // way.
        if (!items.SequenceEqual(netMappings))
        {
            netMappings.Clear();
            foreach (NetMapping item in items)
                netMappings.Add(item);
        }
        this.RaisePropertyChanged("NetMappings");
    }

    public void ReleaseMappings()
    {
        foreach (NetMapping mapping in netMappings)
            mapping.DisconnectOutput();
    }

    public void Save(XmlSaveFile sf, XmlElement element)
    {
        foreach (NetMapping mapping in netMappings)
        {
            XmlElement element2 = sf.XmlDoc.CreateElement("NetMapping");
            mapping.SaveToXml(sf, element2);
            element.AppendChild(element2);
        }

        colorBalances.Save(sf, element);
    }

    public void Load(XmlLoadFile lf, XmlNode node)
    {
        AvaloniaList<NetMapping> list = new AvaloniaList<NetMapping>();
        foreach (XmlNode child in node.ChildNodes)
        {
            // Child nodes with any other name are ignored.
            if (child.Name != "NetMapping")
                continue;
            NetMapping mapping = new NetMapping();
            mapping.LoadFromXml(lf, child);
            list.Add(mapping);
        }

        // Color balances are loaded before the mappings are rebound to devices.
        colorBalances.Load(lf, node);
        ReplaceMappings(list);
    }

    public void Preclear()
    {
        // Stops each mapping but leaves its device attached.
        foreach (NetMapping mapping in netMappings)
            mapping.StopMappings();
    }

    public void Clear()
    {
        // Each mapping is detached and reset before the list is emptied; devices remain
        // registered.
        foreach (NetMapping mapping in netMappings)
        {
            mapping.DetachDevice();
            mapping.ResetAll();
        }
        netMappings.Clear();
        colorBalances.Deactivate();
    }

    public void Copy(IModule e)
    {
        // e must be a MappingContext. The clones are added without being attached to devices.
        Clear();
        MappingContext other = e as MappingContext;
        foreach (NetMapping mapping in other.netMappings)
            netMappings.Add(mapping.Clone());

        ColorBalances.CopyFrom(other.colorBalances);
    }

    public bool MatchesMappings(MappingContext a)
    {
        // Order-sensitive: lists match only with equal counts and a matching config at every
        // index.
        if (a.netMappings.Count != this.netMappings.Count)
            return false;

        for (int i = 0; i < this.netMappings.Count; i++)
        {
            NetMapping aVar = this.netMappings[i];
            NetMapping aVar2 = a.netMappings[i];
            if (!aVar.MatchesConfig(aVar2))
                return false;
        }

        return true;
    }
}
