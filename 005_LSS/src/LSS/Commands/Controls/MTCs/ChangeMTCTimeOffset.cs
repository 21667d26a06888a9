/*
 * Sets the time offset of one MTC show entry. Execute writes the stored MTCTime into the show at
 * the stored position. ExecuteCore refreshes the open controls window and the dock widgets of the
 * shell's active view. Clear and the field initializer both use MTCTime.Notset, so fresh and
 * cleared commands match.
 */
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

using FenbeRa;

namespace LSS.Commands.Controls.MTCs
{
	public sealed class ChangeMTCTimeOffset : CommandBase2
	{
		#region DATA

		/// <summary>
		/// Position in MTC.MTCShows; -1 until set.
		/// </summary>
		int index = -1;
		LSS.Data.Controls.MTCTime timeOffset = LSS.Data.Controls.MTCTime.Notset;

		#endregion DATA

		#region CONSTRUCTORS

		public ChangeMTCTimeOffset()
		{
		}

		public ChangeMTCTimeOffset(int index, LSS.Data.Controls.MTCTime timeOffset)
		{
			this.index = index;
			this.timeOffset = timeOffset;
		}

		#endregion CONSTRUCTORS

		#region CommandBase2 METHODS

		public override string TypeName => nameof(ChangeMTCTimeOffset);
		public override ActionKind ActionType => ActionKind.Edit;

		public override void Clear()
		{
			index = -1;
			timeOffset = LSS.Data.Controls.MTCTime.Notset;
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			ChangeMTCTimeOffset myCommand = (ChangeMTCTimeOffset)x;
			index = myCommand.index;
			timeOffset = myCommand.timeOffset;
		}

		public override CommandBase2 Clone()
		{
			ChangeMTCTimeOffset s = new ChangeMTCTimeOffset();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var eventHandler = data.Workspace.WEControls;

			MidiTimecodeSync show = eventHandler.MTC.MTCShows[index];
			// The stored offset replaces the show's previous one; nothing here adds it to the old
			// value.
			show.TimeOffset = timeOffset;
		}

		/// <summary>
		/// Only refreshes views; the model is not touched here.
		/// </summary>
		public override void ExecuteCore(MainViewModel data)
		{
			var controlsWindow = data.FindOpenedWindowOfType(typeof(ControlsWindow));
			if (controlsWindow != null)
				controlsWindow.UpdateControls();

			var mainWindow = data.NewMainWindow;
			if (mainWindow != null)
				(mainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
		}
		#endregion CommandBase2 METHODS
	}
}
