/*
 * Undoable edit that moves one clip of a show timeline to a new time, duration and track, and
 * restores the old values on undo. RememberOrigValue must run before Execute, because track
 * changes are applied as an offset of new minus old track index and the old values start at -1.
 * After each change the player is stopped, reloaded with the timeline and sought, and ExecuteCore
 * then refreshes whichever main window is open. CompareProperty and CopyOrigValue let a later
 * command for the same selection and clip take over the originals of an earlier one.
 */
using System;

public sealed class MoveResizeEventCommand : IEditCommand
{
    /// <summary>
    /// When true, Execute, InvExecute and CopyOrigValue stretch the timeline's range end to the
    /// latest clip end.
    /// </summary>
    private bool updateRangeEnd;
    private int clipIndex = -1;
    private ShowSelection selection = ShowSelection.Empty;
    private long newTime = -1L;
    private long newDuration = -1L;
    private int newTrackIndex = -1;
    private long oldTime = -1L;
    private long oldDuration = -1L;
    private int oldTrackIndex = -1;
    /// <summary>
    /// Player time captured by RememberOrigValue; undo seeks back to this time rather than to the
    /// clip.
    /// </summary>
    private long oldPreviewTime = -1L;

    public MoveResizeEventCommand()
    {
    }

    /// <summary>
    /// Only the target values are set here; the old values stay -1 until RememberOrigValue runs.
    /// </summary>
    public MoveResizeEventCommand(ShowSelection selection, int clipIndex, long time, long duration, int trackIndex, bool updateRangeEnd)
    {
        newTime = time;
        newTrackIndex = trackIndex;
        newDuration = duration;
        this.updateRangeEnd = updateRangeEnd;
        this.clipIndex = clipIndex;
        this.selection = selection;
        Timeline.GetTimelineOf(selection);
    }

    public override string TypeName => "Move effect";
    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Returns the command to its empty state and resets the selection through its Reset method.
    /// </summary>
    public override void Clear()
    {
        clipIndex = -1;
        selection.Reset();
        newTime = -1L;
        newDuration = -1L;
        newTrackIndex = -1;
        oldTime = -1L;
        oldDuration = -1L;
        oldTrackIndex = -1;
        oldPreviewTime = 0L;
        updateRangeEnd = false;
    }

    public override void Copy(IEditCommand a)
    {
        // The direct cast throws if a is another command type.
        var source = (MoveResizeEventCommand)a;
        selection = source.selection;
        clipIndex = source.clipIndex;
        newTime = source.newTime;
        newDuration = source.newDuration;
        newTrackIndex = source.newTrackIndex;
        oldTime = source.oldTime;
        oldDuration = source.oldDuration;
        oldTrackIndex = source.oldTrackIndex;
        oldPreviewTime = source.oldPreviewTime;
        updateRangeEnd = source.updateRangeEnd;
    }

    public override IEditCommand Clone()
    {
        var ls = new MoveResizeEventCommand();
        ls.Copy(this);
        return ls;
    }

    public override void Execute(ActionContext context)
    {
        Timeline timeline = Timeline.GetTimelineOf(selection);
        TimelineEvent clip = Timeline.GetClipOf(timeline, clipIndex);
        clip.Time = newTime;
        clip.Duration = newDuration;
        // MoveClip takes a relative track offset: an old index of 2 and a new index of 5 move the
        // clip by 3.
        timeline.MoveClip(clip, newTrackIndex - oldTrackIndex);
        if (updateRangeEnd)
        {
            timeline.SetRangeEnd(timeline.GetLatestClipEnd());
        }
        // The player is stopped before the timeline is reloaded, then sought to the clip so the
        // preview shows its new start.
        context.RenderingContext.GetPlayer().Stop();
        context.RenderingContext.GetPlayer().LoadTimeline(timeline);
        context.RenderingContext.GetPlayer().SeekTo(clip.Time);
        timeline.SetRangeStart(0L);
        timeline.GetState().Position = clip.Time;
    }

    public override void InvExecute(ActionContext context)
    {
        Timeline timeline = Timeline.GetTimelineOf(selection);
        TimelineEvent clip = Timeline.GetClipOf(timeline, clipIndex);
        clip.Time = oldTime;
        clip.Duration = oldDuration;
        // The opposite offset, old minus new, returns the clip to its remembered track.
        timeline.MoveClip(clip, oldTrackIndex - newTrackIndex);
        if (updateRangeEnd)
        {
            timeline.SetRangeEnd(timeline.GetLatestClipEnd());
        }
        context.RenderingContext.GetPlayer().Stop();
        context.RenderingContext.GetPlayer().LoadTimeline(timeline);
        context.RenderingContext.GetPlayer().SeekTo(oldPreviewTime);
        timeline.SetRangeStart(0L);
        timeline.GetState().Position = oldPreviewTime;
    }

    /// <summary>
    /// Refreshes the UI of the newer main window if there is one, otherwise the older one. When the
    /// newer window has no active timeline, nothing is refreshed.
    /// </summary>
    public override void ExecuteCore(ActionContext context)
    {
        var mainView = context.NewMainWindow;
        if (mainView != null)
        {
            Timeline timeline = mainView.MainWindowModel.ActiveTimeline;
            if (timeline == null)
            {
                return;
            }

            var timelineControl = context.GetTimelineControl2(timeline);
            if (timelineControl != null)
            {
                mainView.MainWindowModel.PreviewTime = context.RenderingContext.GetPlayer().GetCurrentTime();
                timelineControl.UpdateWorkingDuration();
                timelineControl.StopPlayer();
                timelineControl.UpdateButtons();
                timelineControl.UpdatePlayerControls();
                timelineControl.Redraw();
            }
            mainView.MainWindowModel.PreviewTime = context.RenderingContext.GetPlayer().GetCurrentTime();
            return;
        }

        var mainWindow = context.MainOpenedWindow;
        if (mainWindow != null)
        {
            Timeline timeline = mainWindow.ShowsUC.SelectedShow.Timeline;
            var timelineControl = context.GetMainTimelineControl(timeline);
            if (timelineControl != null)
            {
                mainWindow.MainWindowModel.PreviewTime = context.RenderingContext.GetPlayer().GetCurrentTime();
                timelineControl.UpdateWorkingDuration();
                timelineControl.StopPlayer();
                timelineControl.UpdateButtons();
                timelineControl.UpdatePlayerControls();
                timelineControl.Redraw();
            }
            mainWindow.RedrawPreviews();
        }
    }

    public override void RememberOrigValue(ActionContext context)
    {
        Timeline timeline = Timeline.GetTimelineOf(selection);
        oldPreviewTime = context.RenderingContext.GetPlayer().GetCurrentTime();
        TimelineEvent clip = Timeline.GetClipOf(timeline, clipIndex);
        EventTrack track = clip.Line;
        // The track index is the track's position in the timeline's track list.
        int trackIndex = timeline.GetTracks().IndexOf(track);
        oldTime = clip.Time;
        oldDuration = clip.Duration;
        oldTrackIndex = trackIndex;
    }

    public override bool CopyOrigValue(IEditCommand other)
    {
        if (!CompareProperty(other))
        {
            return false;
        }

        // Keeps the earlier command's originals and puts the clip back on its original track and
        // time, so the offsets used by this command's Execute and InvExecute count from that
        // state.
        var source = (MoveResizeEventCommand)other;
        oldPreviewTime = source.oldPreviewTime;
        Timeline timeline = Timeline.GetTimelineOf(selection);
        TimelineEvent clip = Timeline.GetClipOf(timeline, clipIndex);
        EventTrack track = clip.Line;
        int trackIndex = timeline.GetTracks().IndexOf(track);
        timeline.MoveClip(clip, source.oldTrackIndex - trackIndex);
        oldTime = source.oldTime;
        oldDuration = source.oldDuration;
        oldTrackIndex = source.oldTrackIndex;
        track = clip.Line;
        trackIndex = timeline.GetTracks().IndexOf(track);
        clip.Time = oldTime;
        timeline.MoveClip(clip, oldTrackIndex - trackIndex);
        if (updateRangeEnd)
        {
            timeline.SetRangeEnd(timeline.GetLatestClipEnd());
        }
        return true;
    }

    public override bool CompareProperty(IEditCommand other)
    {
        if (GetType() != other.GetType())
        {
            return false;
        }

        var source = (MoveResizeEventCommand)other;
        // Selections are compared with the != operator of ShowSelection.
        if (selection != source.selection)
        {
            return false;
        }
        if (clipIndex != source.clipIndex)
        {
            return false;
        }
        return true;
    }
}
