/*
 * Creates a cartesian grid by dragging out a rectangle in the strip editor. MouseDown snaps the
 * start corner and executes a creation command for a new grid at index Grids.Count. MouseMove
 * resizes it with unrecorded commands, and MouseUp records the final size and merges it with the
 * creation. Changing a resolution during a drag undoes the last command and recreates the grid
 * from the stored rectangle. Holding Shift makes the rectangle square.
 */
using System;
using System.Drawing;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using LSS.GUI.Mapping;
using LSS.GUI.StripEditor;
using FenbeRa.Bezier;
using SkiaSharp;
using Vector = Avalonia.Vector;

namespace LSS.GUI.StripEditor;

public class SETAddCartesianGrid : SETool
{
    /// <summary>
    /// Last known Shift state, so key events trigger a resize only when that state changes.
    /// </summary>
    private bool isShiftPressed;

    /// <summary>
    /// Index of the grid being dragged, or -1 outside a drag; creation and resize do nothing while
    /// it is -1.
    /// </summary>
    private int gridIndex = -1;
    /// <summary>
    /// Position is the drag start corner; width and height are signed offsets to the current
    /// corner.
    /// </summary>
    private Rect rect = new Rect(0,0,0,0);
    private int horizResolution = CartesianGrid.MinResolution();
    private int vertResolution = CartesianGrid.MinResolution();

    public SETAddCartesianGrid()
    {
        OnInit();
    }

    public int HorizResolution
    {
        get => horizResolution;
        set
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (horizResolution == value)
                    return;

                horizResolution = value;

                // Relies on the last executed command being the grid being edited. The command is
                // undone and dropped, then rebuilt with the new resolution.
                context.Undo();
                context.RemoveUndoedCommands();

                CreateCartesianGrid(gridIndex, horizResolution, vertResolution, rect);
            }
        }
    }
    public int VertResolution
    {
        get => vertResolution;
        set
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (vertResolution == value)
                    return;

                vertResolution = value;

                context.Undo();
                context.RemoveUndoedCommands();

                CreateCartesianGrid(gridIndex, horizResolution, vertResolution, rect);
            }
        }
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
        // Resizes at the current mouse position only when Shift changes, so the square constraint
        // appears or disappears at once.
        if (this.isShiftPressed != isShiftPressed)
        {
            this.isShiftPressed = isShiftPressed;
            // imitate mouse move to handle shift key press
            ResizeCartesianGrid(mouseX, mouseY, isShiftPressed);
        }
        base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
    }
    public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
    {
        if (this.isShiftPressed != isShiftPressed)
        {
            this.isShiftPressed = isShiftPressed;
            // imitate mouse move to handle shift key press
            ResizeCartesianGrid(mouseX, mouseY, isShiftPressed);
        }
        base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
    }
    public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        var workspace = ApplicationController.GetInstance().Context;

        var pointSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
        if (workspace.WEGrids.GridsEnabled)
        {
            // Snapping uses the default grid and happens only while grids are enabled.
            workspace.WEGrids.DefaultGrid.TrySnapToGrid(ref x, ref y, pointSize);
        }

        rect = new Rect(x,y,0,0);
        // The new grid is selected at the index just past the existing grids.
        gridIndex = workspace.WEGrids.Grids.Count;
        CreateCartesianGrid(gridIndex, horizResolution, vertResolution, rect);
    }
    public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        ResizeCartesianGrid(x, y, isShiftPressed);
    }
    public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        ResizeCartesianGrid(x, y, isShiftPressed, true);
        gridIndex = -1;
    }

    public override void DrawForeground(SKCanvas canvas)
    {
        base.DrawForeground(canvas);
    }

    private void CreateCartesianGrid(int gridIndex, int horizResolution, int vertResolution, Rect rect)
    {
        if (gridIndex == -1)
            return;

        context.ExecuteCommand(new CompositeCommand(
            GenerateCmdOfCreateCartesianGrid(gridIndex),
            GenerateCmdOfResizeCartesianGrid(gridIndex, horizResolution, vertResolution, rect),

            true, "Add cartesian grid"
        ), true);
    }
    private void ResizeCartesianGrid(float x, float y, bool isShiftPressed, bool remember = false)
    {
        if (gridIndex == -1)
            return;

        var pointSize = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
        var workspace = ApplicationController.GetInstance().Context;
        if (workspace.WEGrids.GridsEnabled)
        {
            workspace.WEGrids.DefaultGrid.TrySnapToGrid(ref x, ref y, pointSize);
        }

        var startPtX = (float)rect.X;
        var startPtY = (float)rect.Y;
        var width = (float)(x - rect.X);
        var height = (float)(y - rect.Y);
        if (isShiftPressed)
        {
            // Both sides take the larger absolute size and keep their own sign. For example, width
            // 10 and height -4 become width 10 and height -10.
            if (MathF.Max(height, -height) < MathF.Max(width, -width))
            {
                height = 0 < height ? MathF.Max(width,-width) : -MathF.Max(width,-width);
            }
            else
            {
                width = 0 < width ? MathF.Max(height,-height) : -MathF.Max(height,-height);
            }
        }
        rect = new Rect(rect.X, rect.Y, width,height);

        // During a drag, remember is false, so resize commands are not recorded; the final call on
        // mouse up is recorded.
        context.ExecuteCommand(new CompositeCommand(
            GenerateCmdOfResizeCartesianGrid(gridIndex, horizResolution, vertResolution, new Rect(startPtX, startPtY, width, height)),

            true, "Resize cartesian grid"
        ), remember);
        if (remember)
        {
            // Merges the final resize with the creation command, so one undo removes the whole
            // grid.
            context.MergeTwoLastCommands();
        }
    }

    private CompositeCommand GenerateCmdOfCreateCartesianGrid(int gridIndex)
    {
        var cmd = new CompositeCommand(true, "");

        // The commands run in the order they are written: deselect, add the grid, select it.
        cmd.AddCommandDoFirst(new SelectGridCommand(-1));
        cmd.AddCommandDoFirst(new GridItemCommand(new CartesianGrid()));
        cmd.AddCommandDoFirst(new SelectGridCommand(gridIndex));

        return cmd;
    }

    private IEditCommand GenerateCmdOfResizeCartesianGrid(int gridIndex, int horizResolution, int vertResolutions, Rect rect)
    {
        var startPtX = (float)rect.Left;
        var startPtY = (float)rect.Top;
        var endPtX = (float)rect.Right;
        var endPtY = (float)rect.Bottom;
        // Each resize builds a complete active grid from the rectangle's edges and both
        // resolutions. ChangeGridAction applies it at the given index.
        var cartesianGrid = new CartesianGrid();

        cartesianGrid.StartPt = new PointF(startPtX, startPtY);
        cartesianGrid.EndPt = new PointF(endPtX, endPtY);

        cartesianGrid.HorizResolution = horizResolution;
        cartesianGrid.VertResolution = vertResolutions;
        cartesianGrid.IsActive = true;

        var cmd = new ChangeGridAction(gridIndex, cartesianGrid);

        return cmd;
    }
}
