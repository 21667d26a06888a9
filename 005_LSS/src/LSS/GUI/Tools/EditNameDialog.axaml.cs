/*
 * A modal Avalonia window lets the user edit a name and reports the confirmed text to subscribers.
 * A caller builds it with a header, an initial name and an optional target, then calls
 * ShowDialogWithGuard. On Windows that creates a Win32ModalDialogSyncGuard; on every platform it
 * centres the window over the owner once it opens and shows it modally. Text changes enable the OK
 * button while the text is non-empty. OK raises both events and closes; Cancel closes without
 * raising either.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Platform;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Tools;

public partial class EditNameDialog : Window
{
    public delegate void NameConfirmedEventHandler(string name);

    public delegate void TargetNameConfirmedHandler(string name, object target);

    public event NameConfirmedEventHandler? NameConfirmed;

    public event TargetNameConfirmedHandler? TargetNameConfirmed;

    /// <summary>
    /// Handed back unchanged as the second argument of TargetNameConfirmed; null when the caller
    /// passes no target.
    /// </summary>
    private object target;

    /// <summary>
    /// Set only on Windows and left null elsewhere.
    /// </summary>
    private Win32ModalDialogSyncGuard modalDialogSyncGuard;

    public EditNameDialog()
    {
        base.ShowInTaskbar = false;
        InitializeComponent();
        this.nameTextBox.Text = "";
    }

    public EditNameDialog(string title, string name, object target = null)
    {
        base.ShowInTaskbar = false;
        InitializeComponent();
        this.headerTextblock.Text = title;
        this.nameTextBox.Text = name;
        this.target = target;
    }

    public void ShowDialogWithGuard(Window ownerWindow)
    {
        if (OperatingSystem.IsWindows())
        {
            this.modalDialogSyncGuard = new Win32ModalDialogSyncGuard(this, ownerWindow, null);
        }
        // Manual placement lets the Opened handler set Position itself, once Bounds holds the
        // laid-out size.
        base.WindowStartupLocation = WindowStartupLocation.Manual;
        base.Opened += delegate (object _, EventArgs _)
        {
            this.CenterToOwner(ownerWindow);
        };
        base.ShowDialog(ownerWindow);
    }

    private void CenterToOwner(Window owner)
    {
        // Bounds are in device-independent units, so they are scaled to pixels to match
        // PointToScreen; at scale 1.5 an 800-wide owner and a 400-wide dialog give left = ownerX +
        // (1200 - 600) / 2 = ownerX + 300.
        double scale = owner.RenderScaling;
        PixelPoint ownerPos = owner.PointToScreen(new Avalonia.Point(0.0, 0.0));
        double dlgWidthPx = base.Bounds.Width * scale;
        double dlgHeightPx = base.Bounds.Height * scale;
        double ownerWidthPx = owner.Bounds.Width * scale;
        double ownerHeightPx = owner.Bounds.Height * scale;
        double left = (double)ownerPos.X + (ownerWidthPx - dlgWidthPx) / 2.0;
        double top = (double)ownerPos.Y + (ownerHeightPx - dlgHeightPx) / 2.0;
        Screen mon = owner.Screens.ScreenFromWindow(owner) ?? owner.Screens.Primary;
        if (mon != null)
        {
            PixelRect wa = mon.WorkingArea;
            // Clamping pulls a dialog that would hang off the monitor back inside its working
            // area.
            left = System.Math.Clamp(left, (double)wa.X, (double)(wa.X + wa.Width) - dlgWidthPx);
            top = System.Math.Clamp(top, (double)wa.Y, (double)(wa.Y + wa.Height) - dlgHeightPx);
        }
        base.Position = new PixelPoint((int)System.Math.Round(left), (int)System.Math.Round(top));
    }

    private void nameTextbox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Reacts only to the Text property, and ignores a null value.
        if (!(e.Property.Name != "Text") && !(this.nameTextBox.Text == null))
        {
            using (LockManager.Instance.WriteLock())
            {
                this.okButton.IsEnabled = (this.nameTextBox.Text.Length != 0);
            }
        }
    }

    private void okButton_OnClick(object? sender, RoutedEventArgs args)
    {
        // With null text the dialog still closes, but neither event is raised.
        if (!(this.nameTextBox.Text == null))
        {
            NameConfirmedEventHandler nameConfirmed = this.NameConfirmed;
            if (nameConfirmed != null)
            {
                nameConfirmed(this.nameTextBox.Text);
            }
            TargetNameConfirmedHandler targetNameConfirmed = this.TargetNameConfirmed;
            if (targetNameConfirmed != null)
            {
                targetNameConfirmed(this.nameTextBox.Text, this.target);
            }
        }
        base.Close();
    }

    private void cancelButton_OnClick(object? sender, RoutedEventArgs args)
    {
        base.Close();
    }
}
