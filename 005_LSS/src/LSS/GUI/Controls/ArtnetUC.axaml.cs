/*
 * Avalonia control that edits the one Art-Net control held in the application context's WE
 * controls: its net and universe address and its list of special commands. Each handler takes the
 * global write lock, looks the control up again and sends its change through the application
 * controller as a command instead of editing the control directly. The selection of special
 * commands is kept in the last opened window's context; removal and pointer presses clear it
 * through a selection command.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.Commands.Controls.Artnets;
using LSS.Data;
using LSS.Data.Controls;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Controls;

public partial class ArtnetUC : ChildWidget
{
    /// <summary>
    /// Returned by DialogWindow; the Closed handler sets it back to null, after which DialogWindow
    /// reports no dialog.
    /// </summary>
    private AddMIDINoteWindow? addMidiNoteWindow;

    public ArtnetUC()
    {
        InitializeComponent();
    }

    public override LSSDialogWindow? DialogWindow => this.addMidiNoteWindow;

    /// <summary>
    /// Evaluated on every access, so it is null whenever the associated control is missing or is
    /// not an ArtnetControl.
    /// </summary>
    public ArtnetControl? Artnet => ApplicationController.GetInstance().Context.WEControls.GetAssociatedToType(typeof (ArtnetControl)) as ArtnetControl;

    public override void UpdateControls()
    {
    }

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock()) {
            // Relative help path, opened together with the parent window by OpenUrl.
            var url = "docs/externalcontrols/artnet/index.html";
            var win = this.ParentWindow;

            FenbeRa.GUIUtils.GUIUtils.OpenUrl(url, win);
        }
    }

    private void addMidiNoteWindow_Closed(object? sender, EventArgs e)
    {
        this.addMidiNoteWindow = null;
    }

    private void addressNetNumericUpDown_ValueChanged(object? sender,
        NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock()) {
            // Value changes raised while a command is already being processed are ignored, so no
            // ChangeArtnetAddress is issued from inside another command's run.
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;

            if (e.NewValue == null)
                return;

            var we = ApplicationController.GetInstance().Context.WEControls;
            var art = we.GetAssociatedToType(typeof (ArtnetControl)) as ArtnetControl;

            // An unchanged net issues no command; the new address keeps the current universe.
            if (art.Address.Net == (int)e.NewValue.Value)
                return;

            ApplicationController.GetInstance().ExecuteCommand(new ChangeArtnetAddress(
                new ArtnetAddress((int)e.NewValue.Value, art.Address.Universe)), ActionKind.None, true, false);
        }
    }

    private void addressUniverseNumericUpDown_ValueChanged(object? sender,
        NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock()) {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;

            if (e.NewValue == null)
                return;

            var we = ApplicationController.GetInstance().Context.WEControls;
            var art = we.GetAssociatedToType(typeof (ArtnetControl)) as ArtnetControl;

            // The up-down shows the universe one-based while ArtnetAddress stores it zero-based: a
            // displayed 1 is compared with, and stored as, universe 0.
            if (art.Address.Universe == (int)e.NewValue.Value - 1)
                return;

            ApplicationController.GetInstance().ExecuteCommand(new ChangeArtnetAddress(
                new ArtnetAddress(art.Address.Net, (int)e.NewValue.Value - 1)), ActionKind.None, true, false);
        }
    }

    private void addSpecialCommand_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock()) {
            var we = ApplicationController.GetInstance().Context.WEControls;
            var art = we.GetAssociatedToType(typeof(ArtnetControl)) as ArtnetControl;

            // SpecialCommands.Count is read before the composite runs, so with 3 existing entries
            // the select step targets index 3. The new entry clones the first supported command
            // rather than sharing that instance.
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                new AddArtnetSpecialCommand(
                    new SpecialCommand(
                        1,
                        true,
                        ControlCondition.Greatear,
                        127,
                        art.SupportedCommands[0].Clone())),
                new SelectArtnetSpecialCommand(art.SpecialCommands.Count, true),
                true,
                "Add special commands"), ActionKind.None, true, false);
        }
    }

    private void removeSpecialCommand_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock()) {
            var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow!.WindowContext;
            var we = ApplicationController.GetInstance().Context.WEControls;

            var art = we.GetAssociatedToType(typeof (ArtnetControl)) as ArtnetControl;
            // Position of the Art-Net control among the WE controls, passed to
            // RemoveArtnetSpecialCommand along with the position of each selected special command.
            var index = we.Controls.IndexOf(art);
            var indices = new List<int>();

            foreach (var command in windowContext.SelectedArtnetSpecialCommands) {
                var i = this.Artnet!.SpecialCommands.IndexOf(command);
                indices.Add(i);
            }

            // The composite clears the selection before removing, so the selection holds no
            // entries that are about to be removed.
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                new SelectArtnetSpecialCommand(new List<int>(), true),
                new RemoveArtnetSpecialCommand(index, indices),
                true,
                "Remove special commands"), ActionKind.None, true, false);
        }
    }

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        using (LockManager.Instance.WriteLock()) {
            var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow!.WindowContext;

            base.OnPointerPressed(e);

            // A press anywhere on the control clears the special-command selection, issuing a
            // command only when something is selected; marking it handled stops the press from
            // bubbling further.
            if (windowContext.SelectedArtnetSpecialCommands.Count > 0)
                ApplicationController.GetInstance().ExecuteCommand(
                    new SelectArtnetSpecialCommand(new List<int>(), true), ActionKind.None, true, false);

            e.Handled = true;
        }
    }
}
