/*
 * Drives timeline playback from the show's clock synchronizer. It keeps a Play, Pause or Stop
 * status and a repeat flag, and raises property changes so bound controls refresh. Play, Pause and
 * Stop only set the status and ignore the time argument. UpdateControls for TimelineUC reads the
 * real playing state from the OpenGL rendering.
 */
using Avalonia.Data.Converters;
using Avalonia.Media;
using LSS.GUI.MainWindow;
using Enums = LSS.GUI.Timelines;
using FenbeRa.SystemUtils;
using ReactiveUI;

namespace LSS.GUI.Timelines;

public class ClockPlayer : TimelinePlayer
{
    #region properties
    private bool repeat;
    #endregion

    public ClockPlayer()
    {
        Init();
    }

    /// <summary>
    /// The synchronizer is looked up by type on every access and is not cached.
    /// </summary>
    public override PluginBase Source => show.Synchronization.FindByType(typeof(ClockSynchronizer));

    public override bool Repeat
    {
        get => repeat;
        set
        {
            if (repeat != value)
            {
                repeat = value;
                // Turning repeat on or off enables or disables the clock synchronizer, and
                // RepeatReadonly is notified as well.
                Source.SetEnabled(repeat);
                this.RaisePropertyChanged(nameof(Repeat));
                this.RaisePropertyChanged(nameof(RepeatReadonly));
            }
        }
    }

    public void Close()
    {
    }

    public void Destruct()
    {
        Uninit();
    }

    private void Init()
    {
        base.Init();

        // Setting the field directly skips the setter, so the synchronizer is not touched.
        repeat = false;
    }

    private void Uninit()
    {
        repeat = false;
        base.Deinit();
    }

    public override void Play(long time, bool playFromHighlight)
    {
        status = Enums.TimelinePlayer_Status.Play;
        isPlayingFromHighlightTime = playFromHighlight;
        RaiseAllPropertyChanged();
    }

    public override void Pause()
    {
        // Pausing has an effect only while playing, so from Stop or Pause it does nothing.
        if (status != Enums.TimelinePlayer_Status.Play)
            return;
        status = Enums.TimelinePlayer_Status.Pause;
        RaiseAllPropertyChanged();
    }

    public override void Stop(long time)
    {
        if (status == Enums.TimelinePlayer_Status.Stop)
            return;
        // Stopping clears the highlight-play flag and does nothing if the player is already
        // stopped.
        isPlayingFromHighlightTime = false;
        status = Enums.TimelinePlayer_Status.Stop;
        RaiseAllPropertyChanged();
    }

    public override void UpdateControls(TimelineUC window)
    {
        UpdateControlsInternal(window);
    }
    /// <summary>
    /// This overload does nothing, so TimelineUC2 gets no status sync.
    /// </summary>
    public override void UpdateControls(NewDesign.Timeline2.TimelineUC2 window)
    {
    }

    private void UpdateControlsInternal(TimelineUC window)
    {
        var state = ApplicationHost.GetInstance().Context.RenderingContext.GetOpenGlRendering().IsPlaying();
        // While rendering plays, the status becomes Play even if it was paused. Once rendering
        // stops, Play turns into Stop but Pause is left as it is.
        if (state)
        {
            status = Enums.TimelinePlayer_Status.Play;
            RaiseAllPropertyChanged();
        }
        else if (status == Enums.TimelinePlayer_Status.Play)
        {
            status = Enums.TimelinePlayer_Status.Stop;
            RaiseAllPropertyChanged();
        }
    }
}
