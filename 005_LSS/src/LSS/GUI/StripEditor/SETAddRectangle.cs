/*
 * Draws a rectangle of LED strip segments on the first selected strip, built from one closed
 * segment or four edge segments. MouseDown snaps the start point, fixes segAddr at the end of that
 * strip and executes a creation command with a zero-size rectangle. MouseMove and Shift changes
 * then execute resize commands with remember false. MouseUp executes the final resize with
 * remember true, merges it with the creation command and opens a dialog bound to this tool. Each
 * property setter in the dialog undoes that last command, discards the undone commands and
 * rebuilds the rectangle from the shared fields rect, segAddr, point counts and flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using LSS.GUI.Mapping;
using FenbeRa.Bezier;
using FenbeRa.SystemUtils;
using ReactiveUI;
using SkiaSharp;

namespace LSS.GUI.StripEditor
{
    /// <summary>
    /// Инструмент добавления прямоугольника
    /// </summary>
    public class SETAddRectangle : SETool {
        /// <summary>
        /// When true in four-segment mode, each edge's end point stops one LED step short of the
        /// next edge's start corner; for example, a width of 120 with 60 X points ends the top edge
        /// at right - 2.
        /// </summary>
        private bool moveEndSegPts;
        /// <summary>
        /// True builds one closed five-point segment; false builds four two-point segments, one per
        /// edge.
        /// </summary>
        private bool oneSegment;
        /// <summary>
        /// Last Shift state seen by the key handlers, so they can tell when it changes.
        /// </summary>
        private bool isShiftPressed;
        /// <summary>
        /// X and Y hold the snapped mouse-down anchor; Width and Height are signed offsets to the
        /// pointer and may be negative.
        /// </summary>
        private Rect rect = new(0, 0, 0, 0);
        /// <summary>
        /// Row is the strip index and Column is where the first new segment goes; it stays invalid
        /// until the first MouseDown, and until then CreateRectangle and ResizeRectangle return at
        /// once.
        /// </summary>
        private GridCell segAddr = GridCell.Invalid();
        /// <summary>
        /// LED count for the top and bottom edges, or for the whole segment in one-segment mode.
        /// </summary>
        private int numOfXPoints = 60;
        /// <summary>
        /// LED count for the right and left edges in four-segment mode.
        /// </summary>
        private int numOfYPoints = 60;
        public SETAddRectangle() {
            OnInit();
        }
        public int NumOfXPoints {
            get {
                return numOfXPoints;
            }
            // The shape is rebuilt, not edited: the last command is undoed and dropped from redo,
            // then the rectangle is created again with the new count at the same address and size.
            set {
                using (LockManager.Instance.WriteLock()) {
                    if(numOfXPoints == value)
                        return;
                    numOfXPoints = value;
                    context.Undo();
                    context.RemoveUndoedCommands();
                    CreateRectangle(segAddr, numOfXPoints, numOfYPoints, oneSegment, moveEndSegPts, rect);
                    this.RaisePropertyChanged(nameof(NumOfXPoints));
                }
            }
        }
        public int NumOfYPoints {
            get {
                return numOfYPoints;
            }
            set {
                using (LockManager.Instance.WriteLock()) {
                    if(numOfYPoints == value)
                        return;
                    numOfYPoints = value;
                    context.Undo();
                    context.RemoveUndoedCommands();
                    CreateRectangle(segAddr, numOfXPoints, numOfYPoints, oneSegment, moveEndSegPts, rect);
                    this.RaisePropertyChanged(nameof(NumOfYPoints));
                }
            }
        }
        public bool OneSegment {
            get {
                return oneSegment;
            }
            set {
                using (LockManager.Instance.WriteLock()) {
                    if(oneSegment == value)
                        return;
                    oneSegment = value;
                    // Going to one segment multiplies the X count by 4 with a minimum of 4; going
                    // back divides by 4 with a minimum of 1. For example, 60 becomes 240 and then
                    // 60 again, and 3 becomes 12 and then 3. Assigning through the property runs
                    // that setter's own undo and rebuild with the flag already changed, and the
                    // steps below then undo that result and rebuild once more.
                    if(value)
                        NumOfXPoints = Math.Max(NumOfXPoints * 4, 4);
                    else
                        NumOfXPoints = Math.Max(NumOfXPoints / 4, 1);
                    context.Undo();
                    context.RemoveUndoedCommands();
                    CreateRectangle(segAddr, numOfXPoints, numOfYPoints, oneSegment, moveEndSegPts, rect);
                    this.RaisePropertyChanged(nameof(OneSegment));
                }
            }
        }
        public bool MoveEndSegPts {
            get {
                return moveEndSegPts;
            }
            set {
                using (LockManager.Instance.WriteLock()) {
                    if(moveEndSegPts == value)
                        return;
                    moveEndSegPts = value;
                    context.Undo();
                    context.RemoveUndoedCommands();
                    CreateRectangle(segAddr, numOfXPoints, numOfYPoints, oneSegment, moveEndSegPts, rect);
                    this.RaisePropertyChanged(nameof(MoveEndSegPts));
                }
            }
        }
        /// <summary>
        /// Also called by the constructor; it resets the Shift state and shows a cross cursor.
        /// </summary>
        public override void OnInit() {
            base.OnInit();
            isShiftPressed = false;
            Cursor = new Cursor(StandardCursorType.Cross);
        }
        public override void OnDeinit() {
            isShiftPressed = false;
            base.OnDeinit();
        }
        /// <summary>
        /// Clears the size and the Shift state but keeps segAddr, so dialog changes made afterwards
        /// still rebuild at the last insertion address.
        /// </summary>
        public override void Unactivate() {
            rect = new(0, 0, 0, 0);
            isShiftPressed = false;
        }
        // событие при нажатии на кнопку на клавиатуре
        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed) {
            // Delete, Ctrl+C and Ctrl+V go to the editor context and are not passed to the base
            // class; every other key is passed on after the Shift check.
            Key key = keyEvent.Key;
            if(key == Key.Delete) {
                editorContext.RemoveSelectedSegments();
            } else if(isCtrlPressed && key == Key.C) {
                editorContext.CopySelected();
            } else if(isCtrlPressed && key == Key.V) {
                editorContext.StartPasting();
            } else {
                // таким образом, мы не дожидаемся того, когда указатель будет двигаться, а узнаём о нажатии клавиши шифт сразу же
                if(this.isShiftPressed != isShiftPressed) {
                    this.isShiftPressed = isShiftPressed;
                    // Resizes with remember false at the current pointer position.
                    ResizeRectangle(mouseX, mouseY, isShiftPressed, oneSegment, false);
                }
                base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
            }
        }
        // событие при отпускании кнопки на клавиатуре
        public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed) {
            // таким образом, мы не дожидаемся того, когда указатель будет двигаться, а узнаём о нажатии клавиши шифт сразу же
            if(this.isShiftPressed != isShiftPressed) {
                // Releasing Shift restores the free aspect ratio at once.
                this.isShiftPressed = isShiftPressed;
                ResizeRectangle(mouseX, mouseY, isShiftPressed, oneSegment, false);
            }
            base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }
        // событие при однократном нажатии на левую кнопку мыши
        public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed) {
            // Without a selected strip, no address is set and the later resize calls do nothing.
            if(ApplicationController.GetInstance().Context.SelStripIndexes.Count == 0) {
                return;
            }

            // Only the first selected strip receives the rectangle.
            int i = ApplicationController.GetInstance().Context.SelStripIndexes[0];
            LedStrip strip = ApplicationController.GetInstance().Context.Workspace.GetStrip(i);
            // Converts the screen-space sensitivity radius into workspace units, to be used as the
            // snapping tolerance.
            float pointSize = (float) editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

            ApplicationController.GetInstance().Context.WEGrids.SnapToGrid(ref x, ref y, pointSize);

            rect = new(x, y, 0, 0);
            // Using the current segment count as the column appends the new segments after the
            // strip's existing ones.
            segAddr = new(i, strip.Segments.Count);
            // The zero-size rectangle exists from the moment of the click; dragging only moves its
            // points.
            CreateRectangle(segAddr, numOfXPoints, numOfYPoints, oneSegment, moveEndSegPts, rect);
        }
        // событие при передвижении указателя
        public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed) {
            ResizeRectangle(x, y, isShiftPressed, oneSegment, false);
        }
        // событие при прекращении нажатия на левую кнопку мыши
        public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed) {
            // The final resize is the only one executed with remember true, so it can be merged
            // with the creation command before the dialog starts issuing rebuilds.
            ResizeRectangle(x, y, isShiftPressed, oneSegment, true);
            // The dialog receives this tool, so its edits go through the property setters above.
            AddRectangleDialog dialog = new(this);
            LSSWindow window = ApplicationController.GetInstance().Context.LastOpenedWindow;
            dialog.ShowDialog(window);
        }
        // нарисовать все сегменты
        public override void DrawSegments(List<Segment> segments, SKCanvas canvas, StripEditorUC editorUC, SKColor color, SKColor selColor) {
            // The base class draws the segments first, and the direction marks are drawn over
            // them.
            base.DrawSegments(segments, canvas, editorUC, color, selColor);

            // The paint is disposed when the method returns.
            using var paint = new SKPaint();
            paint.Style = SKPaintStyle.Stroke;
            paint.IsAntialias = true;
            paint.StrokeWidth = editorContext.Width1px * 2;
            paint.FilterQuality = SKFilterQuality.High;
            paint.IsDither = true;

            // отрисовка направления
            DrawDirections(canvas, paint);
        }

        /// <summary>
        /// Создать прямоугольник.
        /// </summary>
        /// <param name="segAddr">Адрес начала сегментов.</param>
        /// <param name="numOfXPoints">Число точек прямоугольника по Х.</param>
        /// <param name="numOfYPoints">Число точек прямоугольника по Y.</param>
        /// <param name="oneSegment">Флаг создания одного сегмента.</param>
        /// <param name="moveEndSegPts">Флаг смещения концевых точек каждого сегмента</param>
        /// <param name="rect">Параметры создания прямоугольника.</param>
        private void CreateRectangle(GridCell segAddr, int numOfXPoints, int numOfYPoints, bool oneSegment, bool moveEndSegPts, Rect rect) {
            // Setters may call this before any mouse-down; the invalid address stops that.
            if(segAddr == GridCell.Invalid())
                return;

            // Creation and initial placement run as one composite with remember true, which is the
            // command the setters later undo.
            context.ExecuteCommand(new CompositeCommand(
                GenerateCmdOfCreateRectangle(segAddr, oneSegment),
                GenerateCmdOfResizeRectangle(segAddr, numOfXPoints, numOfYPoints, oneSegment, moveEndSegPts, rect),
                true, "Add rectangle"
            ), true);
        }
        /// <summary>
        /// Изменить размер прямоугольника.
        /// </summary>
        /// <param name="x">Координата х конечной точки прямоугольника.</param>
        /// <param name="y">Координата у конечной точки прямоугольника.</param>
        /// <param name="isShiftPressed">Флаг зажатия шифт.</param>
        /// <param name="oneSegment">Флаг создания одного сегмента.</param>
        /// <param name="remember">Флаг запоминания изменения размера.</param>
        private void ResizeRectangle(float x, float y, bool isShiftPressed, bool oneSegment, bool remember) {
            // Pointer and key events that arrive before a mouse-down are ignored.
            if(segAddr == GridCell.Invalid())
                return;

            // Snapping uses the same tolerance as MouseDown, so both corners land on the grid in
            // the same way.
            float pointSize = (float) editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

            ApplicationController.GetInstance().Context.WEGrids.SnapToGrid(ref x, ref y, pointSize);

            // сохранение изначальных координат
            float x0 = (float) rect.X, y0 = (float) rect.Y;
            // вычисление расстояния между концевой и начальной точкой
            float w = (float) (x - rect.X);
            // Width and height are signed offsets from the anchor; dragging up or left gives
            // negative values.
            float h = (float) (y - rect.Y);

            // Shift forces a square: the shorter side takes the longer side's length and keeps its
            // own sign. For example, w = 30 and h = -10 give h = -30. A zero side counts as
            // negative, so w = 10 and h = 0 give h = -10.
            if(isShiftPressed) {
                if(MathF.Max(h, -h) < MathF.Max(w, -w)) {
                    h = (0 < h ? 1 : -1) * MathF.Max(w, -w);
                } else {
                    w = (0 < w ? 1 : -1) * MathF.Max(h, -h);
                }
            }

            // The anchor stays fixed, so every later call measures from the same mouse-down point.
            rect = new(rect.X, rect.Y, w, h);
            // Only point positions change here; the segments were already inserted by
            // CreateRectangle.
            context.ExecuteCommand(new CompositeCommand(
                GenerateCmdOfResizeRectangle(segAddr, numOfXPoints, numOfYPoints, oneSegment, moveEndSegPts, new(x0, y0, w, h)),
                true, "Resize rectangle"), remember);
            // Merging the two most recent commands joins the creation from MouseDown with this
            // final resize.
            if(remember)
                context.MergeTwoLastCommands();
        }
        /// <summary>
        /// Сгенерировать изменения при создании прямоугольника.
        /// </summary>
        /// <param name="segAddr">Адрес начала сегментов.</param>
        /// <param name="oneSegment">Флаг создания одного сегмента</param>
        /// <returns>Изменения при создании прямоугольника.</returns>
        private CompositeCommand GenerateCmdOfCreateRectangle(GridCell segAddr, bool oneSegment) {
            // The first two commands clear the current strip and point selection before anything
            // is inserted.
            CompositeCommand cmd = new CompositeCommand(true, "");

            // снятие выделения со всех сегментов
            cmd.AddCommand(new StripIndexArg(-1));
            // снятие выделения со всех точек
            cmd.AddCommand(new SelectSegmentCommand(GridCell.Invalid()));
            if(oneSegment) {
                // One segment with five empty Bezier points, matching the five point addresses set
                // by the resize command.
                cmd.AddCommand(new InsertStripSegmentAction(new(segAddr.Row, segAddr.Column), new()));
                cmd.AddCommand(new SetBezierPointsCommand(new(segAddr.Row, segAddr.Column), new(), new(), new(), new(), new()));
                cmd.AddCommand(new SelectSegmentCommand(new GridCell(segAddr.Row, segAddr.Column)));
                // Reads the numOfXPoints field, not a parameter, because this method takes no
                // counts.
                cmd.AddCommand(new SetCurveLedsAction(new GridCell(segAddr.Row, segAddr.Column), numOfXPoints));
            } else {
                // Four segments at consecutive columns from segAddr, each with two points: the
                // top, right, bottom and left edges, in that order.
                cmd.AddCommand(new InsertStripSegmentAction(new(segAddr.Row, segAddr.Column), new()));
                cmd.AddCommand(new InsertStripSegmentAction(new(segAddr.Row, segAddr.Column + 1), new()));
                cmd.AddCommand(new InsertStripSegmentAction(new(segAddr.Row, segAddr.Column + 2), new()));
                cmd.AddCommand(new InsertStripSegmentAction(new(segAddr.Row, segAddr.Column + 3), new()));
                cmd.AddCommand(new SetBezierPointsCommand(new(segAddr.Row, segAddr.Column), new(), new()));
                cmd.AddCommand(new SetBezierPointsCommand(new(segAddr.Row, segAddr.Column + 1), new(), new()));
                cmd.AddCommand(new SetBezierPointsCommand(new(segAddr.Row, segAddr.Column + 2), new(), new()));
                cmd.AddCommand(new SetBezierPointsCommand(new(segAddr.Row, segAddr.Column + 3), new(), new()));
                // All four new segments are selected together.
                List<GridCell> selSegAddrs = new();
                selSegAddrs.Add(new(segAddr.Row, segAddr.Column));
                selSegAddrs.Add(new(segAddr.Row, segAddr.Column + 1));
                selSegAddrs.Add(new(segAddr.Row, segAddr.Column + 2));
                selSegAddrs.Add(new(segAddr.Row, segAddr.Column + 3));
                cmd.AddCommand(new SelectSegmentCommand(selSegAddrs));
                // The top and bottom edges (columns 0 and 2) get the X count, and the right and
                // left edges (1 and 3) get the Y count.
                cmd.AddCommand(new SetCurveLedsAction(new GridCell(segAddr.Row, segAddr.Column), numOfXPoints));
                cmd.AddCommand(new SetCurveLedsAction(new GridCell(segAddr.Row, segAddr.Column + 1), numOfYPoints));
                cmd.AddCommand(new SetCurveLedsAction(new GridCell(segAddr.Row, segAddr.Column + 2), numOfXPoints));
                cmd.AddCommand(new SetCurveLedsAction(new GridCell(segAddr.Row, segAddr.Column + 3), numOfYPoints));
            }

            return cmd;
        }
        /// <summary>
        /// Сгенерировать изменения при создании или изменении размеров прямоугольника.
        /// </summary>
        /// <param name="segAddr">Адрес начала сегментов.</param>
        /// <param name="numOfXPoints">Число точек прямоугольника по Х.</param>
        /// <param name="numOfYPoints">Число точек прямоугольника по Y.</param>
        /// <param name="oneSegment">Флаг создания одного сегмента.</param>
        /// <param name="moveEndSegPts">Флаг смещения концевых точек каждого сегмента</param>
        /// <param name="rect">Ширина и высота прямоугольника.</param>
        /// <returns>Изменения при создании или изменении размеров прямоугольника.</returns>
        private IEditCommand GenerateCmdOfResizeRectangle(GridCell segAddr, int numOfXPoints, int numOfYPoints, bool oneSegment, bool moveEndSegPts, Rect rect) {
            // Corners are read straight from rect; with a negative width or height, right lies
            // left of left or bottom above top.
            float left = (float) rect.Left, top = (float) rect.Top;
            float right = (float) rect.Right, bottom = (float) rect.Bottom;
            // One LED step along each axis, or 0 when the flag is off; for example, a height of 90
            // with 60 Y points gives yOfs = 1.5.
            float xOfs = moveEndSegPts ? (right - left) / numOfXPoints : 0;
            float yOfs = moveEndSegPts ? (bottom - top) / numOfYPoints : 0;

            List<PointAddress> ptAddrs = new();
            List<BezierPt> newLocalPoss = new();
            // The loop runs top-left, top-right, bottom-right, bottom-left and back to top-left;
            // the fifth point repeats the first to close the shape.
            if(oneSegment) {
                ptAddrs.Add(new(segAddr.Row, segAddr.Column, 0, false, false));
                newLocalPoss.Add(new(new(left, top)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column, 1, false, false));
                newLocalPoss.Add(new(new(right, top)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column, 2, false, false));
                newLocalPoss.Add(new(new(right, bottom)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column, 3, false, false));
                newLocalPoss.Add(new(new(left, bottom)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column, 4, false, false));
                newLocalPoss.Add(new(new(left, top)));
            } else {
                // Each edge starts on a corner and ends at the next corner minus the offset, so
                // the four edges run around the rectangle in one direction.
                ptAddrs.Add(new(segAddr.Row, segAddr.Column, 0, false, false));
                newLocalPoss.Add(new(new(left, top)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column, 1, false, false));
                newLocalPoss.Add(new(new(right - xOfs, top)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column + 1, 0, false, false));
                newLocalPoss.Add(new(new(right, top)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column + 1, 1, false, false));
                newLocalPoss.Add(new(new(right, bottom - yOfs)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column + 2, 0, false, false));
                newLocalPoss.Add(new(new(right, bottom)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column + 2, 1, false, false));
                newLocalPoss.Add(new(new(left + xOfs, bottom)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column + 3, 0, false, false));
                newLocalPoss.Add(new(new(left, bottom)));
                ptAddrs.Add(new(segAddr.Row, segAddr.Column + 3, 1, false, false));
                newLocalPoss.Add(new(new(left, top + yOfs)));
            }

            // ptAddrs and newLocalPoss are paired by index and must stay the same length and
            // order.
            return new SetPointsCommand(ptAddrs, newLocalPoss, "");
        }
    }
}
