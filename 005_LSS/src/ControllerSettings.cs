global using ControllerConfig = ControllerSettings;
using FenbeRa.Xml;
using System.Collections.Generic;
using System.Net;

/// <summary>
/// Connection settings for one network controller, persisted field by field under the SaveName
/// keys.
/// </summary>
public sealed class ControllerSettings
{
    [XmlSoltetixSerialized(SaveName = "Serial")]
    private uint serial = 0;

    /// <summary>
    /// Every new instance starts from this fixed address until SetIpAddress is called.
    /// </summary>
    [XmlSoltetixSerialized(SaveName = "IP")]
    private IPAddress ip = IPAddress.Parse("192.168.1.168");

    [XmlSoltetixSerialized(SaveName = "Strip")]
    private List<ArtNetStrip> strips = new List<ArtNetStrip>();

    [XmlSoltetixSerialized(SaveName = "SendSync")]
    private bool sendSynchroPacket = true;

    public ControllerSettings()
    {
    }

    public List<ArtNetStrip> GetStrips()
    {
        return strips;
    }

    /// <summary>
    /// Stores the list given, not a copy, so later changes by the caller show up here.
    /// </summary>
    public void SetStrips(List<ArtNetStrip> strips)
    {
        this.strips = strips;
    }


    public IPAddress GetIpAddress()
    {
        return ip;
    }

    public void SetIpAddress(IPAddress ip)
    {
        this.ip = ip;
    }

    public bool GetSendSync()
    {
        return sendSynchroPacket;
    }

    public void SetSendSync(bool state)
    {
        sendSynchroPacket = state;
    }

    public uint GetSerialNumber()
    {
        return serial;
    }

    public void SetSerialNumber(uint serial)
    {
        this.serial = serial;
    }

    /// <summary>
    /// Copies only the IP and deep-copies the strips; serial and SendSync are left at their
    /// defaults in the clone.
    /// </summary>
    public ControllerSettings Clone()
    {
        ControllerSettings output = new ControllerSettings();
        output.ip = ip;

        foreach (var item in strips)
        {
            output.strips.Add(item.Clone());
        }

        return output;
    }

    public override string ToString()
    {
        string output = GetIpAddress().ToString();
        int usedLedsCount = strips.Count;
        output += " (" + usedLedsCount + " strips)";

        return output;
    }
}
