/*
 * Abstract base for timeline players. It holds a Stop/Play/Pause status, a play-from-highlight
 * flag and the show being played. Its boolean properties are derived from the status and raised
 * through ReactiveUI for UI binding. Subclasses change status in Play, Pause and Stop and then
 * call RaiseAllPropertyChanged. Init and Deinit both reset the state and clear the show, and
 * Dispose runs Deinit. The default TimecodeText formats the playback renderer's seek position.
 */
using System;
using LSS;
using ReactiveUI;

namespace LSS.GUI.Timelines
{
    public abstract class TimelinePlayer : global::ReactiveUI.ReactiveObject, IDisposable
    {
        protected TimelinePlayer_Status status;

        protected bool isPlayingFromHighlightTime;

        /// <summary>
        /// Subclasses read the show's Synchronization and Timeline, so Show must be set before
        /// Source or drawing is used.
        /// </summary>
        protected ScenePreview show;

        public abstract bool Repeat { get; set; }

        public virtual bool IsPlayFromHighlightSupported => true;

        public virtual bool IsRepeatSupported => true;

        public virtual bool IsPlaying
        {
            get { return status == TimelinePlayer_Status.Play; }
        }

        public virtual bool IsAllowedPlaying
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// The highlight flag is reported only while playing; when paused or stopped this returns
        /// false even if the field is still set.
        /// </summary>
        public virtual bool IsPlayingFromHighlightTime
        {
            get
            {
                if (status == TimelinePlayer_Status.Play)
                    return isPlayingFromHighlightTime;
                return false;
            }
        }

        public virtual bool IsNotPlayingFromHighlightTime
        {
            get
            {
                return !this.IsPlayingFromHighlightTime;
            }
        }

        public virtual bool IsStoped
        {
            get
            {
                return status == TimelinePlayer_Status.Stop;
            }
        }

        public virtual bool IsNotStoped
        {
            get
            {
                return !this.IsStoped;
            }
        }

        public virtual bool IsPaused
        {
            get
            {
                return status == TimelinePlayer_Status.Pause;
            }
        }


        /// <summary>
        /// Mirrors Repeat; MusicPlayer raises this name together with Repeat when the value
        /// changes.
        /// </summary>
        public bool RepeatReadonly
        {
            get { return this.Repeat; }
        }


        public abstract PluginBase Source
        {
            get;
        }

        public ScenePreview Show
        {
            get { return show; }
            set
            {
                // Assigning Show raises no change notification, whether or not the value changes.
                if (show == value)
                    return;
                show = value;
            }
        }


        public abstract void Play(long time, bool playFromHighlight);

        public abstract void Pause();

        public abstract void Stop(long time);

        public abstract void UpdateControls(MainWindow.TimelineUC window);

        public abstract void UpdateControls(NewDesign.Timeline2.TimelineUC2 window);

        /// <summary>
        /// Dispose only calls Deinit; subclasses release their resources there.
        /// </summary>
        public void Dispose()
        {
            Deinit();
        }

        protected virtual void Init()
        {
            // Init clears show, so Show has to be assigned after Init.
            status = TimelinePlayer_Status.Stop;

            isPlayingFromHighlightTime = false;
            show = null;
        }

        protected virtual void Deinit()
        {
            status = TimelinePlayer_Status.Stop;

            isPlayingFromHighlightTime = false;
            show = null;
        }

        public virtual void PlaySample(long time)
        {

        }

        public virtual void OnTimeElapsed(long time)
        {

        }

        public virtual void OnReplay(MainWindow.TimelineUC window)
        {
            
        }

        public virtual void Activate()
        {

        }

        public virtual void Deactivate()
        {

        }

        public virtual void OnInitializeGL(ChildGLWidget glWidget)
        {

        }

        public virtual void DrawBackground(SkiaSharp.SKCanvas canvas, int x, int y, int width, int height, long visibleTime)
        {

        }

        public virtual void DrawForeground(SkiaSharp.SKCanvas canvas, int x, int y, int width, int height, long visibleTime)
        {

        }

        public virtual string TimecodeText
        {
            get
            {
                return FormatTime(ApplicationHost.GetInstance().Context.RenderingContext.GetDefaultPlaybackRenderer().GetSeekPosition());
            }
        }

        protected static String FormatTime(long time)
        {
            // Negative times are shown as zero. For example, 3723456 ms gives "01:02:03:456". The
            // hh part holds only the hours within a day, so times of 24 hours or more wrap around.
            if (time < 0)
                time = 0;

            TimeSpan ts = TimeSpan.FromMilliseconds(time);
            return (time < 0 ? "-" : "") + string.Format("{0:hh\\:mm\\:ss}:{1:000}", ts, ts.Milliseconds);
        }

        /// <summary>
        /// Raises every property derived from status; RepeatReadonly and TimecodeText are not
        /// included.
        /// </summary>
        protected void RaiseAllPropertyChanged()
        {
            this.RaisePropertyChanged("IsPlaying");
            this.RaisePropertyChanged("IsPlayingFromHighlightTime");
            this.RaisePropertyChanged("IsNotPlayingFromHighlightTime");
            this.RaisePropertyChanged("IsPaused");
            this.RaisePropertyChanged("IsStoped");
            this.RaisePropertyChanged("IsNotStoped");
        }
    }
}
