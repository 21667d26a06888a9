/*
 * Provides a strip-editor tool that selects segments by click or by dragging a rectangle, moves
 * them by dragging or with the arrow keys, and resizes them with eight handles on the bounding box
 * of the selection. MouseDown picks the mode. A handle hit sets captureRectPoint and clones the
 * original points and box. A segment hit updates the selection and snapshots its point positions.
 * A press on empty space starts a rubber band. MouseMove waits until the pointer passes a small
 * threshold, then sends every event through ProcessMouse, which calls Move, Scale or
 * SelectObjectsByRect with remember false; MouseUp repeats that step with remember true and resets
 * all drag state. Shift locks a move to one axis and keeps the aspect ratio on corner handles, and
 * the draw overrides show the band, the box, its handles and the guide lines.
 */
using System.Collections.Generic;
using LSS.GUI;
using SkiaSharp;
using System;
using FenbeRa.Mathematics;
using LSS.GUI.Mapping;
using Avalonia.Input;
using Avalonia;
using Avalonia.Controls;
using FenbeRa.Bezier;
using DynamicData;

namespace LSS.GUI.StripEditor {
    /// <summary>
    /// Keeps one gesture's state in fields: MouseDown fills the snapshot fields, MouseMove and
    /// MouseUp read them through ProcessMouse, and MouseUp, Unactivate or OnDeinit reset them, so
    /// the snapshots hold from one press until its release.
    /// </summary>
    public class SETScale : SETool {
        /// <summary>
        /// The bounding-box handle MouseDown grabbed; None means the gesture moves segments or
        /// draws a rubber band, and Scale returns at once while it is None.
        /// </summary>
        CapturedRectPoint captureRectPoint = CapturedRectPoint.None;
        /// <summary>
        /// Stays false until the pointer leaves startMouse by the MouseMove threshold; ProcessMouse
        /// only moves or scales once it is true, and a release on empty space with it still false
        /// counts as a plain click.
        /// </summary>
        bool mouseMove = false;
        /// <summary>
        /// Segment under the pointer at MouseDown, or GridCell.Invalid() when the press hit none;
        /// MouseUp uses Invalid together with no handle and no drag to detect a click on empty
        /// space.
        /// </summary>
        GridCell capturedSegment = GridCell.Invalid();
        /// <summary>
        /// Addresses of the segments Move shifts; rebuilt by MouseDown on a segment click and by
        /// arrow keys, cleared on MouseUp.
        /// </summary>
        List<GridCell> capturedObjectAddresses = new List<GridCell>();
        /// <summary>
        /// Position of every selected point when UpdateCapturingPoints last ran, keyed by
        /// PointAddress. Move adds the current offset to these stored positions, so repeated calls
        /// during one drag replace the earlier offset instead of adding up.
        /// </summary>
        SortedDictionary<PointAddress, System.Drawing.PointF> capturedPoints = new SortedDictionary<PointAddress, System.Drawing.PointF>();
        /// <summary>
        /// Pointer position at MouseDown, the origin for offsets in Move and Scale and for the
        /// threshold in MouseMove; arrow keys set it to (0,0) so the step itself becomes the
        /// offset.
        /// </summary>
        System.Drawing.PointF startMouse = new System.Drawing.PointF(0, 0);
        /// <summary>
        /// Bounding box of the selection at MouseDown; Scale maps points from this box to the new
        /// one, and DrawBackground centres its guide lines on it.
        /// </summary>
        Avalonia.Rect origRect = new Avalonia.Rect(0.0d, 0.0d, 0.0d, 0.0d);
        /// <summary>
        /// Clones of every selected point taken at MouseDown, segment by segment; Scale(Rect) reads
        /// them back by running index, so their count and order must match the points it walks.
        /// </summary>
        List<BezierPt> origPoints = new List<BezierPt>();

        /// <summary>
        /// Rubber-band rectangle in editor coordinates; its origin stays at the press point and its
        /// width and height follow the pointer, so they become negative when dragging up or left.
        /// </summary>
        Avalonia.Rect selectedRect = new Avalonia.Rect(0.0d, 0.0d, 0.0d, 0.0d);

        Cursor cursor = Cursor.Default;

        /// <summary>
        /// Set when MouseDown hit neither a handle nor a segment; ProcessMouse then stretches the
        /// band instead of moving anything.
        /// </summary>
        bool selectingOverRect = false;
        /// <summary>
        /// Last Shift state seen by the key handlers, read by the draw methods for the axis guides;
        /// comparing against it lets the handlers rerun ProcessMouse only when Shift actually
        /// changes.
        /// </summary>
        bool isShiftPressed = false;

        public SETScale() {
            OnInit();
        }

        /// <summary>
        /// Returns the tool to idle after base initialisation: no handle, no captured segment, no
        /// band, no pending move, default cursor.
        /// </summary>
        public override void OnInit() {
            base.OnInit();
            Cursor = Cursor.Default;
            captureRectPoint = CapturedRectPoint.None;

            capturedSegment = GridCell.Invalid();

            selectedRect = new Avalonia.Rect(0.0d, 0.0d, 0.0d, 0.0d);

            selectingOverRect = false;

            startMouse = new System.Drawing.PointF(0, 0);
            mouseMove = false;

            isShiftPressed = false;
            origRect = new Avalonia.Rect(0.0d, 0.0d, 0.0d, 0.0d);
        }

        /// <summary>
        /// Resets the same state as OnInit, also empties capturedObjectAddresses, and calls the
        /// base class last.
        /// </summary>
        public override void OnDeinit() {
            Cursor = Cursor.Default;
            captureRectPoint = CapturedRectPoint.None;

            capturedSegment = GridCell.Invalid();

            capturedObjectAddresses.Clear();
            startMouse = new System.Drawing.PointF(0, 0);
            mouseMove = false;

            isShiftPressed = false;
            origRect = new Avalonia.Rect(0.0d, 0.0d, 0.0d, 0.0d);

            selectedRect = new Avalonia.Rect(0.0d, 0.0d, 0.0d, 0.0d);
            selectingOverRect = false;

            base.OnDeinit();
        }

        /// <summary>
        /// Drops any gesture in progress on deactivation; unlike OnDeinit it leaves the cursor and
        /// the captured address list untouched.
        /// </summary>
        public override void Unactivate() {
            captureRectPoint = CapturedRectPoint.None;

            capturedSegment = GridCell.Invalid();

            startMouse = new System.Drawing.PointF(0, 0);
            mouseMove = false;

            isShiftPressed = false;
            origRect = new Avalonia.Rect(0.0d, 0.0d, 0.0d, 0.0d);

            selectedRect = new Avalonia.Rect(0.0d, 0.0d, 0.0d, 0.0d);
            selectingOverRect = false;

            mouseMove = false;
        }

        /// <summary>
        /// Handles shortcuts and arrow-key nudging. Delete, Ctrl+C and Ctrl+V return at once; an
        /// arrow key tries to move the selection one step and also returns before the redraw and
        /// the base handler; any other key refreshes the Shift state, redraws and passes on to the
        /// base class.
        /// </summary>
        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed) {
            Key key = keyEvent.Key;

            if (key == Key.Delete) {
                editorContext.RemoveSelectedSegments();
                return;
            }

            // Ctrl with any other key falls through, so Ctrl with an arrow nudges by the Ctrl step
            // below.
            if (isCtrlPressed) {
                if (key == Key.C) {
                    editorContext.CopySelected();
                    return;
                }

                if (key == Key.V) {
                    editorContext.StartPasting();
                    return;
                }
            }

            float dx = 0;
            float dy = 0;
            // Step size in editor units: by default the value editorUC.InvProjSize gives for 1;
            // Shift alone gives 0.01, and Ctrl gives 0.05 whatever Shift is, because its test
            // comes last.
            float a = (float) editorUC.InvProjSize(1d);

            if (!isCtrlPressed && isShiftPressed) {
                a = 0.01f;
            }

            if (isCtrlPressed) {
                a = 0.05f;
            }

            // Left and Right set only dx and Up and Down only dy, negative for Left and Up, so
            // each key press moves along one axis.
            switch (key) {
                case Key.Left:
                    dx = -a;
                    break;
                case Key.Right:
                    dx = a;
                    break;
            }

            switch (key) {
                case Key.Up:
                    dy = -a;
                    break;
                case Key.Down:
                    dy = a;
                    break;
            }

            if (dx != 0 || dy != 0) {
                // Move subtracts startMouse from the coordinates it gets, so zeroing it makes dx
                // and dy the offset. Example: Ctrl+Right gives dx = 0.05, and each captured point
                // is set to its stored position plus 0.05 in x, before any change made by
                // WEGrids.ReorderPoints inside Move.
                startMouse = new System.Drawing.PointF(0, 0);

                Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;
                // Rebuilt from the current selection so the nudge applies to what is selected now,
                // not to the last dragged set.
                capturedObjectAddresses.Clear();
                List<Segment> selectedObjects = ApplicationController.GetInstance().Context.GetSelectedSegments();
                foreach (Segment selectedObject in selectedObjects) {
                  capturedObjectAddresses.Add(workspace.GetAddressByPatternContainer(selectedObject));
                }
                if (capturedObjectAddresses.Count != 0) {
                  // MovePossible refuses a step that would push the selection's bounds past its
                  // limit; an accepted step goes through Move with remember true, as a finished
                  // edit rather than a preview.
                  if (MovePossible(selectedObjects, dx, dy)) {
                    Move(dx, dy, true, isShiftPressed);
                  }
                }
                return;
            }

            // Shift changed without an arrow: rerun the current drag step as a preview so the axis
            // or aspect lock switches at once instead of on the next mouse move.
            if (this.isShiftPressed != isShiftPressed) {
                this.isShiftPressed = isShiftPressed;

                ProcessMouse(mouseX, mouseY, isCtrlPressed, isShiftPressed, false);
            }

            editorUC.Redraw();

            base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }

        /// <summary>
        /// Keeps isShiftPressed current on key release and reruns the drag preview on a Shift
        /// change, as KeyDown does.
        /// </summary>
        public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed) {
            if (this.isShiftPressed != isShiftPressed) {
                this.isShiftPressed = isShiftPressed;

                ProcessMouse(mouseX, mouseY, isCtrlPressed, isShiftPressed, false);
            }

            editorUC.Redraw();

            base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }

        /// <summary>
        /// Picks the hover cursor from the handle under the pointer. Each handle is a square of
        /// side capturingRadius centred on a corner or an edge midpoint of the selection's bounds;
        /// corners are tested first, so a corner wins where squares overlap. Returns false only
        /// when the bounds have neither width nor height.
        /// </summary>
        public override bool MousePreviewMove(float x, float y, bool isCtrlPressed, bool isShiftPressed) {
            float capturingRadius;
            float minX, minY, maxX, maxY, midX, midY;
            Avalonia.Rect rr;

            rr = SETool.GetRectOfCurves(ApplicationController.GetInstance().Context.GetSelectedSegments());
            minX = (float) rr.X;
            maxX = (float) (rr.X + rr.Width);
            minY = (float) rr.Y;
            maxY = (float) (rr.Y + rr.Height);

            midX = (minX + maxX) / 2;
            midY = (minY + maxY) / 2;

            // Hit tolerance in editor units from the mouse sensitivity setting. Example: bounds
            // from x 0 to 2 and capturingRadius 0.2 make the left-top square cover x and y from
            // -0.1 to 0.1.
            capturingRadius = (float) editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);
            if (rr.Width != 0 && rr.Height != 0) {
                if (MathUtils.Contains(new Avalonia.Rect(minX - capturingRadius / 2, minY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.TopLeftCorner);
                    return true;
                } else if (MathUtils.Contains(new Avalonia.Rect(minX - capturingRadius / 2, maxY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.BottomLeftCorner);
                    return true;
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - capturingRadius / 2, minY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.TopRightCorner);
                    return true;
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - capturingRadius / 2, maxY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.TopLeftCorner);
                    return true;
                } else if (MathUtils.Contains(new Avalonia.Rect(midX - capturingRadius / 2, minY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                    return true;
                } else if (MathUtils.Contains(new Avalonia.Rect(midX - capturingRadius / 2, maxY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                    return true;
                } else if (MathUtils.Contains(new Avalonia.Rect(minX - capturingRadius / 2, midY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.SizeWestEast);
                    return true;
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - capturingRadius / 2, midY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.SizeWestEast);
                    return true;
                } else {
                    Cursor = Cursor.Default;
                    return true;
                }
            } else if (rr.Width != 0) {
                if (MathUtils.Contains(new Avalonia.Rect(minX - capturingRadius / 2, midY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.SizeWestEast);
                    return true;
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - capturingRadius / 2, midY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.SizeWestEast);
                    return true;
                } else {
                    Cursor = Cursor.Default;
                    return true;
                }
            } else if (rr.Height != 0) {
                if (MathUtils.Contains(new Avalonia.Rect(midX - capturingRadius / 2, minY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                    return true;
                } else if (MathUtils.Contains(new Avalonia.Rect(midX - capturingRadius / 2, maxY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    Cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                    return true;
                } else {
                    Cursor = Cursor.Default;
                    return true;
                }
            } else {
                Cursor = Cursor.Default;
                return false;
            }
        }

        /// <summary>
        /// Decides what a press starts. A handle hit sets captureRectPoint for scaling; otherwise a
        /// segment hit updates the selection, snapshots its points and returns ready to move;
        /// otherwise the press starts a rubber band. Handle and band presses also clone the
        /// selected points into origPoints, with origRect as the box they came from.
        /// </summary>
        public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed) {
            GridCell capturedSegment;

            float captureRadius, minX, minY, maxX, maxY;

            List<GridCell> selectedSegmentAddresses = new List<GridCell>();

            IReadOnlyList<GridCell> selectedSegmentAddressesInView = ApplicationController.GetInstance().Context.SelSegAddresses;

            // With Ctrl the new selection starts as the current one, so the clicked segment is
            // toggled; without Ctrl it starts empty.
            if (isCtrlPressed) {
                foreach (GridCell item in selectedSegmentAddressesInView) {
                    selectedSegmentAddresses.Add(item);
                }
            }

            List<Segment> selectedObjects = ApplicationController.GetInstance().Context.GetSelectedSegments();

            Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;
            StripCollection weStrips = ApplicationController.GetInstance().Context.WEStrips;

            // The local capturedSegment shadows the field until it is copied into it before the
            // handle test.
            capturedSegment = GetObjectByMouse(x, y, -1);

            Avalonia.Rect rr = SETool.GetRectOfCurves(selectedObjects);
            captureRadius = (float) editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);

            minX = (float) rr.X;
            maxX = (float) (rr.X + rr.Width);
            minY = (float) rr.Y;
            maxY = (float) (rr.Y + rr.Height);

            // startMouse and origRect are recorded for every press, and mouseMove is cleared so
            // MouseMove measures the threshold afresh.
            startMouse = new System.Drawing.PointF(x, y);
            mouseMove = false;

            origRect = rr;
            captureRectPoint = CapturedRectPoint.None;
            this.capturedSegment = capturedSegment;

            // Handle test order here is the left column top to bottom, then the top and bottom
            // midpoints, then the right column, so overlapping squares on a small box resolve in
            // that order.
            if (minX != maxX && minY != maxY) {
                if (MathUtils.Contains(new Avalonia.Rect(minX - captureRadius / 2, minY - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.LeftTop;
                } else if (MathUtils.Contains(new Avalonia.Rect(minX - captureRadius / 2, (minY + maxY) / 2 - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.Left;
                } else if (MathUtils.Contains(new Avalonia.Rect(minX - captureRadius / 2, maxY - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.LeftBottom;
                } else if (MathUtils.Contains(new Avalonia.Rect((minX + maxX) / 2 - captureRadius / 2, minY - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.Top;
                } else if (MathUtils.Contains(new Avalonia.Rect((minX + maxX) / 2 - captureRadius / 2, maxY - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.Bottom;
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - captureRadius / 2, minY - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.RightTop;
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - captureRadius / 2, (minY + maxY) / 2 - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.Right;
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - captureRadius / 2, maxY - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.RightBottom;
                }
            } else if (minX != maxX) {
                if (MathUtils.Contains(new Avalonia.Rect(minX - captureRadius / 2, (minY + maxY) / 2 - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.Left;
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - captureRadius / 2, (minY + maxY) / 2 - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.Right;
                }
            } else if (minY != maxY) {
                if (MathUtils.Contains(new Avalonia.Rect((minX + maxX) / 2 - captureRadius / 2, minY - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.Top;
                } else if (MathUtils.Contains(new Avalonia.Rect((minX + maxX) / 2 - captureRadius / 2, maxY - captureRadius / 2, captureRadius, captureRadius), x, y)) {
                    captureRectPoint = CapturedRectPoint.Bottom;
                }
            }

            if (captureRectPoint == CapturedRectPoint.None) {
                if (capturedSegment != GridCell.Invalid()) {
                    Segment segment = workspace.GetPatternContainer(capturedSegment);

                    // Clicking an already selected segment without Ctrl keeps the others selected
                    // so the whole group can be dragged, and the toggle below adds the clicked one
                    // back. Without Ctrl on an unselected segment the list holds only that
                    // segment, which replaces the selection.
                    if (!isCtrlPressed && selectedObjects.Contains(segment)) {
                        foreach (Segment selectedObject in selectedObjects) {
                            if (segment != selectedObject) {
                                selectedSegmentAddresses.Add(workspace.GetAddressByPatternContainer(selectedObject));
                            }
                        }
                    }

                    // With Ctrl this toggles: a selected segment is removed, an unselected one
                    // added.
                    if (selectedSegmentAddresses.Contains(capturedSegment)) {
                        selectedSegmentAddresses.Remove(capturedSegment);
                    } else {
                        selectedSegmentAddresses.Add(capturedSegment);
                    }

                    // No command is issued when the selection already equals the new list.
                    if (!editorContext.IsSelectedOnly(selectedSegmentAddresses)) {
                        // Selecting a single segment whose strip row is not among the selected
                        // strips clears the selection and adds that strip before selecting the
                        // segment, in one composite command; other changes are a plain segment
                        // selection. Both pass false for the flag Move and Scale receive as
                        // remember.
                        if (selectedSegmentAddresses.Count == 1 && ApplicationController.GetInstance().Context.SelStripIndexes.IndexOf(selectedSegmentAddresses[0].Row) == -1) {
                            LedStrip strip = ApplicationController.GetInstance().Context.Workspace.GetStrip(selectedSegmentAddresses[0].Row);
                            int stripIndex = weStrips.LEDStrips.IndexOf(strip);
                            context.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(), new ClearSelectionCommand(), new AddStripOperation(stripIndex), new SelectSegmentCommand(selectedSegmentAddresses), true, "Select segments"), false);
                        } else {
                            context.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(selectedSegmentAddresses), true, "Select segments"), false);
                        }
                    }

                    // The segments to move become exactly the new list; UpdateCapturingPoints then
                    // snapshots from the context's selection after the command above was issued,
                    // and the return skips the band setup and origPoints.
                    capturedObjectAddresses.Clear();

                    foreach (GridCell selectedId in selectedSegmentAddresses) {
                        capturedObjectAddresses.Add(selectedId);
                    }

                    UpdateCapturingPoints();
                    return;
                } else {
                    // Empty space: forget the hit and start a rubber band.
                    this.capturedSegment = GridCell.Invalid();
                    selectingOverRect = true;
                }
            }

            // Clone the points of the selection as it was before this press, so Scale always maps
            // from unmodified originals.
            foreach (Segment selectedObject in selectedObjects) {
                foreach (BezierPt item in selectedObject.Points) {
                    origPoints.Add(item.Clone());
                }
            }

            // The band starts as a zero-size rectangle at the press point; DrawForeground skips it
            // until it has both width and height.
            selectedRect = new Avalonia.Rect(x, y, 0.0d, 0.0d);

            UpdateCapturingPoints();
        }

        /// <summary>
        /// Ignores small jitter after a press, then forwards every event to ProcessMouse as a
        /// preview step with remember false.
        /// </summary>
        public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed) {
            float a = (float) editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);

            // The threshold is the hit tolerance divided by 1.5 for a rubber band and by 3 for a
            // handle or segment drag. Example: with a = 0.3, a band starts once x or y differs
            // from startMouse by more than 0.2, a move or scale after 0.1.
            if (!mouseMove) {
                if (captureRectPoint == CapturedRectPoint.None && selectingOverRect) {
                    a /= 1.5f;
                } else {
                    a /= 3;
                }

                if ((a < Math.Abs(x - startMouse.X)) || (a < Math.Abs(y - startMouse.Y))) {
                    mouseMove = true;
                } else {
                    return;
                }
            }

            ProcessMouse(x, y, isCtrlPressed, isShiftPressed, false);
        }

        /// <summary>
        /// Ends the gesture. A click on empty space with no drag clears the selection unless Ctrl
        /// is held; any other gesture runs ProcessMouse once more with remember true to commit the
        /// band selection, move or scale, and then all drag state is reset.
        /// </summary>
        public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed) {
            if (capturedSegment == GridCell.Invalid() && captureRectPoint == CapturedRectPoint.None && !mouseMove) { // clicking inside an empty space
                // When no strip is selected the click issues no command.
                if (!isCtrlPressed && ApplicationController.GetInstance().Context.IsSomeStripSelected) {
                    context.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()), new ClearSelectionCommand(), true, "Unselect segments"), false);
                }

                capturedSegment = GridCell.Invalid();

                captureRectPoint = CapturedRectPoint.None;

                origPoints.Clear();

                capturedObjectAddresses.Clear();

                selectedRect = new Avalonia.Rect(0.0d, 0.0d, 0.0d, 0.0d);
                selectingOverRect = false;
                mouseMove = false;

                return;
            }

            float capturingRadius;
            float minX, minY, maxX, maxY, midX, midY;
            Avalonia.Rect r;

            // Works out the release-point cursor with the same handle squares as MousePreviewMove,
            // storing it in the cursor field.
            r = SETool.GetRectOfCurves(ApplicationController.GetInstance().Context.GetSelectedSegments());
            minX = (float) r.X;
            maxX = (float) (r.X + r.Width);
            minY = (float) r.Y;
            maxY = (float) (r.Y + r.Height);

            midX = (minX + maxX) / 2;
            midY = (minY + maxY) / 2;

            capturingRadius = (float) editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);
            if (r.Width != 0 && r.Height != 0) {
                if (MathUtils.Contains(new Avalonia.Rect(minX - capturingRadius / 2, minY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.TopLeftCorner);
                } else if (MathUtils.Contains(new Avalonia.Rect(minX - capturingRadius / 2, maxY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.TopLeftCorner);
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - capturingRadius / 2, minY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.TopLeftCorner);
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - capturingRadius / 2, maxY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.TopLeftCorner);
                } else if (MathUtils.Contains(new Avalonia.Rect(midX - capturingRadius / 2, minY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                } else if (MathUtils.Contains(new Avalonia.Rect(midX - capturingRadius / 2, maxY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                } else if (MathUtils.Contains(new Avalonia.Rect(minX - capturingRadius / 2, midY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.SizeWestEast);
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - capturingRadius / 2, midY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.SizeWestEast);
                } else {
                    cursor = Cursor.Default;
                }
            } else if (r.Width != 0) {
                if (MathUtils.Contains(new Avalonia.Rect(minX - capturingRadius / 2, midY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.SizeWestEast);
                } else if (MathUtils.Contains(new Avalonia.Rect(maxX - capturingRadius / 2, midY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.SizeWestEast);
                } else {
                    cursor = Cursor.Default;
                }
            } else if (r.Height != 0) {
                if (MathUtils.Contains(new Avalonia.Rect(midX - capturingRadius / 2, minY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                } else if (MathUtils.Contains(new Avalonia.Rect(midX - capturingRadius / 2, maxY - capturingRadius / 2, capturingRadius, capturingRadius), x, y)) {
                    cursor = new Cursor(StandardCursorType.SizeNorthSouth);
                } else {
                    cursor = Cursor.Default;
                }
            }

            // Commit step: the same computation as the last preview, now with remember true.
            ProcessMouse(x, y, isCtrlPressed, isShiftPressed, true);

            // Back to idle for the next press; origPoints is emptied here because MouseDown
            // appends to it.
            capturedSegment = GridCell.Invalid();
            captureRectPoint = CapturedRectPoint.None;

            origPoints.Clear();
            capturedObjectAddresses.Clear();

            selectedRect = new Avalonia.Rect(0.0d, 0.0d, 0.0d, 0.0d);
            selectingOverRect = false;

            mouseMove = false;
        }

        /// <summary>
        /// Runs one drag step for the current mode: rubber band, move or scale. remember is false
        /// from MouseMove and Shift changes and true from MouseUp, and it is handed unchanged to
        /// the selection, move or scale call.
        /// </summary>
        private void ProcessMouse(float x, float y, bool isCtrlPressed, bool isShiftPressed, bool remember) {
            float a = (float) editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);

            if (captureRectPoint == CapturedRectPoint.None) {
                if (selectingOverRect) {
                    // The band keeps its origin and stretches to the pointer with signed size; a
                    // press at (1,1) and pointer at (0.5,2) give width -0.5 and height 1.
                    selectedRect = new Avalonia.Rect(selectedRect.X, selectedRect.Y, x - selectedRect.X, y - selectedRect.Y);

                    SelectObjectsByRect(selectedRect, isCtrlPressed, remember);

                    context.GetWindow().Redraw();
                    return;
                }

                // Nothing captured, as with a Shift change while no press is in progress, so there
                // is nothing to move.
                if (capturedObjectAddresses.Count == 0) {
                    return;
                }

                // Shift locks the move to one axis. Within a of the start in both x and y the
                // pointer is pinned to startMouse; otherwise the axis with the smaller offset is
                // pinned. Example: start (0,0), pointer (0.5,0.2), a 0.1: y becomes 0 and the drag
                // is horizontal. Equal offsets pin neither axis.
                if (isShiftPressed) {
                    float dx = Math.Abs(x - startMouse.X);
                    float dy = Math.Abs(y - startMouse.Y);

                    if (dx < a && dy < a) {
                        x = startMouse.X;
                        y = startMouse.Y;
                    } else {
                        if (dx < dy) {
                            x = startMouse.X;
                        }

                        if (dx > dy) {
                            y = startMouse.Y;
                        }
                    }
                }

                // Before the threshold is passed, including a Shift rerun with no drag, nothing
                // moves.
                if (mouseMove) {
                    Move(x, y, remember, isShiftPressed);
                }
            } else if (mouseMove) { // scale area
                Scale(x, y, remember, isShiftPressed);
            }
        }

        /// <summary>
        /// During a Shift-locked move, draws dashed horizontal and vertical lines through the
        /// centre of origRect, showing the two axes the drag can follow.
        /// </summary>
        public override void DrawBackground(SKCanvas canvas) {
            if (isShiftPressed && captureRectPoint == CapturedRectPoint.None && mouseMove) {
                using (SKPaint p = new SKPaint()) {
                    p.Style = SKPaintStyle.Stroke;
                    p.IsAntialias = true;
                    p.Color = editorContext.SelectionRectColor;
                    p.PathEffect = SKPathEffect.CreateDash(new float[] { 3.0f, 3.0f }, 3.0f);

                    // Each line spans editor coordinates -1000 to 1000 along its axis and is
                    // projected into canvas space.
                    canvas.DrawLine((float) editorUC.ProjX(-1000), (float) editorUC.ProjY(origRect.Center.Y), (float) editorUC.ProjX(1000), (float) editorUC.ProjY(origRect.Center.Y), p);
                    canvas.DrawLine((float) editorUC.ProjX(origRect.Center.X), (float) editorUC.ProjY(-1000), (float) editorUC.ProjX(origRect.Center.X), (float) editorUC.ProjY(1000), p);

                    p.PathEffect = null;
                }
            }

            base.DrawBackground(canvas);
        }

        /// <summary>
        /// Draws over the base layer: the rubber band, then, when something is selected, direction
        /// marks and numbers for up to four segments, a centre cross during a Shift-locked move,
        /// the bounding box and its handles.
        /// </summary>
        public override void DrawForeground(SKCanvas canvas) {
            base.DrawForeground(canvas);

            // The band is drawn as four lines between corners taken from Left, Top, Right and
            // Bottom, and only once it has both width and height.
            if (selectedRect.Width != 0 && selectedRect.Height != 0) {
                using (SKPaint sp = new SKPaint()) {
                    sp.Style = SKPaintStyle.Stroke;
                    sp.IsAntialias = true;
                    sp.Color = new SKColor(255, 255, 255);

                    double x1 = selectedRect.Left, y1 = selectedRect.Top, x2 = selectedRect.Right, y2 = selectedRect.Top, x3 = selectedRect.Right, y3 = selectedRect.Bottom, x4 = selectedRect.Left, y4 = selectedRect.Bottom;

                    canvas.DrawLine((float) editorUC.ProjX(x1), (float) editorUC.ProjY(y1), (float) editorUC.ProjX(x2), (float) editorUC.ProjY(y2), sp);
                    canvas.DrawLine((float) editorUC.ProjX(x2), (float) editorUC.ProjY(y2), (float) editorUC.ProjX(x3), (float) editorUC.ProjY(y3), sp);
                    canvas.DrawLine((float) editorUC.ProjX(x3), (float) editorUC.ProjY(y3), (float) editorUC.ProjX(x4), (float) editorUC.ProjY(y4), sp);
                    canvas.DrawLine((float) editorUC.ProjX(x4), (float) editorUC.ProjY(y4), (float) editorUC.ProjX(x1), (float) editorUC.ProjY(y1), sp);
                }
            }

            List<Segment> selectedObjects = ApplicationController.GetInstance().Context.GetSelectedSegments();
            if (selectedObjects.Count == 0) {
                return;
            }

            // Direction marks, like the segment numbers at the end, are drawn only for four or
            // fewer selected segments.
            if (selectedObjects.Count <= 4) {
                using (SKPaint p = new SKPaint()) {
                    p.Style = SKPaintStyle.Stroke;
                    p.IsAntialias = true;
                    p.StrokeWidth = editorContext.Width1px * 2;
                    p.FilterQuality = SKFilterQuality.High;
                    p.IsDither = true;
                    DrawDirectionsForSelSegments(canvas, p);
                }
            }

            Avalonia.Rect rr = SETool.GetRectOfCurves(selectedObjects);

            // No box or handles when the selection's bounds have neither width nor height.
            if (rr.Width == 0 && rr.Height == 0) {
                return;
            }

            double t;
            // During a Shift-locked move a small cross of size t marks the current centre of the
            // bounds.
            if (isShiftPressed && captureRectPoint == CapturedRectPoint.None && mouseMove) {
                t = editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);

                using (SKPaint gp = new SKPaint()) {
                    gp.Style = SKPaintStyle.Stroke;
                    gp.IsAntialias = true;
                    gp.Color = editorContext.RectControlColor;

                    canvas.DrawLine((float) editorUC.ProjX(rr.Center.X - t / 2), (float) editorUC.ProjY(rr.Center.Y), (float) editorUC.ProjX(rr.Center.X + t / 2), (float) editorUC.ProjY(rr.Center.Y), gp);
                    canvas.DrawLine((float) editorUC.ProjX(rr.Center.X), (float) editorUC.ProjY(rr.Center.Y - t / 2), (float) editorUC.ProjX(rr.Center.X), (float) editorUC.ProjY(rr.Center.Y + t / 2), gp);
                }
            }

            using (SKPaint rp = new SKPaint()) {
                rp.Style = SKPaintStyle.Stroke;
                rp.IsAntialias = true;
                rp.Color = editorContext.SelectionRectColor;
                canvas.DrawRect((float) editorUC.ProjX(rr.X), (float) editorUC.ProjY(rr.Y), (float) editorUC.ProjW(rr.Width), (float) editorUC.ProjH(rr.Height), rp);
                rp.PathEffect = null;
            }

            double capturingRadius;
            double minX, minY, maxX, maxY;
            // Drawn handle size comes from DrawingPointSize while hit testing uses MouseSensitive,
            // so drawn and clickable squares can differ in size.
            capturingRadius = editorUC.InvProjW(context.DrawingPointSize * SETool.s_pointSizeCoef);
            minX = rr.X;
            maxX = rr.X + rr.Width;
            minY = rr.Y;
            maxY = rr.Y + rr.Height;

            using (SKPaint sp = new SKPaint()) {
                sp.Style = SKPaintStyle.Fill;
                sp.IsAntialias = true;
                sp.Color = editorContext.RectControlColor;

                // Corner handles appear when the box has width and height, edge midpoints when the
                // box extends along that side's axis. A handle being dragged is drawn even if the
                // box has collapsed on its axis, so it stays under the pointer.
                if ((minX != maxX && minY != maxY) || captureRectPoint == CapturedRectPoint.LeftTop) {
                    canvas.DrawRect((float) editorUC.ProjX(minX - capturingRadius / 2), (float) editorUC.ProjY(minY - capturingRadius / 2), (float) editorUC.ProjW(capturingRadius), (float) editorUC.ProjH(capturingRadius), sp);
                }

                if (minX != maxX || captureRectPoint == CapturedRectPoint.Left) {
                    canvas.DrawRect((float) editorUC.ProjX(minX - capturingRadius / 2), (float) editorUC.ProjY((minY + maxY) / 2 - capturingRadius / 2), (float) editorUC.ProjW(capturingRadius), (float) editorUC.ProjH(capturingRadius), sp);
                }

                if ((minX != maxX && minY != maxY) || captureRectPoint == CapturedRectPoint.LeftBottom) {
                    canvas.DrawRect((float) editorUC.ProjX(minX - capturingRadius / 2), (float) editorUC.ProjY(maxY - capturingRadius / 2), (float) editorUC.ProjW(capturingRadius), (float) editorUC.ProjH(capturingRadius), sp);
                }

                if (minY != maxY || captureRectPoint == CapturedRectPoint.Top) {
                    canvas.DrawRect((float) editorUC.ProjX((minX + maxX) / 2 - capturingRadius / 2), (float) editorUC.ProjY(minY - capturingRadius / 2), (float) editorUC.ProjW(capturingRadius), (float) editorUC.ProjH(capturingRadius), sp);
                }

                if (minY != maxY || captureRectPoint == CapturedRectPoint.Bottom) {
                    canvas.DrawRect((float) editorUC.ProjX((minX + maxX) / 2 - capturingRadius / 2), (float) editorUC.ProjY(maxY - capturingRadius / 2), (float) editorUC.ProjW(capturingRadius), (float) editorUC.ProjH(capturingRadius), sp);
                }

                if ((minX != maxX && minY != maxY) || captureRectPoint == CapturedRectPoint.RightTop) {
                    canvas.DrawRect((float) editorUC.ProjX(maxX - capturingRadius / 2), (float) editorUC.ProjY(minY - capturingRadius / 2), (float) editorUC.ProjW(capturingRadius), (float) editorUC.ProjH(capturingRadius), sp);
                }

                if (minX != maxX || captureRectPoint == CapturedRectPoint.Right) {
                    canvas.DrawRect((float) editorUC.ProjX(maxX - capturingRadius / 2), (float) editorUC.ProjY((minY + maxY) / 2 - capturingRadius / 2), (float) editorUC.ProjW(capturingRadius), (float) editorUC.ProjH(capturingRadius), sp);
                }

                if ((minX != maxX && minY != maxY) || captureRectPoint == CapturedRectPoint.RightBottom) {
                    canvas.DrawRect((float) editorUC.ProjX(maxX - capturingRadius / 2), (float) editorUC.ProjY(maxY - capturingRadius / 2), (float) editorUC.ProjW(capturingRadius), (float) editorUC.ProjH(capturingRadius), sp);
                }
            }

            if (selectedObjects.Count <= 4) {
                DrawSegmentNumber(canvas);
            }
        }

        /// <summary>
        /// Moves the captured segments by the pointer offset from startMouse. The pointer first
        /// goes through WEGrids.ReorderPoints with the hit tolerance, which can rewrite x and y;
        /// each point is then set to its capturedPoints position plus the offset, all in one
        /// SetStripPointsAction.
        /// </summary>
        private void Move(float x, float y, bool remember, bool isShiftPressed) {
            int j;
            float capturingRadius = (float) editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);

            // With Shift, ProcessMouse has already pinned one axis to startMouse; after
            // ReorderPoints that axis is restored, chosen by the offsets measured before the call,
            // so only the free axis takes the adjusted value. Example: offsets (0, 0.4) restore x,
            // so dx stays 0.
            if (isShiftPressed) {
                float ddx = x - startMouse.X;
                float ddy = y - startMouse.Y;
                float xtmp = x;
                float ytmp = y;

                ApplicationController.GetInstance().Context.WEGrids.ReorderPoints(ref x, ref y, capturingRadius);

                if (Math.Abs(ddx) < Math.Abs(ddy)) {
                    x = xtmp;
                } else {
                    y = ytmp;
                }
            } else {
                ApplicationController.GetInstance().Context.WEGrids.ReorderPoints(ref x, ref y, capturingRadius);
            }

            Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;
            float dx = x - startMouse.X;
            float dy = y - startMouse.Y;

            List<SetStripPointsAction.StripPointEntry> points = new List<SetStripPointsAction.StripPointEntry>();

            foreach (GridCell address in capturedObjectAddresses) {
                Segment segment = workspace.GetPatternContainer(address);
                for (j = 0; j < segment.Points.Count; j++) {
                    PointAddress pa = new PointAddress(address.Row, address.Column, j, false, false);
                    // Each point of a captured segment needs an entry, because the
                    // SortedDictionary indexer throws on a missing key; entries come from
                    // UpdateCapturingPoints.
                    System.Drawing.PointF capturedPoint = capturedPoints[pa];
                    points.Add(new SetStripPointsAction.StripPointEntry(pa, new System.Drawing.PointF(capturedPoint.X + dx, capturedPoint.Y + dy)));
                }
            }

            // remember is passed on, so previews and the final step go through the same command.
            context.ExecuteCommand(new SetStripPointsAction(points), remember);
        }

        /// <summary>
        /// Builds the target box for the grabbed handle and passes it to Scale(Rect). Each edge is
        /// the original edge shifted by the pointer offset; only the edges the handle owns are
        /// used, and each passes through WEGrids.ReorderPoints, ReorderPointsX or ReorderPointsY
        /// with the hit tolerance first.
        /// </summary>
        private void Scale(float x, float y, bool remember, bool isShiftPressed) {
            if (captureRectPoint == CapturedRectPoint.None) {
                return;
            }

            float t_x, t_y;
            // Example: origRect (0,0,2,1), press at (2,1) on RightBottom, pointer at (3,1.5):
            // newMaxX = 3 and newMaxY = 1.5, so before any grid adjustment newRect runs from (0,0)
            // to (3,1.5).
            float newMinX = (float) (x - startMouse.X + origRect.Left);
            float newMinY = (float) (y - startMouse.Y + origRect.Top);
            float newMaxX = (float) (x - startMouse.X + origRect.Right);
            float newMaxY = (float) (y - startMouse.Y + origRect.Bottom);

            t_x = (float) editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);

            Avalonia.Rect newRect;
            newRect = new Avalonia.Rect();
            if (captureRectPoint == CapturedRectPoint.LeftTop) {
                ApplicationController.GetInstance().Context.WEGrids.ReorderPoints(ref newMinX, ref newMinY, t_x);
                newRect = new Avalonia.Rect(new Avalonia.Point(newMinX, newMinY), new Avalonia.Point(origRect.Right, origRect.Bottom));
            } else if (captureRectPoint == CapturedRectPoint.Left) {
                ApplicationController.GetInstance().Context.WEGrids.ReorderPointsX(ref newMinX, t_x);
                newRect = new Avalonia.Rect(new Avalonia.Point(newMinX, origRect.Top), new Avalonia.Point(origRect.Right, origRect.Bottom));
            } else if (captureRectPoint == CapturedRectPoint.LeftBottom) {
                ApplicationController.GetInstance().Context.WEGrids.ReorderPoints(ref newMinX, ref newMaxY, t_x);
                newRect = new Avalonia.Rect(new Avalonia.Point(newMinX, origRect.Top), new Avalonia.Point(origRect.Right, newMaxY));
            } else if (captureRectPoint == CapturedRectPoint.Top) {
                ApplicationController.GetInstance().Context.WEGrids.ReorderPointsY(ref newMinY, t_x);
                newRect = new Avalonia.Rect(new Avalonia.Point(origRect.Left, newMinY), new Avalonia.Point(origRect.Right, origRect.Bottom));
            } else if (captureRectPoint == CapturedRectPoint.Bottom) {
                ApplicationController.GetInstance().Context.WEGrids.ReorderPointsY(ref newMaxY, t_x);
                newRect = new Avalonia.Rect(new Avalonia.Point(origRect.Left, origRect.Top), new Avalonia.Point(origRect.Right, newMaxY));
            } else if (captureRectPoint == CapturedRectPoint.RightTop) {
                ApplicationController.GetInstance().Context.WEGrids.ReorderPoints(ref newMaxX, ref newMinY, t_x);
                newRect = new Avalonia.Rect(new Avalonia.Point(origRect.Left, newMinY), new Avalonia.Point(newMaxX, origRect.Bottom));
            } else if (captureRectPoint == CapturedRectPoint.Right) {
                ApplicationController.GetInstance().Context.WEGrids.ReorderPointsX(ref newMaxX, t_x);
                newRect = new Avalonia.Rect(new Avalonia.Point(origRect.Left, origRect.Top), new Avalonia.Point(newMaxX, origRect.Bottom));
            } else if (captureRectPoint == CapturedRectPoint.RightBottom) {
                ApplicationController.GetInstance().Context.WEGrids.ReorderPoints(ref newMaxX, ref newMaxY, t_x);
                newRect = new Avalonia.Rect(new Avalonia.Point(origRect.Left, origRect.Top), new Avalonia.Point(newMaxX, newMaxY));
            }

            // Shift keeps the original aspect ratio on corner handles; edge handles are left
            // alone. scaleWE is width per height and scaleNS height per width, each 1 when its
            // divisor is zero. A target narrower than tall gets its width set from its height,
            // otherwise its height from its width, moving only the dragged side's edge.
            if (isShiftPressed) {
                float scaleWE = (float) (origRect.Height != 0 ? origRect.Width / origRect.Height : 1);
                float scaleNS = (float) (origRect.Width != 0 ? origRect.Height / origRect.Width : 1);
                float tmpL = (float) newRect.Left;
                float tmpT = (float) newRect.Top;
                float tmpR = (float) newRect.Right;
                float tmpB = (float) newRect.Bottom;

                if (captureRectPoint == CapturedRectPoint.LeftTop) {
                    if (newRect.Width < newRect.Height) {
                        tmpL = (float) (newRect.Left - (newRect.Height * scaleWE - newRect.Width));
                    } else {
                        tmpT = (float) (newRect.Top - (newRect.Width * scaleNS - newRect.Height));
                    }
                } else if (captureRectPoint == CapturedRectPoint.LeftBottom) {
                    if (newRect.Width < newRect.Height) {
                        tmpL = (float) (newRect.Left - (newRect.Height * scaleWE - newRect.Width));
                    } else {
                        tmpB = (float) (newRect.Bottom + (newRect.Width * scaleNS - newRect.Height));
                    }
                } else if (captureRectPoint == CapturedRectPoint.RightTop) {
                    if (newRect.Width < newRect.Height) {
                        tmpR = (float) (newRect.Right + (newRect.Height * scaleWE - newRect.Width));
                    } else {
                        tmpT = (float) (newRect.Top - (newRect.Width * scaleNS - newRect.Height));
                    }
                } else if (captureRectPoint == CapturedRectPoint.RightBottom) {
                    // Example with origRect 2 by 1, so scaleNS is 0.5: a 3 by 1 target is not
                    // narrower than tall, so the bottom moves by 3 * 0.5 - 1 = 0.5, giving 3 by
                    // 1.5.
                    if (newRect.Width < newRect.Height) {
                        tmpR = (float) (newRect.Right + (newRect.Height * scaleWE - newRect.Width));
                    } else {
                        tmpB = (float) (newRect.Bottom + (newRect.Width * scaleNS - newRect.Height));
                    }
                }

                newRect = new Avalonia.Rect(tmpL, tmpT, tmpR - tmpL, tmpB - tmpT);
            }

            Scale(newRect, remember);
        }

        /// <summary>
        /// Maps every selected point linearly from origRect to newRect on each axis, reading the
        /// source positions from the clones in origPoints. The live points are changed in place and
        /// the same objects are then passed to SetPointsCommand with their addresses.
        /// </summary>
        private void Scale(Avalonia.Rect newRect, bool remember) {
            GridCell capturedId;
            int pos;
            Segment capturedObj;
            BezierPt captured, prev;

            List<Segment> selectedObjects = ApplicationController.GetInstance().Context.GetSelectedSegments();
            if (selectedObjects.Count == 0) {
                return;
            }

            Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;
            IReadOnlyList<GridCell> selectedObjectAddresses = ApplicationController.GetInstance().Context.SelSegAddresses;

            List<PointAddress> dst_addrs = new List<PointAddress>();
            List<BezierPt> dst = new List<BezierPt>();

            // pos is the origPoints index of the current segment's first point; with segments of 3
            // and 2 points, the second segment reads origPoints[3] and [4].
            pos = 0;
            foreach (GridCell t in selectedObjectAddresses) {
                capturedId = t;
                capturedObj = workspace.GetPatternContainer(capturedId);

                List<BezierPt> list2 = capturedObj.Points;

                for (int i = 0; i < list2.Count; i++) {
                    captured = origPoints[pos + i];
                    // prev is the already updated previous point of the same segment, null for the
                    // first point.
                    prev = 0 < i ? list2[i - 1] : null;
                    BezierPt cur = list2[i];

                    // Example: origRect x 0 width 2 and newRect x 0 width 3 send a point at x 1 to
                    // 0 + 1 / 2 * 3 = 1.5. A zero original width puts every point at newRect.X,
                    // and likewise for y.
                    float newX = (float) (origRect.Width != 0 ? newRect.X + (captured.Main.X - origRect.X) / origRect.Width * newRect.Width : newRect.X);
                    float newY = (float) (origRect.Height != 0 ? newRect.Y + (captured.Main.Y - origRect.Y) / origRect.Height * newRect.Height : newRect.Y);
                    System.Drawing.PointF lmmd = new System.Drawing.PointF(newX, newY);
                    cur.Main = lmmd;

                    // The Left control point is rescaled only when the previous point is a curve
                    // or smooth point; its offset from the main point is multiplied by the size
                    // ratio on each axis. With a zero original size it lands on newRect's edge,
                    // where the main point also lies.
                    if (prev != null) {
                        if (prev.IsCurve || prev.IsSmooth) {
                            float newX2 = (float) (origRect.Width != 0 ? lmmd.X + newRect.Width / origRect.Width * (captured.Left.X - captured.Main.X) : newRect.X);
                            float newY2 = (float) (origRect.Height != 0 ? lmmd.Y + newRect.Height / origRect.Height * (captured.Left.Y - captured.Main.Y) : newRect.Y);
                            System.Drawing.PointF lmmdn = new System.Drawing.PointF(newX2, newY2);
                            cur.Left = lmmdn;
                        }
                    }

                    // The Right control point is rescaled the same way when the current point
                    // itself is a curve or smooth point.
                    if (cur.IsCurve || cur.IsSmooth) {
                        float newX3 = (float) (origRect.Width != 0 ? lmmd.X + newRect.Width / origRect.Width * (captured.Right.X - captured.Main.X) : newRect.X);
                        float newY3 = (float) (origRect.Height != 0 ? lmmd.Y + newRect.Height / origRect.Height * (captured.Right.Y - captured.Main.Y) : newRect.Y);
                        System.Drawing.PointF lmmdn = new System.Drawing.PointF(newX3, newY3);
                        cur.Right = lmmdn;
                    }

                    dst.Add(cur);
                    dst_addrs.Add(new PointAddress(capturedId.Row, capturedId.Column, i, false, false));
                }

                pos += list2.Count;
            }

            // One command for all segments, labelled Resize object; remember is passed on as in
            // Move.
            context.ExecuteCommand(new SetPointsCommand(dst_addrs, dst, "Resize object"), remember);
        }

        /// <summary>
        /// Checks a nudge against the union bounding box of the selection and the limit t = 1.2:
        /// moving right is refused once the left edge would pass 1.2, moving left once the right
        /// edge would drop below -1.2, and likewise for y. Example: left edge 1.15 and dx 0.1 give
        /// 1.25 &gt; 1.2, so false.
        /// </summary>
        private bool MovePossible(List<Segment> selectedObjects, float dx, float dy) {
            float t;
            int i;
            const float type = 1.2f;
            float maxX = float.MinValue;
            float minX = float.MaxValue;
            float maxY = float.MinValue;
            float minY = float.MaxValue;
            t = type;

            // With an empty list the extremes stay at float.MinValue and float.MaxValue, so any
            // nonzero step returns false.
            for (i = 0; i < selectedObjects.Count; i++) {
                Segment segment = selectedObjects[i];
                Avalonia.Rect r = segment.BoundingRect;

                if (maxX < r.Right) {
                    maxX = (float) r.Right;
                }

                if (maxY < r.Bottom) {
                    maxY = (float) r.Bottom;
                }

                if (r.Left < minX) {
                    minX = (float) r.Left;
                }

                if (r.Top < minY) {
                    minY = (float) r.Top;
                }
            }

            // Only the direction of travel is tested, so a selection already past the limit can
            // still be nudged back.
            if (dx > 0) {
                if (minX + dx > t) {
                    return false;
                }
            } else if (dx < 0) {
                if (maxX + dx < -t) {
                    return false;
                }
            }

            if (dy > 0) {
                if (minY + dy > t) {
                    return false;
                }
            } else if (dy < 0) {
                if (maxY + dy < -t) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Replaces capturedPoints with the current position of every point in the context's
        /// selected segments, addressed by row, column and point index. It reads SelSegAddresses
        /// rather than capturedObjectAddresses, so Move finds entries only for segments selected
        /// when the snapshot was taken.
        /// </summary>
        private void UpdateCapturingPoints() {
            capturedPoints.Clear();
            int j;
            Workspace2 workspace = ApplicationController.GetInstance().Context.Workspace;

            IReadOnlyList<GridCell> selectedObjectAddresses = ApplicationController.GetInstance().Context.SelSegAddresses;

            if (selectedObjectAddresses.Count == 0) {
                return;
            }

            foreach (GridCell c in selectedObjectAddresses) {
                Segment segment = workspace.GetPatternContainer(c);

                for (j = 0; j < segment.Points.Count; j++) {
                    PointAddress pa = new PointAddress(c.Row, c.Column, j, false, false);
                    BezierPt p = workspace.GetPoint(pa);
                    capturedPoints.Add(pa, (System.Drawing.PointF) p);
                }
            }
        }
    }
}
