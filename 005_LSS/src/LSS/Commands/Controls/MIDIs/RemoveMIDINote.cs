/*
 * Deletes a set of notes from the selected MIDI device, then refreshes the controls window and the
 * shell's dock widgets. The constructor stores the indexes highest first, and Copy and Clone keep
 * that order. Execute removes the notes in that order, so each removal leaves the lower indexes
 * still pointing at their notes.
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
	public sealed class RemoveMIDINote : CommandBase2
	{
		#region DATA

		/// <summary>
		/// Indexes in descending order when built through the list constructor. It is empty for the
		/// default constructor, in which case Execute only refreshes the views.
		/// </summary>
		List<int> noteIndexes = new List<int>();

		#endregion DATA

		#region CONSTRUCTORS

		public RemoveMIDINote()
		{
		}

		/// <summary>
		/// Example: input [1, 4, 2] is stored as [4, 2, 1].
		/// </summary>
		public RemoveMIDINote(List<int> noteIndexes)
		{
			// We have to remove notes starting from the end so the indexes remain valid for subsequent removals
			foreach (var idx in noteIndexes.OrderByDescending(x => x).ToList())
				this.noteIndexes.Add(idx);
		}

		#endregion CONSTRUCTORS

		#region CommandBase2 METHODS

		public override string TypeName => nameof(RemoveMIDINote);
		public override ActionKind ActionType => ActionKind.Edit;

		public override void Clear()
		{
			noteIndexes.Clear();
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			RemoveMIDINote myCommand = (RemoveMIDINote)x;

			// Copies in stored order without re-sorting; a source built by the list constructor is
			// already descending.
			foreach (int noteIndex in myCommand.noteIndexes)
				noteIndexes.Add(noteIndex);
		}

		public override CommandBase2 Clone()
		{
			RemoveMIDINote s = new RemoveMIDINote();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var controlsWindow = data.FindOpenedWindowOfType(typeof(ControlsWindow));
			var eventHandler = data.Workspace.WEControls;

			MidiDeviceMapping midiDevice = null;

			// The device comes from an open controls window first, else from the new main window.
			// A selected device is needed before RemoveNoteAt.
			if (controlsWindow != null)
				midiDevice = controlsWindow.WindowContext.SelMIDIDevice;
			else if (data.NewMainWindow != null)
				midiDevice = data.NewMainWindow.WindowContext.SelMIDIDevice;

			foreach (int noteIndex in noteIndexes)
				midiDevice.RemoveNoteAt(noteIndex);

			if (controlsWindow != null)
				controlsWindow.UpdateControls();

			var mainWindow = data.NewMainWindow;
			if (mainWindow != null)
				(mainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
		}

		#endregion CommandBase2 METHODS
	}
}
