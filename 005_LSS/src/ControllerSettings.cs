/*
 * Holds one controller's settings: serial number, IP address, its ArtNetStrip list, a short name
 * and whether a sync packet is sent. The private fields carry XmlSoltetixSerialized save names for
 * that serialiser to write and read. The global alias lets other files use ControllerConfig for
 * the same type. GetStrips and SetStrips hand over the list object itself, not a copy.
 */
global using ControllerConfig = ControllerSettings;
using FenbeRa.Xml;
using System.Collections.Generic;
using System.Net;

public sealed class ControllerSettings
{
    [XmlSoltetixSerialized(SaveName = "Serial")]
    private uint serial = 0;

    [XmlSoltetixSerialized(SaveName = "IP")]
    private IPAddress ip = IPAddress.Parse("192.168.1.168");

    [XmlSoltetixSerialized(SaveName = "Strip")]
    private List<ArtNetStrip> strips = new List<ArtNetStrip>();

    [XmlSoltetixSerialized(SaveName = "NameShort")]
    private string nameShort = "";

    [XmlSoltetixSerialized(SaveName = "SendSync")]
    private bool sendSynchroPacket = true;

    public ControllerSettings()
    {
    }

    public List<ArtNetStrip> GetStrips()
    {
        return strips;
    }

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
    /// Builds a new instance that has this IP and a Clone of each strip; every other field keeps
    /// the default of a new instance.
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

    /// <summary>
    /// The device's short name as an Art-Net node holds it: 18 ASCII bytes, the last one zero.
    /// </summary>
    public byte[] NameShort
    {
        // Copies at most 17 characters into a zeroed 18-byte array, so the last byte stays zero:
        // "Stage" fills bytes 0 to 4 and leaves 13 zeros. Characters outside ASCII come out as
        // '?'.
        get
        {
            var bytes = new byte[18];
            System.Text.Encoding.ASCII.GetBytes(nameShort, 0, System.Math.Min(nameShort.Length, 17), bytes, 0);
            return bytes;
        }
    }

    /// <summary>
    /// Keeps the first 17 characters, the most that NameShort copies; a null name throws on Length.
    /// </summary>
    public void SetNameShort(string name) => nameShort = name.Length > 17 ? name.Substring(0, 17) : name;

    /// <summary>
    /// The device alone, without its strips, as one XML line.
    /// </summary>
    public string GetDeviceOnlyXmlLine() => $"<Device IP=\"{ip}\" Serial=\"{serial}\" SendSync=\"{sendSynchroPacket}\" />";

    public override string ToString()
    {
        string output = GetIpAddress().ToString();
        int usedLedsCount = strips.Count;
        output += " (" + usedLedsCount + " strips)";

        return output;
    }
}
