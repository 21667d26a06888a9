/*
 * Records a move or resize of a group of timeline clips as an undoable edit command. The
 * constructor snapshots the start and length of each listed clip. Execute maps every snapshot
 * linearly from the group's original span (OrigBegin, OrigDuration1) onto the requested span
 * (Time, Duration), and InvExecute writes the snapshots back. Before mapping, CalculateTimeOffset
 * may narrow the scale, in two cases, so that clips stop at unselected neighbours. Both Execute
 * and InvExecute then reposition the playhead, and ExecuteCore refreshes whichever main window is
 * open. CompareProperty and CopyOrigValue let one command take over another's snapshots when both
 * target the same clips.
 */
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class SetEventTimeAndDurationAction : IEditCommand
{
    #region Properties
    ShowSelection Selection = ShowSelection.Empty;
    /// <summary>
    /// Keeps the constructor's order, which CompareProperty checks element by element.
    /// </summary>
    List<int> Ids = new List<int>();
    /// <summary>
    /// Start and length of each id before the edit; a duplicate id makes Dictionary.Add throw
    /// ArgumentException in the constructor and in Copy.
    /// </summary>
    Dictionary<int, long> OrigTime = new Dictionary<int, long>(), OrigDuration = new Dictionary<int, long>();
    /// <summary>
    /// Time and Duration are the group's requested start and length, and OrigBegin and
    /// OrigDuration1 its span before the edit. Clear sets all four to -1, which CompareProperty
    /// treats as unset.
    /// </summary>
    long Time, OrigBegin, Duration, OrigDuration1;
    bool ChangeWorkingDuration;
    /// <summary>
    /// When set, Execute and InvExecute stretch the timeline's range end to the latest clip end.
    /// </summary>
    bool MoveOrRecursive;
    #endregion
    #region Constructors
    public SetEventTimeAndDurationAction() { }
    public SetEventTimeAndDurationAction(ShowSelection timeline, List<int> ids, long origBegin, long origDuration, long time, long duration, bool changeWorkingDuration, bool moveOrRecursive)
        : base()
    {
        OrigBegin = origBegin;
        OrigDuration1 = origDuration;
        Time = time;
        Duration = duration;
        Selection = timeline;
        ChangeWorkingDuration = changeWorkingDuration;
        MoveOrRecursive = moveOrRecursive;

        // The snapshot is taken here because RememberOrigValue is empty for this command.
        Timeline tl = Timeline.GetTimelineOf(timeline);
        foreach (var id in ids)
        {
            Ids.Add(id);
            var ef = Timeline.GetClipOf(tl, id);
            OrigTime.Add(id, ef.Time);
            OrigDuration.Add(id, ef.Duration);
        }
    }
    #endregion
    #region IEditCommand
    public override string TypeName => "SetEventTimeAndDuration";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void RememberOrigValue(ActionContext lss)
    {
    }

    /// <summary>
    /// A changed duration reads as a resize, and an unchanged duration with a new start as a move.
    /// If neither changed, the text still says "Resize effect", in the singular.
    /// </summary>
    public override string GenerateDescription(ActionContext lss)
    {
        if (Duration != OrigDuration1)
            return Ids.Count == 1 ? "Resize effect" : "Resize effects";
        return Time != OrigBegin ? (Ids.Count == 1 ? "Move effect" : "Move effects") : "Resize effect";
    }
    public override void Clear()
    {
        Selection.Reset();
        Ids.Clear();
        Time = -1;
        OrigBegin = -1;
        Duration = -1;
        OrigDuration1 = -1;
        ChangeWorkingDuration = true;
        MoveOrRecursive = false;
        OrigTime.Clear();
        OrigDuration.Clear();
    }
    public override void Copy(IEditCommand _tocopy)
    {
        // Emptying the dictionaries first keeps the Adds below from colliding with keys from an
        // earlier state; a command of another type fails the cast with InvalidCastException.
        Clear();
        SetEventTimeAndDurationAction tocopy = (SetEventTimeAndDurationAction)_tocopy;
        this.Selection = tocopy.Selection;
        this.Time = tocopy.Time;
        this.OrigBegin = tocopy.OrigBegin;
        this.Duration = tocopy.Duration;
        this.OrigDuration1 = tocopy.OrigDuration1;
        this.ChangeWorkingDuration = tocopy.ChangeWorkingDuration;
        this.MoveOrRecursive = tocopy.MoveOrRecursive;

        for (int i = 0; i < tocopy.Ids.Count; ++i)
        {
            int eventId = tocopy.Ids[i];
            long time = tocopy.OrigTime[eventId];
            long dur = tocopy.OrigDuration[eventId];
            Ids.Add(eventId);
            OrigTime.Add(eventId, time);
            OrigDuration.Add(eventId, dur);
        }
    }
    public override IEditCommand Clone()
    {
        SetEventTimeAndDurationAction ret = new SetEventTimeAndDurationAction();
        ret.Copy(this);
        return ret;
    }
    public override void Execute(ActionContext lss)
    {
        Timeline tl = Timeline.GetTimelineOf(Selection);

        // calculate time offset and scale
        long begin;
        double scale;
        long visibleTime = 0; // where preview should be toward time 
        var tlUC = lss.GetTimelineUCByShowTimelineType(tl);
        if (tlUC != null) visibleTime = tlUC.VisibleTime;
        // visibleTime matters only when the end stays fixed: a clip with no unselected predecessor
        // may then start no earlier than it. Without a timeline control it stays 0.
        CalculateTimeOffset(out begin, out scale, visibleTime);

        // update time and duration
        foreach (var id in Ids)
        {
            TimelineEvent ef = Timeline.GetClipOf(tl, id);
            long orgime = OrigTime[id];
            long orgdur = OrigDuration[id];
            // Example: OrigBegin 100, begin 100, scale 2, and a clip at 150 with length 50. It
            // moves to (150−100)·2+100 = 200, and its end maps to (200−100)·2+100 = 300, so its
            // length becomes 100.
            ef.Time = (long)((orgime - OrigBegin) * scale) + begin;
            // The length is the mapped end minus the mapped start, so clip ends scale around the
            // same origin as clip starts.
            ef.Duration = (long)((orgime + orgdur - OrigBegin) * scale) + begin - ef.Time;
        }

        if (MoveOrRecursive)
            tl.SetRangeEnd(tl.GetLatestClipEnd());

        lss.RenderingContext.TimeManager.PauseToSelecte();
        if (ChangeWorkingDuration)
        {
            lss.RenderingContext.TimeManager.Redraw(tl);
            lss.RenderingContext.TimeManager.SetCurrentTime(begin);
            tl.SetRangeStart(0);
            tl.GetState().CurrentTime = begin;
        }
        else
        {
            // The playhead goes to the group's new end: begin plus the original length times
            // scale, e.g. 100 + 200·2 = 500.
            long newCurTime = begin + (long)(OrigDuration1 * scale);
            lss.RenderingContext.TimeManager.Redraw(tl);
            lss.RenderingContext.TimeManager.SetCurrentTime(newCurTime);
            tl.SetRangeStart(0);
            tl.GetState().CurrentTime = newCurTime;
        }
    }
    /// <summary>
    /// Restores the snapshots without recomputing any scale. The playhead goes to the original
    /// start or the original end, matching Execute's choice.
    /// </summary>
    public override void InvExecute(ActionContext lss)
    {
        Timeline tl = Timeline.GetTimelineOf(Selection);

        // restore time and duration
        foreach (var id in Ids)
        {
            TimelineEvent ef = Timeline.GetClipOf(tl, id);
            long orgime = OrigTime[id];
            long orgdur = OrigDuration[id];
            ef.Time = orgime;
            ef.Duration = orgdur;
        }

        if (MoveOrRecursive)
            tl.SetRangeEnd(tl.GetLatestClipEnd());

        lss.RenderingContext.TimeManager.PauseToSelecte();
        if (ChangeWorkingDuration)
        {
            lss.RenderingContext.TimeManager.Redraw(tl);
            lss.RenderingContext.TimeManager.SetCurrentTime(OrigBegin);
            tl.SetRangeStart(0);
            tl.GetState().CurrentTime = OrigBegin;
        }
        else
        {
            lss.RenderingContext.TimeManager.Redraw(tl);
            lss.RenderingContext.TimeManager.SetCurrentTime(OrigBegin + OrigDuration1);
            tl.SetRangeStart(0);
            tl.GetState().CurrentTime = OrigBegin + OrigDuration1;
        }
    }
    /// <summary>
    /// Refreshes the user interface: the redesigned window when one exists, otherwise the classic
    /// main window, never both. PreviewTime is read from the time manager, so it follows the
    /// playhead that was set there.
    /// </summary>
    public override void ExecuteCore(ActionContext lss)
    {
        var NewMW = lss.NewMainWindow;

        if (NewMW != null) // New Redesign
        {
            var timeline = NewMW.MainWindowModel.ActiveTimeline;
            // Without an active timeline, PreviewTime is left untouched.
            if (timeline == null)
                return;
            var uC = lss.GetTimelineUCNewByTimeline(timeline);

            if (uC != null)
            {
                NewMW.MainWindowModel.PreviewTime = lss.RenderingContext.TimeManager.GetCurrentTime();

                // Only when the working duration is kept does the control recompute it.
                if (ChangeWorkingDuration)
                {
                    uC.StopPlayer();
                    uC.UpdateButtons();
                }
                else
                {
                    uC.StopPlayer();
                    uC.UpdateButtons();
                    uC.UpdateWorkingDuration();
                }

                uC.UpdatePlayerControls();
                uC.Redraw();
            }

            // Set again after the control calls, and also when no control was found.
            NewMW.MainWindowModel.PreviewTime = lss.RenderingContext.TimeManager.GetCurrentTime();
        }
        else // Old Version
        {
            var NormalMw = lss.MainOpenedWindow;
            if (NormalMw != null)
            {
                Timeline stt = NormalMw.ShowsUC.SelectedShow.Timeline;
                var tlUC = lss.GetTimelineUCByShowTimelineType(stt);
                if (tlUC != null)
                {
                    NormalMw.MainWindowModel.PreviewTime = lss.RenderingContext.TimeManager.GetCurrentTime();

                    if (ChangeWorkingDuration)
                    {
                        tlUC.StopPlayer();
                        tlUC.UpdateButtons();
                    }
                    else
                    {
                        tlUC.StopPlayer();
                        tlUC.UpdateButtons();
                        tlUC.UpdateWorkingDuration();
                    }

                    tlUC.UpdatePlayerControls();
                    tlUC.Redraw();
                }

                NormalMw.RedrawPreviews();
            }
        }
    }

    /// <summary>
    /// Starts from the plain ratio Duration / OrigDuration1 with begin = Time. An unchanged start
    /// means a resize pinned at the start, and an unchanged end means the start edge moved while
    /// the end stayed pinned. When both are unchanged, the resize branch wins; when neither is, the
    /// values are used as given.
    /// </summary>
    void CalculateTimeOffset(out long begin, out double scale, long ScreenLocation)
    {
        scale = (double)Duration / OrigDuration1;
        begin = Time;
        if (OrigBegin == Time) // resize events
            CalculateAllowScaleWhenResizeEvent(ref scale);
        else if (OrigBegin + OrigDuration1 == Time + Duration) // move event
            CalculateTimeAndScaleWhenMoveEvent(ref begin, ref scale, ScreenLocation);
        // else recursive
    }

    void CalculateAllowScaleWhenResizeEvent(ref double scale)
    {
        // You can't resize effect to intersect with next
        double minScale = 999999;
        Timeline tl = Timeline.GetTimelineOf(Selection);
        foreach (int eventid in Ids)
        {
            TimelineEvent ev = Timeline.GetClipOf(tl, eventid);
            long origTime = OrigTime[eventid];
            long origDuration = OrigDuration[eventid];
            TimelineEvent next = ev.NextEvent;
            if (next != null)
            {
                Timeline.TryGetClipIndex(out int eventid1, next);
                // Neighbours that are themselves being edited move with the group and set no
                // limit.
                if (!Ids.Contains(eventid1))
                {
                    long nextTime = next.Time;
                    // The scale at which this clip's end, mapped from Time, lands exactly on the
                    // neighbour's start. Example: Time = OrigBegin = 100, original clip end 300,
                    // next clip at 500 gives (500−100)/(300−100) = 2, so a requested scale of 3 is
                    // clamped to 2.
                    double maxScale = (double)(nextTime - Time) / (origTime + origDuration - OrigBegin);
                    if (maxScale < minScale)
                        minScale = maxScale;
                }
            }
        }
        if (minScale < scale)
            scale = minScale;
    }
    void CalculateTimeAndScaleWhenMoveEvent(ref long begin, ref double scale, long timestamp)
    {
        // You can't resize and move effect to intersect with prev one
        double minScale = 999999;
        Timeline tl = Timeline.GetTimelineOf(Selection);
        foreach (int eventid in Ids)
        {
            TimelineEvent ev = Timeline.GetClipOf(tl, eventid);
            long origTime = OrigTime[eventid];

            // Without an unselected predecessor, the limit is the timestamp passed in, which
            // Execute sets to the control's visible time or 0.
            long beginPos = timestamp;
            TimelineEvent prev = ev.PreviousEvent;
            if (prev != null)
            {
                Timeline.TryGetClipIndex(out int eventid1, prev);
                if (!Ids.Contains(eventid1))
                    beginPos = prev.Time + prev.Duration;
            }
            // The scale that puts this clip's start exactly at beginPos while the group end stays
            // at Time + Duration: the distance from beginPos to that end, divided by the distance
            // from the clip's original start to the original group end.
            double newScale = (double)(Time + Duration - beginPos) / (OrigBegin + OrigDuration1 - origTime);
            if (newScale < minScale)
                minScale = newScale;
        }
        if (minScale < scale)
        {
            // Time + OrigDuration1·scale equals the pinned end, so begin becomes end −
            // OrigDuration1·minScale. Example: original 100..300, Time 0, Duration 300 (scale
            // 1.5), and a clip at 100 whose predecessor ends at 50. Then minScale = 250/200 = 1.25
            // and begin = 300 − 250 = 50.
            begin = (long)(Time + OrigDuration1 * scale - OrigDuration1 * minScale);
            scale = minScale;
        }
    }
    /// <summary>
    /// Takes the other command's pre-edit span and snapshots while keeping this command's own
    /// target. Keys exist because CompareProperty has confirmed identical id lists.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand other)
    {
        if (!CompareProperty(other)) return false;
        SetEventTimeAndDurationAction o = (SetEventTimeAndDurationAction)other;
        OrigBegin = o.OrigBegin;
        OrigDuration1 = o.OrigDuration1;
        OrigTime.Clear();
        OrigDuration.Clear();
        foreach (var id in Ids)
        {
            OrigTime.Add(id, o.OrigTime[id]);
            OrigDuration.Add(id, o.OrigDuration[id]);
        }
        return true;
    }
    public override bool CompareProperty(IEditCommand other)
    {
        if (other.GetType() != GetType())
            return false;
        SetEventTimeAndDurationAction _other = (SetEventTimeAndDurationAction)other;
        // Two commands differ if exactly one of them has the -1 marker in Time or in Duration; if
        // both have it, they can still match.
        if (((Time == -1) ^ (_other.Time == -1)) || ((Duration == -1) ^ (_other.Duration == -1)))
            return false;
        if (_other.Selection != Selection)
            return false;
        if (Ids.Count != _other.Ids.Count)
            return false;
        for (int i = 0; i < Ids.Count; ++i)
            if (Ids[i] != _other.Ids[i])
                return false;
        return true;
    }
    #endregion
}
