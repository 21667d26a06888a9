/*
 * Records one move of a timeline event (its new time, duration and line index) as an undoable
 * edit. RememberOrigValue must run before Execute and InvExecute, because both move the element by
 * the difference between the stored target and original line indexes rather than to an absolute
 * line. Execute and InvExecute write the element and then reset the rendering context's cache,
 * timeline and preview time. ExecuteCore then redraws whichever main window design is open.
 * CompareProperty and CopyOrigValue let a later move of the same element on the same selection
 * take over the first move's original values.
 */
global using MoveResizeEventCommand = MoveEffect;
using System;

public sealed class MoveEffect : CommandBase2
{
    /// <summary>
    /// Identifies the moved element within the timeline; together with _timeline it is all that
    /// CompareProperty matches on.
    /// </summary>
    int _lineID = -1;
    ShowSelection _timeline = ShowSelection.Empty;
    long _time = -1;
    long _duration = -1;
    /// <summary>
    /// _time, _duration and _index are the target values, and the _prev fields below hold the
    /// values from before the move; every one starts at -1 until it is set.
    /// </summary>
    int _index = -1;

    long _prevTime = -1;
    long _prevDuration = -1;
    int _prevIndex = -1;
    long _prevPreviewTime = -1;

    /// <summary>
    /// When set, Execute, InvExecute and CopyOrigValue also call SetUpdateLink with the timeline's
    /// current update index.
    /// </summary>
    bool _deep = false;

    public MoveEffect()
    {
        
    }

    public MoveEffect(ShowSelection  timeline, int lineID, long time, long duration, int index, bool deep)
    {
        _time = time;
        _index = index;
        _duration = duration;
        _deep = deep;

        _lineID = lineID;
        _timeline = timeline;
        Timeline.FromSelection(_timeline);
    }

    public override string TypeName => "Move effect";
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _lineID = -1;
        _timeline.Clear();
        _time = -1;
        _duration = -1;
        _index = -1;
        _prevTime = -1;
        _prevDuration = -1;
        _prevIndex = -1;
        _prevPreviewTime = 0;
        _deep = false;
    }

    public override void Copy(CommandBase2 action)
    {
        MoveEffect actH = (MoveEffect)action;

        _timeline = actH._timeline;

        _lineID = actH._lineID;
        _timeline = actH._timeline;
        _time = actH._time;
        _index = actH._index;
        _duration =actH._duration;
        _prevTime = actH._prevTime;
        _prevDuration = actH._prevDuration;
        _prevIndex = actH._prevIndex;
        _prevPreviewTime = actH._prevPreviewTime;
        _deep = actH._deep;
    }

    public override CommandBase2 Clone()
    {
        MoveEffect act = new MoveEffect();
        act.Copy(this);
        return act;
    }

//Execute
    public override void Execute(MainViewModel manager)
    {
        Timeline timeline = Timeline.FromSelection(_timeline);

        TimelineEvent element = Timeline.GetElement(timeline, _lineID);

        element.Time = _time;
        element.Duration = _duration;
        
        // The move is relative: with _prevIndex 2 and _index 5 the element is shifted by 3, and
        // InvExecute shifts it by -3, so the element must still be on the line RememberOrigValue
        // saw.
        timeline.MoveElement(element, _index - _prevIndex);

        if (_deep)
        {
            timeline.SetUpdateLink(timeline.GetUpdateIndex());
        }
       
        manager.RenderingContext.GetCS().ClearCache();
        manager.RenderingContext.GetCS().SetTimeline(timeline);
        manager.RenderingContext.GetCS().SetIntTime(element.Time);
        
        timeline.SetTimeToUpdate(0);
        timeline.GetTimeSettings().NewDefaultTime = element.Time;
    }

    public override void InvExecute(MainViewModel manager)
    {
        Timeline timeline = Timeline.FromSelection(_timeline);

        TimelineEvent element = Timeline.GetElement(timeline, _lineID);

        element.Time = _prevTime;
        element.Duration = _prevDuration;

        timeline.MoveElement(element, _prevIndex - _index);

        if (_deep)
        {
            timeline.SetUpdateLink(timeline.GetUpdateIndex());
        }

        manager.RenderingContext.GetCS().ClearCache();
        manager.RenderingContext.GetCS().SetTimeline(timeline);
        // Undo restores the preview position saved before the move, not the element's old time,
        // whereas Execute moves the preview to the element's new time.
        manager.RenderingContext.GetCS().SetIntTime(_prevPreviewTime);

        timeline.SetTimeToUpdate(0);
        timeline.GetTimeSettings().NewDefaultTime = _prevPreviewTime;
    }

    /// <summary>
    /// Refreshes the UI after the data change. In the new design it reads the active timeline and
    /// copies the rendering context's time into the window model's PreviewTime; with no active
    /// timeline it returns before touching anything.
    /// </summary>
    public override void ExecuteCore(MainViewModel manager)
    {
        if (manager.NewMainWindow is LSS.GUI.NewDesign.MainWindow.MainView nmw)
        {
            Timeline timeline = nmw.MainWindowModel.ActiveTimeline;
            if (timeline == null)
            {
                return;
            }

            LSS.GUI.NewDesign.Timeline2.TimelineUC2 tUC = manager.GetNewDesignTimeline(timeline);

            if (tUC != null)
            {
                nmw.MainWindowModel.PreviewTime = manager.RenderingContext.GetCS().GetIntTime();
                tUC.UpdateWorkingDuration();
                tUC.StopPlayer();
                tUC.UpdateButtons();
                tUC.UpdatePlayerControls();
                tUC.Redraw();
            }
            // PreviewTime is set again outside the tUC check, so the preview time is updated even
            // when no timeline control is found.
            nmw.MainWindowModel.PreviewTime = manager.RenderingContext.GetCS().GetIntTime();
        }
        else
        {
            LSS.GUI.MainWindow.MainWindow mw = manager.MainOpenedWindow;
            if (mw != null)
            {
                Timeline timeline = mw.ShowsUC.SelectedShow.Timeline;

                LSS.GUI.MainWindow.TimelineUC tUC = manager.GetMainWindowTimeline(timeline);

                if (tUC != null)
                {
                    mw.MainWindowModel.PreviewTime = manager.RenderingContext.GetCS().GetIntTime();
                    tUC.UpdateWorkingDuration();
                    tUC.StopPlayer();
                    tUC.UpdateButtons();
                    tUC.UpdatePlayerControls();
                    tUC.Redraw();
                }

                // In the older window the preview time is set only when a timeline control exists,
                // but the previews are redrawn either way.
                mw.RedrawPreviews();
            }
        }
    }

    public override void RememberOrigValue(MainViewModel manager)
    {
        Timeline timeline = Timeline.FromSelection(_timeline);
        // This is the preview position InvExecute restores.
        _prevPreviewTime = manager.RenderingContext.GetCS().GetIntTime();
           
        TimelineEvent element = Timeline.GetElement(timeline, _lineID);
        var line = element.Line;
        // The original line index is the position of the element's line in the timeline's line
        // list; Execute and InvExecute move relative to it.
        int index = timeline.GetLines().IndexOf(line);

        _prevTime = element.Time;
        _prevDuration = element.Duration;
       
        _prevIndex = index;
    }

    /// <summary>
    /// Merges an earlier move of the same element into this one. This command keeps its own target
    /// values but adopts the earlier command's original time, duration, index and preview time, so
    /// one undo returns the element to its state before both moves. It returns false and changes
    /// nothing when CompareProperty rejects the other command.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 action)
    {
        if (!CompareProperty(action))
        {
            return false;
        }

        MoveEffect actMove = action as MoveEffect;
        _prevPreviewTime = actMove._prevPreviewTime;

  
        Timeline timeline = Timeline.FromSelection(_timeline);

        TimelineEvent element = Timeline.GetElement(timeline, _lineID);
        var line = element.Line;
        int index = timeline.GetLines().IndexOf(line);

        // First moves the element from its current line back to the earlier command's original
        // line.
        timeline.MoveElement(element, actMove._prevIndex - index);

        _prevTime = actMove._prevTime;
        _prevDuration = actMove._prevDuration;
        _prevIndex = actMove._prevIndex;

        // The index is recomputed because the move above may have changed the element's line.
        line = element.Line;
        index = timeline.GetLines().IndexOf(line);

        element.Time = _prevTime;

        timeline.MoveElement(element, _prevIndex - index);

        if (_deep)
        {
            timeline.SetUpdateLink(timeline.GetUpdateIndex());
        }

        return true;
    }

    /// <summary>
    /// Matches only when the other command is also a MoveEffect on the same selection and the same
    /// element line ID; times and indexes are not compared.
    /// </summary>
    public override bool CompareProperty(CommandBase2 action)
    {
        if (GetType() != action.GetType())
        {
            return false;
        }
      
        var act = (MoveEffect)action;

        if(_timeline != act._timeline)
        {
            return false;
        }

        if (_lineID != act._lineID)
        {
            return false;
        }

        return true;
    }
}
