/*
 * Lets the user drag out a rectangle on the selected strip and fills it with evenly spaced
 * horizontal line segments. A mouse press appends the segments to the end of the first selected
 * strip and lays them out. Each mouse move rewrites their endpoints from the anchored corner to
 * the cursor. The release commits the final shape, merges it with the creation into one command
 * and opens a parameter dialog. Changing the line count, LED count or zig-zag afterwards undoes
 * that command and generates it again. All edits go through composite commands on the shared
 * context, so they take part in undo.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Platform;
using FenbeRa.Bezier;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace LSS.GUI.StripEditor
{


    public class SETAddHorizLines : SETool
    {
        /// <summary>
        /// Last Shift state seen by the key handlers. When Shift alone is pressed or released,
        /// Resize runs again and square mode switches on or off without the mouse moving.
        /// </summary>
        bool isShiftPressed;

        /// <summary>
        /// Anchored at the snapped press point. Width and Height are signed offsets to the cursor,
        /// so they are negative when dragging up or left.
        /// </summary>
        Avalonia.Rect rect = new Avalonia.Rect();
        /// <summary>
        /// Row is the strip index and Column is the index of the first new segment. It stays
        /// Invalid until the first press, and CreateHorizLines does nothing while it is.
        /// </summary>
        GridCell segAddr = GridCell.Invalid();

        int numOfLines = 10;
        /// <summary>
        /// Each setter replaces the committed result rather than editing it: the latest command is
        /// undone and dropped from the redo history, then the lines are created again from the
        /// stored rectangle with the new value. Setting the current value returns before the
        /// history is touched.
        /// </summary>
        public int NumOfLines
        {
            get
            {
                return numOfLines;
            }
            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    if (numOfLines == value)
                        return;

                    numOfLines = value;

                    // After MouseUp the latest command is the merged create-and-resize, so this
                    // one undo removes every line before they are rebuilt.
                    context.Undo();
                    context.RemoveUndoedCommands();

                    CreateHorizLines(segAddr, rect, numOfLines, numOfLEDs, zigZag);
                }
            }
        }

        int numOfLEDs = 60;
        /// <summary>
        /// Uses the same undo-and-rebuild pattern as NumOfLines. SetCurveLedsAction gives this
        /// count to each new segment.
        /// </summary>
        public int NumOfLEDs
        {
            get
            {
                return numOfLEDs;
            }
            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    if (numOfLEDs == value)
                        return;

                    numOfLEDs = value;

                    context.Undo();
                    context.RemoveUndoedCommands();

                    CreateHorizLines(segAddr, rect, numOfLines, numOfLEDs, zigZag);
                }
            }
        }

        bool zigZag = true;

        /// <summary>
        /// Decides whether alternate lines run right to left, so that consecutive segments join end
        /// to start. A change is applied by the same undo-and-rebuild pattern.
        /// </summary>
        public bool ZigZag
        {
            get
            {
                return zigZag;
            }
            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    if (zigZag == value)
                        return;

                    zigZag = value;

                    context.Undo();
                    context.RemoveUndoedCommands();

                    CreateHorizLines(segAddr, rect, numOfLines, numOfLEDs, zigZag);
                }
            }
        }




        public SETAddHorizLines()
        {
            OnInit();
        }

        public override void OnInit()
        {
            base.OnInit();

            isShiftPressed = false;
            Cursor = new Avalonia.Input.Cursor(StandardCursorType.Cross);
        }

        public override void OnDeinit()
        {
            isShiftPressed = false;

            base.OnDeinit();
        }

        /// <summary>
        /// Clears the drag rectangle and Shift state. segAddr keeps its value.
        /// </summary>
        public override void Unactivate()
        {
            rect = new Avalonia.Rect();
            isShiftPressed = false;
        }


        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            Key key = keyEvent.Key;

            if (key == Key.Delete)      // Remove segments with ends
            {
                editorContext.RemoveSelectedSegments();
                return;
            }

            // Copy & Paste

            else if(isCtrlPressed)
            {
                // Ctrl+C
                if (key == Key.C)
                {
                    editorContext.CopySelected();
                    return;
                }
                // Ctrl+V
                else if (key == Key.V)
                {
                    editorContext.StartPasting();
                    return;
                }
            }
            // Any key event that changes Shift reruns Resize at the current mouse position with
            // remember set to false, so the shape snaps into or out of a square.
            if (this.isShiftPressed != isShiftPressed)
            {
                this.isShiftPressed = isShiftPressed;
                Resize(mouseX, mouseY, isShiftPressed, false);
            }

            base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }

        public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            if (this.isShiftPressed != isShiftPressed)
            {
                this.isShiftPressed = isShiftPressed;

                Resize(mouseX, mouseY, isShiftPressed, false);

            }

            base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }

        public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            // Only the first selected strip is used. With nothing selected the press is ignored
            // and segAddr keeps its previous value.
            var selStripIndexes = ApplicationController.GetInstance().Context.SelStripIndexes;

            if (selStripIndexes.Count == 0)
                return;

            int stripIndex = selStripIndexes[0];
            LedStrip currStrip = ApplicationController.GetInstance().Context.Workspace.GetStrip(stripIndex);

            float pointSize = (float)editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);

            // Snaps the press point to the workspace grids, using pointSize (derived through
            // editorUC.InvProjW) as the tolerance.
            ApplicationController.GetInstance().Context.WEGrids.AlignToGridsEx(ref x, ref y, pointSize);

            rect = new Avalonia.Rect(x, y, 0, 0);

            // New segments go after the strip's existing ones: with 4 segments and 10 lines they
            // take columns 4 to 13.
            segAddr = new GridCell(stripIndex, currStrip.Segments.Count);

            // Creates the lines with a zero-size rectangle, so every line sits collapsed at the
            // press point until the first move.
            CreateHorizLines(segAddr, rect, numOfLines, numOfLEDs, zigZag);
        }

        public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            Resize(x, y, isShiftPressed, false);
        }

        public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            // This final resize is remembered and then merged with the creation. That leaves a
            // single command for the property setters to undo.
            Resize(x, y, isShiftPressed, true);



            // Show parameters dialog
            AddHorizLinesDialog dlg = new AddHorizLinesDialog(this);

            LSSWindow parentWindow = ApplicationController.GetInstance().Context.LastOpenedWindow;
            dlg.ShowDialog(parentWindow);

        }



        /// <summary>
        /// Recomputes the line endpoints from the anchored corner to (x, y). remember is false for
        /// drags and Shift toggles and true only on release, where the resize is also merged with
        /// the preceding command.
        /// </summary>
        void Resize(float x, float y, bool isShiftPressed, bool remember)
        {
            var selStripIndexes = ApplicationController.GetInstance().Context.SelStripIndexes;

            if (selStripIndexes.Count == 0)
                return;

            int stripIndex = selStripIndexes[0];

            float pointSize = (float)editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);

            ApplicationController.GetInstance().Context.WEGrids.AlignToGridsEx(ref x, ref y, pointSize);

            LedStrip currStrip = ApplicationController.GetInstance().Context.Workspace.GetStrip(stripIndex);

            float oldX = (float)(rect.X);
            float oldY = (float)(rect.Y);

            float newWidth = (float)(x - rect.X);
            float newHeight = (float)(y - rect.Y);

            if (isShiftPressed)
            {
                // Shift forces a square, since MathF.Max(v, -v) is the absolute value. The larger
                // side's length is copied to the other side, which keeps its own sign. Example:
                // width 30 and height -10 give height -30, while width 5 and height 20 give width
                // 20.
                if (MathF.Max(newHeight, -newHeight) < MathF.Max(newWidth, -newWidth))
                    newHeight = 0 < newHeight ? MathF.Max(newWidth, -newWidth) : -MathF.Max(newWidth, -newWidth);
                else
                    newWidth = 0 < newWidth ? MathF.Max(newHeight, -newHeight) : -MathF.Max(newHeight, -newHeight);
            }


            // Only the size changes; the anchor stays at the press point.
            this.rect = new Avalonia.Rect(rect.X, rect.Y, newWidth, newHeight);

            // Only endpoints are rewritten here. The segment count and LED count stay as they were
            // created.
            context.ExecuteCommand(
                new CompositeCommand(
                    GenerateCmdOfResizeHorizLines(segAddr, numOfLines, zigZag,
                        new Avalonia.Rect((double)oldX, (double)oldY, newWidth, newHeight)),
                    true, "Resize horizontal lines"
                ), remember);

            if (remember)
                context.MergeTwoLastCommands();
        }

        /// <summary>
        /// Returns if no press has set segAddr yet. Otherwise it runs creation and positioning as
        /// one remembered composite.
        /// </summary>
        void CreateHorizLines(GridCell segAddr, Avalonia.Rect rect, int numOfLines, int numOfLEDs, bool zigZag)
        {
            if (segAddr == GridCell.Invalid())
                return;

            context.ExecuteCommand(
               new CompositeCommand(
                   GenerateCmdOfCreateHorizLines(segAddr, numOfLines),
                   GenerateCmdOfResizeHorizLines(segAddr, numOfLines, zigZag, rect),
                   true, "Add horizontal lines"
               ), true);
        }

        /// <summary>
        /// Adds a StripIndexArg of -1 and clears the segment selection. It then inserts numOfLines
        /// segments at consecutive columns, each with default Bezier points, and finally selects
        /// them all and sets their LED count.
        /// </summary>
        CompositeCommand GenerateCmdOfCreateHorizLines(GridCell segAddr, int numOfLines)
        {
            CompositeCommand cmd = new CompositeCommand(true, "");

            cmd.Add(new StripIndexArg(-1));
            cmd.Add(new SelectSegmentCommand(GridCell.Invalid()));

            for (int i = 0; i < numOfLines; i++)
            {
                cmd.Add(new InsertStripSegmentAction(
                    new GridCell(segAddr.Row, segAddr.Column + i),
                    new Segment()));

                cmd.Add(new SetBezierPointsCommand(
                    new GridCell(segAddr.Row, segAddr.Column + i),
                    new BezierPt(),
                    new BezierPt()));
            }

            // The selection list mirrors the inserted addresses, so the LED count reaches only the
            // new segments.
            List<GridCell> segAddrs = new List<GridCell>();

            for (int i = 0; i < numOfLines; i++)
                segAddrs.Add(new GridCell(segAddr.Row, segAddr.Column + i));


            cmd.Add(new SelectSegmentCommand(segAddrs));
            cmd.Add(new SetCurveLedsAction(segAddrs, numOfLEDs));

            return cmd;
        }

        /// <summary>
        /// Puts endpoints 0 and 1 of each new segment on the left and right edges of the rectangle,
        /// spacing the lines evenly from top to bottom.
        /// </summary>
        CompositeCommand GenerateCmdOfResizeHorizLines(GridCell segAddr, int numOfLines, bool zigZag, Avalonia.Rect rect)
        {
            CompositeCommand cmd = new CompositeCommand(true, "");

            float l = (float)rect.Left;
            float t = (float)rect.Top;
            float r = (float)rect.Right;
            float b = (float)rect.Bottom;

            List<PointAddress> segEndAddrs = new List<PointAddress>();
            List<BezierPt> endPts = new List<BezierPt>();

            if (zigZag)
            {
                for (int i = 0; i < numOfLines; i++)
                {
                    // Line i sits at fraction i/(n-1) of the height: with top 0, bottom 90 and 10
                    // lines, the lines fall at 0, 10, ..., 90. Max(n-1, 1) avoids a division by
                    // zero, so a single line stays on the top edge. With a negative height the
                    // lines spread upward from the anchor.
                    float y = (b - t) * ((float)i / (float)Math.Max(numOfLines - 1, 1));

                    // Even lines run left to right and odd lines right to left, so each line ends
                    // on the side where the next one begins.
                    if (i % 2 == 0)
                    {
                        segEndAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column + i, 0, false, false));
                        endPts.Add(new BezierPt(new PointF(l, t + y)));

                        segEndAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column + i, 1, false, false));
                        endPts.Add(new BezierPt(new PointF(r, t + y)));
                    }
                    else
                    {
                        segEndAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column + i, 0, false, false));
                        endPts.Add(new BezierPt(new PointF(r, t + y)));

                        segEndAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column + i, 1, false, false));
                        endPts.Add(new BezierPt(new PointF(l, t + y)));
                    }
                }
            }
            else
            {
                // Without zig-zag every line runs left to right, so each line starts back at the
                // left edge.
                for (int i = 0; i < numOfLines; i++)
                {
                    float y = (b - t) * ((float)i / (float)Math.Max(numOfLines - 1, 1));

                    segEndAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column + i, 0, false, false));
                    endPts.Add(new BezierPt(new PointF(l, t + y)));

                    segEndAddrs.Add(new PointAddress(segAddr.Row, segAddr.Column + i, 1, false, false));
                    endPts.Add(new BezierPt(new PointF(r, t + y)));
                }
            }

            // All endpoints go into one command, so the whole layout changes in a single step.
            cmd.Add(new SetPointsCommand(segEndAddrs, endPts, ""));

            return cmd;
        }


        /// <summary>
        /// Draws the usual segments, then direction markers with a stroke twice
        /// editorContext.Width1px wide.
        /// </summary>
        public override void DrawSegments(List<Segment> segments, SKCanvas canvas, Mapping.StripEditorUC editorUC, SKColor color, SKColor selColor)
        {
            base.DrawSegments(segments, canvas, editorUC, color, selColor);

            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Stroke;
                paint.IsAntialias = true;
                paint.StrokeWidth = editorContext.Width1px * 2;
                paint.FilterQuality = SKFilterQuality.High;
                paint.IsDither = true;

                DrawDirections(canvas, paint);

            }
        }


    }   // End of SETAddHorizLines

}   // End of namespace
