/*
 * Keeps the strip editor's state and turns editing actions into commands. UpdateBoundsAndScale
 * captures the bounds that map point coordinates to the control. The active tool is picked from
 * one instance per SETool subclass built at construction, and the clipboard, display flags and
 * colours are exposed for tools and drawing. Editing methods read the selection from the
 * application context, build cloned or recomputed BezierPt values with matching PointAddress
 * entries, and pass them to WindowContext.ExecuteCommand. SetTool or StartPasting must run before
 * Tool, CopySelected or SplitInSegment, because the tool starts out null.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LSS.GUI.StripEditor
{
    public class EditorContext
    {
        /// <summary>
        /// View origin and size copied from the control's bounds. The Transform methods compute x +
        /// coordinate * width, and likewise for y, so a coordinate of 1 lands on the far edge of
        /// the control. width1px is only ever set to 1.
        /// </summary>
        private float x, y, width = 1.0f, height = 1.0f, width1px = 1.0f;
        /// <summary>
        /// Holds one instance per concrete SETool type, created once in the constructor. SetTool
        /// switches among these same objects, so a tool object is reused each time it is selected.
        /// </summary>
        private Dictionary<Type, SETool> tools = new();
        /// <summary>
        /// Clipboard filled by CopySelected with clones of the selected segments. StartPasting
        /// refuses to start while it is empty.
        /// </summary>
        private List<Segment> copiedSegments = new();
        /// <summary>
        /// Last mouse position supplied by the owner. StartPasting feeds it to the paste tool so
        /// the preview appears under the cursor before the mouse moves.
        /// </summary>
        protected System.Drawing.PointF mousePos = new (0, 0);
        /// <summary>
        /// Fixed drawing colours, read through the properties near the end of the class. Only the
        /// selection rectangle colour sets an alpha, 160.
        /// </summary>
        private readonly SkiaSharp.SKColor blankColor = new (80, 80, 80);
        private readonly SkiaSharp.SKColor pointColor = new (238, 130, 238);
        private readonly SkiaSharp.SKColor analogColor = new (80, 160, 255);
        private readonly SkiaSharp.SKColor analogSelColor = new (187, 67, 196);
        private readonly SkiaSharp.SKColor analogSelSegColor = new (255, 0, 196);
        private readonly SkiaSharp.SKColor digitalColor = new (135, 206, 235);
        private readonly SkiaSharp.SKColor digitalSelColor = new (187, 67, 196);
        private readonly SkiaSharp.SKColor digitalSelSegColor = new (247, 0, 124);
        private readonly SkiaSharp.SKColor rectControlColor = new (255, 100, 100);
        private readonly SkiaSharp.SKColor selectionRectColor = new (255, 255, 255, 160);
        /// <summary>
        /// Assigned in the constructor. Used to reach the window and application contexts and to
        /// redraw after a tool switch.
        /// </summary>
        private LSS.GUI.Mapping.StripEditorUC editorWindow = null!;
        /// <summary>
        /// Null until the first SetTool or StartPasting call. Tool, CopySelected, StartPasting and
        /// SplitInSegment dereference it with the null-forgiving operator.
        /// </summary>
        private SETool? tool = null;
        /// <summary>
        /// These flags are static, so toggling a display option on any EditorContext changes it for
        /// every instance in the process.
        /// </summary>
        private static bool s_isVisibleDirections = false;
        private static bool s_isVisibleIndexs = false;
        private static bool s_isVisibleSegmentCounts = false;
        private static bool s_isVisibleBlankingJumps = false;
        private static bool s_isVisibleBlankingMultipliers = false;
        /// <summary>
        /// Holds the last hit found on a segment outline, stored by SetOnSegmentPoint.
        /// SplitInSegment consumes it and ResetOnSegmentPoint clears its used flag.
        /// </summary>
        private OnSegmentPoint onSegmentPoint;
        public EditorContext(LSS.GUI.Mapping.StripEditorUC editorWindow)
        {
            this.editorWindow = editorWindow;
            tool = null;
            // Reflection finds SETool subclasses in this assembly. Each one is created with
            // Activator.CreateInstance, which needs a public parameterless constructor, and
            // Dictionary.Add throws if a type appears twice.
            var types = FenbeRa.SystemUtils.InheritedFinder.FindInheritedTypes(typeof(SETool), System.Reflection.Assembly.GetExecutingAssembly());
            foreach (var type in types)
            {
                SETool? sETool = Activator.CreateInstance(type) as SETool;
                tools.Add(type, sETool!);
            }
        }
        public System.Drawing.PointF MousePos
        {
            get => mousePos;
            set => mousePos = value;
        }
        public float Width1px
        {
            get => width1px;
        }
        /// <summary>
        /// For bounds (10, 20, 400, 300), TransformMain afterwards maps a point at (0.5, 0.25) to
        /// (10 + 0.5*400, 20 + 0.25*300) = (210, 95).
        /// </summary>
        public void UpdateBoundsAndScale(LSS.GUI.Mapping.StripEditorUC editorUC)
        {
            x = (float)editorUC.Bounds.X;
            y = (float)editorUC.Bounds.Y;
            width = (float)editorUC.Bounds.Width;
            height = (float)editorUC.Bounds.Height;
            width1px = 1.0f;
        }
        public List<Segment> CopiedSegments
        {
            get => copiedSegments;
        }
        public LSS.GUI.Mapping.StripEditorUC GetEditorWindow() => editorWindow;
        public bool IsVisibleDirections() => s_isVisibleDirections;
        public bool IsVisibleIndexs() => s_isVisibleIndexs;
        public bool IsVisibleSegmentCounts() => s_isVisibleSegmentCounts;
        public bool IsVisibleBlankingJumps() => s_isVisibleBlankingJumps;
        public bool IsVisibleBlankingMultipliers() => s_isVisibleBlankingMultipliers;
        public void SetVisibilityOfDirections(bool visible) => s_isVisibleDirections = visible;
        public void SetVisibilityOfIndexs(bool visible) => s_isVisibleIndexs = visible;
        public void SetVisibilityOfSegmentCounts(bool visible) => s_isVisibleSegmentCounts = visible;
        public void SetVisibilityOfBlankingJumps(bool visible) => s_isVisibleBlankingJumps = visible;
        public void SetVisibilityOfMultipliers(bool visible) => s_isVisibleBlankingMultipliers = visible;
        /// <summary>
        /// Deactivates the current tool before the lookup. The indexer throws KeyNotFoundException
        /// for a type not registered at construction. SetContexts runs before Activate so the tool
        /// already has its window and editor contexts when it activates.
        /// </summary>
        public void SetTool(Type toolType)
        {
            if (tool != null)
                tool.Unactivate();
            SETool sETool = tools[toolType];
            tool = sETool;
            tool.SetContexts(editorWindow.WindowContext, this);
            tool.Activate();
        }
        /// <summary>
        /// True when the given list and the current segment selection have the same count and each
        /// contains every element of the other, in any order.
        /// </summary>
        public bool IsSelectedOnly(List<Segment> segments)
        {
            Segment item;
            List<Segment> selSegments = ApplicationController.GetInstance().Context.hwy();
            if (selSegments.Count != segments.Count)
                return false;
            foreach (var element in segments)
            {
                item = element;
                if (!selSegments.Contains(item))
                    return false;
            }
            foreach (var element in selSegments)
                if (!segments.Contains(element))
                    return false;
            return true;
        }
        /// <summary>
        /// Applies the same order-independent comparison as the overload above, to segment
        /// addresses instead of segment objects.
        /// </summary>
        public bool IsSelectedOnly(List<GridCell> segmentAddresses)
        {
            GridCell item;
            var selSegmentAddresses = ApplicationController.GetInstance().Context.SelSegAddresses;
            if (selSegmentAddresses.Count != segmentAddresses.Count)
                return false;
            foreach (var element in segmentAddresses)
            {
                item = element;
                if (!selSegmentAddresses.Contains(item))
                    return false;
            }
            foreach (var element in selSegmentAddresses)
                if (!segmentAddresses.Contains(element))
                    return false;
            return true;
        }
        /// <summary>
        /// Acts only when exactly one segment is selected and at least one of its points is
        /// selected; otherwise it returns without issuing a command.
        /// </summary>
        public void RemoveSelectedPoints()
        {
            WindowContext windowContext = editorWindow.WindowContext;

            ActionContext context = ApplicationController.GetInstance().Context;
            var selSegAddresses = context.SelSegAddresses;
            if (selSegAddresses.Count != 1)
                return;
            var selPoints = context.SelPoints;
            if (selPoints.Count == 0)
                return;

            GridCell first = selSegAddresses.First();

            List<PointAddress> pointAddresses = new ();

            Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;
            Segment selSegment = workspace.hih(first);
            // When every point of the segment is selected, the whole segment is removed and the
            // segment selection is cleared instead. The label is "Remove object" because exactly
            // one segment is selected here.
            if (selPoints.Count == selSegment.Points.Count)
            {
                windowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()), new RemoveStripSegmentsAction(first), true, selSegAddresses.Count == 1 ? $"Remove object" : $"Remove objects"), true);
            }
            else
            {
                // Each selected point index becomes an address in the selected segment's row and
                // column. All of them are removed by one composite command.
                foreach (var selPoint in selPoints)
                    pointAddresses.Add(new PointAddress(first.Row, first.Column, selPoint, false, false));

                windowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new RemoveStripPointsAction(pointAddresses), true, selPoints.Count == 1 ? $"Remove point" : $"Remove points"), true);
            }
        }
        /// <summary>
        /// Removes every selected segment in one composite command that first clears the segment
        /// selection. Does nothing when no segment is selected.
        /// </summary>
        public void RemoveSelectedSegments()
        {
            ActionContext context = ApplicationController.GetInstance().Context;

            WindowContext windowContext = editorWindow.WindowContext;

            var selSegAddresses = context.SelSegAddresses;
            if (selSegAddresses.Count == 0)
                return;

            windowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()), new RemoveStripSegmentsAction(selSegAddresses), true, "Remove segments"), true);
        }
        /// <summary>
        /// Moves all points of the selected segments by one offset, so the mean of their
        /// coordinates lands at (0.5, 0.5).
        /// </summary>
        public void CenterSelectedSegments()
        {
            List<PointAddress> pointAddresses = new ();

            ActionContext context = ApplicationController.GetInstance().Context;

            WindowContext windowContext = editorWindow.WindowContext;

            var selSegAddresses = context.SelSegAddresses;
            if (selSegAddresses.Count == 0)
                return;

            Segment selSegment;
            double sumX = 0.0;
            double sumY = 0.0;
            int sumCount = 0;

            // Every point of every selected segment is both addressed for the move and counted in
            // the mean, so segments with more points weigh more.
            foreach (var selSegAddress in selSegAddresses)
            {
                selSegment = context.Workspace.hih(selSegAddress);

                for (int i = 0; i < selSegment.Points.Count; i++)
                {
                    pointAddresses.Add(new PointAddress(selSegAddress.Row, selSegAddress.Column, i, false, false));

                    var bezierPt = selSegment.Points[i];
                    sumX += bezierPt.X;
                    sumY += bezierPt.Y;
                    sumCount++;
                }
            }

            // The offset is 0.5 minus the mean. For points (0.2, 0.4) and (0.4, 0.8) the mean is
            // (0.3, 0.6) and the offset is (0.2, -0.1).
            System.Drawing.PointF offset = new ((float)(0.5 - sumX / sumCount), (float)(0.5 - sumY / sumCount));
            windowContext.ExecuteCommand(new MoveStripPointsAction(pointAddresses, offset), true);
        }
        /// <summary>
        /// Prepares a ConvertTypeContext for a type change. process is cleared first, so every
        /// early return leaves it false.
        /// </summary>
        private void BeforeTypeConvert(ConvertTypeContext ctContext, FenbeRa.Bezier.BezierPt.SegmentType type)
        {
            ctContext.process = false;

            List<Segment> selSegments = editorWindow.AppContext.hwy();
            int selCount = selSegments.Count;
            ctContext.selPoints = editorWindow.AppContext.hwz();
            // There is nothing to convert without a selected segment, a selected point, and at
            // least two points in the first selected segment.
            if (selCount == 0 ||
                ctContext.selPoints.Count == 0)
                return;
            Segment selSegment = selSegments.First();
            ctContext.points = selSegment.Points;
            if (ctContext.points.Count <= 1)
                return;

            ctContext.process = true;

            LedStrip strip = ApplicationController.GetInstance().Context.SelectedStrip;
            // Index of the segment inside the selected strip, used later as the segment part of
            // each PointAddress.
            ctContext.selObjIndex = strip.Segments.IndexOf(selSegment);

            ctContext.selectedPoints.Clear();
            foreach (var selPoint in ctContext.selPoints)
                ctContext.selectedPoints.Add(selPoint);
            ctContext.selectedPoints = ctContext.selPoints;
            foreach (var selectedPoint in ctContext.selectedPoints)
            {
                if (selectedPoint.Type == type)
                    ctContext.selectedPoints.Remove(selectedPoint);
            }
            // The conversion goes ahead only while selectedPoints still holds at least one point.
            ctContext.process = ctContext.selectedPoints.Count > 0;
        }
        /// <summary>
        /// Sends all collected changes as one SetPointsCommand. pointAddrs and changedPoints are
        /// parallel: entry n of one addresses entry n of the other. Clearing them afterwards lets
        /// the same context be reused.
        /// </summary>
        private void AfterTypeConvert(ConvertTypeContext ctContext)
        {
            if (ctContext.changedPoints.Count > 0)
                editorWindow.WindowContext.ExecuteCommand(
                    new SetPointsCommand(
                        ctContext.pointAddrs,
                        ctContext.changedPoints,
                        ""), 
                    true);
            ctContext.selectedPoints.Clear();
            ctContext.pointAddrs.Clear();
            ctContext.changedPoints.Clear();
        }
        /// <summary>
        /// Sets each selected point to Linear with zeroed handles, changing the point objects of
        /// ctContext.points directly, and records each one with its address.
        /// </summary>
        private void ConvertToLinear(ConvertTypeContext ctContext)
        {
            int i, pointIndex, count;
            FenbeRa.Bezier.BezierPt pt, changePoint, nextOfChange;
            pointIndex = ctContext.points.Count;
            List<FenbeRa.Bezier.BezierPt> smoothNextPts = new ();
            for (i = 0; i < pointIndex; i++)
            {
                pt = ctContext.points[i];
                if (ctContext.selectedPoints.Contains(pt))
                {
                    // Convert to linear
                    int index = (i + 1) % pointIndex;
                    nextOfChange = (i == (pointIndex - 1)) ? null! : ctContext.points[index];
                    changePoint = pt;
                    changePoint.Type = FenbeRa.Bezier.BezierPt.SegmentType.Linear;
                    changePoint.Left = new System.Drawing.PointF(0, 0);
                    changePoint.Right = new System.Drawing.PointF(0, 0);
                    ctContext.changedPoints.Add(changePoint);
                    ctContext.pointAddrs.Add(new PointAddress(ctContext.selStripIndex, ctContext.selObjIndex, i, false, false));

                    // Collects a smooth point that follows a point made linear and is not itself
                    // being converted, so it can lose its Smooth type below.
                    if (nextOfChange != null && nextOfChange.IsSmooth && !ctContext.selectedPoints.Contains(nextOfChange))
                        smoothNextPts.Add(nextOfChange);
                }
            }

            count = smoothNextPts.Count;
            FenbeRa.Bezier.BezierPt pnt, sp;
            for (i = 0; i < count; i++)
            {
                sp = smoothNextPts[i];
                pnt = sp;
                // Only a point whose type is exactly Smooth becomes Curvelinear. Other collected
                // points are recorded unchanged.
                if (pnt.Type == FenbeRa.Bezier.BezierPt.SegmentType.Smooth)
                    pnt.Type = FenbeRa.Bezier.BezierPt.SegmentType.Curvelinear;
                ctContext.changedPoints.Add(pnt);
                ctContext.pointAddrs.Add(new PointAddress(ctContext.selStripIndex, ctContext.selObjIndex, ctContext.points.IndexOf(smoothNextPts[i]), false, false));
            }
        }
        /// <summary>
        /// Aligns beforePoint's Right handle with toBalance's Left. The case depends on which of
        /// the two was curved before the change.
        /// </summary>
        private void BalanceForSmooth(FenbeRa.Bezier.BezierPt toBalance,
            bool wasCurved, FenbeRa.Bezier.BezierPt beforePoint, bool beforeWasCurved)
        {
            // Both curved, or both straight: beforePoint first gets curve handles if it has none.
            // Then both handles are put on one direction, taken from half their difference. They
            // point opposite ways and each keeps its previous length.
            if (wasCurved == beforeWasCurved)
            {
                if (!beforePoint.IsCurve)
                {
                    ConvertPtType cpt;
                    cpt = new ConvertPtType();
                    cpt.nextPoint = toBalance;
                    cpt.point = beforePoint;
                    ConvertToCurve(cpt, beforePoint, null!, false);
                    beforePoint.Type = FenbeRa.Bezier.BezierPt.SegmentType.Curvelinear;
                }

                System.Drawing.PointF normalized = FenbeRa.Mathematics.MathUtils.GetNormalizedVector(
                    (beforePoint.Right.X - toBalance.Left.X) / 2,
                    (beforePoint.Right.Y - toBalance.Left.Y) / 2);
                float fLength = FenbeRa.Mathematics.MathUtils.GetLength(beforePoint.Right.X, beforePoint.Right.Y);
                beforePoint.Right = new System.Drawing.PointF(
                    normalized.X * fLength,
                    normalized.Y * fLength);

                float tbLength = FenbeRa.Mathematics.MathUtils.GetLength(toBalance.Left);
                toBalance.Left = new System.Drawing.PointF(
                    normalized.X * -1.0f * tbLength,
                    normalized.Y * -1.0f * tbLength);
            }
            else if (wasCurved)
            {
                float fLength = FenbeRa.Mathematics.MathUtils.GetLength(toBalance.Left);
                beforePoint.Type = FenbeRa.Bezier.BezierPt.SegmentType.Curvelinear;
                beforePoint.Right = FenbeRa.Mathematics.MathUtils.GetNormalizedVector(toBalance.Left);
                beforePoint.Left = new System.Drawing.PointF(
                    beforePoint.Left.X,
                    FenbeRa.Mathematics.MathUtils.GetNormalizedVector(beforePoint.Right).X *
                        -1.0f * fLength);
            }
            else if (beforeWasCurved)
            {
                float tbLength = FenbeRa.Mathematics.MathUtils.GetLength(toBalance.Left);
                toBalance.Left = FenbeRa.Mathematics.MathUtils.GetNormalizedVector(beforePoint.Right);
            }
        }
        /// <summary>
        /// Sets handles from the straight line to cpt.nextPoint, each 0.33 of the distance long.
        /// For Main (0, 0) and next Main (3, 0): length 3, direction (1, 0), Left (-0.99, 0). Makes
        /// no change when there is no next point.
        /// </summary>
        private void ConvertToCurve(ConvertPtType cpt, FenbeRa.Bezier.BezierPt changePoint,
            FenbeRa.Bezier.BezierPt changeNextPoint, bool isSmooth)
        {
            if (cpt.nextPoint == null)
                return;
            float length = FenbeRa.Mathematics.MathUtils.Dist(changePoint.Main, cpt.nextPoint.Main);
            System.Drawing.PointF normalized = 
                FenbeRa.Mathematics.MathUtils.GetNormalizedVector(
                    cpt.nextPoint.Main.X - changePoint.Main.X,
                    cpt.nextPoint.Main.Y - changePoint.Main.Y);
            // changeNextPoint may be null, as in the call from BalanceForSmooth; then only
            // changePoint is touched.
            if (changeNextPoint != null)
                changeNextPoint.Right = new System.Drawing.PointF(
                        changeNextPoint.Main.X + normalized.X * -0.33f * length,
                        changeNextPoint.Main.Y + normalized.Y * -0.33f * length);
            // In a smooth conversion that follows a non-linear previous point, Left instead takes
            // the unit direction of that point's Right handle.
            if (!isSmooth || cpt.prevPoint == null || cpt.prevPoint.IsLinear)
                changePoint.Left = new System.Drawing.PointF(
                    changePoint.Main.X - normalized.X * 0.33f * length,
                    changePoint.Main.Y - normalized.Y * 0.33f * length);
            else
                changePoint.Left = FenbeRa.Mathematics.MathUtils.GetNormalizedVector(cpt.prevPoint.Right);
        }
        /// <summary>
        /// Fills the neighbours of pts[index] without wrapping. With three points, index 0 gets no
        /// previous point and index 2 gets no next point; both are left null.
        /// </summary>
        private void FillCpt(ref ConvertPtType cpt, List<FenbeRa.Bezier.BezierPt> pts, int index)
        {
            cpt.point = pts[index];
            int prev = (index != 0) ? (index - 1) : -1;
            cpt.prevPoint = (prev != -1) ? pts[prev] : null!;
            int next = (index != (pts.Count - 1)) ? (index + 1) : -1;
            cpt.nextPoint = (next == -1) ? null! : pts[next];
        }
        /// <summary>
        /// Linear search by originalIndex. When nothing matches it returns default(InsertPt), whose
        /// point and inserted are null and originalIndex is 0; the caller tests inserted for null.
        /// </summary>
        private InsertPt GetInsertPointWithIndex(List<InsertPt> ipList, int index)
        {
            for (int i = 0, count = ipList.Count; i < count; i++)
            {
                if (ipList[i].originalIndex == index)
                    return ipList[i];
            }
            return default(InsertPt);
        }
        /// <summary>
        /// Converts selected points to curve or smooth in two passes. The first sets handles and
        /// types and lists the changed points. The second balances smooth points against their
        /// previous neighbour and records addresses and points in ctc.
        /// </summary>
        private void ConvertToNonLinear(ConvertTypeContext ctc, bool isSmooth)
        {
            List<InsertPt> insertedPts = new ();
            int i, count, pointsCount;
            FenbeRa.Bezier.BezierPt pt, prev;
            ConvertPtType cpt = new (ctc);
            List<FenbeRa.Bezier.BezierPt> points = ctc.points;
            pointsCount = points.Count;
            List<int> selInts = new ();
            for (i = 0; i < pointsCount; i++)
            {
                FillCpt(ref cpt, points, i);
                if (ctc.selectedPoints.Contains(cpt.point))
                {
                    pt = cpt.point;
                    FenbeRa.Bezier.BezierPt nextPoint = cpt.nextPoint;
                    // A curved point that already has the requested smoothness needs nothing. A
                    // curved point of the other kind falls through to be re-typed and balanced.
                    if (cpt.point.IsCurve)
                    {
                        if (cpt.point.IsSmooth == isSmooth)
                            continue;
                        // Change to nonLinear & balance
                    }
                    else
                    {
                        // Change to nonLinear without balance
                        ConvertToCurve(cpt, pt, nextPoint, isSmooth);
                        // A point with no next point has no span to curve, so it is set to Linear.
                        pt.Type = (cpt.nextPoint != null) ?
                            FenbeRa.Bezier.BezierPt.SegmentType.Curvelinear :
                            FenbeRa.Bezier.BezierPt.SegmentType.Linear;
                    }

                    // Only an interior point, with neighbours on both sides, becomes Smooth;
                    // endpoints keep the type set above.
                    if (isSmooth && cpt.prevPoint != null && cpt.nextPoint != null)
                        pt.Type = FenbeRa.Bezier.BezierPt.SegmentType.Smooth;

                    // Balancing is requested only for a smooth conversion of a point that has a
                    // previous point, since it works against that neighbour.
                    insertedPts.Add(new InsertPt(pt, i, (isSmooth && cpt.prevPoint != null)));
                    selInts.Add(i);
                }
            }

            LedStrip strip = ApplicationController.GetInstance().Context.SelectedStrip;
            Segment selSegment = strip.Segments[ctc.selObjIndex];
            count = insertedPts.Count;
            InsertPt ip, pip;
            FenbeRa.Bezier.BezierPt balancePointOfChanged, changedOfChanged, balancePoint;
            int indexOf, prevIndex;
            for (i = 0; i < count; i++)
            {
                ip = insertedPts[i];
                indexOf = ip.originalIndex;
                changedOfChanged = ip.point;
                // If IsSmooth, change the near pts to smooth
                if (ip.balance)
                {
                    balancePoint = selSegment.Points[ip.originalIndex];
                    prevIndex = indexOf - 1;
                    prev = selSegment.Points[indexOf - 1];
                    // When the previous point was converted too, its recorded entry is the
                    // neighbour to balance. Otherwise the unselected previous point is balanced
                    // and added to the changes itself.
                    if (selInts.Contains(prevIndex))
                    {
                        pip = GetInsertPointWithIndex(insertedPts, prevIndex);
                        if (pip.inserted != null)
                            BalanceForSmooth(ip.point,
                                balancePoint.IsCurve, pip.inserted, prev.IsCurve);
                        else
                            BalanceForSmooth(ip.point,
                                balancePoint.IsCurve, pip.point, prev.IsCurve);
                    }
                    else
                    {
                        balancePointOfChanged = prev;
                        BalanceForSmooth(
                            ip.point, balancePoint.IsCurve, balancePointOfChanged, prev.IsCurve);
                        ctc.pointAddrs.Add(new PointAddress(ctc.selStripIndex, ctc.selObjIndex, prevIndex, false, false));
                        ctc.changedPoints.Add(balancePointOfChanged);
                    }
                }

                // The converted point is recorded after any neighbour it changed, so the command
                // lists a balanced neighbour before the point that caused the change.
                ctc.pointAddrs.Add(new PointAddress(ctc.selStripIndex, ctc.selObjIndex, indexOf, false, false));
                ctc.changedPoints.Add(changedOfChanged);
                ip.inserted = ctc.changedPoints.Last();
            }
        }
        /// <summary>
        /// Works only with exactly one selected segment. Types other than Linear, Curvelinear and
        /// Smooth are ignored.
        /// </summary>
        public void ConvertSelectedPointsType(FenbeRa.Bezier.BezierPt.SegmentType type)
        {
            if (editorWindow.AppContext.SelSegAddresses.Count != 1)
                return;

            if (type == FenbeRa.Bezier.BezierPt.SegmentType.Linear)
                ConvertToLinear();
            else if (type == FenbeRa.Bezier.BezierPt.SegmentType.Curvelinear)
                ConvertToCurve();
            else if (type == FenbeRa.Bezier.BezierPt.SegmentType.Smooth)
                ConvertToSmooth();
        }
        /// <summary>
        /// Turns selected points into Linear. It edits clones, so the strip changes only when the
        /// command runs.
        /// </summary>
        private void ConvertToLinear()
        {
            FenbeRa.Bezier.BezierPt pt, nextPoint;
            List<PointAddress> phAddrs = editorWindow.AppContext.hxc();
            LedStrip s = editorWindow.AppContext.SelectedStrip;
            int stripIndex = editorWindow.AppContext.SelStripIndexes[0];
            // Drops the address of a segment's last point, which starts no span, and points
            // already Linear. If none remain, no command is issued.
            phAddrs = phAddrs.Where(ptAddr =>
            {
                // egc is used as the index into the strip's segments, and egd as the point's index
                // within that segment.
                Segment seg = s.Segments[ptAddr.egc];
                if (ptAddr.egd >= seg.Points.Count - 1)
                    return false;
                FenbeRa.Bezier.BezierPt pt = seg[ptAddr.egd];
                if (pt.Type == FenbeRa.Bezier.BezierPt.SegmentType.Linear)
                    return false;
                return true;
            }).ToList();
            if (phAddrs.Count == 0)
                return;
            var groupedBySegIndex = phAddrs.GroupBy(p => p.egc);
            Segment seg;
            List<FenbeRa.Bezier.BezierPt> changedPoints = new ();
            List<PointAddress> changedPts = new ();
            int segIndex, ptIndex;
            System.Drawing.PointF dif;
            float len;
            foreach (var group in groupedBySegIndex)
            {
                segIndex = group.Key;
                seg = s.Segments[segIndex];
                // Sorting each segment's addresses by point index walks its spans in order.
                var sorted = group.OrderBy(p => p.egd).ToList();
                foreach (var ptAddr in sorted)
                {
                    ptIndex = ptAddr.egd;
                    if (ptIndex >= seg.Points.Count - 1)
                        continue;
                    pt = seg.Points[ptIndex].Clone();
                    nextPoint = seg.Points[ptIndex + 1];

                    // To Linear
                    pt.Type = FenbeRa.Bezier.BezierPt.SegmentType.Linear;
                    // dif ends as one third of the vector to the next point. For pt at (0, 0) and
                    // next at (0.3, 0), Right is placed at (0.1, 0).
                    dif = new System.Drawing.PointF(nextPoint.Main.X - pt.Main.X, nextPoint.Main.Y - pt.Main.Y);
                    len = FenbeRa.Mathematics.MathUtils.GetLength(dif.X, dif.Y);
                    dif = FenbeRa.Mathematics.MathUtils.GetNormalizedVector(dif);
                    dif = new System.Drawing.PointF(dif.X * len / 3.0f, dif.Y * len / 3.0f);
                    pt.Right = new System.Drawing.PointF(pt.X + dif.X, pt.Y + dif.Y);
                    changedPoints.Add(pt);
                    changedPts.Add(ptAddr);

                    // Next point : Smooth -> Curve
                    var addr = new PointAddress(stripIndex, segIndex, ptIndex + 1, false, false);
                    var nextPtSmooth = seg.Points[ptIndex + 1].Clone();
                    // A smooth next point that is not itself selected becomes Curvelinear. Its
                    // Left is placed at next minus dif, one third of the span back toward pt.
                    if (nextPtSmooth.Type == FenbeRa.Bezier.BezierPt.SegmentType.Smooth &&
                        !phAddrs.Contains(addr))
                    {
                        nextPtSmooth.Type = FenbeRa.Bezier.BezierPt.SegmentType.Curvelinear;
                        nextPtSmooth.Left = new System.Drawing.PointF(
                            nextPoint.X - dif.X, nextPoint.Y - dif.Y);
                        changedPoints.Add(nextPtSmooth);
                        changedPts.Add(addr);
                    }
                }
            }
            // Changed points and their addresses are added in step, so the two lists line up for
            // the command.
            editorWindow.WindowContext.ExecuteCommand(new SetPointsCommand(changedPts, changedPoints, "Set to linear"), true);
        }
        /// <summary>
        /// Gets the curve changes from GenerateCmdOfConvertToCurve, which edits pointAddresses in
        /// place to line up with changedPoints, and issues them as one command. Does nothing when
        /// no usable point is selected.
        /// </summary>
        private void ConvertToCurve()
        {
            List<PointAddress> pointAddresses = editorWindow.AppContext.hxc();
            List<FenbeRa.Bezier.BezierPt> changedPoints;
            if (!GenerateCmdOfConvertToCurve(out changedPoints, ref pointAddresses))
                return;

            var command = new SetPointsCommand(pointAddresses, changedPoints, $"Set to curve");
            if (command == null)
                return;
            editorWindow.WindowContext.ExecuteCommand(command, true);
        }
        /// <summary>
        /// Sorts the addresses, drops unusable ones, fills gaps and appends the point after the
        /// last one. pointAddresses and outChangedPoints then have equal length, entry for entry.
        /// Returns false with a null list when nothing is left.
        /// </summary>
        private bool GenerateCmdOfConvertToCurve(
            out List<FenbeRa.Bezier.BezierPt> outChangedPoints, ref List<PointAddress> pointAddresses)
        {
            int i;
            FenbeRa.Bezier.BezierPt pt, nextPoint;
            LedStrip s = editorWindow.AppContext.SelectedStrip;

            // Sorting
            pointAddresses.Sort((x, y) =>
            {
                if (x == y)
                    return 0;
                if (x < y)
                    return -1;
                return 1;
            });

            i = 0;
            List<FenbeRa.Bezier.BezierPt> changedPoints;
            PointAddress phAddr;
            System.Drawing.PointF prevLeft;
            List<PointAddress> smoothNextPoints = new ();
            Segment seg;
            PointAddress otherPhAddr;
            FenbeRa.Bezier.BezierPt finalChanged;
            Segment finalSeg;
            float length;
            while (i < pointAddresses.Count)
            {
                phAddr = pointAddresses[i];
                seg = s.Segments[phAddr.egc];
                FenbeRa.Bezier.BezierPt finded = seg[phAddr.egd];
                // If last point of segment
                if (seg.Points.Count - 1 == phAddr.egd)
                {
                    pointAddresses.RemoveAt(i);
                    continue;
                }
                // Points already Curvelinear are remembered, so their existing handles are kept
                // and only handed on below.
                if (finded.Type == FenbeRa.Bezier.BezierPt.SegmentType.Curvelinear)
                {
                    smoothNextPoints.Add(phAddr);
                }
                i++;
            }

            if (pointAddresses.Count == 0)
            {
                outChangedPoints = null!;
                return false;
            }

            // Insert pointAddresses to balance
            List<PointAddress> balanceAddrs = new ();
            // Two addresses in the same segment that are not adjacent get the point right after
            // the first inserted between them: indexes 2 and 5 become 2, 3, 5. Only one point is
            // added per gap, and ++i skips the new entry.
            for (i = 1; i < pointAddresses.Count; i++)
            {
                otherPhAddr = pointAddresses[i - 1];
                phAddr = pointAddresses[i];
                if (otherPhAddr.egc == phAddr.egc && otherPhAddr.egd != phAddr.egd - 1)
                {
                    PointAddress extra = new PointAddress(otherPhAddr.egb, otherPhAddr.egc, otherPhAddr.egd + 1, false, false);
                    pointAddresses.Insert(i, extra);
                    balanceAddrs.Add(extra);
                    ++i;
                }
            }

            changedPoints = new List<FenbeRa.Bezier.BezierPt>();
            if (0 < pointAddresses.Count)
            {
                // Compute Left equal the last near Right point
                PointAddress floatPtAddr = pointAddresses.Last();
                floatPtAddr.egd += 1;
                pointAddresses.Insert(i, floatPtAddr);

                prevLeft = new System.Drawing.PointF(0, 0);
                System.Drawing.PointF dif;
                // prevLeft carries the Left handle computed for the end of one span to the next
                // entry, which is the following point when entries are adjacent.
                for (int j = 0; j < pointAddresses.Count - 1; j++)
                {
                    phAddr = pointAddresses[j];
                    seg = s.Segments[phAddr.egc];
                    pt = seg.Points[phAddr.egd].Clone();
                    nextPoint = seg.Points[phAddr.egd + 1];

                    // To Curvelinear
                    dif = new System.Drawing.PointF(nextPoint.Main.X - pt.Main.X, nextPoint.Main.Y - pt.Main.Y);
                    length = FenbeRa.Mathematics.MathUtils.GetLength(dif.X, dif.Y);
                    dif = FenbeRa.Mathematics.MathUtils.GetNormalizedVector(dif);
                    // For pt (0, 0) and next (0.3, 0.6), dif is (0.1, 0.2). Right becomes (0.1,
                    // 0.2) and the next point's Left (0.2, 0.4).
                    dif = new System.Drawing.PointF(dif.X * length / 3.0f, dif.Y * length / 3.0f);
                    if (j != 0)
                        pt.Left = prevLeft;
                    // An already-curved point keeps both of its handles and passes on the next
                    // point's existing Left.
                    if (smoothNextPoints.Contains(phAddr))
                        prevLeft = nextPoint.Left;
                    else if (balanceAddrs.Contains(phAddr))
                    {
                        pt.Left = prevLeft;
                        prevLeft = nextPoint.Left;
                    }
                    else
                    {
                        // Only straight points get new third-of-span handles; Curvelinear and
                        // Smooth points keep theirs. All of them become Curvelinear.
                        if (pt.Type != FenbeRa.Bezier.BezierPt.SegmentType.Curvelinear &&
                            pt.Type != FenbeRa.Bezier.BezierPt.SegmentType.Smooth)
                        {
                            pt.Right = new System.Drawing.PointF(pt.X + dif.X, pt.Y + dif.Y);
                            prevLeft = new System.Drawing.PointF(nextPoint.X - dif.X, nextPoint.Y - dif.Y);
                        }
                        else
                        {
                            prevLeft = nextPoint.Left;
                        }
                        pt.Type = FenbeRa.Bezier.BezierPt.SegmentType.Curvelinear;
                    }
                    changedPoints.Add(pt);
                }
                // finalPoint add
                finalSeg = s.Segments[floatPtAddr.egc];
                finalChanged = finalSeg.Points[floatPtAddr.egd].Clone();
                finalChanged.Left = prevLeft;
                changedPoints.Add(finalChanged);
            }

            outChangedPoints = changedPoints;
            return true;
        }
        /// <summary>
        /// Turns selected interior points into Smooth. It first makes them and their neighbours
        /// curves, then aligns each one's handles.
        /// </summary>
        private void ConvertToSmooth()
        {
            int i;
            List<PointAddress> phAddrs;
            List<PointAddress> pointAddresses = editorWindow.AppContext.hxc();
            LedStrip s = editorWindow.AppContext.SelectedStrip;

            // Sorting
            pointAddresses.Sort((x, y) =>
            {
                if (x == y)
                    return 0;
                if (x < y)
                    return -1;
                return 1;
            });

            // Remove First, Last pointAddresses in pointAddresses
            i = 0;
            PointAddress addr;
            Segment seg;
            FenbeRa.Bezier.BezierPt pt;
            while (i < pointAddresses.Count)
            {
                addr = pointAddresses[i];
                seg = s.Segments[addr.egc];
                pt = seg[addr.egd];
                // Smooth needs a neighbour on both sides, so a segment's first and last points are
                // dropped, and so are points already Smooth.
                if (addr.egd == 0 || addr.egd == seg.Points.Count - 1)
                    pointAddresses.RemoveAt(i);
                else if (pt.Type == FenbeRa.Bezier.BezierPt.SegmentType.Smooth)
                    pointAddresses.RemoveAt(i);
                else
                    ++i;
            }
            PointAddress prevPhAddr;
            phAddrs = new List<PointAddress>();
            // Adds the point before each run of adjacent addresses, then the address itself.
            // Selected indexes 2, 3 and 5 give 1, 2, 3, 4, 5: the 4 is added as the point before
            // 5, because 5 does not follow 3.
            for (i = 0; i < pointAddresses.Count; i++)
            {
                addr = pointAddresses[i];
                if (i == 0)
                {
                    phAddrs.Add(new PointAddress(addr.egb, addr.egc, addr.egd - 1, false, false));
                }
                else
                {
                    prevPhAddr = pointAddresses[i - 1];
                    if (prevPhAddr.egc != addr.egc || prevPhAddr.egd + 1 != addr.egd)
                        phAddrs.Add(new PointAddress(addr.egb, addr.egc, addr.egd - 1, false, false));
                }
                phAddrs.Add(new PointAddress(addr.egb, addr.egc, addr.egd, false, false));
            }

            List<FenbeRa.Bezier.BezierPt> outChangedPoints;
            // First and Last point
            if (!GenerateCmdOfConvertToCurve(out outChangedPoints, ref phAddrs))
                return;

            // Keyed by address so the smooth step can fetch each point's neighbours.
            // Dictionary.Add throws if an address appears twice.
            Dictionary<PointAddress, FenbeRa.Bezier.BezierPt> changedPoints = new ();
            for (i = 0; i < phAddrs.Count; i++)
                changedPoints.Add(phAddrs[i], outChangedPoints[i]);
            // GenerateCmdOfConvertToSmooth changes the BezierPt objects held by the dictionary, so
            // the command receives the smoothed values.
            GenerateCmdOfConvertToSmooth(ref changedPoints, pointAddresses);
            editorWindow.WindowContext.ExecuteCommand(new SetPointsCommand(changedPoints, "Set to smooth"), true);
        }
        /// <summary>
        /// For each address in smoothAddresses, reads the entries at point index minus one and plus
        /// one. These must be present in changedPoints, or the indexer throws. It then rewrites the
        /// point's handles.
        /// </summary>
        private void GenerateCmdOfConvertToSmooth(
            ref Dictionary<PointAddress, FenbeRa.Bezier.BezierPt> changedPoints, List<PointAddress> smoothAddresses)
        {
            int i;
            PointAddress addr;
            System.Drawing.PointF first, second;
            FenbeRa.Bezier.BezierPt point;
            float length;
            for (i = 0; i < smoothAddresses.Count; i++)
            {
                addr = smoothAddresses[i];
                first = changedPoints[new PointAddress(addr.egb, addr.egc, addr.egd - 1, false, false)].Main;
                point = changedPoints[addr];
                second = changedPoints[new PointAddress(addr.egb, addr.egc, addr.egd + 1, false, false)].Main;

                // The handle length becomes the mean distance of the two handles from Main:
                // handles 1 and 3 away give 2. Both handles are then set at that length on
                // opposite sides of the point along one direction.
                first = FenbeRa.Mathematics.MathUtils.GetVector(point.Left, point.Right);
                length = 
                    (FenbeRa.Mathematics.MathUtils.GetLength(FenbeRa.Mathematics.MathUtils.GetVector(point.Right, point.Main))
                     + FenbeRa.Mathematics.MathUtils.GetLength(FenbeRa.Mathematics.MathUtils.GetVector(point.Left, point.Main))) / 2.0f;
                first = FenbeRa.Mathematics.MathUtils.GetNormalizedVector(first);
                first = new System.Drawing.PointF(first.X * length, first.Y * length);
                point.Type = FenbeRa.Bezier.BezierPt.SegmentType.Smooth;
                point.Right = new System.Drawing.PointF(point.X + first.X, point.Y + first.Y);
                point.Left = new System.Drawing.PointF(point.X - first.X, point.Y - first.Y);
            }
        }
        public OnSegmentPoint GetOnSegmentPoint()
        {
            return onSegmentPoint;
        }
        public void SetOnSegmentPoint(OnSegmentPoint onSegmentPoint)
        {
            this.onSegmentPoint = onSegmentPoint;
        }
        /// <summary>
        /// Clears only the used flag, so SplitInSegment ignores the stored hit until a new one is
        /// set.
        /// </summary>
        public void ResetOnSegmentPoint()
        {
            onSegmentPoint.used = false;
        }
        /// <summary>
        /// A rough box test for the span from s to e. A linear start uses only the two Main points.
        /// A curved one also includes the handle positions, taking Left relative to s and Right
        /// relative to e. The comparisons are strict, so a point exactly on the box edge is
        /// outside.
        /// </summary>
        private bool IsInLineAB(
            FenbeRa.Bezier.BezierPt s, FenbeRa.Bezier.BezierPt e,
            float x, float y, float threshold)
        {
            if (s == null || e == null)
                return false;
            float left, top, right, bottom;
            left = top = right = bottom = 0.0f;
            if (s.IsLinear)
            {
                left = right = s.Main.X;
                top = bottom = s.Main.Y;
            }
            else
            {
                left = System.MathF.Min(s.Main.X, System.MathF.Min(s.X + s.Left.X, e.Main.X + s.Right.X));
                top = System.MathF.Min(s.Main.Y, System.MathF.Min(s.Y + s.Left.Y, e.Main.Y + s.Right.Y));
                right = System.MathF.Max(s.Main.X, System.MathF.Max(s.X + s.Left.X, e.Main.X + s.Right.X));
                bottom = System.MathF.Max(s.Main.Y, System.MathF.Max(s.Y + s.Left.Y, e.Main.Y + s.Right.Y));
            }
            left = System.MathF.Min(left, e.Main.X);
            top = System.MathF.Min(top, e.Main.Y);
            right = System.MathF.Max(right, e.Main.X);
            bottom = System.MathF.Max(bottom, e.Main.Y);
            return  (x > left && x < right && y > top && y < bottom);
        }
        /// <summary>
        /// Finds the span that holds a given point, with a threshold of 1e-6 (1e-12 squared), so
        /// the point must lie practically on the sampled outline. Returns -1 when nothing is that
        /// close.
        /// </summary>
        private int GetPointOnLine(Segment seg, float x, float y)
        {
            int i, j;
            float threshold = 0.000001f;
            if (seg.Points.Count == 0)
                return -1;
            float p2Threshold = threshold * threshold;
            if (seg.Points.Count == 1)
            {
                FenbeRa.Bezier.BezierPt bezier = seg.Points.First();
                if (FenbeRa.Mathematics.MathUtils.DistPow2(x, y, bezier.Main.X, bezier.Main.Y) < p2Threshold)
                    return 0;
                return -1;
            }

            float minValue = float.MaxValue;
            int minSegment = -1;
            for (i = 0; i < seg.Points.Count; i++)
            {
                FenbeRa.Bezier.BezierPt bezier = seg.Points[i];
                j = i + 1;
                // j wraps to 0, so the span from the last point back to the first is tested too.
                if (j == seg.Points.Count)
                    j = 0;
                FenbeRa.Bezier.BezierPt nxt_bezier = seg.Points[j];
                if (IsInLineAB(bezier, nxt_bezier, x, y, threshold))
                {
                    // The whole segment is sampled with 32 subdivisions, but a match is credited
                    // to span i, whose box passed the test above.
                    List<System.Drawing.PointF> points = seg.ConvertToPoints(32);
                    for (j = 0; j < points.Count - 1; j++)
                    {
                        System.Drawing.PointF start = points[j];
                        System.Drawing.PointF end = points[j + 1];
                        float value = FenbeRa.Mathematics.MathUtils.DistFromLinePow2(start, end, new System.Drawing.PointF(x, y));
                        if (value <= p2Threshold)
                        {
                            if (value < minValue)
                            {
                                minValue = value;
                                minSegment = i;
                            }
                        }
                    }
                }
            }
            if (minValue > p2Threshold)
                return -1;

            return minSegment;
        }
        /// <summary>
        /// Bounding box of the points' X and Y. For an empty segment the box stays inverted, so no
        /// position is inside.
        /// </summary>
        private bool IsInAB(Segment seg, float x, float y, float threshold)
        {
            float left = float.MaxValue;
            float top = float.MaxValue;
            float right = float.MinValue;
            float bottom = float.MinValue;
            foreach (var p in seg.Points)
            {
                if (p.X < left)
                    left = p.X;
                if (p.Y < top)
                    top = p.Y;
                if (right < p.X)
                    right = p.X;
                if (bottom < p.Y)
                    bottom = p.Y;
            }
            return (x > left && x < right && y > top && y < bottom);
        }
        /// <summary>
        /// Per-chord state for the hit test. sL and eL are the span's end points, sLS and eLS the
        /// sampled chord, and tMin and tMax the chord's share of the span's parameter. x and y are
        /// the query, and closest receives the candidate split point.
        /// </summary>
        private struct POLContext
        {
            public OnSegmentPoint? closest;
            public FenbeRa.Bezier.BezierPt sL;
            public FenbeRa.Bezier.BezierPt eL;

            public FenbeRa.Bezier.BezierPt sLS;
            public FenbeRa.Bezier.BezierPt eLS;
            public float tMin;
            public float tMax;
            public float x;
            public float y;
        }
        /// <summary>
        /// Squared distance from (x, y) to the chord, with the projection parameter clamped to [0,
        /// 1]. Chord (0, 0)-(2, 0) and query (0.5, 1) give t 0.25, foot (0.5, 0) and result 1. A
        /// zero-length chord uses t 0.
        /// </summary>
        private float PointDistancePOW2(POLContext pc)
        {
            if (pc.sLS == null || pc.eLS == null)
                return float.MaxValue;
            float x1 = pc.sLS.Main.X;
            float y1 = pc.sLS.Main.Y;
            float x2 = pc.eLS.Main.X;
            float y2 = pc.eLS.Main.Y;
            float dx = x2 - x1;
            float dy = y2 - y1;
            float t = (dx == 0.0f && dy == 0.0f) ? 0.0f :
                ((pc.x - x1) * dx + (pc.y - y1) * dy) / (dx * dx + dy * dy);
            FenbeRa.Mathematics.MathUtils.PutToRange(ref t, 0.0f, 1.0f);
            System.Drawing.PointF point = new (x1 + t * dx, y1 + t * dy);
            float interpolatedT;
            // Writes the foot into the candidate's point. For curved or smooth points it splits
            // the span at the chord's t mapped into the span: t 0.4 on a chord covering 0.25 to
            // 0.5 gives 0.35. BezierPt is a reference type, so these writes reach the caller's
            // pc.closest even though pc is passed by value.
            if (pc.closest != null)
            {
                interpolatedT = (pc.tMax - pc.tMin) * t + pc.tMin;
                OnSegmentPoint tmp = pc.closest.Value;
                tmp.previewPoint = pc.sL;
                tmp.point.Main = point;
                if (!pc.sL.IsLinear)
                    tmp.point.Type = FenbeRa.Bezier.BezierPt.SegmentType.Curvelinear;
                if (!pc.closest.Value.point.IsCurve && !pc.closest.Value.point.IsSmooth)
                    tmp.point.Type = FenbeRa.Bezier.BezierPt.SegmentType.Smooth;
                if (pc.closest.Value.point.IsCurve || pc.closest.Value.point.IsSmooth)
                    BezierSegmentForPOL(ref pc, interpolatedT);
            }
            dx = pc.x - point.X;
            dy = pc.y - point.Y;
            return dx * dx + dy * dy;
        }
        /// <summary>
        /// Hit test used for splitting. Rejects empty segments and positions outside the segment's
        /// box, handles a single point by direct distance, then checks each span's sampled chords
        /// and keeps the closest within threshold. Returns the span's start index with out_.used
        /// true, or -1.
        /// </summary>
        public int GetPointOnLine(out OnSegmentPoint out_, Segment seg, float x, float y, float threshold)
        {
            out_ = new ();
            out_.used = false;
            if (seg.Points.Count == 0)
                return -1;
            if (!IsInAB(seg, x, y, threshold))
                return -1;
            int i, j;
            float p2Threshold = threshold * threshold;
            if (seg.Points.Count == 1)
            {
                FenbeRa.Bezier.BezierPt bezier = seg.Points.First();
                if (FenbeRa.Mathematics.MathUtils.DistPow2(x, y, bezier.Main.X, bezier.Main.Y) < p2Threshold)
                {
                    out_.used = true;
                    out_.point = bezier;
                    return 0;
                }
                return -1;
            }

            float minValue = float.MaxValue;
            List<FenbeRa.Bezier.BezierPt> paintPts;
            int index;
            int minSegment = -1;
            for (i = 0; i < seg.Points.Count; i++)
            {
                FenbeRa.Bezier.BezierPt bezier = seg.Points[i];
                j = i + 1;
                // Unlike the private overload, this one does not test the span from the last point
                // back to the first.
                if (j != seg.Points.Count)
                {
                    FenbeRa.Bezier.BezierPt nextBezier = seg.Points[j];
                    if (IsInLineAB(bezier, nextBezier, x, y, threshold))
                    {
                        // index is the number of chords, and chord j covers the span parameter
                        // from j/index to (j+1)/index. For 31 chords, j 1 covers 1/31 to 2/31.
                        paintPts = ComputePaintPoints(seg, i);
                        for (j = 0, index = paintPts.Count - 1; j < index; j++)
                        {
                            FenbeRa.Bezier.BezierPt start = paintPts[j];
                            FenbeRa.Bezier.BezierPt end = paintPts[j + 1];
                            POLContext pc = new()
                            {
                                closest = new OnSegmentPoint(),
                                sL = bezier,
                                eL = nextBezier,
                                sLS = start,
                                eLS = end,
                                x = x,
                                y = y,
                                tMin = (float)j / (float)(index),
                                tMax = (float)(j + 1) / (float)(index)
                            };
                            float value = PointDistancePOW2(pc);
                            if (value <= p2Threshold)
                            {
                                if (value < minValue)
                                {
                                    minValue = value;
                                    out_ = pc.closest.Value;
                                    out_.used = true;
                                    minSegment = i;
                                }
                            }
                        }
                    }
                }
            }
            if (minValue > p2Threshold)
                return -1;

            return minSegment;
        }
        /// <summary>
        /// Samples one span: the start point, 31 points interpolated at k/32, and the end point
        /// only when it is the segment's last point. A span counts as curved when its start is
        /// curve or smooth, or its end is smooth.
        /// </summary>
        private List<FenbeRa.Bezier.BezierPt> ComputePaintPoints(Segment seg, int index)
        {
            int i, k;
            List<FenbeRa.Bezier.BezierPt> pts = new List<FenbeRa.Bezier.BezierPt>();
            // To Start Point
            FenbeRa.Bezier.BezierPt sp, ep;
            int div = 32;
            // The modulo wraps to the first point when index is the last one.
            int j = (index + 1) % seg.Points.Count;
            sp = seg.Points[index];
            ep = seg.Points[j];
            // This loop runs exactly once.
            for (i = 1; i > 0; i--)
            {
                FenbeRa.Bezier.BezierPt pt;
                pt = sp.Clone();
                pts.Add(pt);
            }
            FenbeRa.Bezier.BezierPt bzPt, ptLS;
            bool isCurve = sp.IsCurve || sp.IsSmooth || ep.IsSmooth;
            if (!isCurve)
            {
                for (k = 1; k < div; k++)
                {
                    ptLS = new FenbeRa.Bezier.BezierPt();
                    ptLS = FenbeRa.Bezier.BezierPt.LinearSegment(sp, ep, (float)k / (float)div);
                    pts.Add(ptLS);
                }
            }
            else
            {
                for (k = 1; k < div; k++)
                {
                    bzPt = new FenbeRa.Bezier.BezierPt();
                    bzPt = FenbeRa.Bezier.BezierPt.BezierSegment(sp, ep, (float)k / (float)div);
                    pts.Add(bzPt);
                }
            }

            // To End Point
            if (j == seg.Points.Count - 1)
            {
                for (i = 1; i > 0; i--)
                {
                    FenbeRa.Bezier.BezierPt pt;
                    pt = ep.Clone();
                    pts.Add(pt);
                }
            }
            return pts;
        }
        /// <summary>
        /// Splits the span's cubic at t with de Casteljau steps. The control points are the start,
        /// start plus sL.Left, end plus sL.Right, and the end. BY, CY and DY form the first
        /// interpolation level, BV and CV the second, and CW is the curve point at t.
        /// </summary>
        private void BezierSegmentForPOL(ref POLContext pc, float t)
        {
            System.Drawing.PointF CX = pc.sL.Main;
            System.Drawing.PointF AX = pc.eL.Main;
            System.Drawing.PointF BX = pc.sL.Left;
            System.Drawing.PointF DX = pc.sL.Right;
            System.Drawing.PointF BZ = new System.Drawing.PointF(CX.X + BX.X, CX.Y + BX.Y);
            System.Drawing.PointF DZ = new System.Drawing.PointF(AX.X + DX.X, AX.Y + DX.Y);

            System.Drawing.PointF BY = new System.Drawing.PointF((BZ.X - CX.X) * t + CX.X, (BZ.Y - CX.Y) * t + CX.Y);
            System.Drawing.PointF CY = new System.Drawing.PointF((DZ.X - BZ.X) * t + BZ.X, (DZ.Y - BZ.Y) * t + BZ.Y);
            System.Drawing.PointF DY = new System.Drawing.PointF((AX.X - DZ.X) * t + DZ.X, (AX.Y - DZ.Y) * t + DZ.Y);

            System.Drawing.PointF BV = new System.Drawing.PointF((CY.X - BY.X) * t + BY.X, (CY.Y - BY.Y) * t + BY.Y);
            System.Drawing.PointF CV = new System.Drawing.PointF((DY.X - CY.X) * t + CY.X, (DY.Y - CY.Y) * t + CY.Y);

            System.Drawing.PointF CW = new System.Drawing.PointF((CV.X - BV.X) * t + BV.X, (CV.Y - BV.Y) * t + BV.Y);

            // The two halves are start, BY, BV, CW and CW, CV, DY, end. Each new Left is stored as
            // an offset from its own point and each Right as an offset from the following point,
            // as IsInLineAB reads them.
            pc.closest!.Value.previewPoint.Left = new System.Drawing.PointF(BY.X - CX.X, BY.Y - CX.Y);
            pc.closest.Value.previewPoint.Right = new System.Drawing.PointF(BV.X - CW.X, BV.Y - CW.Y);
            pc.closest.Value.point.Left = new System.Drawing.PointF(CV.X - CW.X, CV.Y - CW.Y);
            pc.closest.Value.point.Right = new System.Drawing.PointF(DY.X - AX.X, DY.Y - AX.Y);
        }
        /// <summary>
        /// Splits the selected segment at the stored hit. The span's start point is replaced by
        /// previewPoint with its new handles, and point is inserted right after it, so a hit on
        /// span 2 becomes point 3. Does nothing unless the hit is used and a segment is selected.
        /// </summary>
        public void SplitInSegment()
        {
            if (!onSegmentPoint.used)
                return;

            Avalonia.Collections.IAvaloniaReadOnlyList<GridCell> selSegAddresses = editorWindow.AppContext.SelSegAddresses;
            if (selSegAddresses.Count == 0)
                return;
            OnSegmentPoint osp = onSegmentPoint;
            FenbeRa.Bezier.BezierPt point = osp.point;
            GridCell selSegAddress = selSegAddresses[0];
            Segment selSegment = editorWindow.AppContext.Workspace.hih(selSegAddress);
            // The span index is found again from the hit's Main with the exact-match overload. The
            // command runs through the active tool's context, so a tool must be set.
            int index = GetPointOnLine(selSegment, point.Main.X, point.Main.Y);
            FenbeRa.Bezier.BezierPt beforeSplitPoint = osp.previewPoint;
            List<PointAddress> pointAddresses = new List<PointAddress>();
            List<FenbeRa.Bezier.BezierPt> changedPoints = new List<FenbeRa.Bezier.BezierPt>();
            changedPoints.Add(beforeSplitPoint);
            pointAddresses.Add(new PointAddress(selSegAddress.Row, selSegAddress.Column, index, false, false));
            tool!.GetContext().ExecuteCommand(new CompositeCommand(new StripIndexArg(-1),
                                                    new SelectSegmentCommand(selSegAddress),
                                                    new SetPointsCommand(pointAddresses, changedPoints, ""),
                                                    new AddPointCommand(new PointAddress(selSegAddress.Row, selSegAddress.Column, index + 1, false, false), point),
                                                    new ChangePointAction(new PointAddress(selSegAddress.Row, selSegAddress.Column, index + 1, false, false)),
                                                    new StripIndexArg(index + 1),
                                                    true, $"Split object"), true);
            // Clearing used stops a second call from splitting at the same spot.
            ResetOnSegmentPoint();
            pointAddresses.Clear();
            changedPoints.Clear();
        }
        public SETool Tool
        {
            get => tool!;
        }
        public void CopySelected()
        {
            // Only these nine tool types allow copying, compared by exact type. The selection is
            // cloned, so later edits to the strip do not change the clipboard. An empty selection
            // keeps the old clipboard.
            if (tool!.GetType() != typeof(SETEdit) &&
                tool!.GetType() != typeof(SETScale) &&
                tool!.GetType() != typeof(SETRotate) &&
                tool!.GetType() != typeof(SETAdd) &&
                tool!.GetType() != typeof(SETAddCircle) &&
                tool!.GetType() != typeof(SETAddRectangle) &&
                tool!.GetType() != typeof(SETAddHorizLines) &&
                tool!.GetType() != typeof(SETAddVertLines) &&
                tool!.GetType() != typeof(SETAddPolygon))
                return;

            List<Segment> selected = ApplicationController.GetInstance().Context.hwy();
            if (selected.Count == 0)
                return;

            copiedSegments.Clear();
            foreach (var element in selected)
                copiedSegments.Add(element.Clone());
        }
        public void StartPasting()
        {
            // The same nine-type check also refuses while SETPaste is the tool, so pastes do not
            // nest.
            if (tool!.GetType() != typeof(SETEdit) &&
                tool!.GetType() != typeof(SETScale) &&
                tool!.GetType() != typeof(SETRotate) &&
                tool!.GetType() != typeof(SETAdd) &&
                tool!.GetType() != typeof(SETAddCircle) &&
                tool!.GetType() != typeof(SETAddRectangle) &&
                tool!.GetType() != typeof(SETAddHorizLines) &&
                tool!.GetType() != typeof(SETAddVertLines) &&
                tool!.GetType() != typeof(SETAddPolygon))
                return;

            if (ApplicationController.GetInstance().Context.SelectedStrip == null)
                return;
            if (copiedSegments.Count == 0)
                return;

            // The current tool is handed to SETPaste, and StopPasting restores it from OrigTool.
            if (tool != null)
                tool.Unactivate();
            SETPaste sETPaste = new SETPaste(tool!);
            tool = sETPaste;
            tool.SetContexts(editorWindow.WindowContext, this);
            tool.Activate();
            // Sends a preview move at the last known mouse position right away, then updates the
            // controls, redraws and gives focus back to the editor.
            tool.MousePreviewMove(mousePos.X, mousePos.Y, false, false);
            editorWindow.ParentWindow.UpdateControls();
            editorWindow.Redraw();
            editorWindow.Focus();
        }
        /// <summary>
        /// Leaves paste mode only when SETPaste is active and restores the wrapped tool. If that
        /// tool is null, nothing is reactivated or redrawn.
        /// </summary>
        public void StopPasting()
        {
            if (tool is not SETPaste)
                return;
            SETPaste? sETPaste = tool as SETPaste;
            if (tool != null)
                tool.Unactivate();
            tool = sETPaste!.OrigTool;
            if (tool != null)
            {
                tool.SetContexts(editorWindow.WindowContext, this);
                tool.Activate();
                editorWindow.ParentWindow.UpdateControls();
                editorWindow.Redraw();
                editorWindow.Focus();
            }
        }
        /// <summary>
        /// Maps a point's Main from stored coordinates to control pixels with the bounds from
        /// UpdateBoundsAndScale.
        /// </summary>
        public SkiaSharp.SKPoint TransformMain(FenbeRa.Bezier.BezierPt point)
        {
            return new (x + point.Main.X * width, y + point.Main.Y * height);
        }
        /// <summary>
        /// Handles are scaled and offset the same way as Main, as positions in the same space.
        /// </summary>
        public SkiaSharp.SKPoint TransformLeft(FenbeRa.Bezier.BezierPt point)
        {
            return new (x + point.Left.X * width, y + point.Left.Y * height);
        }
        public SkiaSharp.SKPoint TransformRight(FenbeRa.Bezier.BezierPt point)
        {
            return new (x + point.Right.X * width, y + point.Right.Y * height);
        }
        public SkiaSharp.SKColor BlankColor => blankColor;
        public SkiaSharp.SKColor PointColor => pointColor;
        public SkiaSharp.SKColor AnalogColor => analogColor;
        public SkiaSharp.SKColor AnalogSelColor => analogSelColor;
        public SkiaSharp.SKColor AnalogSelSegColor => analogSelSegColor;
        public SkiaSharp.SKColor DigitalColor => digitalColor;
        public SkiaSharp.SKColor DigitalSelColor => digitalSelColor;
        public SkiaSharp.SKColor DigitalSelSegColor => digitalSelSegColor;
        public SkiaSharp.SKColor RectControlColor => rectControlColor;
        public SkiaSharp.SKColor SelectionRectColor => selectionRectColor;
        /// <summary>
        /// Hit result for splitting: point is the new point to insert, and previewPoint replaces
        /// the span's start. used tells whether the pair is valid.
        /// </summary>
        public struct OnSegmentPoint
        {
            public bool used;
            public FenbeRa.Bezier.BezierPt point;
            public FenbeRa.Bezier.BezierPt previewPoint;
            /// <summary>
            /// Allocates empty points so both fields start non-null, and ends with used false. The
            /// new() in GetPointOnLine runs this constructor.
            /// </summary>
            public OnSegmentPoint()
            {
                used = true;
                point = new FenbeRa.Bezier.BezierPt();
                previewPoint = new FenbeRa.Bezier.BezierPt();
                used = false;
            }
            /// <summary>
            /// used ends true only when both points are given.
            /// </summary>
            public OnSegmentPoint(FenbeRa.Bezier.BezierPt pt, FenbeRa.Bezier.BezierPt previewPt)
            {
                used = true;
                point = new FenbeRa.Bezier.BezierPt();
                previewPoint = new FenbeRa.Bezier.BezierPt();
                point = pt;
                previewPoint = previewPt;
                if (pt == null || previewPt == null)
                    used = false;
            }
        }
        /// <summary>
        /// Record of a converted point in ConvertToNonLinear: its index in the segment, whether it
        /// needs balancing against the previous point, and inserted, which is null until set.
        /// </summary>
        public struct InsertPt
        {
            public FenbeRa.Bezier.BezierPt point;
            public int originalIndex;
            public bool balance;
            public FenbeRa.Bezier.BezierPt inserted;

            public InsertPt(FenbeRa.Bezier.BezierPt pt, int index, bool balance)
            {
                point = new FenbeRa.Bezier.BezierPt();
                originalIndex = -1;
                this.balance = false;
                inserted = new FenbeRa.Bezier.BezierPt();
                point = pt;
                originalIndex = index;
                this.balance = balance;
                inserted = null!;
            }
        }
        /// <summary>
        /// Scratch state for the context-based conversions. pointAddrs and changedPoints grow in
        /// step, and AfterTypeConvert clears them.
        /// </summary>
        public class ConvertTypeContext
        {
            public bool process = false;
            public List<FenbeRa.Bezier.BezierPt> selPoints = null!;
            public List<FenbeRa.Bezier.BezierPt> points = null!;
            public int selStripIndex = -1;
            public int selObjIndex = -1;
            public List<PointAddress> pointAddrs = new List<PointAddress>();
            public List<FenbeRa.Bezier.BezierPt> changedPoints = new List<FenbeRa.Bezier.BezierPt>();
            public List<FenbeRa.Bezier.BezierPt> selectedPoints = new List<FenbeRa.Bezier.BezierPt>();
        }
        /// <summary>
        /// A point with its previous and next neighbours, as filled by FillCpt; a neighbour is null
        /// at a segment end.
        /// </summary>
        public struct ConvertPtType
        {
            public ConvertTypeContext ctc;
            public FenbeRa.Bezier.BezierPt prevPoint;
            public FenbeRa.Bezier.BezierPt point;
            public FenbeRa.Bezier.BezierPt nextPoint;

            public ConvertPtType(ConvertTypeContext ctc)
            {
                this.ctc = new ConvertTypeContext();
                prevPoint = null!;
                point = null!;
                nextPoint = null!;
                this.ctc = ctc;
            }
        }
    }
}
