/*
 * Two timeline editing pieces live here. FadeSettings keeps a fade-in, a main and a fade-out
 * duration in milliseconds, raises ReactiveUI change notifications when they are set, and writes
 * and reads them as XML child elements. IncreaseSceneIndexesAction is an undoable edit command
 * that removes a set of effect clips, found by clip index in the timeline of a stored selection,
 * and puts them back on undo. Its call order is RememberOrigValue first, to record each clip's
 * track, start time and duration, then Execute to remove the clips and InvExecute to restore them
 * from those records, with ExecuteCore refreshing the open windows.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml;

using FenbeRa;
using FenbeRa.Xml;

using LSS.GUI.MainWindow;
using MainWindow = LSS.GUI.MainWindow.MainWindow;
using ReactiveUI;


public sealed class FadeSettings : ReactiveObject
{
    public FadeSettings()
    {
    }

    /// <summary>
    /// Values go straight into the fields, so construction raises no notifications, and nothing
    /// checks the range here.
    /// </summary>
    public FadeSettings(
        long fade_int_duration_ms,
        long duration_ms,
        long fade_out_duration_ms)
    {
        _fadeInDurationMs = fade_int_duration_ms;
        _durationMs = duration_ms;
        _fadeOutDurationMs = fade_out_duration_ms;
    }

    public long FadeInDurationMs
    {
        get { return _fadeInDurationMs; }
        // The equality check stops a same-value assignment from notifying. A real change raises
        // three notifications, because the MsOnly mirror and the seconds value read the same
        // field.
        set
        {
            if (_fadeInDurationMs == value) return;
            _fadeInDurationMs = value;
            this.RaisePropertyChanged(nameof(FadeInDurationMs));
            this.RaisePropertyChanged(nameof(FadeInDurationMsOnly));
            this.RaisePropertyChanged(nameof(FadeInDuration));
        }
    }

    public long DurationMs
    {
        get { return _durationMs; }
        set
        {
            if (_durationMs == value) return;
            _durationMs = value;
            this.RaisePropertyChanged(nameof(DurationMs));
            this.RaisePropertyChanged(nameof(DurationMsOnly));
            this.RaisePropertyChanged(nameof(Duration));
        }
    }

    public long FadeOutDurationMs
    {
        get => _fadeOutDurationMs;

        // This setter has no equality check, so every assignment raises the three notifications
        // even when the value is unchanged.
        set
        {
            _fadeOutDurationMs = value;
            this.RaisePropertyChanged(nameof(FadeOutDurationMs));
            this.RaisePropertyChanged(nameof(FadeOutDurationMsOnly));
            this.RaisePropertyChanged(nameof(FadeOutDuration));
        }
    }

    public long FadeInDurationMsOnly => _fadeInDurationMs;
    public long DurationMsOnly => _durationMs;
    public long FadeOutDurationMsOnly => _fadeOutDurationMs;

    /// <summary>
    /// The cast to double comes before the division so fractions survive: 1500 ms gives 1.5 rather
    /// than the 1 that integer division would give.
    /// </summary>
    public double FadeInDuration => ((double)_fadeInDurationMs) / 1000;
    public double Duration => ((double)_durationMs) / 1000;
    public double FadeOutDuration => ((double)_fadeOutDurationMs) / 1000;

    /// <summary>
    /// Appends three child elements under e, each holding the value as decimal text. Their names
    /// must match the names ReadXml asks for.
    /// </summary>
    public void WriteXml(XmlSaveFile xmlSaveFile, XmlElement e)
    {
        long longVal;

        XmlUtils.AppendElement(
            xmlSaveFile.XmlDoc,
            e,
            "FadeInDurationMs",
            (longVal = FadeInDurationMs).ToString());

        XmlUtils.AppendElement(
            xmlSaveFile.XmlDoc,
            e,
            "DurationMs",
            (longVal = DurationMs).ToString());

        XmlUtils.AppendElement(
            xmlSaveFile.XmlDoc,
            e,
            "FadeOutDurationMs",
            (longVal = FadeOutDurationMs).ToString());

    }

    /// <summary>
    /// Each child node is offered to all three loaders, which write into the fields by ref, so
    /// loading raises no change notifications. A value that is not found keeps its current value,
    /// which is the 1000 ms default on a fresh instance. loadedCount counts successful loads, so
    /// the result is true once any two have been read. For example, a node with only DurationMs and
    /// FadeOutDurationMs still returns true, and a repeated element counts again.
    /// </summary>
    public bool ReadXml(XmlLoadFile xmlLoadFile, XmlNode node)
    {
        int loadedCount = 0;

        foreach (XmlNode childNode in node.ChildNodes)
        {
            XmlNode n = childNode;

            if (XmlUtils.TryToLoadInt64(
                    n,
                    "FadeInDurationMs",
                    0,
                    long.MaxValue,
                    ref _fadeInDurationMs))
                loadedCount++;

            if (XmlUtils.TryToLoadInt64(
                    n,
                    "DurationMs",
                    0, long.MaxValue,
                    ref _durationMs))
                loadedCount++;

            if (XmlUtils.TryToLoadInt64(
                    n, "FadeOutDurationMs",
                    0, long.MaxValue,
                    ref _fadeOutDurationMs))
                loadedCount++;
        }

        return loadedCount >= 2;
    }

    /// <summary>
    /// Starts from a fresh instance holding the 1000 ms defaults, then overwrites all three values
    /// through CopyFrom.
    /// </summary>
    public FadeSettings Clone()
    {
        FadeSettings ret = new FadeSettings();
        ret.CopyFrom(this);
        return ret;
    }

    /// <summary>
    /// This goes through the setters, so listeners on this instance get notifications.
    /// </summary>
    public void CopyFrom(FadeSettings source)
    {
        DurationMs = source.DurationMs;
        FadeInDurationMs = source._fadeInDurationMs;
        FadeOutDurationMs = source._fadeOutDurationMs;
    }

    // The names the overlay scene command calls.
    public void Save(XmlSaveFile xmlSaveFile, XmlElement e) => WriteXml(xmlSaveFile, e);
    public bool Load(XmlLoadFile xmlLoadFile, XmlNode node) => ReadXml(xmlLoadFile, node);

    long _fadeInDurationMs = 1000;
    long _durationMs = 1000;
    long _fadeOutDurationMs = 1000;
}

public sealed class IncreaseSceneIndexesAction : IEditCommand
{
    public IncreaseSceneIndexesAction()
    {
    }

    /// <summary>
    /// Only the clip index of the effect's parent event is kept. Execute and Copy look the effect
    /// up again by that index.
    /// </summary>
    public IncreaseSceneIndexesAction(
        ShowSelection selection,
        Effect eff,
        bool update)
    {
        TimelineEvent lssEvent = eff.ParentEvent;

        _showSelection = selection;

        _updateFrames = update;

        int lssEventIdx = -1;
        Timeline.TryGetClipIndex(out lssEventIdx, lssEvent);

        effIdxs.Insert(0, lssEventIdx);
    }

    /// <summary>
    /// Each index is inserted before the first stored index that is smaller, which keeps effIdxs in
    /// descending order. With [7, 3] and a new 5, j stops at 1 and the list becomes [7, 5, 3]. An
    /// index equal to one already stored goes after it.
    /// </summary>
    public IncreaseSceneIndexesAction(
        ShowSelection selection, 
        IList<Effect> eft,
        bool update)
    {
        _showSelection = selection;

        _updateFrames = update;
        int j;

        foreach(Effect effect in eft)
        {
            TimelineEvent lssEvent = effect.ParentEvent;
            int idx;
            Timeline.TryGetClipIndex(out idx, lssEvent);
            for (j = 0; j < effIdxs.Count; j++)
            {
                if (effIdxs[j] < idx)
                    break;
            }

            effIdxs.Insert(j, idx);
        }
    }

    public override string TypeName => "Move effect";

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// _removeEffName is set only by Copy, and only when exactly one index is copied. A
    /// single-index command that was never copied therefore describes itself as "".
    /// </summary>
    public override string GenerateDescription(ActionContext primAndGui)
    {
        if (_removeEffName != "")
            return "Remove " + _removeEffName;

        if (1 < effIdxs.Count)
            return "Remove effects";

        return "";
    }

    public override void Clear()
    {
        _showSelection.Reset();
        _updateFrames = false;
        _origIdxs.Clear();
        _lssEventIdxs.Clear();
        _startTimes.Clear();
        _durations.Clear();
        _removeEffName = "";
    }

    /// <summary>
    /// The cast throws if src is another command type. Each effect is looked up by index in the
    /// live timeline, so this must run while the clips are still in place. The source's maps are
    /// read by the same indexes, so RememberOrigValue must already have run on the source, and
    /// Dictionary.Add throws if an index repeats.
    /// </summary>
    public override void Copy(IEditCommand src)
    {
        Clear();

        IncreaseSceneIndexesAction srcAnimCmd = (IncreaseSceneIndexesAction)src;

        _showSelection = srcAnimCmd._showSelection;
        _updateFrames = srcAnimCmd._updateFrames;

        Timeline lyrManager = 
            Timeline.GetTimelineOf(_showSelection);

        TimelineEvent lssEvent;

        Effect eff;

        foreach (int eidx in srcAnimCmd.effIdxs)
        {
            lssEvent =
                Timeline.GetClipOf(
                    lyrManager,
                    eidx);

            eff = lssEvent.Effect;

            if (_removeEffName == "" && 
                srcAnimCmd.effIdxs.Count == 1)
                _removeEffName = eff.Name;

            effIdxs.Add(eidx);
            _lssEventIdxs.Add(eidx, srcAnimCmd._lssEventIdxs[eidx]);
            _startTimes.Add(eidx, srcAnimCmd._startTimes[eidx]);
            _durations.Add(eidx, srcAnimCmd._durations[eidx]);
        }
    }

    public override IEditCommand Clone()
    {
        IncreaseSceneIndexesAction ret = new IncreaseSceneIndexesAction();
        ret.Copy(this);
        return ret;
    }

    /// <summary>
    /// The indexes come from the keys of _origIdxs, which Execute fills and InvExecute empties.
    /// </summary>
    public void GetRemovedIds(
        out ShowSelection selection,
        List<int> lssEvtIdxs)
    {
        int val;

        selection = _showSelection;
        lssEvtIdxs = new List<int>();

        foreach (int origIdx in _origIdxs.Keys)
        {
            val = origIdx;
            lssEvtIdxs.Add(val);

        }
    }

    /// <summary>
    /// Returns true when the first index is greater, an ordering by descending index like that of
    /// effIdxs.
    /// </summary>
    public bool CompareTimeKeys(
        SlotInfo slot1,
        SlotInfo slot2)
    {
        return slot1.Index > slot2.Index;
    }

    public bool CompareLayerKeys(
        SceneSegment seg1,
        SceneSegment seg2)
    {
        return seg1.Index > seg2.Index;
    }

    /// <summary>
    /// Every clip is resolved before RemoveEffects runs, so all stored indexes are read against the
    /// timeline as it was before the removal. _origIdxs.Add throws if Execute runs twice without
    /// InvExecute in between.
    /// </summary>
    public override void Execute(ActionContext primAndGui)
    {
        Timeline lyrMngr = Timeline.GetTimelineOf(_showSelection);

        List<Effect> lyrList = new List<Effect>();

        TimelineEvent lssEvent;

        foreach (int eidx in effIdxs)
        {
            lssEvent =
                Timeline.GetClipOf(lyrMngr, eidx);

            _origIdxs.Add(eidx, lssEvent.Effect);
            lyrList.Add(lssEvent.Effect);
        }

        lyrMngr.RemoveEffects(lyrList, false);

        // The range end is moved to the latest remaining clip end, so the timeline length follows
        // the removal.
        if (_updateFrames)
        {
            lyrMngr.SetRangeEnd(
                lyrMngr.GetLatestClipEnd());
        }
    }

    public override void InvExecute(
        ActionContext primAndGui)
    {
        int i, j;

        Timeline lyrMngr =
            Timeline.GetTimelineOf(_showSelection);

        List<int> evtIdxs = new List<int>();
        List<Effect> effList = new List<Effect>();

        List<int> lineIdxs = new List<int>();
        List<long> vals1 = new List<long>();
        List<long> vals2 = new List<long>();

        // Walking from the end turns the descending list ascending: [7, 5, 3] gives 3, 5, 7. The
        // five lists stay parallel, so entry k of each describes the same clip.
        for (i = effIdxs.Count - 1; 0 <= i; i--)
        {
            j = effIdxs[i];

            evtIdxs.Add(j);
            effList.Add(_origIdxs[j]);
            lineIdxs.Add(_lssEventIdxs[j]);
            vals1.Add(_startTimes[j]);
            vals2.Add(_durations[j]);
        }

        // Emptying _origIdxs lets a later Execute add the same indexes again.
        _origIdxs.Clear();
        
        lyrMngr.AddClipsOrdered(
            effList,
            evtIdxs,
            lineIdxs,
            vals1,
            vals2);

        if (_updateFrames)
        {
            lyrMngr.SetRangeEnd(lyrMngr.GetLatestClipEnd());
        }
    }

    /// <summary>
    /// The two windows are refreshed independently of each other. The old window's timeline is
    /// taken from its selected show, not from _showSelection.
    /// </summary>
    public override void ExecuteCore(
        ActionContext primAndGui)
    {
        MainWindow mainWin = primAndGui.MainOpenedWindow;

        if (mainWin != null)
        {
            Timeline lyrMngr =
                mainWin.ShowsUC.SelectedShow.Timeline;

            TimelineUC tlUC = primAndGui.GetMainTimelineControl(lyrMngr);

            if (tlUC != null)
            {
                tlUC.Editor.ResetMouseMoving();
                tlUC.UpdateWorkingDuration();
                tlUC.StopPlayer();
                tlUC.Redraw();
            }

            mainWin.RedrawPreviews();
        }

        var mainView = primAndGui.NewMainWindow;

        if (mainView != null)
        {
            mainView.MainWindowModel.PreviewTime = primAndGui.RenderingContext.GetGlobalFrame().GetTime();
        }
    }

    /// <summary>
    /// This must run before Execute, since it reads clips by an index that Execute removes, and
    /// InvExecute reads these three maps for every index. A second call throws from Dictionary.Add.
    /// </summary>
    public override void RememberOrigValue(
        ActionContext primAndGui)
    {
        Timeline lyrMngr = 
            Timeline.GetTimelineOf(_showSelection);

        TimelineEvent lssEvent;

        Effect eff;

        int lineIdx;

        foreach (int eidx in effIdxs)
        {
            lssEvent =
                Timeline.GetClipOf(lyrMngr, eidx);

            eff = lssEvent.Effect;
            lineIdx = lyrMngr.GetTracks().IndexOf(lssEvent.Line);

            _lssEventIdxs.Add(eidx, lineIdx);
            _startTimes.Add(eidx, lssEvent.Time);
            _durations.Add(eidx, lssEvent.Duration);
        }
    }


    ShowSelection _showSelection = ShowSelection.Empty;
    bool _updateFrames = false; 

    /// <summary>
    /// Clip indexes that serve as keys for all four maps. The list constructor keeps them in
    /// descending order.
    /// </summary>
    List<int> effIdxs = new List<int>();
    /// <summary>
    /// Maps a clip index to the effect Execute removed from it, so that InvExecute can add the same
    /// effect back.
    /// </summary>
    Dictionary<int, Effect> _origIdxs = new Dictionary<int, Effect>();
    Dictionary<int, int> _lssEventIdxs = new Dictionary<int, int>();
    Dictionary<int, long> _startTimes = new Dictionary<int, long>();
    Dictionary<int, long> _durations = new Dictionary<int, long>();
    string _removeEffName = "";
}
