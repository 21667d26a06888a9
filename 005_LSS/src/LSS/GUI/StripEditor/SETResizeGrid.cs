/*
 * Lets the user move and resize the selected grid in the strip editor, either by dragging the grid
 * or one of its handles or by nudging it with the arrow keys. MouseDown records the press point
 * and the grid's starting rectangle, then either captures a handle or selects the grid under the
 * pointer. MouseMove waits until the pointer leaves a small dead zone and then hands off to
 * ProcessMouse, which snaps the point and calls Move or Scale. Both rebuild a cloned grid from
 * origRect plus the offset since startMouse and submit it as a ChangeGridAction. Shift limits
 * moves to one axis and keeps the aspect ratio for corner scaling, and the draw overrides read the
 * same fields to show guides and handles.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Drawing;

using Avalonia.Input;
using Avalonia;

using SkiaSharp;

using FenbeRa.Mathematics;

using Point = Avalonia.Point;

namespace LSS.GUI.StripEditor
{
    /// <summary>
    /// Only selected grids that are not null and not FixedGrid are edited; in every other case the
    /// key handlers defer to the base tool and the mouse handlers find no handle.
    /// </summary>
    public class SETResizeGrid : SETool
    {
        /// <summary>
        /// Holds which of the eight handles the current drag owns. None means the drag is a
        /// whole-grid move, or that nothing is captured. It is set in MouseDown and cleared on
        /// MouseUp, Unactivate, OnInit and OnDeinit.
        /// </summary>
        SETool.CapturedRectPoint captureRectPoint = SETool.CapturedRectPoint.None;

        public SETResizeGrid()
        {
            // Runs the same reset as re-initialisation, so a new tool starts with no capture and
            // no drag.
            OnInit();
        }

        /// <summary>
        /// Resets the drag state. capturedGridIndex is not touched here, so on construction it
        /// keeps its initializer value of -1.
        /// </summary>
        public override void OnInit()
        {
            base.OnInit();

            this.Cursor = Cursor.Default;

            this.captureRectPoint = CapturedRectPoint.None;
            this.startMouse = new PointF(0, 0);
            this.mouseMove = false;
            this.isShiftPressed = false;
            this.origRect = new Rect(0, 0, 0, 0);
        }

        /// <summary>
        /// Clears all drag state, including capturedGridIndex, before the base tool is torn down.
        /// </summary>
        public override void OnDeinit()
        {
            this.Cursor = Cursor.Default;

            this.captureRectPoint = CapturedRectPoint.None;
            this.capturedGridIndex = -1;
            this.startMouse = new PointF(0, 0);
            this.mouseMove = false;
            this.isShiftPressed = false;
            this.origRect = new Rect(0, 0, 0, 0);

            base.OnDeinit();
        }

        /// <summary>
        /// Drops any drag in progress when the tool is switched away. The cursor is left as it is,
        /// and the base method is not called.
        /// </summary>
        public override void Unactivate()
        {
            this.captureRectPoint = CapturedRectPoint.None;
            this.startMouse = new PointF(0, 0);
            this.mouseMove = false;
            this.isShiftPressed = false;

            this.capturedGridIndex = -1;
            this.origRect = new Rect(0, 0, 0, 0);

            this.mouseMove = false;
        }

        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            // Arrow nudging and Shift tracking apply only to an editable selected grid. Without
            // one, the key goes to the base tool unchanged.
            var selGrid = ApplicationController.GetInstance().Context.SelGrid;

            if (selGrid == null || selGrid is FixedGrid)
            {
                base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
                return;
            }

            Key key = keyEvent.Key;

            float offX = 0.0f;
            float offY = 0.0f;
            // By default one key press moves the grid by the world-space length of one projected
            // unit, so the step scales with the current zoom.
            float offset = (float)this.editorUC.InvProjSize(1.0f);

            // Shift alone gives a fixed step of 0.01. Ctrl, with or without Shift, gives 0.05,
            // because the Ctrl check comes second and overwrites the Shift value.
            if (!isCtrlPressed && isShiftPressed)
            {
                offset = 0.01f;
            }

            if (isCtrlPressed)
            {
                offset = 0.05f;
            }

            // Horizontal and vertical keys are checked independently, but a single key event sets
            // at most one of offX and offY.
            if (key == Key.Left)
                offX = -offset;
            else if (key == Key.Right)
                offX = offset;

            if (key == Key.Up)
                offY = -offset;
            else if (key == Key.Down)
                offY = offset;

            if (offX != 0.0f || offY != 0.0f)
            {
                // Zeroing startMouse makes Move treat (offX, offY) as the pointer offset, so the
                // grid lands at origRect plus the step. Example: origRect at (2,3) with Ctrl+Right
                // gives StartPt (2.05,3).
                this.startMouse = new PointF(0.0f, 0.0f);

                var ws = ApplicationController.GetInstance().Context.Workspace;

                // Move reads SelGridIndex again by itself; this copy only guards against there
                // being no selection (-1).
                this.capturedGridIndex = ApplicationController.GetInstance().Context.SelGridIndex;

                // Passes remember as true, so each nudge is submitted as a change to be kept,
                // unlike the intermediate steps of a mouse drag.
                if (this.capturedGridIndex != -1)
                    this.Move(offX, offY, true);

                return;
            }

            // When the Shift state changes, the current drag is re-applied at the same pointer
            // position. The axis lock or aspect constraint then turns on or off at once, without
            // waiting for the mouse to move.
            if (this.isShiftPressed != isShiftPressed)
            {
                this.isShiftPressed = isShiftPressed;

                ProcessMouse(mouseX, mouseY, isCtrlPressed, isShiftPressed, false);
            }

            // Redraws so the Shift-dependent guides in DrawBackground and DrawForeground appear or
            // disappear.
            this.editorUC.Redraw();

            base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }

        /// <summary>
        /// Mirrors KeyDown's Shift tracking so that releasing Shift lifts the constraint in the
        /// middle of a drag.
        /// </summary>
        public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            var selGrid = ApplicationController.GetInstance().Context.SelGrid;

            if (selGrid == null || selGrid is FixedGrid)
            {
                base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
                return;
            }


            if (this.isShiftPressed != isShiftPressed)
            {
                this.isShiftPressed = isShiftPressed;

                ProcessMouse(mouseX, mouseY, isCtrlPressed, isShiftPressed, false);
            }

            this.editorUC.Redraw();

            base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }

        /// <summary>
        /// Gives hover feedback by setting the cursor from the handle square under the pointer. It
        /// returns true whenever the grid has any nonzero GuiSize, and false when the grid is not
        /// editable or both sizes are zero.
        /// </summary>
        public override bool MousePreviewMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            var selGrid = ApplicationController.GetInstance().Context.SelGrid;

            if (selGrid == null || selGrid is FixedGrid)
            {
                return false;
            }

            float x0 = selGrid.StartPt.X;
            float x1 = selGrid.EndPt.X;
            float y0 = selGrid.StartPt.Y;
            float y1 = selGrid.EndPt.Y;

            float xcen = (x0 + x1) / 2.0f;
            float ycen = (y0 + y1) / 2.0f;

            // ds is the hit size of a handle in world units: MouseSensitive * s_pointSizeCoef in
            // screen units, converted by InvProjW. Example: if that product is 10 and the zoom is
            // 2 screen units per world unit, ds is 5 and each handle is a 5x5 square centred on
            // its point.
            float ds = (float)this.editorUC.InvProjW((double)(this.context.MouseSensitive * s_pointSizeCoef));

            // GuiSizeX and GuiSizeY decide which handles exist. With both nonzero there are eight;
            // with only X nonzero there are the left and right middles; with only Y nonzero there
            // are the top and bottom middles.
            if (selGrid.GuiSizeX != 0 && selGrid.GuiSizeY != 0)
            {
                // On a small rectangle the handle squares overlap, and the first test that matches
                // wins, so corners take priority over edge midpoints here.
                if (MathUtils.Contains(new Rect(x0 - ds / 2.0f, y0 - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.TopLeftCorner);

                    return true;
                }
                else if (MathUtils.Contains(new Rect(x0 - ds / 2.0f, y1 - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.BottomLeftCorner);

                    return true;
                }
                else if (MathUtils.Contains(new Rect(x1 - ds / 2.0f, y0 - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.TopRightCorner);

                    return true;
                }
                else if (MathUtils.Contains(new Rect(x1 - ds / 2.0f, y1 - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.TopLeftCorner);

                    return true;
                }
                else if (MathUtils.Contains(new Rect(xcen - ds / 2.0f, y0 - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.SizeNorthSouth);

                    return true;
                }
                else if (MathUtils.Contains(new Rect(xcen - ds / 2.0f, y1 - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.SizeNorthSouth);

                    return true;
                }
                else if (MathUtils.Contains(new Rect(x0 - ds / 2.0f, ycen - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.SizeWestEast);

                    return true;
                }
                else if (MathUtils.Contains(new Rect(x1 - ds / 2.0f, ycen - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.SizeWestEast);

                    return true;
                }
                else
                {
                    // Outside every handle the cursor goes back to default, but the method still
                    // reports true.
                    this.Cursor = Cursor.Default;

                    return true;
                }
            }
            else if (selGrid.GuiSizeX != 0)
            {
                if (MathUtils.Contains(new Rect(x0 - ds / 2.0f, ycen - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.SizeWestEast);

                    return true;
                }
                else if (MathUtils.Contains(new Rect(x1 - ds / 2.0f, ycen - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.SizeWestEast);

                    return true;
                }
                else
                {
                    this.Cursor = Cursor.Default;

                    return true;
                }

            }
            else if (selGrid.GuiSizeY != 0)
            {
                if (MathUtils.Contains(new Rect(xcen - ds / 2.0f, y0 - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.SizeNorthSouth);

                    return true;
                }
                else if (MathUtils.Contains(new Rect(xcen - ds / 2.0f, y1 - ds / 2.0f, ds, ds), x, y))
                {
                    this.Cursor = new Cursor(StandardCursorType.SizeNorthSouth);

                    return true;
                }
                else
                {
                    this.Cursor = Cursor.Default;

                    return true;
                }
            }
            else
            {
                // A grid with both GUI sizes zero shows no handles and does not claim the hover.
                this.Cursor = Cursor.Default;

                return false;
            }
        }

        /// <summary>
        /// Starts a drag. It stores the reference point and rectangle, tests the selected grid's
        /// handles, and if no handle was hit it selects whichever grid lies under the pointer.
        /// </summary>
        public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            var context = ApplicationController.GetInstance().Context;
            var selGridIndex = context.SelGridIndex;
            var selAddresses = context.SelSegAddresses;

            var selGrid = context.SelGrid;
            var gridSet = context.WEGrids;
            var ws = ApplicationController.GetInstance().Context.Workspace;
            // Index of the grid under the press point, or -1 when the press is on empty space. It
            // is only used if no handle is hit.
            int idx = this.GetGridByMouse(x, y);

            Rect r;

            // Without an editable selection the rectangle is empty, so x0 equals x1 and y0 equals
            // y1. No handle can then be captured, and control falls through to grid selection.
            if (selGrid == null || selGrid is FixedGrid)
                r = new Rect();
            else
            {
                var selPt = selGrid.StartPt;

                r = new Rect(
                    (float)selPt.X,
                    (float)selPt.Y,
                    selGrid.EndPt.X - selPt.X,
                    selGrid.EndPt.Y - selPt.Y);
            }

            float ds = (float)this.editorUC.InvProjW((double)(this.context.MouseSensitive * s_pointSizeCoef));

            float x0 = (float)r.X;
            float x1 = (float)(r.X + r.Width);
            float y0 = (float)r.Y;
            float y1 = (float)(r.Y + r.Height);

            // startMouse and origRect are the fixed reference for the whole drag. Every later Move
            // or Scale computes the new geometry as origRect plus (pointer - startMouse).
            startMouse = new PointF(x, y);
            // mouseMove stays false until MouseMove sees the pointer leave the dead zone. Until
            // then ProcessMouse changes nothing, so a plain click does not disturb the grid.
            mouseMove = false;
            origRect = r;

            captureRectPoint = CapturedRectPoint.None;
            // Which handles can be hit depends on this rectangle's extent rather than on GuiSize
            // as in MousePreviewMove. The test order also differs: left column, then middle, then
            // right. Where squares overlap, this order decides the capture.
            if (x0 != x1 && y0 != y1)
            {
                if (MathUtils.Contains(new Rect(
                    x0 - ds / 2.0f,
                    y0 - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.LeftTop;
                }
                else if (MathUtils.Contains(new Rect(
                    x0 - ds / 2.0f,
                    (y0 + y1) / 2.0f - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.Left;
                }
                else if (MathUtils.Contains(new Rect(
                    x0 - ds / 2.0f,
                    y1 - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.LeftBottom;
                }
                else if (MathUtils.Contains(new Rect(
                    (x0 + x1) / 2.0f - ds / 2.0f,
                    y0 - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.Top;
                }
                else if (MathUtils.Contains(new Rect(
                    (x0 + x1) / 2.0f - ds / 2.0f,
                    y1 - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.Bottom;
                }
                else if (MathUtils.Contains(new Rect(
                    x1 - ds / 2.0f,
                    y0 - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.RightTop;
                }
                else if (MathUtils.Contains(new Rect(
                    x1 - ds / 2.0f,
                    (y0 + y1) / 2.0f - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.Right;
                }
                else if (MathUtils.Contains(new Rect(
                    x1 - ds / 2.0f,
                    y1 - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.RightBottom;
                }

            }
            else if (x0 != x1)
            {
                if (MathUtils.Contains(new Rect(
                    x0 - ds / 2.0f,
                    (y0 + y1) / 2.0f - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.Left;
                }
                else if (MathUtils.Contains(new Rect(
                    x1 - ds / 2.0f,
                    (y0 + y1) / 2.0f - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.Right;
                }
            }
            else if (y0 != y1)
            {
                if (MathUtils.Contains(new Rect(
                    (x0 + x1) / 2.0f - ds / 2.0f,
                    y0 - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.Top;
                }
                else if (MathUtils.Contains(new Rect(
                    (x0 + x1) / 2.0f - ds / 2.0f,
                    y1 - ds / 2.0f,
                    ds, ds), x, y))
                {
                    captureRectPoint = CapturedRectPoint.Bottom;
                }
            }
            // No handle was hit. Pressing on a grid captures it for moving and replaces origRect
            // with that grid's own rectangle, so the move is relative to the grid that was
            // clicked. Pressing on empty space selects the default grid instead, and
            // capturedGridIndex is left as it was.
            if (captureRectPoint == CapturedRectPoint.None)
            {
                if (idx != -1)
                {
                    this.capturedGridIndex = idx;

                    var grid = gridSet.Grids[idx];

                    this.origRect = new Rect(
                        grid.StartPt.X,
                        grid.StartPt.Y,
                        grid.EndPt.X - grid.StartPt.X,
                        grid.EndPt.Y - grid.StartPt.Y);

                    // The grid must be selected here, because Move later looks up SelGridIndex and
                    // not capturedGridIndex.
                    this.context.ExecuteCommand(new SelectGridCommand(idx), false);

                }
                else
                {
                    this.context.ExecuteCommand(
                        new SelectGridCommand(ApplicationController.GetInstance().Context.WEGrids.DefaultGridIndex),
                        false);
                }
            }
        }

        /// <summary>
        /// Ignores pointer jitter. The drag starts only when the pointer moves more than ds/3 from
        /// the press point on either axis. Example: with ds = 6 a 1.5-unit wobble is ignored, while
        /// 2.5 units starts the drag. After that every move is forwarded.
        /// </summary>
        public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            float ds = (float)this.editorUC.InvProjW((double)(this.context.MouseSensitive * s_pointSizeCoef));

            if (this.mouseMove == false)
            {
                ds /= 3.0f;
                if (ds < Math.Abs(x - this.startMouse.X) || ds < Math.Abs(y - this.startMouse.Y))
                {
                    mouseMove = true;

                }
                else
                {
                    return;
                }
            }

            ProcessMouse(x, y, isCtrlPressed, isShiftPressed, false);
        }

        /// <summary>
        /// Ends a drag. It picks a cursor from the handle layout of the rectangle that
        /// SETool.GetRectOfCurves returns for the context's hwy() value, applies the drag one last
        /// time with remember set to true, and then releases the capture.
        /// </summary>
        public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            var curveBound = SETool.GetRectOfCurves(ApplicationController.GetInstance().Context.hwy());
            float x0 = (float)curveBound.X;
            float x1 = (float)(curveBound.X + curveBound.Width);
            float y0 = (float)curveBound.Y;
            float y1 = (float)(curveBound.Y + curveBound.Height);
            float xc = (x0 + x1) / 2.0f;
            float yc = (y1 + y0) / 2.0f;
            float ds = (float)this.editorUC.InvProjW((double)(this.context.MouseSensitive * s_pointSizeCoef));

            // The cases follow the same width/height layout as MousePreviewMove. When the
            // rectangle has zero width and zero height, no branch runs and the cursor field keeps
            // its value.
            if (curveBound.Width != 0 && curveBound.Height != 0)
            {
                if (MathUtils.Contains(new Rect(x0 - ds / 2.0f, y0 - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.TopLeftCorner);
                }
                else if (MathUtils.Contains(new Rect(x0 - ds / 2.0f, y1 - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.TopLeftCorner);
                }
                else if (MathUtils.Contains(new Rect(x1 - ds / 2.0f, y0 - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.TopLeftCorner);
                }
                else if (MathUtils.Contains(new Rect(x1 - ds / 2.0f, y1 - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.TopLeftCorner);
                }
                else if (MathUtils.Contains(new Rect(xc - ds / 2.0f, y0 - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                }
                else if (MathUtils.Contains(new Rect(xc - ds / 2.0f, y1 - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                }
                else if (MathUtils.Contains(new Rect(x0 - ds / 2.0f, yc - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.SizeWestEast);
                }
                else if (MathUtils.Contains(new Rect(x1 - ds / 2.0f, yc - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.SizeWestEast);
                }
                else
                {
                    this.cursor = Cursor.Default;
                }
            }
            else if (curveBound.Width != 0)
            {
                if (MathUtils.Contains(new Rect(x0 - ds / 2.0f, yc - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.SizeWestEast);
                }
                else if (MathUtils.Contains(new Rect(x1 - ds / 2.0f, yc - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.SizeWestEast);
                }
                else
                {
                    this.cursor = Cursor.Default;
                }
            }
            else if (curveBound.Height != 0)
            {
                if (MathUtils.Contains(new Rect(xc - ds / 2.0f, y0 - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                }
                else if (MathUtils.Contains(new Rect(xc - ds / 2.0f, y1 - ds / 2.0f, ds, ds), x, y))
                {
                    this.cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                }
                else
                {
                    this.cursor = Cursor.Default;
                }
            }

            // This final call passes remember as true, so only the end position of a drag is
            // submitted as a change to keep. If the pointer never left the dead zone, mouseMove is
            // still false and nothing changes.
            ProcessMouse(x, y, isCtrlPressed, isShiftPressed, true);

            // Clears the capture only after the final update, because ProcessMouse needs it to
            // choose between Move and Scale. startMouse and origRect stay until the next
            // MouseDown.
            this.captureRectPoint = CapturedRectPoint.None;
            this.capturedGridIndex = -1;
            this.mouseMove = false;
        }

        /// <summary>
        /// Central drag step shared by the mouse and key handlers. It snaps the point, optionally
        /// locks an axis, and then either moves the captured grid or scales the captured handle.
        /// remember is passed through to the command.
        /// </summary>
        void ProcessMouse(float x, float y, bool isCtrlPressed, bool isShiftPressed, bool remember)
        {
            float ds = (float)this.editorUC.InvProjW((double)(this.context.MouseSensitive * s_pointSizeCoef));

            var editorContext = ApplicationController.GetInstance().Context;

            var gridSet = editorContext.WEGrids;

            // Snapping always uses the default grid of the grid set, with ds as the tolerance,
            // even when another grid is the one being edited.
            if (gridSet.GridsEnabled)
                gridSet.DefaultGrid.TrySnapToGrid(ref x, ref y, ds);

            if (captureRectPoint == CapturedRectPoint.None)
            {
                // capturedGridIndex of -1 means the press was neither on a handle nor on a grid,
                // so there is nothing to move.
                if (capturedGridIndex == -1) return;

                // With Shift held, the move is locked to the dominant axis. Within ds of the press
                // point on both axes, the point snaps back to the start. Example: start (0,0),
                // pointer (5,1) with ds = 2 gives dx 5 > dy 1, so y becomes 0 and the move is
                // horizontal. When dx equals dy (both at least ds), neither coordinate is locked.
                if (isShiftPressed)
                {
                    float dx = Math.Abs(x - this.startMouse.X);
                    float dy = Math.Abs(y - this.startMouse.Y);

                    if (dx < ds && dy < ds)
                    {
                        x = this.startMouse.X;
                        y = this.startMouse.Y;
                    }
                    else if (dx < dy)
                        x = this.startMouse.X;
                    else if (dx > dy)
                        y = this.startMouse.Y;

                }

                // Still guarded here because the KeyDown and KeyRelease paths reach ProcessMouse
                // without going through MouseMove's dead-zone check.
                if (this.mouseMove)
                    this.Move(x, y, remember);
            }
            else
            {
                // A captured handle means resize. Shift is passed on so Scale can keep the aspect
                // ratio on corner drags.
                if (this.mouseMove)
                    this.Scale(x, y, remember, isShiftPressed);
            }
        }

        /// <summary>
        /// Last Shift state seen by the key handlers. The drawing code reads it; ProcessMouse uses
        /// its own parameter instead.
        /// </summary>
        bool isShiftPressed = false;

        /// <summary>
        /// During a Shift-locked move, draws a dashed crosshair through the centre of the original
        /// rectangle, spanning -1000 to 1000 world units, to show the two axes the grid may slide
        /// along.
        /// </summary>
        public override void DrawBackground(SKCanvas canvas)
        {
            if (this.isShiftPressed && this.captureRectPoint == CapturedRectPoint.None && this.mouseMove)
            {
                using (SKPaint paint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.Stroke;
                    paint.IsAntialias = true;
                    paint.Color = this.editorContext.SelectionRectColor;
                    // Dash pattern of 3 units on and 3 units off, with a phase of 3.
                    paint.PathEffect = SKPathEffect.CreateDash(new float[] { 3, 3 }, 3);

                    canvas.DrawLine((float)this.editorUC.ProjX(-1000), 
                        (float)this.editorUC.ProjY(this.origRect.Center.Y),
                        (float)this.editorUC.ProjX(1000),
                        (float)this.editorUC.ProjY(this.origRect.Center.Y), paint);

                    canvas.DrawLine((float)this.editorUC.ProjX((float)this.origRect.Center.X),
                        (float)this.editorUC.ProjY(-1000),
                        (float)this.editorUC.ProjX((float)this.origRect.Center.X),
                        (float)this.editorUC.ProjY(1000), paint);

                    paint.PathEffect = null;
                }
            }

            base.DrawBackground(canvas);
        }

        #region Documentation
        /// <summary>
        /// Overrides DrawForeground method to draw grid resizing rectangle.
        /// </summary>
        #endregion Documentation
        public override void DrawForeground(SKCanvas canvas)
        {
            // The base layer is drawn first so that the outline and handles appear on top of it.
            base.DrawForeground(canvas);

            var selGrid = ApplicationController.GetInstance().Context.SelGrid;

            if (selGrid == null || selGrid is FixedGrid)
            {
                return;
            }

            Rect r = new Rect(
                    (float)selGrid.StartPt.X,
                    (float)selGrid.StartPt.Y,
                    selGrid.EndPt.X - selGrid.StartPt.X,
                    selGrid.EndPt.Y - selGrid.StartPt.Y);

            // A grid with both extents zero has no outline or handles to show.
            if (r.Width == 0 && r.Height == 0)
            {
                return;
            }

            // During a Shift-locked move, marks the grid's current centre with a small cross one
            // handle size (ds) wide, so it can be lined up against the background crosshair.
            if (this.isShiftPressed && this.captureRectPoint == CapturedRectPoint.None && this.mouseMove)
            {
                float size = (float) this.editorUC.InvProjW((double)(this.context.MouseSensitive * s_pointSizeCoef));

                using (SKPaint paint = new SKPaint())
                {
                    paint.Style = SKPaintStyle.Stroke;
                    paint.IsAntialias = true;
                    paint.Color = editorContext.RectControlColor;

                    canvas.DrawLine((float)this.editorUC.ProjX(r.Center.X - size / 2), 
                        (float)this.editorUC.ProjY(r.Center.Y),
                        (float)this.editorUC.ProjX(r.Center.X + size/2),
                        (float)this.editorUC.ProjY(r.Center.Y), paint);

                    canvas.DrawLine((float)this.editorUC.ProjX(r.Center.X),
                        (float)this.editorUC.ProjY(r.Center.Y - size / 2),
                        (float)this.editorUC.ProjX(r.Center.X),
                        (float)this.editorUC.ProjY(r.Center.Y + size / 2), paint);
                }
            }

            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Stroke;
                paint.IsAntialias = true;
                paint.Color = editorContext.SelectionRectColor;

                // World coordinates and sizes are projected to screen space separately:
                // ProjX/ProjY for the corner and ProjW/ProjH for the extent.
                canvas.DrawRect((float) this.editorUC.ProjX(r.X), (float)this.editorUC.ProjY(r.Y),
                    (float)this.editorUC.ProjW(r.Width), (float)this.editorUC.ProjH(r.Height), paint);
                paint.PathEffect = null;
            }

            // Drawn handles are sized from DrawingPointSize, while hit testing uses
            // MouseSensitive, so the visible square and the clickable square can differ in size.
            float ds = (float)this.editorUC.InvProjW((double)(this.context.DrawingPointSize * s_pointSizeCoef));
            float x0 = (float)r.X;
            float x1 = (float)(r.X + r.Width);
            float y0 = (float)r.Y;
            float y1 = (float)(r.Y + r.Height);

            using (SKPaint paint = new SKPaint())
            {
                paint.Style = SKPaintStyle.Fill;
                paint.IsAntialias = true;
                paint.Color = editorContext.RectControlColor;

                // A handle is drawn when the rectangle has the extent it needs, or when it is the
                // one currently captured. Since && binds before ||, each corner needs both width
                // and height, a left or right middle needs only width, and a top or bottom middle
                // needs only height.
                if (x0 != x1 && y0 != y1 || this.captureRectPoint == CapturedRectPoint.LeftTop)
                    canvas.DrawRect((float)this.editorUC.ProjX(x0 - ds / 2.0f), (float)this.editorUC.ProjY(y0 - ds / 2.0f),
                        (float)this.editorUC.ProjW(ds), (float)this.editorUC.ProjH(ds), paint);

                if (x0 != x1 || this.captureRectPoint == CapturedRectPoint.Left)
                    canvas.DrawRect((float)this.editorUC.ProjX(x0 - ds / 2.0f), (float)this.editorUC.ProjY((y0 + y1) / 2.0f - ds / 2.0f), (float)this.editorUC.ProjW(ds), (float)this.editorUC.ProjH(ds), paint);

                if (x0 != x1 && y0 != y1 || this.captureRectPoint == CapturedRectPoint.LeftBottom)
                    canvas.DrawRect((float)this.editorUC.ProjX(x0 - ds / 2.0f), (float)this.editorUC.ProjY(y1 - ds / 2.0f), (float)this.editorUC.ProjW(ds), (float)this.editorUC.ProjH(ds), paint);

                if (y0 != y1 || this.captureRectPoint == CapturedRectPoint.Top)
                    canvas.DrawRect((float)this.editorUC.ProjX((x0 + x1) / 2.0f - ds / 2.0f), (float)this.editorUC.ProjY(y0 - ds / 2.0f), (float)this.editorUC.ProjW(ds), (float)this.editorUC.ProjH(ds), paint);

                if (y0 != y1 || this.captureRectPoint == CapturedRectPoint.Bottom)
                    canvas.DrawRect((float)this.editorUC.ProjX((x0 + x1) / 2.0f - ds / 2.0f), (float)this.editorUC.ProjY(y1 - ds / 2.0f), (float)this.editorUC.ProjW(ds), (float)this.editorUC.ProjH(ds), paint);

                if (x0 != x1 && y0 != y1 || this.captureRectPoint == CapturedRectPoint.RightTop)
                    canvas.DrawRect((float)this.editorUC.ProjX(x1 - ds / 2.0f), (float)this.editorUC.ProjY(y0 - ds / 2.0f), (float)this.editorUC.ProjW(ds), (float)this.editorUC.ProjH(ds), paint);

                if (x0 != x1 || this.captureRectPoint == CapturedRectPoint.Right)
                    canvas.DrawRect((float)this.editorUC.ProjX(x1 - ds / 2.0f), (float)this.editorUC.ProjY((y0 + y1) / 2.0f - ds / 2.0f), (float)this.editorUC.ProjW(ds), (float)this.editorUC.ProjH(ds), paint);

                if (x0 != x1 && y0 != y1 || this.captureRectPoint == CapturedRectPoint.RightBottom)
                    canvas.DrawRect((float)this.editorUC.ProjX(x1 - ds / 2.0f), (float)this.editorUC.ProjY(y1 - ds / 2.0f), (float)this.editorUC.ProjW(ds), (float)this.editorUC.ProjH(ds), paint);
            }
        }

        /// <summary>
        /// Translates the selected grid without resizing it. Example: origRect (10,20) with size
        /// 4x2, startMouse (1,1) and pointer (3,0) give StartPt (12,19) and EndPt (16,21). A clone
        /// is built and submitted through ChangeGridAction, and SelGridIndex must point at a valid
        /// grid.
        /// </summary>
        void Move(float x, float y, bool remember)
        {
            int capGridIdx = ApplicationController.GetInstance().Context.SelGridIndex;
            var gridSet = ApplicationController.GetInstance().Context.WEGrids;

            var newGrid = gridSet.Grids[capGridIdx].Clone();

            newGrid.StartPt = new PointF((float)origRect.X + x - startMouse.X, (float)origRect.Y + y - startMouse.Y);
            newGrid.EndPt = new PointF((float)(origRect.X + origRect.Width) + x - startMouse.X, (float)(origRect.Y + origRect.Height) + y - startMouse.Y);

            this.context.ExecuteCommand(new ChangeGridAction(capGridIdx, newGrid), remember);
        }

        /// <summary>
        /// Resizes by moving only the edges that belong to the captured handle, keeping the others
        /// at origRect. Returns at once when no handle is captured.
        /// </summary>
        void Scale(float x, float y, bool remember, bool isShiftPressed)
        {
            if (captureRectPoint == CapturedRectPoint.None)
                return;

            // All four edges are shifted by the same pointer delta, and each handle picks only the
            // ones it owns. Example: Right handle with origRect from Left 0 to Right 10 and a
            // delta of +3 gives x1 = 13, so the new rectangle spans 0 to 13.
            float x0 = (float)(x - this.startMouse.X + origRect.Left);
            float y0 = (float)(y - this.startMouse.Y + origRect.Top);
            float x1 = (float)(x - this.startMouse.X + origRect.Right);
            float y1 = (float)(y - this.startMouse.Y + origRect.Bottom);

            Rect newRect = new Rect();
            if (this.captureRectPoint == CapturedRectPoint.LeftTop)
            {
                newRect = new Rect(new Point(x0, y0), new Point(origRect.Right, origRect.Bottom));
            }
            else if (this.captureRectPoint == CapturedRectPoint.Left)
            {
                newRect = new Rect(new Point(x0, origRect.Top), new Point(origRect.Right, origRect.Bottom));
            }
            else if (this.captureRectPoint == CapturedRectPoint.LeftBottom)
            {
                newRect = new Rect(new Point(x0, origRect.Top), new Point(origRect.Right, y1));
            }
            else if (this.captureRectPoint == CapturedRectPoint.Top)
            {
                newRect = new Rect(new Point(origRect.Left, y0), new Point(origRect.Right, origRect.Bottom));
            }
            else if (this.captureRectPoint == CapturedRectPoint.Bottom)
            {
                newRect = new Rect(new Point(origRect.Left, origRect.Top), new Point(origRect.Right, y1));
            }
            else if (this.captureRectPoint == CapturedRectPoint.RightTop)
            {
                newRect = new Rect(new Point(origRect.Left, y0), new Point(x1, origRect.Bottom));
            }
            else if (this.captureRectPoint == CapturedRectPoint.Right)
            {
                newRect = new Rect(new Point(origRect.Left, origRect.Top), new Point(x1, origRect.Bottom));
            }
            else if (this.captureRectPoint == CapturedRectPoint.RightBottom)
            {
                newRect = new Rect(new Point(origRect.Left, origRect.Top), new Point(x1, y1));
            }

            Rect modRect = newRect;
            // With Shift on a corner handle, the shorter side is extended to match the original
            // width/height ratio, and the opposite edges stay fixed. A zero original height or
            // width falls back to a ratio of 1. Edge handles pass through unchanged, because
            // x0..y1 are reloaded from newRect.
            if (isShiftPressed)
            {
                float wh_ratio = (float)(origRect.Height != 0 ? origRect.Width / origRect.Height : 1);
                float hw_ratio = (float)(origRect.Width != 0 ? origRect.Height / origRect.Width : 1);
                x0 = (float)newRect.Left;
                y0 = (float)newRect.Top;
                x1 = (float)newRect.Right;
                y1 = (float)newRect.Bottom;

                if (this.captureRectPoint == CapturedRectPoint.LeftTop)
                {
                    // Compares absolute width and height to decide which side to grow. The same
                    // rule is used for each of the four corners; only the edge that moves changes.
                    if (newRect.Width < newRect.Height)
                    {
                        x0 = (float)(newRect.Left - (newRect.Height * wh_ratio - newRect.Width));
                    }
                    else
                    {
                        y0 = (float)(newRect.Top - (newRect.Width * hw_ratio - newRect.Height));
                    }
                }
                else if (this.captureRectPoint == CapturedRectPoint.LeftBottom)
                {
                    if (newRect.Width < newRect.Height)
                    {
                        x0 = (float)(newRect.Left - (newRect.Height * wh_ratio - newRect.Width));
                    }
                    else
                    {
                        y1 = (float)(newRect.Bottom + (newRect.Width * hw_ratio - newRect.Height));
                    }
                }
                else if (this.captureRectPoint == CapturedRectPoint.RightTop)
                {
                    if (newRect.Width < newRect.Height)
                    {
                        x1 = (float)(newRect.Right + (newRect.Height * wh_ratio - newRect.Width));
                    }
                    else
                    {
                        y0 = (float)(newRect.Top - (newRect.Width * hw_ratio - newRect.Height));
                    }
                }
                else if (this.captureRectPoint == CapturedRectPoint.RightBottom)
                {
                    // Example: origRect 10x5 (wh 2, hw 0.5) dragged to 12x4 is not taller than
                    // wide, so y1 grows by 12*0.5-4 = 2 and the result is 12x6. Dragged to 6x8
                    // instead, x1 grows by 8*2-6 = 10 and the result is 16x8.
                    if (newRect.Width < newRect.Height)
                    {
                        x1 = (float)(newRect.Right + (newRect.Height * wh_ratio - newRect.Width));
                    }
                    else
                    {
                        y1 = (float)(newRect.Bottom + (newRect.Width * hw_ratio - newRect.Height));
                    }
                }

                modRect = new Rect(x0, y0, x1 - x0, y1 - y0);
            }

            Scale(modRect, remember);
        }

        /// <summary>
        /// Writes the rectangle's Left/Top as StartPt and Right/Bottom as EndPt on a clone of the
        /// selected grid, and submits it as a ChangeGridAction with the given remember flag.
        /// </summary>
        void Scale(Rect newRect, bool remember)
        {
            int capGridIdx = ApplicationController.GetInstance().Context.SelGridIndex;
            var gridSet = ApplicationController.GetInstance().Context.WEGrids;
            var capGrid = gridSet.Grids[capGridIdx];

            var updGrid = capGrid.Clone();
            updGrid.StartPt = new PointF((float)newRect.Left, (float)newRect.Top);
            updGrid.EndPt = new PointF((float)newRect.Right, (float)newRect.Bottom);

            this.context.ExecuteCommand(new ChangeGridAction(capGridIdx, updGrid), remember);
        }

        /// <summary>
        /// True once the current press has left the dead zone. It gates every Move and Scale and
        /// the Shift guides.
        /// </summary>
        bool mouseMove = false;
        /// <summary>
        /// Pointer position at MouseDown in world units, or zero during arrow nudges. All drag
        /// offsets are measured from here.
        /// </summary>
        PointF startMouse = new PointF(0, 0);
        /// <summary>
        /// The grid's rectangle when the drag began. Move and Scale always start from it rather
        /// than from the current grid, so rounding does not build up across drag steps.
        /// </summary>
        Rect origRect = new Rect(0, 0, 0, 0);

        /// <summary>
        /// Index of the grid grabbed for a move, or -1 when the press hit no grid. ProcessMouse
        /// only reads it to decide whether to move.
        /// </summary>
        int capturedGridIndex = -1;
        Cursor cursor = Cursor.Default;
    }

    
}
