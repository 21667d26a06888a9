/*
 * Avalonia user control that edits one demo sequence, held in Demo, in the DemoControl2 demo list.
 * Every edit handler follows the same path. It takes the application-wide write lock. It returns
 * early while ApplicationHost reports a command is processing. It maps the control's value to the
 * model's type and skips when that equals the demo's current value. Otherwise it looks up the
 * demo's position in AppContext.WEControls.DemoControl.Demos and submits a command built from that
 * index through ApplicationHost.ExecuteCommand. None of the handlers mutate the demo directly. The
 * help button only opens a documentation page, and UpdateControls is empty here.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Data;
using Avalonia.Controls.Templates;
using LSS.Commands.Controls;
using LSS.Commands.Controls.Demos;
using FenbeRa.GUIUtils;
using LSS.Data.Controls;
using Avalonia.Media.Imaging;
using Binding = Avalonia.Data.Binding;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Controls
{
    public partial class DemoUC : ChildWidget
    {

        //***************************************************

        public DemoUC() {

          // Builds the XAML-defined layout and assigns the named controls (nameTextbox, the
          // comboboxes, the numeric boxes) that every handler below reads.
          InitializeComponent();
        }

        /// <summary>
        /// Direct property exposing Demo to bindings. OneWay by default, so values flow from the
        /// binding source into this control. The setter lambda takes the write lock before
        /// assigning, so replacing the demo is serialized with the handlers, which run under the
        /// same lock.
        /// </summary>
        public static readonly DirectProperty<DemoUC, DemoSequence> DemoProperty =
            AvaloniaProperty.RegisterDirect<DemoUC, DemoSequence>(
            nameof(Demo),
            o => o.Demo,
            (o, v) =>
            {
                using (LockManager.Instance.WriteLock())
                {
                    o.Demo = v;
                }
            },
            defaultBindingMode: BindingMode.OneWay);

        /// <summary>
        /// The demo being edited, read directly by every handler. It stays null until Demo is
        /// assigned; only the name handler checks for that.
        /// </summary>
        DemoSequence demo;
        public DemoSequence Demo
        {
            get => demo;
            // SetAndRaise stores the value and raises the DemoProperty change notification when
            // the value differs from the current one.
            set => SetAndRaise(DemoProperty, ref demo, value);
        }
        //***************************************************

        public override void UpdateControls()
        {
            
        }

        //***************************************************

#pragma warning disable AVP1002
        private void helpButton_OnClick(object sender, RoutedEventArgs args)
        {
            // Opening the help page is wrapped in the same write lock as the edit handlers;
            // ParentWindow is passed along with the relative path.
            using (LockManager.Instance.WriteLock())
            {
                string url = "docs/externalcontrols/demo/index.html";

                // Open the help link in the default browser
                GUIUtils.OpenUrl(url, ParentWindow);
            }
        }
#pragma warning restore AVP1002

        //***************************************************

        private void nameTextbox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            // PropertyChanged fires for every Avalonia property of the textbox, such as focus or
            // bounds; only changes to Text can rename the demo.
            if (e.Property.Name != "Text")
                return;

            using (LockManager.Instance.WriteLock())
            {
                // While a command is running, text changes do not issue a rename command.
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                string newName = nameTextbox.Text;

                // Skips when no demo is bound or the text already equals the demo's name. For
                // example, with the name "Intro" and Text set to "Intro", no command is sent.
                if (demo is null || newName == demo.Name)
                    return;

                DemoControl2 dc = AppContext.WEControls.DemoControl;
                // Commands address the demo by its position in Demos rather than by reference;
                // IndexOf returns -1 if the list does not contain it.
                int index = dc.Demos.IndexOf(demo);

                // The rename goes through ExecuteCommand instead of assigning demo.Name, so it
                // passes through the host's command handling.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new ChangeDemoName(index, newName), ActionKind.None, true, false);
            }
        }

        //***************************************************

        private void selectionBankModeCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                // Guards against the named combobox field not being assigned yet.
                if (selectionBankModeCombobox == null)
                    return;

                ComboBoxItem? selectedItem = selectionBankModeCombobox.SelectedItem
                    as ComboBoxItem;

                // at the start of the program this is possible
                if (selectedItem is null)
                    return;

                var selectionMode = (DemoControl2)AppContext.WEControls.DemoControl;
                int ind = selectionMode.Demos.IndexOf(demo);

                // Works on a copy, so the live demo.Banks keeps its old Selection for the
                // comparison below until the command applies the change.
                var banks = demo.Banks.Clone();

                // The item's text chooses the selection mode. Text matching none of the three
                // items leaves the copy's Selection unchanged, so the check below returns without
                // a command.
                if (selectedItem.Content == "Current Bank")
                {
                    banks.Selection = DemoBanksSelection.CURRENT_BANK;
                }
                else
                {
                    if (selectedItem.Content == "All Banks")
                    {
                        banks.Selection = DemoBanksSelection.ALL_BANKS;
                    }
                    else
                    {
                        if (selectedItem.Content == "Selected Banks")
                        {
                            banks.Selection = DemoBanksSelection.SELECTED_BANKS;
                        }
                    }
                }

                // Reselecting the mode the demo already has sends nothing. For example, picking
                // "All Banks" while Selection is ALL_BANKS returns here.
                if( demo.Banks.Selection == banks.Selection )
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new ChangeDemoBanks(ind, banks), ActionKind.None, true, false);
            }
        }
        //***************************************************

        private void selectionShowModeCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                if (selectionShowModeCombobox == null)
                    return;

                ComboBoxItem? selectedItem = selectionShowModeCombobox.SelectedItem
                    as ComboBoxItem;

                // at the start of the program this is possible
                if (selectedItem is null)
                    return;

                var selectionMode = (DemoControl2)AppContext.WEControls.DemoControl;
                int ind = selectionMode.Demos.IndexOf(demo);

                // Copy of the shows settings, for the same reason as the banks copy: demo.Shows
                // stays untouched for the comparison until the command runs.
                var shows = demo.Shows.Clone();

                // Maps the three item texts to NO_SHOWS, ALL_SHOWS or SELECTED_SHOWS; unknown text
                // keeps the current selection.
                if (selectedItem.Content == "Don't use shows")
                {
                    shows.Selection = DemoShowsSelection.NO_SHOWS;
                }
                else
                {
                    if (selectedItem.Content == "All Shows")
                    {
                        shows.Selection = DemoShowsSelection.ALL_SHOWS;
                    }
                    else
                    {
                        if (selectedItem.Content == "Selected Shows")
                        {
                            shows.Selection = DemoShowsSelection.SELECTED_SHOWS;
                        }
                    }
                }

                // No command when the chosen mode equals the demo's current shows selection.
                if (demo.Shows.Selection == shows.Selection)
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new ChangeDemoShows(ind, shows), ActionKind.None, true, false);
            }
        }

        //***************************************************

        void selectionModeCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                if (selectionModeCombobox == null)
                    return;

                ComboBoxItem? selectedItem = selectionModeCombobox.SelectedItem
                    as ComboBoxItem;

                // at the start of the program this is possible
                if (selectedItem is null)
                    return;

                var selectionMode = (DemoControl2)AppContext.WEControls.DemoControl;
                int ind = selectionMode.Demos.IndexOf(demo);

                // RANDOM is the fallback, so any item text other than "Sequential" results in
                // RANDOM.
                DemoSelectionMode mode = DemoSelectionMode.RANDOM;

                if (selectedItem.Content == "Random")
                {
                    mode = DemoSelectionMode.RANDOM;
                }
                else
                {
                    if (selectedItem.Content == "Sequential")
                    {
                        mode = DemoSelectionMode.SEQUENTIAL;
                    }
                }

                // For example, choosing "Sequential" for a demo already in SEQUENTIAL mode returns
                // here without a command.
                if (demo.SelectionMode == mode)
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new ChangeDemoSelectionMode(ind, mode), ActionKind.None, true, false);
            }
        }

        //***************************************************

        void durationModeCombobox_OnSelected(object sender, SelectionChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            { 
            if (ApplicationHost.GetInstance().CommandIsProcessing)
                return;

            if (durationModeCombobox == null)
                return;

            ComboBoxItem? selectedItem = durationModeCombobox.SelectedItem
                as ComboBoxItem;

            // at the start of the program this is possible
            if (selectedItem is null)
                return;

                var durationMode = (DemoControl2)AppContext.WEControls.DemoControl;
                int ind = durationMode.Demos.IndexOf(demo);

                // RANDOM is also the fallback here: only "Original Duration" gives ORIGINAL.
                DemoDurationMode mode = DemoDurationMode.RANDOM;

                if (selectedItem.Content == "Original Duration")
                {
                    mode = DemoDurationMode.ORIGINAL;
                }
                else
                {
                    if (selectedItem.Content == "Random Duration")
                    {
                        mode = DemoDurationMode.RANDOM;
                    }
                }

                // Skips the command when the duration mode is unchanged.
                if (demo.DurationMode == mode)
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(
                    new ChangeDemoDurationMode(ind, mode), ActionKind.None, true, false);
            }
        }

        //***************************************************

        private void enableCheckbox_Checked(object? sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                DemoControl2 dc = AppContext.WEControls.DemoControl;
                int ind = dc.Demos.IndexOf(demo);

                // Already active means nothing to do, so checking the box for an active demo sends
                // no ActivateDemo command.
                if (dc.Demos[ind].IsActive)
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(new ActivateDemo(ind, true), ActionKind.None, true, false);
            }
        }
        //***************************************************

        private void enableCheckbox_Unchecked(object? sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                DemoControl2 dc = AppContext.WEControls.DemoControl;
                int ind = dc.Demos.IndexOf(demo);

                // Mirror of the Checked handler: only an active demo gets deactivated.
                if (!dc.Demos[ind].IsActive)
                    return;

                ApplicationHost.GetInstance().ExecuteCommand(new ActivateDemo(ind, false), ActionKind.None, true, false);
            }
        }
        //***************************************************

        private void shortestDurationNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                // NewValue is null when the numeric box is cleared; that is ignored rather than
                // treated as zero.
                decimal? newVal = e.NewValue;

                if (newVal is null)
                    return;

                // duration - in milliseconds
                int dur = (int)Math.Round((double)newVal!.Value * 1000);

                // The numeric box holds seconds and the model stores milliseconds. For example,
                // 2.5 becomes 2500, and no command is sent when DurationMin is already 2500.
                if (dur == demo.DurationMin)
                    return;

                DemoControl2 dc = AppContext.WEControls.DemoControl;
                int ind = dc.Demos.IndexOf(demo);

                // The minimum duration is sent in milliseconds via ChangeDemoMinDuration.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new ChangeDemoMinDuration(ind, dur), ActionKind.None, true, false);
            }
        }

        //***************************************************

        private void longestDurationNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                decimal? newVal = e.NewValue;

                if (newVal is null)
                    return;

                // duration - in milliseconds
                int dur = (int)Math.Round((double)newVal!.Value * 1000);

                // Same seconds-to-milliseconds conversion as the minimum. For example, 10 becomes
                // 10000 and is compared with DurationMax.
                if (dur == demo.DurationMax)
                    return;

                DemoControl2 dc = AppContext.WEControls.DemoControl;
                int ind = dc.Demos.IndexOf(demo);

                // The maximum duration is sent in milliseconds via ChangeDemoMaxDuration.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new ChangeDemoMaxDuration(ind, dur), ActionKind.None, true, false);
            }
        }

        //***************************************************

        private void countOfIgnoreNumericUpDown_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (ApplicationHost.GetInstance().CommandIsProcessing)
                    return;

                decimal? newVal = e.NewValue;

                if (newVal is null)
                    return;

                // The cast truncates toward zero, so 3.7 counts as 3 when compared with
                // CountOfIgnoredReadonly.
                if ((int)newVal!.Value == demo.CountOfIgnoredReadonly)
                    return;

                DemoControl2 dc = AppContext.WEControls.DemoControl;
                int ind = dc.Demos.IndexOf(demo);

                newVal = e.NewValue;
                // Re-reads the same event value and truncates it the same way as the comparison
                // above, so the command receives the value that was compared.
                int numIgnored = (int)newVal!.Value;

                // Submits the new ignore count for the demo at its list position.
                ApplicationHost.GetInstance().ExecuteCommand(
                    new ChangeDemoCountOfIgnored(ind, numIgnored), ActionKind.None, true, false);

            }
        }
        //***************************************************

    }
}
