/*
 * Lets the user drag out a circle as a new segment of the first selected strip. A press snaps the
 * point, anchors rect there, sets segAddr one past the strip's last segment and records one
 * command that inserts an empty segment and shapes it. Each mouse move reshapes the circle from
 * the anchor to the pointer without remembering the command. The release remembers the final
 * shape, merges it with the previous command and opens AddCircleDialog. Shift forces equal width
 * and height, and NumOfCurvePoints rebuilds the circle with a new curve point count.
 */
using System;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Input;
using LSS.GUI.Mapping;
using FenbeRa.SystemUtils;
using SkiaSharp;

namespace LSS.GUI.StripEditor;

/// <summary>
/// Add circle tool
/// </summary>
[ByteTag(1)]
public class SETAddCircle : SETool
{
    /// <summary>
    /// Shift state last seen by the key handlers, so a change can reshape the circle at once.
    /// </summary>
    private bool isShiftPressed;
    /// <summary>
    /// Drag rectangle: X and Y stay at the snapped press point, while width and height follow the
    /// pointer and may be negative.
    /// </summary>
    private Rect rect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Address of the segment being drawn as (strip index, segment index); it stays Invalid until
    /// the first press, and CreateCircle does nothing while it is.
    /// </summary>
    private GridCell segAddr = GridCell.Invalid();
    public int NumOfCurvePoints
    {
        get { 
            return numOfCurvePoints; 
        }
        set 
        {
            // The write lock is held for the whole undo-and-rebuild sequence below.
            using var l = LockManager.Instance.WriteLock(); 
            if (numOfCurvePoints == value)
                return;

            numOfCurvePoints = value;
            // Undoes and discards the latest command, then recreates the circle from the stored
            // segAddr and rect with the new count; this expects the add command merged by MouseUp
            // to be the latest one.
            context.Undo();
            context.RemoveUndoedCommands();
            CreateCircle(segAddr, rect, numOfCurvePoints);
        }
    }

    /// <summary>
    /// Count passed to SetCurveLedsAction when the segment is created; 60 until changed.
    /// </summary>
    private int numOfCurvePoints = 60;

    public SETAddCircle()
    {
        OnInit();
    }

    public override void OnInit()
    {
        base.OnInit();
        isShiftPressed = false;
        Cursor = new Cursor(StandardCursorType.Cross);
    }

    public override void OnDeinit()
    {
        isShiftPressed = false;
        base.OnDeinit();
    }

    public override void Unactivate()
    {
        rect = new Rect(0, 0, 0, 0);
        isShiftPressed = false;
    }

    public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
    {
        switch (keyEvent.Key)
        {
            // Delete pressed
            case Key.Delete:
                editorContext.RemoveSelectedSegments();
                break;
            // Copy pressed
            case Key.C when isCtrlPressed:
                editorContext.CopySelected();
                break;
            // Paste pressed
            case Key.V when isCtrlPressed:
                editorContext.StartPasting();
                break;
            default:
                // For any other key, a change in Shift reshapes the circle at the current pointer,
                // so the square constraint toggles without moving the mouse.
                if (this.isShiftPressed != isShiftPressed)
                {
                    this.isShiftPressed = isShiftPressed;
                    ResizeCircle(mouseX, mouseY, isShiftPressed, false);
                }
                base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
                break;
        }
    }

    public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
    {
        // Same Shift check as KeyDown, so releasing Shift restores the free shape at once.
        if (this.isShiftPressed != isShiftPressed)
        {
            this.isShiftPressed = isShiftPressed;
            ResizeCircle(mouseX, mouseY, isShiftPressed, false);
        }
        base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
    }

    public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        // Nothing starts without a selected strip; only the first selected index is used.
        var selStripIndexes = ApplicationController.GetInstance().Context.SelStripIndexes;

        if (selStripIndexes.Count == 0)
            return;

        var selStripIndex = selStripIndexes[0];
        var strip = ApplicationController.GetInstance().Context.Workspace[selStripIndex];

        // Mouse sensitivity times the point size coefficient, converted by InvProjW, is the snap
        // tolerance passed to WEGrids.Snap.
        var penWidth = (float)editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);
        ApplicationController.GetInstance().Context.WEGrids.Snap(ref x, ref y, penWidth);

        rect = new Rect(x, y, 0, 0);
        // The column equals the current segment count, so the new segment goes after the last one.
        segAddr = new GridCell(selStripIndex, strip.Segments.Count);
        CreateCircle(segAddr, rect, numOfCurvePoints);
    }

    public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        ResizeCircle(x, y, isShiftPressed, false);
    }

    public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        // The final resize is remembered and merged before the dialog opens over the last opened
        // window.
        ResizeCircle(x, y, isShiftPressed, true);

        var dlg = new AddCircleDialog(this);
        var win = ApplicationController.GetInstance().Context.LastOpenedWindow;
        dlg.ShowDialog(win!);
    }

    private void ResizeCircle(float x, float y, bool isShiftPressed, bool remember)
    {
        var selStripIndexes = ApplicationController.GetInstance().Context.SelStripIndexes;

        if (selStripIndexes.Count == 0)
            return;

        var selStripIndex = selStripIndexes[0];
        var penWidth = (float)editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);
        ApplicationController.GetInstance().Context.WEGrids.Snap(ref x, ref y, penWidth);
        var strip = ApplicationController.GetInstance().Context.Workspace[selStripIndex];


        // Save original coordinates
        float oldX = (float)rect.X;
        // The anchor stays fixed; only the deltas from it to the snapped pointer change.
        float oldY = (float)rect.Y;
        float dx = (float)(x - rect.X);
        float dy = (float)(y - rect.Y);

        // Shift makes the smaller absolute delta equal to the larger one while keeping its own
        // sign: dx = 30, dy = -10 gives dy = -30. A zero delta counts as negative, so dx = 30, dy
        // = 0 gives dy = -30.
        if (isShiftPressed)
        {
            if (MathF.Max(dy, -dy) < MathF.Max(dx, -dx))
                dy = dy > 0 ? MathF.Max(dx, -dx) : -MathF.Max(dx, -dx);
            else
                dx = dx > 0 ? MathF.Max(dy, -dy) : -MathF.Max(dy, -dy);
        }

        rect = new Rect(rect.X, rect.Y, dx, dy);
        // While dragging, remember is false; on release it is true, and the last two commands are
        // then merged into one.
        context.ExecuteCommand(new CompositeCommand(GenerateCmdOfResizeEclipse(segAddr, numOfCurvePoints, new Rect(oldX, oldY, dx, dy)), true, "Resize circle"), remember);
        if (remember)
            context.MergeTwoLastCommands();

    }

    private void CreateCircle(GridCell segAddr, Rect rect, int numOfCurvePoints)
    {
        if (segAddr == GridCell.Invalid())
            return;

        // One command both creates the empty segment and resizes it to rect.
        context.ExecuteCommand(new CompositeCommand(GenerateCmdOfCreateEclipse(segAddr, numOfCurvePoints), GenerateCmdOfResizeEclipse(segAddr, numOfCurvePoints, rect), true, "Add circle"), true);
    }

    #region Helpers
    /// <summary>
    /// Clears the segment selection, inserts an empty Segment at segAddr, selects it, gives it five
    /// default Bézier points for the resize command to fill, and sets its curve point count.
    /// </summary>
    private CompositeCommand GenerateCmdOfCreateEclipse(GridCell segAddr, int numOfCurvePoints)
    {
        var cmd = new CompositeCommand(
            new StripIndexArg(-1),
            new SelectSegmentCommand(GridCell.Invalid()),
            new InsertStripSegmentAction(segAddr, new Segment()),
            new SelectSegmentCommand(segAddr),
            new SetBezierPointsCommand(segAddr, new FenbeRa.Bezier.BezierPt(), new FenbeRa.Bezier.BezierPt(), new FenbeRa.Bezier.BezierPt(), new FenbeRa.Bezier.BezierPt(), new FenbeRa.Bezier.BezierPt()),
            new SetCurveLedsAction(segAddr, numOfCurvePoints),
            true, "");

        return cmd;
    }

    private IEditCommand GenerateCmdOfResizeEclipse(GridCell segAddr, int numOfCurvePoints, Rect rect)
    {
        // Calculate points of circle
        var xc = (float)rect.Left + (float)rect.Width / 2.0f;
        var yc = (float)rect.Top + (float)rect.Height / 2.0f;
        var left = (float)rect.Left;
        float up = (float)rect.Top;
        float right = (float)rect.Left + (float)rect.Width;
        float down = (float)rect.Top + (float)rect.Height;
        float cx = (float)rect.Left + (float)rect.Width / 2.0f;
        float cy = (float)rect.Top + (float)rect.Height / 2.0f;
        float a = 0.5522848f * (float)rect.Width / 2.0f;
        float b = 0.5522848f * (float)rect.Height / 2.0f;

        var handleAddrs = new List<PointAddress>();
        var pts = new List<FenbeRa.Bezier.BezierPt>();

        // Indexes 0 to 4 match the five points set by GenerateCmdOfCreateEclipse. With positive
        // width and height, each point's first handle lies toward the previous point and its
        // second toward the next.
        handleAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column, 0, false, false));
        pts.Add(new FenbeRa.Bezier.BezierPt(new System.Drawing.PointF(xc, up), new System.Drawing.PointF(xc - a, up), new System.Drawing.PointF(xc + a, up), FenbeRa.Bezier.BezierPt.SegmentType.CubicBezier));
        handleAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column, 1, false, false));
        pts.Add(new FenbeRa.Bezier.BezierPt(new System.Drawing.PointF(right, cy), new System.Drawing.PointF(right, cy - b), new System.Drawing.PointF(right, cy + b), FenbeRa.Bezier.BezierPt.SegmentType.Ray));
        handleAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column, 2, false, false));
        pts.Add(new FenbeRa.Bezier.BezierPt(new System.Drawing.PointF(cx, down), new System.Drawing.PointF(cx + a, down), new System.Drawing.PointF(cx - a, down), FenbeRa.Bezier.BezierPt.SegmentType.Ray));
        handleAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column, 3, false, false));
        pts.Add(new FenbeRa.Bezier.BezierPt(new System.Drawing.PointF(left, yc), new System.Drawing.PointF(left, yc + b), new System.Drawing.PointF(left, yc - b), FenbeRa.Bezier.BezierPt.SegmentType.Ray));
        handleAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column, 4, false, false));
        // The closing point repeats the first point and its handles, with segment type None.
        pts.Add(new FenbeRa.Bezier.BezierPt(new System.Drawing.PointF(xc, up), new System.Drawing.PointF(xc - a, up), new System.Drawing.PointF(xc + a, up), FenbeRa.Bezier.BezierPt.SegmentType.None));

        return new SetPointsCommand(handleAddrs, pts, "");
    }
    #endregion

    public override void DrawSegments(List<Segment> segments, SKCanvas canvas, StripEditorUC editorUC, SKColor color, SKColor selColor)
    {
        base.DrawSegments(segments, canvas, editorUC, color, selColor);

        using (var paint = new SKPaint())
        {
            paint.Style = SKPaintStyle.Stroke;
            paint.IsAntialias = true;
            // Direction marks are drawn over the base segments with an antialiased stroke twice
            // editorContext.Width1px.
            paint.StrokeWidth = editorContext.Width1px * 2;
            paint.FilterQuality = SKFilterQuality.High;
            paint.IsDither = true;

            DrawDirections(canvas, paint);
        }
    }
}
