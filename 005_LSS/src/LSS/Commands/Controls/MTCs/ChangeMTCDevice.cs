/*
 * Changes the device name of one MTC show entry and refreshes the views in the same call. Unlike
 * the sibling MTC change commands, Execute both writes the show and updates the controls window
 * and the shell's dock widgets.
 */
using LSS.GUI;
using LSS.GUI.Controls;
using LSS.GUI.NewDesign.Shell;

using FenbeRa;

namespace LSS.Commands.Controls.MTCs
{
	public sealed partial class ChangeMTCDevice : CommandBase2
	{
		#region DATA

		/// <summary>
		/// Has no initializer, so a default-constructed command starts at 0 rather than -1 until
		/// Clear or Copy runs.
		/// </summary>
		int index;
		/// <summary>
		/// Null in a default-constructed command; Clear sets it to an empty string.
		/// </summary>
		string deviceName;

		#endregion DATA

		#region CommandBase2 METHODS

		public ChangeMTCDevice() { }

		public ChangeMTCDevice(int index, string deviceName)
		{
			this.index = index;
			this.deviceName = deviceName;
		}

		public override string TypeName => nameof(ChangeMTCDevice);
		public override ActionKind ActionType => ActionKind.Edit;

		public override void Clear()
		{
			index = -1;
			deviceName = "";
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			ChangeMTCDevice myCommand = (ChangeMTCDevice)x;
			index = myCommand.index;
			deviceName = myCommand.deviceName;
		}

		public override CommandBase2 Clone()
		{
			ChangeMTCDevice s = new ChangeMTCDevice();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var eventHandler = data.Workspace.WEControls;

			// The index must fall inside MTCShows.
			var show = eventHandler.MTC.MTCShows[index];
			show.DeviceName = deviceName;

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
