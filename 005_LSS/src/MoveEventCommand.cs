/*
 * Undoable edit command that moves one or more timeline clips, found by id in the selection's
 * timeline, to a new time and track. RememberOrigValue must run before Execute or InvExecute,
 * because both read each clip's original time and track index from the dictionaries it fills, and
 * a missing id makes them throw KeyNotFoundException. Execute shifts every clip by the offset
 * between the target and the current position of the first id, and InvExecute puts each clip back
 * at its recorded time and track. CompareProperty and CopyOrigValue let a later move of the same
 * clips take over the originals of an earlier one. ExecuteCore only refreshes the timeline UI.
 */
using System;
using System.Collections.Generic;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Timeline2;

public sealed class MoveEventCommand : IEditCommand
{
    private int _objId;
    /// <summary>
    /// Target time for the clip of ids[0]; the other clips keep their offsets relative to it.
    /// </summary>
    private long absTime;
    /// <summary>
    /// Target track index for the clip of ids[0], counted in timeline.GetTracks().
    /// </summary>
    private int line;
    private bool ignoreSnapUnsnap;
    /// <summary>
    /// Player position recorded by RememberOrigValue and restored by InvExecute.
    /// </summary>
    private long _origMouseTimeTime;
    private ShowSelection _selection = ShowSelection.Empty;
    private List<int> ids = new List<int>();
    private Dictionary<int, long> _origAbsTime = new Dictionary<int, long>();
    private Dictionary<int, int> _origLine = new Dictionary<int, int>();

    public MoveEventCommand()
    {
    }

    public MoveEventCommand(ShowSelection selection, int objId, long absTime, int line, bool ignoreSnapUnsnap)
    {
        this.absTime = absTime;
        this.line = line;
        this.ignoreSnapUnsnap = ignoreSnapUnsnap;
        _selection = selection;
        Timeline.GetTimelineOf(selection);
        _objId = objId;
        ids.Add(objId);
    }

    public MoveEventCommand(ShowSelection selection, int objId, List<int> ids, long absTime, int line,
        bool ignoreSnapUnsnap)
    {
        this.absTime = absTime;
        this.line = line;
        this.ignoreSnapUnsnap = ignoreSnapUnsnap;
        _selection = selection;
        Timeline timeline = Timeline.GetTimelineOf(selection);
        _objId = objId;
        foreach (int id in ids)
        {
            this.ids.Add(id);
        }

        // ids[0] throws ArgumentOutOfRangeException when the list is empty, so at least one id is
        // required.
        Timeline.GetClipOf(timeline, ids[0]);
    }

    #region IEditCommand Members

    public override string TypeName
    {
        get { return "Move effect"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(ActionContext allPropties)
    {
        return "Activate " + _selection.GetDisplayName();
    }

    #endregion

    #region IEditCommand Actions

    public override void Clear()
    {
        _selection.Reset();
        ids.Clear();
        // -1 marks the id, time and track as unset.
        _objId = -1;
        absTime = -1;
        line = -1;
        _origAbsTime.Clear();
        _origLine.Clear();
        ignoreSnapUnsnap = false;
        _origMouseTimeTime = 0;
    }

    public override void Copy(IEditCommand origValue)
    {
        // Copy adds to the lists and dictionaries without clearing them, so the target must start
        // empty, as in Clone; a repeated key would make Dictionary.Add throw.
        MoveEventCommand act = (MoveEventCommand)origValue;
        _selection = act._selection;
        foreach (int id in act.ids)
        {
            ids.Add(id);
        }

        _objId = act._objId;
        absTime = act.absTime;
        line = act.line;
        ignoreSnapUnsnap = act.ignoreSnapUnsnap;
        foreach (int id in act._origAbsTime.Keys)
        {
            _origAbsTime.Add(id, act._origAbsTime[id]);
        }

        foreach (int id in act._origLine.Keys)
        {
            _origLine.Add(id, act._origLine[id]);
        }
    }

    public override IEditCommand Clone()
    {
        MoveEventCommand rv = new MoveEventCommand();
        rv.Copy(this);
        return rv;
    }

    private long GetModelTime()
    {
        Timeline timeline = Timeline.GetTimelineOf(_selection);
        // The first id is the reference clip whose current time and track the move offsets are
        // measured from.
        TimelineEvent lineEffect = Timeline.GetClipOf(timeline, ids[0]);
        long time = lineEffect.Time;
        return time;
    }

    private int GetModelLinePos()
    {
        Timeline timeline = Timeline.GetTimelineOf(_selection);
        TimelineEvent lineEffect = Timeline.GetClipOf(timeline, ids[0]);
        EventTrack line = lineEffect.Line;
        int indexOf = timeline.GetTracks().IndexOf(line);
        return indexOf;
    }

    public override void Execute(ActionContext allPropties)
    {
        Timeline timeline = Timeline.GetTimelineOf(_selection);
        // Offset measured against the clip's current time, but added to each clip's original time.
        // Example: target 5000 and the first clip now at 3000 give 2000, so a clip recorded at
        // 1000 goes to 3000.
        long modelTime = absTime - GetModelTime();
        // Relative track delta, because MoveClip takes a shift rather than an absolute index; a
        // target of 4 with the first clip on track 1 moves every clip down 3 tracks.
        int effectiveDeltaLinePos = line - GetModelLinePos();
        foreach (int id in ids)
        {
            TimelineEvent timeLineEffect = Timeline.GetClipOf(timeline, id);
            timeLineEffect.Time = _origAbsTime[id] + modelTime;
            timeline.MoveClip(timeLineEffect, effectiveDeltaLinePos);
        }

        // When the flag is set, the range end grows or shrinks to the end of the last clip.
        if (ignoreSnapUnsnap)
        {
            timeline.SetRangeEnd(timeline.GetLatestClipEnd());
        }

        // The player is stopped and then moved to the clip named by _objId, so playback shows the
        // moved clip.
        TimelineEvent myLineEffect = Timeline.GetClipOf(timeline, this._objId);
        allPropties.RenderingContext.GetContext().StopPlayer();
        allPropties.RenderingContext.GetContext().SetWorkingTimeline(timeline);
        allPropties.RenderingContext.GetContext().UpdatePlayerPosition(myLineEffect.Time);

        timeline.SetRangeStart(0);
        timeline.GetState().TimelinePosition = myLineEffect.Time;
    }

    public override void InvExecute(ActionContext allPropties)
    {
        Timeline timeline = Timeline.GetTimelineOf(_selection);
        foreach (int id in ids)
        {
            TimelineEvent lineEffect = Timeline.GetClipOf(timeline, id);
            EventTrack line = lineEffect.Line;
            int indexOf = timeline.GetTracks().IndexOf(line);
            lineEffect.Time = _origAbsTime[id];
            // Original index minus current index gives the shift that returns the clip to its
            // recorded track.
            timeline.MoveClip(lineEffect, _origLine[id] - indexOf);
        }

        if (ignoreSnapUnsnap)
        {
            timeline.SetRangeEnd(timeline.GetLatestClipEnd());
        }

        allPropties.RenderingContext.GetContext().StopPlayer();
        allPropties.RenderingContext.GetContext().SetWorkingTimeline(timeline);
        allPropties.RenderingContext.GetContext().UpdatePlayerPosition(_origMouseTimeTime);

        timeline.SetRangeStart(0);
        timeline.GetState().TimelinePosition = _origMouseTimeTime;
    }

    /// <summary>
    /// Updates only the UI, through the new main view when there is one and otherwise the legacy
    /// main window; with no active timeline in the new view it returns early.
    /// </summary>
    public override void ExecuteCore(ActionContext allPropties)
    {
        MainView mainView = allPropties.NewMainWindow;
        if (mainView != null)
        {
            Timeline tl = mainView.MainWindowModel.ActiveTimeline;
            if (tl == null) return;

            TimelineUC2 timeline = allPropties.GetTimelineControl2(tl);
            if (timeline != null)
            {
                mainView.MainWindowModel.PreviewTime =
                    allPropties.RenderingContext.GetContext().GetPosition();
                timeline.UpdateWorkingDuration();
                timeline.StopPlayer();
                timeline.UpdateButtons();
                timeline.UpdatePlayerControls();
                timeline.Redraw();
            }

            mainView.MainWindowModel.PreviewTime =
                allPropties.RenderingContext.GetContext().GetPosition();
        }
        else
        {
            MainWindow mainWindow = allPropties.MainOpenedWindow;
            if (mainWindow != null)
            {
                Timeline tm = mainWindow.ShowsUC.SelectedShow.Timeline;
                TimelineUC timeline = allPropties.GetMainTimelineControl(tm);
                if (timeline != null)
                {
                    mainWindow.MainWindowModel.PreviewTime =
                        allPropties.RenderingContext.GetContext().GetPosition();
                    timeline.UpdateWorkingDuration();
                    timeline.StopPlayer();
                    timeline.UpdateButtons();
                    timeline.UpdatePlayerControls();
                    timeline.Redraw();
                }

                mainWindow.RedrawPreviews();
            }
        }
    }

    public override void RememberOrigValue(ActionContext allPropties)
    {
        Timeline timeline = Timeline.GetTimelineOf(_selection);
        _origMouseTimeTime = allPropties.RenderingContext.GetContext().GetPosition();
        foreach (int id in ids)
        {
            TimelineEvent lineEffect = Timeline.GetClipOf(timeline, id);
            EventTrack line = lineEffect.Line;
            int indexOf = timeline.GetTracks().IndexOf(line);
            // Dictionary.Add throws on a repeated id, so this runs once per filled state, after
            // construction or Clear.
            _origAbsTime.Add(id, lineEffect.Time);
            _origLine.Add(id, indexOf);
        }
    }

    public override bool CopyOrigValue(IEditCommand origValue)
    {
        // Only a command on the same selection with the same ids in the same order can hand over
        // its originals.
        if (!CompareProperty(origValue))
        {
            return false;
        }

        MoveEventCommand act = (MoveEventCommand)origValue;
        this._origMouseTimeTime = act._origMouseTimeTime;
        Timeline timeline = Timeline.GetTimelineOf(this._selection);

        _origAbsTime.Clear();
        _origLine.Clear();
        // Each clip is returned to the originals taken from the other command, so the following
        // Execute starts from the state before the earlier move.
        foreach (int id in act._origAbsTime.Keys)
        {
            TimelineEvent lineEffect = Timeline.GetClipOf(timeline, id);
            EventTrack line = lineEffect.Line;
            int indexOf = timeline.GetTracks().IndexOf(line);
            _origAbsTime.Add(id, act._origAbsTime[id]);
            _origLine.Add(id, act._origLine[id]);
            line = lineEffect.Line;
            // The index is read again just before MoveClip so the delta matches the clip's current
            // track.
            indexOf = timeline.GetTracks().IndexOf(line);
            lineEffect.Time = _origAbsTime[id];
            timeline.MoveClip(lineEffect, _origLine[id] - indexOf);
            if (ignoreSnapUnsnap)
            {
                timeline.SetRangeEnd(timeline.GetLatestClipEnd());
            }
        }

        return true;
    }

    public override bool CompareProperty(IEditCommand origValue)
    {
        Type myType = this.GetType();
        if (myType != origValue.GetType())
        {
            return false;
        }

        MoveEventCommand actionMove = (MoveEventCommand)origValue;
        // The selections are compared with !=, not by their contents.
        if (_selection != actionMove._selection)
        {
            return false;
        }

        if (ids.Count != actionMove.ids.Count)
        {
            return false;
        }

        // Order matters: the same ids in a different order do not match.
        for (int i = 0; i < ids.Count; i++)
        {
            if (ids[i] != actionMove.ids[i])
            {
                return false;
            }
        }

        return true;
    }

    #endregion
}
