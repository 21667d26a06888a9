/*
 * An edit tool for the strip editor: it turns mouse and keyboard input into selection and
 * point-moving commands on the Bézier segments of the selected strip, and it draws handles,
 * direction arrows, points and a rubber-band rectangle. MouseDown decides what was grabbed (a
 * segment of another strip, a control handle, a main point, a segment line or empty space) and
 * records the press position and the captured index. MouseMove does nothing until the drag passes
 * a threshold; after that it either grows the selection rectangle or calls Move with remember
 * false. MouseUp then commits the rectangle selection or calls Move a final time with remember
 * true. Move adds the mouse offset to capturedPoints, a snapshot that UpdateCapturingPoints must
 * fill before dragging starts.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using FenbeRa;
using FenbeRa.Bezier;
using FenbeRa.Mathematics;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;

namespace LSS.GUI.StripEditor
{
    public class SETEdit : SETool
    {

        #region Fields
        /// <summary>
        /// Index, within the selected segment, of the point being dragged, or -1 when none is
        /// captured; MouseMove grows the selection rectangle instead of moving points whenever this
        /// is -1.
        /// </summary>
        int capturedPointIndex = -1;
        /// <summary>
        /// Grid cell of the segment hit at MouseDown (row is the strip index, column the segment
        /// index); MouseUp clears the selection on a plain click only while this stays Invalid.
        /// </summary>
        GridCell capturedSegment = GridCell.Invalid();
        /// <summary>
        /// Positions of the selected points at the last UpdateCapturingPoints call. Move adds its
        /// offset to these rather than to the live positions, so repeated drag events do not add
        /// up; keys must match the PointAddress shape Move builds (row, column, index, false,
        /// false).
        /// </summary>
        Dictionary<PointAddress, PointF> capturedPoints = new Dictionary<PointAddress, PointF>();
        /// <summary>
        /// True when the left handle of capturedPointIndex is being dragged instead of its main
        /// point; Move checks this before capturedRight.
        /// </summary>
        bool capturedLeft = false;
        bool capturedRight = false;
        /// <summary>
        /// World position of the press; drag thresholds, axis locking and plain move offsets are
        /// all measured from it.
        /// </summary>
        PointF startMouse = new PointF(0, 0);
        /// <summary>
        /// Becomes true once the pointer passes the drag threshold and stays true until MouseUp;
        /// while false, MouseMove ignores motion and MouseUp treats the release as a click.
        /// </summary>
        bool mouseMove = false;
        /// <summary>
        /// Offset from the press position to the grabbed point's main position, so grid snapping in
        /// Move acts on where the point will land, not on the cursor.
        /// </summary>
        PointF mouseToPtDelta = new PointF(0, 0);
        /// <summary>
        /// Last handled pointer position; the on-segment branch of Move shifts handles by the step
        /// since this position.
        /// </summary>
        PointF lastMouse = new PointF(0, 0);
        /// <summary>
        /// Rubber band whose origin is the press point and whose width and height are signed, so
        /// they go negative when dragging up or left; users normalise it before hit tests, and
        /// DrawForeground draws it only while it is non-empty.
        /// </summary>
        Avalonia.Rect selectedRect = new Avalonia.Rect(0, 0, 0, 0);
        #endregion

        #region Constructors
        public SETEdit()
        {
            OnInit();
        }
        #endregion

        #region Methods

        #region Init
        /// <summary>
        /// Clears all drag state so the tool starts with nothing captured and no rectangle.
        /// </summary>
        public override void OnInit()
        {
            base.OnInit();
            startMouse = new PointF(0, 0);
            mouseMove = false;
            mouseToPtDelta = new PointF(0, 0);
            lastMouse = new PointF(0, 0);
            selectedRect = new Avalonia.Rect(0, 0, 0, 0);
            capturedPointIndex = -1;
            capturedSegment = GridCell.Invalid();
            capturedLeft = false;
            capturedRight = false;
        }

        public override void OnDeinit()
        {
            // Puts the drag fields back to their idle values before the base teardown runs.
            startMouse = new PointF(0, 0);
            mouseMove = false;
            mouseToPtDelta = new PointF(0, 0);
            lastMouse = new PointF(0, 0);
            selectedRect = new Avalonia.Rect(0, 0, 0, 0);
            capturedPointIndex = -1;
            capturedSegment = GridCell.Invalid();

            base.OnDeinit();
        }

        /// <summary>
        /// Clears the drag flag only when more than one segment is selected; with zero or one
        /// selected segment the tool's state is left as it is.
        /// </summary>
        public override void Activate()
        {
            if(context.AppContext.SelSegAddresses.Count <= 1)
            {
                return;
            }

            mouseMove = false;
        }
        public override void Unactivate()
        {
            // Resets the drag state and also drops the editor's on-segment point, so a point
            // placed on a line does not outlive the tool.
            startMouse = new PointF(0, 0);
            mouseMove = false;
            mouseToPtDelta = new PointF(0, 0);
            lastMouse = new PointF(0, 0);
            selectedRect = new Avalonia.Rect(0, 0, 0, 0);
            capturedPointIndex = -1;
            capturedSegment = GridCell.Invalid();
            capturedLeft = false;
            capturedRight = false;
            editorContext.ResetOnSegmentPoint();
        }
        #endregion
        
        #region Keyboard

        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            // Ctrl+C and Ctrl+V return early, so a plain C further down converts the point type
            // rather than copying. X converts to Continuous whether or not Ctrl is held.
            Key e = keyEvent.Key;
            if(isCtrlPressed)
            {
                if(e == Key.C)
                {
                    editorContext.CopySelected();
                    return;
                }
                else if(e == Key.V)
                {
                    editorContext.StartPasting();
                    return;
                }
            }
            if(e == Key.Z && !isCtrlPressed)
            {
                editorContext.ConvertSelectedPointsType(BezierPt.SegmentType.Exterior);
                return;
            }
            if(e == Key.X)
            {
                editorContext.ConvertSelectedPointsType(BezierPt.SegmentType.Continuous);
                return;
            }
            if(e == Key.C)
            {
                editorContext.ConvertSelectedPointsType(BezierPt.SegmentType.Discontinuous);
                return;
            }
            if(e == Key.Delete)
            {
                editorContext.RemoveSelectedPoints();
                return;
            }

            // Arrow keys nudge the selected points. The default step is one screen pixel converted
            // to world units; Shift gives 0.01 and Ctrl gives 0.05, and Ctrl wins when both are
            // held.
            float dirX = 0, dirY = 0;

            float pixel = (float)editorUC.InvProjSize(1);

            if(!isCtrlPressed && isShiftPressed)
            {
                pixel = 0.01f;
            }
            if(isCtrlPressed)
            {
                pixel = 0.05f;
            }

            if(e == Key.Left)
            {
                dirX = -pixel;
            }
            else if (e == Key.Right)
            {
                dirX = pixel;
            }
            else if (e == Key.Up)
            {
                dirY = -pixel;
            }
            else if (e == Key.Down)
            {
                dirY = pixel;
            }
            // For a nudge, startMouse and mouseToPtDelta are zeroed so Move reads (dirX, dirY) as
            // the offset from the snapshot. For example, Left with Ctrl moves each point to its
            // captured X minus 0.05. The move is issued with remember true.
            if(dirX != 0 || dirY != 0)
            {
                editorContext.ResetOnSegmentPoint();
                startMouse = new PointF(0, 0);
                mouseToPtDelta = new PointF(0, 0);
                Move(dirX, dirY, isShiftPressed, true);
            }
            else if(mouseMove == true)
            {
                MouseMove(mouseX, mouseY, isCtrlPressed, isShiftPressed);
            }
            
        }

        public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            // Re-evaluates the drag when a key is released, so letting go of Shift or Ctrl updates
            // the axis lock or the selection mode at once.
            if(mouseMove == true)
            {
                MouseMove(mouseX, mouseY, isCtrlPressed, isShiftPressed);
            }
        }

        #endregion

        #region Mouse

        /// <summary>
        /// Cycles the selection through points stacked under the cursor: it finds the first point
        /// under the mouse that is already selected and selects the next one, wrapping around. For
        /// example, with three points under the cursor and the third selected, (2 + 1) % 3 selects
        /// the first.
        /// </summary>
        public override void MouseDoubleClick(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            capturedPointIndex = -1;
            capturedSegment = GridCell.Invalid();
            capturedLeft = false;
            capturedRight = false;
            selectedRect = new Avalonia.Rect(x, y, 0, 0);

            List<PointAddress> lpts;
            int ind;
            List<PointAddress> selPts;

            LedStrip strip;

            strip = ApplicationController.GetInstance().Context.SelectedStrip;
            
            selPts = ApplicationController.GetInstance().Context.GetSelPointsAddresses();

            // Cycling needs an existing point selection to start from, and more than one point
            // under the cursor to choose between.
            if (selPts.Count == 0)
            {
                return;
            }

            lpts = GetPointsByMousePos(strip, x, y, new PointAddress(-1, -1, -1, false, false));

            if (lpts.Count <= 1)
            {
                return;
            }

            ind = -1;
            for (int i = 0; i < lpts.Count; i++)
            {
                PointAddress pt = lpts[i];
                foreach (PointAddress selpt in selPts)
                {
                    if (pt == selpt)
                    {
                        ind = i;
                        break;
                    }
                }
                if (ind != -1)
                {
                    break;
                }
            }
            // If no point under the cursor is selected, nothing changes.
            if (ind == -1)
                return;
            PointAddress nextPt = lpts[(ind + 1) % lpts.Count];
            GetContext().ExecuteCommand(new StripIndexArg(nextPt.PtInd), false);
        }

        /// <summary>
        /// Resolves what the press grabbed, in priority order: a segment of a strip other than the
        /// selected one, a control handle of the selected strip, a main point of the selected
        /// strip, a segment line, or empty space. The last two start a rubber band or place a point
        /// on the line.
        /// </summary>
        public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            editorContext.ResetOnSegmentPoint();
            selectedRect = new Avalonia.Rect(x, y, 0, 0);
            capturedSegment = GridCell.Invalid();
            PointAddress pt;
            int index;
            LedStrip? capstrip;
            GridCell address;
            LedStrip cstr;
            LedStrip seg;
            Segment capobj;
            bool isCaptured;
            List<BezierPt> segPoints;
            LedStrip cstrip;
            BezierPt bpt;
            List<int> newPoints;
            int firstArrow;
            int none;

            StripCollection strips = ApplicationController.GetInstance().Context.WEStrips;

            cstr = ApplicationController.GetInstance().Context.SelectedStrip;
            capstrip = null;
            capobj = null;
            address = GridCell.Invalid();
            AvaloniaList<LedStrip> segments = ApplicationController.GetInstance().Context.WEStrips.LEDStrips;
            // Index of the selected strip in the strip list; a segment hit counts as belonging to
            // the selected strip only when its row equals this.
            firstArrow = segments.IndexOf(cstr);
            // First pass over the selected strips only. A point hit stops the search, but a
            // segment-body hit is recorded and the loop keeps going, so a later selected strip can
            // replace it.
            foreach (int selStripInd in ApplicationController.GetInstance().Context.SelStripIndexes)
            {
                seg = segments[selStripInd];
                pt = GetPointByMousePos(seg, x, y, new PointAddress(-1, -1, -1, false, false));
                if (pt.PtInd != -1)
                {
                    address = new GridCell(selStripInd, pt.SegInd);
                    capstrip = seg;
                    capobj = seg.Segments[address.Column];
                    break;
                }
                index = GetObjectByMouse(seg, x, y, -1);
                if (index != -1)
                {
                    address = new GridCell(selStripInd, index);
                    capstrip = seg;
                    capobj = seg.Segments[address.Column];
                }
            }
            // Second pass over every strip, run only when the selected strips gave no hit; here
            // the first point or segment hit stops the search.
            if (capobj == null)
            {
                for (none = 0; none < segments.Count; none++)
                {
                    cstrip = segments[none];
                    pt = GetPointByMousePos(cstrip, x, y, new PointAddress(-1, -1, -1, false, false));
                    if (pt.PtInd != -1)
                    {
                        address = new GridCell(none, pt.SegInd);
                        capstrip = cstrip;
                        capobj = cstrip.Segments[address.Column];
                        break;
                    }
                    index = GetObjectByMouse(cstrip, x, y, -1);
                    if (index != -1)
                    {
                        address = new GridCell(none, index);
                        capstrip = cstrip;
                        capobj = cstrip.Segments[address.Column];
                        break;
                    }
                }
            }
            // A hit on a different strip switches to it in one composite command. The command
            // clears the point and segment selection and the selection list (the same three steps
            // as the Unselect segments command in MouseUp), adds the strip, selects the hit
            // segment and, when that segment has exactly one point, selects point 0.
            if (capstrip != cstr && capstrip != null)
            {
                int ind = strips.LEDStrips.IndexOf(capstrip);
                IEditCommand pointCommand;
                if (capobj.Points.Count != 1)
                {
                    pointCommand = new NoOpCommand();
                }
                else
                {
                    pointCommand = new StripIndexArg(0);
                }
                GetContext().ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()), new ClearSelectionCommand(), new AddStripOperation(ind), new SelectSegmentCommand(address), pointCommand, true, "Select strip segment"), false);
                capturedSegment = address;
                // A one-point segment is armed for dragging straight away, so press-and-drag moves
                // its only point without a second click.
                if(capobj.Points.Count == 1)
                {
                    startMouse = new PointF(x, y);
                    mouseMove = false;
                    mouseToPtDelta = new PointF(0, 0);
                    lastMouse = new PointF(x, y);
                    capturedPointIndex = 0;
                    capturedLeft = false;
                    capturedRight = false;
                }
                UpdateCapturingPoints();
                return;
            }

            if (cstr == null)
            {
                return;
            }

            float threshold;
            // Pick radius in world units from the mouse sensitivity and point size; here it is
            // used only when placing a point on a line.
            threshold = (float)editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);
            startMouse = new PointF(x, y);
            mouseMove = false;
            mouseToPtDelta = new PointF(0, 0);
            lastMouse = new PointF(x, y);

            /* Control points */

            PointAddress cpt = GetControlPointOnMouse(cstr, x, y);
            // Handles are tested before main points, so a handle lying over a point wins. The
            // handle of an already selected point is always grabbed.
            if (cpt.PtInd != -1)
            {
                if (cpt.IsLeft || cpt.IsRight)
                {
                    Segment cptstrip = cstr.Segments[cpt.SegInd];
                    BezierPt cptb = cptstrip.Points[cpt.PtInd];
                    List<BezierPt> bptco = context.AppContext.GetSelSegBezierPoints();
                    isCaptured = bptco.Contains(cptb);
                    // For an unselected point, a left handle on any point after the first is
                    // grabbed, and so is either handle on any point before the last; a right
                    // handle on the last point, or any handle of a lone point, is not grabbed here
                    // and falls through to the point tests.
                    if (!isCaptured)
                    {
                        segPoints = cptstrip.Points;
                        int cidx = segPoints.IndexOf(cptb);
                        bool cgt0 = cidx > 0;
                        if (cgt0)
                        {
                            if (cpt.IsLeft)
                            {
                                isCaptured = true;
                            }
                        }

                        if (!isCaptured)
                        {
                            bool cln1 = cidx < segPoints.Count - 1;
                            int cip1 = cln1 ? cidx + 1 : 0;
                            BezierPt cpp1 = segPoints[cip1];
                            if (cln1)
                            {
                                isCaptured = true;
                            }
                            if (cpp1.IsSmooth && !isCaptured)
                            {
                                if (cln1)
                                {
                                    if (cpt.IsRight)
                                    {
                                        isCaptured = true;
                                    }
                                }
                            }
                        }
                    }

                    // Selects the handle's point and records which side was grabbed; Move edits
                    // that handle directly from the live segment, so no snapshot is needed on this
                    // path.
                    if (isCaptured)
                    {
                        GetContext().ExecuteCommand(new StripIndexArg(cpt.PtInd), false);
                        capturedLeft = cpt.IsLeft;
                        capturedRight = cpt.IsRight;
                        capturedPointIndex = cpt.PtInd;
                        return;
                    }
                }
            }

            /* Drawing points */

            pt = PointAddress.Invalid();
            List<PointAddress> selPoints = ApplicationController.GetInstance().Context.GetSelPointsAddresses();
            foreach (PointAddress selPt in selPoints)
            {
                if (IsPointOnMousePos(selPt, x, y))
                {
                    pt = selPt;
                    break;
                }
            }
            if (pt == PointAddress.Invalid())
            {
                pt = GetPointByMousePos(cstr, x, y, PointAddress.Invalid());
            }
            // Ctrl+click toggles one point in the selection. For example, with {1, 3} selected,
            // clicking 3 gives {1} and clicking 5 gives {1, 3, 5}. capturedPointIndex stays -1, so
            // a following drag draws a rectangle instead of moving points.
            if (isCtrlPressed)
            {
                if (pt.PtInd == -1)
                {
                    selectedRect = new Avalonia.Rect(x, y, 0, 0);
                    capturedPointIndex = -1;
                    capturedLeft = false;
                    capturedRight = false;
                    return;
                }
                else
                {
                    Segment capsptstrip = cstr.Segments[pt.SegInd];
                    bpt = capsptstrip.Points[pt.PtInd];
                    mouseToPtDelta = new PointF(
                            bpt.Main.X - startMouse.X,
                            bpt.Main.Y - startMouse.Y);
                    bool sptrm = false;
                    newPoints = new List<int>();
                    foreach (int i in context.AppContext.SelPoints)
                    {
                        if (i == pt.PtInd)
                        {
                            sptrm = true;
                        }
                        else
                        {
                            newPoints.Add(i);
                        }
                    }
                    if (!sptrm)
                    {
                        newPoints.Add(pt.PtInd);
                    }
                    GetContext().ExecuteCommand(new StripIndexArg(newPoints), false);
                    capturedPointIndex = -1;
                    capturedLeft = false;
                    capturedRight = false;
                }
            }
            else
            {
                // A plain press on empty space starts a rectangle and hit-tests segment bodies. A
                // hit on an already selected segment of the selected strip tries to place an
                // on-segment point at the press position; a hit on an unselected one selects it.
                if (pt.PtInd == -1)
                {
                    capturedPointIndex = -1;
                    capturedLeft = false;
                    capturedRight = false;
                    selectedRect = new Avalonia.Rect(x, y, 0, 0);
                    address = GetObjectByMouse(x, y, -1);
                    capturedSegment = address;
                    if (address != GridCell.Invalid() && address.Row == firstArrow)
                    {
                        Segment selSeg = cstr.Segments[address.Column];
                        List<Segment> selectedSegments = context.AppContext.GetSelSegments();
                        if (selectedSegments.Contains(selSeg))
                        {
                            SetPointOnLine(threshold);
                            return;
                        }
                        context.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(address), true, "Select object"), false);
                    }
                }
                else
                {
                    // A plain press on a point selects its segment and the point in one command
                    // when the segment is not selected. If the point is already selected the
                    // selection is left alone, so a group of selected points can be dragged
                    // together.
                    Segment segpoint = cstr.Segments[pt.SegInd];
                    BezierPt spoint = segpoint.Points[pt.PtInd];
                    mouseToPtDelta = new PointF(
                            spoint.Main.X - startMouse.X,
                            spoint.Main.Y - startMouse.Y);
                    List<Segment> selectedSegSegments = context.AppContext.GetSelSegments();
                    if (!selectedSegSegments.Contains(segpoint))
                    {
                        GridCell wspecAddress = new GridCell(firstArrow, pt.SegInd);
                        context.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(wspecAddress), new StripIndexArg(pt.PtInd), true, "Select object"), false);
                    }
                    else if (context.AppContext.IndexOfSelPoint(pt.PtInd) == -1)
                    {
                        GetContext().ExecuteCommand(new StripIndexArg(pt.PtInd), false);
                    }
                    capturedPointIndex = pt.PtInd;
                    capturedLeft = false;
                    capturedRight = false;
                }
            }
            // Refreshes the snapshot after the selection changed so the drag starts from the
            // current positions.
            UpdateCapturingPoints();
        }

        public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            int kkk;
            List<int> l;
            EditorContext.OnSegmentPoint onSegmentPoint;
            BezierPt bptSel;

            // Drag threshold: the pick size divided by 3 when a point is captured and by 1.5
            // otherwise, so moving a point starts sooner than a rectangle. For example, a pick
            // size of 0.3 gives 0.1 and 0.2; exceeding it on either axis starts the drag.
            if(!mouseMove)
            {
                float dx = MathF.Abs(x - startMouse.X);
                float dy = MathF.Abs(y - startMouse.Y);

                float ptThreshold = (float)editorContext.GetEditorWindow().InvProjSize(context.MouseSensitive * SETool.s_pointSizeCoef);

                if(capturedPointIndex != -1)
                {
                    ptThreshold /= 3;
                }
                else
                {
                    ptThreshold /= (float)1.5;
                }

                mouseMove = (dx > ptThreshold) || (dy > ptThreshold);

                if(!mouseMove)
                {
                    return;
                }
            }

            onSegmentPoint = editorContext.GetOnSegmentPoint();

            // The captured point can only be resolved when exactly one segment is selected;
            // otherwise bptSel stays null.
            Segment? selSegment = context.AppContext.SelSegAddresses.Count == 1 ? context.AppContext.GetSelSegments().First() : null;
            bptSel = selSegment != null && capturedPointIndex != -1
                ? selSegment.Points[capturedPointIndex] : null;

            // Rectangle mode covers both nothing captured and an on-segment point dragged on a
            // linear span.
            if(capturedPointIndex == -1 || (onSegmentPoint.used && bptSel.IsLinear))
            {
                // Keeps the origin at the press and stores the signed size. realRect makes it
                // positive; for example, press (5,5) and pointer (2,8) give (5,5,-3,3), which
                // becomes (2,5,3,3).
                selectedRect = new Avalonia.Rect(selectedRect.X, selectedRect.Y, x - selectedRect.X, y - selectedRect.Y);

                Avalonia.Rect realRect = new Avalonia.Rect(
                                selectedRect.Width >= 0 ? selectedRect.X : selectedRect.X + selectedRect.Width, 
                                selectedRect.Height >= 0 ? selectedRect.Y : selectedRect.Y + selectedRect.Height, 
                                selectedRect.Width >= 0 ? selectedRect.Width : -selectedRect.Width, 
                                selectedRect.Height >= 0 ? selectedRect.Height : -selectedRect.Height);

                #region Drawing Onmap points
                // Dropping the on-segment point and setting capturedPointIndex to -1 makes later
                // events of this drag take the plain rectangle path.
                if (onSegmentPoint.used)
                {
                    if (context.AppContext.GetSelSegments().Count == 1 && context.AppContext.GetSelSegBezierPoints().Count != 0 && context.AppContext.GetSelSegBezierPoints().Count != 0)
                    {
                        GetContext().ExecuteCommand(new StripIndexArg(-1), false);
                    }
                    editorContext.ResetOnSegmentPoint();
                    capturedPointIndex = -1;
                }
                #endregion

                #region Select points

                #region Select segment points
                else if (context.AppContext.GetSelSegments().Count != 0 && selSegment != null)
                {
                    l = new List<int>();
                    if (isCtrlPressed)
                    {
                        foreach (int i in context.AppContext.SelPoints)
                        {
                            l.Add(i);
                        }
                    }
                    for (kkk = 0; kkk < selSegment.Points.Count; kkk++)
                    {
                        BezierPt pta = selSegment.Points[kkk];
                        if (realRect.Contains(new Avalonia.Point(pta.Main.X, pta.Main.Y)) && !l.Contains(kkk))
                        {
                            l.Add(kkk);
                        }
                    }

                    GetContext().ExecuteCommand(new StripIndexArg(l), false);

                    UpdateCapturingPoints();
                }
                #endregion
            #endregion
            }
            else
            {
                #region Vertical and horizontal move

                // Axis lock pins whichever axis has moved less in total since the press; when both
                // offsets are equal neither axis is pinned.
                if(isShiftPressed)
                {
                    float dx2 = MathF.Abs(x - startMouse.X);
                    float dy2 = MathF.Abs(y - startMouse.Y);

                    if(dx2 < dy2)
                    {
                        x = startMouse.X;
                    }
                    if (dx2 > dy2)
                    {
                        y = startMouse.Y;
                    }
                }
                // Preview move during the drag, issued with remember false; MouseUp sends the
                // final one.
                Move(x, y, isShiftPressed, false);
                #endregion
            }

            // Stored after Move, so Move reads the previous event's position when computing its
            // incremental step.
            lastMouse = new PointF(x, y);
        }
        public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            // A release without a drag is a click. A plain click that captured nothing and hit no
            // segment clears the whole selection when some strip is selected, and every piece of
            // drag state is reset.
            if(!mouseMove)
            {
                if(!isCtrlPressed && capturedPointIndex == -1 && capturedSegment == GridCell.Invalid() && ApplicationController.GetInstance().Context.IsSomeStripSelected)
                {
                    context.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()), new ClearSelectionCommand(), true, "Unselect segments"), false);
                }

                selectedRect = new Avalonia.Rect(0, 0, 0, 0);
                startMouse = new PointF(0, 0);
                lastMouse = new PointF(0, 0);
                mouseToPtDelta = new PointF(0, 0);
                capturedSegment = GridCell.Invalid();
                capturedPointIndex = -1;
                capturedLeft = false;
                capturedRight = false;
                return;
            }

            int kk;
            List<int> lk;
            Segment segdeep;
            BezierPt ptt;
            Workspace2 wspec = ApplicationController.GetInstance().Context.Workspace;
            GridCell addressk;
            PointF dir;
            bool onsegpointused;

            // Same normalisation of the signed rectangle as in MouseMove.
            Avalonia.Rect realRect = new Avalonia.Rect(
                                selectedRect.Width >= 0 ? selectedRect.X : selectedRect.X + selectedRect.Width,
                                selectedRect.Height >= 0 ? selectedRect.Y : selectedRect.Y + selectedRect.Height,
                                selectedRect.Width >= 0 ? selectedRect.Width : -selectedRect.Width,
                                selectedRect.Height >= 0 ? selectedRect.Height : -selectedRect.Height);
            // Commits the rectangle selection against the first selected segment; with Ctrl the
            // list is seeded from IndexOfSelPoint of each selected index before the points inside
            // the rectangle are added.
            if(capturedPointIndex == -1)
            {
                #region Select segments

                #region Select segment points
                if (context.AppContext.SelSegAddresses.Count != 0)
                {
                    lk = new List<int>();
                    if (isCtrlPressed)
                    {
                        foreach (int i in context.AppContext.SelPoints)
                        {
                            lk.Add(context.AppContext.IndexOfSelPoint(i));
                        }
                    }
                    addressk = context.AppContext.SelSegAddresses.First();
                    segdeep = wspec.GetSegment(addressk);
                    for (kk = 0; kk < segdeep.Points.Count; kk++)
                    {
                        ptt = segdeep.Points[kk];
                        if (realRect.Contains(new Avalonia.Point(ptt.Main.X, ptt.Main.Y)) && !lk.Contains(kk))
                        {
                            lk.Add(kk);
                        }
                    }

                    GetContext().ExecuteCommand(new StripIndexArg(lk), false);
                }
                #endregion
            #endregion
            }
            else
            {
                // Total offsets from the press, used for the same axis-lock rule as in MouseMove.
                dir = new PointF(
                        MathF.Abs(x - startMouse.X),
                        MathF.Abs(y - startMouse.Y));

                // The on-segment flag is read before the reset; when it was in use, no final Move
                // is issued on release.
                onsegpointused = editorContext.GetOnSegmentPoint().used;
                editorContext.ResetOnSegmentPoint();

                #region Move
                if (!onsegpointused)
                {
                    #region Vertical and horizontal move

                    if (isShiftPressed)
                    {
                        if (dir.X < dir.Y)
                        {
                            x = startMouse.X;
                            
                        }
                        if (dir.X > dir.Y)
                        {
                            y = startMouse.Y;
                        }
                    }
                    // Final move with remember true, after the same axis pinning as the preview
                    // moves.
                    Move(x, y, isShiftPressed, true);
                }
                    #endregion
                    #endregion
            }
            // Returns to idle; lastMouse keeps the release position.
            capturedSegment = GridCell.Invalid();
            capturedPointIndex = -1;
            capturedLeft = false;
            capturedRight = false;
            selectedRect = new Avalonia.Rect(0, 0, 0, 0);
            startMouse = new PointF(0, 0);
            lastMouse = new PointF(x, y);
            mouseToPtDelta = new PointF(0, 0);
            mouseMove = false;
        }

        #endregion

        #region Points
        /// <summary>
        /// Rebuilds the position snapshot used by Move. It is filled only when exactly one segment
        /// is selected, with one entry per selected index keyed by that segment's row and column,
        /// so later lookups in Move match only points that were selected when this ran.
        /// </summary>
        private void UpdateCapturingPoints()
        {
            capturedPoints.Clear();
            IAvaloniaReadOnlyList<GridCell> uniqueAddresses;
            GridCell address;
            Workspace2 wspec2 = ApplicationController.GetInstance().Context.Workspace;
            uniqueAddresses = ApplicationController.GetInstance().Context.SelSegAddresses;
            if (uniqueAddresses.Count != 1)
            {
                return;
            }

            address = uniqueAddresses[0];

            IAvaloniaReadOnlyList<int> indecies = ApplicationController.GetInstance().Context.SelPoints;
            foreach (int idx in indecies)
            {
                PointAddress pt = new PointAddress(address.Row, address.Column, idx, false, false);
                BezierPt point = wspec2.GetSelectedSegmentPoint(pt);
                capturedPoints.Add(pt, (PointF)point);
            }
        }

        /// <summary>
        /// Applies a drag or nudge to the first selected segment. x and y are a world position for
        /// mouse calls and an offset for keyboard calls, where startMouse and mouseToPtDelta are
        /// zero. Branches run in order: on-segment point, left handle, right handle, then main
        /// points with snapping and joining. remember is passed through to ExecuteCommand.
        /// </summary>
        public void Move(float x, float y, bool isShiftPressed, bool remember)
        {
            int k;
            int t;
            List<BezierPt> lp;
            BezierPt bpt;
            BezierPt pc;
            BezierPt bpt2;
            PointAddress pto;
            PointAddress ptc;
            Segment seg2;
            List<StripPointEntry> l3;

            IAvaloniaReadOnlyList<int> lselpoints = context.AppContext.SelPoints;
            // Nothing to move without selected points.
            if (lselpoints.Count == 0)
            {
                return;
            }

            float gs;
            EditorContext.OnSegmentPoint onpoint;
            AvaloniaList<LedStrip> strips = context.WEStrips.LEDStrips;
            Workspace2 wspec = ApplicationController.GetInstance().Context.Workspace;
            GridCell address = context.AppContext.SelSegAddresses.First();
            LedStrip strip = strips[address.Row];
            Segment segpage = wspec.GetSegment(address);
            lp = segpage.Points;
            onpoint = editorContext.GetOnSegmentPoint();
            // gs is the pick radius, used as the grid snapping distance.
            gs = (float)editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);
            // On-segment point: its position follows the pointer, while the right handle of point
            // capturedPointIndex and the left handle of the next point both shift by the step
            // since lastMouse, reshaping the span between them. Clones are edited so the segment
            // changes only through the command.
            if (onpoint.used)
            {
                onpoint.point.Main = new PointF(x, y);
                float num4 = x - lastMouse.X;
                float num5 = y - lastMouse.Y;
                List<PointAddress> list = new List<PointAddress>();
                List<BezierPt> list2 = new List<BezierPt>();
                int emd = capturedPointIndex;
                bpt = segpage.Points[emd].Clone();
                bpt.Right = new PointF(bpt.Right.X + num4, bpt.Right.Y + num5);
                list.Add(new PointAddress(address.Row, address.Column, emd, false, false));
                list2.Add(bpt);
                bpt = segpage.Points[emd + 1].Clone();
                bpt.Left = new PointF(bpt.Left.X + num4, bpt.Left.Y + num5);
                list.Add(new PointAddress(address.Row, address.Column, emd + 1, false, false));
                list2.Add(bpt);
                context.ExecuteCommand(new SetPointsCommand(list, list2, ""), remember);
                list.Clear();
                list2.Clear();
                return;
            }
            // Left-handle drag sets the handle to the pointer. On a smooth point other than the
            // first, the right handle is mirrored: it keeps its length and points the opposite
            // way. For example, main (0,0), right (2,0) and pointer (0,3) give the unit vector
            // (0,1), so right becomes (0,-2).
            if (capturedLeft)
            {
                List<PointAddress> list3 = new List<PointAddress>();
                List<BezierPt> list4 = new List<BezierPt>();
                int lse = capturedPointIndex;
                pc = lp[capturedPointIndex].Clone();
                pc.Left = new PointF(x, y);
                if (pc.IsSmooth && lse != 0)
                {
                    float distance2 = MathF.Sqrt(MathUtils.DistPow2(pc.Main, pc.Right));
                    PointF wrapVector = MathUtils.GetNormalizedVector(MathUtils.GetVector(pc.Main, new PointF(x, y)));
                    pc.Right = new PointF(pc.Main.X - wrapVector.X * distance2, pc.Main.Y - wrapVector.Y * distance2);
                }
                list4.Add(pc);
                list3.Add(new PointAddress(address.Row, address.Column, lse, false, false));
                context.ExecuteCommand(new SetPointsCommand(list3, list4, ""), remember);
                list3.Clear();
                list4.Clear();
                return;
            }
            // Right-handle drag, mirroring the left handle the same way on a smooth point other
            // than the last.
            if (capturedRight)
            {
                List<PointAddress> list5 = new List<PointAddress>();
                List<BezierPt> list6 = new List<BezierPt>();
                int lle = capturedPointIndex;
                bpt2 = lp[capturedPointIndex].Clone();
                bpt2.Right = new PointF(x, y);
                if (bpt2.IsSmooth && lle != lp.Count - 1)
                {
                    float distance3 = MathF.Sqrt(MathUtils.DistPow2(bpt2.Main, bpt2.Left));
                    PointF wrapVector2 = MathUtils.GetNormalizedVector(MathUtils.GetVector(bpt2.Main, new PointF(x, y)));
                    bpt2.Left = new PointF(bpt2.Main.X - wrapVector2.X * distance3, bpt2.Main.Y - wrapVector2.Y * distance3);
                }
                list6.Add(bpt2);
                list5.Add(new PointAddress(address.Row, address.Column, lle, false, false));
                context.ExecuteCommand(new SetPointsCommand(list5, list6, ""), remember);
                list5.Clear();
                list6.Clear();
                return;
            }

            #region Vertical or horizontal move
            // Snapping: the pointer is shifted to the grabbed point's position, snapped to the
            // grid within gs, then shifted back, so the point rather than the cursor lands on the
            // grid. With Shift, only the dominant axis keeps the snapped value; the other axis
            // returns to its incoming value, which the mouse handlers have already pinned to the
            // press.
            if (isShiftPressed)
            {
                float dx3 = x - startMouse.X;
                float dy3 = y - startMouse.Y;
                float px2 = x;
                float py2 = y;
                x += mouseToPtDelta.X;
                y += mouseToPtDelta.Y;
                ApplicationController.GetInstance().Context.WEGrids.Snap(ref x, ref y, gs);
                x -= mouseToPtDelta.X;
                y -= mouseToPtDelta.Y;
                if (MathF.Abs(dx3) < MathF.Abs(dy3))
                {
                    x = px2;
                }
                else
                {
                    y = py2;
                }
            }
            else
            {
                x += mouseToPtDelta.X;
                y += mouseToPtDelta.Y;
                ApplicationController.GetInstance().Context.WEGrids.Snap(ref x, ref y, gs);
                x -= mouseToPtDelta.X;
                y -= mouseToPtDelta.Y;
            }
            #endregion

            #region Move segment
            // One entry per selected point; positions are filled in below from the snapshot.
            l3 = new List<StripPointEntry>();
            foreach (int item in lselpoints)
            {
                PointAddress point3 = new PointAddress(address.Row, address.Column, item, false, false);
                l3.Add(new StripPointEntry(point3, default(PointF)));
            }

            bool moved = false;
            // When a single point is dragged, another point of the same strip under its would-be
            // position is looked for. Both segments need at least 2 points, or more than 2 when
            // they are the same segment.
            if (l3.Count == 1)
            {
                pto = l3.First().Point;
                ptc = GetPointByMousePos(strip, x + mouseToPtDelta.X, y + mouseToPtDelta.Y, pto);
                if (ptc.SegInd > -1)
                {
                    seg2 = strip.Segments[ptc.SegInd];
                    bool isLastCaptEnd = ptc.PtInd == 0 || ptc.PtInd == strip.Segments[ptc.SegInd].Points.Count - 1;
                    bool isLastJoinEnd = pto.PtInd == 0 || pto.PtInd == strip.Segments[pto.SegInd].Points.Count - 1;
                    bool allends = isLastCaptEnd && isLastJoinEnd;
                    if (((2 <= segpage.Points.Count) && (2 <= seg2.Points.Count) && (segpage != seg2)) ||
                       ((2 < segpage.Points.Count) && (segpage == seg2)))
                    {
                        // On the final move, when both points are segment ends on different
                        // segments, a Join objects command selects the lower segment column,
                        // places the dragged point and applies ChangePointPropertyAction with the
                        // target and the dragged point. When both ends lie on the same segment, no
                        // command runs but moved is still set.
                        if (allends && remember)
                        {
                            if (ptc.SegInd != address.Column)
                            {
                                context.ExecuteCommand(
                                    new CompositeCommand(
                                        new StripIndexArg(-1),
                                        new SelectSegmentCommand(
                                            new GridCell(
                                                address.Row,
                                                ptc.SegInd < address.Column ? ptc.SegInd : address.Column)),
                                        new SetStripPointsAction(
                                                new PointAddress(address.Row, address.Column, pto.PtInd, false, false),
                                                new PointF(x, y)
                                            ),
                                        new ChangePointPropertyAction(ptc,
                                                new PointAddress(address.Row, address.Column, pto.PtInd, false, false)
                                            ),
                                        true, "Join objects"
                                    ),
                                    remember
                                );
                            }
                        }
                        else
                        {
                            // Otherwise the selection snaps onto the target: the offset is the
                            // target's position minus the grabbed point's original position (press
                            // plus delta). For example, an original (10,10) and a target (12,9)
                            // shift every point by (2,-1).
                            BezierPt bptSel = strip.Segments[ptc.SegInd].Points[ptc.PtInd];
                            float snapDx = bptSel.Main.X - (startMouse.X + mouseToPtDelta.X);
                            float snapDy = bptSel.Main.Y - (startMouse.Y + mouseToPtDelta.Y);
                            for (k = 0; k < l3.Count; k++)
                            {
                                PointAddress key = l3[k].Point;
                                PointF point4 = capturedPoints[key];
                                l3[k] = new StripPointEntry(key, new PointF(point4.X + snapDx, point4.Y + snapDy));
                            }

                            context.ExecuteCommand(new SetStripPointsAction(l3), remember);
                        }

                        moved = true;
                    }
                }
            }
            // Plain move: the total offset since the press is added to each snapshot position. For
            // example, a press at (4,4) and a pointer at (6,5) move each point by (+2,+1).
            if (!moved)
            {
                float moveDx = x - startMouse.X;
                float moveDy = y - startMouse.Y;
                for (t = 0; t < l3.Count; t++)
                {
                    PointAddress key = l3[t].Point;
                    PointF point5 = capturedPoints[key];
                    l3[t] = new StripPointEntry(key, new PointF(point5.X + moveDx, point5.Y + moveDy));
                }
                context.ExecuteCommand(new SetStripPointsAction(l3), remember);
            }
            #endregion
        }

        /// <summary>
        /// Tries to place a point on the line of each selected segment in turn; the first segment
        /// where GetPointOnLine returns an index at or above 0 wins. That index is selected and
        /// captured and the on-segment point is stored, so the following drag goes to Move's first
        /// branch, which edits points j and j+1.
        /// </summary>
        public void SetPointOnLine(float threshold, float x, float y)
        {
            int i;
            int j;
            List<Segment> lsel = context.AppContext.GetSelSegments();
            editorContext.ResetOnSegmentPoint();
            for (i = 0; i < lsel.Count; i++)
            {
                Segment sel = lsel[i];
                EditorContext.OnSegmentPoint onpoint;
                j = editorContext.GetPointOnLine(out onpoint, sel, x, y, threshold);
                if (j > -1)
                {
                    GetContext().ExecuteCommand(new StripIndexArg(j), false);
                    editorContext.SetOnSegmentPoint(onpoint);
                    capturedPointIndex = j;
                    return;
                }
            }
        }

        /// <summary>
        /// Uses the press position, as MouseDown does when a selected segment's line is clicked.
        /// </summary>
        private void SetPointOnLine(float threshold)
        {
            SetPointOnLine(threshold, startMouse.X, startMouse.Y);
        }

        #endregion

        #region Drafting
        /// <summary>
        /// Draws in layers: handle lines, handle circles, direction arrows, main points, and last
        /// the rubber band on top. Each paint is disposed after its layer.
        /// </summary>
        public override void DrawForeground(SkiaSharp.SKCanvas canvas)
        {
            using (SkiaSharp.SKPaint greenPaint = new SkiaSharp.SKPaint())
            {
                greenPaint.Style = SkiaSharp.SKPaintStyle.Stroke;
                greenPaint.IsAntialias = true;
                greenPaint.StrokeWidth = editorContext.Width1px;
                greenPaint.FilterQuality = SkiaSharp.SKFilterQuality.High;
                greenPaint.IsDither = true;
                greenPaint.Color = SkiaSharp.SKColors.White;

                DrawControlLines(canvas, greenPaint);
            }

            using (SkiaSharp.SKPaint blackPaint = new SkiaSharp.SKPaint())
            {
                blackPaint.Style = SkiaSharp.SKPaintStyle.Fill;
                blackPaint.IsAntialias = true;
                blackPaint.StrokeWidth = editorContext.Width1px * 2;
                blackPaint.FilterQuality = SkiaSharp.SKFilterQuality.High;
                blackPaint.IsDither = true;
                blackPaint.Color = SkiaSharp.SKColors.White;

                DrawControlPoints(canvas, blackPaint);
            }

            using (SkiaSharp.SKPaint pinkPaint = new SkiaSharp.SKPaint())
            {
                pinkPaint.Style = SkiaSharp.SKPaintStyle.Stroke;
                pinkPaint.IsAntialias = true;
                pinkPaint.StrokeWidth = editorContext.Width1px * 2;
                pinkPaint.FilterQuality = SkiaSharp.SKFilterQuality.High;
                pinkPaint.IsDither = true;

                DrawDirections(canvas, pinkPaint);
            }

            using (SkiaSharp.SKPaint paintP = new SkiaSharp.SKPaint())
            {
                paintP.Style = SkiaSharp.SKPaintStyle.Stroke;
                paintP.IsAntialias = true;
                paintP.StrokeWidth = editorContext.Width1px * 2;
                paintP.FilterQuality = SkiaSharp.SKFilterQuality.High;
                paintP.IsDither = true;

                DrawPoints(canvas, paintP);
            }

            // The rubber band exists only between a press on empty space and the release; the
            // signed size is passed through projection unchanged.
            if(selectedRect.Width != 0 || selectedRect.Height != 0)
            {
                using(SkiaSharp.SKPaint dashedPaint = new SkiaSharp.SKPaint())
                {
                    dashedPaint.Style = SkiaSharp.SKPaintStyle.Stroke;
                    dashedPaint.IsAntialias = true;
                    dashedPaint.Color = SkiaSharp.SKColors.LightGray;
                    dashedPaint.StrokeWidth = editorContext.Width1px;

                    canvas.DrawRect(
                        (float)editorUC.ProjX(selectedRect.X),
                        (float)editorUC.ProjY(selectedRect.Y),
                        (float)editorUC.ProjW(selectedRect.Width),
                        (float)editorUC.ProjH(selectedRect.Height),
                    dashedPaint);
                }
            }
        }

        /// <summary>
        /// Draws each point of the selected segments as a square centred on its projected main
        /// position, coloured by whether it is in the selected point list and whether the strip is
        /// digital or analog.
        /// </summary>
        protected override void DrawPoints(SkiaSharp.SKCanvas canvas, SkiaSharp.SKPaint paint)
        {
            float pointSize;
            ActionContext stripEditor = ApplicationController.GetInstance().Context;
            List<BezierPt> lstSelectedSegPoints;
            
            LedStrip? strip = stripEditor.SelectedStrip;
            if (strip == null)
            {
                return;
            }
            // Square side in screen units: the drawing point size times the point coefficient
            // times one pixel's width, scaled by 0.6.
            pointSize = context.DrawingPointSize * SETool.s_pointSizeCoef * editorContext.Width1px * 0.6f;

            List<Segment> selSegments = stripEditor.GetSelSegments();
            lstSelectedSegPoints = stripEditor.GetSelSegBezierPoints();
            if (lstSelectedSegPoints == null)
            {
                return;
            }
            // selected segment
            foreach (Segment selSegment in selSegments)
            {
                foreach (BezierPt pt in selSegment.Points)
                {
                    PointF ptProj = pt.Main;
                    if (strip.IsDigital)
                        paint.Color = lstSelectedSegPoints.Contains(pt) ? editorContext.DigitalSelSegColor : editorContext.PointColor;
                    else
                        paint.Color = lstSelectedSegPoints.Contains(pt) ? editorContext.AnalogSelSegColor : editorContext.PointColor;
                    canvas.DrawRect((float)editorUC.ProjX(ptProj.X) - pointSize / 2, (float)editorUC.ProjY(ptProj.Y) - pointSize / 2, pointSize, pointSize, paint);
                }
            }
        }

        /// <summary>
        /// For each span between consecutive points, draws a line from the start point to its right
        /// handle and from the end point to its left handle. Spans whose start point is linear are
        /// skipped, so handles appear only on curved spans.
        /// </summary>
        protected void DrawControlLines(SkiaSharp.SKCanvas canvas, SkiaSharp.SKPaint paint)
        {
            int i;
            ActionContext stripEditor = ApplicationController.GetInstance().Context;
            BezierPt bp1, bp2;
            LedStrip? strip = stripEditor.SelectedStrip;
            if (strip == null)
            {
                return;
            }
            List<Segment> selSegments = stripEditor.GetSelSegments();
            List<BezierPt> lstSelectedSegPoints = stripEditor.GetSelSegBezierPoints();
            if (lstSelectedSegPoints == null)
            {
                return;
            }

            foreach (Segment selSegment in selSegments)
            {
                for (i = 1; i < selSegment.Points.Count; i++)
                {
                    bp1 = selSegment.Points[i - 1];
                    bp2 = selSegment.Points[i];

                    if (bp1.IsLinear)
                        continue;

                    canvas.DrawLine(editorUC.Proj(bp1.MainSK), editorUC.Proj(bp1.RightSK), paint);
                    canvas.DrawLine(editorUC.Proj(bp2.MainSK), editorUC.Proj(bp2.LeftSK), paint);
                }
            }
        }

        /// <summary>
        /// Draws a circle at each handle of the curved spans, using the same span rule as
        /// DrawControlLines so circles and lines always match.
        /// </summary>
        protected void DrawControlPoints(SkiaSharp.SKCanvas canvas, SkiaSharp.SKPaint paint)
        {
            int i;
            ActionContext stripEditor = ApplicationController.GetInstance().Context;
            float pointSize;
            BezierPt bp1, bp2;
            LedStrip? strip = stripEditor.SelectedStrip;
            if (strip == null)
            {
                return;
            }
            pointSize = context.DrawingPointSize * SETool.s_pointSizeCoef * editorContext.Width1px * 0.6f;
            List<Segment> selSegments = stripEditor.GetSelSegments();

            foreach (Segment selSegment in selSegments)
            {
                for (i = 1; i < selSegment.Points.Count; i++)
                {
                    bp1 = selSegment.Points[i - 1];
                    bp2 = selSegment.Points[i];

                    if (bp1.IsLinear)
                        continue;

                    canvas.DrawCircle(editorUC.Proj(bp1.RightSK), pointSize/2, paint);
                    canvas.DrawCircle(editorUC.Proj(bp2.LeftSK), pointSize/2, paint);
                }
            }
        }

        /// <summary>
        /// Draws one arrow per span of each selected segment, coloured by strip type. The arrow
        /// size is the smaller of a third of the span's projected length and ptSize / 1.6; for
        /// example, a 30-pixel span with ptSize 24 gives min(10, 15) = 10.
        /// </summary>
        protected override void DrawDirections(SkiaSharp.SKCanvas canvas, SkiaSharp.SKPaint paint)
        {
            int i;
            ActionContext stripEditor = ApplicationController.GetInstance().Context;
            BezierPt p1, p2;
            float dir;
            LedStrip? strip = stripEditor.SelectedStrip;
            if (strip == null)
            {
                return;
            }
            float ptSize = context.DrawingPointSize * SETool.s_pointSizeCoef * editorContext.Width1px * 1.5f;

            List<Segment> selSegments = stripEditor.GetSelSegments();

            if (strip.IsDigital)
            {
                paint.Color = editorContext.DigitalSelSegColor;
            }
            else
            {
                paint.Color = editorContext.AnalogSelSegColor;
            }

            foreach (Segment selSegment in selSegments)
            {
                // selected segment
                for (i = 0; i < selSegment.Points.Count - 1; i++)
                {
                    p1 = selSegment.Points[i];
                    p2 = selSegment.Points[i + 1];
                    
                    dir = (float)Math.Sqrt(
                                MathUtils.DistPow2(
                                    editorUC.ProjX(p1.Main.X), 
                                    editorUC.ProjY(p1.Main.Y),
                                    editorUC.ProjX(p2.Main.X), 
                                    editorUC.ProjY(p2.Main.Y))
                    );

                    // p2 is passed before p1, so the arrow's orientation follows DrawArrow's
                    // argument order for the span from point i to point i + 1.
                    DrawArrow(canvas, paint, p2, p1, MathF.Min(dir / 3, ptSize / (float)1.6));
                }
            }
        }
        #endregion
        #endregion
    }
}
