/*
 * Models one output device on the network: an IPv4 address, the Ethernet device object found or
 * created for that address, and a list of mapping plugins (Ethernet and DMX) that turn rendered
 * LED strips into output. Setting IP detaches the old device and mappings, looks up the registry
 * by the new address, attaches an existing device or creates one, and announces every dependent
 * property; the WithoutConnect setters change the address without attaching anything. The render
 * loop calls ApplyMappings, which hands the attached device to each mapping. A MappingKey
 * addresses a DMX item by index or an Ethernet strip by a row and column cell. SaveXml and LoadXml
 * persist the full address and each mapping plugin.
 */
global using NetMapping = NetworkDevice;
using System;
using System.Collections.Generic;
using System.Xml;
using System.Net;
using ReactiveUI;
using FenbeRa.Xml;
using FenbeRa.SystemUtils;
using FenbeRa.Ethernet;
using FenbeRa.SystemUtils.Plugins;
using Avalonia.Collections;

public sealed class NetworkDevice : ReactiveObject
{
    /// <summary>
    /// Starts as IPAddress.None, an IPv4 value; the low-byte accessors use index 3, which is the
    /// last octet only for a four-byte address.
    /// </summary>
    IPAddress _ip = IPAddress.None;
    /// <summary>
    /// Order matters: CopyFrom and IsSameAs pair mappings by position, so the list is kept as
    /// Ethernet at 0 and DMX at 1.
    /// </summary>
    AvaloniaList<PluginNodeBase> _mappings = new AvaloniaList<PluginNodeBase>();
    /// <summary>
    /// Null while detached; every connection property is derived from this field.
    /// </summary>
    EthernetDevice _artnetdevice;
    /// <summary>
    /// The last type name and serial number seen from a device, kept so they can still be shown
    /// after the device is dropped or reports nothing.
    /// </summary>
    string _old_device_type = "";
    string _old_serial_number = "";

    /// <summary>
    /// A device starts with its two output mappings, Ethernet then DMX: Clone's CopyFrom fills
    /// them by position and LoadXml by type.
    /// </summary>
    public NetworkDevice()
    {
        // The results are discarded; only the getters' side effect of appending a missing mapping
        // matters, and this order puts Ethernet first.
        _ = Ethernet;
        _ = DmxSection;
    }

    public byte IpLowByte
    {
        get
        {
            byte[] ips = _ip.GetAddressBytes();
            return ips[3];
        }
        set
        {
            byte[] ips = _ip.GetAddressBytes();
            ips[3] = value;
            this.IP = new IPAddress(ips);
        }
    }
    public string IpStr
    {
        get { return _ip.ToString(); }
    }
    public IPAddress IP
    {
        get { return _ip; }
        set
        {
            // A matching address returns early, so assigning the same IP does not drop and
            // re-attach the device.
            if (IPExtension.CompareTo(_ip, value))
                return;

            // Detaching happens before the field changes: the old device is disconnected and its
            // closed handler removed, so it stops reporting status here.
            DetachMappings();
            _ip = value;

            // HasIP compares against the new address, so a registry device already at that address
            // is reused; one is created only when none is found.
            EthernetDevice ad = DeviceRegistry.GetDevices().Find(HasIP);
            if (ad == null)
            {
                ad = DeviceRegistry.CreateDevice(_ip);
            }
            AttachOutputDevice(ad);

            this.RaisePropertyChanged("IP");
            this.RaisePropertyChanged("IPReadonly");
            this.RaisePropertyChanged("IpStr");
            this.RaisePropertyChanged("IpLowByte");
            this.RaisePropertyChanged("IsConnected");
            this.RaisePropertyChanged("IsDisconnected");
            this.RaisePropertyChanged("DeviceTitle");
            this.RaisePropertyChanged("DeviceInfoStr");
            ApplicationHost.GetInstance().Context.RaiseStatusChanged();
        }
    }
    public IPAddress IPReadonly => _ip;

    // A manual address change holds the change notices back until it ends, so the views see the
    // new address once.
    private IDisposable ipChangeNotices;
    public void BeginIpChangeManualAddress() => ipChangeNotices = DelayChangeNotifications();
    /// <summary>
    /// Disposing the handle from DelayChangeNotifications releases the held notices; calling End
    /// without a Begin does nothing.
    /// </summary>
    public void EndIpChangeManualAddress()
    {
        ipChangeNotices?.Dispose();
        ipChangeNotices = null;
    }
    /// <summary>
    /// Changes the last octet without touching the attached device or the mappings, unlike
    /// IpLowByte, so the connection properties still come from whatever device was attached before.
    /// </summary>
    public byte IPLowByteWithoutConnect
    {
        set
        {
            byte[] ipBytes = _ip.GetAddressBytes();
            ipBytes[3] = value;
            IPAddress newIp = new IPAddress(ipBytes);
            if (_ip == newIp)
                return;

            _ip = newIp;

            this.RaisePropertyChanged("IP");
            this.RaisePropertyChanged("IPReadonly");
            this.RaisePropertyChanged("IpStr");
            this.RaisePropertyChanged("IpLowByte");
            this.RaisePropertyChanged("IsConnected");
            this.RaisePropertyChanged("IsDisconnected");
            this.RaisePropertyChanged("DeviceTitle");
            this.RaisePropertyChanged("DeviceInfoStr");
            ApplicationHost.GetInstance().Context.RaiseStatusChanged();
        }
    }
    /// <summary>
    /// Detaches the old device and mappings but attaches nothing, so IsOpened is false afterwards.
    /// </summary>
    public IPAddress IPWithoutConnect
    {
        set
        {
            if (_ip == value)
                return;

            DetachMappings();

            _ip = value;

            this.RaisePropertyChanged("IP");
            this.RaisePropertyChanged("IPReadonly");
            this.RaisePropertyChanged("IpStr");
            this.RaisePropertyChanged("IpLowByte");
            this.RaisePropertyChanged("IsConnected");
            this.RaisePropertyChanged("IsDisconnected");
            this.RaisePropertyChanged("DeviceTitle");
            this.RaisePropertyChanged("DeviceInfoStr");
            ApplicationHost.GetInstance().Context.RaiseStatusChanged();
        }
    }

    /// <summary>
    /// A reported link name is remembered unless it is empty or "Device", and the remembered name
    /// wins. Example: a device that reports a name once and then an empty string keeps showing that
    /// name; "Device" is returned only when nothing was ever remembered.
    /// </summary>
    public string DeviceTypeName
    {
        get
        {
            if (_artnetdevice == null)
            {
                if (_old_device_type != "")
                    return _old_device_type;
                return "Device";
            }
            string type = _artnetdevice.GetLinkName();
            if (type != "")
            {
                if (type != "Device")
                    _old_device_type = type;
            }
            if (_old_device_type != "")
                return _old_device_type;
            return "Device";
        }
    }
    /// <summary>
    /// Built from GetPortNumber: the high byte is printed before the low byte, so 0x0203 gives
    /// "2.3". No device or a zero value gives an empty string.
    /// </summary>
    public string FirmwareVersion
    {
        get
        {
            if (_artnetdevice == null || _artnetdevice.GetPortNumber() == 0)
                return "";
            uint minor = (uint)(_artnetdevice.GetPortNumber() & 0xFF00) >> 8;
            uint major = (uint)(_artnetdevice.GetPortNumber() & 0xFF);
            return $"{minor}.{major}";
        }
    }
    /// <summary>
    /// Taken from GetFirmwareVersion as a decimal string and cached on each read; with no device or
    /// a zero value, the last cached text (initially empty) is returned.
    /// </summary>
    public string SerialNumber
    {
        get
        {
            if (_artnetdevice == null || _artnetdevice.GetFirmwareVersion() == 0)
                return _old_serial_number;
            _old_serial_number = $"{_artnetdevice.GetFirmwareVersion()}";
            return _old_serial_number;
        }
    }
    public string DeviceTitle
    {
        get
        {
            if (SerialNumber != "")
            {
                return $"{IP} : sn{SerialNumber}";
            }
            else
            {
                return $"{IP}";
            }
        }
    }
    public string DeviceInfoStr
    {
        get
        {
            return $"serial number: {SerialNumber}\nconnection status: {((this.IsConnected == true) ? "Connected" : "Disconnected" )}\ndevice type: {DeviceTypeName}\nfirmware version: {FirmwareVersion}";
        }
    }
    /// <summary>
    /// True only when a device is attached and reports connected; a detached device counts as
    /// disconnected.
    /// </summary>
    public bool IsConnected => _artnetdevice?.IsConnected() == true;
    public bool IsOpened => _artnetdevice != null;
    public bool IsDisconnected => !IsConnected;
    /// <summary>
    /// True when every mapping reports empty, and also when the list has none.
    /// </summary>
    public bool IsEmpty
    {
        get
        {
            foreach (var dm in Mappings)
            {
                if (!dm.IsEmpty)
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// Returns the first DmxMapping in the list, creating, parenting and appending one when none
    /// exists, so it never returns null but can grow Mappings.
    /// </summary>
    public DmxMapping DmxSection
    {
        get
        {
            DmxMapping foundDMX = null;
            foreach (var dm in Mappings)
            {
                if (dm is DmxMapping)
                {
                    foundDMX = dm as DmxMapping;
                    break;
                }
            }
            if (foundDMX == null)
            {
                foundDMX = new DmxMapping();
                Mappings.Add(foundDMX);
                foundDMX.Parent = this;
            }
            return foundDMX;
        }
    }
    /// <summary>
    /// Same find-or-append rule as DmxSection, for the first EthernetMapping.
    /// </summary>
    public EthernetMapping Ethernet
    {
        get
        {
            EthernetMapping foundEthernet = null;
            foreach (var dm in Mappings)
            {
                if (dm is EthernetMapping)
                {
                    foundEthernet = dm as EthernetMapping;
                    break;
                }
            }
            if (foundEthernet == null)
            {
                foundEthernet = new EthernetMapping();
                foundEthernet.Parent = this;
                Mappings.Add(foundEthernet);
            }
            return foundEthernet;
        }
    }

    /// <summary>
    /// A new snapshot on each read; it does not follow later connection changes.
    /// </summary>
    public NamedFlag ConnectionInfo
    {
        get
        {
            bool isConnected = IsConnected;
            NamedFlag ci = new NamedFlag();
            ci.Name = IP.ToString();
            ci.Enabled = isConnected;
            return ci;
        }
    }
    public EthernetDevice OutputDevice => _artnetdevice;
    public string Title => IP.ToString();
    public AvaloniaList<PluginNodeBase> Mappings => _mappings;
    public int MappingsCount => _mappings.Count;
    /// <summary>
    /// Ethernet strips come first, in output and strip order, then DMX items; List.Contains keeps
    /// each strip once.
    /// </summary>
    public IList<LedStrip> UsedStrips
    {
        get
        {
            List<LedStrip> usedStrips = new List<LedStrip>();
            {
                foreach (var map in Ethernet.Outputs)
                {
                    foreach (var eo in map.Strips)
                    {
                        LedStrip s = eo.Strip;
                        if (!usedStrips.Contains(s))
                            usedStrips.Add(s);
                    }
                }
            }
            {
                var DMXMapping = DmxSection.Items;
                foreach (var dm in DMXMapping)
                {
                    LedStrip s = dm.Strip;
                    if (!usedStrips.Contains(s))
                        usedStrips.Add(s);
                }
            }
            return usedStrips;
        }
    }

    public void ReleaseDevice()
    {
        if (_artnetdevice != null)
            _artnetdevice.Connect();
    }
    /// <summary>
    /// Resets every mapping before disconnecting the attached device; Stop forwards here.
    /// </summary>
    public void RefreshDevice()
    {
        PrepareMappings();
        if (_artnetdevice != null)
            _artnetdevice.Disconnect();
    }

    /// <summary>
    /// A DMX index other than -1 picks DmxSection.Items[Index]; otherwise a non-empty cell picks
    /// Ethernet output Row and strip Column, with Column -1 meaning the output's first strip.
    /// Example: cell (1, -1) gives strip 0 of output 1, or null when that output has no strips.
    /// Indexes are not range-checked here.
    /// </summary>
    public ChannelSetup GetOutputChannels(MappingKey a)
    {
        if (a == MappingKey.CreateDefault())
            return null;
        if (a.Index != -1)
            return DmxSection.Items[a.Index].OutputChannels;

        if (a.Payload != GridCell.CreateEmpty())
        {
            GridCell pr = a.Payload;
            LedOutput mapObj = Ethernet.Outputs[pr.Row];
            if (pr.Column != -1)
            {
                OutputStrip stripObj = mapObj.Strips[pr.Column];
                return stripObj.OutputChannels;
            }
            else if (mapObj.Strips.Count > 0)
            {
                return mapObj.Strips[0].OutputChannels;
            }
        }
        return null;
    }
    /// <summary>
    /// Only DMX keys resolve; a strip key gives null.
    /// </summary>
    public ChannelSlot2 GetDmxItem(MappingKey a)
    {
        if (a == MappingKey.CreateDefault())
            return null;
        if (a.Index != -1)
            return DmxSection.Items[a.Index];
        return null;
    }
    /// <summary>
    /// Same cell rule as GetOutputChannels, returning the strip itself.
    /// </summary>
    public OutputStrip GetStrip(MappingKey a)
    {
        if (a == MappingKey.CreateDefault())
            return null;
        if (a.Payload != GridCell.CreateEmpty())
        {
            GridCell pr = a.Payload;
            LedOutput mapObj = Ethernet.Outputs[pr.Row];
            if (pr.Column == -1)
            {
                if (mapObj.Strips.Count > 0)
                    return mapObj.Strips[0];
                return null;
            }
            else
            {
                OutputStrip stripObj = mapObj.Strips[pr.Column];
                return stripObj;
            }
        }
        return null;
    }

    /// <summary>
    /// Inverse of GetOutputChannels: Ethernet strips are searched before DMX items, so a channel
    /// set found in both yields the strip key. No match gives the default key, which the getters
    /// turn into null.
    /// </summary>
    public MappingKey FindAddressOf(ChannelSetup o)
    {
        for (int j = 0; j < Ethernet.Outputs.Count; j++)
        {
            LedOutput map = Ethernet.Outputs[j];
            for (int i = 0; i < map.Strips.Count; i++)
            {
                OutputStrip s = map.Strips[i];
                if (s.OutputChannels == o)
                    return new MappingKey(MappingKey.KeyKind.STRIP, new GridCell(j, i));
            }
        }
        for (int i = 0; i < DmxSection.Items.Count; i++)
        {
            ChannelSlot2 map = DmxSection.Items[i];
            if (map.OutputChannels == o)
                return new MappingKey(MappingKey.KeyKind.DMX, i);
        }
        return MappingKey.CreateDefault();
    }
    /// <summary>
    /// Searches Ethernet strips only.
    /// </summary>
    public MappingKey FindAddressOf(OutputStrip s)
    {
        for (int j = 0; j < Ethernet.Outputs.Count; j++)
        {
            LedOutput map = Ethernet.Outputs[j];
            for (int i = 0; i < map.Strips.Count; i++)
            {
                OutputStrip strip = map.Strips[i];
                if (strip == s)
                    return new MappingKey(MappingKey.KeyKind.STRIP, new GridCell(j, i));
            }
        }
        return MappingKey.CreateDefault();
    }
    /// <summary>
    /// Searches DMX items only.
    /// </summary>
    public MappingKey FindAddressOf(ChannelSlot2 s)
    {
        for (int i = 0; i < DmxSection.Items.Count; i++)
        {
            ChannelSlot2 map = DmxSection.Items[i];
            if (map == s)
                return new MappingKey(MappingKey.KeyKind.DMX, i);
        }
        return MappingKey.CreateDefault();
    }

    /// <summary>
    /// Resets this device, assigns the source address (which attaches the registry device), then
    /// copies mappings by position; this list must be at least as long as the source's. If the
    /// source address matches IPAddress.None, the setter returns early and no device is attached.
    /// </summary>
    public void CopyFrom(NetworkDevice nd)
    {
        ResetState();
        this.IP = nd.IP;
        for (int j = 0; j < nd._mappings.Count; j++)
            _mappings[j].CopyFrom(nd._mappings[j]);
    }
    public NetworkDevice Clone()
    {
        NetworkDevice nd = new NetworkDevice();
        nd.CopyFrom(this);
        return nd;
    }
    /// <summary>
    /// Exact type match, so a subclass of the requested type is not returned; null when absent.
    /// </summary>
    public PluginNodeBase GetMappingOfType(Type t)
    {
        foreach (var m in _mappings)
        {
            if (m.GetType() == t)
                return m;
        }
        return null;
    }
    /// <summary>
    /// Reinitializes every mapping, then disconnects and unhooks the device so its closed event no
    /// longer reaches this object; the field is cleared even when nothing was attached.
    /// </summary>
    public void DetachMappings()
    {
        foreach (var m in _mappings)
            m.Initialize();

        if (OutputDevice != null)
        {
            OutputDevice.Disconnect();
            _artnetdevice.RemoveClosedHandler(connectionStatusChanged);
        }
        _artnetdevice = null;
    }
    /// <summary>
    /// Equal only when addresses and counts match and each pair at the same index reports
    /// IsEqualTo; the same mappings in another order count as different.
    /// </summary>
    public bool IsSameAs(NetworkDevice nd)
    {
		if (IP != nd.IP)
			return false;
		if (_mappings.Count != nd._mappings.Count)
		    return false;
		for(int i = 0; i < _mappings.Count; i++)
		{
			PluginNodeBase m_own = _mappings[i];
			PluginNodeBase m_other = nd._mappings[i];
			if (!m_own.IsEqualTo(m_other))
			    return false;
		}
		return true;
    }
    /// <summary>
    /// The closed handler added here is removed again by DetachMappings, so each attach should be
    /// followed by a detach before another attach.
    /// </summary>
    public void AttachOutputDevice(EthernetDevice ad)
    {
        ad.AddClosedHandler(connectionStatusChanged);
        _artnetdevice = ad;
    }
    /// <summary>
    /// Runs on the device's closed event under the global write lock, so clearing blackouts and
    /// raising notices don't interleave with other holders of that lock.
    /// </summary>
    void connectionStatusChanged(object sender, EventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            EZLogger.Info($"---ConnectionChanged---: {IP} : {this.IsConnected}");
            Ethernet.ClearBlackouts();
            this.RaisePropertyChanged("IsConnected");
            this.RaisePropertyChanged("IsDisconnected");
            this.RaisePropertyChanged("DeviceInfoStr");
            ApplicationHost.GetInstance().Context.RaiseStatusChanged();
        }
    }
    /// <summary>
    /// Disconnects every mapping but leaves the attached device as it is; ReleaseMappings forwards
    /// here.
    /// </summary>
    public void CloseMappings()
    {
        foreach (var m in _mappings)
            m.Disconnect();
    }
    // While an export to files runs, the device gets no frames from the render loop.
    bool renderingStopped;
    public void StopRendering() => renderingStopped = true;
    public void StartRendering() => renderingStopped = false;

    /// <summary>
    /// Each mapping gets the attached device, which is null when none is attached; the macro flag
    /// is passed through unchanged.
    /// </summary>
    public void ApplyMappings(RenderContext context, IList<LedStrip> strips, bool do_include_macros)
    {
        if (renderingStopped)
            return;
        foreach (var m in _mappings)
            m.ApplyEffect(context, strips, _artnetdevice, do_include_macros);
    }
    /// <summary>
    /// Resets every mapping; StopMappings and RefreshDevice both call this.
    /// </summary>
    public void PrepareMappings()
    {
        foreach (var m in _mappings)
            m.Reset();
    }
    /// <summary>
    /// Only the reference to the device is dropped; no call is made on it. The mappings are
    /// reinitialized and emptied but stay in the list, so their positions survive.
    /// </summary>
    public void ResetState()
    {
        _ip = IPAddress.None;
        _artnetdevice = null;
        foreach (var m in _mappings)
        {
            m.Initialize();
            m.Clear();
        }
    }

    internal void SendPacket(OutputProtocol.DeviceCommandKind commandKind, byte[] outputSystemVals)
    {
        // The local copy makes the null check and the send use the same reference; with no device
        // the packet is dropped without notice.
        var dev = _artnetdevice;
        if (dev == null)
            return;
        dev.SendMessage(commandKind, outputSystemVals);
    }

    /// <summary>
    /// Writes the full address as an IPFull byte array, then each mapping in list order as a
    /// Mapping plugin element.
    /// </summary>
    public void SaveXml(XmlSaveFile xmlsf, XmlElement rootelement)
    {
        byte[] ips = _ip.GetAddressBytes();

        XmlElement ipelement = xmlsf.XmlDoc.CreateElement("IPFull");
        XmlUtils.SaveByteArray(xmlsf.XmlDoc, ipelement, ips);
        rootelement.AppendChild(ipelement);

        foreach (var m in _mappings)
            PluginUtils.SavePlugin("Mapping", m, xmlsf, rootelement);
    }

    public void LoadXml(XmlLoadFile xmlsf, XmlNode nodepassed)
    {
        EZLogger.Info("Load net mapping");
        ResetState();
        foreach (XmlNode node in nodepassed.ChildNodes)
        {
            byte ip = 0;
            if (XmlUtils.TryToLoadByte(node, "IP", 1, 255, ref ip))
            {
                this.IpLowByte = ip;
            }
            else
            {
                byte[] ipFullBytes = null;
                if (XmlUtils.TryToLoadByteArray(node, "IPFull", ref ipFullBytes))
                {
                    _ip = new IPAddress(ipFullBytes);
                }
                else
                {
                    IPlugin val;
                    if (PluginUtils.TryToLoadPlugin("Mapping", xmlsf, node, typeof(PluginNodeBase), System.Reflection.Assembly.GetExecutingAssembly(), out val))
                    {
                        // The loaded plugin itself is not added; its values are copied into the
                        // existing mapping of the same exact type.
                        PluginNodeBase m = GetMappingOfType(val.GetType());
                        m.CopyFrom(val as PluginNodeBase);
                    }
                }
            }
        }
        // Exactly two mappings held in DMX then Ethernet order are moved into a new list with
        // Ethernet first, matching the constructor order; any other order or count is kept.
        AvaloniaList<PluginNodeBase> l = _mappings;
        if (l.Count == 2)
        {
            _mappings = new AvaloniaList<PluginNodeBase>();
            if (l[0] is DmxMapping && l[1] is EthernetMapping)
            {
                _mappings.Add(l[1]);
                _mappings.Add(l[0]);
            }
            else
                _mappings = l;
        }
    }

    /// <summary>
    /// Predicate for the registry search in the IP setter.
    /// </summary>
    bool HasIP(EthernetDevice a)
    {
        return IPExtension.CompareTo(a.GetAddress(), IP);
    }

    // Names the NetMapping callers use (joined from src/NetMapping.cs).
    public DmxMapping DMX => DmxSection;
    /// <summary>
    /// Stop both resets the mappings and disconnects the device; ReleaseMappings, StopMappings and
    /// ResetAll forward to CloseMappings, PrepareMappings and ResetState.
    /// </summary>
    public void Stop() => RefreshDevice();
    public MappingKey FindTarget(ChannelMapping outputChannels) => FindAddressOf(outputChannels);
    public MappingKey FindTarget(OutputStrip ethernetStripChannels) => FindAddressOf(ethernetStripChannels);
    public MappingKey FindTarget(ChannelSlot2 dmxStripChannels) => FindAddressOf(dmxStripChannels);
    public void ReleaseMappings() => CloseMappings();
    public void StopMappings() => PrepareMappings();
    public void ResetAll() => ResetState();
    public void Render(RenderContext context, IList<LedStrip> strips, bool flag) => ApplyMappings(context, strips, flag);
    public IPAddress DeviceAddress => IPReadonly;
    public void SaveToXml(XmlSaveFile xmlSaveFile, XmlElement element) => SaveXml(xmlSaveFile, element);
    public void LoadFromXml(XmlLoadFile xmlLoadFile, XmlNode element) => LoadXml(xmlLoadFile, element);
}
