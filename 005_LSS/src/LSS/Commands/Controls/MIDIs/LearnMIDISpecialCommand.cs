/*
 * Assigns a learned MIDI channel address to one special-command binding of the currently selected
 * MIDI device, then ends MIDI learning for that binding. Execute changes the binding and the
 * learning state. ExecuteCore refreshes the open controls window and the dock widgets of the
 * shell's active view. Copy and Clone carry the index and address, so the command can be
 * duplicated.
 */
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;

using LSS.GUI.NewDesign.Shell;

using FenbeRa;

namespace LSS.Commands.Controls.MIDIs
{
	public sealed class LearnMIDISpecialCommand : CommandBase2
	{
		#region DATA

		/// <summary>
		/// Address written into the binding; null after Clear, and Copy keeps a null source address
		/// as null.
		/// </summary>
		ChannelNumber address;
		/// <summary>
		/// Position in the selected device's SpecialCommands; -1 means none is set.
		/// </summary>
		int specialCmdIndex = -1;

		#endregion DATA

		#region CONSTRUCTORS

		public LearnMIDISpecialCommand()
		{
		}

		public LearnMIDISpecialCommand(int specialCmdIndex, ChannelNumber address)
		{
			this.specialCmdIndex = specialCmdIndex;
			this.address = address;
		}

		#endregion CONSTRUCTORS

		#region CommandBase2 METHODS

		public override string TypeName => nameof(LearnMIDISpecialCommand);
		public override ActionKind ActionType => ActionKind.Edit;

		public override void Clear()
		{
			specialCmdIndex = -1;
			address = null;
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			LearnMIDISpecialCommand myCommand = (LearnMIDISpecialCommand)x;
			specialCmdIndex = myCommand.specialCmdIndex;
			// A non-null address is taken through ChannelNumber.Copy rather than by assigning the
			// source's field.
			address = myCommand.address != null ? myCommand.address.Copy() : null;
		}

		public override CommandBase2 Clone()
		{
			LearnMIDISpecialCommand s = new LearnMIDISpecialCommand();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			// The device comes from an open controls window first, and from the new main window
			// only when no controls window is open. One of them must supply a selected device for
			// the indexing below.
			LSSWindow controlsWindow = data.FindOpenedWindowOfType(typeof(ControlsWindow));
			MidiDeviceMapping midiDevice = null;

			if (controlsWindow != null)
				midiDevice = controlsWindow.WindowContext.SelMIDIDevice;
			else if (data.NewMainWindow != null)
				midiDevice = data.NewMainWindow.WindowContext.SelMIDIDevice;

			ControlBinding specialCommand = midiDevice.SpecialCommands[specialCmdIndex];
			specialCommand.Address = address;

			var controlMachine = data.AppController.ControlMachine;
			MidiLearner midiHelper = controlMachine.GetModule(typeof(MidiLearner)) as MidiLearner;
			// With several commands learning, only this binding leaves the learning set, so 3
			// learning becomes 2. With one or none learning, all learning is cleared.
			if (midiHelper.LearningSpecialCommands.Count > 1)
				midiHelper.RemoveLearning(specialCommand);
			else
				midiHelper.ClearLearning();
		}

		public override void ExecuteCore(MainViewModel data)
		{
			LSSWindow controlsWindow = data.FindOpenedWindowOfType(typeof(ControlsWindow));
			if (controlsWindow != null)
				controlsWindow.UpdateControls();

			var mainWindow = data.NewMainWindow;
			if (mainWindow != null)
				(mainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
		}

		#endregion CommandBase2 METHODS
	}
}
