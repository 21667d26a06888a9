using Avalonia.Input;
using LSS.GUI.Mapping;
using SkiaSharp;
using System;
using System.Drawing;

namespace LSS.GUI.StripEditor;

/// <summary>
/// Custom grid creator.
/// </summary>
public class SETAddCustomGrid : SETool
{
    /// <summary> X projection equation. </summary>
    public string PatternX
    {
        get { return patternX; }
        // Changing the pattern replaces the grid. The last command is undone and dropped from redo
        // history, then the grid is rebuilt at the stored rect. This assumes the last recorded
        // command is this tool's merged grid.
        set
        {
            // The undo and the rebuild run under one write lock.
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (patternX != value)
                {
                    patternX = value;

                    context.Undo();
                    context.RemoveUndoedCommands();

                    CreateCartesianGrid(gridIndex, patternX, patternY, rect);
                }
            }
        }
    }

    /// <summary> Y projection equation. </summary>
    public string PatternY
    {
        get { return patternY; }
        // Same replace-by-undo rule as PatternX.
        set
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                if (patternY != value)
                {
                    patternY = value;

                    context.Undo();
                    context.RemoveUndoedCommands();

                    CreateCartesianGrid(gridIndex, patternX, patternY, rect);
                }
            }
        }
    }

    private bool isShiftPressed = false;
    /// <summary>
    /// X,Y is the snapped press point. Width and Height are signed offsets to the pointer.
    /// </summary>
    private Avalonia.Rect rect = new Avalonia.Rect(0, 0, 0, 0);
    /// <summary>
    /// -1 means no drag is in progress; creating and resizing then do nothing. It is set on press
    /// and reset on release.
    /// </summary>
    private int gridIndex = -1;
    private string patternX = CustomGridShape.DefaultGridSpec();
    private string patternY = CustomGridShape.DefaultGridSpec();

    /// <summary>
    /// Default constructor.
    /// </summary>
    public SETAddCustomGrid()
    {
        OnInit();
    }

    /// <summary>
    /// Initialize tool.
    /// </summary>
    public override void OnInit()
    {
        base.OnInit();
        this.isShiftPressed = false;
        Cursor = new Cursor(StandardCursorType.Cross);
    }

    /// <summary>
    /// Deinitialize tool.
    /// </summary>
    public override void OnDeinit()
    {
        this.isShiftPressed = false;
        base.OnDeinit();
    }

    /// <summary>
    /// Called when tool is unposed by operator.
    /// </summary>
    public override void Unactivate()
    {
        rect = new Avalonia.Rect(0, 0, 0, 0);
        this.isShiftPressed = false;
    }

    /// <summary>
    /// Key is down.
    /// </summary>
    /// <param name="keyEvent"> Key event params. </param>
    /// <param name="mouseX"> Mouse X coordinate. </param>
    /// <param name="mouseY"> Mouse Y coordinate. </param>
    /// <param name="isCtrlPressed"> Ctrl button is pressed simultaneously. </param>
    /// <param name="isShiftPressed"> Shift button is pressed simultaneously. </param>
    public override void KeyDown(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
    {
        // A Shift change reshapes the grid at the current pointer position without a mouse move.
        if (this.isShiftPressed != isShiftPressed)
        {
            this.isShiftPressed = isShiftPressed;
            ResizeCartesianGrid(mouseX, mouseY, isShiftPressed, false);
        }
        base.KeyDown(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
    }

    /// <summary>
    /// Key is released.
    /// </summary>
    /// <param name="keyEvent"> Key event params. </param>
    /// <param name="mouseX"> Mouse X coordinate. </param>
    /// <param name="mouseY"> Mouse Y coordinate. </param>
    /// <param name="isCtrlPressed"> Ctrl button is pressed simultaneously. </param>
    /// <param name="isShiftPressed"> Shift button is pressed simultaneously. </param>
    public override void KeyRelease(KeyEventArgs keyEvent, float mouseX, float mouseY, bool isCtrlPressed, bool isShiftPressed)
    {
        if (this.isShiftPressed != isShiftPressed)
        {
            this.isShiftPressed = isShiftPressed;
            ResizeCartesianGrid(mouseX, mouseY, isShiftPressed, false);
        }
        base.KeyRelease(keyEvent, mouseX, mouseY, isCtrlPressed, isShiftPressed);
    }

    /// <summary>
    /// Mouse is pressed.
    /// </summary>
    /// <param name="x"> Mouse X coordinate. </param>
    /// <param name="y"> Mouse Y coordinate. </param>
    /// <param name="isCtrlPressed"> Ctrl button is pressed simultaneously. </param>
    /// <param name="isShiftPressed"> Shift button is pressed simultaneously. </param>
    public override void MouseDown(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        var grids = ApplicationHost.GetInstance().Context.WEGrids;
        float minDistance = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
        // Snapping uses the default grid, and only while grids are enabled.
        if (grids.GridsEnabled)
        {
            grids.DefaultGrid.Snap(ref x, ref y, minDistance);
        }

        rect = new Avalonia.Rect(x, y, 0, 0);

        // The index the new grid will have once appended, taken before the add.
        gridIndex = grids.Grids.Count;
        CreateCartesianGrid(gridIndex, patternX, patternY, rect);
    }

    /// <summary>
    /// Mouse has moved.
    /// </summary>
    /// <param name="x"> Mouse X coordinate. </param>
    /// <param name="y"> Mouse Y coordinate. </param>
    /// <param name="isCtrlPressed"> Ctrl button is pressed simultaneously. </param>
    /// <param name="isShiftPressed"> Shift button is pressed simultaneously. </param>
    public override void MouseMove(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        // Intermediate sizes are executed with remember set to false.
        ResizeCartesianGrid(x, y, isShiftPressed, false);
    }

    /// <summary>
    /// Mouse is unpressed.
    /// </summary>
    /// <param name="x"> Mouse X coordinate. </param>
    /// <param name="y"> Mouse Y coordinate. </param>
    /// <param name="isCtrlPressed"> Ctrl button is pressed simultaneously. </param>
    /// <param name="isShiftPressed"> Shift button is pressed simultaneously. </param>
    public override void MouseUp(float x, float y, bool isCtrlPressed, bool isShiftPressed)
    {
        // The final size is remembered and merged with the creation, so one undo removes the whole
        // grid.
        ResizeCartesianGrid(x, y, isShiftPressed, true);
        // Ends the drag, so later pointer and Shift events no longer touch this grid.
        gridIndex = -1;
    }

    /// <summary>
    /// Draw overlays.
    /// </summary>
    /// <param name="canvas"> Target render canvas. </param>
    public override void DrawForeground(SKCanvas canvas)
    {
        base.DrawForeground(canvas);
    }

    private void CreateCartesianGrid(int gridIndex, string patternX, string patternY, Avalonia.Rect rect)
    {
        if (gridIndex == -1)
        {
            return;
        }
        context.ExecuteCommand(new MultiCommand2(GenerateCmdOfCreateCustomGrid(gridIndex),
                            GenerateCmdOfResizeCustomGrid(gridIndex, patternX, patternY, rect),
                            true, "Add custom grid"), true);
    }

    private void ResizeCartesianGrid(float x, float y, bool isShiftPressed, bool remember)
    {
        if (gridIndex == -1)
        {
            return;
        }
        float minDistance = (float)editorUC.InvProjW(context.MouseSensitive * s_pointSizeCoef);
        var grids = ApplicationHost.GetInstance().Context.WEGrids;
        if (grids.GridsEnabled)
        {
            grids.DefaultGrid.Snap(ref x, ref y, minDistance);
        }
        float oldX = (float)this.rect.X;
        float oldY = (float)this.rect.Y;

        float width = (float)(x - this.rect.X);
        float height = (float)(y - this.rect.Y);

        // Shift makes both sides the larger magnitude, each keeping its sign: width 40 and height
        // -10 give height -40.
        if (isShiftPressed)
        {
            if (MathF.Max(height, -height) < MathF.Max(width, -width))
            {
                height = (height > 0) ? MathF.Max(width, -width) : -MathF.Max(width, -width);
            }
            else
            {
                width = (width > 0) ? MathF.Max(height, -height) : -MathF.Max(height, -height);
            }
        }
        this.rect = new Avalonia.Rect(this.rect.X, this.rect.Y, width, height);
        context.ExecuteCommand(new MultiCommand2(GenerateCmdOfResizeCustomGrid(gridIndex, patternX, patternY,
            new Avalonia.Rect(oldX, oldY, width, height)), true, "Resize custom grid"), remember);

        // Joins the remembered final resize with the earlier "Add custom grid" command.
        if (remember)
        {
            context.MergeTwoLastCommands();
        }
    }

    /// <summary>
    /// Clears the grid selection, appends an empty grid, then selects it. The selection relies on
    /// gridIndex having been taken as the grid count before the add.
    /// </summary>
    private MultiCommand2 GenerateCmdOfCreateCustomGrid(int gridIndex)
    {
        MultiCommand2 cmd = new MultiCommand2(true, "");
        cmd.AddCommand(new SelectGridAction(-1));
        cmd.AddCommand(new AddGridAction((AnnotationElement)new CustomGridShape()));
        cmd.AddCommand(new SelectGridAction(gridIndex));
        return cmd;
    }

    private CommandBase2 GenerateCmdOfResizeCustomGrid(int gridIndex, string patternX, string patternY, Avalonia.Rect rect)
    {
        // width and height hold the far corner, not the size. Rect (10, 20, 30, 40) gives StartPt
        // (10, 20) and EndPt (40, 60).
        float x = (float)rect.Left;
        float y = (float)rect.Top;
        float width = (float)rect.Right;
        float height = (float)rect.Bottom;
        // A complete replacement grid is built, and ChangeGridAction swaps it in at gridIndex.
        // Update runs only after all properties are set.
        CustomGridShape grid = new CustomGridShape();
        grid.StartPt = new PointF(x, y);
        grid.EndPt = new PointF(width, height);
        grid.AdvancedX = patternX;
        grid.AdvancedY = patternY;
        grid.IsActive = true;
        grid.Update();
        var res = new ChangeGridAction(gridIndex, grid);
        return res;
    }
}
