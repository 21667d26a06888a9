/*
 * Lets the user drag out a rectangle that defines a new polar grid in the workspace. A mouse
 * press, snapped to the default grid when grids are enabled, adds a grid at the next free index,
 * deselects the others, selects the new one and applies its settings. Each move replaces it with a
 * grid spanning the anchor to the cursor. The release commits the final rectangle, merges it with
 * the creation and resets the grid index. The two resolution setters undo the latest command and
 * rebuild through the same creation path.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using FenbeRa.SystemUtils;
using SkiaSharp;
using System;
using System.Drawing;

namespace LSS.GUI.StripEditor
{
    public class SETAddPolarGrid : SETool
    {
        /// <summary>
        /// Last Shift state seen, so Shift alone can switch square mode during a drag.
        /// </summary>
        bool isShiftPressed;

        /// <summary>
        /// Anchored at the press point, with signed width and height toward the cursor.
        /// </summary>
        Avalonia.Rect rect = new Avalonia.Rect();

        /// <summary>
        /// Index given to the new grid. It is -1 outside a drag, and at -1 both creation and
        /// resizing return at once.
        /// </summary>
        int gridIndex = -1;

        int radialResolution = PolarGrid.DefaultRadialResolution();
        /// <summary>
        /// The setter undoes the latest command, drops it from the redo history and calls
        /// CreateCartesianGrid with the stored rectangle. That call does nothing while gridIndex is
        /// -1, which is its value after MouseUp. Setting the current value changes nothing.
        /// </summary>
        public int RadialResolution
        {
            get
            {
                return radialResolution;
            }
            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    if (radialResolution == value)
                        return;

                    radialResolution = value;

                    context.Undo();
                    context.RemoveUndoedCommands();

                    CreateCartesianGrid(gridIndex, radialResolution, angularResolution, rect);
                }
            }
        }


        int angularResolution = PolarGrid.DefaultAngularResolution();
        /// <summary>
        /// Uses the same undo-and-rebuild pattern as RadialResolution.
        /// </summary>
        public int AngularResolution
        {
            get
            {
                return angularResolution;
            }
            set
            {
                using (LockManager.Instance.WriteLock())
                {
                    if (angularResolution == value)
                        return;

                    angularResolution = value;

                    context.Undo();
                    context.RemoveUndoedCommands();

                    CreateCartesianGrid(gridIndex, radialResolution, angularResolution, rect);
                }
            }
        }



        public SETAddPolarGrid()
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

        public override void Unactivate()
        {
            rect = new Avalonia.Rect();
            isShiftPressed = false;
        }



        public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            // Key events that change Shift rerun a resize at the mouse position with remember set
            // to false. Between drags gridIndex is -1, so this does nothing.
            if (this.isShiftPressed != isShiftPressed)
            {
                this.isShiftPressed = isShiftPressed;

                ResizeCartesianGrid(mouseX, mouseY, isShiftPressed, false);

            }

            base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }

        public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
        {
            if (this.isShiftPressed != isShiftPressed)
            {
                this.isShiftPressed = isShiftPressed;

                ResizeCartesianGrid(mouseX, mouseY, isShiftPressed, false);

            }

            base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
        }

        public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            float pointSize = (float)editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);

            var grids = ApplicationController.GetInstance().Context.WEGrids;

            // Snaps only to the default grid, and only when grids are enabled.
            if (grids.GridsEnabled)
                grids.DefaultGrid.TrySnapToGrid(ref x, ref y, pointSize);

            rect = new Avalonia.Rect(x, y, 0, 0);

            // The new grid is appended, so its index is the current count: with 2 grids it becomes
            // index 2.
            gridIndex = grids.Grids.Count;

            // Starts with zero size at the press point.
            CreateCartesianGrid(gridIndex, radialResolution, angularResolution, rect);
        }

        public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            ResizeCartesianGrid(x, y, isShiftPressed, false);
        }

        public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
        {
            // The final resize is remembered and merged with the creation. Resetting gridIndex
            // afterwards keeps later moves and key events from editing this grid.
            ResizeCartesianGrid(x, y, isShiftPressed, true);

            gridIndex = -1;
        }

        public override void DrawForeground(SKCanvas canvas)
        {
            base.DrawForeground(canvas);



        }

        /// <summary>
        /// horizResolution and vertResolution receive the radial and angular resolutions. The
        /// method runs creation and initial sizing as one remembered composite.
        /// </summary>
        void CreateCartesianGrid(int gridIndex, int horizResolution, int vertResolution, Avalonia.Rect rect)
        {
            if (gridIndex == -1)
                return;

            context.ExecuteCommand(
                new CompositeCommand(
                    GenerateCmdOfCreateCartesianGrid(gridIndex, rect),

                    GenerateCmdOfResizeCartesianGrid(gridIndex, horizResolution, vertResolution, rect),

                    true, "Add polar grid"
                ), true);


        }

        /// <summary>
        /// Rebuilds the grid between the anchor and (x, y). remember is true only on release, where
        /// the result is merged with the previous command.
        /// </summary>
        void ResizeCartesianGrid(float x, float y, bool isShiftPressed, bool remember)
        {
            if (gridIndex == -1)
                return;

            float pointSize = (float)editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);

            var grids = ApplicationController.GetInstance().Context.WEGrids;

            if (grids.GridsEnabled)
                grids.DefaultGrid.TrySnapToGrid(ref x, ref y, pointSize);

            float oldX = (float)(rect.X);
            float oldY = (float)(rect.Y);
            float newWidth = (float)(x - rect.X);
            float newHeight = (float)(y - rect.Y);

            if (isShiftPressed)
            {
                // Shift makes the rectangle square: the larger absolute side is copied to the
                // other side, which keeps its own sign. For example, width -40 and height 15 give
                // height 40.
                if (MathF.Max(newHeight, -newHeight) < MathF.Max(newWidth, -newWidth))
                    newHeight = 0 < newHeight ? MathF.Max(newWidth, -newWidth) : -MathF.Max(newWidth, -newWidth);
                else
                    newWidth = 0 < newWidth ? MathF.Max(newHeight, -newHeight) : -MathF.Max(newHeight, -newHeight);
            }

            this.rect = new Avalonia.Rect(rect.X, rect.Y, newWidth, newHeight);

            context.ExecuteCommand(
                new CompositeCommand(
                    GenerateCmdOfResizeCartesianGrid(gridIndex, radialResolution, angularResolution, new Avalonia.Rect(oldX, oldY, newWidth, newHeight)),
                    true, "Resize polar grid"
                ), remember);

            if (remember)
                context.MergeTwoLastCommands();
        }

        /// <summary>
        /// Clears the grid selection, adds a PolarGrid spanning the rectangle through
        /// GridItemCommand, and selects gridIndex. That index matches the new grid because it was
        /// taken from the grid count. Resolutions are set by the ChangeGridAction that follows.
        /// </summary>
        CompositeCommand GenerateCmdOfCreateCartesianGrid(int gridIndex, Avalonia.Rect rect)
        {
            CompositeCommand mCmd = new CompositeCommand(true, "");

            mCmd.Add(new SelectGridCommand(-1));

            mCmd.Add(new GridItemCommand(new PolarGrid()
            {
                StartPt = new PointF((float)rect.Left, (float)rect.Top),
                EndPt = new PointF((float)rect.Right, (float)rect.Bottom),
            }));

            mCmd.Add(new SelectGridCommand(gridIndex));

            return mCmd;
        }



        /// <summary>
        /// Replaces the grid at gridIndex with a fresh, active PolarGrid. Its corners come from the
        /// rectangle and its resolutions from the arguments, so every resize also reapplies the
        /// current resolutions.
        /// </summary>
        IEditCommand GenerateCmdOfResizeCartesianGrid(int gridIndex, int radialResolution, int angularResolution, Avalonia.Rect rect)
        {
            float l = (float)rect.Left;
            float t = (float)rect.Top;
            float r = (float)rect.Right;
            float b = (float)rect.Bottom;

            PolarGrid grid = new PolarGrid();
            {
                grid.StartPt = new PointF(l, t);
                grid.EndPt = new PointF(r, b);

                grid.RadialResolution = radialResolution;
                grid.AngularResolution = angularResolution;

                grid.IsActive = true;
            }

            ChangeGridAction gCmd = new ChangeGridAction(gridIndex, grid);

            return gCmd;
        }



    }   // End of SETAddPolarGrid


}   // End of namespace
