/*
 * Holds one controller's settings: serial number, IP address, a list of strips and a sync flag,
 * each field tagged with the name it is saved under. Get and Set pairs expose them. Duplicate
 * makes a copy with its own strip duplicates, and ToString gives a short label.
 */
using FenbeRa.Xml;
using System.Collections.Generic;
using System.Net;

public sealed class ControllerConfig
{
    [XmlSoltetixSerialized(SaveName = "Serial")]
    private uint m_SerialNumber;

    [XmlSoltetixSerialized(SaveName = "IP")]
    private IPAddress m_IpAddress = IPAddress.Parse("192.168.1.168");

    [XmlSoltetixSerialized(SaveName = "Strip")]
    private List<ArtNetStrip> m_Strips = new List<ArtNetStrip>();

    [XmlSoltetixSerialized(SaveName = "SendSync")]
    private bool m_SendSync = true;

    public ControllerConfig()
    {
    }

    /// <summary>
    /// Returns the live list, so callers editing it change this config; SetStrips likewise keeps
    /// the caller's list rather than a copy.
    /// </summary>
    public List<ArtNetStrip> GetStrips()
    {
        return m_Strips;
    }

    public void SetStrips(List<ArtNetStrip> strips)
    {
        m_Strips = strips;
    }

    public IPAddress GetIpAddress()
    {
        return m_IpAddress;
    }

    public void SetIpAddress(IPAddress ipAddress)
    {
        m_IpAddress = ipAddress;
    }

    public bool GetSendSync()
    {
        return m_SendSync;
    }

    public void SetSendSync(bool sendSync)
    {
        m_SendSync = sendSync;
    }

    public uint GetSerialNumber()
    {
        return m_SerialNumber;
    }

    public void SetSerialNumber(uint serialNumber)
    {
        m_SerialNumber = serialNumber;
    }

    public ControllerConfig Duplicate()
    {
        ControllerConfig copy = new ControllerConfig();
        // The copy shares the address object but gets a duplicate of each strip.
        copy.m_IpAddress = m_IpAddress;
        foreach (ArtNetStrip strip in m_Strips)
        {
            copy.m_Strips.Add(strip.Duplicate());
        }
        return copy;
    }

    public override string ToString()
    {
        // For three strips the label ends in " (3 strips)".
        return GetIpAddress().ToString() + " (" + m_Strips.Count.ToString() + " strips)";
    }
}
