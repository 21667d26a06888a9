/*
 * Selects a MIDI device, or clears the selection with index -1, by writing its position into the
 * window contexts that track the selected device. MIDIIndex is the notifying view of the stored
 * index, with a one-based companion for display. The parameter methods expose it as parameter 0.
 * Execute pushes the same index to the last opened window, the new main window and the active
 * shell view, and refreshes the first two.
 */
using LSS.GUI;
using LSS.GUI.Controls;

using LSS.GUI.NewDesign.Shell;

using FenbeRa;
using ReactiveUI;

namespace LSS.Commands.Controls.MIDIs
{
	public sealed class SelectMIDIDevice : CommandBase2
	{
		#region DATA

		/// <summary>
		/// Zero-based position in MidiDevices; -1 stands for no selection.
		/// </summary>
		int midiIndex = -1;

		#endregion DATA

		#region CONSTRUCTORS

		public SelectMIDIDevice()
		{
		}

		public SelectMIDIDevice(int midiIndex)
		{
			this.midiIndex = midiIndex;
		}

		#endregion CONSTRUCTORS

		#region CommandBase2 METHODS

		public override string TypeName => nameof(SelectMIDIDevice);
		public override string DisplayName => "Select MIDI device";
		public override ActionKind ActionType => ActionKind.Select;

		#endregion CommandBase2 METHODS

		#region PROPERTIES

		public int MIDIIndex
		{
			get
			{
				return midiIndex;
			}

			set
			{
				// Equal values return early, so no change notifications are raised.
				if (midiIndex == value)
					return;

				midiIndex = value;

				this.RaisePropertyChanged(nameof(MIDIIndex));
				// MIDIIndexPlusOne derives from the same field, so it is notified too.
				this.RaisePropertyChanged(nameof(MIDIIndexPlusOne));
			}
		}

		public int MIDIIndexPlusOne
		{
			get
			{
				// One-based form: index 0 shows as 1, and -1 shows as 0.
				return midiIndex + 1;
			}
		}

		public override int GetParameterIndex(int index)
		{
			// Only parameter 0 exists; any other slot returns -1.
			if (index == 0)
				return MIDIIndex;
			return -1;
		}

		public override bool MatchesParameter(int index, int val)
		{
			if (index == 0)
			{
				// Assigns the incoming value through the setter instead of comparing it, and
				// reports a match for parameter 0.
				MIDIIndex = val;

				return true;
			}

			return false;
		}

		public override string GenerateDescription(MainViewModel data)
		{
			// -1 returns before indexing, so unselecting never reads MidiDevices.
			if (midiIndex == -1)
				return "Unselect MIDI";

			var midi = data.WEControls.MIDI;
			var device = midi.MidiDevices[midiIndex];
			return "Select MIDI for " + device.Name;
		}

		#endregion PROPERTIES

		#region CommandBase2 METHODS

		public override void Clear()
		{
			// Writes the field directly, bypassing the setter, so no change notifications fire.
			midiIndex = -1;
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			SelectMIDIDevice myCommand = (SelectMIDIDevice)x;

			midiIndex = myCommand.midiIndex;
		}

		public override CommandBase2 Clone()
		{
			SelectMIDIDevice s = new SelectMIDIDevice();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var midi = data.WEControls.MIDI;

			if (data.LastOpenedWindow != null)
			{
				data.LastOpenedWindow.WindowContext.SelMIDIDeviceIndex = midiIndex;
				data.LastOpenedWindow.UpdateControls();
			}

			var mainWindow = data.NewMainWindow;
			if (mainWindow != null)
			{
				mainWindow.WindowContext.SelMIDIDeviceIndex = midiIndex;
				(mainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
			}

			var shellView = data.NewShellWindow?.ActiveView;
			if (shellView != null)
				shellView.WindowContext.SelMIDIDeviceIndex = midiIndex;
		}

		#endregion CommandBase2 METHODS
	}
}
