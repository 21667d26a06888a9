/*
 * An Avalonia user control for one MIDI device that turns user actions on it into commands run
 * through the application controller. Each handler takes the global write lock before reading
 * workspace state or issuing a command. The device-selection and activation handlers return early
 * while a command is processing, so combo box or checkbox changes raised during a running command
 * do not start another. Selected notes and special commands are read from the last opened window's
 * context and turned into index lists for the select and remove commands. The note-adding dialog
 * is kept in a field while it is open and exposed as the dialog window.
 */
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia;
using Avalonia.Controls.Primitives;
using System.Collections.Generic;
using LSS.Data.Controls;
using LSS.Commands.Controls.MIDIs;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

using System;

namespace LSS.GUI.Controls;

public partial class MIDIDeviceUC : ChildWidget
{
    /// <summary>
    /// The open note-adding dialog, or null once its Closed event has fired.
    /// </summary>
    AddMIDINoteWindow addMidiNoteWindow;

	public MIDIDeviceUC()
	{
        InitializeComponent();
	}

	/// <summary>
	/// The setter delegate assigns the property inside the write lock, and the binding defaults to
	/// one-way.
	/// </summary>
	public static readonly DirectProperty<MIDIDeviceUC, MidiDevice2> MIDIDeviceProperty =
		AvaloniaProperty.RegisterDirect<MIDIDeviceUC, MidiDevice2>(
			nameof(MIDIDevice),
			o => o.MIDIDevice,
			(o, v) => { using( LockManager.Instance.WriteLock()) { o.MIDIDevice = v; } },
			defaultBindingMode: BindingMode.OneWay);
    MidiDevice2 midiDevice;
    public MidiDevice2 MIDIDevice
    {
        get => midiDevice;
        set
        {
			// Returns without raising a change when the same device reference is assigned again.
			if( midiDevice == value)
				return;

			SetAndRaise(MIDIDeviceProperty, ref midiDevice, value);
        }
    }

	/// <summary>
	/// Returns the note-adding dialog while it is open and null after it closes.
	/// </summary>
	public override DALDARELDialogWindow DialogWindow => addMidiNoteWindow;

    public override void UpdateControls()
    {
    }

    void deviceCombobox_OnSelected( object sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock() )
        {

            if (ApplicationController.GetInstance().CommandIsProcessing)
				return;

			if( deviceCombobox == null)
				return;

            string selDeviceName = deviceCombobox.SelectedItem as string;

            // A null selection or the device already shown needs no change, so no command is
            // issued.
            if( selDeviceName == null || selDeviceName == MIDIDevice.DeviceName)
                return;

            ApplicationController.GetInstance().ExecuteCommand(
                                            new ChangeMIDIDevice(selDeviceName),
											ActionKind.None, true, false);
        }
    }

	void helpButton_OnClick( object sender = default(object), RoutedEventArgs args = default(RoutedEventArgs))
	{
		using (LockManager.Instance.WriteLock() )
        {
			string url = @"docs/externalcontrols/midi/index.html";
			GUIUtils.OpenUrl(url, ParentWindow);
		}
	}
	void activateCheckbox_Checked( object sender = default(object), RoutedEventArgs e = default(RoutedEventArgs))
	{
        using (LockManager.Instance.WriteLock() )
        {
			if(ApplicationController.GetInstance().CommandIsProcessing) 
				return;

			var midiDevices = ApplicationController.GetInstance().Context.Workspace.WEControls.MIDI.MidiDevices;

			// The activate command identifies the device by its position in the workspace device
			// list; for example, the second device gives index 1.
			int midiIndex = midiDevices.IndexOf(midiDevice);

			// An already active device issues no command, so a check that matches the current
			// state does nothing.
			if( midiDevice.IsActive)
				return;
				
			ApplicationController.GetInstance().ExecuteCommand(
											new ActivateMIDIDevice(midiIndex, true), 
											ActionKind.None, true, false);
		}
	}

	void activateCheckbox_Unchecked( object sender = default(object), RoutedEventArgs e = default(RoutedEventArgs))
	{
        using (LockManager.Instance.WriteLock() )
        {
			if( ApplicationController.GetInstance().CommandIsProcessing)
				return;

			var midiDevices = ApplicationController.GetInstance().Context.Workspace.WEControls.MIDI.MidiDevices;

			int midiIndex = midiDevices.IndexOf(midiDevice);

			// Mirrors the checked handler: no command when the device is already inactive.
			if( ! midiDevice.IsActive)
				return;
				
			ApplicationController.GetInstance().ExecuteCommand(
											new ActivateMIDIDevice(midiIndex, false), 
											ActionKind.None, true, false);
		}
	}

	void addMidiNoteWindow_Closed( object sender = default(object), EventArgs e = default(EventArgs))
	{
        // Cleared so that DialogWindow stops returning a window that has closed.
        addMidiNoteWindow = null;
	}

	void addMidiNote_OnClick( object sender = default(object), RoutedEventArgs args = default(RoutedEventArgs))
	{
        using (LockManager.Instance.WriteLock() )
        {
			// A new dialog is built on each click for the current device.
			addMidiNoteWindow = new AddMIDINoteWindow( MIDIDevice);
			addMidiNoteWindow.Closed += addMidiNoteWindow_Closed;
			// ShowDialog returns a task that is not awaited here, so the lock is released once the
			// dialog has been shown.
			addMidiNoteWindow.ShowDialog( ParentWindow);
		}
	}
	void removeMidiNote_OnClick( object sender = default(object), RoutedEventArgs args = default(RoutedEventArgs))
	{
        using (LockManager.Instance.WriteLock() )
        {
			var winContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

			List<int> midiNoteIndexes = new List<int>();
			// Each selected note becomes its position in this device's Notes; for example,
			// selecting the first and third notes gives [0, 2].
			foreach( var note in winContext.SelectedMidiNotes)
			{
				var midiNoteIndex = midiDevice.Notes.IndexOf(note);
				midiNoteIndexes.Add(midiNoteIndex);
			}

			ApplicationController.GetInstance().ExecuteCommand(
					new CompositeCommand( 
							new SelectMIDINote( new List<int>()),		// to drop selection if some child is selected.
							new RemoveMIDINote( midiNoteIndexes),
							true,
							"Remove notes"),
					ActionKind.None, true, false);
		}
	}

	void selectAllMidiNotes_OnClick( object sender = default(object), RoutedEventArgs args = default(RoutedEventArgs))
	{
        using (LockManager.Instance.WriteLock() )
        {
			List<int> midiNoteIndexes = new List<int>();
			// Builds every index from 0 to Count - 1; for three notes this gives [0, 1, 2], and
			// for no notes an empty list, which selects nothing.
			for( int i = 0; i < midiDevice.Notes.Count; ++i)
				midiNoteIndexes.Add( i);

			ApplicationController.GetInstance().ExecuteCommand( 
						new SelectMIDINote(midiNoteIndexes),
						ActionKind.None, true, false);
		}
	}

	void learnMidiNote_OnClick( object sender = default(object), RoutedEventArgs args = default(RoutedEventArgs))
	{
        using (LockManager.Instance.WriteLock () )
        {
			var learningController = ApplicationController.GetInstance().ControlMachine.FindService(typeof(LearningMidiController)) 
											as LearningMidiController;

			// The button toggles: while learning it clears learning, otherwise it makes the
			// selected notes the learning targets.
			if( learningController.IsLearning)
                learningController.ClearLearning();
			else
			{

				var winContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
				learningController.SetLearningNoteTargets( winContext.SelectedMidiNotes);
			}

			// Refreshes the last opened window so it shows the new learning state.
			ApplicationController.GetInstance().Context.LastOpenedWindow.UpdateControls();
		}
	}

	void addSpecialCommand_OnClick( object sender = default(object), RoutedEventArgs args = default(RoutedEventArgs))
	{
        using (LockManager.Instance.WriteLock() )
        {
			var midiControl = ApplicationController.GetInstance().Context.WEControls;
			// Read before the add; if the new command is appended, this count is its index, so
			// with two existing commands the select command gets 2.
			int index = midiDevice.SpecialCommands.Count;
			ApplicationController.GetInstance().ExecuteCommand( 
					new CompositeCommand( 
							new AddMIDISpecialCommand( new MidiSpecialCommand( 
						new ChannelAddress( 1, 1),
						true,
						ControlCondition.Greatear,
						64,
						midiControl.MIDI.SupportedCommands[0].Clone())),
							new SelectMIDISpecialCommand( index),
							true,
							"Add special commands"),
					ActionKind.None, true, false);
		}
	}

	void removeSpecialCommand_OnClick( object sender = default(object), RoutedEventArgs args = default(RoutedEventArgs))
	{
        using (LockManager.Instance.WriteLock() )
        {
			var winContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;

			List<int> speciallCommandIndexes = new List<int>();
			int index;
			// Each selected special command becomes its position in this device's SpecialCommands,
			// as for notes.
			foreach( var specialCommand in winContext.SelectedMidiSpecialCommands)
			{
				index = midiDevice.SpecialCommands.IndexOf(specialCommand);
				speciallCommandIndexes.Add(index);
			}

			ApplicationController.GetInstance().ExecuteCommand(
				new CompositeCommand( 
							new SelectMIDISpecialCommand( new List<int>()),		// to drop selection if some child is selected.
							new RemoveMIDISpecialCommand( speciallCommandIndexes),
							true,
							"Remove special commands"),
				ActionKind.None, true, false);
		}
	}

    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);
        using (LockManager.Instance.WriteLock() )
        {
            var winContext = ApplicationController.GetInstance().Context.LastOpenedWindow.WindowContext;
            // Each clearing command is issued only when something is selected, so an empty
            // selection causes no command.
            if (winContext.SelectedMidiNotes.Count > 0)
                ApplicationController.GetInstance().ExecuteCommand(
                    new SelectMIDINote(new List<int>()), ActionKind.None, true, false);

            if (winContext.SelectedMidiSpecialCommands.Count > 0)
                ApplicationController.GetInstance().ExecuteCommand(
                    new SelectMIDISpecialCommand(new List<int>()), ActionKind.None, true, false);

            // Marking the event handled stops the press from bubbling to parent controls.
            e.Handled = true;
        }
    }
}
