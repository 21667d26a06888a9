using System.Collections.Generic;
using System.Linq;
using System.Net;

/// <summary>
/// The Art-Net nodes found on the network (the ArtNet panel's search adds them), one a node
/// address; a device is added to the mapping from one of them.
/// </summary>
public sealed class ArtNetHub
{
    private readonly List<ArtNetNode> nodes = new List<ArtNetNode>();

    public IReadOnlyList<ArtNetNode> Nodes => nodes;

    /// <summary>
    /// A node found again replaces what was known of it.
    /// </summary>
    public void AddFoundNode(ArtNetNode node)
    {
        nodes.RemoveAll(n => n.IPAddress.Equals(node.IPAddress));
        nodes.Add(node);
    }

    /// <summary>
    /// The node at the address (and with the MAC, when one is given), or null.
    /// </summary>
    public ArtNetNode? FindNodeBy(IPAddress ip, MACAddress? mac) =>
        nodes.FirstOrDefault(n => n.IPAddress.Equals(ip) && (mac == null || n.MAC.Equals(mac)));
}
