/*
 * Avalonia control that edits one PolarGrid held in a field. Each checkbox or numeric handler
 * takes the global write lock and compares the control's value with the held grid. If the value
 * differs, it clones the grid, changes the clone and runs a ChangeGridAction through
 * WindowContext.ExecuteCommand, passing the grid's index in the context's WEGrids list. The
 * handlers never modify the held grid themselves. Checkbox handlers pass true as the command's
 * second argument, and numeric handlers pass false.
 */
using System;
using System.Drawing;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Grids;

public partial class PolarGridUC : ChildWidget, IGridUC
{
    /// <summary>
    /// Stays null when the parameterless constructor is used, yet every handler dereferences it
    /// with the null-forgiving operator.
    /// </summary>
    PolarGrid? grid;

    public PolarGridUC()
    {
        InitializeComponent();
    }

    public PolarGridUC(PolarGrid grid)
    {
        this.grid = grid;
        InitializeComponent();
    }

    public PlotElement Grid
    {
        get
        {
            return grid;
        }
        // While no grid is held, the setter ignores any value, so a control built empty stays
        // empty. A value that is not a PolarGrid throws on the cast.
        set
        {
            if (grid == null)
                return;
            if (grid == value)
                return;
            grid = (PolarGrid)value;
        }
    }

    void enableCheckbox_Checked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();
        var multipleWEGrids = ApplicationController.GetInstance().Context.WEGrids;
        var index = multipleWEGrids.Grids.IndexOf(this.grid!);
        var grid = this.grid!.Clone() as PolarGrid;

        // Returning when the grid is already active means a checkbox state that already matches
        // the grid issues no command.
        if (this.grid.IsActive) return;

        grid!.IsActive = true;
        // The active flag goes to the grid through the command; the held field is left as it was.
        this.WindowContext.ExecuteCommand(new ChangeGridAction(index, grid), true);
    }

    void enableCheckbox_Unchecked(object? sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();
        var multipleWEGrids = ApplicationController.GetInstance().Context.WEGrids;
        var index = multipleWEGrids.Grids.IndexOf(this.grid!);
        var grid = this.grid!.Clone() as PolarGrid;

        if (!this.grid.IsActive) return;

        grid!.IsActive = false;
        this.WindowContext.ExecuteCommand(new ChangeGridAction(index, grid), true);
    }

    void viewModeCheckbox_Checked(object ?sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();
        var multipleWEGrids = ApplicationController.GetInstance().Context.WEGrids;
        var index = multipleWEGrids.Grids.IndexOf(this.grid!);
        var grid = this.grid!.Clone();

        // Checked means line mode and unchecked means point mode; an unchanged mode issues no
        // command.
        if (this.grid.ViewModeIsLine)
            return;
        grid.ViewMode = GridViewMode.Lines;
        this.WindowContext.ExecuteCommand(new ChangeGridAction(index, grid), true);
    }

    void viewModeCheckbox_Unchecked(object ?sender, RoutedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();
        var multipleWEGrids = ApplicationController.GetInstance().Context.WEGrids;
        var index = multipleWEGrids.Grids.IndexOf(this.grid!);
        var grid = this.grid!.Clone();

        if (!this.grid.ViewModeIsLine)
            return;
        grid.ViewMode = GridViewMode.Points;
        this.WindowContext.ExecuteCommand(new ChangeGridAction(index, grid), true);
    }

    void radialNumEdit_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();
        // Casting the nullable decimal to int throws if the edit is empty and truncates fractions,
        // so 7.9 becomes 7 and equals a resolution of 7.
        if (this.grid!.RadialResolution == (int)radialNumEdit.Value!)
            return;
        PolarGrid grid = (PolarGrid)this.grid!.Clone();
        grid.RadialResolution = (int)radialNumEdit.Value!;
        var multipleWEGrids = ApplicationController.GetInstance().Context.WEGrids;
        var index = multipleWEGrids.Grids.IndexOf((PlotElement)this.grid);
        WindowContext.ExecuteCommand(new ChangeGridAction(index, grid), false);
    }

    void angularNumEdit_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();
        if (this.grid!.AngularResolution == (int)angularNumEdit.Value!)
            return;
        PolarGrid grid = (PolarGrid)this.grid!.Clone();
        grid.AngularResolution = (int)angularNumEdit.Value!;
        var multipleWEGrids = ApplicationController.GetInstance().Context.WEGrids;
        var index = multipleWEGrids.Grids.IndexOf((PlotElement)this.grid);
        WindowContext.ExecuteCommand(new ChangeGridAction(index, grid), false);
    }

    /// <summary>
    /// Shared by the four position and size edits, so a change to any one of them resends both
    /// corners.
    /// </summary>
    void posSizeNumEdit_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();

        // The edits hold pixels, and dividing by PixelsPerUnit gives plot units.
        var guiScale = PlotElement.PixelsPerUnit();

        var pos = new PointF(
            (float)posXNumEdit.Value! / guiScale,
            (float)posYNumEdit.Value! / guiScale);

        // The size edits hold width and height, so EndPt is StartPt plus the scaled size. With a
        // scale of 10, X 50 and width 200 give StartPt.X 5 and EndPt.X 25.
        var size = new PointF(
            (float)sizeXNumEdit.Value! / guiScale + pos.X,
            (float)sizeYNumEdit.Value! / guiScale + pos.Y);

        // проверяем, изменилось ли хоть что - нибудь
        if (
        (this.grid!.StartPt.X == pos.X) &&
        (this.grid!.StartPt.Y == pos.Y) &&
        (this.grid!.EndPt.X == size.X) &&
        (this.grid!.EndPt.Y == size.Y))
            return;

        // установка новых параметров
        var multipleWEGrids = ApplicationController.GetInstance().Context.WEGrids;
        var index = multipleWEGrids.Grids.IndexOf((PlotElement)this.grid);
        // The clone is only typed as PlotElement because StartPt and EndPt are the only members
        // set on it.
        PlotElement grid = this.grid!.Clone();

        grid.StartPt = pos;
        grid.EndPt = size;
        WindowContext.ExecuteCommand(new ChangeGridAction(index, grid), false);
    }
}
