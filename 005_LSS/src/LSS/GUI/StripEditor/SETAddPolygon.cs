/*
 * Lets the user drag out a regular polygon on the first selected LED strip. MouseDown snaps the
 * press point to the grid and runs one command that inserts the segments and places their points.
 * MouseMove and MouseUp then reshape that polygon to the dragged rectangle, and MouseUp opens a
 * dialog bound to this tool. Changing NumOfPoints, NumOfLEDs or OneSegment undoes the latest
 * command, drops it from history and rebuilds the polygon from the stored rect and segAddr. The
 * shape is either one closed curve or a chain of two-point segments, and Shift forces equal width
 * and height.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using LSS.GUI.Mapping;
using Avalonia;
using Avalonia.Input;
using Avalonia.Media;
using ReactiveUI;
using System.Windows.Input;
using SkiaSharp;
using ContentControl = Avalonia.Controls.ContentControl;
using FenbeRa;
using Avalonia.Input.Platform;
using FenbeRa.SystemUtils;
using FenbeRa.Bezier;

namespace LSS.GUI.StripEditor
{
    public class SETAddPolygon : SETool
    {
        /// <summary>
        /// When true the polygon is one closed curve with numOfPoints+1 points; otherwise
        /// numOfPoints separate segments.
        /// </summary>
        private bool oneSegment=false;
        /// <summary>
        /// Last seen Shift state, so key events reshape only when Shift actually toggles.
        /// </summary>
        private bool isShiftPressed = false;

        /// <summary>
        /// All three setters run under the write lock. An unchanged value returns early and leaves
        /// the undo history untouched.
        /// </summary>
        public int NumOfPoints
        {
            get => numOfPoints; set
            {
                using (LockManager.Instance.WriteLock())
                {
                    if (numOfPoints == value)
                        return;
                    numOfPoints = value;
                    // Undo followed by RemoveUndoedCommands discards the previous polygon without
                    // leaving a redo entry, so the rebuild below replaces it.
                    context.Undo();
                    context.RemoveUndoedCommands();
                    CreatePolygon(segAddr, rect, numOfPoints, numOfLEDs, oneSegment);
                    this.RaisePropertyChanged("NumOfPoints");
                }
            }
        }
        public int NumOfLEDs
        {
            get => numOfLEDs; set
            {
                using (LockManager.Instance.WriteLock())
                {
                    if (numOfLEDs == value)
                        return;
                    numOfLEDs = value;
                    context.Undo();
                    context.RemoveUndoedCommands();
                    CreatePolygon(segAddr, rect, numOfPoints, numOfLEDs, oneSegment);
                    this.RaisePropertyChanged("NumOfLEDs");
                }
            }
        }
        public bool OneSegment
        {
            get => oneSegment; set
            {
                using (LockManager.Instance.WriteLock())
                {
                    if (oneSegment == value)
                        return;
                    oneSegment = value;
                    // Switches LED count between per-segment and whole-curve meaning: 5 points at
                    // 60 LEDs each becomes 300, and 300 back becomes 300/5 = 60; Math.Max keeps
                    // the count at least 1 and avoids dividing by zero points. Assigning through
                    // NumOfLEDs runs that setter's own rebuild when the value changes, and this
                    // setter then undoes and rebuilds again.
                    if (value)
                        NumOfLEDs = Math.Max(NumOfLEDs * numOfPoints, 1);
                    else
                        NumOfLEDs = Math.Max(NumOfLEDs / Math.Max(numOfPoints, 1), 1);
                    context.Undo();
                    context.RemoveUndoedCommands();
                    CreatePolygon(segAddr, rect, numOfPoints, numOfLEDs, oneSegment);
                    this.RaisePropertyChanged("OneSegment");
                }
            }
        }
        /// <summary>
        /// Anchored at the snapped press point; width and height are signed drag offsets and may be
        /// negative.
        /// </summary>
        Rect rect = new Rect(0, 0, 0, 0);
        /// <summary>
        /// Row is the strip index, column the position where the first new segment is inserted;
        /// while Invalid, CreatePolygon and ResizePolygon do nothing.
        /// </summary>
        GridCell segAddr = GridCell.Invalid();
        int numOfPoints = 5;
        int numOfLEDs = 60;
        public SETAddPolygon()
        {
            OnInit();
        }

        public override void OnInit()
        {
            base.OnInit();
            Cursor = new Cursor(StandardCursorType.Cross);
        }
        public override void OnDeinit()
        {
            base.OnDeinit();
        }
        public override void Unactivate()
        {
            // Only the rectangle is reset; segAddr keeps the last polygon's address.
            rect = new Rect(0, 0, 0, 0);
        }
        /// <summary>
        /// Delete and Ctrl+C/Ctrl+V return before the redraw and base handling; any other key may
        /// reshape the polygon if Shift toggled.
        /// </summary>
        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            Key key = keyEvent.Key;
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
            if(this.isShiftPressed != isShiftPressed)
            {
                this.isShiftPressed = isShiftPressed;
                // Passes false, so reshaping on a Shift toggle is not merged into history.
                ResizePolygon(mouseX, mouseY, isShiftPressed, false);
            }
            editorUC.Redraw();
            base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }
        public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            if (this.isShiftPressed != isShiftPressed)
            {
                this.isShiftPressed = isShiftPressed;
                ResizePolygon(mouseX, mouseY, isShiftPressed, false);
            }
            editorUC.Redraw();
            base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }
        public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            // Only the first selected strip receives the polygon; with no selection the press is
            // ignored.
            var stripIndexes = ApplicationController.GetInstance().Context.SelStripIndexes;
            if (stripIndexes.Count == 0)
                return;
            int stripIndex = stripIndexes[0];
            LedStrip strip = ApplicationController.GetInstance().Context.Workspace.GetStrip(stripIndex);
            // Snap distance in world units: the mouse sensitivity scaled by the point-size
            // coefficient, converted back through the view projection.
            float sense = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
            ApplicationController.GetInstance().Context.WEGrids.Adjust(ref x, ref y, sense);
            rect = new Rect(x, y, 0, 0);
            // Using the current segment count as the column appends the new segments after the
            // existing ones.
            segAddr = new GridCell(stripIndex, strip.Segments.Count);
            CreatePolygon(segAddr, rect, numOfPoints, numOfLEDs, oneSegment);
        }
        public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            ResizePolygon(x, y, isShiftPressed, false);
        }
        public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            // The final resize passes true so it is merged into history; the dialog then edits the
            // result through this tool's properties.
            ResizePolygon(x, y, isShiftPressed, true);
            AddPolygonDialog dlg = new AddPolygonDialog(this);
            LSSWindow owner= ApplicationController.GetInstance().Context.LastOpenedWindow;
            dlg.ShowDialog(owner);
        }
        /// <summary>
        /// Creation and initial placement share one "Add polygon" composite, so a single undo
        /// removes both.
        /// </summary>
        void CreatePolygon(GridCell segAddr, Rect rect, int numOfPoints, int numOfLEDs, bool oneSegment)
        {
            if (segAddr == GridCell.Invalid())
                return;
            
            context.ExecuteCommand(new CompositeCommand(GenerateCmdOfCreatePolygon(segAddr, numOfPoints, numOfLEDs, oneSegment), GenerateCmdOfResizePolygon(segAddr, numOfPoints, rect, oneSegment), true, "Add polygon"),true);
        }
        void ResizePolygon(float x, float y, bool isShiftPressed, bool remember)
        {
            if (segAddr == GridCell.Invalid())
                return;
            float sense = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
            ApplicationController.GetInstance().Context.WEGrids.Adjust(ref x, ref y, sense);
            float oldX = (float)rect.X;
            float oldY = (float)rect.Y;
            // Width and height are measured from the anchor, not from the previous mouse position.
            float w = (float)(x - rect.X);
            float h = (float)(y - rect.Y);
            if (isShiftPressed)
            {
                // The larger absolute side is copied to the other, keeping each sign: w = 30, h =
                // -10 gives h = -30.
                if (MathF.Max(h, -h) < MathF.Max(w, -w))
                    h = 0 < h ? MathF.Max(w, -w) : -MathF.Max(w, -w);
                else
                    w = 0 < w ? MathF.Max(h, -h) : -MathF.Max(h, -h);
            }
            rect = new Rect(rect.X, rect.Y, w, h);
            // The rectangle origin never moves, so oldX and oldY equal rect's origin. Only when
            // remember is true is this resize then merged with the command before it.
            context.ExecuteCommand(new CompositeCommand(GenerateCmdOfResizePolygon(segAddr, numOfPoints, new Rect(oldX, oldY, w, h), oneSegment), true, "Resize polygon"), remember);
            if (remember)
                context.MergeTwoLastCommands();
        }
        /// <summary>
        /// Inserts empty segments and default points; their positions come later from the resize
        /// command. StripIndexArg(-1) and the invalid selection are added before the inserts.
        /// </summary>
        CompositeCommand GenerateCmdOfCreatePolygon(GridCell segAddr, int numOfPoints, int numOfLEDs, bool oneSegment)
        {
            CompositeCommand cmd = new CompositeCommand(true, "");
            cmd.AddCommand(new StripIndexArg(-1));
            cmd.AddCommand(new SelectSegmentCommand(GridCell.Invalid()));
            if (oneSegment)
            {
                // One segment with numOfPoints+1 points (5 points gives 6), the extra one closing
                // the curve.
                cmd.AddCommand(new InsertStripSegmentAction(new GridCell(segAddr.Row, segAddr.Column), new Segment()));
                for (int i = 0; i <= numOfPoints; i++)
                {
                    cmd.AddCommand(new SetBezierPointsCommand(new GridCell(segAddr.Row, segAddr.Column), new BezierPt()));
                }
                cmd.AddCommand(new SelectSegmentCommand(new GridCell(segAddr.Row, segAddr.Column)));
                cmd.AddCommand(new SetCurveLedsAction(new GridCell(segAddr.Row, segAddr.Column), numOfLEDs));
            }
            else
            {
                // Segments occupy consecutive columns starting at segAddr.Column, each given a
                // start and an end point.
                for (int i = 0; i < numOfPoints; i++)
                {
                    cmd.AddCommand(new InsertStripSegmentAction(new GridCell(segAddr.Row, segAddr.Column + i), new Segment()));
                    cmd.AddCommand(new SetBezierPointsCommand(new GridCell(segAddr.Row, segAddr.Column + i), new BezierPt(), new BezierPt()));
                }
                List<GridCell> segmentAddresses = new List<GridCell>();
                for (int i = 0; i < numOfPoints; i++)
                {
                    segmentAddresses.Add(new GridCell(segAddr.Row, segAddr.Column + i));
                }
                cmd.AddCommand(new SelectSegmentCommand(segmentAddresses));
                // The LED count is applied to every new segment, so here it is per segment.
                cmd.AddCommand(new SetCurveLedsAction(segmentAddresses, numOfLEDs));
            }
            return cmd;
        }
        /// <summary>
        /// Places vertices on the ellipse inscribed in rect at angles i·2π/n, starting at (xCenter,
        /// yCenter + yRad). For rect (0,0,100,100) and n = 4 the vertices are (50,100), (0,50),
        /// (50,0), (100,50). A negative width or height flips the radius sign and mirrors the
        /// order.
        /// </summary>
        CompositeCommand GenerateCmdOfResizePolygon(GridCell segAddr, int numOfPoints, Rect rect, bool oneSegment)
        {
            CompositeCommand cmd = new CompositeCommand();
            float xCenter, yCenter, xRad, yRad, x0, y0, x1, y1;
            x0 = (float)rect.Left;
            y0 = (float)rect.Top;
            x1 = (float)rect.Right;
            y1 = (float)rect.Bottom;

            xCenter = (x0 + x1) / 2;
            yCenter = (y0 + y1) / 2;
            xRad = (x1 - x0) / 2;
            yRad = (y1 - y0) / 2;
            if (oneSegment)
            {
                float xFirst = 0, yFirst = 0;
                for (int i = 0; i < numOfPoints; i++)
                {
                    float ang0 = i * 3.1415927f * 2 / numOfPoints;
                    float xx0 = xCenter - MathF.Sin(ang0) * xRad;
                    float yy0 = yCenter + MathF.Cos(ang0) * yRad;
                    if (i == 0)
                    {
                        xFirst = xx0;
                        yFirst = yy0;
                    }
                    cmd.AddCommand(new SetPointsCommand(new PointAddress(segAddr.Row, segAddr.Column, i, false, false), new BezierPt(new System.Drawing.PointF(xx0, yy0))));
                }
                // The closing point copies vertex 0's coordinates instead of recomputing them at
                // angle 2π.
                cmd.AddCommand(new SetPointsCommand(new PointAddress(segAddr.Row, segAddr.Column, numOfPoints, false, false), new BezierPt(new System.Drawing.PointF(xFirst, yFirst))));
            }
            else
            {
                for (int i = 0; i < numOfPoints; i++)
                {
                    float ang0 = i * 3.1415927f * 2 / numOfPoints;
                    // Segment i runs from vertex i to vertex i+1; the last end, at angle 2π, lands
                    // on the first start up to float rounding.
                    float ang1 = (i + 1) * 3.1415927f * 2 / numOfPoints;
                    float xx0 = xCenter - MathF.Sin(ang0) * xRad;
                    float yy0 = yCenter + MathF.Cos(ang0) * yRad;
                    float xx1 = xCenter - MathF.Sin(ang1) * xRad;
                    float yy1 = yCenter + MathF.Cos(ang1) * yRad;
                    cmd.AddCommand(new SetPointsCommand(new PointAddress(segAddr.Row, segAddr.Column + i, 0, false, false), new BezierPt(new System.Drawing.PointF(xx0, yy0))));
                    cmd.AddCommand(new SetPointsCommand(new PointAddress(segAddr.Row, segAddr.Column + i, 1, false, false), new BezierPt(new System.Drawing.PointF(xx1, yy1))));
                }
            }
            return cmd;
        }
        public override void DrawSegments(List<Segment> segments, SKCanvas canvas, StripEditorUC editorUC, SKColor color, SKColor selColor)
        {
            // After the base segment drawing, directions are overlaid with an antialiased stroke
            // two pixels wide.
            base.DrawSegments(segments, canvas, editorUC, color, selColor);

            using var paint = new SKPaint();
            paint.Style = SKPaintStyle.Stroke;
            paint.IsAntialias = true;
            paint.StrokeWidth = editorContext.Width1px * 2;
            paint.FilterQuality = SKFilterQuality.High;
            paint.IsDither = true;
            DrawDirections(canvas, paint);
        }
    }
}
