using System.Net;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using LSS.GUI.Tools;
using Xunit;

namespace LSS4.Tests.LSS;

public class VideoToolDialogTests
{
    // The IP dialog that the output views open: it shows the address byte by byte and OK hands
    // on the address the four fields then hold.
    [AvaloniaFact]
    public void EditIPAddressDialogHandsOnTheEditedAddress()
    {
        var dialog = new EditIPAddressDialog(IPAddress.Parse("10.1.2.7"));
        IPAddress? changed = null;
        dialog.IPAddressChanged = address => changed = address;
        dialog.Show();

        Assert.Equal(2, dialog.FindControl<NumericUpDown>("ipByte3NumberUpDown")!.Value);
        dialog.FindControl<NumericUpDown>("ipByte4NumberUpDown")!.Value = 20;
        dialog.FindControl<Button>("okButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        Assert.Equal(IPAddress.Parse("10.1.2.20"), changed);
    }
}
