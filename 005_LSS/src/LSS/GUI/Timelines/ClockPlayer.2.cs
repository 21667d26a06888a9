/*
 * Timeline player driven by the clock synchronizer. Play, Pause and Stop only switch the inherited
 * status field and notify bindings. For the main TimelineUC, UpdateControls instead derives the
 * status from whether the active renderer is playing. Repeat is forwarded to the synchronizer
 * picked by show.Synchronization. The constructor calls Init and Destruct calls Uninit, and both
 * reset repeat to false.
 */
using ReactiveUI;

namespace LSS.GUI.Timelines;

public class ClockPlayer : TimelinePlayer
{
    private bool repeat = false;

    public ClockPlayer()
    {
        Init();
    }

    /// <summary>
    /// Evaluated on every access, so each Repeat change reaches whichever synchronizer is currently
    /// best for ClockSynchronizer.
    /// </summary>
    public override ActiveSynchronizer Source => show.Synchronization.GetBestFor(typeof(ClockSynchronizer));

    public override bool Repeat
    {
        get => repeat;
        set
        {
            // Returning on an unchanged value avoids a redundant synchronizer write and duplicate
            // notifications.
            if (repeat == value)
                return;

            repeat = value;

            Source.Repeat = repeat;

            this.RaisePropertyChanged(nameof(Repeat));
            // RepeatReadonly is raised too, so bindings on it refresh along with Repeat.
            this.RaisePropertyChanged(nameof(RepeatReadonly));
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

        repeat = false;
    }

    private void Uninit()
    {
        repeat = false;

        base.Deinit();
    }

    private void UpdateControlsInternal(LSS.GUI.MainWindow.TimelineUC window)
    {
        // A playing renderer overrides everything: status becomes Play even if Pause or Stop was
        // set.
        if (ApplicationController.GetInstance().Context.RenderingContext.GetActiveRenderer().IsPlaying())
        {
            status = TimelinePlayer_Status.Play;
            RaiseAllPropertyChanged();
            return;
        }

        // Once the renderer is idle, only a Play status falls back to Stop; Pause is kept.
        if (status == TimelinePlayer_Status.Play)
        {
            status = TimelinePlayer_Status.Stop;

            RaiseAllPropertyChanged();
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
        // Pause applies only while playing and is ignored from Stop or Pause.
        if (status != TimelinePlayer_Status.Play)
            return;

        status = TimelinePlayer_Status.Pause;
        RaiseAllPropertyChanged();
    }

    public override void Stop(long time)
    {
        // Returning early when already stopped means the flag reset and the notification happen
        // once per stop.
        if (status == TimelinePlayer_Status.Stop)
            return;

        isPlayingFromHighlightTime = false;
        status = TimelinePlayer_Status.Stop;
        RaiseAllPropertyChanged();
    }

    public override void UpdateControls(LSS.GUI.MainWindow.TimelineUC window)
    {
        UpdateControlsInternal(window);
    }

    /// <summary>
    /// This overload is empty, so TimelineUC2 gets no status sync from the renderer.
    /// </summary>
    public override void UpdateControls(LSS.GUI.NewDesign.Timeline2.TimelineUC2 window)
    {
    }
}
