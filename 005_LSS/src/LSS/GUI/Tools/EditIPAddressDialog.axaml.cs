/*
 * Lets the user edit an IPv4 address as four numeric fields and returns the result. The second
 * constructor splits an existing address into bytes to fill the fields. OK rebuilds the address,
 * passes it to the IPAddressChanged callback and closes with it as the dialog result; Cancel
 * closes with no result. The ShowDialogCentered methods position the window over its owner once it
 * opens.
 */
using System;
using System.Net;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Threading;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;

namespace LSS.GUI.Tools;

// ReSharper disable once PartialTypeWithSinglePart
public partial class EditIPAddressDialog : Window
{

   public Action<IPAddress>? IPAddressChanged;
   public EditIPAddressDialog()
   {
      InitializeComponent();

      DataContext = this;
   }


   public EditIPAddressDialog(IPAddress ipAddress)
   {
      InitializeComponent();

      DataContext = this;

      // Only the first four bytes are read, so the address is expected to be IPv4, which gives
      // exactly four.
      byte[] bytes = ipAddress.GetAddressBytes();

      ipByte1NumberUpDown.Value = (int)bytes[0];
      ipByte2NumberUpDown.Value = (int)bytes[1];
      ipByte3NumberUpDown.Value = (int)bytes[2];
      ipByte4NumberUpDown.Value = (int)bytes[3];
      
   }

   public static readonly StyledProperty<string>  WindowNameProperty =
             AvaloniaProperty.Register<EditIPAddressDialog, string>
                                     (nameof(WindowName), "Set IP Address");

   public string WindowName
   {
      get => GetValue(WindowNameProperty);
      set => SetValue(WindowNameProperty, value);
   }

   public Task ShowDialogCentered(Window owner)
   {
      WindowStartupLocation = WindowStartupLocation.Manual;

      // Startup location is Manual, so the Position set in CenterToOwner decides placement; it
      // runs on Opened, when the dialog's own Bounds are available.
      Opened += (_, _) => CenterToOwner(owner);

      return ShowDialog(owner);
   }

   public Task<T> ShowDialogCentered<T>(Window owner)
   {
      WindowStartupLocation = WindowStartupLocation.Manual;

      Opened += (_, _) => CenterToOwner(owner);

      return ShowDialog<T>(owner);
   }

   private void CenterToOwner(Window owner)
   {
      // Bounds are in device-independent units, so both sizes are scaled to pixels to match
      // PointToScreen and Position; a 300-wide dialog at scaling 1.5 spans 450 pixels.
      double scaling = owner.RenderScaling;
      var ownerPos = owner.PointToScreen(new Point(x: 0, y: 0));

      double selfW = Bounds.Width  * scaling;
      double selfH = Bounds.Height * scaling;
      double ownW = owner.Bounds.Width  * scaling;
      double ownH = owner.Bounds.Height * scaling;

      // An owner at x=100 that is 800 pixels wide, with a 400-pixel dialog, gives x = 100 + (800 −
      // 400) / 2 = 300.
      double x = ownerPos.X + (ownW - selfW) / 2.0;
      double y = ownerPos.Y + (ownH - selfH) / 2.0;

      var screen = owner.Screens.ScreenFromWindow(owner) ?? owner.Screens.Primary;
      if (screen is not null)
      {
         var wa = screen.WorkingArea;
         // Clamping keeps the dialog inside the working area of the owner's screen; if no screen
         // is found, the unclamped centre is used.
         x = Math.Clamp(x, wa.X, wa.X + wa.Width  - selfW);
         y = Math.Clamp(y, wa.Y, wa.Y + wa.Height - selfH);
      }

      Position = new PixelPoint((int)Math.Round(x), (int)Math.Round(y));
   }

   private void okButton_OnClick(object? sender, RoutedEventArgs args)
   {
      IPAddress? ipAddress = null;

      if (ipByte1NumberUpDown.Value is not null &&
          ipByte2NumberUpDown.Value is not null &&
          ipByte3NumberUpDown.Value is not null &&
          ipByte4NumberUpDown.Value is not null)
      {
         byte byte1 = (byte)ipByte1NumberUpDown.Value.Value;
         byte byte2 = (byte)ipByte2NumberUpDown.Value.Value;
         byte byte3 = (byte)ipByte3NumberUpDown.Value.Value;
         byte byte4 = (byte)ipByte4NumberUpDown.Value.Value;

         ipAddress = new IPAddress(new[] { byte1, byte2, byte3, byte4 });

         IPAddressChanged?.Invoke(ipAddress);
      }


      // If any field is empty, the callback is skipped and the result is null, the same as Cancel
      // gives.
      Close(dialogResult: ipAddress);
   }

   private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
   {
      Close();
   }
}
