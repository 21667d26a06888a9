using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using LSS.GUI.Mapping;
using FenbeRa.Bezier;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LSS.GUI.StripEditor;

/// <summary>
/// Circle creator.
/// </summary>
public class SETAddCircle : SETool
{
    /// <summary> Number of curve points. </summary>
    public int NumOfCurvePoints
    {
        get { return numOfCurvePoints; }
        // Changing the count replaces the circle. The last command is undone and dropped from redo
        // history, then the circle is rebuilt at the stored rect with the new count. This assumes
        // the last recorded command is the merged circle from the most recent drag.
        set
        {
            // The undo and the rebuild run under one write lock.
            using (LockManager.Instance.WriteLock())
            {
                if (numOfCurvePoints != value)
                {
                    numOfCurvePoints = value;

                    context.Undo();
                    context.RemoveUndoedCommands();

                    CreateCircle(segAddr, rect, numOfCurvePoints);
                }
            }
        }
    }

    private bool isShiftPressed = false;
    /// <summary>
    /// Drag rectangle. X,Y is the snapped press point and never moves. Width and Height are signed
    /// offsets to the pointer, so they are negative when dragging up or left.
    /// </summary>
    private Rect rect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// Address of the segment being dragged out. It is Invalid until the first press, and
    /// CreateCircle does nothing while it is Invalid.
    /// </summary>
    private BezierPointRef segAddr = BezierPointRef.Invalid();
    /// <summary>
    /// Passed to SetLedCountAction, so it sets the LED count of the new segment.
    /// </summary>
    private int numOfCurvePoints = 60;

    /// <summary>
    /// Default constructor.
    /// </summary>
    public SETAddCircle()
    {
        OnInit();
    }

    /// <summary>
    /// Initialize tool.
    /// </summary>
    public override void OnInit()
    {
        base.OnInit();
        this.isShiftPressed = false;
        Cursor = new Cursor(StandardCursorType.Cross);
    }

    /// <summary>
    /// Deinitialize tool.
    /// </summary>
    public override void OnDeinit()
    {
        this.isShiftPressed = false;
        base.OnDeinit();
    }

    /// <summary>
    /// Called when tool is unposed by operator.
    /// </summary>
    public override void Unactivate()
    {
        rect = new Rect(0, 0, 0, 0);
        this.isShiftPressed = false;
    }

    /// <summary>
    /// Key is down.
    /// </summary>
    /// <param name="keyEvent"> Key event params. </param>
    /// <param name="mouseX"> Mouse X coordinate. </param>
    /// <param name="mouseY"> Mouse Y coordinate. </param>
    /// <param name="isCtrlPressed"> Ctrl button is pressed simultaneously. </param>
    /// <param name="isShiftPressed"> Shift button is pressed simultaneously. </param>
    public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
    {
        Key key = keyEvent.Key;
        // Delete, Ctrl+C and Ctrl+V are handled here and return before the base handler sees the
        // key.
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
        // Pressing or releasing Shift reshapes the circle at the current pointer position, so the
        // toggle shows without a mouse move.
        if (this.isShiftPressed != isShiftPressed)
        {
            this.isShiftPressed = isShiftPressed;
            ResizeCircle(mouseX, mouseY, isShiftPressed, false);
        }
        base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
    }

    /// <summary>
    /// Key is released.
    /// </summary>
    /// <param name="keyEvent"> Key event params. </param>
    /// <param name="mouseX"> Mouse X coordinate. </param>
    /// <param name="mouseY"> Mouse Y coordinate. </param>
    /// <param name="isCtrlPressed"> Ctrl button is pressed simultaneously. </param>
    /// <param name="isShiftPressed"> Shift button is pressed simultaneously. </param>
    public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
    {
        if (this.isShiftPressed != isShiftPressed)
        {
            this.isShiftPressed = isShiftPressed;
            ResizeCircle(mouseX, mouseY, isShiftPressed, false);
        }
        base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
    }

    /// <summary>
    /// Mouse is pressed.
    /// </summary>
    /// <param name="x"> Mouse X coordinate. </param>
    /// <param name="y"> Mouse Y coordinate. </param>
    /// <param name="isCtrlPressed"> Ctrl button is pressed simultaneously. </param>
    /// <param name="isShiftPressed"> Shift button is pressed simultaneously. </param>
    public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        // Only the first selected strip receives the circle. With no strip selected, the press is
        // ignored.
        IAvaloniaReadOnlyList<int> list = ApplicationHost.GetInstance().Context.SelStripIndexes;
        if (list.Count == 0)
        {
            return;
        }
        int selectedStripIndex = list[0];
        LedStrip strip = ApplicationHost.GetInstance().Context.Workspace.GetStrip(selectedStripIndex);

        // The snap threshold is the pointer sensitivity scaled by s_pointSizeCoef and passed
        // through editorUC.InvProjW. It is applied to the active grid.
        float minDistance = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
        ApplicationHost.GetInstance().Context.WEGrids.ApplyToActiveGrid(ref x, ref y, minDistance);

        rect = new Rect(x, y, 0, 0);

        // The segment index equals the current segment count, so the circle is appended after the
        // strip's existing segments.
        segAddr = new BezierPointRef(selectedStripIndex, strip.Segments.Count);
        // Created and recorded at zero size; later moves only resize it.
        CreateCircle(segAddr, rect, numOfCurvePoints);
    }

    /// <summary>
    /// Mouse has moved.
    /// </summary>
    /// <param name="x"> Mouse X coordinate. </param>
    /// <param name="y"> Mouse Y coordinate. </param>
    /// <param name="isCtrlPressed"> Ctrl button is pressed simultaneously. </param>
    /// <param name="isShiftPressed"> Shift button is pressed simultaneously. </param>
    public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        // Intermediate sizes are executed with remember set to false.
        ResizeCircle(x, y, isShiftPressed, false);
    }

    /// <summary>
    /// Mouse is unpressed.
    /// </summary>
    /// <param name="x"> Mouse X coordinate. </param>
    /// <param name="y"> Mouse Y coordinate. </param>
    /// <param name="isCtrlPressed"> Ctrl button is pressed simultaneously. </param>
    /// <param name="isShiftPressed"> Shift button is pressed simultaneously. </param>
    public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        // The final size is remembered and merged with the creation, so one undo removes the whole
        // circle. NumOfCurvePoints relies on this when it undoes and rebuilds.
        ResizeCircle(x, y, isShiftPressed, true);

        // The dialog receives this tool. A count change rebuilds the circle from the rect kept
        // from this drag.
        AddCircleDialog dialog = new AddCircleDialog(this);
        LSSWindow window = ApplicationHost.GetInstance().Context.LastOpenedWindow;
        dialog.ShowDialog(window);
    }

    private void ResizeCircle(float x, float y, bool isShiftPressed, bool remember)
    {
        IAvaloniaReadOnlyList<int> list = ApplicationHost.GetInstance().Context.SelStripIndexes;
        if (list.Count == 0)
        {
            return;
        }
        int selectedStripIndex = list[0];
        float minDistance = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
        ApplicationHost.GetInstance().Context.WEGrids.ApplyToActiveGrid(ref x, ref y, minDistance);
        LedStrip strip = ApplicationHost.GetInstance().Context.Workspace.GetStrip(selectedStripIndex);
        float oldX = (float)this.rect.X;
        float oldY = (float)this.rect.Y;

        float width = (float)(x - this.rect.X);
        float height = (float)(y - this.rect.Y);

        // Shift forces a circle. Both sides take the larger magnitude, each keeping its own sign:
        // width 40 and height -10 give height -40. A side that is exactly 0 takes the negative
        // sign.
        if (isShiftPressed)
        {
            if (MathF.Max(height, -height) < MathF.Max(width, -width))
            {
                height = (height > 0) ? MathF.Max(width, -width) : -MathF.Max(width, -width);
            }
            else
            {
                width = (width > 0) ? MathF.Max(height, -height) : -MathF.Max(height, -height);
            }
        }
        // Only the size follows the pointer; the origin stays at the press point.
        this.rect = new Rect(this.rect.X, this.rect.Y, width, height);

        context.ExecuteCommand(new MultiCommand2(GenerateCmdOfResizeEclipse(segAddr, numOfCurvePoints,
                        new Rect(oldX, oldY, width, height)), true, "Resize circle"), remember);

        // Joins the remembered final resize with the earlier "Add circle" command.
        if (remember)
        {
            context.MergeTwoLastCommands();
        }
    }

    private void CreateCircle(BezierPointRef segAddr, Rect rect, int numOfCurvePoints)
    {
        if (segAddr == BezierPointRef.Invalid())
        {
            return;
        }
        context.ExecuteCommand(new MultiCommand2(GenerateCmdOfCreateEclipse(segAddr, numOfCurvePoints),
            GenerateCmdOfResizeEclipse(segAddr, numOfCurvePoints, rect), true, "Add circle"), true);
    }

    /// <summary>
    /// Order matters. Point and segment selections are cleared, an empty curve is inserted at
    /// segAddr and selected, and five placeholder points are added for the resize step to position.
    /// Then the LED count is set.
    /// </summary>
    private MultiCommand2 GenerateCmdOfCreateEclipse(BezierPointRef segAddr, int numOfCurvePoints)
    {
        return new MultiCommand2(new SelectStripPointsAction(-1),
            new SelectStripSegmentAction(BezierPointRef.Invalid()),
            new InsertStripSegmentCommand(segAddr, new LedBezierCurve()),
            new SelectStripSegmentAction(segAddr),
            new AddStripPointsCommand(segAddr, new BezierPt(), new BezierPt(), new BezierPt(), new BezierPt(), new BezierPt()),
            new SetLedCountAction(segAddr, numOfCurvePoints), true, "");
    }

    private CommandBase2 GenerateCmdOfResizeEclipse(BezierPointRef segAddr, int numOfCurvePoints, Rect rect)
    {
        MultiCommand2 cmd = new MultiCommand2(true, "");
        // The four extreme points of the ellipse: top and bottom at cx, left and right at cy.
        float cx = (float)rect.Left + (float)rect.Width / 2;
        float cy1 = (float)rect.Top;
        float cy2 = (float)rect.Top + (float)rect.Height;

        float cx1 = (float)rect.Left;
        float cx2 = (float)rect.Left + (float)rect.Width;
        float cy = (float)rect.Top + (float)rect.Height / 2;
        // Handle length is 0.5522848 times the radius, the usual constant for approximating a
        // quarter ellipse with one cubic Bezier. A width of 100 gives radius 50 and handles about
        // 27.6 long.
        float pc1 = 0.5522848f * (float)rect.Width * 0.5f;
        float pc2 = 0.5522848f * (float)rect.Height * 0.5f;

        List<SortKey> addresses = new List<SortKey>();
        List<BezierPt> points = new List<BezierPt>();


        // Indices 0 to 4 match the five points added on creation. They run top, right, bottom,
        // left, then top again; the fifth repeats the first so the outline closes. Handles are
        // horizontal at top and bottom and vertical at left and right.
        addresses.Add(new SortKey(segAddr.StripIndex, segAddr.PointIndex, 0, false, false));
        points.Add(new BezierPt(new PointF(cx, cy1), new PointF(cx - pc1, cy1), new PointF(cx + pc1, cy1),
            BezierPt.SegmentType.Vector));

        addresses.Add(new SortKey(segAddr.StripIndex, segAddr.PointIndex, 1, false, false));
        points.Add(new BezierPt(new PointF(cx2, cy), new PointF(cx2, cy - pc2), new PointF(cx2, cy + pc2),
            BezierPt.SegmentType.Bezier));


        addresses.Add(new SortKey(segAddr.StripIndex, segAddr.PointIndex, 2, false, false));
        points.Add(new BezierPt(new PointF(cx, cy2), new PointF(cx + pc1, cy2), new PointF(cx - pc1, cy2),
            BezierPt.SegmentType.Bezier));


        addresses.Add(new SortKey(segAddr.StripIndex, segAddr.PointIndex, 3, false, false));
        points.Add(new BezierPt(new PointF(cx1, cy), new PointF(cx1, cy + pc2), new PointF(cx1, cy - pc2),
            BezierPt.SegmentType.Bezier));


        addresses.Add(new SortKey(segAddr.StripIndex, segAddr.PointIndex, 4, false, false));
        points.Add(new BezierPt(new PointF(cx, cy1), new PointF(cx - pc1, cy1), new PointF(cx + pc1, cy1),
            BezierPt.SegmentType.Line));

        return new SetPointsCommand(addresses, points, "");

    }


    /// <summary>
    /// Draw segments of current and other strips.
    /// </summary>
    /// <param name="segments"> Segments to draw. </param>
    /// <param name="canvas"> Target render canvas. </param>
    /// <param name="editorUC"> Editor strip panel. </param>
    /// <param name="color"> Segment color. </param>
    /// <param name="selColor"> Selected segment color. </param>
    public override void DrawSegments(List<LedBezierCurve> segments, SKCanvas canvas, StripEditorUC editorUC, SKColor color, SKColor selColor)
    {
        base.DrawSegments(segments, canvas, editorUC, color, selColor);
        using (SKPaint paint = new SKPaint())
        {
            paint.Style = SKPaintStyle.Stroke;
            paint.IsAntialias = true;
            // The stroke is two screen pixels wide.
            paint.StrokeWidth = editorContext.Width1px * 2;
            paint.FilterQuality = SKFilterQuality.High;
            paint.IsDither = true;
            DrawDirections(canvas, paint);
        }
    }
}
