/*
 * Lets the user draw and extend strip segments in the strip editor. A press on an end point of the
 * selected strip inserts a copy of that end point and captures it. A press elsewhere appends a new
 * segment with one point; dragging past a small threshold adds and captures a second point.
 * MouseMove moves the captured point with unrecorded commands, snapping to nearby segment ends.
 * MouseUp records the final position, or joins or closes segments, and merges those commands into
 * the earlier ones. The three fields carry drag state from one mouse event to the next, and each
 * path that ends a drag resets them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Avalonia.Input;
using FenbeRa.Bezier;
using LSS.GUI.Mapping;
using SkiaSharp;

namespace LSS.GUI.StripEditor;

public class SETAdd : SETool
{
    /// <summary>
    /// Index within the selected segment of the point being dragged, or -1 when no point is
    /// captured. MouseMove and MouseUp only move, join or close when it is not -1.
    /// </summary>
    private int capturedPointIndex;
    /// <summary>
    /// Anchor for the Shift axis lock: the clicked end point, or the snapped click position when a
    /// new segment is started.
    /// </summary>
    private PointF startMouse;
    /// <summary>
    /// Origin for the drag distance that MouseMove measures. It is moved to the new point's
    /// position once that point is added.
    /// </summary>
    private PointF startDraggingPos;

    public SETAdd()
    {
        Cursor = new Cursor(StandardCursorType.Cross);
        OnInit();
    }

    public override void OnInit()
    {
        base.OnInit();
        capturedPointIndex = -1;
        startMouse = new PointF(0, 0);
        startDraggingPos = new PointF(0, 0);
    }

    public override void OnDeinit()
    {
        capturedPointIndex = -1;
        startMouse = new PointF(0, 0);
        startDraggingPos = new PointF(0, 0);
        base.OnDeinit();
    }

    public override void Unactivate()
    {
        capturedPointIndex = -1;
        startMouse = new PointF(0, 0);
        startDraggingPos = new PointF(0, 0);
    }

    public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        // The first selected strip is the one edited; with no selected strip every mouse handler
        // does nothing.
        var selectedSegments = ApplicationController.GetInstance().Context.SelStripIndexes;
        if (selectedSegments.Count == 0)
            return;

        var selectedSegmentIndex = selectedSegments[0];

        // The pick radius converts the screen-space mouse sensitivity into world units, so hit
        // testing feels the same at any zoom. Trackdown then adjusts x and y in place using that
        // radius.
        var pointSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
        ApplicationController.GetInstance().Context.WEGrids.Trackdown(ref x, ref y, pointSize);

        var strip = ApplicationController.GetInstance().Context.Workspace.GetStrip(selectedSegmentIndex);
        startMouse = new PointF(x, y);
        startDraggingPos = new PointF(x, y);
        capturedPointIndex = -1;
        // Looks for a segment end of this strip near the click. With an undefined exclusion
        // address, no point is skipped.
        var closestEndPt = GetEndPointByMousePos(strip, x, y, PointAddress.Undefined());
        if (closestEndPt.PtIndex != -1)
        {
            var closesetSegment = ApplicationController.GetInstance().Context.Workspace.GetSegment(new GridCell(closestEndPt.StripIndex, closestEndPt.SegIndex));
            var closestPoint = closesetSegment.Points[closestEndPt.PtIndex];
            // The last-point case is tested first, so a segment with a single point (index 0 is
            // also the last) grows at its end.
            if (closestEndPt.PtIndex == closesetSegment.Points.Count - 1)
            {
                context.ExecuteCommand(new CompositeCommand(
                    new StripIndexArg(-1),
                    new SelectSegmentCommand(new GridCell(closestEndPt.StripIndex, closestEndPt.SegIndex)),
                    new AddPointCommand(new PointAddress(closestEndPt.StripIndex, closestEndPt.SegIndex, closestEndPt.PtIndex + 1, false, false), new BezierPt(new PointF(closestPoint.Main.X, closestPoint.Main.Y))),
                    new StripIndexArg(closestEndPt.PtIndex + 1),

                    true, string.Format("Add point", Array.Empty<object>())
                ), true);

                // The copy sits just after the old last point, so later drags move the copy and
                // leave the original end in place.
                capturedPointIndex = closestEndPt.PtIndex + 1;
            }
            else if (closestEndPt.PtIndex == 0)
            {
                context.ExecuteCommand(new CompositeCommand(
                    new StripIndexArg(-1),
                    new SelectSegmentCommand(new GridCell(closestEndPt.StripIndex, closestEndPt.SegIndex)),
                    new AddPointCommand(new PointAddress(closestEndPt.StripIndex, closestEndPt.SegIndex, closestEndPt.PtIndex, false, false), new BezierPt(new PointF(closestPoint.Main.X, closestPoint.Main.Y))),
                    new StripIndexArg(closestEndPt.PtIndex),

                    true, string.Format("Add point", Array.Empty<object>())
                ), true);

                capturedPointIndex = closestEndPt.PtIndex;
            }

            // Shift constraints are measured from the end point that was hit, not from the snapped
            // mouse position.
            startMouse = new PointF(closestPoint.Main.X, closestPoint.Main.Y);
            startDraggingPos = new PointF(closestPoint.Main.X, closestPoint.Main.Y);
            return;
        }

        // Nothing near: append a new segment after the last one (index Segments.Count), select it
        // and give it a single point at the click. No point is captured yet, so MouseMove decides
        // whether a drag adds a second point.
        context.ExecuteCommand(new CompositeCommand(
            new StripIndexArg(-1),
            new SelectSegmentCommand(GridCell.Invalid()),
            new InsertStripSegmentAction(new GridCell(selectedSegmentIndex, strip.Segments.Count), new Segment()),
            new SelectSegmentCommand(new GridCell(selectedSegmentIndex, strip.Segments.Count)),
            new SetBezierPointsCommand(new GridCell(selectedSegmentIndex, strip.Segments.Count), new BezierPt(new PointF(x, y))),
            new StripIndexArg(0),

            true, string.Format("Add point", Array.Empty<object>())
        ), true);
    }

    public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        var selectedSegments = ApplicationController.GetInstance().Context.SelStripIndexes;
        if (selectedSegments.Count == 0)
            return;

        var selectedSegmentIndex = selectedSegments[0];

        var basePointSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
        ApplicationController.GetInstance().Context.WEGrids.Trackdown(ref x, ref y, basePointSize);

        // All later addresses use the first selected segment, which MouseDown has just selected.
        var segAddress = context.AppContext.SelSegAddresses.First();

        var segment = ApplicationController.GetInstance().Context.Workspace.GetSegment(segAddress);

        float deltaX = MathF.Abs(x - startDraggingPos.X);
        float deltaY = MathF.Abs(y - startDraggingPos.Y);

        // Shift locks the point to the dominant axis relative to startMouse. For example, a delta
        // of (5, 2) keeps x and resets y. When both deltas are equal, neither coordinate changes.
        if (isShiftPressed)
        {
            if (deltaX < deltaY) x = startMouse.X;
            if (deltaX > deltaY) y = startMouse.Y;
        }

        if (capturedPointIndex == -1)
        {
            // A new point needs movement beyond a third of the pick radius. With a radius of 0.3,
            // a move of 0.05 adds nothing, and a move of 0.12 adds the point.
            basePointSize = basePointSize / 3;
            if (basePointSize < MathF.Max(deltaX, deltaY))
            {
                // Captures the index just past the current last point, which the point set by the
                // next command is taken to occupy.
                capturedPointIndex = segment.Points.Count;
                context.ExecuteCommand(new CompositeCommand(
                    new StripIndexArg(-1),
                    new SetBezierPointsCommand(segAddress, new BezierPt(new PointF(x, y))),
                    new StripIndexArg(capturedPointIndex),

                    true, string.Format("Insert object", Array.Empty<object>())
                ), true);

                // Merges this insertion into the segment-creation command from MouseDown, so one
                // undo removes both.
                context.MergeTwoLastCommands();

                startDraggingPos = new PointF(x, y);
            }
        }
        else
        {
            var strip = ApplicationController.GetInstance().Context.Workspace.GetStrip(selectedSegmentIndex);
            // Searches for a nearby segment end, excluding the captured point so it cannot snap to
            // itself.
            var closestEndPt = GetEndPointByMousePos(strip, x, y, new PointAddress(segAddress.Row, segAddress.Column, capturedPointIndex, false, false));

            // Without a nearby end point, the captured point follows the mouse. Next to another
            // end, it is placed exactly on that end's position. These moves pass false as the last
            // argument and are only previews; MouseUp records the final one.
            if (closestEndPt.SegIndex == -1 || (closestEndPt.PtIndex != 0 && closestEndPt.PtIndex != strip.Segments[closestEndPt.SegIndex].Points.Count - 1))
            {
                context.ExecuteCommand(new SetStripPointsAction(new PointAddress(segAddress.Row, segAddress.Column, capturedPointIndex, false, false), new PointF(x, y)), false);
            }
            else
            {
                var closestPoint = strip.Segments[closestEndPt.SegIndex].Points[closestEndPt.PtIndex];
                var capturedPoint = segment.Points[capturedPointIndex];

                context.ExecuteCommand(new SetStripPointsAction(new PointAddress(segAddress.Row, segAddress.Column, capturedPointIndex, false, false), new PointF(closestPoint.Main.X, closestPoint.Main.Y)), false);
            }
        }
    }

    public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        var selectedSegments = ApplicationController.GetInstance().Context.SelStripIndexes;
        if (selectedSegments.Count == 0)
            return;

        var selectedSegmentIndex = selectedSegments[0];

        // A plain click that only created a one-point segment ends here and leaves that segment as
        // it is.
        if (capturedPointIndex == -1)
            return;

        var pointSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
        ApplicationController.GetInstance().Context.WEGrids.Trackdown(ref x, ref y, pointSize);

        // Unlike MouseMove, the Shift lock here compares distances from startMouse.
        var deltaX = Math.Abs(x - startMouse.X);
        var deltaY = Math.Abs(y - startMouse.Y);

        if (isShiftPressed)
        {
            if (deltaX < deltaY) x = startMouse.X;
            if (deltaX > deltaY) y = startMouse.Y;
        }

        var segAddress = context.AppContext.SelSegAddresses.First();

        // In this method the variable strip holds the selected segment and segment holds the
        // selected strip.
        var strip = ApplicationController.GetInstance().Context.Workspace.GetSegment(segAddress);
        var segment = ApplicationController.GetInstance().Context.Workspace.GetStrip(selectedSegmentIndex);

        var closestEndPt = GetEndPointByMousePos(segment, x, y, new PointAddress(segAddress.Row, segAddress.Column, capturedPointIndex, false, false));

        if (closestEndPt.SegIndex == -1 || (closestEndPt.PtIndex != 0 && closestEndPt.PtIndex != segment.Segments[closestEndPt.SegIndex].Points.Count - 1))
        {
            // Free drop: records the final position and merges it with the preceding insertion
            // into one undo step.
            context.ExecuteCommand(new SetStripPointsAction(new PointAddress(segAddress.Row, segAddress.Column, capturedPointIndex, false, false), new PointF(x, y)), true);
            context.MergeTwoLastCommands();
        }
        else if (closestEndPt.SegIndex != segAddress.Column)
        {
            // join with another segment

            context.ExecuteCommand(new CompositeCommand(
                new SetStripPointsAction(new PointAddress(segAddress.Row, segAddress.Column, capturedPointIndex, false, false), new PointF(x, y)),
                new StripIndexArg(-1),
                new SelectSegmentCommand(new GridCell(segAddress.Row, closestEndPt.SegIndex < segAddress.Column ? closestEndPt.SegIndex : segAddress.Column)),
                new ChangePointPropertyAction(closestEndPt, new PointAddress(segAddress.Row, segAddress.Column, capturedPointIndex, false, false)),
                true, "Join object"
            ), true);

            // Two merges fold the join, the insertion and the command before it into a single undo
            // entry.
            context.MergeTwoLastCommands();
            context.MergeTwoLastCommands();
        }
        else
        {
            // Dropping on an end of its own segment closes the shape, unless the segment has only
            // two points.
            var pointsCount = strip.Points.Count;
            if (pointsCount == 2)
                return;

            // enclose with start point
            context.ExecuteCommand(new CompositeCommand(
                new StripIndexArg(-1),
                new RemoveStripPointsAction(new PointAddress(segAddress.Row, segAddress.Column, capturedPointIndex, false, false)),
                new SetBezierPointsCommand(segAddress, strip.Points[0].Clone()),
                true, string.Format("Enclose object", Array.Empty<object>())
            ), true);

            context.MergeTwoLastCommands();
            context.MergeTwoLastCommands();
        }

        startMouse = new PointF(0, 0);
        startDraggingPos = new PointF(0, 0);
        capturedPointIndex = -1;
    }

    public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
    {
        var key = keyEvent.Key;
        if (key == Key.Delete)
        {
            editorContext.RemoveSelectedSegments();
            return;
        }

        if (isCtrlPressed)
        {
            if (key == Key.C)
            {
                editorContext.CopySelected();
                return;
            }

            if (key == Key.V)
            {
                editorContext.StartPasting();
                return;
            }
        }

        // After any other key, a drag in progress is re-evaluated so a Shift press takes effect
        // without the mouse moving.
        if (capturedPointIndex != -1)
        {
            MouseMove(mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }
    }
    public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
    {
        // if something is captured
        if (capturedPointIndex != -1)
        {
            // imitate mouse move to handle shift key press
            MouseMove(mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }
    }
    protected override void DrawPoints(SKCanvas canvas, SKPaint paint)
    {
        var actionContext = ApplicationController.GetInstance().Context;
        var selStrip = actionContext.SelectedStrip;
        if (selStrip is null)
            return;

        // Index of the selected strip, used to build the grid cell of each segment when checking
        // selection.
        var selStripIndex = context.WEStrips.LEDStrips.IndexOf(selStrip);

        // Marker size scales with the editor's one-pixel width, so the squares keep a fixed
        // on-screen size.
        var pointSize = context.DrawingPointSize * SETool.s_pointSizeCoef * editorContext.Width1px * 0.7f;
        for (var i = 0; i < selStrip.Segments.Count; i++)
        {
            var segment = selStrip.Segments[i];
            if (selStrip.IsDigital)
            {
                // The color is set before the empty-segment check. A segment in SelSegAddresses
                // gets the selected-segment color; the strip's other segments get the
                // selected-strip color. Digital and analog strips use separate palettes.
                paint.Color = actionContext.SelectedStrip == selStrip ? actionContext.SelSegAddresses.Contains(new GridCell(selStripIndex, i)) ? editorContext.DigitalSelSegColor : editorContext.DigitalSelColor : editorContext.DigitalColor;
            }
            else
            {
                paint.Color = actionContext.SelectedStrip == selStrip ? actionContext.SelSegAddresses.Contains(new GridCell(selStripIndex, i)) ? editorContext.AnalogSelSegColor : editorContext.AnalogSelColor : editorContext.AnalogColor;
            }

            if (segment.Points.Count == 0) continue;

            var startEndPt = segment.Points[0].Main;
            var stopEndPt = segment.Points[segment.Points.Count - 1].Main;

            // Only the two ends of each segment are drawn, as squares centred on their projected
            // positions.
            canvas.DrawRect((float)editorUC.ProjX(startEndPt.X) - pointSize / 2, (float)editorUC.ProjY(startEndPt.Y) - pointSize / 2, pointSize, pointSize, paint);
            canvas.DrawRect((float)editorUC.ProjX(stopEndPt.X) - pointSize / 2, (float)editorUC.ProjY(stopEndPt.Y) - pointSize / 2, pointSize, pointSize, paint);
        }
    }

    public override void DrawSegments(List<Segment> segments, SKCanvas canvas, StripEditorUC editorUC, SKColor color, SKColor selColor)
    {
        // Direction marks are drawn after the base pass so they lie on top of the segments.
        base.DrawSegments(segments, canvas, editorUC, color, selColor);

        using var paint = new SKPaint();
        paint.Style = SKPaintStyle.Stroke;
        paint.IsAntialias = true;
        paint.StrokeWidth = editorContext.Width1px * 2;
        paint.FilterQuality = SKFilterQuality.High;
        paint.IsDither = true;

        DrawDirections(canvas, paint);
    }

    public override void DrawForeground(SKCanvas canvas)
    {
        using var paint = new SKPaint();
        paint.Style = SKPaintStyle.Fill;
        paint.IsAntialias = true;
        paint.StrokeWidth = editorContext.Width1px * 2;
        paint.FilterQuality = SKFilterQuality.High;
        paint.IsDither = true;

        // Points are drawn before the base foreground, so whatever the base class draws appears
        // above them.
        DrawPoints(canvas, paint);

        base.DrawForeground(canvas);
    }
}
