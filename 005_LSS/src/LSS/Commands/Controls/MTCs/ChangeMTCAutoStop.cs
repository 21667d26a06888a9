/*
 * Sets the automatic stop action and its delay for one MTC show entry. Execute writes both values
 * into the show at the stored position. ExecuteCore refreshes the open controls window and the
 * dock widgets of the shell's active view. Copy and Clone carry the index, action and delay.
 */
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Shell;

using FenbeRa;

namespace LSS.Commands.Controls.MTCs
{
	public sealed class ChangeMTCAutoStop : CommandBase2
	{
		#region DATA

		LSS.Data.Controls.MTCAutoStopAction autoStopAction;
		/// <summary>
		/// Position in MTC.MTCShows; -1 until set by the constructor or Copy.
		/// </summary>
		int index = -1;
		/// <summary>
		/// Stored as given and written to AutoStopDelay unchanged; -1 after Clear.
		/// </summary>
		long delay = -1;

		#endregion DATA

		#region CONSTRUCTORS

		public ChangeMTCAutoStop()
		{
		}

		public ChangeMTCAutoStop(int index, LSS.Data.Controls.MTCAutoStopAction autoStopAction, long delay)
		{
			this.index = index;
			this.autoStopAction = autoStopAction;
			this.delay = delay;
		}

		#endregion CONSTRUCTORS

		#region CommandBase2 METHODS

		public override string TypeName => nameof(ChangeMTCAutoStop);
		public override ActionKind ActionType => ActionKind.Edit;

		public override void Clear()
		{
			index = -1;
			// Clear resets to NoAction, while a default-constructed command holds the enum's
			// default value until Clear or Copy runs.
			autoStopAction = LSS.Data.Controls.MTCAutoStopAction.NoAction;
			delay = -1;
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			ChangeMTCAutoStop myCommand = (ChangeMTCAutoStop)x;
			index = myCommand.index;
			autoStopAction = myCommand.autoStopAction;
			delay = myCommand.delay;
		}

		public override CommandBase2 Clone()
		{
			ChangeMTCAutoStop s = new ChangeMTCAutoStop();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var eventHandler = data.Workspace.WEControls;

			MidiTimecodeSync show = eventHandler.MTC.MTCShows[index];
			// The action and delay are assigned together, so both come from the same command.
			show.AutoStopAction = autoStopAction;
			show.AutoStopDelay = delay;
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
