/*
 * A settings panel for the DMX input device that fetches the device from the application context
 * and turns user edits into commands run through ApplicationHost.ExecuteCommand. Each handler
 * holds the LockManager write lock while it reads shared state and issues commands. The
 * value-change handlers return early while a command is already processing, so values written into
 * the controls during a command do not start another. Adding and removing special commands are
 * each sent as one MultiCommand2 that also changes the selection.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.Commands.Controls.DMXIns;
using LSS.Data.Controls;
using FenbeRa.GUIUtils;
using System;
using System.Collections.Generic;

namespace LSS.GUI.Controls
{
    public partial class DMXInUC : ChildWidget
    {
        /// <summary>
        /// Returned by DialogWindow; addMidiNoteWindow_Closed resets it to null, so DialogWindow
        /// yields null once that window has closed.
        /// </summary>
        private AddMIDINoteWindow addMidiNoteWindow = null;

        public override LSSDialogWindow DialogWindow
        {
            get
            {
                return addMidiNoteWindow;
            }
        }


        public DmxInputDevice DMXIn
        {
            get
            {
                // Looked up on every access rather than cached; the as cast gives null if no
                // control of that type is registered.
                return ApplicationHost.GetInstance().Context.WEControls.FindControl(typeof(DmxInputDevice)) as DmxInputDevice;
            }
        }

        // General
        public DMXInUC()
        {
            InitializeComponent();
        }

        public override void UpdateControls()
        {
        }

        private void helpButton_OnClick(object sender, RoutedEventArgs args)
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                var url = "docs/externalcontrols/dmxin/index.html";
                var pw = ParentWindow;
                FenbeRa.GUIUtils.GUIUtils.OpenUrl(url, pw);
            }
        }

        // Event Handling
        private void addMidiNoteWindow_Closed(object sender, EventArgs e)
        {
            addMidiNoteWindow = null;
        }

        private void addressDMXInNumericUpDown_ValueChanged(object sender, NumericUpDownValueChangedEventArgs e)
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                // Skips edits that happen while a command is running, so they do not queue a
                // second command.
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                var wpc = ApplicationHost.GetInstance().Context.WEControls;

                var dmxIn = wpc.FindControl(typeof(DmxInputDevice)) as DmxInputDevice;

                // The spinner shows the address plus one, and the command takes the zero-based
                // value: a displayed 10 sends ChangeDMXInDMXAddress(9). A null value, or one equal
                // to DMXAddressPlusOne, sends nothing.
                if (e.NewValue.HasValue && (int)e.NewValue.Value != dmxIn.DMXAddressPlusOne)
                    ApplicationHost.GetInstance().ExecuteCommand(new ChangeDMXInDMXAddress((int)e.NewValue.Value - 1), ActionKind.None, true, false);
            }
        }

        private void ipAddressComboBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                if (ipAddressComboBox == null) return;

                // The combo box index is used directly as the UsedEthernet value. If they match,
                // no command is sent.
                if (DMXIn.UsedEthernet == ipAddressComboBox.SelectedIndex)
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(new ChangeDMXInUsedEthernet(ipAddressComboBox.SelectedIndex), ActionKind.None, true, false);
            }
        }

        private void addSpecialCommand_OnClick(object sender, RoutedEventArgs args)
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                var wpc = ApplicationHost.GetInstance().Context.WEControls;

                var dmxIn = wpc.FindControl(typeof(DmxInputDevice)) as DmxInputDevice;

                // The new condition wraps a clone of the first supported command, so editing it
                // leaves the SupportedCommands entry unchanged. The select index is read before
                // the add runs: with 3 existing commands it selects index 3, the slot the new item
                // gets if appended.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new MultiCommand2(new AddDMXInSpecialCommand(
                        new ControlConditionItem(1, true, ControlCondition.Greatear, 127, dmxIn.SupportedCommands[0].Clone())),
                        new SelectDMXInSpecialCommand(dmxIn.SpecialCommands.Count, true), true, "Add special commands"),
                    ActionKind.None, true, false);
            }
        }

        private void removeSpecialCommand_OnClick(object sender, RoutedEventArgs args)
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                var wc = ApplicationHost.GetInstance().Context.LastOpenedWindow.WindowContext;

                var wpc = ApplicationHost.GetInstance().Context.WEControls;

                var dmxIn = wpc.FindControl(typeof(DmxInputDevice)) as DmxInputDevice;

                // This is the device's position in WEControls.Controls, which
                // RemoveDMXInSpecialCommand takes to identify the device.
                var index = wpc.Controls.IndexOf(dmxIn);

                var indexes = new List<int>();

                // Maps each selected item to its position in SpecialCommands. An item not found
                // there gives -1.
                foreach (var sc in wc.SelectedDMXInSpecialCommands)
                {
                    var ind = DMXIn.SpecialCommands.IndexOf(sc);

                    indexes.Add(ind);
                }

                // The selection is cleared first and the items are then removed, together as one
                // command.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new MultiCommand2(
                        new SelectDMXInSpecialCommand(
                            new List<int>(), true),
                        new RemoveDMXInSpecialCommand(index, indexes), true, "Remove special commands"),
                    ActionKind.None, true, false);
            }
        }

        protected override void OnPointerPressed(Avalonia.Input.PointerPressedEventArgs e)
        {
            base.OnPointerPressed(e);

            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                var wc = ApplicationHost.GetInstance().Context.LastOpenedWindow.WindowContext;

                // A press on the panel clears any selection. The check avoids issuing a command
                // when nothing is selected.
                if (wc.SelectedDMXInSpecialCommands.Count > 0)
                    ApplicationHost.GetInstance().ExecuteCommand(new SelectDMXInSpecialCommand(new List<int>(), true), ActionKind.None, true, false);

                // Marks the press handled so it does not reach parent controls.
                e.Handled = true;
            }
        }
    }
}
