/*
 * Lets the user add, remove and select MIDI devices by issuing commands through the application
 * controller rather than changing the device list directly. Each handler takes the write lock and
 * returns early while another command is processing. Add and remove are composite commands that
 * pair the list change with a selection change.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using FenbeRa.SystemUtils;
using LSS.Commands.Controls.MIDIs;


namespace LSS.GUI.Controls;

public partial class MIDIUC : ChildWidget
#pragma warning restore CS8618
{
    public MIDIUC()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Forwards to the dialog window of the midiUC element.
    /// </summary>
    public override LSSDialogWindow DialogWindow
    {
        get
        {
            return midiUC.DialogWindow;
        }
    }

    #region UC Interface

    public override void UpdateControls()
    {
    }

    #endregion

    private void addMidi_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;

            var midiDevices = ApplicationController.GetInstance().Context.WEControls.MIDI.MidiDevices;

            // Count is read before the device is added, so it is the index of the appended device:
            // with 3 devices, the new one is selected at index 3.
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                new AddMIDIDevice(),
                new SelectMIDIDevice(midiDevices.Count),
                true,
                "Add MIDI"
            ), ActionKind.None, true, false);
        }

    }

    private void removeMidi_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;

            var midi = WindowContext.SelMIDIDevice;

            if (midi == null)
                return;

            var menv = ApplicationController.GetInstance().Context.WEControls;
            var index = menv.MIDI.MidiDevices.IndexOf(midi);

            // Removing index 2 selects 1; removing index 0 of 3 selects index 0, which becomes the
            // former second device once removal runs; removing the only device selects -1.
            var newIndex = -1;
            if (0 < index)
                newIndex = index - 1;
            else if (1 < menv.MIDI.MidiDevices.Count)
                newIndex = index;

            ApplicationController.GetInstance().ExecuteCommand(
                new CompositeCommand(new SelectMIDIDevice(newIndex),
                    new RemoveMIDIDevice(index),
                    true,
                    "Remove MIDI"),
                ActionKind.None, true, false);
        }
    }

    private void midiControlsListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (ApplicationController.GetInstance().CommandIsProcessing)
                return;

            // Ignores events that clear the selection or add several items at once.
            if (e.AddedItems.Count != 1)
                return;

            var mdc = (MidiDevice2) e.AddedItems[0]!;

            // Skips re-selecting the current device so no redundant command is issued.
            if (WindowContext.SelMIDIDevice == mdc)
                return;

            var menv = ApplicationController.GetInstance().Context.WEControls;
            var ctrList = menv.MIDI.MidiDevices;
            var index = ctrList.IndexOf(mdc);

            ApplicationController.GetInstance().ExecuteCommand(
                new SelectMIDIDevice(index),
                ActionKind.None,
                true,
                false
            );
        }
    }
}
