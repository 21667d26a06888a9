/*
 * Wraps a device that may have an Ethernet mapping, an Art-Net controller model or both, and
 * exposes display properties for binding. Each property reads from the mapping first and falls
 * back to the model. Change notifications flow from the mapping's PropertyChanged through
 * OnMappingPropertyChanged to NotifyDerivedProperties. The IP collision flag is set from outside
 * through SetIpCollision, and while it is set it overrides DisplayDetail.
 */
using System.Collections.Generic;
using System.ComponentModel;

public sealed class DeviceViewModel : INotifyPropertyChanged
{
    private readonly NetMapping _mapping;
    private readonly ControllerSettings _model;
    private bool _hasIpCollision;

    public DeviceViewModel(NetMapping mapping, ControllerSettings model)
    {
        _mapping = mapping;
        _model = model;

        // A null mapping gets no subscription, so a model-only wrapper raises change events only
        // when the public notify methods are called.
        if (mapping != null)
        {
            mapping.PropertyChanged += new PropertyChangedEventHandler(OnMappingPropertyChanged);
        }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public NetMapping Mapping
    {
        get { return _mapping; }
    }

    public ControllerSettings Model
    {
        get { return _model; }
    }

    /// <summary>
    /// Both present gives BothNodeKinds and a mapping alone gives EtherDream; every other case,
    /// including both null, gives ArtNet.
    /// </summary>
    public DeviceKind Kind
    {
        get
        {
            var hasMapping = (_mapping != null);
            var hasModel = (_model != null);

            if (hasMapping && hasModel)
            {
                return DeviceKind.BothNodeKinds;
            }
            else if (hasMapping)
            {
                return DeviceKind.EtherDream;
            }
            else
            {
                return DeviceKind.ArtNet;
            }
        }
    }

    public bool HasEthernet
    {
        get { return _mapping != null; }
    }

    public bool HasArtNet
    {
        get { return _model != null; }
    }

    public string Name
    {
        get
        {
            if (_mapping == null)
            {
                return "ArtNet device";
            }
            else
            {
                return _mapping.DeviceTypeName;
            }
        }
    }

    /// <summary>
    /// An empty mapping serial falls through to the model. For example, a mapping serial of "" and
    /// a model serial of 1234 give sn1234. A zero model serial counts as absent and yields an empty
    /// string.
    /// </summary>
    public string Serial
    {
        get
        {
            if (_mapping != null && _mapping.SerialNumber != "")
            {
                return "sn" + _mapping.SerialNumber;
            }
            else if (_model != null && _model.GetSerialNumber() != 0)
            {
                return $"sn{_model.GetSerialNumber()}";
            }

            return "";
        }
    }

    /// <summary>
    /// With a mapping, its IpStr is used even if a model exists; without one, a missing model or a
    /// missing address shows as 0.0.0.0.
    /// </summary>
    public string Ip
    {
        get
        {
            if (_mapping != null)
            {
                return _mapping.IpStr;
            }
            else
            {
                var ip = _model?.GetIpAddress()?.ToString();

                if (ip == null)
                {
                    return "0.0.0.0";
                }

                return ip;
            }
        }
    }

    public bool IsOnline
    {
        get
        {
            if (_mapping != null)
            {
                return _mapping.IsConnected;
            }
            else
            {
                var model = _model;
                if (model == null)
                {
                    return false;
                }

                return model.GetSendSync();
            }
        }
    }

    public string Detail
    {
        get { return BuildDetail(); }
    }

    public bool HasIpCollision
    {
        get { return _hasIpCollision; }
        private set { this._hasIpCollision = value; }
    }

    public string DisplayDetail
    {
        get
        {
            if (HasIpCollision)
            {
                return "IP collision";
            }
            else
            {
                return Detail;
            }
        }
    }

    /// <summary>
    /// Returns early when the flag already matches, so no duplicate events are raised. Both
    /// HasIpCollision and DisplayDetail are announced, because DisplayDetail depends on the flag.
    /// </summary>
    public void SetIpCollision(bool hasCollision)
    {
        if (HasIpCollision == hasCollision)
        {
            return;
        }

        HasIpCollision = hasCollision;
        RaisePropertyChanged("HasIpCollision");
        RaisePropertyChanged("DisplayDetail");
    }

    /// <summary>
    /// Raises events for the properties computed from the mapping and model, because those
    /// properties have no setters that could announce a change.
    /// </summary>
    public void NotifyDerivedProperties()
    {
        RaisePropertyChanged("Name");
        RaisePropertyChanged("Serial");
        RaisePropertyChanged("Ip");
        RaisePropertyChanged("IsOnline");
        RaisePropertyChanged("Detail");
        RaisePropertyChanged("Kind");
    }

    /// <summary>
    /// Only these four mapping property names trigger a refresh; any other mapping change is
    /// ignored.
    /// </summary>
    private void OnMappingPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == "IP" || e.PropertyName == "IsConnected" || e.PropertyName == "DeviceTypeName" ||
            e.PropertyName == "SerialNumber")
        {
            NotifyDerivedProperties();
        }
    }

    private void RaisePropertyChanged(string propertyName)
    {
        // The event is read into a local first, so a handler removed between the null check and
        // the call cannot cause a NullReferenceException.
        var handler = PropertyChanged;
        if (handler == null)
        {
            return;
        }

        handler(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Counts which of the three output kinds carry data. With none, the text reports zero. With
    /// one, it reports that kind's size. With several, it lists the kinds without counts; for
    /// example, Ethernet outputs plus Art-Net strips give ETH &amp; ARTNET.
    /// </summary>
    private string BuildDetail()
    {
        var hasEthernet = (_mapping != null) && (_mapping.Ethernet?.Outputs?.Count ?? 0) > 0;
        var hasDmx = (_mapping != null) && (_mapping.DMX?.Items?.Count ?? 0) > 0;
        var hasArtNet = (_model != null) && (_model.GetStrips().Count > 0);
        var kindCount = (hasEthernet ? 1 : 0) + (hasDmx ? 1 : 0) + (hasArtNet ? 1 : 0);
        if (kindCount == 0)
        {
            return "0 strips · 0 LEDs";
        }
        else if (kindCount == 1)
        {
            // Ethernet reports a total LED count, while DMX and Art-Net report strip counts.
            if (hasEthernet)
            {
                return $"ETH · {CountEthernetLeds()} LEDs";
            }
            else if (hasDmx)
            {
                return $"DMX · {_mapping.DMX.Items.Count} strips";
            }
            else
            {
                return $"ARTNET · {_model.GetStrips().Count} strips";
            }
        }
        else
        {
            var parts = new List<string>(3);
            if (hasEthernet)
            {
                parts.Add("ETH");
            }

            if (hasDmx)
            {
                parts.Add("DMX");
            }

            if (hasArtNet)
            {
                parts.Add("ARTNET");
            }

            return string.Join(" & ", parts);
        }
    }

    /// <summary>
    /// Sums LEDsCount over every strip of every output; for example, two outputs with strips of
    /// 100, 50 and 30 LEDs give 180.
    /// </summary>
    private int CountEthernetLeds()
    {
        var total = 0;
        if (_mapping?.Ethernet?.Outputs == null)
        {
            return 0;
        }

        foreach (var output in _mapping.Ethernet.Outputs)
        {
            foreach (var strip in output.Strips)
            {
                total += strip.LEDsCount;
            }
        }

        return total;
    }
}
