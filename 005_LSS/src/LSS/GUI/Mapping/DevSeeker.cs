using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Art_Net.Nodes;
using Art_Net.Protocols;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Threading;

namespace LSS.GUI.Mapping;

/// <summary>
/// What the seeker's owner does with the node picked.
/// </summary>
public enum ActionOnFound
{
    Nothing,
    AddToMapping,
}

/// <summary>
/// What the seeker's owner does when the search is cancelled.
/// </summary>
public enum ActionOnCancel
{
    Nothing,
}

/// <summary>
/// The panel that searches the network for Art-Net nodes (an ArtPoll a second on UDP 6454) and
/// lets the user pick one and name it: IP, MAC and Name are the pick.
/// </summary>
public sealed class DevSeeker : UserControl, IEZDialogPanel
{
    readonly CancellationTokenSource searching = new();
    readonly AvaloniaList<ArtNetNode> found = new();
    readonly ListBox nodesList;
    readonly TextBox nameBox;

    public DevSeeker(ActionOnFound onFound, ActionOnCancel onCancel, string name, int counter)
    {
        OnFound = onFound;
        OnCancel = onCancel;
        Name = "Search Art-Net devices " + counter;
        nodesList = new ListBox { ItemsSource = found, Height = 200, MinWidth = 300 };
        nameBox = new TextBox { Text = name, Watermark = "Device name" };
        Content = new StackPanel { Spacing = 4, Children = { nodesList, nameBox } };
        _ = Task.Run(() => Search(searching.Token));
    }

    public ActionOnFound OnFound { get; }
    public ActionOnCancel OnCancel { get; }
    public bool IsAccepted { get; set; }

    public ArtNetNode? SelectedNode => nodesList.SelectedItem as ArtNetNode;
    public IPAddress? IP => IsAccepted ? SelectedNode?.IPAddress : null;
    public MACAddress? MAC => SelectedNode?.MAC;
    public new string Name
    {
        get => string.IsNullOrEmpty(nameBox?.Text) ? SelectedNode?.Name ?? "" : nameBox.Text;
        set => base.Name = value;
    }

    public void CancelSearching() => searching.Cancel();

    // The search ends with the panel's window.
    protected override void OnDetachedFromVisualTree(Avalonia.VisualTreeAttachmentEventArgs e)
    {
        base.OnDetachedFromVisualTree(e);
        CancelSearching();
    }

    void Search(CancellationToken token)
    {
        try
        {
            using var receiver = new Receiver(new UdpView().Open(IPAddress.Any, 6454), true);
            while (!token.IsCancellationRequested)
            {
                receiver.SendPoll(new OpPoll());
                receiver.ReceivePollReply(1000, out ArtNetNode[] results);
                Dispatcher.UIThread.Post(() =>
                {
                    foreach (var node in results)
                        if (!found.Any(n => n.IPAddress.Equals(node.IPAddress)))
                            found.Add(node);
                });
            }
        }
        catch (System.Net.Sockets.SocketException)
        {
            // The Art-Net port is taken or the network is down: nothing is found.
        }
    }
}
