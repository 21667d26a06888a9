/*
 * Implements a timeline player driven by incoming MIDI timecode. It plays no audio itself; it only
 * keeps a Play/Stop status and builds a timecode text. Play sets the status and raises change
 * notifications. Pause is routed to Stop, so the code here never sets a paused status. Whether
 * playing is allowed, and which incoming time is shown, come from the MTC show settings at the
 * same index as this player's show in the workspace show list.
 */
using System;

using LSS.Data.Controls;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Timeline2;


namespace LSS.GUI.Timelines
{
    public class MTCPlayer : TimelinePlayer
    {
        /// <summary>
        /// Backing field for MTCPlay; nothing else in this class reads or writes it.
        /// </summary>
        private bool mtcPlay;

        public override bool IsPlayFromHighlightSupported => false;
        public override bool IsRepeatSupported => false;

        protected override void Init()
        {
            base.Init();
        }
        protected override void Deinit()
        {
            base.Deinit();
        }

        /// <summary>
        /// Always reads false and ignores writes, in line with IsRepeatSupported returning false.
        /// </summary>
        public override bool Repeat
        {
            get => false;
            set { }
        }

        public bool MTCPlay
        {
            get => mtcPlay;
            set => mtcPlay = value;
        }

        public override ActiveSynchronizer Source => show.Synchronization.CreateOrGetItem(typeof(MidiTimecodeSynchronizer));

        public override bool IsAllowedPlaying
        {
            get
            {
                // A stopped player is always allowed. Only while playing or paused does the MTC
                // setting for this show decide.
                if (status == TimelinePlayer_Status.Stop) return true;

                Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;

                int idx = workspace.WEShows.IndexOf(show);
                // The MTC show list is indexed by the show's position in WEShows, so both lists
                // are expected to line up one to one.
                MtcShowSettings controller = workspace.WEControls.MTC.MTCShows[idx];

                if (!controller.Context.IsEnabled) return false;

                return true;
            }
        }

        public override void Play(long time, bool playFromHighlight)
        {
            status = TimelinePlayer_Status.Play;
            isPlayingFromHighlightTime = playFromHighlight;

            RaiseAllPropertyChanged();
        }
        public override void Pause()
        {
            // Pausing stops the player completely, so the status goes to Stop rather than Pause.
            Stop(0);
        }
        public override void Stop(long time)
        {
            // Repeated stops do nothing, so property notifications are raised only on a real
            // transition.
            if (status == TimelinePlayer_Status.Stop) return;

            isPlayingFromHighlightTime = false;
            status = TimelinePlayer_Status.Stop;
            RaiseAllPropertyChanged();
        }

        public override void UpdateControls(TimelineUC window)
        {
        }
        public override void UpdateControls(TimelineUC2 window)
        {
        }
        public override string TimecodeText
        {
            get
            {
                int idx = ApplicationController.GetInstance().Context.Workspace.WEShows.IndexOf(show);
                MtcShowSettings controller = ApplicationController.GetInstance().Context.Workspace.WEControls.MTC.MTCShows[idx];

                MTCTime time = controller.Context.HoldingTime;
                // A negative incoming time is displayed as zero.
                if (time.TimeInt64 < 0) time = new MTCTime(0, 0, 0, 0);

                int miliseconds = time.Milisecond % 1000; 

                ApplicationController mainApp = ApplicationController.GetInstance();
                FrameQueue render = mainApp.Context.RenderingContext.GetFrameQueue();

                // The rendered position is shown only while playing is allowed; otherwise time 0
                // is formatted, giving "00:00:00:000".
                long currentTime = (IsAllowedPlaying) ? render.GetCurrentTime() : 0;

                string timeStr = FormatTime(currentTime);

                // Example: rendered time 3723004 ms and incoming time 1:02:03 with 4 ms give
                // "01:02:03:004 (Incoming MTC time: 01:02:03:004)".
                return string.Format("{0} (Incoming MTC time: {1:00}:{2:00}:{3:00}:{4:000})", timeStr, time.Hour, time.Minute, time.Second, miliseconds);
            }
        }
    }
}
