/*
 * Selects special-command bindings of the currently selected MIDI device across the window
 * contexts. Indexes are resolved once against that device into ControlBinding objects. The
 * resulting list goes to the last opened window, the new main window and the active shell view.
 * The exclusive flag decides whether each context gets SelectOnly or Select, and only the first
 * two contexts are refreshed.
 */
using System.Collections.Generic;
using System.Linq;

using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.Shell;

using FenbeRa;

namespace LSS.Commands.Controls.MIDIs
{
	public sealed class SelectMIDISpecialCommand : CommandBase2
	{
		#region DATA

		/// <summary>
		/// Set by the constructors with a default of true; Clear and the default constructor leave
		/// it false.
		/// </summary>
		bool exclusive;
		/// <summary>
		/// Positions in the device's SpecialCommands, kept in the order given, since nothing is
		/// deleted here.
		/// </summary>
		List<int> specialCmdIndexes = new List<int>();

		#endregion DATA

		#region CONSTRUCTORS

		public SelectMIDISpecialCommand()
		{
		}

		/// <summary>
		/// Single-index form, equivalent to passing a one-element list.
		/// </summary>
		public SelectMIDISpecialCommand(int specialCmdIndex, bool exclusive = true)
		{
			this.exclusive = exclusive;
			this.specialCmdIndexes.Add(specialCmdIndex);
		}

		public SelectMIDISpecialCommand(List<int> specialCmdIndexes, bool exclusive = true)
		{
			this.exclusive = exclusive;
			foreach (var idx in specialCmdIndexes)
				this.specialCmdIndexes.Add(idx);
		}

		#endregion CONSTRUCTORS

		#region CommandBase2 METHODS

		public override string TypeName => nameof(SelectMIDISpecialCommand);
		public override ActionKind ActionType => ActionKind.Edit;

		public override void Clear()
		{
			exclusive = false;
			specialCmdIndexes.Clear();
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			// The cast throws InvalidCastException if x is another command type.
			SelectMIDISpecialCommand myCommand = (SelectMIDISpecialCommand)x;

			exclusive = myCommand.exclusive;
			foreach (int cmdIndex in myCommand.specialCmdIndexes)
				specialCmdIndexes.Add(cmdIndex);
		}

		public override CommandBase2 Clone()
		{
			SelectMIDISpecialCommand s = new SelectMIDISpecialCommand();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var specialCommands = new List<ControlBinding>();
			MidiDeviceMapping midiDevice = null;

			// The device comes from the last opened window first, then from the new main window.
			// With neither, the list below stays empty.
			if (data.LastOpenedWindow != null)
				midiDevice = data.LastOpenedWindow.WindowContext.SelMIDIDevice;
			else if (data.NewMainWindow != null)
				midiDevice = data.NewMainWindow.WindowContext.SelMIDIDevice;

			if (midiDevice != null)
			{
				// Example: indexes [2, 0] add SpecialCommands[2] and then SpecialCommands[0], so
				// the list keeps the stored order.
				foreach (int cmdIndex in specialCmdIndexes)
					specialCommands.Add(midiDevice.SpecialCommands[cmdIndex]);
			}

			if (data.LastOpenedWindow != null)
			{
				var windowContext = data.LastOpenedWindow.WindowContext;

				// True calls SelectOnly, otherwise Select, with the same list given to every
				// context.
				if (exclusive)
					windowContext.SelectOnly(specialCommands);
				else
					windowContext.Select(specialCommands);

				data.LastOpenedWindow.UpdateControls();
			}

			var mainWindow = data.NewMainWindow;
			if (mainWindow != null)
			{
				var windowContext = mainWindow.WindowContext;

				if (exclusive)
					windowContext.SelectOnly(specialCommands);
				else
					windowContext.Select(specialCommands);

				(mainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
			}

			var shellView = data.NewShellWindow?.ActiveView;
			if (shellView != null)
			{
				var windowContext = shellView.WindowContext;

				if (exclusive)
					windowContext.SelectOnly(specialCommands);
				else
					windowContext.Select(specialCommands);
			}
		}

		#endregion CommandBase2 METHODS
	}
}
