global using MACAddress = System.Net.NetworkInformation.PhysicalAddress;
using System.Net;

/// <summary>
/// An Art-Net node found on the network: what its ArtPollReply tells of it.
/// </summary>
public sealed class ArtNetNode
{
    public ArtNetNode(Art_Net.Nodes.ArtPollReply reply)
    {
        Reply = reply;
        IPAddress = new IPAddress(reply.IPAddress);
        MAC = new MACAddress(reply.MAC);
    }

    public Art_Net.Nodes.ArtPollReply Reply { get; }

    public IPAddress IPAddress { get; }

    public MACAddress MAC { get; }

    public string Name => Reply.ShortName;

    public override string ToString() => $"{Reply.ShortName} ({IPAddress})";
}

public static class ArtNetIPAddressExtensions
{
    /// <summary>
    /// The card's IPv4 addresses the search can poll from: the address itself when it is IPv4.
    /// </summary>
    public static System.Collections.Generic.List<IPAddress> GetAAddress(this IPAddress ip) =>
        ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork ? [ip] : [];

    /// <summary>
    /// The address as the XML line the device forms show and read back.
    /// </summary>
    public static string GetStableXmlLine(this IPAddress ip) => $"<IPAddress>{ip}</IPAddress>";
}

public static class ArtNetNameExtensions
{
    /// <summary>
    /// An Art-Net name field (ASCII, ended by a zero byte or the field's end) as text.
    /// </summary>
    public static string AsString(this byte[] name)
    {
        int end = System.Array.IndexOf(name, (byte)0);
        return System.Text.Encoding.ASCII.GetString(name, 0, end < 0 ? name.Length : end);
    }
}
