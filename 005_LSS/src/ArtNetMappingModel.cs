/*
 * Holds the ArtNet device mapping as a module: the DeviceList is read from and written to XML
 * through its serialized field, replaced by Clear, cloned from another module by Copy, and queried
 * by index paths that locate a device or a strip inside it. Changes go through the Mapping setter
 * or RaiseAndSetIfChanged so bound views are notified, and every assignment, load or copy sets
 * MappingChanged.
 */
using LSS.GUI.Mapping;
using FenbeRa.SystemUtils;
using FenbeRa.SystemUtils.Log;
using FenbeRa.Xml;
using ReactiveUI;
using System;
using System.Linq;

public sealed class ArtNetMappingModel : ReactiveUI.ReactiveObject, IModule
{
    /// <summary>
    /// Backs MappingChanged; this class only ever sets it to true.
    /// </summary>
    bool m_Changed;

    [XmlSoltetixSerialized(SaveName = "Mapping")]
    DeviceList m_Mapping = new DeviceList();

    public string Name => "WEArtNet";
    public DeviceList Mapping { get => m_Mapping; set { this.RaiseAndSetIfChanged(ref m_Mapping, value); MappingChanged = true; } }
    public bool MappingChanged { get => m_Changed; set => m_Changed = value; }



    public void Preclear() { }
    public void Clear() => Mapping = new DeviceList();
    public void CloseSoftware() { }

    public void Init()
    {
       
    }

    public void Load(XmlLoadFile xlf, System.Xml.XmlNode node)
    {
        // A failed load logs the error and falls back to an empty list; MappingChanged is set
        // after either outcome.
        if (!XmlLoadObject.Load(this, xlf, node))
        {
            EZLogger.Error("Can't load ArtNet mapping", true);
            Mapping = new DeviceList();
        }

        MappingChanged = true;
    }

    public void Save(XmlSaveFile xlf, System.Xml.XmlElement node) => XmlSaveObject.Save(this, xlf, node);


    public void Copy(IModule m)
    {
        Clear();

        ArtNetMappingModel? anm = m as ArtNetMappingModel;

        if (anm != null)
        {
            // Writes the field directly, bypassing the Mapping setter, which is why MappingChanged
            // is set by hand on the next line; the stored value is a clone of the source's list.
            this.RaiseAndSetIfChanged(ref m_Mapping, anm.m_Mapping.CloneDeviceList());

            MappingChanged = true;
        }

        // Raised even when m is not an ArtNetMappingModel, in which case Mapping stays the empty
        // list that Clear assigned.
        this.RaisePropertyChanged(nameof(Mapping));
    }

    public ControllerSettings? GetDevice(ArtNetDevStripPath path)
    {
        // The body runs at most once: with five devices a devIndex of 2 returns ADevices[2], with
        // two devices it breaks and returns null, and a negative devIndex skips the loop and
        // returns null.
        for (int i = 0; i <= path.devIndex; i++)
        {
            if (path.devIndex >= Mapping.ADevices.Count)
                break;

            return Mapping.ADevices[path.devIndex];
        }

        return null;
    }
    internal ArtNetStrip? GetStrip(ArtNetDevStripPath path)
    {
        if (!FenbeRa.SystemUtils.Arrays.IsInArrayRange(path.devIndex, Mapping.ADevices))
            return null;

        ControllerSettings device = Mapping.ADevices[path.devIndex];

        if (!FenbeRa.SystemUtils.Arrays.IsInArrayRange(path.stripIndex, device.GetStrips()))
            return null;

        var mp = device.GetStrips()[path.stripIndex];
        return mp;
    }

    public ArtNetDevStripPath GetDevicePath(ControllerSettings? device)
    {
        if (device == null)
            return ArtNetDevStripPath.NotSet;

        int devIndex = Mapping.ADevices.IndexOf(device);
        if (devIndex < 0)
            return ArtNetDevStripPath.NotSet;

        // stripIndex is not set, so this path identifies the device only.
        return new ArtNetDevStripPath() { devIndex = devIndex };
    }

    public ArtNetDevStripPath GetStripPath(ArtNetStrip? strip)
    {
        if (strip == null)
            return ArtNetDevStripPath.NotSet;

        // Linear search where the first device whose strip list contains the strip wins, e.g. a
        // strip at index 3 of the second device gives devIndex 1, stripIndex 3.
        for (int i = 0; i < Mapping.ADevices.Count; i++)
        {
            ControllerSettings dev = Mapping.ADevices[i];
            int stripIndex = dev.GetStrips().IndexOf(strip);
            if (stripIndex >= 0)
            {
                return new ArtNetDevStripPath() { devIndex = i, stripIndex = stripIndex };
            }
        }

        return ArtNetDevStripPath.NotSet;
    }
}
