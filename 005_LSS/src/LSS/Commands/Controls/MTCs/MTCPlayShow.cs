/*
 * Starts MTC-driven playback of the current show from a stored start time. Execute returns early
 * when no show is selected. Otherwise it clears the scene selection, switches the player into MTC
 * mode and starts the show at StartTime. ExecuteCore, under the same guard, redraws the main
 * window's timeline control and updates its buttons and player controls.
 */
using LSS.GUI.MainWindow;

using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.MTCs
{
	public sealed partial class MTCPlayShow : CommandBase2
	{
		long startTime;

		public MTCPlayShow(long startTime)
		{
			this.startTime = startTime;
		}

		public override string TypeName => nameof(MTCPlayShow);
		public override ActionKind ActionType => ActionKind.Control;

		public long StartTime
		{
			get
			{
				return startTime;
			}
			set
			{
				// Equal values return early; no notification is raised in either case.
				if (startTime == value)
					return;

				startTime = value;
			}
		}

		public override string GenerateDescription(MainViewModel data)
		{
			return "MTC Play show";
		}

		public override void Clear()
		{
			// Clear puts the start time back to 0.
			startTime = 0;
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();

			MTCPlayShow myCommand = (MTCPlayShow)x;
			startTime = myCommand.startTime;
		}

		public override CommandBase2 Clone()
		{
			MTCPlayShow s = new MTCPlayShow();
			s.Copy(this);
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var selectedShow = data.SelectedShow;
			if (selectedShow == null)
				return;

			data.RenderingContext.GetShow().GetTimeline();
			// The scene selection is cleared before playback, with false passed as the second
			// argument.
			ApplicationHost.GetInstance().Context.SelectScene(null, false);

			var player = data.Player as LSS.GUI.Timelines.MTCPlayer;
			// The player is flagged for MTC before the show starts playing.
			player.MTCPlay = true;

			data.RenderingContext.GetShow().MTCPlayShow(StartTime, false);
		}

		public override void ExecuteCore(MainViewModel data)
		{
			var selectedShow = data.SelectedShow;
			if (selectedShow == null)
				return;

			var timeline = data.RenderingContext.GetShow().GetTimeline();
			// The main window may have no control for this timeline, so the result is
			// null-checked.
			var tlUC = data.GetMainWindowTimeline(timeline);
			if (tlUC != null)
			{
				tlUC.Redraw();
				tlUC.UpdateButtons();
				tlUC.UpdatePlayerControls();
			}
		}

	}
}
