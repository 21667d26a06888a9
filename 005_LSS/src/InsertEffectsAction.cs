/*
 * Undoable insertion of one or more effects into the timeline chosen by a show selection. Each
 * effect is described by the entries at the same position in four parallel lists: effect, row,
 * start and length. Execute records indices from GetAppendedIndices and then adds the clips, while
 * InvExecute finds those clips by index and removes their effects. ExecuteCore refreshes the
 * timeline view, the previews and the preview time. Optionally, both directions also move the
 * timeline's range end to the latest clip end.
 */
using System.Collections.Generic;

public sealed class InsertEffectsAction : IEditCommand
{
    private bool _updateRangeEnd;
    private ShowSelection _selection = ShowSelection.Empty;
    private List<Effect> _effects = new List<Effect>();
    private List<int> _rows = new List<int>();
    private List<long> _starts = new List<long>();
    private List<long> _lengths = new List<long>();
    /// <summary>
    /// InvExecute uses these clip indices to find the inserted clips; without them, undo could not
    /// locate what Execute added.
    /// </summary>
    private List<int> _insertedIndices = new List<int>();

    public InsertEffectsAction()
    {
    }

    /// <summary>
    /// This form computes the indices at construction, from the timeline as it is at that moment;
    /// Execute recomputes them anyway.
    /// </summary>
    public InsertEffectsAction(ShowSelection selection, Effect effect, int row, long start, long length, bool updateRangeEnd)
    {
        _selection = selection;
        _effects.Add(effect);
        _rows.Add(row);
        _starts.Add(start);
        _lengths.Add(length);
        _updateRangeEnd = updateRangeEnd;
        var timeline = Timeline.GetTimelineOf(_selection);
        _insertedIndices = timeline.GetAppendedIndices(_rows, _starts);
    }

    /// <summary>
    /// Entries are taken by position from effects, so rows, starts and lengths need at least
    /// effects.Count items or indexing throws. No indices are computed here; the first Execute
    /// supplies them.
    /// </summary>
    public InsertEffectsAction(ShowSelection selection, List<Effect> effects, List<int> rows, List<long> starts, List<long> lengths, bool updateRangeEnd)
    {
        _selection = selection;
        _updateRangeEnd = updateRangeEnd;
        for (var i = 0; i < effects.Count; ++i)
        {
            _effects.Add(effects[i]);
            _rows.Add(rows[i]);
            _starts.Add(starts[i]);
            _lengths.Add(lengths[i]);
        }
    }

    public override string TypeName
    {
        get { return "InsertEffects"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    /// <summary>
    /// One effect shows its runtime type name, several effects give a fixed text, and an empty list
    /// gives an empty string.
    /// </summary>
    public override string GenerateDescription(ActionContext context)
    {
        if (_effects.Count == 1)
        {
            var effect = _effects[0];
            return "Insert " + effect.GetType();
        }

        else if (_effects.Count > 1)
        {
            return "Insert effects";
        }

        return "";
    }

    public override void Clear()
    {
        _selection.Reset();
        _insertedIndices.Clear();
        _updateRangeEnd = false;
        _effects.Clear();
        _rows.Clear();
        _starts.Clear();
        _lengths.Clear();
    }

    /// <summary>
    /// Carries over the inserted indices and the parallel lists, so a clone can undo the same
    /// clips. Each effect is stored as the result of calling __n3e7e1b4293671705af519192 on the
    /// source's effect.
    /// </summary>
    public override void Copy(IEditCommand other)
    {
        Clear();
        var source = (InsertEffectsAction) other;
        _selection = source._selection;
        _updateRangeEnd = source._updateRangeEnd;
        foreach (var index in source._insertedIndices)
        {
            _insertedIndices.Add(index);
        }

        for (var i = 0; i < source._effects.Count; ++i)
        {
            _effects.Add(source._effects[i].__n3e7e1b4293671705af519192());
            _rows.Add(source._rows[i]);
            _starts.Add(source._starts[i]);
            _lengths.Add(source._lengths[i]);
        }
    }

    public override IEditCommand Clone()
    {
        var copy = new InsertEffectsAction();
        copy.Copy(this);
        return copy;
    }

    public override void Execute(ActionContext context)
    {
        var timeline = Timeline.GetTimelineOf(_selection);
        // The indices are taken before AddClips runs, while the new clips are not yet in the
        // timeline.
        _insertedIndices.Clear();
        _insertedIndices = timeline.GetAppendedIndices(_rows, _starts);
        // Every run gives the timeline fresh results of __n3e7e1b4293671705af519192, not the
        // stored list entries.
        var effects = new List<Effect>();
        foreach (var effect in _effects)
        {
            effects.Add(effect.__n3e7e1b4293671705af519192());
        }

        timeline.AddClips(effects, _rows, _starts, _lengths);
        if (_updateRangeEnd)
        {
            timeline.SetRangeEnd(timeline.GetLatestClipEnd());
        }
    }

    public override void InvExecute(ActionContext context)
    {
        var timeline = Timeline.GetTimelineOf(_selection);
        var effects = new List<Effect>();
        // Every index is resolved to its clip first, and then all the effects are removed in one
        // call.
        for (var i = 0; i < _insertedIndices.Count; ++i)
        {
            var clip = Timeline.GetClipOf(timeline, _insertedIndices[i]);
            effects.Add(clip.Effect);
        }

        timeline.RemoveEffects(effects, true);
        effects.Clear();
        if (_updateRangeEnd)
        {
            timeline.SetRangeEnd(timeline.GetLatestClipEnd());
        }
    }

    /// <summary>
    /// Refreshes whichever window objects the context holds; each one is skipped when null, so this
    /// works with either window, both or neither open.
    /// </summary>
    public override void ExecuteCore(ActionContext context)
    {
        var mainWindow = context.MainOpenedWindow;
        if (mainWindow != null)
        {
            var timeline = mainWindow.ShowsUC.SelectedShow.Timeline;
            var timelineUC = context.hvs(timeline);
            if (timelineUC != null)
            {
                timelineUC.UpdateWorkingDuration();
                timelineUC.Redraw();
            }

            mainWindow.RedrawPreviews();
        }

        var mainView = context.NewMainWindow;
        if (mainView != null)
        {
            mainView.MainWindowModel.PreviewTime = context.RenderingContext.dpj().klc();
        }
    }
}
