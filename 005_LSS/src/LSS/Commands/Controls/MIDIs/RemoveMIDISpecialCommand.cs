/*
 * Deletes several special-command bindings from the selected MIDI device, then refreshes the open
 * controls window and the dock widgets of the shell's active view. Indexes are sorted highest
 * first when the command is built, and that order survives Copy and Clone. So removing index 5
 * before index 2 never shifts the binding at 2.
 */
using System.Collections.Generic;
using System.Linq;

using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;

using LSS.GUI.NewDesign.Shell;

using FenbeRa;

namespace LSS.Commands.Controls.MIDIs
{
	public sealed class RemoveMIDISpecialCommand : CommandBase2
	{
		#region DATA

		/// <summary>
		/// Descending indexes into the device's SpecialCommands; for example, input [0, 5, 2] is
		/// held as [5, 2, 0].
		/// </summary>
		List<int> specialCmdIndexes = new List<int>();

		#endregion DATA

		#region CONSTRUCTORS

		public RemoveMIDISpecialCommand()
		{
		}

		public RemoveMIDISpecialCommand(List<int> specialCmdIndexes)
		{
			// We have to remove special commands starting from the end so the indexes remain valid for subsequent removals
			foreach (var idx in specialCmdIndexes.OrderByDescending(x => x).ToList())
				this.specialCmdIndexes.Add(idx);
		}

		#endregion CONSTRUCTORS

		#region CommandBase2 METHODS

		public override string TypeName => nameof(RemoveMIDISpecialCommand);
		public override ActionKind ActionType => ActionKind.Edit;

		public override void Clear()
		{
			specialCmdIndexes.Clear();
		}

		public override void Copy(CommandBase2 x)
		{
			// Clears first, so copying into a reused command does not append to its old indexes.
			this.Clear();

			RemoveMIDISpecialCommand myCommand = (RemoveMIDISpecialCommand)x;

			foreach (int cmdIndex in myCommand.specialCmdIndexes)
				specialCmdIndexes.Add(cmdIndex);
		}

		public override CommandBase2 Clone()
		{
			RemoveMIDISpecialCommand s = new RemoveMIDISpecialCommand();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var controlsWindow = data.FindOpenedWindowOfType(typeof(ControlsWindow));
			var eventHandler = data.Workspace.WEControls;

			MidiDeviceMapping midiDevice = null;

			// The device comes from an open controls window if there is one, otherwise from the
			// new main window's context. The removal loop needs one of these to supply a selected
			// device.
			if (controlsWindow != null)
				midiDevice = controlsWindow.WindowContext.SelMIDIDevice;
			else if (data.NewMainWindow != null)
				midiDevice = data.NewMainWindow.WindowContext.SelMIDIDevice;

			foreach (int cmdIndex in specialCmdIndexes)
				midiDevice.RemoveSpecialCommandAt(cmdIndex);

			// The refresh runs once after all removals, not once per index.
			if (controlsWindow != null)
				controlsWindow.UpdateControls();

			var mainWindow = data.NewMainWindow;
			if (mainWindow != null)
				(mainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
		}
		#endregion CommandBase2 METHODS
	}
}
