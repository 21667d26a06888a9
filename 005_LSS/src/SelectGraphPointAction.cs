/*
 * Changes which point is selected in the time graph editor of the active timeline, and switches
 * back on undo. Both indices are given to the constructor: Execute applies newSelectedPoint and
 * InvExecute applies origSelectedPoint through the same steps. Each works on the new-design main
 * view when one exists and on the old main window otherwise, then calls
 * SetHighlightTimeBySelGraphPoint and redraws the timeline and previews.
 */
global using SelectPointCommand = SelectGraphPointAction;
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Timeline2;

/// <summary>
/// Вибирає точку графіка.
/// </summary>
public sealed class SelectGraphPointAction : CommandBase2
{
    /// <summary>
    /// Point index applied by Execute; it stays -1 until the constructor or Copy sets it.
    /// </summary>
    private int newSelectedPoint = -1;

    /// <summary>
    /// Point index applied by InvExecute, restoring the earlier selection.
    /// </summary>
    private int origSelectedPoint = -1;

    public SelectGraphPointAction()
    {
    }

    /// <summary>
    /// Вибирає точку графіка.
    /// </summary>
    public SelectGraphPointAction(int newPoint, int origPoint)
    {
        newSelectedPoint = newPoint;
        origSelectedPoint = origPoint;
    }

    /// <summary>
    /// Повертає назву типу події.
    /// </summary>
    public override string TypeName => "Select graph point";

    /// <summary>
    /// Повертає тип події.
    /// </summary>
    public override ActionKind ActionType => ActionKind.Select;

    /// <summary>
    /// Скидає поточну подію.
    /// </summary>
    public override void Clear()
    {
        // Clear resets both fields to 0, not to the -1 a new instance starts with.
        newSelectedPoint = 0;
        origSelectedPoint = 0;
    }

    /// <summary>
    /// Копіює події з іншого об'єкта.
    /// </summary>
    public override void Copy(CommandBase2 action)
    {
        Clear();
        SelectGraphPointAction obj = (SelectGraphPointAction)action;
        newSelectedPoint = obj.newSelectedPoint;
        origSelectedPoint = obj.origSelectedPoint;
    }

    /// <summary>
    /// Клонує події.
    /// </summary>
    public override CommandBase2 Clone()
    {
        SelectGraphPointAction obj = new SelectGraphPointAction();
        obj.Copy(this);
        return obj;
    }

    /// <summary>
    /// Виконує подію.
    /// </summary>
    public override void Execute(MainViewModel model)
    {
        MainView newMainWindow = model.NewMainWindow;
        if (newMainWindow != null)
        {
            Timeline activeTimeline = newMainWindow.MainWindowModel.ActiveTimeline;
            if (activeTimeline == null)
            {
                // With no active timeline in the new design, nothing changes, including the
                // selection.
                return;
            }
            TimelineUC2 timelineUC = model.GetNewDesignTimeline(activeTimeline);
            // GetNewDesignTimeline's result is used without a null check. The active timeline must
            // therefore have a control, or a NullReferenceException follows.
            LSS.GUI.NewDesign.Timeline2.TimeGraphEditor timeGraphEditor = timelineUC.GraphWindow.TimeGraphEditor;
            timeGraphEditor.SelectedPoint = newSelectedPoint;
            // Called only after SelectedPoint is assigned, so it sees the new selection.
            timeGraphEditor.SetHighlightTimeBySelGraphPoint();
            // Graph controls are refreshed only while the graph window is open; the timeline is
            // redrawn in either case.
            if (timelineUC.GraphWindow.IsOpened)
            {
                timelineUC.GraphWindow.UpdateControls();
            }
            timelineUC.Redraw();
            // The preview time is read back from mwh() after the highlight update.
            newMainWindow.MainWindowModel.PreviewTime = model.RenderingContext.guv().mwh();
            return;
        }
        // On the old-window path, the control is looked up through the main window's active
        // timeline.
        Timeline activeMainTimeline = model.MainWindow.MainWindowModel.ActiveTimeline;
        TimelineUC timelineUC2 = model.GetMainWindowTimeline(activeMainTimeline);
        LSS.GUI.MainWindow.TimeGraphEditor timeGraphEditor3 = timelineUC2.GraphWindow.TimeGraphEditor;
        timeGraphEditor3.SelectedPoint = newSelectedPoint;
        timeGraphEditor3.SetHighlightTimeBySelGraphPoint();
        LSS.GUI.MainWindow.MainWindow mainWindow = model.MainWindow;
        LSS.GUI.MainWindow.MainWindowModel mainWindowModel = mainWindow.MainWindowModel;
        // The refresh goes through ActiveTimelineUC rather than the looked-up control, and is
        // skipped when that is null; RedrawPreviews runs regardless.
        if (mainWindowModel.ActiveTimelineUC != null)
        {
            TimelineGraphUC graphWindow = mainWindowModel.ActiveTimelineUC.GraphWindow;
            graphWindow?.UpdateControls();
            mainWindow.MainWindowModel.ActiveTimelineUC.Redraw();
        }
        mainWindow.RedrawPreviews();
    }

    /// <summary>
    /// Скасовує подію.
    /// </summary>
    public override void InvExecute(MainViewModel model)
    {
        // Mirrors Execute step by step with origSelectedPoint, so a change to either path needs
        // the same change here.
        MainView newMainWindow = model.NewMainWindow;
        if (newMainWindow != null)
        {
            Timeline activeTimeline = newMainWindow.MainWindowModel.ActiveTimeline;
            if (activeTimeline == null)
            {
                return;
            }
            TimelineUC2 timelineUC = model.GetNewDesignTimeline(activeTimeline);
            LSS.GUI.NewDesign.Timeline2.TimeGraphEditor timeGraphEditor = timelineUC.GraphWindow.TimeGraphEditor;
            timeGraphEditor.SelectedPoint = origSelectedPoint;
            timeGraphEditor.SetHighlightTimeBySelGraphPoint();
            if (timelineUC.GraphWindow.IsOpened)
            {
                timelineUC.GraphWindow.UpdateControls();
            }
            timelineUC.Redraw();
            newMainWindow.MainWindowModel.PreviewTime = model.RenderingContext.guv().mwh();
            return;
        }
        Timeline activeMainTimeline = model.MainWindow.MainWindowModel.ActiveTimeline;
        TimelineUC timelineUC2 = model.GetMainWindowTimeline(activeMainTimeline);
        LSS.GUI.MainWindow.TimeGraphEditor timeGraphEditor3 = timelineUC2.GraphWindow.TimeGraphEditor;
        // Restores the point that was selected before the action.
        timeGraphEditor3.SelectedPoint = origSelectedPoint;
        timeGraphEditor3.SetHighlightTimeBySelGraphPoint();
        LSS.GUI.MainWindow.MainWindow mainWindow = model.MainWindow;
        LSS.GUI.MainWindow.MainWindowModel mainWindowModel = mainWindow.MainWindowModel;
        if (mainWindowModel.ActiveTimelineUC != null)
        {
            TimelineGraphUC graphWindow = mainWindowModel.ActiveTimelineUC.GraphWindow;
            graphWindow?.UpdateControls();
            mainWindow.MainWindowModel.ActiveTimelineUC.Redraw();
        }
        mainWindow.RedrawPreviews();
    }
}
