#nullable disable
using System.Collections.Generic;
using System.Drawing;
using FenbeRa.Bezier;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Mapping;

/// <summary>
/// Moves strip points by offsets and restores them on undo from clones taken before the move.
/// </summary>
public sealed class MoveStripPointsAction : IEditCommand
{
    #region Private Data

    /// <summary>
    /// Описывает точки, которые будут перемещаться
    /// </summary>
    List<PointAddress> selPoints = new List<PointAddress>();

    /// <summary>
    /// Определяет, на какую величину сдвинется каждая точка
    /// </summary>
    List<PointF> deltaPoints = new List<PointF>();

    /// <summary>
    /// Клонирует все точки для undo/redo
    /// </summary>
    List<BezierPt> origStripPoints = new List<BezierPt>();

    #endregion // Private Data

    #region Constructor

    public MoveStripPointsAction() { }

    public MoveStripPointsAction(PointAddress selPoint, PointF deltaPoint)
    {
        this.deltaPoints.Add(deltaPoint);
        this.selPoints.Add(selPoint);
    }

    /// <summary>
    /// Every selected point gets the same offset, keeping the two lists the same length.
    /// </summary>
    public MoveStripPointsAction(List<PointAddress> selPoints, PointF deltaPoint)
    {
        foreach (PointAddress selPoint in selPoints)
        {
            this.selPoints.Add(selPoint);
            this.deltaPoints.Add(deltaPoint);
        }
    }

    public MoveStripPointsAction(List<PointAddress> selPoints, List<PointF> deltaPoints)
    {
        // deltaPoints must have at least as many entries as selPoints or indexing throws.
        for (int i = 0; i < selPoints.Count; ++i)
        {
            PointAddress selPoint = selPoints[i];
            PointF deltaPoint = deltaPoints[i];
            this.selPoints.Add(selPoint);
            this.deltaPoints.Add(deltaPoint);
        }
    }

    #endregion // Constructor

    #region BaseAction methods

    public override string TypeName
    {
        get { return "MoveStripPoints"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override string GenerateDescription(ActionContext context)
    {
        return "Move points";
    }

    public override void Clear()
    {
        deltaPoints.Clear();
        origStripPoints.Clear();
        selPoints.Clear();
    }

    public override void Copy(IEditCommand srcAction)
    {
        Clear();

        MoveStripPointsAction copyAction = (MoveStripPointsAction)srcAction;

        foreach (BezierPt bzrPt in copyAction.origStripPoints)
        {
            origStripPoints.Add(bzrPt.Clone());
        }

        foreach (PointAddress selPoint in copyAction.selPoints)
        {
            selPoints.Add(selPoint);
        }

        foreach (PointF deltaPoint in copyAction.deltaPoints)
        {
            deltaPoints.Add(deltaPoint);
        }
    }

    public override IEditCommand Clone()
    {
        MoveStripPointsAction newAction = new MoveStripPointsAction();
        newAction.Copy(this);
        return newAction;
    }

    public override void Execute(ActionContext context)
    {
        MappingView mappingView = null;
        ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            mappingView = shellWindow.ActiveView as MappingView;
        }

        if (mappingView != null)
        {
            Dictionary<Segment, LedStrip> stripsToRedraw = new Dictionary<Segment, LedStrip>();

            // j walks origStripPoints in the order RememberOrigValue filled it: all points of a
            // whole-strip entry, or one point otherwise.
            int j = 0;
            for (int i = 0; i < selPoints.Count; ++i)
            {
                // Вот точка, которую нужно передвинуть
                PointAddress selPoint = selPoints[i];
                // Вот необходимые сдвиги для этой точки
                PointF deltaPoint = deltaPoints[i];

                // Мы в цикле, потому что может быть выбрано несколько точек. Здесь - группа
                // точек, которые относятся к одному Strip (но не ко всем).
                LedStrip stripToRedraw = context.Workspace.GetStrip(selPoint.ledStripInd);

                Segment strip = context.Workspace.GetNode(new GridCell(selPoint.ledStripInd, selPoint.stripInd));

                // Если mainPoint == -1 - мы имеем дело с целым Strip, сдвигаем все его точки
                if (selPoint.mainPoint == -1)
                {
                    for (int k = 0; k < strip.Points.Count; ++k)
                    {
                        // New positions come from the saved originals plus delta, so running
                        // Execute again after undo does not add the offset twice.
                        PointF mainPoint = origStripPoints[j].Main;
                        strip.Points[k].Main = new PointF(mainPoint.X + deltaPoint.X, mainPoint.Y + deltaPoint.Y);
                        ++j;
                    }
                }
                // Если mainPoint != -1 - получаем одну точку и смещаем её
                else
                {
                    PointF mainPoint = origStripPoints[j].Main;
                    strip.Points[selPoint.mainPoint].Main = new PointF(mainPoint.X + deltaPoint.X, mainPoint.Y + deltaPoint.Y);
                    ++j;
                }

                // A segment touched by several selected points has its LEDs updated once.
                if (!stripsToRedraw.ContainsKey(strip))
                    stripsToRedraw.Add(strip, stripToRedraw);
            }

            foreach (Segment strip in stripsToRedraw.Keys)
            {
                LedStrip stripToRedraw = stripsToRedraw[strip];
                stripToRedraw.UpdateLEDs(strip);
            }

            // The preview is rendered after every changed strip has updated its LEDs.
            context.PreviewRenderer.RenderFrame();

            mappingView.Refresh();
        }
        else
        {
            // Without a mapping view in the shell, the older mapping window is used; if neither
            // exists nothing moves.
            MappingWindow editorWindow = context.GetWindow(typeof(MappingWindow)) as MappingWindow;
            if (editorWindow != null)
            {
                StripEditorUC stripEditorUC = editorWindow.StripEditorDockWindow.UC;
                Dictionary<Segment, LedStrip> stripsToRedraw = new Dictionary<Segment, LedStrip>();

                int j = 0;
                for (int i = 0; i < selPoints.Count; ++i)
                {
                    // Вот точка, которую нужно передвинуть
                    PointAddress selPoint = selPoints[i];
                    // Вот необходимые сдвиги для этой точки
                    PointF deltaPoint = deltaPoints[i];

                    // Мы в цикле, потому что может быть выбрано несколько точек. Здесь - группа
                    // точек, которые относятся к одному Strip (но не ко всем).
                    LedStrip stripToRedraw = context.Workspace.GetStrip(selPoint.ledStripInd);

                    Segment strip = context.Workspace.GetNode(new GridCell(selPoint.ledStripInd, selPoint.stripInd));

                    // Если mainPoint == -1 - мы имеем дело с целым Strip, сдвигаем все его точки
                    if (selPoint.mainPoint == -1)
                    {
                        for (int k = 0; k < strip.Points.Count; ++k)
                        {
                            PointF mainPoint = origStripPoints[j].Main;
                            strip.Points[k].Main = new PointF(mainPoint.X + deltaPoint.X, mainPoint.Y + deltaPoint.Y);
                            ++j;
                        }
                    }
                    // Если mainPoint != -1 - получаем одну точку и смещаем её
                    else
                    {
                        PointF mainPoint = origStripPoints[j].Main;
                        strip.Points[selPoint.mainPoint].Main = new PointF(mainPoint.X + deltaPoint.X, mainPoint.Y + deltaPoint.Y);
                        ++j;
                    }

                    if (!stripsToRedraw.ContainsKey(strip))
                        stripsToRedraw.Add(strip, stripToRedraw);
                }

                foreach (Segment strip in stripsToRedraw.Keys)
                {
                    LedStrip stripToRedraw = stripsToRedraw[strip];
                    stripToRedraw.UpdateLEDs(strip);
                }

                context.PreviewRenderer.RenderFrame();
                stripEditorUC.Redraw();
            }
        }
    }

    public override void InvExecute(ActionContext context)
    {
        int j = 0;

        MappingView mappingView = null;
        ShellWindow shellWindow = context.NewShellWindow;
        if (shellWindow != null)
        {
            mappingView = shellWindow.ActiveView as MappingView;
        }

        if (mappingView != null)
        {
            Dictionary<Segment, LedStrip> stripsToRedraw = new Dictionary<Segment, LedStrip>();
            for (int i = 0; i < selPoints.Count; ++i)
            {
                // Вот точка, которую нужно передвинуть
                PointAddress selPoint = selPoints[i];
                // Вот необходимые сдвиги для этой точки
                PointF deltaPoint = deltaPoints[i];

                // Мы в цикле, потому что может быть выбрано несколько точек. Здесь - группа
                // точек, которые относятся к одному Strip (но не ко всем).
                LedStrip stripToRedraw = context.Workspace.GetStrip(selPoint.ledStripInd);

                Segment strip = context.Workspace.GetNode(new GridCell(selPoint.ledStripInd, selPoint.stripInd));

                // Если mainPoint == -1 - мы имеем дело с целым Strip, сдвигаем все его точки
                if (selPoint.mainPoint == -1)
                {
                    for (int k = 0; k < strip.Points.Count; ++k)
                    {
                        // Whole-strip entries append new clones here and then read
                        // origStripPoints[j], which, after the snapshot taken earlier, is still
                        // the original position.
                        origStripPoints.Add(strip.Points[k].Clone());
                        strip.Points[k].Main = origStripPoints[j].Main;
                        ++j;
                    }
                }
                // Если mainPoint != -1 - получаем одну точку и смещаем её
                else
                {
                    // A single point reads its saved original at position j.
                    strip.Points[selPoint.mainPoint].Main = origStripPoints[j].Main;
                    ++j;
                }

                if (!stripsToRedraw.ContainsKey(strip))
                    stripsToRedraw.Add(strip, stripToRedraw);
            }

            // Each touched segment is refreshed once after all its points are restored.
            foreach (var strip in stripsToRedraw.Keys)
            {
                LedStrip stripToRedraw = stripsToRedraw[strip];
                stripToRedraw.UpdateLEDs(strip);
            }

            context.PreviewRenderer.RenderFrame();

            mappingView.Refresh();
        }
        else
        {
            MappingWindow editorWindow = context.GetWindow(typeof(MappingWindow)) as MappingWindow;
            if (editorWindow != null)
            {
                StripEditorUC stripEditorUC = editorWindow.StripEditorDockWindow.UC;
                Dictionary<Segment, LedStrip> stripsToRedraw = new Dictionary<Segment, LedStrip>();
                for (int i = 0; i < selPoints.Count; ++i)
                {
                    // Вот точка, которую нужно передвинуть
                    PointAddress selPoint = selPoints[i];
                    // Вот необходимые сдвиги для этой точки
                    PointF deltaPoint = deltaPoints[i];

                    // Мы в цикле, потому что может быть выбрано несколько точек. Здесь - группа
                    // точек, которые относятся к одному Strip (но не ко всем).
                    LedStrip stripToRedraw = context.Workspace.GetStrip(selPoint.ledStripInd);

                    Segment strip = context.Workspace.GetNode(new GridCell(selPoint.ledStripInd, selPoint.stripInd));

                    // Если mainPoint == -1 - мы имеем дело с целым Strip, сдвигаем все его точки
                    if (selPoint.mainPoint == -1)
                    {
                        for (int k = 0; k < strip.Points.Count; ++k)
                        {
                            origStripPoints.Add(strip.Points[k].Clone());
                            strip.Points[k].Main = origStripPoints[j].Main;
                            ++j;
                        }
                    }
                    // Если mainPoint != -1 - получаем одну точку и смещаем её
                    else
                    {
                        strip.Points[selPoint.mainPoint].Main = origStripPoints[j].Main;
                        ++j;
                    }

                    if (!stripsToRedraw.ContainsKey(strip))
                        stripsToRedraw.Add(strip, stripToRedraw);
                }

                foreach (var strip in stripsToRedraw.Keys)
                {
                    LedStrip stripToRedraw = stripsToRedraw[strip];
                    stripToRedraw.UpdateLEDs(strip);
                }

                context.PreviewRenderer.RenderFrame();
                stripEditorUC.Redraw();
            }
        }
    }

    /// <summary>
    /// Appends without clearing, so it must run once on a fresh command; a second call shifts every
    /// saved index.
    /// </summary>
    public override void RememberOrigValue(ActionContext context)
    {
        // Для каждой точки в списке выбранных точек
        for (int i = 0; i < selPoints.Count; ++i)
        {
            // Текущая точка
            PointAddress selPoint = selPoints[i];
            // Текущий выбранный delta
            PointF deltaPoint = deltaPoints[i];

            LedStrip stripToRedraw = context.Workspace.GetStrip(selPoint.ledStripInd);
            Segment strip = context.Workspace.GetNode(new GridCell(selPoint.ledStripInd, selPoint.stripInd));

            // Если mainPoint == -1 - запоминаем все точки для этого Strip
            if (selPoint.mainPoint == -1)
            {
                for (int k = 0; k < strip.Points.Count; ++k)
                {
                    // Clones are kept so later edits to the live points do not change the saved
                    // positions.
                    origStripPoints.Add(strip.Points[k].Clone());
                }
            }
            // Если mainPoint != -1 - запоминаем точку для этого Strip
            else
            {
                origStripPoints.Add(strip.Points[selPoint.mainPoint].Clone());
            }
        }
    }

    public override bool CopyOrigValue(IEditCommand action)
    {
        // CompareProperty always returns false, so this never copies and these commands never
        // merge.
        if (!CompareProperty(action))
            return false;

        MoveStripPointsAction srcAction = (MoveStripPointsAction)action;
        origStripPoints.Clear();
        foreach (BezierPt bzrPt in srcAction.origStripPoints)
        {
            origStripPoints.Add(bzrPt.Clone());
        }
        return true;
    }

    public override bool CompareProperty(IEditCommand action)
    {
        return false;
    }

    #endregion // BaseAction methods
}
