using System.Net;
using System.Text.RegularExpressions;
using Avalonia.Controls;

namespace LSS.GUI.Mapping;

/// <summary>
/// What the device form starts from: the device's line, its short name and the last IP used (as
/// GetStableXmlLine writes it).
/// </summary>
public sealed record SetArtNetIpArgs(string DeviceLine, string NameShort, string? IpXmlLine);

/// <summary>
/// The form an existing Art-Net device opens with: its name, an IP address and what to do with
/// them (0 opens the device again, 1 sends it an ArtPoll from that IP).
/// </summary>
public sealed class OnDevExistNewOpen : UserControl, IEZDialogPanel
{
    readonly TextBox nameBox;
    readonly TextBox ipBox;
    readonly ComboBox actionBox;

    public OnDevExistNewOpen(SetArtNetIpArgs args)
    {
        Name = "Art-Net device";
        nameBox = new TextBox { Text = args.NameShort, Watermark = "Device name" };
        var ip = args.IpXmlLine == null ? "" : Regex.Match(args.IpXmlLine, "<IPAddress>(.*)</IPAddress>").Groups[1].Value;
        ipBox = new TextBox { Text = ip, Watermark = "IP address" };
        actionBox = new ComboBox { ItemsSource = new[] { "Open the device again", "Send an ArtPoll from this IP" }, SelectedIndex = 0 };
        Content = new StackPanel
        {
            Spacing = 4,
            Children = { new TextBlock { Text = args.DeviceLine }, nameBox, ipBox, actionBox },
        };
    }

    public bool IsAccepted { get; set; }

    public string ANName => nameBox.Text ?? "";

    public IPAddress SelectedIp => IPAddress.TryParse(ipBox.Text, out var ip) ? ip : IPAddress.None;

    public int SelectedAction => actionBox.SelectedIndex;
}
