/*
 * Removes the MIDI device at a stored position in the workspace's MIDI device set, and describes
 * the action by that device's name.
 */
using LSS.GUI;
using LSS.GUI.Controls;

using FenbeRa;

namespace LSS.Commands.Controls.MIDIs
{
	public sealed class RemoveMIDIDevice : CommandBase2
	{
		#region DATA

		/// <summary>
		/// Position in MidiDevices. It is -1 after Clear, so Execute and GenerateDescription need a
		/// command built with a real index.
		/// </summary>
		int midiIndex = -1;

		#endregion DATA

		#region CONSTRUCTORS

		public RemoveMIDIDevice()
		{
		}

		public RemoveMIDIDevice(int midiIndex)
		{
			this.midiIndex = midiIndex;
		}

		#endregion CONSTRUCTORS

		#region CommandBase2 METHODS

		public override string TypeName => nameof(RemoveMIDIDevice);
		public override ActionKind ActionType => ActionKind.Edit;

		public override string GenerateDescription(MainViewModel data)
		{
			// Reads the name from the live list when called, so the text depends on whether it
			// runs before or after Execute.
			MidiDeviceSet midi = data.WEControls.MIDI;
			MidiDeviceMapping device = midi.MidiDevices[midiIndex];
			return "Remove MIDI " + device.Name;
		}

		public override void Clear()
		{
			midiIndex = -1;
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			// The cast throws InvalidCastException if x is another command type.
			RemoveMIDIDevice myCommand = (RemoveMIDIDevice)x;
			midiIndex = myCommand.midiIndex;
		}

		public override CommandBase2 Clone()
		{
			RemoveMIDIDevice s = new RemoveMIDIDevice();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var midiHandler = data.WEControls.MIDI;
			midiHandler.RemoveMidiDeviceAt(midiIndex);
		}
		#endregion CommandBase2 METHODS
	}
}
