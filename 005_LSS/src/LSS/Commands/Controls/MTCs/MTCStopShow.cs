/*
 * Stops MTC-driven playback of the current show and returns to a stored time. When a show is
 * selected, Execute stops MTC playback and restores the timeline read between its two stop calls.
 * It then seeks to startTime and turns off the player's MTC flag. ExecuteCore redraws the timeline
 * control and copies the show's current time into the preview time of both main windows.
 */
using LSS.GUI.MainWindow;

using LSS.GUI.NewDesign.MainWindow;

namespace LSS.Commands.Controls.MTCs
{
	public sealed partial class MTCStopShow : CommandBase2
	{
		long startTime;

		public MTCStopShow(long startTime)
		{
			this.startTime = startTime;
		}

		public override string TypeName => nameof(MTCStopShow);
		public override ActionKind ActionType => ActionKind.Control;

		public override string GenerateDescription(MainViewModel data)
		{
			return "MTC Stop show";
		}

		/// <summary>
		/// Any two MTCStopShow commands compare equal, whatever their startTime.
		/// </summary>
		public override bool CompareProperty(CommandBase2 other)
		{
			return GetType() == other.GetType();
		}

		public override void Clear()
		{
			startTime = 0;
		}

		public override void Copy(CommandBase2 x)
		{
			this.Clear();
		}

		public override CommandBase2 Clone()
		{
			MTCStopShow s = new MTCStopShow();
			return s;
		}

		public override void Execute(MainViewModel data)
		{
			var selectedShow = data.SelectedShow;
			if (selectedShow == null)
				return;

			data.RenderingContext.GetShow().MTCStopShow();

			var timeline = data.RenderingContext.GetShow().GetTimeline();

			data.RenderingContext.GetShow().MTCStopShow();

			// The timeline captured above is set back before Seek, so the seek uses it.
			data.RenderingContext.GetShow().SetTimeline(timeline);
			data.RenderingContext.GetShow().Seek(startTime);

			var player = data.Player as LSS.GUI.Timelines.MTCPlayer;
			// Clearing the flag reverses what MTCPlayShow set before playback.
			player.MTCPlay = false;
		}

		public override void ExecuteCore(MainViewModel data)
		{
			var timeline = data.RenderingContext.GetShow().GetTimeline();
			var tlUC = data.GetMainWindowTimeline(timeline);
			if (tlUC != null)
			{
				tlUC.Redraw();
				tlUC.UpdateButtons();
				tlUC.UpdatePlayerControls();
			}

			var timelineWindow = data.MainWindow;
			// Both the old and the new main window get their preview time from the show's current
			// time, read separately for each.
			if (timelineWindow != null)
				timelineWindow.MainWindowModel.PreviewTime = data.RenderingContext.GetShow().GetCurrentTime();

			var mainWindow = data.NewMainWindow;
			if (mainWindow != null)
				mainWindow.MainWindowModel.PreviewTime = data.RenderingContext.GetShow().GetCurrentTime();
		}
	}
}
