/*
 * Plays a show's sound file on the timeline and draws its waveform behind and in front of the
 * tracks. On Windows it uses two separate players: a main player with the configured latency and a
 * preview player built with -1. On macOS one player serves both roles. The file is reopened
 * whenever the synchronizer's sound filename differs from the last one seen. Short scrub previews
 * are started by PlaySample and ended by two timers whose callbacks are posted to the UI
 * dispatcher. Each player object is also used as its own lock, so opening, stopping and disposing
 * a player never overlap.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Timeline2;
using NAudio.Wave;
using SkiaSharp;
using ElapsedEventArgs = System.Timers.ElapsedEventArgs;

namespace LSS.GUI.Timelines
{
    public class MusicPlayer : TimelinePlayer
    {
        private bool repeat;
        /// <summary>
        /// Holds the waveform of the current sound file; set to null in Deinit, after which both
        /// draw methods return early.
        /// </summary>
        private WaveDisplay? waveDisplay;
        /// <summary>
        /// Last filename opened into the players. Activate and UpdateControlsInternal compare it
        /// with the synchronizer's filename to decide whether to reopen.
        /// </summary>
        private string? updatedSoundFile;
        /// <summary>
        /// Most recent time requested by PlaySample; the start-preview timer replays from here.
        /// </summary>
        private long playSampleFromTime;
        /// <summary>
        /// One-shot 100 ms timer. While it runs on Windows, further PlaySample calls only record
        /// the new time instead of restarting playback.
        /// </summary>
        private System.Timers.Timer startPreviewTimer;
        /// <summary>
        /// Auto-reset 3000 ms timer whose callback stops the preview and both timers.
        /// </summary>
        private System.Timers.Timer stopPreviewTimer;
        private IWavePlayer wavePlayer;
        private IWavePlayer previewWavePlayer;

        public override ActiveSynchronizer Source => show.Synchronization.CreateOrGetItem(typeof(MusicSynchronizer));

        /// <summary>
        /// Source is fetched before the field changes, then the new value is pushed to the
        /// synchronizer. RepeatReadonly is notified too because it mirrors Repeat.
        /// </summary>
        public override bool Repeat
        {
            get => repeat;
            set
            {
                if (repeat == value) return;
                ActiveSynchronizer item = Source;
                repeat = value;
                item.SetRepeat(repeat);

                this.RaisePropertyChanged("Repeat");
                this.RaisePropertyChanged("RepeatReadonly");
            }
        }
        public bool AllowPlay
        {
            get
            {
                // True only when the synchronizer names a file and that file exists on disk.
                MusicSynchronizer item = (MusicSynchronizer)Source;
                if (item == null) return false;

                return (item.GetSoundFilename() != "") ? File.Exists((item.GetSoundFilename())) : false;
            }
        }

        public int PlaybackLatencyMs
        {
            get => wavePlayer.LatencyMs;
            // Changing the latency tears down and rebuilds the players. Timers and playback are
            // stopped first so no preview callback touches a disposed player.
            set
            {
                if (wavePlayer.LatencyMs == value) return;

                if (startPreviewTimer.Enabled) startPreviewTimer.Stop();
                if (stopPreviewTimer.Enabled) stopPreviewTimer.Stop();

                Deactivate();

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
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

                    // Outside Windows the preview field refers to the main player (or nothing), so
                    // it is cleared without a second Dispose.
                    previewWavePlayer = null;
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // The new players take their latency from the application context's
                    // MusicPlaybackLatencyMs setting.
                    wavePlayer = new WavePlayerWindows(ApplicationController.GetInstance().Context.MusicPlaybackLatencyMs);
                    previewWavePlayer = new WavePlayerWindows(-1);
                }
                else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    wavePlayer = new WavePlayerMacOS(ApplicationController.GetInstance().Context.MusicPlaybackLatencyMs);
                    previewWavePlayer = wavePlayer;
                }

                // Activate reopens the sound file in the rebuilt players only if the
                // synchronizer's filename differs from updatedSoundFile.
                Activate();
            }
        }

        public void Close()
        {
        }

        /// <summary>
        /// Creates the platform players, the waveform display and both preview timers. On platforms
        /// other than Windows and macOS, no player is created.
        /// </summary>
        protected override void Init()
        {
            base.Init();

            repeat = false;
            waveDisplay = new WaveDisplay();

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                wavePlayer = new WavePlayerWindows(ApplicationController.GetInstance().Context.MusicPlaybackLatencyMs);
                previewWavePlayer = new WavePlayerWindows(-1);
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                wavePlayer = new WavePlayerMacOS(ApplicationController.GetInstance().Context.MusicPlaybackLatencyMs);
                previewWavePlayer = wavePlayer;
            }

            startPreviewTimer = new System.Timers.Timer(100);
            startPreviewTimer.AutoReset = false;
            startPreviewTimer.Elapsed += OnStartPreviewTimer_Elapsed;

            stopPreviewTimer = new System.Timers.Timer(3000);
            stopPreviewTimer.AutoReset = true;
            stopPreviewTimer.Elapsed += OnStopPreviewTimer_Elapsed;
        }

        /// <summary>
        /// Timers are stopped and dropped before the players are disposed, and the base reset runs
        /// last.
        /// </summary>
        protected override void Deinit()
        {
            if (startPreviewTimer.Enabled) startPreviewTimer.Stop();
            startPreviewTimer = null;

            if (stopPreviewTimer.Enabled) stopPreviewTimer.Stop();
            stopPreviewTimer = null;

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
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

            base.Deinit();
        }

        public override void Activate()
        {
            MusicSynchronizer item = (MusicSynchronizer)Source;

            // The file is reloaded only when the filename has changed, so repeated activation with
            // the same file does no I/O.
            if (updatedSoundFile != item.GetSoundFilename())
            {
                updatedSoundFile = item.GetSoundFilename();

                lock (wavePlayer)
                {
                    if (wavePlayer.IsOpened)
                    {
                        if (wavePlayer.IsOpened) wavePlayer.Stop();

                        wavePlayer.Close();
                    }

                    // The waveform is built only if the main player manages to open the file.
                    if (wavePlayer.Open(item.GetSoundFilename()))
                    {
                        waveDisplay.Initialize(item.GetSoundFilename());
                    }
                }

                // Only Windows has a separate preview player that needs the file opened on its
                // own.
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    lock (previewWavePlayer)
                    {
                        if (previewWavePlayer.IsOpened)
                        {
                            if (previewWavePlayer.IsOpened) previewWavePlayer.Stop();

                            previewWavePlayer.Close();
                        }

                        previewWavePlayer.Open(item.GetSoundFilename());
                    }
                }
            }
        }
        public override void Deactivate()
        {
            // Nothing is stopped when no playable file exists.
            if (AllowPlay)
            {
                lock (wavePlayer)
                {
                    wavePlayer.Stop();
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    lock (previewWavePlayer)
                    {
                        previewWavePlayer.Stop();
                    }
                }
            }
        }
        /// <summary>
        /// Plays a short preview of the sound from the given time, while the main playback is
        /// stopped. Example on Windows: a sample at 5000 plays at once and starts the 100 ms timer.
        /// A call at 5200 within that window only records 5200, and when the timer fires the
        /// preview restarts at 5200.
        /// </summary>
        public override void PlaySample(long time)
        {
            if (!ApplicationController.GetInstance().Context.IsEnabledMusicPreview) return;

            ApplicationController.GetInstance().Context.WarningMusicPlaybackLatencyMs();

            lock (wavePlayer)
            {
                if (wavePlayer.IsPlaying) wavePlayer.Stop();
            }

            lock (previewWavePlayer)
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    // On Windows a running preview is left alone while the start timer runs, so
                    // rapid calls do not cut it repeatedly.
                    if (!startPreviewTimer.Enabled && previewWavePlayer.IsPlaying) previewWavePlayer.Stop();
                }
                else
                {
                    if (previewWavePlayer.IsPlaying) previewWavePlayer.Stop();
                }
            }

            // A time at or past the sound's end stops any preview and both timers instead of
            // playing.
            if (Source.GetEndTime() <= time)
            {
                OnStopPreview();
                return;
            }

            lock (previewWavePlayer)
            {
                if (AllowPlay)
                {
                    MusicSynchronizer item = (MusicSynchronizer)Source;
                    string filePath = item.GetSoundFilename();

                    playSampleFromTime = time;

                    if (!previewWavePlayer.IsOpened) previewWavePlayer.Open(filePath);

                    if (previewWavePlayer.IsOpened)
                    {
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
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

            // Arms the timer that stops the preview.
            stopPreviewTimer.Start();
        }
        public override void OnTimeElapsed(long time)
        {
        }
        /// <summary>
        /// Restarts the main player from its beginning if it is open, then redraws the window when
        /// one is given.
        /// </summary>
        public override void OnReplay(TimelineUC window)
        {
            ApplicationController.GetInstance().Context.WarningMusicPlaybackLatencyMs();

            if (AllowPlay)
            {
                MusicSynchronizer item = (MusicSynchronizer)Source;

                string? filePath = item.GetSoundFilename();

                lock (wavePlayer)
                {
                    if (wavePlayer.IsOpened)
                    {
                        wavePlayer.Stop();
                        wavePlayer.Play();
                    }
                }
            }

            if (window != null) window.Redraw();
        }

        private void OnStartPreview()
        {
            ApplicationController.GetInstance().Context.WarningMusicPlaybackLatencyMs();

            if (AllowPlay)
            {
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
        /// <summary>
        /// Stops the preview player, then both timers, so no pending start can replay the preview
        /// afterwards.
        /// </summary>
        private void OnStopPreview()
        {
            if (AllowPlay)
            {
                lock (previewWavePlayer)
                {
                    previewWavePlayer.Stop();
                }
            }

            if(startPreviewTimer.Enabled) startPreviewTimer.Stop();
            if(stopPreviewTimer.Enabled) stopPreviewTimer.Stop();
        }

        /// <summary>
        /// Runs on a timer thread, so the replay is posted to the UI dispatcher. It plays from
        /// playSampleFromTime, the latest time recorded by PlaySample.
        /// </summary>
        private void OnStartPreviewTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            void PlayPreview(object state)
            {
                lock (previewWavePlayer)
                {
                    if (AllowPlay)
                    {
                        MusicSynchronizer item = (MusicSynchronizer)Source;
                        string? filePath = item.GetSoundFilename();

                        if (!previewWavePlayer.IsOpened) previewWavePlayer.Open(filePath);

                        if (previewWavePlayer.IsOpened)
                        {
                            previewWavePlayer.PlayFrom(playSampleFromTime);
                        }
                    }
                }
            }

            UiDispatcher.Post2(new Action<object>(PlayPreview), null);
        }
        private void OnStopPreviewTimer_Elapsed(object source, ElapsedEventArgs e)
        {
            void StopPreview(object state)
            {
                OnStopPreview();
            }

            UiDispatcher.Post2(new Action<object>(StopPreview), null);
        }

        /// <summary>
        /// Cancels any pending preview stop and stops the preview player. It then opens the file if
        /// needed, or stops the main player if already open, before playing from the given time.
        /// </summary>
        public override void Play(long time, bool playFromHighlight)
        {
            ApplicationController.GetInstance().Context.WarningMusicPlaybackLatencyMs();

            status = TimelinePlayer_Status.Play;
            isPlayingFromHighlightTime = playFromHighlight;

            if (stopPreviewTimer.Enabled) stopPreviewTimer.Stop();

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
                MusicSynchronizer item = (MusicSynchronizer)Source;
                lock (wavePlayer)
                {
                    if (wavePlayer.IsOpened)
                    {
                        if (wavePlayer.IsOpened) wavePlayer.Stop();
                    }
                    else
                    {
                        wavePlayer.Open(item.GetSoundFilename());
                    }

                    if(wavePlayer.IsOpened)
                    {
                        wavePlayer.PlayFrom(time);
                    }
                }
            }

            RaiseAllPropertyChanged();
        }
        public override void Pause()
        {
            // A second pause is ignored. Pause stops only the main player, not the preview.
            if (status == TimelinePlayer_Status.Pause) return;

            isPlayingFromHighlightTime = false;
            status = TimelinePlayer_Status.Pause;

            if (AllowPlay)
            {
                lock (wavePlayer)
                {
                    if (wavePlayer.IsOpened) wavePlayer.Stop();
                }
            }

            RaiseAllPropertyChanged();
        }
        public override void Stop(long time)
        {
            // Stop halts both the main and preview players, unlike Pause.
            if (status == TimelinePlayer_Status.Stop) return;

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
                lock(previewWavePlayer)
                {
                    if(previewWavePlayer.IsOpened)
                    {
                        previewWavePlayer.Stop();
                    }
                }
            }

            RaiseAllPropertyChanged();
        }


        public override void UpdateControls(TimelineUC window)
        {
            UpdateControlsInternal(window);
        }
        public override void UpdateControls(TimelineUC2 window)
        {
        }
        /// <summary>
        /// Reopens the file when its name changed; if opening fails, the waveform display is
        /// closed. The window's visible duration is widened to the sound's end time. Then the
        /// status follows the frame queue: running means Play, and an idle queue while in Play
        /// means Stop and the main player is halted.
        /// </summary>
        private void UpdateControlsInternal(TimelineUC window)
        {
            MusicSynchronizer item = (MusicSynchronizer)Source;
            if (updatedSoundFile != item.GetSoundFilename())
            {
                updatedSoundFile = item.GetSoundFilename();

                lock (wavePlayer)
                {
                    if (wavePlayer.IsOpened)
                    {
                        if (wavePlayer.IsOpened) wavePlayer.Stop();

                        wavePlayer.Close();
                    }

                    if (wavePlayer.Open(item.GetSoundFilename()))
                    {
                        waveDisplay.Initialize(item.GetSoundFilename());
                    }
                    else
                    {
                        waveDisplay.Close();
                    }
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    lock (previewWavePlayer)
                    {
                        if (previewWavePlayer.IsOpened)
                        {
                            if (previewWavePlayer.IsOpened) previewWavePlayer.Stop();

                            previewWavePlayer.Close();
                        }

                        previewWavePlayer.Open(item.GetSoundFilename());
                    }
                }
            }

            if (window != null)
            {
                // The visible duration only grows. A window already longer than the sound keeps
                // its length.
                if (window.VisibleDuration < item.GetEndTime())
                {
                    window.VisibleDuration = item.GetEndTime();
                    window.UpdateHScrollbar();
                }
            }

            if(ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue().IsRunning())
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
            if(ApplicationController.GetInstance().Context.RenderingContext.GetFrameQueue().IsRunning())
            {
                status = TimelinePlayer_Status.Play;
            }
            else if(status == TimelinePlayer_Status.Play)
            {
                status = TimelinePlayer_Status.Stop;
            }
        }

        public override void DrawBackground(SKCanvas canvas,
            int x, int y, int width, int height, long visibleTime)
        {
            if (waveDisplay == null) return;

            Timeline timeline = show.Timeline;

            // The start is the timeline's drawing time plus visibleTime. The value passed as
            // trackTimeEnd is the pixel width times the drawing ratio, for example 800 × 10 =
            // 8000.
            long trackTimeBegin = timeline.GetState().DrawingTime + visibleTime;
            long trackTimeEnd = (long)width * timeline.GetState().DrawingRatio;

            waveDisplay.DrawWaveBackground(canvas, trackTimeBegin, trackTimeEnd, x, y, width, height);
        }
        public override void DrawForeground(SKCanvas canvas,
            int x, int y, int width, int height, long visibleTime)
        {
            if (waveDisplay == null) return;

            Timeline timeline = show.Timeline;

            // Uses the same time range as DrawBackground, so foreground and background waveforms
            // line up.
            long trackTimeBegin = timeline.GetState().DrawingTime + visibleTime;
            long trackTimeEnd = (long)width * timeline.GetState().DrawingRatio;

            waveDisplay.DrawWaveForeground(canvas, trackTimeBegin, trackTimeEnd, x, y, width, height);
        }
    }
}
