/*
 * Switches a timeline's interval between automatic and custom mode as an undoable edit command.
 * The constructor fixes the target start and end, and RememberOrigValue snapshots the timeline's
 * current mode and range. Execute applies the target values and InvExecute the snapshot, both
 * through the time manager, and RefreshViews updates the open windows afterwards.
 * RememberOrigValue has to run before InvExecute, since the original start and end otherwise keep
 * their initial -1, or 0 after Clear.
 */
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;

public sealed class SetTimelineIntervalAction : IEditCommand
{
    #region Properties
    ShowSelection Selection = ShowSelection.Empty;
    IntervalMode Value = IntervalMode.Auto;
    IntervalMode OrigValue;
    /// <summary>
    /// Interval start
    /// </summary>
    long Start = -1;
    /// <summary>
    /// Interval end
    /// </summary>
    long End = -1;
    /// <summary>
    /// Original interval start
    /// </summary>
    long OrigStart = -1;
    /// <summary>
    /// Original interval end
    /// </summary>
    long OrigEnd = -1;
    /// <summary>
    /// Default length of a custom interval
    /// </summary>
    long Threshold = 1000;
    #endregion
    #region Constructors
    public SetTimelineIntervalAction() { }
    public SetTimelineIntervalAction(ShowSelection timeline, IntervalMode value) : base()
    {
        Selection = timeline;
        Value = value;
        Timeline tlSettings = Timeline.GetTimelineOf(Selection);
        switch (value)
        {
            // Auto covers everything from 0 to the end of the latest clip.
            case IntervalMode.Auto:
                Start = 0;
                End = tlSettings.GetLatestClipEnd();
                break;
            case IntervalMode.Custom:
                // A range that is empty at 0 (start and end both 0) gets the default length
                // instead, giving 0..1000; any other range is kept as it is.
                if (tlSettings.GetRangeStart() == 0 && tlSettings.GetRangeStart() == tlSettings.GetRangeEnd())
                {
                    Start = tlSettings.GetRangeStart();
                    End = Threshold;
                }
                else
                {
                    Start = tlSettings.GetRangeStart();
                    End = tlSettings.GetRangeEnd();
                }
                break;
        }
    }
    #endregion
    #region IEditCommand
    public override string TypeName => "SetTimelineIntervalType";
    public override ActionKind ActionType => ActionKind.Edit;
    public override string GenerateDescription(ActionContext lss)
    {
        // Any mode other than Auto is described as custom.
        return Value != IntervalMode.Auto ? "Set interval custom" : "Set interval auto";
    }
    public override void Clear()
    {
        // Zeroes the interval fields rather than restoring their -1 initial values; Threshold is
        // not touched.
        Selection.Reset();
        Value = IntervalMode.Auto;
        OrigValue = IntervalMode.Auto;
        Start = 0;
        End = 0;
        OrigStart = 0;
        OrigEnd = 0;
    }
    public override void Copy(IEditCommand _tocopy)
    {
        SetTimelineIntervalAction tocopy = (SetTimelineIntervalAction)_tocopy;
        this.Selection = tocopy.Selection;
        this.Value = tocopy.Value;
        this.OrigValue = tocopy.OrigValue;
        this.Start = tocopy.Start;
        this.End = tocopy.End;
        this.OrigStart = tocopy.OrigStart;
        this.OrigEnd = tocopy.OrigEnd;
    }
    public override IEditCommand Clone()
    {
        SetTimelineIntervalAction ret = new SetTimelineIntervalAction();
        ret.Copy(this);
        return ret;
    }
    public override void Execute(ActionContext lss)
    {
        // set the interval to Start and End
        Timeline tlSettings = Timeline.GetTimelineOf(Selection);
        tlSettings.SetRangeMode(Value);
        tlSettings.SetRangeStart(Start);
        tlSettings.SetRangeEnd(End);

        // After the time manager receives the interval and seeks to Start, the range start is set
        // back to 0 and the state's current time is set to Start.
        lss.RenderingContext.TimeManager.PauseToSelecte();
        lss.RenderingContext.TimeManager.UpdateIntervalAction(tlSettings);
        lss.RenderingContext.TimeManager.SetCurrentTime(Start);

        tlSettings.SetRangeStart(0);
        tlSettings.GetState().CurrentTime = Start;
    }
    public override void InvExecute(ActionContext lss)
    {
        // set the original interval values
        Timeline tlSettings = Timeline.GetTimelineOf(Selection);
        // Mirrors Execute step for step, using the values captured by RememberOrigValue.
        tlSettings.SetRangeMode(OrigValue);
        tlSettings.SetRangeStart(OrigStart);
        tlSettings.SetRangeEnd(OrigEnd);

        lss.RenderingContext.TimeManager.PauseToSelecte();
        lss.RenderingContext.TimeManager.UpdateIntervalAction(tlSettings);
        lss.RenderingContext.TimeManager.SetCurrentTime(OrigStart);

        tlSettings.SetRangeStart(0);
        tlSettings.GetState().CurrentTime = OrigStart;
    }
    /// <summary>
    /// Both branches run if both windows exist. The classic window gets its player stopped,
    /// controls updated and previews redrawn, while the redesigned window only receives the current
    /// time.
    /// </summary>
    public override void RefreshViews(ActionContext lss)
    {
        // set buttons visibility and redraw effects
        var wnd = lss.MainOpenedWindow;
        if (wnd != null)
        {
            Timeline stt = wnd.ShowsUC.SelectedShow.Timeline;
            var tlUC = lss.GetTimelineUCByShowTimelineType(stt);
            if (tlUC != null)
            {
                wnd.MainWindowModel.PreviewTime = lss.RenderingContext.TimeManager.GetCurrentTime();
                tlUC.StopPlayer();
                tlUC.UpdateButtons();
                tlUC.UpdatePlayerControls();
                tlUC.Redraw();
            }

            wnd.RedrawPreviews();
        }

        var newMw = lss.NewMainWindow;
        if (newMw != null)
        {
            newMw.MainWindowModel.PreviewTime = lss.RenderingContext.TimeManager.GetCurrentTime();
        }
    }

    /// <summary>
    /// Must be called before Execute changes the timeline, or the snapshot records the new
    /// interval.
    /// </summary>
    public override void RememberOrigValue(ActionContext lss)
    {
        Timeline tlSettings = Timeline.GetTimelineOf(Selection);
        OrigValue = tlSettings.GetRangeMode();
        OrigStart = tlSettings.GetRangeStart();
        OrigEnd = tlSettings.GetRangeEnd();
    }
    /// <summary>
    /// Takes over the other command's target interval as well as its originals; only Value and
    /// Selection stay this command's own.
    /// </summary>
    public override bool CopyOrigValue(IEditCommand other)
    {
        if (!MatchesTarget(other)) return false;
        SetTimelineIntervalAction o = (SetTimelineIntervalAction)other;
        OrigValue = o.OrigValue;
        Start = o.Start;
        End = o.End;
        OrigStart = o.OrigStart;
        OrigEnd = o.OrigEnd;
        return true;
    }
    /// <summary>
    /// Matches only commands of the same type aimed at the same selection.
    /// </summary>
    public bool MatchesTarget(IEditCommand other)
    {
        if (other.GetType() != GetType())
            return false;
        SetTimelineIntervalAction _other = (SetTimelineIntervalAction)other;
        return _other.Selection == Selection;
    }
    #endregion
}
