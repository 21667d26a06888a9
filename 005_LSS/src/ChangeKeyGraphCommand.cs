/*
 * An undoable edit command that sets the points of the time-graph curve reached through a
 * ShowLocator. RememberOrigValue copies the current curve into origCurve, Execute assigns newCurve
 * onto a snapshot of the located channel, and InvExecute assigns origCurve back. After either
 * assignment, the command refreshes the graph editor and timeline of whichever main window the
 * context holds. CompareProperty and CopyOrigValue let two commands aimed at the same locator be
 * matched, so one can take the other's saved original curve. The global alias also makes the class
 * usable under the name ChangeGraphPointsCommand.
 */
global using ChangeGraphPointsCommand = GraphPointsEditAction;
/// <summary>
/// Holds two integers; the one-argument constructor sets only First and leaves Second at 0.
/// </summary>
public sealed class IntPair
{
    public int First;
    public int Second;

    public IntPair() { }

    public IntPair(int X)
    {
        First = X;
    }

    public IntPair(int X, int Y)
    {
        First = X;
        Second = Y;
    }
}

public sealed class GraphPointsEditAction : IEditCommand
{
    /// <summary>
    /// Identifies the clip whose graph channel is edited; CompareProperty matches two commands only
    /// when their locators are equal.
    /// </summary>
    private ShowLocator locator = ShowLocator.Empty;
    private TimeGraphCurve newCurve = new TimeGraphCurve();
    /// <summary>
    /// Filled only by RememberOrigValue or CopyOrigValue, and read back by InvExecute.
    /// </summary>
    private TimeGraphCurve origCurve = new TimeGraphCurve();
    private string description = "";

    public GraphPointsEditAction()
    {
    }

    public GraphPointsEditAction(string description)
    {
        this.description = description;
    }

    public GraphPointsEditAction(ShowLocator type, TimeGraphCurve graph)
    {
        locator = type;
        newCurve.CopyFrom(graph);
    }

    public GraphPointsEditAction(ShowLocator type, TimeGraphCurve graph, string description)
    {
        locator = type;
        newCurve.CopyFrom(graph);
        this.description = description;
    }

    public override string TypeName
    {
        get { return "Change graph points"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override void Clear()
    {
        locator.Invalidate();
        newCurve.ClearAll();
        origCurve.ClearAll();
    }

    public override void Copy(IEditCommand action)
    {
        Clear();

        // The cast throws InvalidCastException unless the argument is a GraphPointsEditAction.
        GraphPointsEditAction from = (GraphPointsEditAction)action;

        locator = from.locator;
        newCurve.CopyFrom(from.newCurve);
        origCurve.CopyFrom(from.origCurve);

        this.description = from.description;
    }

    public override IEditCommand Clone()
    {
        // Clone goes through the parameterless constructor and Copy, so both curves are duplicated
        // with CopyFrom and the locator and description are carried over.
        GraphPointsEditAction action = new GraphPointsEditAction();
        action.Copy(this);
        return action;
    }

    public override void Execute(ActionContext context)
    {
        LSS.GUI.NewDesign.Timeline2.TimelineUC2? timelineUC;
        LSS.GUI.MainWindow.MainWindow? mainWindow;
        LSS.GUI.MainWindow.TimelineGraphUC? graphUC;

        TimeGraphChannel? effect = Timeline.GetEffectOfClip(locator);

        TimeGraphCurve graph = effect.CreateSnapshot();

        // Fills the description only while it is empty, so a description passed to a constructor
        // or set by an earlier Execute is kept.
        if (description == "")
            description = "Change time graph " + graph.Title;

        graph.AssignFrom(newCurve);

        // Two refresh paths exist. The new-design MainView looks up the timeline control that owns
        // the effect's timeline, while the older main window uses its active timeline control.
        if (context.NewMainWindow is LSS.GUI.NewDesign.MainWindow.MainView newMainView)
        {
            Timeline? timeline = effect.Effect.ParentEvent.Timeline;

            timelineUC = context.FindTimelineUC(timeline);

            if(timelineUC is not null)
            {
                // The graph editor is updated and re-highlighted only while it is open; the
                // timeline is redrawn either way.
                if(timelineUC.GraphWindow.IsOpened)
                {
                    timelineUC.GraphWindow.UpdateControls();
                    timelineUC.GraphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
}

                timelineUC.Redraw();
            }

            // The model's preview time is reassigned from the rendering time source's current
            // time.
            newMainView.MainWindowModel.PreviewTime = context.RenderingContext.GetTimeSource().GetCurrentTime();
        }
        else
        {
            mainWindow = context.MainOpenedWindow;

            if (mainWindow != null)
            {
                if(mainWindow.MainWindowModel.ActiveTimelineUC != null)
                {
                    graphUC = mainWindow.MainWindowModel.ActiveTimelineUC.GraphWindow;

                    if (graphUC != null && graphUC.IsOpened)
                    {
                        graphUC.UpdateControls();
                        graphUC.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
}

                    mainWindow.MainWindowModel.ActiveTimelineUC.Redraw();

                    mainWindow.RedrawPreviews();
                }                
            }
        }

    }

    /// <summary>
    /// Mirrors Execute, except that it assigns origCurve instead of newCurve and leaves the
    /// description unchanged.
    /// </summary>
    public override void InvExecute(ActionContext context)
    {
        LSS.GUI.NewDesign.Timeline2.TimelineUC2? timelineUC;

        TimeGraphChannel? effect = Timeline.GetEffectOfClip(locator);

        TimeGraphCurve graph = effect.CreateSnapshot();

        graph.AssignFrom(origCurve);

        if (context.NewMainWindow is LSS.GUI.NewDesign.MainWindow.MainView newMainView)
        {
            Timeline? timeline = effect.Effect.ParentEvent.Timeline;

            timelineUC = context.FindTimelineUC(timeline);

            if(timelineUC is not null)
            {
                if(timelineUC.GraphWindow.IsOpened)
                {
                    timelineUC.GraphWindow.UpdateControls();
                    timelineUC.GraphWindow.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
}

                timelineUC.Redraw();
            }

            newMainView.MainWindowModel.PreviewTime = context.RenderingContext.GetTimeSource().GetCurrentTime();
        }
        else
        {
            var mainWindow = context.MainOpenedWindow;

            if (mainWindow != null)
            {
                if (mainWindow.MainWindowModel.ActiveTimelineUC != null)
                {
                    var graphUC = mainWindow.MainWindowModel.ActiveTimelineUC.GraphWindow;

                    if (graphUC != null && graphUC.IsOpened)
                    {
                        graphUC.UpdateControls();
                        graphUC.TimeGraphEditor.SetHighlightTimeBySelGraphPoint();
}

                    mainWindow.MainWindowModel.ActiveTimelineUC.Redraw();

                    mainWindow.RedrawPreviews();
                }
            }
        }
    }

    public override void RememberOrigValue(ActionContext context)
    {
        TimeGraphChannel? effect = Timeline.GetEffectOfClip(locator);

        TimeGraphCurve graph = effect.CreateSnapshot();

        // Records the curve as it is at call time. For InvExecute to restore the earlier points,
        // this must run before Execute assigns newCurve.
        origCurve.CopyFrom(graph);
    }

    public override bool CopyOrigValue(IEditCommand action)
    {
        // Returns false without touching origCurve when the other command has a different type or
        // a different locator.
        if (!CompareProperty(action))
            return false;

        GraphPointsEditAction from = (GraphPointsEditAction)action;

        origCurve.CopyFrom(from.origCurve);

        return true;
    }

    public override bool CompareProperty(IEditCommand action)
    {
        // The comparison uses the exact runtime type, so any other IEditCommand is rejected before
        // the cast below.
        if (action.GetType() != GetType())
            return false;

        GraphPointsEditAction from = (GraphPointsEditAction)action;

        return locator == from.locator;
    }
}
