/*
 * Selects an MTC show entry, or clears the selection with index -1, by writing its position into
 * each window context that tracks it. Execute updates the last opened window and refreshes its
 * controls. It then updates the new main window and refreshes the shell's dock widgets. Finally it
 * sets the active shell view's index.
 */
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;

using FenbeRa;

namespace LSS.Commands.Controls.MTCs
{
	public sealed class SelectMTC : CommandBase2
	{
		#region DATA

		/// <summary>
		/// Zero-based position in MTC.MTCShows; -1 means no selection.
		/// </summary>
		int mtcIndex = -1;

		#endregion DATA

		#region CONSTRUCTORS

		public SelectMTC()
		{
		}

		public SelectMTC(int mtcIndex)
		{
			this.mtcIndex = mtcIndex;
		}

		#endregion CONSTRUCTORS

		#region CommandBase2 METHODS

		public override string TypeName => nameof(SelectMTC);
		public override ActionKind ActionType => ActionKind.Select;

		public override string GenerateDescription(MainViewModel data)
		{
			// -1 returns before indexing, so unselecting never reads MTCShows.
			if (mtcIndex == -1)
				return "Unselect MTC";

			var show = data.WEControls.MTC;
			var mtc = show.MTCShows[mtcIndex];
			// Names the entry by its show's name, read at call time.
			return "Select MTC for " + mtc.Show.Name;
		}

		public override void Clear()
		{
			mtcIndex = -1;
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			SelectMTC myCommand = (SelectMTC)x;

			mtcIndex = myCommand.mtcIndex;
		}

		public override CommandBase2 Clone()
		{
			SelectMTC s = new SelectMTC();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var mtc = data.WEControls.MTC;

			if (data.LastOpenedWindow != null)
			{
				data.LastOpenedWindow.WindowContext.SelMTCShowIndex = mtcIndex;
				data.LastOpenedWindow.UpdateControls();
			}

			var mainWindow = data.NewMainWindow;
			if (mainWindow != null)
			{
				mainWindow.WindowContext.SelMTCShowIndex = mtcIndex;
				(mainWindow.OwnerWindow as ShellWindow)?.ActiveView?.RefreshAllDockWidgets();
			}

			var shellView = data.NewShellWindow?.ActiveView;
			if (shellView != null)
				shellView.WindowContext.SelMTCShowIndex = mtcIndex;
		}

		#endregion CommandBase2 METHODS
	}
}
