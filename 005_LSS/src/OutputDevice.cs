/*
 * Presents a network device, an Art-Net controller configuration, or both as one row of display
 * data, choosing which source answers each property. It raises PropertyChanged when the underlying
 * ethernet device or its outputs change. When both sources are present the ethernet device answers
 * Name, Serial, Ip and IsOnline, while Kind and the summary take both into account. The
 * constructor subscribes to the ethernet device, its Ethernet child and each output, and
 * UnsubscribeOutputs detaches those same handlers. The IP collision flag is set from outside and
 * only swaps the detail text.
 */
using System.ComponentModel;
using LSS;

public sealed class OutputDevice : INotifyPropertyChanged
{
    private readonly NetworkDevice? _ethernet;
    private readonly ControllerConfig? _artnet;

    private PropertyChangedEventHandler? _propertyChanged;
    private bool _hasIpCollision;

    /// <summary>
    /// Either argument may be null; subscriptions are made only when the ethernet device is
    /// non-null.
    /// </summary>
    public OutputDevice(NetworkDevice? ethernet, ControllerConfig? artnet)
    {
        _ethernet = ethernet;
        _artnet = artnet;

        if (ethernet != null)
        {
            ethernet.PropertyChanged += Ethernet_PropertyChanged;
            WireUp();
        }
    }

    public event PropertyChangedEventHandler? PropertyChanged
    {
        add { _propertyChanged += value; }
        remove { _propertyChanged -= value; }
    }

    public NetworkDevice? Mapping => _ethernet;

    public ControllerConfig? Model => _artnet;

    /// <summary>
    /// Both sources give LedPro and only ethernet gives Ethernet; every other case, including
    /// neither source, reports ArtNet.
    /// </summary>
    public DeviceKind Kind
    {
        get
        {
            if (_ethernet != null && _artnet != null) return DeviceKind.LedPro;
            if (_ethernet != null) return DeviceKind.Ethernet;
            return DeviceKind.ArtNet;
        }
    }

    public bool HasEthernet => _ethernet != null;
    public bool HasArtNet => _artnet != null;

    public string Name
    {
        get
        {
            if (_ethernet != null)
            {
                return _ethernet.DeviceTypeName;
            }

            return "Art-Net device";
        }
    }

    /// <summary>
    /// An empty ethernet serial or an Art-Net serial of 0 counts as none. For example, SerialNumber
    /// "1234" gives "sn1234", and with no serial from either source the result is an empty string.
    /// </summary>
    public string Serial
    {
        get
        {
            if (_ethernet != null && _ethernet.SerialNumber != "")
            {
                return "sn" + _ethernet.SerialNumber;
            }

            if (_artnet != null && _artnet.GetSerialNumber() != 0)
            {
                return $"sn{_artnet.GetSerialNumber()}";
            }

            return "";
        }
    }

    public string Ip
    {
        get
        {
            if (_ethernet != null)
            {
                return _ethernet.IpStr;
            }

            if (_artnet != null)
            {
                return _artnet.GetIpAddress()?.ToString() ?? "0.0.0.0";
            }

            return "0.0.0.0";
        }
    }

    public bool IsOnline
    {
        get
        {
            if (_ethernet != null)
            {
                return _ethernet.IsConnected;
            }

            if (_artnet != null)
            {
                return _artnet.GetSendSync();
            }

            return false;
        }
    }

    public string Detail => BuildSummary();

    public bool HasIpCollision
    {
        get => _hasIpCollision;
        private set => _hasIpCollision = value;
    }

    public string DisplayDetail => HasIpCollision ? "IP collision" : Detail;

    /// <summary>
    /// Raises events only on a real change, and raises one for DisplayDetail as well because that
    /// text depends on the flag.
    /// </summary>
    public void SetIpCollision(bool collision)
    {
        if (HasIpCollision == collision) return;

        HasIpCollision = collision;
        NotifyPropertyChanged(nameof(HasIpCollision));
        NotifyPropertyChanged(nameof(DisplayDetail));
    }

    /// <summary>
    /// Covers the display properties; HasIpCollision is not included here and is raised only by
    /// SetIpCollision.
    /// </summary>
    public void RaiseAllPropertiesChanged()
    {
        NotifyPropertyChanged(nameof(Name));
        NotifyPropertyChanged(nameof(Serial));
        NotifyPropertyChanged(nameof(Ip));
        NotifyPropertyChanged(nameof(IsOnline));
        NotifyPropertyChanged(nameof(Detail));
        NotifyPropertyChanged(nameof(DisplayDetail));
        NotifyPropertyChanged(nameof(Kind));
    }

    /// <summary>
    /// Only changes to these four ethernet property names trigger a refresh; any other name is
    /// ignored.
    /// </summary>
    private void Ethernet_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IP"
            || e.PropertyName == "IsConnected"
            || e.PropertyName == "DeviceTypeName"
            || e.PropertyName == "SerialNumber")
        {
            RaiseAllPropertiesChanged();
        }
    }

    /// <summary>
    /// Subscribes to the Ethernet child and to each output in its collection at the time of the
    /// call; when the child is null, only the device itself is watched.
    /// </summary>
    private void WireUp()
    {
        var ethernet = _ethernet?.Ethernet;
        if (ethernet == null) return;

        ethernet.PropertyChanged += Ethernet_ChildPropertyChanged;
        foreach (var output in ethernet.Outputs)
        {
            output.PropertyChanged += Output_PropertyChanged;
        }
    }

    private void Ethernet_ChildPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "Outputs")
        {
            RaiseAllPropertiesChanged();
        }
    }

    private void Output_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "LEDsCount" || e.PropertyName == "Strips")
        {
            RaiseAllPropertiesChanged();
        }
    }

    /// <summary>
    /// Detaches the handlers the constructor attached, walking the current Outputs collection, so
    /// the device and its outputs no longer call back into this object.
    /// </summary>
    public void UnsubscribeOutputs()
    {
        if (_ethernet != null)
        {
            _ethernet.PropertyChanged -= Ethernet_PropertyChanged;

            var ethernet = _ethernet.Ethernet;
            if (ethernet != null)
            {
                ethernet.PropertyChanged -= Ethernet_ChildPropertyChanged;
                foreach (var output in ethernet.Outputs)
                {
                    output.PropertyChanged -= Output_PropertyChanged;
                }
            }
        }
    }

    private void NotifyPropertyChanged(string propertyName)
    {
        _propertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Counts how many of the three strip sources are non-empty. None gives "0 strips · 0 LEDs",
    /// exactly one gives that source's figure, and two or three give only the source names joined,
    /// such as "ETH &amp; ARTNET".
    /// </summary>
    private string BuildSummary()
    {
        var hasEthernetStrips = _ethernet?.Ethernet?.Outputs != null && _ethernet.Ethernet.Outputs.Count > 0;
        // A missing DMX part or item list makes the lifted comparison false rather than throwing.
        var hasDmxStrips = _ethernet?.DMX?.Items?.Count > 0;
        var hasArtNetStrips = _artnet != null && _artnet.GetStrips().Count > 0;

        var total = (hasEthernetStrips ? 1 : 0) + (hasDmxStrips ? 1 : 0) + (hasArtNetStrips ? 1 : 0);
        switch (total)
        {
            case 0:
                return "0 strips · 0 LEDs";
            case 1:
                // The null-forgiving operators in this case rely on the flags: a true flag implies
                // its source exists.
                if (hasEthernetStrips) return $"ETH · {EthernetLedCount()} LEDs";
                if (hasDmxStrips) return $"DMX · {_ethernet!.DMX.Items.Count} strips";
                return $"ARTNET · {_artnet!.GetStrips().Count} strips";
            default:
                var parts = new System.Collections.Generic.List<string>(3);
                if (hasEthernetStrips) parts.Add("ETH");
                if (hasDmxStrips) parts.Add("DMX");
                if (hasArtNetStrips) parts.Add("ARTNET");
                return string.Join(" & ", parts);
        }
    }

    /// <summary>
    /// Sums LEDsCount over every strip of every output; for example, outputs holding strips of 100
    /// and 50 LEDs give 150.
    /// </summary>
    private int EthernetLedCount()
    {
        int sum = 0;
        if (_ethernet?.Ethernet?.Outputs == null)
            return 0;
        foreach (var o in _ethernet.Ethernet.Outputs)
        {
            foreach (var s in o.Strips)
            {
                sum += s.LEDsCount;
            }
        }
        return sum;
    }
}
