/*
 * Places a row of evenly spaced vertical LED strip segments inside a dragged rectangle on the
 * first selected strip. MouseDown snaps the anchor, records the insertion address and executes a
 * creation command. MouseMove and Shift changes then execute resize commands with remember false.
 * MouseUp executes the last resize with remember true, merges it with the previous command and
 * opens a dialog bound to this tool. The line count, LED count and zigzag setters each undo that
 * merged command, discard it from redo and rebuild from the stored rect and segAddr.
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
using SkiaSharp;

namespace LSS.GUI.StripEditor
{
    /// <summary>
    /// Инструмент добавления вертикальных линий
    /// </summary>
    public class SETAddVertLines : SETool {
        /// <summary>
        /// Last Shift state seen, used to react to Shift without waiting for pointer movement.
        /// </summary>
        private bool isShiftPressed;
        /// <summary>
        /// Anchor in X and Y; signed width and height measured to the pointer.
        /// </summary>
        private Rect rect = new(0, 0, 0, 0);
        /// <summary>
        /// Strip row and first insertion column; it stays invalid until the first MouseDown.
        /// </summary>
        private GridCell segAddr = GridCell.Invalid();
        /// <summary>
        /// Number of vertical segments inserted side by side.
        /// </summary>
        private int numOfLines = 10;
        /// <summary>
        /// LED count given to every line.
        /// </summary>
        private int numOfLEDs = 60;
        /// <summary>
        /// True makes neighbouring lines run in opposite directions.
        /// </summary>
        private bool zigZag = true;
        public SETAddVertLines() {
            OnInit();
        }
        public int NumOfLines {
            get {
                return numOfLines;
            }
            set {
                // Rebuilds instead of editing: the last command is undone and dropped, then the
                // lines are created again with the new count.
                using (LockManager.Instance.WriteLock()) {
                    if(numOfLines == value)
                        return;
                    numOfLines = value;
                    context.Undo();
                    context.RemoveUndoedCommands();
                    CreateVertLines(segAddr, rect, numOfLines, numOfLEDs, zigZag);
                }
            }
        }
        public int NumOfLEDs {
            get {
                return numOfLEDs;
            }
            set {
                // Same rebuild as for the line count; the LED count is applied during creation.
                using (LockManager.Instance.WriteLock()) {
                    if(numOfLEDs == value)
                        return;
                    numOfLEDs = value;
                    context.Undo();
                    context.RemoveUndoedCommands();
                    CreateVertLines(segAddr, rect, numOfLines, numOfLEDs, zigZag);
                }
            }
        }
        public bool ZigZag {
            get {
                return zigZag;
            }
            set {
                // Same rebuild; only the point order inside each line changes.
                using (LockManager.Instance.WriteLock()) {
                    if(zigZag == value)
                        return;
                    zigZag = value;
                    context.Undo();
                    context.RemoveUndoedCommands();
                    CreateVertLines(segAddr, rect, numOfLines, numOfLEDs, zigZag);
                }
            }
        }
        /// <summary>
        /// Also called from the constructor.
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
        /// Keeps segAddr, so dialog edits made later still rebuild at the last address.
        /// </summary>
        public override void Unactivate() {
            rect = new(0, 0, 0, 0);
            isShiftPressed = false;
        }
        // событие при нажатии на кнопку на клавиатуре
        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed) {
            // Delete, Ctrl+C and Ctrl+V are handled by the editor context and not passed to the
            // base class.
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
                    // Applies or removes Shift squaring right away at the current pointer
                    // position.
                    Resize(mouseX, mouseY, isShiftPressed, false);
                }
                base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
            }
        }
        // событие при отпускании кнопки на клавиатуре
        public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed) {
            // таким образом, мы не дожидаемся того, когда указатель будет двигаться, а узнаём о нажатии клавиши шифт сразу же
            if(this.isShiftPressed != isShiftPressed) {
                this.isShiftPressed = isShiftPressed;
                // Releasing Shift restores the free aspect ratio at once.
                Resize(mouseX, mouseY, isShiftPressed, false);
            }
            base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }
        // событие при однократном нажатии на левую кнопку мыши
        public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed) {
            // Without a selected strip, nothing is created.
            if(ApplicationController.GetInstance().Context.SelStripIndexes.Count == 0) {
                return;
            }

            // Only the first selected strip receives the lines.
            int i = ApplicationController.GetInstance().Context.SelStripIndexes[0];
            LedStrip strip = ApplicationController.GetInstance().Context.Workspace.GetStrip(i);
            // The sensitivity radius, converted to workspace units, is the snapping tolerance.
            float pointSize = (float) editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

            ApplicationController.GetInstance().Context.WEGrids.SnapToGrid(ref x, ref y, pointSize);

            rect = new(x, y, 0, 0);
            // The column is the strip's current segment count, so the new lines are appended after
            // the existing segments.
            segAddr = new(i, strip.Segments.Count);
            // Lines are created at zero size at the click and are then only moved by Resize.
            CreateVertLines(segAddr, rect, numOfLines, numOfLEDs, zigZag);
        }
        // событие при передвижении указателя
        public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed) {
            Resize(x, y, isShiftPressed, false);
        }
        // событие при прекращении нажатия на левую кнопку мыши
        public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed) {
            // Only this final resize is remembered and merged.
            Resize(x, y, isShiftPressed, true);
            // The dialog edits the tool through NumOfLines, NumOfLEDs and ZigZag.
            AddVertLinesDialog dialog = new(this);
            LSSWindow window = ApplicationController.GetInstance().Context.LastOpenedWindow;
            dialog.ShowDialog(window);
        }
        /// <summary>
        /// Изменение размера
        /// </summary>
        /// <param name="x">Координата х конечной точки фигуры.</param>
        /// <param name="y">Координата у конечной точки фигуры.</param>
        /// <param name="isShiftPressed">Флаг зажатия шифт.</param>
        /// <param name="remember">Флаг запоминания изменения размера.</param>
        private void Resize(float x, float y, bool isShiftPressed, bool remember) {
            // Guarded by the selection, not by segAddr as in the rectangle tool.
            if(ApplicationController.GetInstance().Context.SelStripIndexes.Count == 0) {
                return;
            }

            int i = ApplicationController.GetInstance().Context.SelStripIndexes[0];
            float pointSize = (float) editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

            // Uses the same snapping as MouseDown, so both corners land on the grid in the same
            // way.
            ApplicationController.GetInstance().Context.WEGrids.SnapToGrid(ref x, ref y, pointSize);
            ApplicationController.GetInstance().Context.Workspace.GetStrip(i);

            // сохранение изначальных координат
            float x0 = (float) rect.X, y0 = (float) rect.Y;
            // вычисление расстояния между концевой и начальной точкой
            float w = (float) (x - rect.X);
            // Signed offsets from the anchor; they are negative when dragging up or left.
            float h = (float) (y - rect.Y);

            // Shift makes the area square: the shorter side takes the longer side's length and
            // keeps its sign. For example, w = -40 and h = 25 give h = 40, because a non-positive
            // sign test falls to -1 only when h is not above 0.
            if(isShiftPressed) {
                if(MathF.Max(h, -h) < MathF.Max(w, -w)) {
                    h = (0 < h ? 1 : -1) * MathF.Max(w, -w);
                } else {
                    w = (0 < w ? 1 : -1) * MathF.Max(h, -h);
                }
            }

            // The anchor stays fixed for later calls.
            rect = new(rect.X, rect.Y, w, h);
            // Only the endpoints move; the segments already exist.
            context.ExecuteCommand(new CompositeCommand(
                GenerateCmdOfResizeVertLines(segAddr, numOfLines, zigZag, new(x0, y0, w, h)),
                true, "Resize vertical lines"), remember);
            // Joins the creation command and this final resize into one undo step.
            if(remember)
                context.MergeTwoLastCommands();
        }
        /// <summary>
        /// Создать линии.
        /// </summary>
        /// <param name="segAddr">Адрес начала сегментов.</param>
        /// <param name="rect">Прямоугольник, определяющий линии.</param>
        /// <param name="numOfLines">Число линий.</param>
        /// <param name="numOfLEDs">Число точек на линии.</param>
        /// <param name="zigZag">Флаг создания линий зигзагом.</param>
        private void CreateVertLines(GridCell segAddr, Rect rect, int numOfLines, int numOfLEDs, bool zigZag) {
            // Setters may run before any mouse-down; the invalid address stops that.
            if(segAddr == GridCell.Invalid())
                return;

            // Creation and placement execute together with remember true; this is the command the
            // setters later undo.
            context.ExecuteCommand(new CompositeCommand(
                GenerateCmdOfCreateVertLines(segAddr, numOfLines),
                GenerateCmdOfResizeVertLines(segAddr, numOfLines, zigZag, rect),
                true, "Add vertical lines"
            ), true);
        }
        // нарисовать все сегменты
        public override void DrawSegments(List<Segment> segments, SKCanvas canvas, StripEditorUC editorUC, SKColor color, SKColor selColor) {
            // Direction marks are drawn over the segments drawn by the base class.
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
        /// Сгенерировать изменения при создании вертикальных линий.
        /// </summary>
        /// <param name="segAddr">Адрес начала сегментов.</param>
        /// <param name="numOfLines">Число линий.</param>
        /// <returns>Изменения при создании вертикальных линий.</returns>
        private CompositeCommand GenerateCmdOfCreateVertLines(GridCell segAddr, int numOfLines) {
            // The first two commands clear the strip and point selection.
            CompositeCommand cmd = new CompositeCommand(true, "");

            // снятие выделения со всех сегментов
            cmd.AddCommand(new StripIndexArg(-1));
            // снятие выделения со всех точек
            cmd.AddCommand(new SelectSegmentCommand(GridCell.Invalid()));
            // Each line is a two-point segment inserted at the next column, so the lines keep
            // left-to-right order within the strip.
            for(int i = 0; i < numOfLines; i++) {
                cmd.AddCommand(new InsertStripSegmentAction(new(segAddr.Row, segAddr.Column + i), new()));
                cmd.AddCommand(new SetBezierPointsCommand(new(segAddr.Row, segAddr.Column + i), new(), new()));
            }
            // All new lines are selected together; with zero lines the list is empty.
            List<GridCell> selSegAddrs = new();
            for(int i = 0; i < numOfLines; i++) {
                selSegAddrs.Add(new(segAddr.Row, segAddr.Column + i));
            }
            cmd.AddCommand(new SelectSegmentCommand(selSegAddrs));
            // One command sets the LED count on every line and reads the numOfLEDs field, because
            // no count is passed in.
            cmd.AddCommand(new SetCurveLedsAction(selSegAddrs, numOfLEDs));

            return cmd;
        }
        /// <summary>
        /// Сгенерировать изменения при создании вертикальных линий.
        /// </summary>
        /// <param name="segAddr">Адрес начала сегментов.</param>
        /// <param name="numOfLines">Число линий.</param>
        /// <param name="zigZag">Флаг построения линий зигзагом.</param>
        /// <param name="rect">Ширина и высота прямоугольника, ограничивающих линии.</param>
        /// <returns>Изменения при создании вертикальных линий.</returns>
        private CompositeCommand GenerateCmdOfResizeVertLines(GridCell segAddr, int numOfLines, bool zigZag, Rect rect) {
            // Point 0 is each line's start and point 1 its end.
            CompositeCommand cmd = new CompositeCommand(true, "");

            float left = (float) rect.Left, top = (float) rect.Top;
            float right = (float) rect.Right, bottom = (float) rect.Bottom;

            // изменить координаты первой и второй конечных точек каждой линии
            List<PointAddress> ptAddrs = new();
            List<BezierPt> newLocalPoss = new();
            // Line i sits at i/(numOfLines-1) of the width; for example, 10 lines over a width of
            // 90 are at 0, 10, ... 90 from left.
            float x;
            // Even lines run top to bottom and odd lines bottom to top, so each line ends near the
            // start of the next.
            if(zigZag) {
                for(int i = 0; i < numOfLines; i++) {
                    x = (right - left) * ((float) i / (numOfLines - 1));
                    if(i % 2 == 0) {
                        ptAddrs.Add(new(segAddr.Row, segAddr.Column + i, 0, false, false));
                        newLocalPoss.Add(new(new(left + x, top)));
                        ptAddrs.Add(new(segAddr.Row, segAddr.Column + i, 1, false, false));
                        newLocalPoss.Add(new(new(left + x, bottom)));
                    } else {
                        ptAddrs.Add(new(segAddr.Row, segAddr.Column + i, 0, false, false));
                        newLocalPoss.Add(new(new(left + x, bottom)));
                        ptAddrs.Add(new(segAddr.Row, segAddr.Column + i, 1, false, false));
                        newLocalPoss.Add(new(new(left + x, top)));
                    }
                }
            } else {
                // Without zigzag, every line runs from bottom to top.
                for(int i = 0; i < numOfLines; i++) {
                    x = (right - left) * ((float) i / (numOfLines - 1));
                    ptAddrs.Add(new(segAddr.Row, segAddr.Column + i, 0, false, false));
                    newLocalPoss.Add(new(new(left + x, bottom)));
                    ptAddrs.Add(new(segAddr.Row, segAddr.Column + i, 1, false, false));
                    newLocalPoss.Add(new(new(left + x, top)));
                }
            }
            // All endpoint moves go in one SetPointsCommand with index-paired address and position
            // lists.
            cmd.AddCommand(new SetPointsCommand(ptAddrs, newLocalPoss, ""));

            return cmd;
        }
    }
}
