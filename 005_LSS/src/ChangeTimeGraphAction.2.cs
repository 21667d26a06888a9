/*
 * Applies and undoes a change to one time graph channel's curve settings, which are four numbers
 * plus the outside type at each end. The channel is addressed by a timeline selection key, a clip
 * index and a channel index rather than by reference. These are captured in the full constructor
 * and resolved again in Execute, InvExecute and RememberOrigValue. RememberOrigValue fills the
 * Orig fields before the change. Execute writes the New fields and InvExecute the Orig fields
 * through the same setters, and then both refresh the timeline views that are open.
 */
using LSS.Data.Timelines;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.Timeline2;

public sealed class ChangeTimeGraphAction : IEditCommand
{
  /// <summary>
  /// Together with EventInd and ActionInd this forms the channel's address; an Empty key and -1
  /// indices remain when one of the two short constructors is used or after Clear.
  /// </summary>
  private ShowSelection Key = ShowSelection.Empty;
  private int EventInd = -1;
  private int ActionInd = -1;
  private double OrigTimeOffset;
  private double OrigTimeFactor;
  private double OrigValueOffset;
  private double OrigValueFactor;
  private TimeGraphOutsideType OrigOutsideLeft;
  private TimeGraphOutsideType OrigOutsideRight;
  private double NewTimeOffset;
  private double NewTimeFactor;
  private double NewValueOffset;
  private double NewValueFactor;
  private TimeGraphOutsideType NewOutsideLeft;
  private TimeGraphOutsideType NewOutsideRight;
  private string TimeGraphName = "";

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

  public ChangeTimeGraphAction()
  {
  }

  public ChangeTimeGraphAction(string aTimeGraphName)
  {
    this.TimeGraphName = aTimeGraphName;
  }

  /// <summary>
  /// Derives the address from aChannel: the selection of the timeline holding the channel's clip,
  /// the clip's index in that timeline, and the channel's index within the clip's effect.
  /// </summary>
  public ChangeTimeGraphAction(
    TimeGraphChannel aChannel,
    double aNewTimeOffset,
    double aNewTimeFactor,
    double aNewValueOffset,
    double aNewValueFactor,
    TimeGraphOutsideType aNewOutsideLeft,
    TimeGraphOutsideType aNewOutsideRight,
    string aTimeGraphName)
  {
    TimelineEvent myEventBase = aChannel.Effect.ParentEvent;
    Timeline timeline = myEventBase.Timeline;
    Timeline.TryGetSelection(out this.Key, timeline);
    Timeline.TryGetClipIndex(out this.EventInd, myEventBase);
    this.ActionInd = aChannel.Effect.GetChannelIndex(aChannel);
    this.NewTimeOffset = aNewTimeOffset;
    this.NewTimeFactor = aNewTimeFactor;
    this.NewValueOffset = aNewValueOffset;
    this.NewValueFactor = aNewValueFactor;
    this.NewOutsideLeft = aNewOutsideLeft;
    this.NewOutsideRight = aNewOutsideRight;
    this.TimeGraphName = aTimeGraphName;
  }

  /// <summary>
  /// Returns every field to its unset state: indices -1, numbers 0, both outside types Constant, an
  /// empty name and a reset key.
  /// </summary>
  public override void Clear()
  {
    this.Key.Reset();
    this.EventInd = -1;
    this.ActionInd = -1;
    this.NewTimeOffset = 0.0;
    this.NewTimeFactor = 0.0;
    this.NewValueOffset = 0.0;
    this.NewValueFactor = 0.0;
    this.NewOutsideLeft = TimeGraphOutsideType.Constant;
    this.NewOutsideRight = TimeGraphOutsideType.Constant;
    this.TimeGraphName = "";
    this.OrigTimeOffset = 0.0;
    this.OrigTimeFactor = 0.0;
    this.OrigValueOffset = 0.0;
    this.OrigValueFactor = 0.0;
    this.OrigOutsideLeft = TimeGraphOutsideType.Constant;
    this.OrigOutsideRight = TimeGraphOutsideType.Constant;
  }

  /// <summary>
  /// Clears first, then copies every field, Orig values included, so the copy can undo as well as
  /// redo; aSrc must be a ChangeTimeGraphAction or the cast throws.
  /// </summary>
  public override void Copy(IEditCommand aSrc)
  {
    this.Clear();
    ChangeTimeGraphAction uaChangeTimeGraph = (ChangeTimeGraphAction) aSrc;
    this.Key = uaChangeTimeGraph.Key;
    this.EventInd = uaChangeTimeGraph.EventInd;
    this.ActionInd = uaChangeTimeGraph.ActionInd;
    this.NewTimeOffset = uaChangeTimeGraph.NewTimeOffset;
    this.NewTimeFactor = uaChangeTimeGraph.NewTimeFactor;
    this.NewValueOffset = uaChangeTimeGraph.NewValueOffset;
    this.NewValueFactor = uaChangeTimeGraph.NewValueFactor;
    this.NewOutsideLeft = uaChangeTimeGraph.NewOutsideLeft;
    this.NewOutsideRight = uaChangeTimeGraph.NewOutsideRight;
    this.TimeGraphName = uaChangeTimeGraph.TimeGraphName;
    this.OrigTimeOffset = uaChangeTimeGraph.OrigTimeOffset;
    this.OrigTimeFactor = uaChangeTimeGraph.OrigTimeFactor;
    this.OrigValueOffset = uaChangeTimeGraph.OrigValueOffset;
    this.OrigValueFactor = uaChangeTimeGraph.OrigValueFactor;
    this.OrigOutsideLeft = uaChangeTimeGraph.OrigOutsideLeft;
    this.OrigOutsideRight = uaChangeTimeGraph.OrigOutsideRight;
  }

  public override IEditCommand Clone()
  {
    ChangeTimeGraphAction uaChangeTimeGraph = new ChangeTimeGraphAction();
    uaChangeTimeGraph.Copy((IEditCommand) this);
    return (IEditCommand) uaChangeTimeGraph;
  }

  public override void Execute(ActionContext WEData)
  {
    Timeline timeline = Timeline.GetTimelineOf(this.Key);
    // Resolves timeline, clip and channel from the stored address on each call, then passes the
    // four New numbers in order to SetMinimum, SetMaximum, SetRange and SetLength on the curve
    // returned by CreateSnapshot.
    TimeGraphCurve editing = Timeline.GetClipOf(timeline, this.EventInd).Effect.GetChannel(this.ActionInd).CreateSnapshot();
    editing.SetMinimum(this.NewTimeOffset);
    editing.SetMaximum(this.NewTimeFactor);
    editing.SetRange(this.NewValueOffset);
    editing.SetLength(this.NewValueFactor);
    editing.SetStartOutsideType(this.NewOutsideLeft);
    editing.SetEndOutsideType(this.NewOutsideRight);
    // There are two refresh paths. When NewMainWindow is set, the view showing this timeline is
    // looked up and the preview time is set to the reference time from the timeline rendering
    // settings. Otherwise the active timeline view of MainOpenedWindow is refreshed, whichever
    // timeline it shows, and its previews are redrawn.
    if (WEData.NewMainWindow != null)
    {
      TimelineUC2 activeTimelineUc = WEData.FindTimelineUC(timeline);
      if (activeTimelineUc != null)
      {
        // Graph editor controls are refreshed only while the graph window is open; the timeline
        // view is redrawn either way.
        if (activeTimelineUc.GraphWindow.IsOpened)
        {
          activeTimelineUc.GraphWindow.UpdateControls();
          activeTimelineUc.GraphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
        }
        activeTimelineUc.Redraw();
      }
      WEData.NewMainWindow.MainWindowModel.PreviewTime = WEData.RenderingContext.GetTimelineRenderingSettings().GetRefTime();
    }
    else
    {
      LSS.GUI.MainWindow.MainWindow mainWindow = WEData.MainOpenedWindow;
      if (mainWindow != null)
      {
        if (mainWindow.MainWindowModel.ActiveTimelineUC != null)
        {
          // On this path the graph window is null-checked rather than tested with IsOpened before
          // its controls are refreshed.
          TimelineGraphUC graphWindow = mainWindow.MainWindowModel.ActiveTimelineUC.GraphWindow;
          if (graphWindow != null)
          {
            graphWindow.UpdateControls();
            graphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
          }
          mainWindow.MainWindowModel.ActiveTimelineUC.Redraw();
        }
        mainWindow.RedrawPreviews();
      }
    }
  }

  public override void InvExecute(ActionContext WEData)
  {
    // Same steps as Execute, but with the Orig values passed to the same setters; the view refresh
    // that follows is identical.
    Timeline timeline = Timeline.GetTimelineOf(this.Key);
    TimeGraphCurve editing = Timeline.GetClipOf(timeline, this.EventInd).Effect.GetChannel(this.ActionInd).CreateSnapshot();
    editing.SetMinimum(this.OrigTimeOffset);
    editing.SetMaximum(this.OrigTimeFactor);
    editing.SetRange(this.OrigValueOffset);
    editing.SetLength(this.OrigValueFactor);
    editing.SetStartOutsideType(this.OrigOutsideLeft);
    editing.SetEndOutsideType(this.OrigOutsideRight);
    if (WEData.NewMainWindow != null)
    {
      TimelineUC2 activeTimelineUc = WEData.FindTimelineUC(timeline);
      if (activeTimelineUc != null)
      {
        if (activeTimelineUc.GraphWindow.IsOpened)
        {
          activeTimelineUc.GraphWindow.UpdateControls();
          activeTimelineUc.GraphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
        }
        activeTimelineUc.Redraw();
      }
      WEData.NewMainWindow.MainWindowModel.PreviewTime = WEData.RenderingContext.GetTimelineRenderingSettings().GetRefTime();
    }
    else
    {
      LSS.GUI.MainWindow.MainWindow mainWindow = WEData.MainOpenedWindow;
      if (mainWindow != null)
      {
        if (mainWindow.MainWindowModel.ActiveTimelineUC != null)
        {
          TimelineGraphUC graphWindow = mainWindow.MainWindowModel.ActiveTimelineUC.GraphWindow;
          if (graphWindow != null)
          {
            graphWindow.UpdateControls();
            graphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
          }
          mainWindow.MainWindowModel.ActiveTimelineUC.Redraw();
        }
        mainWindow.RedrawPreviews();
      }
    }
  }

  public override void RememberOrigValue(ActionContext WEData)
  {
    // Reads the current settings of the channel at the stored address. GetScale, GetCenter,
    // GetMinimum and GetMaximum go, in that order, to OrigTimeOffset, OrigTimeFactor,
    // OrigValueOffset and OrigValueFactor. The clip is found here through GetClipFromSelection
    // instead of GetTimelineOf plus GetClipOf.
    TimelineEvent timelineEvent = Timeline.GetClipFromSelection(this.Key, this.EventInd);
    TimeGraphCurve editing = timelineEvent.Effect.GetChannel(this.ActionInd).CreateSnapshot();
    this.OrigTimeOffset = editing.GetScale();
    this.OrigTimeFactor = editing.GetCenter();
    this.OrigValueOffset = editing.GetMinimum();
    this.OrigValueFactor = editing.GetMaximum();
    this.OrigOutsideLeft = editing.GetStartOutsideType();
    this.OrigOutsideRight = editing.GetEndOutsideType();
  }

  public override bool CopyOrigValue(IEditCommand a)
  {
    // Adopts a's Orig values only when both commands address the same channel, after which
    // InvExecute on this command restores what a's RememberOrigValue captured; on a mismatch it
    // returns false and leaves this command unchanged.
    if (!this.CompareProperty(a))
      return false;
    ChangeTimeGraphAction uaChangeTimeGraph = (ChangeTimeGraphAction) a;
    this.OrigTimeOffset = uaChangeTimeGraph.OrigTimeOffset;
    this.OrigTimeFactor = uaChangeTimeGraph.OrigTimeFactor;
    this.OrigValueOffset = uaChangeTimeGraph.OrigValueOffset;
    this.OrigValueFactor = uaChangeTimeGraph.OrigValueFactor;
    this.OrigOutsideLeft = uaChangeTimeGraph.OrigOutsideLeft;
    this.OrigOutsideRight = uaChangeTimeGraph.OrigOutsideRight;
    return true;
  }

  public override bool CompareProperty(IEditCommand a)
  {
    // Checking the runtime type first keeps the cast below from throwing for other command kinds;
    // after it only Key (by its == operator), EventInd and ActionInd are compared, not the New
    // values or TimeGraphName.
    if (a.GetType() != this.GetType())
      return false;
    ChangeTimeGraphAction uaChangeTimeGraph = (ChangeTimeGraphAction) a;
    if (!(uaChangeTimeGraph.Key == this.Key) || this.EventInd != uaChangeTimeGraph.EventInd)
      return false;
    return this.ActionInd == uaChangeTimeGraph.ActionInd;
  }
}
