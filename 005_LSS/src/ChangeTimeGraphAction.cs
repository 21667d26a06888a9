/*
 * An undoable edit command that applies a stored set of new settings to one effect's time graph
 * and puts back captured old settings on undo. The target is kept as a timeline reference plus
 * event and effect indices, not as a reference to the graph. These are looked up again on every
 * Execute, InvExecute and RememberOrigValue call. RememberOrigValue or CopyOrigValue must fill the
 * old fields before InvExecute, or undo writes the zeros and Constant types left by Clear. After
 * each change, both directions refresh the main window that is present, and the new-design window
 * takes precedence.
 */
using LSS.Data.Timelines;
using LSS.GUI.NewDesign.Timeline2;

public sealed class ChangeTimeGraphAction : CommandBase2
{
    /// <summary>
    /// Values written into the graph by Execute; only the full constructor, Copy and Clear set
    /// them.
    /// </summary>
    double newTimeInSec;
    double newTimeOutSec;
    double newValueIn;
    double newValueOut;
    TimeGraphOutsideType newTypeIn;
    TimeGraphOutsideType newTypeOut;

    /// <summary>
    /// Values written back by InvExecute; only RememberOrigValue, CopyOrigValue, Copy and Clear set
    /// them.
    /// </summary>
    double oldTimeInSec;
    double oldTimeOutSec;
    double oldValueIn;
    double oldValueOut;
    TimeGraphOutsideType oldTypeIn;
    TimeGraphOutsideType oldTypeOut;

    string newLutTextureFile = "";

    /// <summary>
    /// Target location; Empty and -1 mean unset, and only the full constructor and Copy give them
    /// real values.
    /// </summary>
    ShowSelection timelineRefId = ShowSelection.Empty;
    int eventIndex = -1;
    int effectIndex = -1;

    /// <summary>
    /// Leaves the target unset; Clone uses it and then fills every field through Copy.
    /// </summary>
    public ChangeTimeGraphAction()
    {
    }

    /// <summary>
    /// Sets only the texture file name, so the target stays at Empty and -1 and the graph values
    /// stay at their defaults.
    /// </summary>
    public ChangeTimeGraphAction(string lutTexture)
    {
        this.newLutTextureFile = lutTexture;
    }

    public ChangeTimeGraphAction(TimeGraphEffect effectInfo,
                                 double newTimeInSec, double newTimeOutSec, double newValueIn, double newValueOut,
                                 TimeGraphOutsideType newTypeIn, TimeGraphOutsideType newTypeOut,
                                 string lutTexture)
    {
        // Walks from the effect to its parent event and timeline so that all three can be stored
        // as ids and indices for later lookup.
        var eventInfo = effectInfo.Effect.ParentEvent;
        var tl = eventInfo.Timeline;

        Timeline.GetTimelineData(out timelineRefId, tl);
        Timeline.GetEventData(out eventIndex, eventInfo);
        this.effectIndex = effectInfo.Effect.GetIndexIn(effectInfo);

        this.newTimeInSec = newTimeInSec;
        this.newTimeOutSec = newTimeOutSec;
        this.newValueIn = newValueIn;
        this.newValueOut = newValueOut;
        this.newTypeIn = newTypeIn;
        this.newTypeOut = newTypeOut;
        this.newLutTextureFile = lutTexture;
    }

    public override string TypeName
    {
        get
        {
            return "Change time graph";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    /// <summary>
    /// Returns every field to the state of the parameterless constructor, with both outside types
    /// at Constant.
    /// </summary>
    public override void Clear()
    {
        this.timelineRefId.Clear();
        this.eventIndex = -1;
        this.effectIndex = -1;
        this.newTimeInSec = 0;
        this.newTimeOutSec = 0;
        this.newValueIn = 0;
        this.newValueOut = 0;
        this.newTypeIn = TimeGraphOutsideType.Constant;
        this.newTypeOut = TimeGraphOutsideType.Constant;
        this.newLutTextureFile = "";

        this.oldTimeInSec = 0;
        this.oldTimeOutSec = 0;
        this.oldValueIn = 0;
        this.oldValueOut = 0;
        this.oldTypeIn = TimeGraphOutsideType.Constant;
        this.oldTypeOut = TimeGraphOutsideType.Constant;
    }

    public override void Copy(CommandBase2 src)
    {
        this.Clear();

        // A hard cast, so passing any other command type throws InvalidCastException.
        ChangeTimeGraphAction srcOperation = (ChangeTimeGraphAction)src;

        this.timelineRefId = srcOperation.timelineRefId;
        this.eventIndex = srcOperation.eventIndex;
        this.effectIndex = srcOperation.effectIndex;

        this.newTimeInSec = srcOperation.newTimeInSec;
        this.newTimeOutSec = srcOperation.newTimeOutSec;
        this.newValueIn = srcOperation.newValueIn;
        this.newValueOut = srcOperation.newValueOut;
        this.newTypeIn = srcOperation.newTypeIn;
        this.newTypeOut = srcOperation.newTypeOut;
        this.newLutTextureFile = srcOperation.newLutTextureFile;

        this.oldTimeInSec = srcOperation.oldTimeInSec;
        this.oldTimeOutSec = srcOperation.oldTimeOutSec;
        this.oldValueIn = srcOperation.oldValueIn;
        this.oldValueOut = srcOperation.oldValueOut;
        this.oldTypeIn = srcOperation.oldTypeIn;
        this.oldTypeOut = srcOperation.oldTypeOut;
    }

    public override CommandBase2 Clone()
    {
        // Clone goes through Copy, so Copy must carry every field added to this class or clones
        // will lose it.
        ChangeTimeGraphAction command = new ChangeTimeGraphAction();
        command.Copy(this);
        return command;
    }

    public override void Execute(MainViewModel form)
    {
        // Resolves the target by id on each call; none of the three lookups is checked for null
        // before use.
        var tl = Timeline.FindTimelineById(this.timelineRefId);
        var eventInfo = Timeline.FindEventById(tl, this.eventIndex);
        var effectInfo = eventInfo.Effect.FindEffectById(effectIndex);

        var timeGraph = effectInfo.GetGraph();

        timeGraph.SetTimeIn(this.newTimeInSec);
        timeGraph.SetMaxValue(this.newTimeOutSec);
        timeGraph.SetSpacing(this.newValueIn);
        timeGraph.SetOffset(this.newValueOut);
        timeGraph.SetTypeIn(this.newTypeIn);
        timeGraph.SetTypeOut(this.newTypeOut);

        var newMainWindow = form.NewMainWindow;

        // The new-design window is handled first and returns early, so the classic window is not
        // refreshed when both are present.
        if (newMainWindow != null)
        {
            TimelineUC2 timelineUC2 = form.GetNewDesignTimeline(tl);

            if (timelineUC2 != null)
            {
                // Graph controls are refreshed only while the graph window is open; the timeline
                // is redrawn either way.
                if (timelineUC2.GraphWindow.IsOpened)
                {
                    timelineUC2.GraphWindow.UpdateControls();
                    timelineUC2.GraphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
                }

                timelineUC2.Redraw();
            }

            // Sets the preview time from the transition renderer's current seek position so the
            // preview reflects the edited graph.
            newMainWindow.MainWindowModel.PreviewTime = form.RenderingContext.GetTransitionRenderer().GetSeekPosition();
            return;
        }

        var mainOpenedWindow = form.MainOpenedWindow;

        if (mainOpenedWindow != null)
        {
            if (mainOpenedWindow.MainWindowModel.ActiveTimelineUC != null)
            {
                var graphWindow = mainOpenedWindow.MainWindowModel.ActiveTimelineUC.GraphWindow;

                // This path tests the graph window for null instead of checking IsOpened.
                if (graphWindow != null)
                {
                    graphWindow.UpdateControls();
                    graphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
                }

                mainOpenedWindow.MainWindowModel.ActiveTimelineUC.Redraw();
            }

            mainOpenedWindow.RedrawPreviews();
        }
    }

    /// <summary>
    /// Mirrors Execute with the old values and the same refresh sequence, so an edit to one refresh
    /// path should be made in both.
    /// </summary>
    public override void InvExecute(MainViewModel form)
    {
        var tl = Timeline.FindTimelineById(this.timelineRefId);
        var eventInfo = Timeline.FindEventById(tl, eventIndex);
        var effectInfo = eventInfo.Effect.FindEffectById(effectIndex);

        TimeGraph timeGraph = effectInfo.GetGraph();

        timeGraph.SetTimeIn(this.oldTimeInSec);
        timeGraph.SetMaxValue(this.oldTimeOutSec);
        timeGraph.SetSpacing(this.oldValueIn);
        timeGraph.SetOffset(this.oldValueOut);
        timeGraph.SetTypeIn(this.oldTypeIn);
        timeGraph.SetTypeOut(this.oldTypeOut);

        var newMainWindow = form.NewMainWindow;

        if (newMainWindow != null)
        {
            TimelineUC2 timelineUC2 = form.GetNewDesignTimeline(tl);

            if (timelineUC2 != null)
            {
                if (timelineUC2.GraphWindow.IsOpened)
                {
                    timelineUC2.GraphWindow.UpdateControls();
                    timelineUC2.GraphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
                }

                timelineUC2.Redraw();
            }

            newMainWindow.MainWindowModel.PreviewTime = form.RenderingContext.GetTransitionRenderer().GetSeekPosition();
            return;
        }

        var mainOpenedWindow = form.MainOpenedWindow;

        if (mainOpenedWindow != null)
        {
            if (mainOpenedWindow.MainWindowModel.ActiveTimelineUC != null)
            {
                var graphWindow = mainOpenedWindow.MainWindowModel.ActiveTimelineUC.GraphWindow;

                if (graphWindow != null)
                {
                    graphWindow.UpdateControls();
                    graphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
                }

                mainOpenedWindow.MainWindowModel.ActiveTimelineUC.Redraw();
            }

            mainOpenedWindow.RedrawPreviews();
        }
    }

    /// <summary>
    /// Reads the graph's current state into the old fields; calling it after Execute would capture
    /// the newly applied values instead of the pre-edit ones.
    /// </summary>
    public override void RememberOrigValue(MainViewModel form)
    {
        // Uses the lookup overload that takes the timeline reference directly, rather than
        // resolving the timeline first.
        TimelineEvent eventInfo = Timeline.FindEventById(this.timelineRefId, eventIndex);
        TimeGraphEffect effectInfo = eventInfo.Effect.FindEffectById(effectIndex);
        TimeGraph timeGraph = effectInfo.GetGraph();

        this.oldTimeInSec = timeGraph.GetMaxValue();
        this.oldTimeOutSec = timeGraph.GetBaseLevel();
        this.oldValueIn = timeGraph.GetStartTime();
        this.oldValueOut = timeGraph.GetEndTime();
        this.oldTypeIn = timeGraph.GetTypeIn();
        this.oldTypeOut = timeGraph.GetTypeOut();
    }

    /// <summary>
    /// Takes over the old values of another command aimed at the same effect; returns false and
    /// changes nothing when CompareProperty fails.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 src)
    {
        if (this.CompareProperty(src) == true)
        {
            ChangeTimeGraphAction op = (ChangeTimeGraphAction)src;

            this.oldTimeInSec = op.oldTimeInSec;
            this.oldTimeOutSec = op.oldTimeOutSec;
            this.oldValueIn = op.oldValueIn;
            this.oldValueOut = op.oldValueOut;
            this.oldTypeIn = op.oldTypeIn;
            this.oldTypeOut = op.oldTypeOut;

            return true;
        }

        return false;
    }

    /// <summary>
    /// Checks if the point editing is from the same Timeline/Event/Effect.
    /// </summary>
    public override bool CompareProperty(CommandBase2 src)
    {
        // Requires the exact runtime type, so a derived type would not match, although the sealed
        // class rules that out.
        if (src.GetType() != this.GetType()) { return false; }

        ChangeTimeGraphAction srcOperation = (ChangeTimeGraphAction)src;

        // All three of timeline, event index and effect index must match; the new values and
        // texture file take no part in the comparison.
        return (srcOperation.timelineRefId == this.timelineRefId && this.eventIndex == srcOperation.eventIndex && this.effectIndex == srcOperation.effectIndex);
    }
}
