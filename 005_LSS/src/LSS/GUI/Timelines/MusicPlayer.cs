/*
 * Plays a show's audio file along the timeline, plays short preview samples while scrubbing, and
 * draws the file's waveform behind the timeline. The audio path comes from the show's
 * AudioSynchronizer. Activate and UpdateControlsInternal reopen the players and reload the
 * waveform whenever that path differs from the last one loaded. There are two players: wavePlayer
 * handles timeline playback and previewWavePlayer handles samples. On Windows these are separate
 * objects; on macOS they are the same object, so locks are taken on wavePlayer before
 * previewWavePlayer. PlaySample starts a preview and arms a 3000 ms timer that ends it. On
 * Windows, a 100 ms one-shot timer also groups rapid sample requests together. Init creates the
 * players and timers that every other member uses, and Deinit disposes them.
 */
using System;
using System.Threading;
using SkiaSharp;
using Avalonia;
using Avalonia.Controls;
using ReactiveUI;

namespace LSS.GUI.Timelines
{
    public class MusicPlayer : TimelinePlayer
    {
        private bool repeat;
        private WaveDisplay waveDisplay;
        /// <summary>
        /// Holds the path last loaded into the players; it is compared with the source path to
        /// detect a change of file.
        /// </summary>
        private string updatedSoundFile;
        /// <summary>
        /// Holds the time from the latest PlaySample call; the start-preview timer callback replays
        /// from this time.
        /// </summary>
        private long playSampleFromTime;
        /// <summary>
        /// A 100 ms one-shot timer; on Windows, while it runs, new sample requests only update
        /// playSampleFromTime.
        /// </summary>
        private System.Timers.Timer startPreviewTimer;
        /// <summary>
        /// Fires every 3000 ms until OnStopPreview stops it, so each preview ends at its first
        /// tick.
        /// </summary>
        private System.Timers.Timer stopPreviewTimer;
        private IWavePlayer wavePlayer;
        /// <summary>
        /// On macOS this is the same object as wavePlayer.
        /// </summary>
        private IWavePlayer previewWavePlayer;

        public override PluginBase Source => show.Synchronization.FindByType(typeof(AudioSynchronizer));

        public override bool Repeat
        {
            get { return repeat; }
            set
            {
                if (repeat == value)
                    return;

                // The synchronizer's enabled state follows the repeat flag. RepeatReadonly is
                // raised too, because it mirrors Repeat.
                var source = this.Source;
                repeat = value;
                source.SetEnabled(repeat);
                this.RaisePropertyChanged("Repeat");
                this.RaisePropertyChanged("RepeatReadonly");
            }
        }

        public bool AllowPlay
        {
            get
            {
                // Play is allowed only when there is a source, its path is not empty, and the file
                // exists on disk.
                AudioSynchronizer source = (AudioSynchronizer)this.Source;
                if (source != null)
                {
                    if (source.GetFullAudioPath() != string.Empty)
                    {
                        return System.IO.File.Exists(source.GetFullAudioPath());
                    }
                }

                return false;
            }
        }

        public int PlaybackLatencyMs
        {
            get { return wavePlayer.LatencyMs; }
            // Latency is a constructor argument, so a change rebuilds both players. The new
            // players take their latency from the context's MusicPlaybackLatencyMs.
            set
            {
                if (wavePlayer.LatencyMs == value)
                    return;

                // The timers are stopped first so that no preview callback starts or stops a
                // player while it is being replaced.
                if (startPreviewTimer.Enabled)
                    startPreviewTimer.Stop();

                if (stopPreviewTimer.Enabled)
                    stopPreviewTimer.Stop();

                Deactivate();

                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    lock (wavePlayer)
                    {
                        wavePlayer.Dispose();
                        wavePlayer = null;
                    }
                    lock (previewWavePlayer)
                    {
                        previewWavePlayer.Dispose();
                        previewWavePlayer = null;
                    }
                }
                else
                {
                    lock (wavePlayer)
                    {
                        wavePlayer.Dispose();
                        wavePlayer = null;
                    }
                    // Outside Windows the preview reference is either shared with wavePlayer or
                    // unset, so it is cleared rather than disposed a second time.
                    previewWavePlayer = null;
                }

                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    wavePlayer = new WavePlayerWindows(ApplicationHost.GetInstance().Context.MusicPlaybackLatencyMs);
                    previewWavePlayer = new WavePlayerWindows(-1);
                }
                else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
                {
                    wavePlayer = new WavePlayerMacOS(ApplicationHost.GetInstance().Context.MusicPlaybackLatencyMs);
                    previewWavePlayer = wavePlayer;
                }

                Activate();
            }
        }

        public void Close()
        {

        }

        #region Events

        protected override void Init()
        {
            base.Init();

            repeat = false;
            waveDisplay = new WaveDisplay();

            // On Windows the preview player is created with -1 as its constructor argument. On
            // macOS one player serves both roles.
            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                wavePlayer = new WavePlayerWindows(ApplicationHost.GetInstance().Context.MusicPlaybackLatencyMs);
                previewWavePlayer = new WavePlayerWindows(-1);
            }
            else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.OSX))
            {
                wavePlayer = new WavePlayerMacOS(ApplicationHost.GetInstance().Context.MusicPlaybackLatencyMs);
                previewWavePlayer = wavePlayer;
            }

            // The start timer fires once per Start call; the stop timer repeats until it is
            // stopped.
            startPreviewTimer = new System.Timers.Timer(100) { AutoReset = false };
            startPreviewTimer.Elapsed += OnStartPreviewTimer_Elapsed;

            stopPreviewTimer = new System.Timers.Timer(3000) { AutoReset = true };
            stopPreviewTimer.Elapsed += OnStopPreviewTimer_Elapsed;
        }

        protected override void Deinit()
        {
            // The timers are stopped before disposal so that their callbacks do not reach disposed
            // players.
            if (startPreviewTimer.Enabled)
                startPreviewTimer.Stop();
            startPreviewTimer = null;
            if (stopPreviewTimer.Enabled)
                stopPreviewTimer.Stop();
            stopPreviewTimer = null;

            if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
            {
                lock (wavePlayer)
                {
                    wavePlayer.Dispose();
                    wavePlayer = null;
                }
                lock (previewWavePlayer)
                {
                    previewWavePlayer.Dispose();
                    previewWavePlayer = null;
                }
            }
            else
            {
                lock (wavePlayer)
                {
                    wavePlayer.Dispose();
                    wavePlayer = null;
                }
                previewWavePlayer = null;
            }

            repeat = false;
            waveDisplay = null;

            // The base is reset last; it sets status to Stop and clears show.
            base.Deinit();
        }

        public override void Activate()
        {
            AudioSynchronizer source = (AudioSynchronizer)this.Source;
            // The players are reopened only when the path has changed, so activating the same file
            // again keeps the open players and the waveform.
            if (updatedSoundFile != source.GetFullAudioPath())
            {
                updatedSoundFile = source.GetFullAudioPath();

                lock (wavePlayer)
                {
                    if (wavePlayer.IsOpened)
                    {
                        if (wavePlayer.IsOpened)
                            wavePlayer.Stop();
                        wavePlayer.Close();
                    }
                    // The waveform is loaded only when the file opens.
                    if (wavePlayer.Open(source.GetFullAudioPath()))
                    {
                        waveDisplay.Initialize(source.GetFullAudioPath());
                    }
                }

                // Only Windows has a separate preview player to reopen; on macOS the same object
                // was opened just above.
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    lock (previewWavePlayer)
                    {
                        if (previewWavePlayer.IsOpened)
                        {
                            if (previewWavePlayer.IsOpened)
                                previewWavePlayer.Stop();
                            previewWavePlayer.Close();
                        }
                        previewWavePlayer.Open(source.GetFullAudioPath());
                    }
                }
            }
        }

        public override void Deactivate()
        {
            // Both players are stopped but not closed, so a later Activate with the same file
            // needs no reopen.
            if (AllowPlay)
            {
                lock (wavePlayer)
                {
                    wavePlayer.Stop();
                }

                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    lock (previewWavePlayer)
                    {
                        previewWavePlayer.Stop();
                    }
                }
            }
        }

        public override void PlaySample(long time)
        {
            // Previews are skipped entirely when music preview is turned off in the context.
            if (!ApplicationHost.GetInstance().Context.IsEnabledMusicPreview)
                return;

            // Other sounds and the main playback are stopped so that only the preview is heard.
            ApplicationHost.GetInstance().Context.StopAllSounds();

            lock (wavePlayer)
            {
                if (wavePlayer.IsPlaying)
                    wavePlayer.Stop();
            }

            lock (previewWavePlayer)
            {
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    // On Windows, a preview started within the last 100 ms keeps playing. For
                    // example, with requests at 0, 30 and 60 ms, the first plays at once, the next
                    // two only update playSampleFromTime, and at 100 ms the timer replays from the
                    // 60 ms request's time.
                    if (!startPreviewTimer.Enabled && previewWavePlayer.IsPlaying)
                        previewWavePlayer.Stop();
                }
                else
                {
                    if (previewWavePlayer.IsPlaying)
                        previewWavePlayer.Stop();
                }
            }

            // At or past the source's GetVersion value, the same value used as the minimum visible
            // duration, the preview is stopped and nothing plays.
            if (Source.GetVersion() <= time)
            {
                OnStopPreview();
                return;
            }

            lock (previewWavePlayer)
            {
                if (AllowPlay)
                {
                    AudioSynchronizer source = (AudioSynchronizer)this.Source;
                    string file = source.GetFullAudioPath();

                    playSampleFromTime = time;

                    // The preview player is opened lazily. The next check is repeated because Open
                    // may fail.
                    if (!previewWavePlayer.IsOpened)
                    {
                        previewWavePlayer.Open(file);
                    }

                    if (previewWavePlayer.IsOpened)
                    {
                        if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                        {
                            if (!startPreviewTimer.Enabled)
                            {
                                startPreviewTimer.Start();
                                previewWavePlayer.PlayFrom(time);
                            }
                        }
                        else
                        {
                            previewWavePlayer.PlayFrom(time);
                        }
                    }
                }
            }

            // The stop timer is armed even when no preview was started, so OnStopPreview still
            // runs later.
            stopPreviewTimer.Start();
        }

        public override void OnTimeElapsed(long time)
        {

        }

        public override void OnReplay(MainWindow.TimelineUC window)
        {
            // Only an already opened main player is restarted, by calling Stop and then Play; no
            // file is opened here.
            ApplicationHost.GetInstance().Context.StopAllSounds();

            if (AllowPlay)
            {
                AudioSynchronizer source = (AudioSynchronizer)this.Source;
                string file = source.GetFullAudioPath();

                lock (wavePlayer)
                {
                    if (wavePlayer.IsOpened)
                    {
                        wavePlayer.Stop();
                        wavePlayer.Play();
                    }
                }
            }

            if (window != null)
                window.Redraw();
        }

        private void OnStartPreview()
        {
            // Stops other sounds and both players while keeping the lock order.
            ApplicationHost.GetInstance().Context.StopAllSounds();

            if (AllowPlay)
            {
                // because on MAC the wavePlayer, and previewWavePlayer are the same instance, so order of lock matter
                lock (wavePlayer)
                {
                    wavePlayer.Stop();
                }

                lock (previewWavePlayer)
                {
                    previewWavePlayer.Stop();
                }
            }
        }

        private void OnStopPreview()
        {
            if (AllowPlay)
            {
                lock (previewWavePlayer)
                {
                    previewWavePlayer.Stop();
                }
            }

            // Stopping the start timer keeps a pending callback from replaying a preview that has
            // just ended.
            if (startPreviewTimer.Enabled)
                startPreviewTimer.Stop();
            if (stopPreviewTimer.Enabled)
                stopPreviewTimer.Stop();
        }

        private void OnStartPreviewTimer_Elapsed(Object source, System.Timers.ElapsedEventArgs e)
        {
            // The timer fires on a thread-pool thread. The work is posted to the UI dispatcher
            // under its write lock, and there it replays from the latest requested time.
            UiDispatcher.PostWithWriteLock(delegate (object state)
            {
                lock (previewWavePlayer)
                {
                    if (AllowPlay)
                    {
                        AudioSynchronizer source = (AudioSynchronizer)this.Source;
                        string file = source.GetFullAudioPath();

                        if (!previewWavePlayer.IsOpened)
                        {
                            previewWavePlayer.Open(file);
                        }

                        if (previewWavePlayer.IsOpened)
                        {
                            previewWavePlayer.PlayFrom(playSampleFromTime);
                        }
                    }
                }
            }, null);
        }

        private void OnStopPreviewTimer_Elapsed(Object source, System.Timers.ElapsedEventArgs e)
        {
            // The stop is also posted to the UI dispatcher, so it runs in the same context as
            // other player changes.
            UiDispatcher.PostWithWriteLock(
                delegate (object state)
                {
                    OnStopPreview();
                }, null);
        }

        #endregion

        #region TimelinePlayer

        public override void Play(long time, bool playFromHighlight)
        {
            ApplicationHost.GetInstance().Context.StopAllSounds();

            // The status changes even when no playable file exists, so the UI shows Play without
            // any audio.
            status = TimelinePlayer_Status.Play;
            isPlayingFromHighlightTime = playFromHighlight;

            // A pending preview stop is cancelled, and the preview is silenced before main
            // playback starts.
            if (stopPreviewTimer.Enabled)
                stopPreviewTimer.Stop();

            if (AllowPlay)
            {
                lock (previewWavePlayer)
                {
                    if (previewWavePlayer.IsOpened)
                    {
                        previewWavePlayer.Stop();
                    }
                }
            }

            if (AllowPlay)
            {
                AudioSynchronizer source = (AudioSynchronizer)this.Source;
                string file = source.GetFullAudioPath();

                lock (wavePlayer)
                {
                    // An unopened player is opened; an open one is stopped so that PlayFrom starts
                    // again from the given time. Opening may fail, so IsOpened is checked again.
                    if (!wavePlayer.IsOpened)
                    {
                        wavePlayer.Open(file);
                    }
                    else if (wavePlayer.IsOpened)
                    {
                        wavePlayer.Stop();
                    }

                    if (wavePlayer.IsOpened)
                    {
                        wavePlayer.PlayFrom(time);
                    }
                }
            }

            RaiseAllPropertyChanged();
        }

        public override void Pause()
        {
            // Pausing twice does nothing. A pause stops only the main player; the preview is left
            // alone.
            if (status == TimelinePlayer_Status.Pause)
                return;

            isPlayingFromHighlightTime = false;
            status = TimelinePlayer_Status.Pause;

            if (AllowPlay)
            {
                lock (wavePlayer)
                {
                    if (wavePlayer.IsOpened)
                    {
                        wavePlayer.Stop();
                    }
                }
            }

            RaiseAllPropertyChanged();
        }

        public override void Stop(long time)
        {
            // Unlike Pause, Stop silences the preview player as well.
            if (status == TimelinePlayer_Status.Stop)
                return;

            isPlayingFromHighlightTime = false;
            status = TimelinePlayer_Status.Stop;

            if (AllowPlay)
            {
                lock (wavePlayer)
                {
                    if (wavePlayer.IsOpened)
                    {
                        wavePlayer.Stop();
                    }
                }

                lock (previewWavePlayer)
                {
                    if (previewWavePlayer.IsOpened)
                    {
                        previewWavePlayer.Stop();
                    }
                }
            }

            RaiseAllPropertyChanged();
        }

        public override void UpdateControls(MainWindow.TimelineUC window)
        {
            UpdateControlsInternal(window);
        }

        public override void UpdateControls(LSS.GUI.NewDesign.Timeline2.TimelineUC2 window)
        {

        }

        #endregion

        private void UpdateControlsInternal( MainWindow.TimelineUC window )
        {
            AudioSynchronizer source = (AudioSynchronizer)this.Source;
            // This reloads like Activate, but a failed open also closes the waveform so the old
            // file's waveform is no longer drawn.
            if (updatedSoundFile != source.GetFullAudioPath())
            {
                updatedSoundFile = source.GetFullAudioPath();

                lock (wavePlayer)
                {
                    if (wavePlayer.IsOpened)
                    {
                        wavePlayer.Stop();
                        wavePlayer.Close();
                    }
                    if (wavePlayer.Open(source.GetFullAudioPath()))
                        waveDisplay.Initialize(source.GetFullAudioPath());
                    else
                        waveDisplay.Close();
                }

                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    lock (previewWavePlayer)
                    {
                        if (previewWavePlayer.IsOpened)
                        {
                            if (previewWavePlayer.IsOpened)
                                previewWavePlayer.Stop();
                            previewWavePlayer.Close();
                        }
                        previewWavePlayer.Open(source.GetFullAudioPath());
                    }
                }
            }

            if (window != null)
            {
                // The visible duration only ever grows, to at least the source's GetVersion value,
                // and the scrollbar is refreshed when it does.
                if (window.VisibleDuration < source.GetVersion())
                {
                    window.VisibleDuration = source.GetVersion();
                    window.UpdateHScrollbar();
                }
            }

            // Status follows the playback renderer: held means Play, and a release while playing
            // means Stop with the main player stopped. These status changes raise no property
            // notifications.
            if (ApplicationHost.GetInstance().Context.RenderingContext.GetDefaultPlaybackRenderer().IsHeld())
            {
                status = TimelinePlayer_Status.Play;
            }
            else if (status == TimelinePlayer_Status.Play)
            {
                status = TimelinePlayer_Status.Stop;
                if (AllowPlay)
                {
                    lock (wavePlayer)
                    {
                        if (wavePlayer.IsOpened)
                        {
                            wavePlayer.Stop();
                        }
                    }
                }
            }

            if (ApplicationHost.GetInstance().Context.RenderingContext.GetDefaultPlaybackRenderer().IsHeld())
            {
                status = TimelinePlayer_Status.Play;
            }
            else if (status == TimelinePlayer_Status.Play)
            {
                status = TimelinePlayer_Status.Stop;
            }

        }

        public override void DrawBackground(SKCanvas canvas, int x, int y, int width, int height, long visibleTime)
        {
            if (waveDisplay == null)
                return;

            Timeline timeline = show.Timeline;
            // The drawn span starts at the timeline start plus visibleTime and covers width times
            // Delta. For example, a width of 800 and a Delta of 10 cover 8000. The long casts keep
            // large products, such as 2000 × 2000000, from overflowing int.
            long time = timeline.GetTimeRangeOrig().StartInt + visibleTime;
            long duration = (long)width * (long)timeline.GetTimeRangeOrig().Delta;
            waveDisplay.DrawWaveBackground(canvas, time, duration, x, y, width, height);
        }

        public override void DrawForeground(SKCanvas canvas, int x, int y, int width, int height, long visibleTime)
        {
            if (waveDisplay == null)
                return;

            Timeline timeline = show.Timeline;
            // Same span calculation as DrawBackground, used to draw the waveform foreground.
            long time = timeline.GetTimeRangeOrig().StartInt + visibleTime;
            long duration = (long)width * (long)timeline.GetTimeRangeOrig().Delta;
            waveDisplay.DrawWaveForeground(canvas, time, duration, x, y, width, height);
        }
    }
}
