/*
 * Ties an IPv4 address to an EthernetDevice and to a list of output mappings, one EthernetMapping
 * and one DmxMapping. It exposes the device's identity and connection state as bindable
 * properties. Setting IP detaches the current device, finds or creates a registered device for the
 * new address, and attaches it. Each change raises property notifications and invalidates the
 * preview. Mappings are reached through the lazily created Ethernet and DMX accessors, and strips
 * are located through StripRef values. The address and mappings persist as XML, and LoadFromXml
 * puts the Ethernet mapping first when it loads.
 */
using Avalonia.Collections;
using FenbeRa.Ethernet;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Xml;
public sealed class NetMapping : ReactiveObject
{
    private IPAddress _ip;
    /// <summary>
    /// Holds at most one mapping per concrete type, because the DMX, Ethernet and FindMappingOfType
    /// lookups all take the first match.
    /// </summary>
    private AvaloniaList<ConnectableNode> _mappings;
    private EthernetDevice? _outputDevice;
    /// <summary>
    /// Keeps the last non-empty device name so the UI still shows it after the device is gone.
    /// </summary>
    private string _cashDeviceTypeNameStr;
    /// <summary>
    /// Keeps the last non-zero serial number, for the same reason.
    /// </summary>
    private string _cashSerialNumberStr;
    public byte IpLowByte
    {
        get
        {
            // Index 3 is the last octet, so this assumes a four-byte IPv4 address.
            byte[] addressBytes = _ip.GetAddressBytes();
            return addressBytes[3];
        }
        set
        {
            byte[] addressBytes = _ip.GetAddressBytes();
            addressBytes[3] = value;
            IP = new IPAddress(addressBytes);
        }
    }
    public string IpStr => _ip.ToString();
    public IPAddress IP
    {
        get
        {
            return _ip;
        }
        set
        {
            // No action is taken when the address compares equal, so setting the same address
            // keeps the current device attached and raises nothing.
            if (IPExtension.CompareTo(_ip, value))
            {
                return;
            }
            // The old device is detached before _ip changes, so its Closed handler is removed and
            // the mappings are disconnected from it.
            DetachDevice();
            _ip = value;
            // The lambda reads IP after _ip has been assigned, so it matches against the new
            // address. A registered device is reused before a new one is created.
            EthernetDevice device = NodeRegistry.GetAll().Find((EthernetDevice item) => IPExtension.CompareTo(item.GetAddress(), IP));
            if (device == null)
            {
                device = NodeRegistry.Create(_ip);
            }
            AttachDevice(device);
            this.RaisePropertyChanged("IP");
            this.RaisePropertyChanged("IPReadonly");
            this.RaisePropertyChanged("IpStr");
            this.RaisePropertyChanged("IpLowByte");
            this.RaisePropertyChanged("IsConnected");
            this.RaisePropertyChanged("IsDisconnected");
            this.RaisePropertyChanged("DeviceTitle");
            this.RaisePropertyChanged("DeviceInfoStr");
            ApplicationController.GetInstance().Context.InvalidatePreview();
        }
    }
    public IPAddress IPReadonly => _ip;
    public byte IPLowByteWithoutConnect
    {
        set
        {
            // Changes only the last octet and leaves the device binding untouched, unlike
            // IpLowByte.
            byte[] addressBytes = _ip.GetAddressBytes();
            addressBytes[3] = value;
            IPAddress iPAddress = new IPAddress(addressBytes);
            if ((object)_ip == iPAddress)
            {
                return;
            }
            _ip = iPAddress;
            this.RaisePropertyChanged("IP");
            this.RaisePropertyChanged("IPReadonly");
            this.RaisePropertyChanged("IpStr");
            this.RaisePropertyChanged("IpLowByte");
            this.RaisePropertyChanged("IsConnected");
            this.RaisePropertyChanged("IsDisconnected");
            this.RaisePropertyChanged("DeviceTitle");
            this.RaisePropertyChanged("DeviceInfoStr");
            ApplicationController.GetInstance().Context.InvalidatePreview();
        }
    }
    public IPAddress IPWithoutConnect
    {
        set
        {
            // Detaches the current device but attaches none, so IsConnected reads false until a
            // device is attached again.
            if ((object)_ip != value)
            {
                DetachDevice();
                _ip = value;
                this.RaisePropertyChanged("IP");
                this.RaisePropertyChanged("IPReadonly");
                this.RaisePropertyChanged("IpStr");
                this.RaisePropertyChanged("IpLowByte");
                this.RaisePropertyChanged("IsConnected");
                this.RaisePropertyChanged("IsDisconnected");
                this.RaisePropertyChanged("DeviceTitle");
                this.RaisePropertyChanged("DeviceInfoStr");
                ApplicationController.GetInstance().Context.InvalidatePreview();
            }
        }
    }
    public string DeviceTypeName
    {
        get
        {
            if (_outputDevice == null)
            {
                return _cashDeviceTypeNameStr;
            }
            string text = _outputDevice.GetName();
            // An empty name from the device does not overwrite the cached one.
            if (text != "")
            {
                _cashDeviceTypeNameStr = text;
            }
            return _cashDeviceTypeNameStr;
        }
    }
    public string FirmwareVersion
    {
        get
        {
            if (_outputDevice == null || _outputDevice.GetIdentifier() == 0)
            {
                return "";
            }
            // Bits 8–15 give the major number and bits 0–7 the minor number, so an identifier of
            // 0x0203 yields "2.3". An identifier of 0 yields "".
            uint num = (_outputDevice.GetIdentifier() & 0xFF00) >> 8;
            uint num2 = _outputDevice.GetIdentifier() & 0xFFu;
            return $"{num}.{num2}";
        }
    }
    public string SerialNumber
    {
        get
        {
            if (_outputDevice == null || _outputDevice.GetTimestamp() == 0)
            {
                return _cashSerialNumberStr;
            }
            // The device timestamp is shown in decimal as the serial number, and the cache is
            // refreshed on each read while it is non-zero.
            string cashSerialNumberStr = $"{_outputDevice.GetTimestamp()}";
            _cashSerialNumberStr = cashSerialNumberStr;
            return _cashSerialNumberStr;
        }
    }
    public string DeviceTitle
    {
        get
        {
            if (!(SerialNumber != ""))
            {
                return $"{IP}";
            }
            return $"{IP} : sn{SerialNumber}";
        }
    }
    public string DeviceInfoStr
    {
        get
        {
            string text = (IsConnected ? "Connected" : "Disconnected");
            return $"serial number: {SerialNumber}\nconnection status: {text}\ndevice type: {DeviceTypeName}\nfirmware version: {FirmwareVersion}";
        }
    }
    public bool IsConnected
    {
        get
        {
            EthernetDevice device = _outputDevice;
            if (device == null)
            {
                return false;
            }
            return device.IsConnected();
        }
    }
    public bool IsOpened => _outputDevice != null;
    public bool IsDisconnected => !IsConnected;
    public bool IsEmpty
    {
        get
        {
            // This is true when every mapping reports empty, and also when the list has no
            // mappings.
            foreach (ConnectableNode mapping in _mappings)
            {
                if (!mapping.IsEmpty)
                {
                    return false;
                }
            }
            return true;
        }
    }
    public DmxMapping DMX
    {
        get
        {
            foreach (ConnectableNode mapping in _mappings)
            {
                if (!(mapping is DmxMapping result))
                {
                    continue;
                }
                return result;
            }
            // If no DmxMapping exists, one is created on first access and appended, so reading
            // this property can change Mappings.
            DmxMapping dMXOutputMapping = new DmxMapping();
            _mappings.Add(dMXOutputMapping);
            dMXOutputMapping.Parent = this;
            return dMXOutputMapping;
        }
    }
    public EthernetMapping Ethernet
    {
        get
        {
            foreach (ConnectableNode mapping in _mappings)
            {
                if (!(mapping is EthernetMapping result))
                {
                    continue;
                }
                return result;
            }
            // Same lazy creation as DMX, for the EthernetMapping.
            EthernetMapping ethernetOutputMapping = new EthernetMapping();
            ethernetOutputMapping.Parent = this;
            _mappings.Add(ethernetOutputMapping);
            return ethernetOutputMapping;
        }
    }
    public NamedFlag ConnectionInfo => new NamedFlag
    {
        Label = IP.ToString(),
        IsConnected = IsConnected
    };
    public EthernetDevice? OutputDevice => _outputDevice;
    public string Title => $"{IP}";
    public AvaloniaList<ConnectableNode> Mappings => _mappings;
    public int MappingsCount => _mappings.Count;
    public IList<LedStrip> UsedStrips
    {
        get
        {
            // Ethernet strips are collected before DMX strips, and each LedStrip appears once, in
            // first-seen order. Reading Ethernet and DMX here can create those mappings.
            List<LedStrip> list = new List<LedStrip>();
            foreach (EthernetOutput2 output in Ethernet.Outputs)
            {
                foreach (OutputStrip strip2 in output.Strips)
                {
                    LedStrip strip = strip2.Strip;
                    if (!list.Contains(strip))
                    {
                        list.Add(strip);
                    }
                }
            }
            foreach (DmxOutput item in DMX.Items)
            {
                LedStrip strip2 = item.Strip;
                if (!list.Contains(strip2))
                {
                    list.Add(strip2);
                }
            }
            return list;
        }
    }
    public void DisconnectOutput()
    {
        if (_outputDevice != null)
        {
            _outputDevice.Open();
        }
    }
    public void Stop()
    {
        // The mappings are stopped before the device is closed.
        StopMappings();
        if (_outputDevice != null)
        {
            _outputDevice.Close();
        }
    }
    public ChannelMapping? GetOutputChannels(StripRef mapping)
    {
        // The default StripRef means "no target" and yields null.
        if (mapping == StripRef.CreateDefault())
        {
            return null;
        }
        // A DMX index takes precedence over an Ethernet address when both are set.
        if (mapping.Index != -1)
        {
            return DMX.Items[mapping.Index].OutputChannels;
        }
        if (mapping.Address != StripAddress.GetInvalid())
        {
            StripAddress ethernetMap = mapping.Address;
            EthernetOutput2 ethernetOutputItem = Ethernet.Outputs[ethernetMap.First];
            // A Second of -1 addresses the whole output, which resolves to its first strip. With
            // no strips the method falls through to null.
            if (ethernetMap.Second == -1)
            {
                if (ethernetOutputItem.Strips.Count != 0)
                {
                    if (0 >= ethernetOutputItem.Strips.Count)
                    {
                        return null;
                    }
                    return ethernetOutputItem.Strips[0].OutputChannels;
                }
            }
            else
            {
                // The indexes are used as given, without range checks.
                OutputStrip ethernetStripChannelAddressing = ethernetOutputItem.Strips[ethernetMap.Second];
                return ethernetStripChannelAddressing.OutputChannels;
            }
        }
        return null;
    }
    public DmxOutput? GetDmxOutput(StripRef mapping)
    {
        if (mapping == StripRef.CreateDefault())
        {
            return null;
        }
        if (mapping.Index != -1)
        {
            return DMX.Items[mapping.Index];
        }
        return null;
    }
    public OutputStrip GetStripOutput(StripRef mapping)
    {
        // Same Ethernet resolution as GetOutputChannels, but it returns the OutputStrip itself and
        // ignores any DMX index.
        if (mapping == StripRef.CreateDefault())
        {
            return null;
        }
        if (mapping.Address != StripAddress.GetInvalid())
        {
            StripAddress ethernetMap = mapping.Address;
            EthernetOutput2 ethernetOutputItem = Ethernet.Outputs[ethernetMap.First];
            if (ethernetMap.Second == -1)
            {
                if (ethernetOutputItem.Strips.Count != 0)
                {
                    if (0 >= ethernetOutputItem.Strips.Count)
                    {
                        return null;
                    }
                    return ethernetOutputItem.Strips[0];
                }
            }
            else
            {
                OutputStrip ethernetStripChannelAddressing = ethernetOutputItem.Strips[ethernetMap.Second];
                return ethernetStripChannelAddressing;
            }
        }
        return null;
    }
    /// <summary>
    /// return StripRef.CreateDefault() if not found
    /// </summary>
    public StripRef FindTarget(ChannelMapping outputChannels)
    {
        // Ethernet outputs are searched before DMX items, and the first match by == wins. For
        // example, a match at output 1, strip 2 gives an Ethernet StripRef of (1,2).
        for (int i = 0; i < Ethernet.Outputs.Count; i++)
        {
            EthernetOutput2 ethernetOutputItem = Ethernet.Outputs[i];
            for (int j = 0; j < ethernetOutputItem.Strips.Count; j++)
            {
                OutputStrip ethernetStripChannelAddressing = ethernetOutputItem.Strips[j];
                if (ethernetStripChannelAddressing.OutputChannels == outputChannels)
                {
                    return new StripRef(StripRef.AddressKind.Ethernet, new StripAddress(i, j));
                }
            }
        }
        for (int k = 0; k < DMX.Items.Count; k++)
        {
            DmxOutput dMXOutputItem = DMX.Items[k];
            if (dMXOutputItem.OutputChannels == outputChannels)
            {
                return new StripRef(StripRef.AddressKind.DMX, k);
            }
        }
        return StripRef.CreateDefault();
    }
    /// <summary>
    /// return StripRef.CreateDefault() if not found
    /// </summary>
    public StripRef FindTarget(OutputStrip ethernetStripChannels)
    {
        for (int i = 0; i < Ethernet.Outputs.Count; i++)
        {
            EthernetOutput2 ethernetOutputItem = Ethernet.Outputs[i];
            for (int j = 0; j < ethernetOutputItem.Strips.Count; j++)
            {
                if (ethernetStripChannels == ethernetOutputItem.Strips[j])
                {
                    return new StripRef(StripRef.AddressKind.Ethernet, new StripAddress(i, j));
                }
            }
        }
        return StripRef.CreateDefault();
    }
    /// <summary>
    /// return StripRef.CreateDefault() if not found
    /// </summary>
    public StripRef FindTarget(DmxOutput dmxStripChannels)
    {
        for (int i = 0; i < DMX.Items.Count; i++)
        {
            if (dmxStripChannels == DMX.Items[i])
            {
                return new StripRef(StripRef.AddressKind.DMX, i);
            }
        }
        return StripRef.CreateDefault();
    }
    public void CopyFrom(NetMapping ipInfo)
    {
        // ResetAll keeps the existing mapping objects, so the loop below copies into them in
        // place. Index i must exist in this list for every mapping in the source.
        ResetAll();
        // Assigning through IP binds this copy to the registered device for that address, the same
        // device the source uses.
        IP = ipInfo.IP;
        for (int i = 0; i < ipInfo._mappings.Count; i++)
        {
            _mappings[i].CopyFrom(ipInfo._mappings[i]);
        }
    }
    /// <summary>
    /// create copy with all items in the main Ip Address
    /// </summary>
    public NetMapping Clone()
    {
        NetMapping withIpInfo = new NetMapping();
        withIpInfo.CopyFrom(this);
        return withIpInfo;
    }
    public ConnectableNode? FindMappingOfType(Type mappingType)
    {
        foreach (ConnectableNode mapping in _mappings)
        {
            // Only an exact type match counts; a subclass of mappingType is not returned.
            if (!(mapping.GetType() != mappingType))
            {
                return mapping;
            }
        }
        return null;
    }
    public void DetachDevice()
    {
        foreach (ConnectableNode mapping in _mappings)
        {
            // The mappings are disconnected before the device closes, and the handler is
            // unsubscribed so a later Closed event no longer updates this object.
            mapping.Disconnect();
        }
        if (OutputDevice != null)
        {
            OutputDevice.Close();
            _outputDevice.RemoveClosed(device_ConnectionChanged);
        }
        _outputDevice = null;
    }
    public bool MatchesConfig(NetMapping other)
    {
        // IP is compared with reference equality on the IPAddress objects. The mappings are then
        // compared pairwise, in list order, with IsSameAs.
        if ((object)IP != other.IP)
        {
            return false;
        }
        if (_mappings.Count != other._mappings.Count)
        {
            return false;
        }
        for (int i = 0; i < _mappings.Count; i++)
        {
            ConnectableNode outputMapping = _mappings[i];
            ConnectableNode item = other._mappings[i];
            if (!outputMapping.IsSameAs(item))
            {
                return false;
            }
        }
        return true;
    }
    public void AttachDevice(EthernetDevice device)
    {
        // This does not detach a previously attached device, so callers detach first, as the IP
        // setter does.
        device.AddClosed(device_ConnectionChanged);
        _outputDevice = device;
    }
    private void device_ConnectionChanged(object? sender, EventArgs e)
    {
        // The write lock is held while the blackouts are cleared and the notifications are raised,
        // so this update does not interleave with other holders of the lock.
        using (LockManager.Instance.WriteLock())
        {
            EZLogger.Info($"---ConnectionChanged---: {IP} : {IsConnected}");
            Ethernet.ClearBlackouts();
            this.RaisePropertyChanged("IsConnected");
            this.RaisePropertyChanged("IsDisconnected");
            this.RaisePropertyChanged("DeviceInfoStr");
            ApplicationController.GetInstance().Context.InvalidatePreview();
        }
    }
    public void ReleaseMappings()
    {
        foreach (ConnectableNode mapping in _mappings)
        {
            mapping.Deactivate();
        }
    }
    public void Render(LedStripSet stripSet, IList<LedStrip> strips, bool flag)
    {
        foreach (ConnectableNode mapping in _mappings)
        {
            // Each mapping gets the current device, which is null when none is attached.
            mapping.Render(stripSet, strips, _outputDevice, flag);
        }
    }
    public void StopMappings()
    {
        foreach (ConnectableNode mapping in _mappings)
        {
            mapping.OnStart();
        }
    }
    public void ResetAll()
    {
        // This sets _ip to IPAddress.None and drops the device reference without raising
        // notifications. Mappings are disconnected and ended but stay in the list for CopyFrom and
        // LoadFromXml to refill.
        _ip = IPAddress.None;
        _outputDevice = null;
        foreach (ConnectableNode mapping in _mappings)
        {
            mapping.Disconnect();
            mapping.OnEnd();
        }
    }
    internal void SendPacket(OutputEnums.CommandKind command, byte[] buffer)
    {
        if (_outputDevice != null)
        {
            _outputDevice.Transmit(command, buffer);
        }
    }
    public void SaveToXml(XmlSaveFile xmlSaveFile, XmlElement element)
    {
        // The full address bytes are saved under IPFull, followed by each mapping as a "Mapping"
        // plugin in list order.
        byte[] addressBytes = _ip.GetAddressBytes();
        XmlElement xmlElement = xmlSaveFile.XmlDoc.CreateElement("IPFull");
        XmlUtils.SaveByteArray(xmlSaveFile.XmlDoc, xmlElement, addressBytes);
        element.AppendChild(xmlElement);
        foreach (ConnectableNode mapping in _mappings)
        {
            PluginUtils.SavePlugin("Mapping", (IPlugin)mapping, xmlSaveFile, element);
        }
    }
    public void LoadFromXml(XmlLoadFile xmlLoadFile, XmlNode element)
    {
        XmlNode element2 = null;
        EZLogger.Info("Load net mapping");
        ResetAll();
        AvaloniaList<ConnectableNode> mappings;
        foreach (XmlNode childNode in element.ChildNodes)
        {
            element2 = childNode;
            byte value = 0;
            // This handles a bare "IP" low-byte element in the range 1–255. It goes through
            // IpLowByte and so through the IP setter, which binds a device.
            if (XmlUtils.TryToLoadByte(element2, "IP", 1, byte.MaxValue, ref value))
            {
                IpLowByte = value;
                continue;
            }
            byte[] loadedBytes = null;
            if (XmlUtils.TryToLoadByteArray(element2, "IPFull", ref loadedBytes))
            {
                // IPFull sets _ip directly, so no device is attached here.
                _ip = new IPAddress(loadedBytes);
            }
            else if (PluginUtils.TryToLoadPlugin("Mapping", xmlLoadFile, element2, typeof(ConnectableNode), Assembly.GetExecutingAssembly(), out IPlugin plugin))
            {
                // A loaded mapping is copied into the existing mapping of the same type, which
                // therefore must already be in _mappings.
                ConnectableNode mapping = FindMappingOfType(plugin.GetType());
                mapping.CopyFrom(plugin as ConnectableNode);
            }
        }
        mappings = _mappings;
        // Only a two-mapping list in the order DMX then Ethernet is reordered to Ethernet then
        // DMX. Any other list is kept as it is.
        if (mappings.Count != 2)
        {
            return;
        }
        _mappings = new AvaloniaList<ConnectableNode>();
        if (mappings[0] is DmxMapping && mappings[1] is EthernetMapping)
        {
            _mappings.Add(mappings[1]);
            _mappings.Add(mappings[0]);
        }
        else
        {
            _mappings = mappings;
        }
    }
}
