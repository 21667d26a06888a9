/*
 * Keeps the ordered list of network device mappings plus a color-balance list, and ties each
 * mapping to an EthernetDevice from DeviceRegistry by reusing a registered device with the same
 * address or creating one. Adding or inserting attaches a device and raises change notifications,
 * while removing detaches it. ReplaceAll swaps in a whole list: it detaches the old mappings,
 * drops registry devices whose address is no longer used, and gives each incoming mapping its own
 * device. Load builds mappings from "NetMapping" child elements and loads color balances, then
 * hands the list to ReplaceAll. Save writes the same structure back.
 */
global using MappingContext = NetMappingManager;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.Ethernet;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class NetMappingManager : ReactiveObject, IModule
{
  /// <summary>
  /// Static and mutable, so a change through DefaultName's setter alters Name for every instance.
  /// </summary>
  public static string ModuleName = "Mapping";

  private AvaloniaList<NetworkDevice> netMappings = new AvaloniaList<NetworkDevice>();
  private ColorBalanceList colorBalances = new ColorBalanceList();

  public ColorBalanceList ColorBalances => colorBalances;

  public int NetMappingsCount => netMappings.Count;

  public AvaloniaList<NetworkDevice> NetMappings => netMappings;

  public bool IsNotEmpty => netMappings.Count != 0;

  /// <summary>
  /// Setting through the indexer swaps the entry directly, with no device attach or change
  /// notification as in AddMapping.
  /// </summary>
  public NetworkDevice this[int index]
  {
    get => netMappings[index];
    set => netMappings[index] = value;
  }

  public string Name => ModuleName;

  public void Init()
  {
  }

  public void CloseSoftware()
  {
    DeviceRegistry.ClearDevices();
  }

  public int IndexOfMapping(NetworkDevice mapping)
  {
    return netMappings.IndexOf(mapping);
  }

  /// <summary>
  /// Linear scan that returns true on the first mapping with a matching IpLowByte, and false for an
  /// empty list.
  /// </summary>
  public bool ContainsLowByte(int lowByte)
  {
    foreach (NetworkDevice mapping in netMappings)
    {
      if (mapping.IpLowByte == lowByte)
        return true;
    }
    return false;
  }

  public void ReplaceAll(AvaloniaList<NetworkDevice> mappings)
  {
    // Both key lists are captured before anything is detached or removed, so the comparison below
    // uses the registry and incoming addresses as they stood on entry.
    List<long> deviceKeys = DeviceRegistry.GetDevices()
      .Select(device => IPExtension.ToLongInverted(device.GetAddress()))
      .ToList();
    List<long> mappingKeys = mappings
      .Select(mapping => IPExtension.ToLongInverted(mapping.DeviceAddress))
      .ToList();

    AvaloniaList<NetworkDevice> oldMappings = netMappings;
    netMappings = new AvaloniaList<NetworkDevice>();
    foreach (NetworkDevice mapping in oldMappings)
      mapping.DetachMappings();

    // Each registry device whose address is absent from the incoming list is removed. For example,
    // with registry devices at .10 and .11 and incoming mappings only at .11, the .10 device goes.
    foreach (long key in deviceKeys)
    {
      if (!mappingKeys.Contains(key))
        DeviceRegistry.RemoveDevicesByAddress(IPExtension.LongToByteAddressInverted(key));
    }

    List<EthernetDevice> usedDevices = new List<EthernetDevice>();
    foreach (NetworkDevice mapping in mappings)
    {
      EthernetDevice device = DeviceRegistry.GetDevices()
        .Find(d => IPExtension.CompareTo(d.GetAddress(), mapping.DeviceAddress));
      // Find returns the first device with a matching address. If an earlier mapping in this loop
      // already took that device, a new one is created, so two mappings with the same address get
      // separate devices.
      if (device == null || usedDevices.Contains(device))
        device = DeviceRegistry.CreateDevice(mapping.DeviceAddress);
      usedDevices.Add(device);
      mapping.AttachOutputDevice(device);
    }

    // The caller's list object itself becomes the live list, so later changes through either
    // reference affect both.
    netMappings = mappings;
  }

  public void AddMapping(NetworkDevice mapping)
  {
    netMappings.Add(mapping);
    EthernetDevice device = DeviceRegistry.GetDevices()
      .Find(d => IPExtension.CompareTo(d.GetAddress(), mapping.DeviceAddress));
    // Unlike ReplaceAll, a matching device is reused even if another mapping already holds it.
    if (device == null)
      device = DeviceRegistry.CreateDevice(mapping.DeviceAddress);
    mapping.AttachOutputDevice(device);
    this.RaisePropertyChanged(nameof(NetMappings));
    this.RaisePropertyChanged(nameof(IsNotEmpty));
  }

  public void InsertMapping(int index, NetworkDevice mapping)
  {
    netMappings.Insert(index, mapping);
    EthernetDevice device = DeviceRegistry.GetDevices()
      .Find(d => IPExtension.CompareTo(d.GetAddress(), mapping.DeviceAddress));
    if (device == null)
      device = DeviceRegistry.CreateDevice(mapping.DeviceAddress);
    mapping.AttachOutputDevice(device);
    this.RaisePropertyChanged(nameof(NetMappings));
    this.RaisePropertyChanged(nameof(IsNotEmpty));
  }

  public void RemoveMapping(NetworkDevice mapping)
  {
    netMappings.Remove(mapping);
    // DetachMappings runs even when the mapping was not in the list and Remove changed nothing.
    mapping.DetachMappings();
    this.RaisePropertyChanged(nameof(NetMappings));
    this.RaisePropertyChanged(nameof(IsNotEmpty));
  }

  public void SortMappings()
  {
    // OrderBy is stable, so mappings with equal low bytes keep their relative order. The list is
    // only cleared and refilled when the order actually differs, but the property change is raised
    // either way.
    List<NetworkDevice> sorted = netMappings.OrderBy(mapping => mapping.IpLowByte).ToList();
    if (!sorted.SequenceEqual(netMappings))
    {
      netMappings.Clear();
      foreach (NetworkDevice mapping in sorted)
        netMappings.Add(mapping);
    }
    this.RaisePropertyChanged(nameof(NetMappings));
  }

  public void CloseMappings()
  {
    // Releases each mapping's device but leaves the list and registry as they are.
    foreach (NetworkDevice mapping in netMappings)
      mapping.ReleaseDevice();
  }

  public void Save(XmlSaveFile xmlFile, XmlElement parentEl)
  {
    foreach (NetworkDevice mapping in netMappings)
    {
      XmlElement mappingEl = xmlFile.XmlDoc.CreateElement("NetMapping");
      mapping.SaveXml(xmlFile, mappingEl);
      parentEl.AppendChild(mappingEl);
    }
    // Color balances are appended to the same parent after the mapping elements, which is why Load
    // filters children by the "NetMapping" name.
    colorBalances.Save(xmlFile, parentEl);
  }

  public void Load(XmlLoadFile xmlFile, XmlNode parentNode)
  {
    AvaloniaList<NetworkDevice> loaded = new AvaloniaList<NetworkDevice>();
    foreach (XmlNode node in parentNode.ChildNodes)
    {
      if (node.Name != "NetMapping")
        continue;
      NetworkDevice mapping = new NetworkDevice();
      mapping.LoadXml(xmlFile, node);
      loaded.Add(mapping);
    }
    // Color balances load before ReplaceAll rewires devices.
    colorBalances.Load(xmlFile, parentNode);
    ReplaceAll(loaded);
  }

  public void Preclear()
  {
    foreach (NetworkDevice mapping in netMappings)
      mapping.PrepareMappings();
  }

  public void Clear()
  {
    // Each mapping is detached and reset before the list is emptied. Registry devices are not
    // removed here.
    foreach (NetworkDevice mapping in netMappings)
    {
      mapping.DetachMappings();
      mapping.ResetState();
    }
    netMappings.Clear();
    colorBalances.Stop();
  }

  public void Copy(IModule module)
  {
    Clear();
    // The module must be a NetMappingManager. Otherwise other is null and the loop throws after
    // Clear has already emptied this instance.
    NetMappingManager other = module as NetMappingManager;
    foreach (NetworkDevice mapping in other.netMappings)
      netMappings.Add(mapping.Clone());
    ColorBalances.CopyFrom(other.colorBalances);
  }

  public bool HasSameMappings(NetMappingManager other)
  {
    // The comparison is order-sensitive: the same mappings in a different order give false, and
    // two empty managers give true.
    if (other.netMappings.Count != netMappings.Count)
      return false;
    for (int i = 0; i < netMappings.Count; i++)
    {
      if (!netMappings[i].IsSameAs(other.netMappings[i]))
        return false;
    }
    return true;
  }

    // Names the MappingContext callers use (joined from src/MappingContext.cs).
    public static string DefaultName { get => ModuleName; set => ModuleName = value; }
    /// <summary>
    /// ReleaseMappings and UpdateConfigFiles are both aliases that only run CloseMappings.
    /// </summary>
    public void ReleaseMappings() => CloseMappings();
    // The name the workspace importer calls at the step where WorkspaceLoader closes the mappings.
    public void UpdateConfigFiles() => CloseMappings();
}
