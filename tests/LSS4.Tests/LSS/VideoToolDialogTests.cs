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

    // The number dialog that the adjustment sliders' pencils open: it starts at the given value
    // and OK hands on the value its box then holds.
    [AvaloniaFact]
    public void EditNumberDialogHandsOnTheEditedValue()
    {
        var dialog = new EditNumberDialog("Contrast", 0m, -100m, 100m, "0");
        double? confirmed = null;
        dialog.DoubleValueConfirmed += value => confirmed = value;
        dialog.Show();

        var box = dialog.FindControl<NumericUpDown>("valueNumberUpDown")!;
        Assert.Equal(0m, box.Value);
        box.Value = 40;
        dialog.FindControl<Button>("okButton")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

        Assert.Equal(40.0, confirmed);
    }
}
