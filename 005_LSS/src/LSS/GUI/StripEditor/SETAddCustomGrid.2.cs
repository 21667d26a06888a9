/*
 * Lets the user drag out a new custom grid shape among the workspace grids. A press optionally
 * snaps to the default grid, anchors rect and sets gridIndex to the current grid count. It then
 * records one command that adds a fresh CustomGridShape and sizes it. Moves reshape it without
 * remembering, and the release remembers the final size, merges it with the previous command and
 * resets gridIndex to -1. Shift forces equal width and height, and PatternX and PatternY become
 * the shape's AdvancedX and AdvancedY.
 */
using System;
using Avalonia;
using Avalonia.Input;
using FenbeRa.SystemUtils;
using SkiaSharp;

namespace LSS.GUI.StripEditor;


/// <summary>
/// Add resizable grid tool
/// </summary>
[ByteTag(1)]
public class SETAddCustomGrid : SETool
{
    private bool isShiftPressed;
    private Rect rect = new Rect(0, 0, 0, 0);
    /// <summary>
    /// -1 means no grid is being drawn, and CreateCartesianGrid and ResizeCartesianGrid then return
    /// at once.
    /// </summary>
    private int gridIndex = -1; 
    public string PatternX
    {
        get { 
            return patternX; 
        }
        set 
        { 
            // Under the write lock, an unchanged value is ignored; otherwise the latest command is
            // undone and discarded and the grid is rebuilt with both patterns.
            using var l = LockManager.Instance.WriteLock();
            
            if (patternX == value) 
                return; 
            
            patternX = value; 
            context.Undo();
            context.RemoveUndoedCommands();
            CreateCartesianGrid(gridIndex, patternX, patternY, rect);
        }
    }
    public string PatternY
    {
        get { 
            return patternY; 
        }
        set 
        { 
            // Same undo-and-rebuild sequence as PatternX, for the Y pattern.
            using var l = LockManager.Instance.WriteLock();
            
            if (patternY == value) 
                return; 
            
            patternY = value; 
            context.Undo();
            context.RemoveUndoedCommands();
            CreateCartesianGrid(gridIndex, patternX, patternY, rect);
        }
    }

    private string patternX = CustomGridShape.DefaultValue();
    private string patternY = CustomGridShape.DefaultValue();


    public SETAddCustomGrid()
    {
        OnInit();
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
        // A change in Shift reshapes the grid at the current pointer without a mouse move.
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
        var grids = ApplicationController.GetInstance().Context.WEGrids;
        var penWidth = (float)editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);
        // Snapping happens only when grids are enabled, and only to DefaultGrid, with the
        // pointer-derived tolerance.
        if (grids.GridsEnabled) 
            grids.DefaultGrid.TrySnapToGrid(ref x, ref y, penWidth);

        rect = new Rect(x, y, 0, 0);
        // One past the last grid: the index at which the new grid is selected and later resized.
        gridIndex = grids.Grids.Count;
        CreateCartesianGrid(gridIndex, patternX, patternY, rect);
    }

    public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        ResizeCartesianGrid(x, y, isShiftPressed, false);
    }

    public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        ResizeCartesianGrid(x, y, isShiftPressed, true);

        // After the remembered final resize, -1 stops later Shift changes from reshaping this
        // grid.
        gridIndex = -1;
    }

    public override void DrawForeground(SKCanvas canvas)
    {        
        base.DrawForeground(canvas);
    }

    private void CreateCartesianGrid(int gridIndex, string patternX, string patternY, Rect rect)
    {
        if (gridIndex == -1)
            return;

        // One command both adds the grid and sizes it to rect.
        context.ExecuteCommand(new CompositeCommand(GenerateCmdOfCreateCustomGrid(gridIndex), GenerateCmdOfResizeCustomGrid(gridIndex, patternX, patternY, rect), true, "Add custom grid"), true);

    }

    private void ResizeCartesianGrid(float x, float y, bool isShiftPressed, bool remember)
    {
        if (gridIndex == -1)
            return;

        var penWidth = (float)editorUC.InvProjW(context.MouseSensitive * SETool.s_pointSizeCoef);
        var grids = ApplicationController.GetInstance().Context.WEGrids;
        if (grids.GridsEnabled)
            grids.DefaultGrid.TrySnapToGrid(ref x, ref y, penWidth);


        // Save original coordinates
        float oldX = (float)rect.X;
        float oldY = (float)rect.Y;
        float dx = (float)(x - rect.X);
        float dy = (float)(y - rect.Y);

        // Shift squares the drag, keeping each delta's sign: dx = -8, dy = 20 gives dx = -20.
        if (isShiftPressed)
        {
            if (MathF.Max(dy, -dy) < MathF.Max(dx, -dx))
                dy = dy > 0 ? MathF.Max(dx, -dx) : -MathF.Max(dx, -dx);
            else
                dx = dx > 0 ? MathF.Max(dy, -dy) : -MathF.Max(dy, -dy);
        }

        rect = new Rect(rect.X, rect.Y, dx, dy);
        // Remember is false while dragging; on release it is true, and the last two commands are
        // merged.
        context.ExecuteCommand(new CompositeCommand(GenerateCmdOfResizeCustomGrid(gridIndex, patternX, patternY, new Rect(oldX, oldY, dx, dy)), true, "Resize custom grid"), remember);
        if (remember)
            context.MergeTwoLastCommands();

    }

    #region Helpers
    /// <summary>
    /// Clears the grid selection, adds a default CustomGridShape, then selects the grid at
    /// gridIndex.
    /// </summary>
    private CompositeCommand GenerateCmdOfCreateCustomGrid(int gridIndex)
    {
        var cmd = new CompositeCommand(true, "");
        cmd.AddCommand(new SelectGridCommand(-1));
        cmd.AddCommand(new GridItemCommand(new CustomGridShape()));
        cmd.AddCommand(new SelectGridCommand(gridIndex));
        return cmd;
    }

    private IEditCommand GenerateCmdOfResizeCustomGrid(int gridIndex, string patternX, string patternY, Rect rect)
    {
        // StartPt is (Left, Top) and EndPt is (Right, Bottom) of the drag, so a drag up and to the
        // left gives them reversed: rect (50, 40, -30, -10) gives start (50, 40) and end (20, 30).
        float left = (float)rect.Left;
        float up = (float)rect.Top;
        float right = (float)rect.Right;
        float down = (float)rect.Bottom;


        // Build the grid code
        var grid = new CustomGridShape();
        grid.StartPt = new System.Drawing.PointF(left, up);
        grid.EndPt = new System.Drawing.PointF(right, down);
        grid.AdvancedX = patternX;
        grid.AdvancedY = patternY;
        grid.IsActive = true;
        grid.Refresh();

        // Replaces the grid at gridIndex with this fully configured shape.
        var getPerpendicularCmd = new ChangeGridAction(gridIndex, grid);
        return getPerpendicularCmd;
    }
    #endregion

}
