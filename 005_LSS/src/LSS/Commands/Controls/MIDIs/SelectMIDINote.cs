/*
 * Selects one or more notes of the currently selected MIDI device in every window context that
 * holds a selection. Execute turns the stored indexes into note objects once. It then hands that
 * same list to the last opened window, the new main window and the active shell view. The
 * exclusive flag decides whether each context gets SelectOnly or Select.
 */
using System.Collections.Generic;
using System.Linq;

using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.Shell;

using FenbeRa;

namespace LSS.Commands.Controls.MIDIs
{
	public sealed class SelectMIDINote : CommandBase2
	{
		#region DATA

		/// <summary>
		/// True picks SelectOnly and false picks Select. Both constructors default it to true,
		/// while the default constructor and Clear leave it false.
		/// </summary>
		bool exclusive;
		/// <summary>
		/// Positions in the device's Notes, kept in the order given.
		/// </summary>
		List<int> noteIndexes = new List<int>();

		#endregion DATA

		#region CONSTRUCTORS

		public SelectMIDINote()
		{
		}

		public SelectMIDINote(int noteIndex, bool exclusive = true)
		{
			this.exclusive = exclusive;
			this.noteIndexes.Add(noteIndex);
		}

		public SelectMIDINote(List<int> noteIndexes, bool exclusive = true)
		{
			this.exclusive = exclusive;
			foreach (var noteIndex in noteIndexes)
				this.noteIndexes.Add(noteIndex);
		}

		#endregion CONSTRUCTORS

		#region CommandBase2 METHODS

		public override string TypeName => nameof(SelectMIDINote);
		public override ActionKind ActionType => ActionKind.Edit;

		public override void Clear()
		{
			exclusive = false;
			noteIndexes.Clear();
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			SelectMIDINote myCommand = (SelectMIDINote)x;

			exclusive = myCommand.exclusive;
			foreach (int noteIndex in myCommand.noteIndexes)
				noteIndexes.Add(noteIndex);
		}

		public override CommandBase2 Clone()
		{
			SelectMIDINote s = new SelectMIDINote();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var notes = new List<MidiControlItem>();
			MidiDeviceMapping midiDevice = null;

			// Unlike the remove commands, the device comes from the last opened window first, then
			// from the new main window.
			if (data.LastOpenedWindow != null)
				midiDevice = data.LastOpenedWindow.WindowContext.SelMIDIDevice;
			else if (data.NewMainWindow != null)
				midiDevice = data.NewMainWindow.WindowContext.SelMIDIDevice;

			// Without a device the list stays empty, and that empty list is still passed to each
			// context below.
			if (midiDevice != null)
			{
				foreach (int noteIndex in noteIndexes)
					notes.Add(midiDevice.Notes[noteIndex]);
			}

			if (data.LastOpenedWindow != null)
			{
				var windowContext = data.LastOpenedWindow.WindowContext;

				if (exclusive)
					windowContext.SelectOnly(notes);
				else
					windowContext.Select(notes);

				// Only the last opened window gets UpdateControls. The new main window refreshes
				// its dock widgets, and the shell view gets no refresh call here.
				data.LastOpenedWindow.UpdateControls();
			}

			var mainWindow = data.NewMainWindow;
			if (mainWindow != null)
			{
				var windowContext = mainWindow.WindowContext;

				if (exclusive)
					windowContext.SelectOnly(notes);
				else
					windowContext.Select(notes);

				(mainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
			}

			var shellView = data.NewShellWindow?.ActiveView;
			if (shellView != null)
			{
				var windowContext = shellView.WindowContext;

				if (exclusive)
					windowContext.SelectOnly(notes);
				else
					windowContext.Select(notes);
			}
		}

		#endregion CommandBase2 METHODS
	}
}
