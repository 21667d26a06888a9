/*
 * Shows the timeline state of a show that follows MIDI timecode, and plays no audio itself. Play,
 * Pause and Stop only change the shared status and notify bindings. IsAllowedPlaying and
 * TimecodeText find this show's MidiTimecodeSync by taking the show's position in the workspace
 * show list and using it as an index into the MTC show list. The timecode text pairs the
 * renderer's seek position with the incoming MTC time. Repeat and play-from-highlight are reported
 * as unsupported.
 */
using System;
using Avalonia;
using Avalonia.Controls;

namespace LSS.GUI.Timelines
{
    public class MTCPlayer : TimelinePlayer
    {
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

        public override bool Repeat
        {
            // Repeat is always false and assignments are ignored, in line with IsRepeatSupported.
            get => false;
            set { }
        }


        public bool MTCPlay
        {
            get { return mtcPlay; }
            set { mtcPlay = value; }
        }

        public override PluginBase Source
        {
            get
            {
                return show.Synchronization.FindByType(typeof(MtcSynchronizer));
            }
        }

        public override bool IsAllowedPlaying
        {
            get
            {
                // A stopped player is always allowed to play, whatever the MTC setup is.
                if (status == TimelinePlayer_Status.Stop)
                    return true;

                Workspace2 workspace = ApplicationHost.GetInstance().Context.Workspace;
                LSS.Data.WEShows wshows = workspace.WEShows;
                // The MTC show list is indexed in step with the workspace show list, so this
                // show's position picks its MidiTimecodeSync entry.
                int showIndex = wshows.IndexOf(show);
                MtcShowGroup wemtc = workspace.WEControls.MTC;
                MidiTimecodeSync wemtcShow = wemtc.MTCShows[showIndex];
                // While playing or paused, play stays allowed only if this show's MTC context is
                // the outgoing master.
                if (!wemtcShow.Context.IsMTCMasterOutgoing)
                    return false;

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
            // There is no paused state here; pausing stops the player, and Stop ignores the time
            // argument.
            Stop(0);
        }

        public override void Stop(long time)
        {
            // Returning early avoids raising property changes when nothing changes.
            if (status == TimelinePlayer_Status.Stop)
                return;

            isPlayingFromHighlightTime = false;
            status = TimelinePlayer_Status.Stop;
            RaiseAllPropertyChanged();
        }

        public override void UpdateControls(MainWindow.TimelineUC window)
        {

        }

        public override void UpdateControls(LSS.GUI.NewDesign.Timeline2.TimelineUC2 window)
        {

        }

        public override string TimecodeText
        {
            get
            {
                int showIndex = ApplicationHost.GetInstance().Context.Workspace.WEShows.IndexOf(show);
                MidiTimecodeSync lastMTCShow = ApplicationHost.GetInstance().Context.Workspace.WEControls.MTC.MTCShows[showIndex];
                LSS.Data.Controls.MTCTime mtcTime = lastMTCShow.Context.MTCIncomingTime;
                // A negative incoming time is shown as all zeros.
                if (mtcTime.TimeInt64 < 0)
                {
                    mtcTime = new Data.Controls.MTCTime(0, 0, 0, 0);
                }
                // Only the remainder below 1000 is shown, so a value of 1234 is shown as 234.
                int ms = mtcTime.Milisecond % 1000;

                LayerTransitionRenderer dpr = ApplicationHost.GetInstance().Context.RenderingContext.GetDefaultPlaybackRenderer();
                // The seek position is shown whenever IsAllowedPlaying is true, and that includes
                // the stopped state; otherwise the time shows as zero.
                long time = this.IsAllowedPlaying ? dpr.GetSeekPosition() : 0;
                string ownTime = FormatTime(time);

                // For example, this gives "00:01:05:250 (Incoming MTC time: 00:01:05:250)".
                return string.Format("{0} (Incoming MTC time: {1:00}:{2:00}:{3:00}:{4:000})",
                    ownTime, mtcTime.Hour, mtcTime.Minute, mtcTime.Second, ms);
            }
        }

    }
}
