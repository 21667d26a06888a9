/*
 * Implements a strip-editor tool that selects segments, drags them, and rotates them with corner
 * handles of their bounding box. A press in MouseDown picks the gesture: a corner handle starts a
 * rotation, a segment changes the selection and starts a move, and empty space starts a
 * rubber-band rectangle. MouseMove waits until the pointer passes a small threshold and then sends
 * each event through ProcessMouse. ProcessMouse calls Move, Rotate or SelectObjectsByRect, which
 * rebuild positions from snapshots taken at press time. MouseUp runs ProcessMouse once more with
 * remember set to true and then clears the gesture state. The draw methods read the same fields to
 * show the rubber band, the rotated frame and the Shift guide lines.
 */
using Spectra;
using System;
using System.Collections.Generic;
using System.Drawing;
using Avalonia.Input;
using SkiaSharp;
using LSS.GUI.Mapping;
using FenbeRa.Mathematics;
using FenbeRa.Bezier;
using Avalonia;

using Avalonia.Collections;
using DynamicData;

namespace LSS.GUI.StripEditor
{
    /// <summary>
    /// Gesture state lives in the fields below. OnInit, OnDeinit, Unactivate and the end of MouseUp
    /// reset it, so every press begins from the same neutral values.
    /// </summary>
    public class SETRotate : SETool
    {
        /// <summary>
        /// Corner handle grabbed at press time. None means the gesture is a move or a rubber-band
        /// selection, and any other value routes ProcessMouse to Rotate.
        /// </summary>
        private CapturedRectPoint captureRectPoint;
        /// <summary>
        /// Address of the segment under the pointer at press time. It is GridCell.Invalid() when
        /// the press hit no segment, and MouseUp uses that to detect a plain click on empty space.
        /// </summary>
        private GridCell capturedSegment = GridCell.Invalid();
        /// <summary>
        /// Set once the pointer has travelled past the drag threshold in MouseMove. Until then no
        /// move, rotation or rectangle update is applied.
        /// </summary>
        private bool mouseMove;
        /// <summary>
        /// Pointer position in world coordinates at the start of the gesture. Move, Rotate and the
        /// Shift axis lock all measure their offsets from this point.
        /// </summary>
        private PointF startMouse = new PointF(0, 0);
        /// <summary>
        /// Segments that Move translates. Each entry must have its points in capturedPoints,
        /// because Move indexes that dictionary for every point of every listed segment.
        /// </summary>
        private List<GridCell> capturedObjectAddresses = new List<GridCell>();
        /// <summary>
        /// Main-point positions taken when the gesture starts, keyed by point address. Each move
        /// offset is added to these values rather than to the current positions, so repeated drag
        /// events never accumulate.
        /// </summary>
        private Dictionary<PointAddress, PointF> capturedPoints = new Dictionary<PointAddress, PointF>();
        /// <summary>
        /// Bounding rectangle of the selection at press time. Its center is the rotation pivot and
        /// the crossing point of the Shift guide lines.
        /// </summary>
        private Avalonia.Rect origRect = new Rect(0, 0, 0, 0);
        /// <summary>
        /// Current rotation in radians, measured from origRect. DrawForeground turns the selection
        /// frame by this amount while a rotation is in progress.
        /// </summary>
        private float capturedAngle = 0;
        /// <summary>
        /// Clones of every point of the selected segments at press time, concatenated in selection
        /// order. Rotate(float, bool) walks this list with a running offset, so its order must
        /// match the order of SelSegAddresses.
        /// </summary>
        private List<BezierPt> origPoints = new List<BezierPt>();
        /// <summary>
        /// Rubber-band rectangle anchored at the press point. Its width and height are raw pointer
        /// offsets and can be negative when the drag goes left or up.
        /// </summary>
        private Avalonia.Rect selectedRect = new Avalonia.Rect(0, 0, 0, 0);
        /// <summary>
        /// True while a press on empty space is dragging out a selection rectangle.
        /// </summary>
        private bool selectingOverRect;
        private bool allowSelectedRect = false;
        /// <summary>
        /// Last Shift state seen by the key handlers. The draw methods read it to decide whether to
        /// show the axis guides.
        /// </summary>
        private bool isShiftPressed = false;
        private Avalonia.Input.Cursor cursor = Avalonia.Input.Cursor.Default;

        /// <summary>
        /// Calls OnInit so that a new instance starts in the same reset state that tool
        /// initialisation produces.
        /// </summary>
        public SETRotate()
        {
            OnInit();
        }

        public override void OnInit()
        {
            base.OnInit();

            // Restores the default cursor and clears every per-gesture field, so the tool starts
            // with no handle, segment or rectangle captured.
            Cursor = Avalonia.Input.Cursor.Default;
            captureRectPoint = CapturedRectPoint.None;

            capturedSegment = GridCell.Invalid();
            selectedRect = new Avalonia.Rect(0, 0, 0, 0);
            selectingOverRect = false;
            startMouse = new PointF(0, 0);
            mouseMove = false;
            isShiftPressed = false;
            origRect = new Rect(0, 0, 0, 0);
            capturedAngle = 0;

            allowSelectedRect = true;
        }

        /// <summary>
        /// Clears the gesture fields and the captured segment list before handing over to the base
        /// teardown.
        /// </summary>
        public override void OnDeinit()
        {
            captureRectPoint = CapturedRectPoint.None;

            capturedSegment = GridCell.Invalid();
            capturedObjectAddresses.Clear();
            startMouse = new PointF(0, 0);
            mouseMove = false;
            isShiftPressed = false;
            origRect = new Rect(0, 0, 0, 0);
            selectedRect = new Avalonia.Rect(0, 0, 0, 0);
            selectingOverRect = false;
            capturedAngle = 0;

            base.OnDeinit();
        }

        /// <summary>
        /// Resets the same gesture fields as OnDeinit, except that it keeps capturedObjectAddresses
        /// and makes no base call.
        /// </summary>
        public override void Unactivate()
        {
            captureRectPoint = CapturedRectPoint.None;

            capturedSegment = GridCell.Invalid();
            startMouse = new PointF(0, 0);
            mouseMove = false;
            isShiftPressed = false;
            origRect = new Rect(0, 0, 0, 0);
            selectedRect = new Avalonia.Rect(0, 0, 0, 0);
            selectingOverRect = false;
            capturedAngle = 0;
        }

        /// <summary>
        /// Delete, Ctrl+C and Ctrl+V act on the selection and return at once. Arrow keys nudge the
        /// selected segments. Other keys only refresh the Shift constraint and redraw.
        /// </summary>
        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            switch (keyEvent.Key)
            {
                case Key.Delete:
                    editorContext.RemoveSelectedSegments();
                    return;
                case Key.C:
                    if (isCtrlPressed == true)
                    {
                        editorContext.CopySelected();
                        return;
                    }
                    break;
                case Key.V:
                    if (isCtrlPressed == true)
                    {
                        editorContext.StartPasting();
                        return;
                    }
                    break;
            }

            float moveX = 0;
            float moveY = 0;
            // The default nudge step is editorUC.InvProjSize(1). Shift alone replaces it with
            // 0.01, and Ctrl replaces it with 0.05 even when Shift is also held.
            float delta = (float)editorUC.InvProjSize(1);

            if(isCtrlPressed == false && isShiftPressed == true)
            {
                delta = 0.01f;
            }

            if (isCtrlPressed == true)
            {
                delta = 0.05f;
            }

            // Only the four arrow keys give a non-zero offset. A key that sets neither moveX nor
            // moveY falls through to the Shift handling below.
            switch (keyEvent.Key)
            {
                case Key.Left:
                    moveX = -delta;
                    break;
                case Key.Right:
                    moveX = +delta;
                    break;
                case Key.Up:
                    moveY = -delta;
                    break;
                case Key.Down:
                    moveY = +delta;
                    break;
            }

            if (moveX != 0 || moveY != 0)
            {
               // startMouse is set to the origin so that Move reads (moveX, moveY) as the offset
               // itself. For example, pressing Right with Ctrl gives a dx of 0.05, before any grid
               // snapping that Move applies.
               startMouse = new PointF(0, 0);
                Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;
            
                // The segments to move are rebuilt from the current selection on every key press,
                // so the nudge always acts on whatever is selected now.
                capturedObjectAddresses.Clear();
                List<Segment> segs = ApplicationController.GetInstance().Context.GetSelectedSegments();
                foreach (Segment segment in segs)
                {
                    capturedObjectAddresses.Add(workspace.GetSegAddress(segment));
                }

                // remember is true here, so each key press is passed to ExecuteCommand as its own
                // finished step and not as an intermediate drag update.
                Move(moveX, moveY, true, isShiftPressed);

                return;
            }

            // A change in Shift state re-runs ProcessMouse at the current pointer position, so the
            // axis lock or angle snapping takes effect without moving the mouse.
            if (this.isShiftPressed != isShiftPressed)
            {
                this.isShiftPressed = isShiftPressed;
                ProcessMouse(mouseX, mouseY, isCtrlPressed, isShiftPressed, false);
            }

            editorUC.Redraw();
            base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }

        /// <summary>
        /// Mirrors the Shift handling of KeyDown, so releasing Shift during a drag drops the
        /// constraint at once.
        /// </summary>
        public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            if (this.isShiftPressed != isShiftPressed)
            {
                this.isShiftPressed = isShiftPressed;
                ProcessMouse(mouseX, mouseY, isCtrlPressed, isShiftPressed, false);
            }
            editorUC.Redraw();
            base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }

        /// <summary>
        /// Hover feedback only: it shows a cross cursor over any of the four corner handles of the
        /// selection bounds. It returns true whenever the selection bounds are not degenerate and
        /// false when there is nothing to hit-test.
        /// </summary>
        public override bool MousePreviewMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            float handleSize;

            Rect curvesRect = GetRectOfPoints(ApplicationController.GetInstance().Context.GetSelectedSegments());
            float left = (float)curvesRect.X;
            float right = (float)(curvesRect.X + curvesRect.Width);
            float top = (float)curvesRect.Y;
            float bottom = (float)(curvesRect.Y + curvesRect.Height);
            // handleSize is the on-screen hit size, context.MouseSensitive * s_pointSizeCoef,
            // converted to world units by InvProjW. This keeps handles the same size on screen at
            // any zoom.
            handleSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

            // A zero-by-zero rectangle means no selection, or a selection without extent, so no
            // handle can exist.
            if (curvesRect.Width != 0 || curvesRect.Height != 0)
            {
                // Each handle is a square of side handleSize centered on a corner. For example,
                // with handleSize 0.2 and the top-left corner at (1, 2), the square spans (0.9,
                // 1.9) to (1.1, 2.1).
                if (MathUtils.Contains(
                    new Rect(left - handleSize / 2, top - handleSize / 2, handleSize, handleSize),
                    x, y))
                {
                    Cursor = new Cursor(StandardCursorType.Cross);
                    return true;
                }
                if (MathUtils.Contains(
                    new Rect(left - handleSize / 2, bottom - handleSize / 2, handleSize, handleSize),
                    x, y))
                {
                    Cursor = new Cursor(StandardCursorType.Cross);
                    return true;
                }
                if (MathUtils.Contains(
                    new Rect(right - handleSize / 2, top - handleSize / 2, handleSize, handleSize),
                    x, y))
                {
                    Cursor = new Cursor(StandardCursorType.Cross);
                    return true;
                }
                if (MathUtils.Contains(
                    new Rect(right - handleSize / 2, bottom - handleSize / 2, handleSize, handleSize),
                    x, y))
                {
                    Cursor = new Cursor(StandardCursorType.Cross);
                    return true;
                }
                // The pointer is inside a non-degenerate selection area but off the handles. The
                // method still returns true after resetting the cursor.
                Cursor = Avalonia.Input.Cursor.Default;
                return true;
            }
            Cursor = Avalonia.Input.Cursor.Default;
            return false;
        }

        /// <summary>
        /// Decides the gesture from the press position: a corner handle starts a rotation, a
        /// segment updates the selection and starts a move, and empty space starts a rubber band.
        /// The state it sets here is what MouseMove, ProcessMouse and MouseUp read later.
        /// </summary>
        public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            float handleSize;
            GridCell curCapturedSegment;
            List<GridCell> newCapturedSegments;

            IAvaloniaReadOnlyList<GridCell> oldCaptured = ApplicationController.GetInstance().Context.SelSegAddresses;
            List<Segment> selectedSegments = ApplicationController.GetInstance().Context.GetSelectedSegments();

            newCapturedSegments = new List<GridCell>();

            // With Ctrl held, the new selection starts from the existing one, so the click below
            // toggles a single segment in or out of it.
            if (isCtrlPressed == true)
            {
                foreach (GridCell address in oldCaptured)
                    newCapturedSegments.Add(address);
            }

            Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;

           

            {
                var ledStrips = ApplicationController.GetInstance().Context.WEStrips;
                // Finds the segment under the pointer. The result is GridCell.Invalid() when there
                // is none.
                curCapturedSegment = GetObjectByMouse(x, y, -1);
                handleSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

                Rect curvesRect = GetRectOfCurves(selectedSegments);

                float left = (float)curvesRect.X;
                float right = (float)(curvesRect.X + curvesRect.Width);
                float top = (float)curvesRect.Y;
                float bottom = (float)(curvesRect.Y + curvesRect.Height);

                // Every press records the start point and the bounds before any branching, so a
                // rotation always pivots around the bounds as they were at the press.
                startMouse = new PointF(x, y);
                mouseMove = false;
                origRect = curvesRect;
                captureRectPoint = CapturedRectPoint.None;
                capturedSegment = curCapturedSegment;
                // Corners are tested in the order left-top, left-bottom, right-top, right-bottom.
                // When handles overlap on a very small selection, the first match wins.
                if (curvesRect.Width != 0 || curvesRect.Height != 0)
                {
                    if (MathUtils.Contains(new Rect(left - handleSize / 2, top - handleSize / 2, handleSize, handleSize),
                        x, y) == true)
                    {
                        captureRectPoint = CapturedRectPoint.LeftTop;
                    }
                    else
                        if (MathUtils.Contains(new Rect(left - handleSize / 2, bottom - handleSize / 2, handleSize,
                            handleSize), x, y) == true)
                        {
                            captureRectPoint = CapturedRectPoint.LeftBottom;
                        }
                        else
                            if (MathUtils.Contains(new Rect(right - handleSize / 2, top - handleSize / 2,
                                handleSize, handleSize), x, y) == true)
                            {
                                captureRectPoint = CapturedRectPoint.RightTop;
                            }
                            else
                                if (MathUtils.Contains(new Rect(right - handleSize / 2,
                                    bottom - handleSize / 2, handleSize, handleSize), x, y) == true)
                                {
                                    captureRectPoint = CapturedRectPoint.RightBottom;
                                }
                }

                // No handle was hit, so the press either selects a segment or begins a rubber-band
                // rectangle.
                if (captureRectPoint == CapturedRectPoint.None)
                {
                    Cursor = Avalonia.Input.Cursor.Default;
                    if (curCapturedSegment != GridCell.Invalid())
                    {
                        Segment capturedSeg = workspace.SegByAddress(curCapturedSegment);
                        // Without Ctrl, clicking an already selected segment keeps the whole
                        // selection: the other segments are added here and the clicked one is
                        // added back just below. Clicking an unselected segment leaves the list
                        // empty, so only that segment ends up selected.
                        if (isCtrlPressed == false && selectedSegments.Contains(capturedSeg) == true)
                        {
                            foreach (Segment item in selectedSegments)
                            {
                                if (!ReferenceEquals(capturedSeg, item))
                                    newCapturedSegments.Add(workspace.GetSegAddress(item));
                            }
                        }

                        // Toggle step. With Ctrl, a segment that was already selected is removed;
                        // otherwise it is added.
                        if (newCapturedSegments.Contains(curCapturedSegment) == true)
                        {
                            newCapturedSegments.Remove(curCapturedSegment);
                        }
                        else
                        {
                            newCapturedSegments.Add(curCapturedSegment);
                        }

                        // A selection command is sent only when the resulting set differs from the
                        // current selection. Pressing on an already selected segment without Ctrl
                        // therefore sends no command.
                        if (editorContext.IsSelectedOnly(newCapturedSegments) == false)
                        {
                            // When exactly one segment is chosen and its Row is not among the
                            // selected strips, the composite clears the selection and adds that
                            // strip before selecting the segment. The other branch only replaces
                            // the segment selection.
                            if (newCapturedSegments.Count == 1 && ApplicationController.GetInstance().Context.SelStripIndexes.IndexOf(newCapturedSegments[0].Row) == -1)
                            {
                                var stripOf = ApplicationController.GetInstance().Context.Workspace.StripOf(newCapturedSegments[0].Row);
                                int index = ledStrips.LEDStrips.IndexOf(stripOf);
                                context.ExecuteCommand(new CompositeCommand(
                                    new StripIndexArg(-1),
                                    new SelectSegmentCommand(),
                                    new ClearSelectionCommand(),
                                    new AddStripOperation(index),
                                    new SelectSegmentCommand(newCapturedSegments), true, "Select segments"), false);
                            }
                            else
                            {
                                context.ExecuteCommand(new CompositeCommand(
                                    new StripIndexArg(-1),
                                    new SelectSegmentCommand(newCapturedSegments), true, "Select segments"), false);
                            }
                        }

                        // The segments to drag are copied from the new selection.
                        // UpdateCapturingPoints then takes their positions from
                        // Context.SelSegAddresses, which the command above has just updated.
                        capturedObjectAddresses.Clear();
                        foreach (GridCell address in newCapturedSegments)
                        {
                            capturedObjectAddresses.Add(address);
                        }

                        UpdateCapturingPoints();

                        // A segment press returns here, so origPoints and selectedRect are left
                        // untouched. This path can only lead to a move, never to a rotation.
                        return;
                    }

                    // A press on empty space clears the captured segment and switches ProcessMouse
                    // into rubber-band mode.
                    capturedSegment = GridCell.Invalid();
                    selectingOverRect = true;
                }

                // Reached after a handle press or an empty-space press. The selection's points are
                // snapshotted for Rotate, in the same segment order that Rotate later walks with
                // its running offset.
                foreach (Segment seg in selectedSegments)
                {
                    foreach (BezierPt pt in seg.Points)
                    {
                        origPoints.Add(pt.Clone());
                    }
                }

                // The rubber band starts as a zero-size rectangle at the press point.
                // DrawForeground skips it until both width and height are non-zero.
                selectedRect = new Rect(x, y, 0, 0);
               
                UpdateCapturingPoints();
            }
        }

        /// <summary>
        /// Sends drag events to ProcessMouse, but only after the pointer has left a small dead zone
        /// around the press point, so a click with slight jitter does not move or rotate anything.
        /// </summary>
        public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            float handleSize;
            handleSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
            // Marks that a drag is in progress. MouseUp sets this flag back to true when the
            // gesture ends.
            allowSelectedRect = false;

            if (mouseMove == false)
            {
                if (captureRectPoint == CapturedRectPoint.None && selectingOverRect == true)
                {
                    // The dead zone is handleSize / 1.5 for a rubber band and handleSize / 3 for a
                    // move or rotation. For example, a handleSize of 0.3 gives thresholds of 0.2
                    // and 0.1, tested on each axis separately.
                    handleSize /= 1.5f;
                }
                else
                {
                    handleSize /= 3;
                }
                // Once the threshold is crossed, mouseMove stays true until the gesture is reset,
                // so small movements back toward the start still apply.
                if ((handleSize < Math.Abs(x - startMouse.X)) || (handleSize < Math.Abs(y - startMouse.Y)))
                    mouseMove = true;
                else
                    return;
            }

            ProcessMouse(x, y, isCtrlPressed, isShiftPressed, false);
        }

        /// <summary>
        /// Ends the gesture. A plain click on empty space clears the selection; otherwise the final
        /// position is committed through ProcessMouse. In both cases every gesture field is then
        /// reset.
        /// </summary>
        public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            // This condition is a press on empty space that never passed the drag threshold, which
            // means a click rather than a rubber-band drag.
            if (capturedSegment == GridCell.Invalid() && captureRectPoint == CapturedRectPoint.None && mouseMove == false)
            {
                // Ctrl+click on empty space keeps the current selection. A plain click clears it,
                // but only when some strip is selected.
                if (isCtrlPressed == false && ApplicationController.GetInstance().Context.IsSomeStripSelected == true)
                {
                    context.ExecuteCommand(new CompositeCommand(
                        new StripIndexArg(-1),
                        new SelectSegmentCommand(GridCell.Invalid()),
                        new ClearSelectionCommand(),
                        true, "Unselect segments"), false);
                }

                captureRectPoint = CapturedRectPoint.None;

                capturedSegment = GridCell.Invalid();
                origPoints.Clear();
                capturedObjectAddresses.Clear();
                capturedAngle = 0;
                selectedRect = new Avalonia.Rect(0, 0, 0, 0);
                selectingOverRect = false;
                mouseMove = false;
                return;
            }

                // allowSelectedRect is set back to true, since MouseMove sets it to false while a
                // drag is in progress.
                allowSelectedRect = true;
            float handleSize;
            handleSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

            float left, right, top, bottom;
            Rect curvesRect = GetRectOfCurves(ApplicationController.GetInstance().Context.GetSelectedSegments());
            left = (float)curvesRect.X;
            right = (float)(curvesRect.X + curvesRect.Width);
            top = (float)curvesRect.Y;
            bottom = (float)(curvesRect.Y + curvesRect.Height);
            // Chooses the cursor for the release position using the same corner squares as the
            // other hit tests.
            if (curvesRect.Width != 0 || curvesRect.Height != 0)
            {
                if (MathUtils.Contains(new Rect(left - handleSize / 2, top - handleSize / 2, handleSize,
                    handleSize), x, y) == true)
                {
                    cursor = new Cursor(StandardCursorType.Hand);
                }
                else
                    if (MathUtils.Contains(new Rect(left - handleSize / 2, bottom - handleSize / 2,
                        handleSize, handleSize), x, y) == true)
                    {
                    cursor = new Cursor(StandardCursorType.Hand);
                }
                    else
                        if (MathUtils.Contains(new Rect(right - handleSize / 2, top - handleSize / 2,
                            handleSize, handleSize), x, y) == true)
                        {
                        cursor = new Cursor(StandardCursorType.Hand);
                    }
                        else
                            if (MathUtils.Contains(new Rect(right - handleSize / 2, bottom - handleSize / 2,
                                handleSize, handleSize), x, y) == true)
                            {
                                cursor = new Cursor(StandardCursorType.Hand);
                            }
                            else
                            {
                    Cursor = Avalonia.Input.Cursor.Default;
                }
            }

            // remember is true only for this final call, so the last move, rotation or rectangle
            // is passed to ExecuteCommand as the finished step. Earlier calls during the drag pass
            // false.
            ProcessMouse(x, y, isCtrlPressed, isShiftPressed, true);

            // These resets run after the final ProcessMouse, because that call still needs the
            // captured handle, snapshots and rectangle.
            capturedSegment = GridCell.Invalid();
            captureRectPoint = CapturedRectPoint.None;
            origPoints.Clear();
            capturedObjectAddresses.Clear();
            capturedAngle = 0;
            selectedRect = new Avalonia.Rect(0, 0, 0, 0);
            selectingOverRect = false;
            mouseMove = false;
        }

        /// <summary>
        /// Applies the current gesture at pointer (x, y). A rubber band updates the selection
        /// rectangle, a move applies the Shift axis lock and then Move, and a captured corner goes
        /// to Rotate. The remember flag is passed through to the command that is executed.
        /// </summary>
        private void ProcessMouse(float x, float y, bool isCtrlPressed, bool isShiftPressed, bool remember)
        {
            float handleSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

            if (captureRectPoint == CapturedRectPoint.None)
            {
                if (selectingOverRect == true)
                {
                    // The rectangle stays anchored at the press point while its size follows the
                    // pointer, so the width and height go negative when dragging left or up.
                    selectedRect = new Avalonia.Rect(selectedRect.X, selectedRect.Y, x - selectedRect.X, y - selectedRect.Y);
                    SelectObjectsByRect(selectedRect, isCtrlPressed, remember);

                    context.GetWindow().Redraw();

                    return;
                }

                // There is nothing to move when no segment was captured, for example after a
                // handle press over an empty selection.
                if (capturedObjectAddresses.Count == 0)
                    return;

                if (isShiftPressed == true)
                {
                    float dx = Math.Abs(x - startMouse.X);
                    float dy = Math.Abs(y - startMouse.Y);
                    // Shift locks the move to one axis. Within handleSize of the start on both
                    // axes, the pointer snaps back to the start, which gives no movement.
                    if (dx < handleSize && dy < handleSize)
                    {
                        x = startMouse.X;
                        y = startMouse.Y;
                    }
                    else
                    {
                        // The axis with the smaller offset is pinned to the start, so the drag
                        // follows the dominant axis. When dx equals dy, neither axis is pinned.
                        if (dx < dy) x = startMouse.X;
                        if (dx > dy) y = startMouse.Y;
                    }
                }

                // The key handlers call this method before mouseMove is set, so a Shift toggle
                // before the threshold changes nothing.
                if (mouseMove == true)
                {
                    Move(x, y, remember, isShiftPressed);
                }
            }
            else
            {
                // A captured corner means a rotation. Shift here snaps the angle instead of
                // locking an axis.
                if (mouseMove == true)
                {
                    Rotate(x, y, remember, isShiftPressed);
                }
            }
        }
        
        /// <summary>
        /// While a move is constrained with Shift, draws dashed horizontal and vertical guides
        /// through the original bounds center. They run from -1000 to 1000 world units, behind the
        /// scene content.
        /// </summary>
        public override void DrawBackground(SKCanvas canvas)
        {
            Avalonia.Point middle;
            if (isShiftPressed == true && captureRectPoint == CapturedRectPoint.None && mouseMove == true)
            {
                using SKPaint fillPaint = new SKPaint();
                fillPaint.Style = SKPaintStyle.Stroke;
                fillPaint.IsAntialias = true;
                fillPaint.Color = editorContext.SelectionRectColor;
                fillPaint.PathEffect = SKPathEffect.CreateDash(new float[] { 3, 3 }, 3);

                // Both guides pass through origRect.Center, so they mark the press-time pivot and
                // do not follow the moved selection.
                canvas.DrawLine(
                    (float)editorUC.ProjX(-1000),
                    (float)editorUC.ProjY((middle = origRect.Center).Y),
                    (float)editorUC.ProjX(1000),
                    (float)editorUC.ProjY((middle = origRect.Center).Y),
                    fillPaint);

                canvas.DrawLine(
                    (float)editorUC.ProjX((middle = origRect.Center).X),
                    (float)editorUC.ProjY(-1000),
                    (float)editorUC.ProjX((middle = origRect.Center).X),
                    (float)editorUC.ProjY(1000),
                    fillPaint);

                fillPaint.PathEffect = null;
            }
            base.DrawBackground(canvas);
        }
        
        /// <summary>
        /// Draws the rubber band, the direction markers, the bounding frame of the selection
        /// rotated by capturedAngle, its four corner handles, and segment numbers for small
        /// selections.
        /// </summary>
        public override void DrawForeground(SKCanvas canvas)
        {
            base.DrawForeground(canvas);

            // The rubber band is drawn only when both its width and height are non-zero. Its sides
            // are drawn as four separate lines from Left/Top to Right/Bottom, which Rect
            // normalises even after a reverse drag.
            if (selectedRect.Width != 0)
            {
                if (selectedRect.Height != 0)
                {
                    using SKPaint fillPaint = new SKPaint();
                    fillPaint.Style = SKPaintStyle.Stroke;
                    fillPaint.IsAntialias = true;
                    fillPaint.Color = new SKColor(255, 255, 255);

                    canvas.DrawLine(
                        (float)editorUC.ProjX(selectedRect.Left),
                        (float)editorUC.ProjY(selectedRect.Top),
                        (float)editorUC.ProjX(selectedRect.Right),
                        (float)editorUC.ProjY(selectedRect.Top),
                        fillPaint);

                    canvas.DrawLine(
                        (float)editorUC.ProjX(selectedRect.Right),
                        (float)editorUC.ProjY(selectedRect.Top),
                        (float)editorUC.ProjX(selectedRect.Right),
                        (float)editorUC.ProjY(selectedRect.Bottom),
                        fillPaint);

                    canvas.DrawLine(
                        (float)editorUC.ProjX(selectedRect.Right),
                        (float)editorUC.ProjY(selectedRect.Bottom),
                        (float)editorUC.ProjX(selectedRect.Left),
                        (float)editorUC.ProjY(selectedRect.Bottom),
                        fillPaint);

                    canvas.DrawLine(
                        (float)editorUC.ProjX(selectedRect.Left),
                        (float)editorUC.ProjY(selectedRect.Bottom),
                        (float)editorUC.ProjX(selectedRect.Left),
                        (float)editorUC.ProjY(selectedRect.Top),
                        fillPaint);
                }
            }

            // selected segments
            var selectedSegments = ApplicationController.GetInstance().Context.GetSelectedSegments();
            // Nothing below applies without a selection, so the method returns before computing
            // any bounds.
            if (selectedSegments.Count == 0)
            {
                return;
            }

            // Direction markers and segment numbers are drawn only for up to four selected
            // segments.
            if (selectedSegments.Count <= 4)
            {
                using SKPaint fillPaint = new SKPaint();
                fillPaint.Style = SKPaintStyle.Stroke;
                fillPaint.IsAntialias = true;
                fillPaint.StrokeWidth = editorContext.Width1px * 2;
                fillPaint.FilterQuality = SKFilterQuality.High;
                fillPaint.IsDither = true;
                DrawDirectionsForSelSegments(canvas, fillPaint);
            }


            // During a rotation the frame uses origRect, the press-time bounds, and is turned by
            // capturedAngle below. Otherwise it uses the live bounds with capturedAngle at 0.
            Avalonia.Rect curvesRect = captureRectPoint == CapturedRectPoint.None ? GetRectOfCurves(selectedSegments) : origRect;

            // Degenerate bounds have no frame or handles to draw.
            if (curvesRect.Width == 0 && curvesRect.Height == 0)
                return;

            // A small cross marks the live bounds center during a Shift-constrained move. Its arms
            // are handleSize long in world units.
            if (isShiftPressed == true && captureRectPoint == CapturedRectPoint.None && mouseMove == true)
            {
                float handleSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);

                using SKPaint controlPaint = new SKPaint();
                controlPaint.Style = SKPaintStyle.Stroke;
                controlPaint.IsAntialias = true;
                controlPaint.Color = editorContext.RectControlColor;

                canvas.DrawLine(
                    (float)editorUC.ProjX(curvesRect.Center.X - handleSize / 2),
                    (float)editorUC.ProjY(curvesRect.Center.Y),
                    (float)editorUC.ProjX(curvesRect.Center.X + handleSize / 2),
                    (float)editorUC.ProjY(curvesRect.Center.Y),
                    controlPaint);

                canvas.DrawLine(
                    (float)editorUC.ProjX(curvesRect.Center.X),
                    (float)editorUC.ProjY(curvesRect.Center.Y - handleSize / 2),
                    (float)editorUC.ProjX(curvesRect.Center.X),
                    (float)editorUC.ProjY(curvesRect.Center.Y + handleSize / 2),
                    controlPaint);
            }

            // The four corners are kept in separate left/top pairs so that each one can be rotated
            // in place about the center.
            PointF curCenter = new PointF((float)curvesRect.Center.X, (float)curvesRect.Center.Y);

            double left, top, right, topt, rightr, bottom, leftl, bottoml;
            left = curvesRect.Left;
            top = curvesRect.Top;
            right = curvesRect.Right;
            topt = curvesRect.Top;
            rightr = curvesRect.Right;
            bottom = curvesRect.Bottom;
            leftl = curvesRect.Left;
            bottoml = curvesRect.Bottom;

            {
                using SKPaint strokePaint = new SKPaint();
                strokePaint.Style = SKPaintStyle.Stroke;
                strokePaint.IsAntialias = true;
                strokePaint.Color = editorContext.SelectionRectColor;

                // Each corner is rotated about the center by capturedAngle. The frame and the
                // handle dots therefore follow the rotation drag while the segments are rewritten
                // by Rotate.
                MathUtils.Rotate(ref left, ref top, curCenter.X, curCenter.Y, capturedAngle);
                MathUtils.Rotate(ref right, ref topt, curCenter.X, curCenter.Y, capturedAngle);
                MathUtils.Rotate(ref rightr, ref bottom, curCenter.X, curCenter.Y, capturedAngle);
                MathUtils.Rotate(ref leftl, ref bottoml, curCenter.X, curCenter.Y, capturedAngle);
                canvas.DrawLine((float)editorUC.ProjX(left), (float)editorUC.ProjY(top),
                    (float)editorUC.ProjX(right), (float)editorUC.ProjY(topt), strokePaint);
                canvas.DrawLine((float)editorUC.ProjX(right), (float)editorUC.ProjY(topt),
                    (float)editorUC.ProjX(rightr), (float)editorUC.ProjY(bottom), strokePaint);
                canvas.DrawLine((float)editorUC.ProjX(rightr), (float)editorUC.ProjY(bottom),
                    (float)editorUC.ProjX(leftl), (float)editorUC.ProjY(bottoml), strokePaint);
                canvas.DrawLine((float)editorUC.ProjX(leftl), (float)editorUC.ProjY(bottoml),
                    (float)editorUC.ProjX(left), (float)editorUC.ProjY(top), strokePaint);
                strokePaint.PathEffect = null;
            }

            // The handle dots use a radius in screen pixels, DrawingPointSize * s_pointSizeCoef /
            // 2. Unlike the hit squares, this size is not converted from world units.
            float pointRadius = context.DrawingPointSize * s_pointSizeCoef/2;
            using SKPaint pointPaint = new SKPaint();
            pointPaint.Style = SKPaintStyle.Fill;
            pointPaint.IsAntialias = true;
            pointPaint.Color = editorContext.RectControlColor;
            canvas.DrawCircle((float)editorUC.ProjX(left), (float)editorUC.ProjY(top), pointRadius, pointPaint);
            canvas.DrawCircle((float)editorUC.ProjX(right), (float)editorUC.ProjY(topt), pointRadius, pointPaint);
            canvas.DrawCircle((float)editorUC.ProjX(rightr), (float)editorUC.ProjY(bottom), pointRadius, pointPaint);
            canvas.DrawCircle((float)editorUC.ProjX(leftl), (float)editorUC.ProjY(bottoml), pointRadius, pointPaint);

            // Segment numbers follow the same four-segment limit as the direction markers.
            if (selectedSegments.Count <= 4)
            {
                DrawSegmentNumber(canvas);
            }
        }
        
        /// <summary>
        /// Translates every captured segment so that its points sit at their press-time positions
        /// plus the pointer offset from startMouse. The offset comes from grid-snapped coordinates,
        /// and the result is sent as one SetStripPointsAction.
        /// </summary>
        private void Move(float x, float y, bool remember, bool isShiftPressed)
        {
            int i;
            float handleSize;
            handleSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
            List<SetStripPointsAction.StripPointEntry> commands;
            Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;

            // With Shift, the unsnapped pointer is saved before snapping. The axis with the
            // smaller raw offset then has its unsnapped value restored, so only the dominant axis
            // snaps to the grid and the axis pinned by ProcessMouse stays pinned.
            if (isShiftPressed == true)
            {
                float tx = x - startMouse.X;
                float ty = y - startMouse.Y;
                float cx = x;
                float cy = y;

                ApplicationController.GetInstance().Context.WEGrids.SetNearestPoints(ref x, ref y, handleSize);

                if (Math.Abs(tx) < Math.Abs(ty))
                {
                    x = cx;
                }
                else
                {
                    y = cy;
                }
            }
            else
            {
                // Without Shift, both coordinates are snapped by SetNearestPoints within
                // handleSize.
                ApplicationController.GetInstance().Context.WEGrids.SetNearestPoints(ref x, ref y, handleSize);
            }

            // The offset is measured from the press point. For example, a press at (2, 3) and a
            // snapped pointer at (2.5, 3) give dx = 0.5 and dy = 0.
            float dx = x - startMouse.X;
            float dy = y - startMouse.Y;

            commands = new List<SetStripPointsAction.StripPointEntry>();
            // Only main points are moved: each address is built with both trailing flags false,
            // and each new position is the captured position plus the offset.
            foreach (GridCell address in capturedObjectAddresses)
            {
                Segment strip = workspace.SegByAddress(address);

                for(i = 0; i < strip.Points.Count; i++)
                {
                    PointAddress pointAddress = new PointAddress(
                                address.Row, address.Column, i, false, false);
                    // The lookup requires that UpdateCapturingPoints ran for the current selection
                    // and that each segment's point count has not changed since.
                    PointF curPoint = capturedPoints[pointAddress];
                    commands.Add(new SetStripPointsAction.StripPointEntry(pointAddress,
                        new PointF(curPoint.X + dx, curPoint.Y + dy)));
                }
            }

            context.ExecuteCommand(new SetStripPointsAction(commands), remember);
        }

        /// <summary>
        /// Turns the pointer drag on a corner handle into a rotation angle about origRect.Center,
        /// optionally snaps it with Shift, and applies it to the selection.
        /// </summary>
        private void Rotate(float x, float y, bool remember, bool isShiftPressed)
        {
            float nx, ny, nrx, nry;
            // The dragged corner's new position is its original coordinate plus the pointer offset
            // from the press. nx and ny are used for left and top corners, nrx and nry for right
            // and bottom corners.
            nx = (float)(x - startMouse.X + origRect.Left);
            ny = (float)(y - startMouse.Y + origRect.Top);
            nrx = (float)(x - startMouse.X + origRect.Right);
            nry = (float)(y - startMouse.Y + origRect.Bottom);
            Avalonia.Point mid = origRect.Center;
            var capturedSegments = ApplicationController.GetInstance().Context.GetSelectedSegments();

            // The angle is taken between the center-to-original-corner vector and the
            // center-to-moved-corner vector for whichever corner was grabbed. A None corner
            // returns without changing anything.
            if (captureRectPoint == CapturedRectPoint.LeftTop)
            {
                capturedAngle = MathUtils.GetAngleAbsolute(nx - (float)mid.X, ny - (float)mid.Y,
                    (float)origRect.Left - (float)mid.X, (float)origRect.Top - (float)mid.Y);
            }
            else
                if (captureRectPoint == CapturedRectPoint.LeftBottom)
                {
                    capturedAngle = MathUtils.GetAngleAbsolute(nx - (float)mid.X, nry - (float)mid.Y,
                        (float)origRect.Left - (float)mid.X, (float)origRect.Bottom - (float)mid.Y);
                }
                else
                    if (captureRectPoint == CapturedRectPoint.RightTop)
                    {
                        capturedAngle = MathUtils.GetAngleAbsolute(nrx - (float)mid.X, ny - (float)mid.Y,
                            (float)origRect.Right - (float)mid.X, (float)origRect.Top - (float)mid.Y);
                    }
                    else
                        if (captureRectPoint == CapturedRectPoint.RightBottom)
                        {
                            capturedAngle = MathUtils.GetAngleAbsolute(nrx - (float)mid.X, nry - (float)mid.Y,
                                (float)origRect.Right - (float)mid.X, (float)origRect.Bottom - (float)mid.Y);
                        }
                        else
                            return;


            // Shift snaps the angle to multiples of 22.5 degrees. For example, 0.5 rad is about
            // 28.65 degrees, 28.65 / 22.5 rounds to 1, and the result is 22.5 degrees, about
            // 0.3927 rad.
            if (isShiftPressed == true)
            {
                capturedAngle = (MathF.Round(((capturedAngle / MathF.PI * 180) / 22.5f), 0) * 22.5f) / 180 * MathF.PI;
            }


            // The angle is always applied to the press-time snapshot, so each event sets an
            // absolute rotation instead of adding to the previous one.
            Rotate(capturedAngle, remember);
        }

        /// <summary>
        /// Rotates the press-time copies of all selected points about origRect.Center by angle
        /// radians and writes the results back with a single SetPointsCommand.
        /// </summary>
        private void Rotate(float angle, bool remember)
        {
            // An empty selection returns at once. The indexing into origPoints below also depends
            // on the snapshot matching the selection.
            if (ApplicationController.GetInstance().Context.SelSegAddresses.Count == 0)
            {
                return;
            }

            var workspace = ApplicationController.GetInstance().Context.Workspace;

            // sin(angle) and cos(angle)
            float sang = MathF.Sin(angle);
            // The sine and cosine are computed once and reused for every point and handle.
            float cang = MathF.Cos(angle);

            var addresses = new List<PointAddress>();

            var points = new List<BezierPt>();
            BezierPt prevPt, pt;
            int i;
            int curIndex = 0;

            // The pivot is the center of the press-time bounds, not the live bounds, so the
            // rotation center stays fixed during the whole drag.
            Avalonia.Point mid = origRect.Center;

            // curIndex is the offset of each segment's first point in the concatenated origPoints
            // list. For example, segments with 3 and 4 points start at offsets 0 and 3.
            foreach (GridCell address in ApplicationController.GetInstance().Context.SelSegAddresses)
            {
                int ind = curIndex;
                var strip = workspace.SegByAddress(address);
                var strpoints = strip.Points;
                for (i = 0; i < strpoints.Count; i++)
                {
                    // pt is the unrotated press-time copy, used as the source of every coordinate.
                    // prevPt is read from the live points and only decides whether the incoming
                    // handle is a curve handle.
                    pt = origPoints[ind + i];
                    prevPt = 0 < i ? strpoints[i - 1] : null;
                    BezierPt curPt = strpoints[i].Clone();

                    // Standard rotation about mid: x' = mx + cos*(x - mx) - sin*(y - my) and y' =
                    // my + sin*(x - mx) + cos*(y - my). For example, with mid at (0, 0) and an
                    // angle of 90 degrees, the point (1, 0) becomes (0, 1).
                    curPt.Main = new PointF(
                        (float)(mid.X + (cang * (pt.Main.X - mid.X) - sang * (pt.Main.Y - mid.Y))),
                        (float)(mid.Y + (sang * (pt.Main.X - mid.X) + cang * (pt.Main.Y - mid.Y)))
                           );

                    // The Left handle is rotated only when the previous point is a curve.
                    // Otherwise curPt keeps the Left value cloned from the live point.
                    if ((prevPt != null) && (prevPt.IsCurve == true))
                    {
                        PointF rightPoint = new PointF(
                              (float)(mid.X + (cang * (pt.Left.X - mid.X) - sang * (pt.Left.Y - mid.Y))),
                              (float)(mid.Y + (sang * (pt.Left.X - mid.X) + cang * (pt.Left.Y - mid.Y))));
                        curPt.Left = new PointF(rightPoint.X, rightPoint.Y);
                    }

                    // The Right handle is rotated only when this point itself is a curve.
                    if (curPt.IsCurve == true)
                    {
                        PointF leftPoint = new PointF(
                       (float)(mid.X + (cang * (pt.Right.X - mid.X) - sang * (pt.Right.Y - mid.Y))),
                       (float)(mid.Y + (sang * (pt.Right.X - mid.X) + cang * (pt.Right.Y - mid.Y))));
                        curPt.Right = new PointF(leftPoint.X, leftPoint.Y);
                    }

                    points.Add(curPt);
                    addresses.Add(new PointAddress(address.Row, address.Column, i, false, false));
                }
                // Moves the offset past this segment's points so that the next segment reads its
                // own slice of origPoints.
                curIndex += strpoints.Count;
            }

            // All rotated points of all selected segments go into one command. The remember flag
            // decides whether ExecuteCommand receives it as an intermediate or a final step.
            context.ExecuteCommand(new SetPointsCommand(addresses, points, "Rotate object"), remember);
        }

        /// <summary>
        /// Takes a fresh snapshot of main-point positions for the current selection, keyed by the
        /// same point addresses that Move builds, so that Move can offset them from a fixed origin.
        /// </summary>
        private void UpdateCapturingPoints()
        {
            // The old snapshot is discarded first, because Dictionary.Add would throw on an
            // address that is already present.
            capturedPoints.Clear();

            Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;

            Avalonia.Collections.IAvaloniaReadOnlyList<GridCell> addresses =
                ApplicationController.GetInstance().Context.SelSegAddresses;

            // With no selection the snapshot stays empty, and Move then finds no captured points
            // for any segment.
            if (addresses.Count == 0)
            {
                return;
            }

            int i;

            foreach (GridCell address in addresses)
            {
                Segment seg = workspace.SegByAddress(address);

                for (i = 0; i < seg.Points.Count; i++)
                {
                    var ptAddress = new PointAddress(
                        address.Row, address.Column, i, false, false);
                    BezierPt pt = workspace.PointByAddress(ptAddress);
                    // The BezierPt is cast to PointF, so only its main position is stored. Handles
                    // are not captured here and are not moved by Move.
                    capturedPoints.Add(ptAddress, (PointF)pt);
                }
            }
        }
    }
}
