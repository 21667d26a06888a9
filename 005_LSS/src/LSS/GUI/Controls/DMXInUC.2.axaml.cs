/*
 * Code-behind for a dock widget that edits the ControlChangeContainer looked up in the context's
 * WEControls: its DMX start address, the ethernet index it uses, and its list of special commands.
 * Each handler takes the LockManager write lock and turns the UI change into a command passed to
 * ApplicationController.ExecuteCommand, rather than changing the container directly. The value and
 * selection handlers return early while a command is processing or when the new value matches the
 * stored one, so those changes issue no new command. A pointer press on the widget clears the
 * special-command selection.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.Commands;
using LSS.Commands.Controls.DMXIns;
using LSS.Data.Controls;
using LSS.GUI.Windows;
using FenbeRa.Collections.Projections;
using FenbeRa.GUIUtils;
using FenbeRa.Network;
using System;
using System.Collections.Generic;
using FenbeRa.Log;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;
using Avalonia.Input;

namespace LSS.GUI.Controls;

public partial class DMXInUC : ChildWidget
{
    /// <summary>
    /// Returned through DialogWindow and reset to null when the window closes, so the property
    /// stops returning a closed window.
    /// </summary>
    AddMIDINoteWindow addMidiNoteWindow;
    public override LSSDialogWindow DialogWindow => addMidiNoteWindow;

    /// <summary>
    /// Looked up again on every access, and null if WEControls holds no ControlChangeContainer.
    /// </summary>
    public ControlChangeContainer? DMXIn => ApplicationController.GetInstance().Context.WEControls.FindControl(typeof(ControlChangeContainer)) as ControlChangeContainer;

    public DMXInUC()
    {
        InitializeComponent();
    }


    public override void UpdateControls()
    {
    }


    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            string url = "docs/externalcontrols/dmxin/index.html";
            LSSWindow window = ParentWindow;
            GUIUtils.OpenUrl(url, window);
        }
    }

    private void addMidiNoteWindow_Closed(object? sender, EventArgs e)
    {
        addMidiNoteWindow = null;
    }



    private void addressDMXInNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
            {
                return;
            }
            var wControls = ApplicationController.GetInstance().Context.WEControls;
            ControlChangeContainer? dMXIn = wControls.FindControl(typeof(ControlChangeContainer)) as ControlChangeContainer;

            // The spinner shows the address plus one. A value of 5 that matches DMXAddressPlusOne
            // 5 returns here; a value of 6 sends ChangeDMXInDMXAddress(5), the stored address.
            if ((int)e.NewValue! == dMXIn!.DMXAddressPlusOne)
            {
                return;
            }

            ApplicationController.GetInstance().ExecuteCommand(new ChangeDMXInDMXAddress((int)e.NewValue! - 1), ActionKind.None, true, false);

        }
    }

    private void ipAddressComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
            {
                return;
            }
            if (ipAddressComboBox == null)
                return;

            var selectedItem = ipAddressComboBox.SelectedItem;
            // The combo box index and UsedEthernet are compared as plain indices, so reselecting
            // the current entry issues no command.
            if (DMXIn.UsedEthernet == ipAddressComboBox.SelectedIndex)
                return;
            ApplicationController.GetInstance().ExecuteCommand(new ChangeDMXInUsedEthernet(ipAddressComboBox.SelectedIndex), ActionKind.None, true, false);
        }
    }

    private void addSpecialCommand_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var wControls = ApplicationController.GetInstance().Context.WEControls;
            ControlChangeContainer dMXIn = (wControls.FindControl(typeof(ControlChangeContainer)) as ControlChangeContainer)!;
            // The new item uses the first supported command as its template. It is cloned so the
            // item doesn't share that instance.
            var newSpecialCommand = new ControlConditionItem(1, true, ControlCondition.Greatear, 127, ((IReadOnlyList<IEditCommand>)dMXIn.SupportedCommands)[0].Clone());

            ApplicationController.GetInstance().ExecuteCommand(
            new CompositeCommand(
                new AddDMXInSpecialCommand(newSpecialCommand),
                new SelectDMXInSpecialCommand(dMXIn.SpecialCommands.Count, true),
                true,
                "Add special commands"
            ),
            ActionKind.None, true, false
        );
        }
    }

    private void removeSpecialCommand_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
            var wControls = ApplicationController.GetInstance().Context.WEControls;
            var _DMXIn = wControls.FindControl(typeof(ControlChangeContainer)) as ControlChangeContainer;
            // The remove command takes the container's position in the Controls list, not the
            // container itself.
            var index = wControls.Controls.IndexOf(_DMXIn);
            var selectedSpecialCommands = new List<int>();
            // Each selected item is mapped to its index in SpecialCommands, because the remove
            // command works by index.
            foreach (var selectedSpecialCommand in windowContext.SelectedDMXInSpecialCommands)
            {
                var selectedSpecialCommandIndex = DMXIn.SpecialCommands.IndexOf(selectedSpecialCommand);
                selectedSpecialCommands.Add(selectedSpecialCommandIndex);
            }

            ApplicationController.GetInstance().ExecuteCommand(
            new CompositeCommand(
                new SelectDMXInSpecialCommand(new List<int>(), true),
                new RemoveDMXInSpecialCommand(index, selectedSpecialCommands),
                true,
                "Remove special commands"
            ),
            ActionKind.None, true, false
        );
        }
    }


    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        using (LockManager.Instance.WriteLock())
        {
            var windowContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
            // A clear command is sent only when something is selected. An empty selection leaves
            // the command history untouched.
            if (windowContext.SelectedDMXInSpecialCommands.Count > 0)
                ApplicationController.GetInstance().ExecuteCommand(new SelectDMXInSpecialCommand(new List<int>(), true), ActionKind.None, true, false);

            // Marking the press handled keeps it from bubbling to parent controls.
            e.Handled = true;
        }
    }
}
