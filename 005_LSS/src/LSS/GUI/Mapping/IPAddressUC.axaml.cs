/*
 * An Avalonia control that shows an address as a label of its first three bytes and edits the
 * fourth byte through a numeric up-down and a switch, which are kept in step. Values arriving
 * through the Avalonia property, the CLR property or the edit dialog all pass through the
 * IPAddress setter, which refreshes the controls. Edits made by the user raise the bubbling
 * Changed routed event so parent elements see the new address.
 */
using System;
using System.Net;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Mixins;
using Avalonia.Controls.Notifications;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using LSS.GUI.Tools;
using FenbeRa.Ethernet;
using FenbeRa.SystemUtils;
using MenuItem = Avalonia.Controls.MenuItem;

namespace LSS.GUI.Mapping;

/// <summary>
/// UC allowing the view/change of a IPAddress.
/// </summary>
public partial class IPAddressUC : ChildWidget
{
    #region Public Events

    //Used to let know the UC that the IP address has been updated.
    public static readonly RoutedEvent<RoutedEventArgs> ChangedEvent =
        RoutedEvent.Register<IPAddressUC, RoutedEventArgs>(
            "Changed",
            RoutingStrategies.Bubble);

    /// <summary>
    /// When a IPAddress is changed.
    /// </summary>
    public event EventHandler<RoutedEventArgs> Changed
    {
        add => AddHandler(ChangedEvent, value);
        remove => RemoveHandler(ChangedEvent, value);
    }

    #endregion

    #region Private Fields

    //Used to do the reset.
    private IPAddress defaultIpAddress = IPAddress.Any;

    //the IP address
    private IPAddress ipAddress;

    #endregion

    #region Public Properties

    //Value in the Avalonia Property system.
    public static readonly AvaloniaProperty<IPAddress?> IPAddressProperty =
        AvaloniaProperty.Register<IPAddressUC, IPAddress?>(nameof(IPAddress));

    static IPAddressUC()
    {
        // A value set or bound through the Avalonia property reaches the control's own address.
        IPAddressProperty.Changed.AddClassHandler<IPAddressUC>((control, e) => OnIPAddressPropertyChanged(control, e));
    }

    public IPAddressUC()
    {
        // Starts from the default address so the getter has a value before anything is assigned.
        ipAddress = defaultIpAddress.Clone()!;
        InitializeComponent();
    }

    //Used when the property change.
    private static void OnIPAddressPropertyChanged(Control element, AvaloniaPropertyChangedEventArgs e)
    {
        var control = e.Sender as IPAddressUC;
        control!.IPAddress = (IPAddress)e.NewValue!;
    }

    /// <summary>
    /// Get/Set the IP address.
    /// </summary>
    public IPAddress IPAddress
    {
        get => ipAddress;
        set
        {
            // A null assignment falls back to the default address and refreshes, bypassing the
            // equality check below.
            if (value == null!)
            {
                ipAddress = defaultIpAddress!.Clone()!;
                UpdateControls();
                return;
            }

            // An address that compares equal to the current one leaves the field and controls
            // untouched.
            if (value.CompareTo(ipAddress)) return;

            //keep a copy
            ipAddress = value.Clone()!;

            //Update the GUI.
            UpdateControls();
        }
    }

    #endregion

    #region Base Class Events Handlers

    public override void UpdateControls()
    {
        // When disabled, only the two editors are switched off; the label and values keep whatever
        // they last showed.
        if (!IsEnabled)
        {
            ipAddressNumericUpDown!.IsEnabled = false;
            ipAddressSwitch!.IsEnabled = false;
            ipAddressSwitch!.UpdateGUI();
            return;
        }

        var ipBytes = ipAddress!.GetAddressBytes()!;

        ipLabel!.Content = $"{ipBytes[0]}.{ipBytes[1]}.{ipBytes[2]}.";
        ipAddressNumericUpDown!.Value = ipBytes[3];
        ipAddressSwitch!.Value = ipBytes[3];
        ipAddressNumericUpDown!.IsEnabled = true;
        ipAddressSwitch!.IsEnabled = true;
        ipAddressSwitch!.UpdateGUI();
    }

    #endregion

    #region GUI Events Handler

    private async void editIPAddressButton_OnClick(object? sender, RoutedEventArgs args)
    {
        // The write lock is held until the method ends, which is after the awaited dialog closes,
        // so it covers the whole time the dialog is open.
        using var processLock = LockManager.Instance.WriteLock();
        
        var mainWindow = AppContext.LastOpenedWindow;
        var dialog = new EditIPAddressDialog(ipAddress!)
        {
            IPAddressChanged = ipAddressDialog_IPAddressChanged
        };

        await dialog.ShowDialogCentered(mainWindow);
    }

    private void ipAddressDialog_IPAddressChanged(IPAddress value)
    {
        // Goes through the setter so the controls refresh before listeners receive Changed.
        IPAddress = value.Clone()!;

        // Trigger the event...
        RaiseEvent(new RoutedEventArgs { RoutedEvent = ChangedEvent });
    }

    private void ipAddressSwitch_Changed(object sender, RoutedEventArgs e)
    {
        var ipBytes = ipAddress!.GetAddressBytes()!;
        ipBytes[3] = ipAddressSwitch!.Value!;
        ipAddressNumericUpDown!.Value = ipBytes[3];

        IPAddress = new IPAddress(ipBytes);

        // trigger the event...
        RaiseEvent(new RoutedEventArgs { RoutedEvent = ChangedEvent });
    }

    private void ipAddressNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        var ipBytes = ipAddress!.GetAddressBytes()!;

        // An empty up-down leaves the address unchanged and raises no event.
        if (ipAddressNumericUpDown!.Value == null) return;
        ipBytes[3] = (byte)ipAddressNumericUpDown!.Value;
        // The switch is set to mirror the up-down before the address is rebuilt from the edited
        // bytes.
        ipAddressSwitch!.Value = ipBytes[3];

        IPAddress = new IPAddress(ipBytes);

        // trigger the event...
        RaiseEvent(new RoutedEventArgs { RoutedEvent = ChangedEvent });
    }

    #endregion
}
