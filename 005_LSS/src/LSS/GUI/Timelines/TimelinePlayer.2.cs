/*
 * Defines the base for timeline players, which a timeline uses to play, pause, stop, preview and
 * draw a show's synchronizer. A protected status field, together with a highlight flag, drives
 * every Is* property. Subclasses change the status and then call RaiseAllPropertyChanged so
 * ReactiveUI bindings refresh. Dispose only calls Deinit, which, like Init, resets the status to
 * Stop, clears the highlight flag and detaches the show. Default virtual members do nothing or
 * report that highlight play and repeat are supported, and the timecode shows the frame queue's
 * current time.
 */
using System;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Timeline2;
using ReactiveUI;

namespace LSS.GUI.Timelines
{
    public abstract class TimelinePlayer : ReactiveObject, IDisposable
    {
        #region Public Properties

        // Abstract Property
        public abstract bool Repeat { get; set; }
        public abstract ActiveSynchronizer Source { get; }

        // Public Methods
        public abstract void Play(long time, bool playFromHighlight);
        public abstract void Pause();
        public abstract void Stop(long time);

        public abstract void UpdateControls(TimelineUC window);
        public abstract void UpdateControls(TimelineUC2 window);

        // Virtual Property
        public virtual bool IsPlayFromHighlightSupported => true;
        public virtual bool IsRepeatSupported => true;
        public virtual bool IsPlaying => (status == TimelinePlayer_Status.Play) ? true : false;
        public virtual bool IsAllowedPlaying => true;
        /// <summary>
        /// Reports the highlight flag only while playing, so a stale flag is hidden after a pause
        /// or stop.
        /// </summary>
        public virtual bool IsPlayingFromHighlightTime
        { 
            get
            {
                if (status == TimelinePlayer_Status.Play) return isPlayingFromHighlightTime;
                return false;
            }
        }
        public virtual bool IsNotPlayingFromHighlightTime => !IsPlayingFromHighlightTime;
        public virtual bool IsStoped => (status == TimelinePlayer_Status.Stop) ? true : false;
        public virtual bool IsNotStoped => !IsStoped;
        public virtual bool IsPaused => (status == TimelinePlayer_Status.Pause) ? true : false;

        /// <summary>
        /// Read-only mirror of Repeat; setters of Repeat must raise its change notification
        /// themselves.
        /// </summary>
        public bool RepeatReadonly => Repeat;

        // Public Methods
        public void Dispose()
        {
            Deinit();
        }

        public virtual void PlaySample(long time)
        {
        }
        public virtual void OnTimeElapsed(long time)
        {
        }
        public virtual void OnReplay(TimelineUC window)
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
        public virtual void DrawBackground(SkiaSharp.SKCanvas canvas,
            int x, int y, int width, int height, long visibleTime)
        {
        }
        public virtual void DrawForeground(SkiaSharp.SKCanvas canvas,
            int x, int y, int width, int height, long visibleTime)
        {
        }

        /// <summary>
        /// Formats the frame queue's current rendered time; MTCPlayer overrides this to add the
        /// incoming timecode.
        /// </summary>
        public virtual string TimecodeText
        {
            get
            {
                ApplicationController mainApp = ApplicationController.GetInstance();
                FrameQueue render = mainApp.Context.RenderingContext.GetFrameQueue();

                return FormatTime(render.GetCurrentTime());
            }
        }

        #endregion Public Properties

        #region Private Methods
        protected static string FormatTime(long time)
        {
            // Negative times are clamped to zero before formatting.
            if (time < 0) time = 0;

            TimeSpan ts = TimeSpan.FromMilliseconds(time);
            // Example: 3723004 ms gives "01:02:03:004": hours, minutes and seconds from the
            // TimeSpan, then three-digit milliseconds.
            return ((time < 0) ? "-" : "") + string.Format("{0:hh\\:mm\\:ss}:{1:000}", ts, ts.Milliseconds);
        }

        /// <summary>
        /// Notifies every status-derived property; call it after each change to status or
        /// isPlayingFromHighlightTime.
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
        #endregion

        protected virtual void Init()
        {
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

        /// <summary>
        /// Current play state. Subclasses set it directly and then raise notifications.
        /// </summary>
        protected TimelinePlayer_Status status;
        protected bool isPlayingFromHighlightTime = false;
        public Show Show
        {
            get => show;
            // Assigning the same show again does nothing; no change notification is raised in
            // either case.
            set
            {
                if (show == value) return;
                show = value;
            }
        }

        protected Show show;
    }
}
