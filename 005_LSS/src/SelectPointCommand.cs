/*
 * Undoable command that changes which point is selected in the active timeline's graph editor.
 * Execute applies selected and InvExecute applies oldSelected. Both take one of two paths: with
 * the new main window they use TimelineUC2, return early when no timeline is active and update the
 * preview time; otherwise they use the older TimelineUC and redraw the previews.
 */
using LSS.GUI.MainWindow;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Timeline2;

public sealed class SelectPointCommand : IEditCommand
{

    #region Init

    /// <summary>
    /// Defaults to -1, while Clear resets both values to 0.
    /// </summary>
    int selected = -1, oldSelected = -1;

    public SelectPointCommand() { }

    public SelectPointCommand(int selected, int oldSelected)
    {
        this.selected = selected;
        this.oldSelected = oldSelected;
    }

    #endregion

    #region Properties

    public override string TypeName => "Select graph point";

    public override ActionKind ActionType => ActionKind.Select;

    #endregion

    public override void Clear()
    {
        selected = 0;
        oldSelected = 0;
    }

    public override void Copy(IEditCommand o)
    {
        // Clear runs first, then both indices are copied from the given command, which must be a
        // SelectPointCommand.
        Clear();

        SelectPointCommand sgpa = (SelectPointCommand)o;

        selected = sgpa.selected;
        oldSelected = sgpa.oldSelected;
    }

    public override IEditCommand Clone()
    {
        SelectPointCommand c = new SelectPointCommand();
        c.Copy(this);

        return c;
    }

    public override void Execute(ActionContext args)
    {
        TimelineUC2 tl;

        // A present new main window takes priority; the older window is used only when it is null.
        if (args.NewMainWindow != null)
        {
            var activeTimeline = args.NewMainWindow.MainWindowModel.ActiveTimeline;
            if (activeTimeline == null)
                return;

            tl = args.GetTimelineControl2(activeTimeline);

            var ie = tl.GraphWindow.TimeGraphEditor;

            ie.SelectedPoint = selected;
            // The highlight time is derived from the point just assigned, so it must follow the
            // SelectedPoint assignment.
            ie.SetHighlightTimeBySelGraphPoint();

            // Controls are updated only while the graph window is open.
            if(tl.GraphWindow.IsOpened)
                tl.GraphWindow.UpdateControls();

            tl.Redraw();

            // Syncs the model's preview time to the current render node's time.
            args.NewMainWindow.MainWindowModel.PreviewTime = args.RenderingContext.RenderNode().Time();
            // Redraws are done by the plugin
            return;
        }


        // This path has no null check on the active timeline, unlike the new-window path.
        Timeline theChosenTrack = args.MainWindow.MainWindowModel.ActiveTimeline;
        TimelineUC tlucOld = args.GetMainTimelineControl(theChosenTrack);

        var ie1 = tlucOld.GraphWindow.TimeGraphEditor;

        ie1.SelectedPoint = selected;
        ie1.SetHighlightTimeBySelGraphPoint();

        var m = args.MainWindow;
        var mm = m.MainWindowModel;
        // Need to get the value from main window, because the object is another one
        if (mm.ActiveTimelineUC != null)
        {
            if (mm.ActiveTimelineUC.GraphWindow != null)
                mm.ActiveTimelineUC.GraphWindow.UpdateControls();
            mm.ActiveTimelineUC.Redraw();
        }

        m.RedrawPreviews();

    }

    public override void InvExecute(ActionContext args)
    {
        // Mirrors Execute exactly, but restores oldSelected.
        TimelineUC2 tl;

        if (args.NewMainWindow != null)
        {
            var activeTimeline = args.NewMainWindow.MainWindowModel.ActiveTimeline;
            if (activeTimeline == null)
                return;

            tl = args.GetTimelineControl2(activeTimeline);

            var ie = tl.GraphWindow.TimeGraphEditor;

            ie.SelectedPoint = oldSelected;
            ie.SetHighlightTimeBySelGraphPoint();

            if (tl.GraphWindow.IsOpened)
                tl.GraphWindow.UpdateControls();

            tl.Redraw();

            args.NewMainWindow.MainWindowModel.PreviewTime = args.RenderingContext.RenderNode().Time();

            // Redraws are done by the plugin
            return;
        }

        Timeline theChosenTrack = args.MainWindow.MainWindowModel.ActiveTimeline;
        TimelineUC tlucOld = args.GetMainTimelineControl(theChosenTrack);

        var ie1 = tlucOld.GraphWindow.TimeGraphEditor;

        ie1.SelectedPoint = oldSelected;
        ie1.SetHighlightTimeBySelGraphPoint();

        var m = args.MainWindow;
        var mm = m.MainWindowModel;

        // Need to get the value from main window, because the object is another one
        if (mm.ActiveTimelineUC != null)
        {
            if (mm.ActiveTimelineUC.GraphWindow != null)
                mm.ActiveTimelineUC.GraphWindow.UpdateControls();
            mm.ActiveTimelineUC.Redraw();
        }

        m.RedrawPreviews();

    }

    
}
