/*
 * Hosts the editing panel for one custom grid, whose X and Y spacing patterns, position, size,
 * active flag and view mode the user can change. Each edit handler takes the write lock, finds the
 * held grid's index in the context's WEGrids collection, clones the grid, changes one setting on
 * the clone and runs a ChangeGridAction on the window context. The held grid itself is never
 * changed. UpdateControls reads the grid's AdvancedXError and AdvancedYError to colour both
 * pattern boxes and choose what the shared error line shows, and the focus handlers call it again.
 */
using System;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.LogicalTree;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Grids;

public partial class CustomGridUC : ChildWidget, IGridUC
{
    /// <summary>
    /// Grid being edited; null only after the parameterless constructor, and every handler
    /// dereferences it with the null-forgiving operator.
    /// </summary>
    CustomGridShape? grid;

    public CustomGridUC()
    {
        this.InitializeComponent();
    }

    public CustomGridUC(CustomGridShape grid)
    {
        // Assigned before InitializeComponent, so the grid is already set when the markup is
        // built.
        this.grid = grid;
        this.InitializeComponent();
    }

    public PlotElement Grid
    {
        get => grid!;
        // Replaces the held grid only when one is already set and the new value is a different
        // reference; when none is held, the value is ignored. The cast throws if value is not a
        // CustomGridShape.
        set
        {
            if (grid == null)
                return;

            if (grid == (CustomGridShape)value)
                return;

            grid = (CustomGridShape)value;
        }
    }

    public string ExampleToolTipLine1 => "Example of advanced pattern: 5 3x(10 4)";

    public string ExampleToolTipLine2 =>
        "The pattern will decode into \'5 10 4 10 4 10 4\', which are relative spaces";

    public string ExampleToolTipLine3 =>
        "between generated grid points";

    /// <summary>
    /// A non-empty error string marks a pattern as invalid and turns that box red. The focused
    /// box's error is shown, or its stale message is cleared once the error is gone. When neither
    /// box is focused and the error line is empty, the X error is written and then the Y error, so
    /// the Y message wins. For example, with both patterns bad and no focus, the line ends up
    /// showing AdvancedYError.
    /// </summary>
    public override void UpdateControls()
    {
        var normalBrush = new Avalonia.Media.SolidColorBrush(Avalonia.Media.Color.FromRgb(255, 64, 64));

        if (grid!.AdvancedXError != "")
            patternXTextbox!.Foreground = normalBrush;
        else
            patternXTextbox!.Foreground = Avalonia.Media.Brushes.White;

        if (grid!.AdvancedYError != "")
            patternYTextbox!.Foreground = normalBrush;
        else
            patternYTextbox!.Foreground = Avalonia.Media.Brushes.White;
        // This clearing step runs before the set steps below, so a focused box that still has an
        // error writes its message back straight away.
        if(grid?.AdvancedXError == "" && errorTextblock!.Text != "" && patternXTextbox!.IsFocused)
        {
            errorTextblock!.Text = "";
            errorTextblock!.Foreground = Avalonia.Media.Brushes.White;
        }
        if(grid?.AdvancedYError == "" && errorTextblock!.Text != "" && patternYTextbox!.IsFocused)
        {
            errorTextblock!.Text = "";
            errorTextblock!.Foreground = Avalonia.Media.Brushes.White;
        }

        if (grid!.AdvancedXError != "" && patternXTextbox!.IsFocused)
        {
            errorTextblock!.Text = grid.AdvancedXError;
            errorTextblock!.Foreground = normalBrush;
        }
        if (grid!.AdvancedYError != "" && patternYTextbox!.IsFocused)
        {
            errorTextblock!.Text = grid.AdvancedYError;
            errorTextblock!.Foreground = normalBrush;
        }
        if(
            !patternXTextbox!.IsFocused
            && !patternYTextbox!.IsFocused
            && errorTextblock!.Text == "")
        {
            if (grid!.AdvancedXError != "")
            {
                errorTextblock!.Text = grid.AdvancedXError;
                errorTextblock!.Foreground = normalBrush;
            }
            if (grid!.AdvancedYError != "")
            {
                errorTextblock!.Text = grid.AdvancedYError;
                errorTextblock!.Foreground = normalBrush;
            }
        }
    }

    void textbox_GotFocus(object? sender, GotFocusEventArgs e)
    {
        UpdateControls();
    }

    void textbox_LostFocus(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        UpdateControls();
    }

    void enableCheckbox_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            var gridsCollection = ApplicationController.GetInstance().Context.WEGrids;
            int index = gridsCollection.Grids.IndexOf(grid!);
            var newGrid = grid!.Clone() as CustomGridShape;
            // Returns without running a command when the grid is already active.
            if (newGrid!.IsActive == true)
                return;
            newGrid.IsActive = true;
            this.WindowContext.ExecuteCommand(new ChangeGridAction(index, newGrid), true);
        }
    }

    void enableCheckbox_Unchecked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            var gridsCollection = ApplicationController.GetInstance().Context.WEGrids;
            int index = gridsCollection.Grids.IndexOf(grid!);
            var newGrid = grid!.Clone() as CustomGridShape;
            if (newGrid!.IsActive == false)
                return;
            newGrid.IsActive = false;
            this.WindowContext.ExecuteCommand(new ChangeGridAction(index, newGrid), true);
        }
    }

    void viewModeCheckbox_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            var gridsCollection = ApplicationController.GetInstance().Context.WEGrids;
            int index = gridsCollection.Grids.IndexOf(grid!);
            var newGrid = grid!.Clone();
            // Here the original grid, not the clone, is tested; Line mode is set only when the
            // grid is not already in it.
            if (grid!.ViewModeIsLine == true)
                return;
            newGrid.ViewMode = GridViewMode.Line;
            this.WindowContext.ExecuteCommand(new ChangeGridAction(index, newGrid), true);
        }
    }

    void viewModeCheckbox_Unchecked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            var gridsCollection = ApplicationController.GetInstance().Context.WEGrids;
            int index = gridsCollection.Grids.IndexOf(grid!);
            var newGrid = grid!.Clone();
            if (grid!.ViewModeIsLine == false)
                return;
            // Unchecking the box switches the view mode to Circle.
            newGrid.ViewMode = GridViewMode.Circle;
            this.WindowContext.ExecuteCommand(new ChangeGridAction(index, newGrid), true);
        }
    }

    private void patternXTextbox_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        // Only changes to the text start an edit; every other property change is ignored.
        if (e.Property != TextBlock.TextProperty)
            return;

        using (LockManager.Instance.WriteLock())
        {
            // Returns when the text already equals the model's pattern, so no command runs for
            // that text.
            if (grid!.AdvancedX == patternXTextbox!.Text)
                return;
            var gridsCollection = ApplicationController.GetInstance().Context.WEGrids;
            int index = gridsCollection.Grids.IndexOf(grid!);
            CustomGridShape? newGrid = grid!.Clone() as CustomGridShape;
            // The raw text is stored even when it does not parse; the resulting error is what
            // UpdateControls later shows.
            newGrid!.AdvancedX = patternXTextbox.Text;
            this.WindowContext.ExecuteCommand(new ChangeGridAction(index, newGrid), false);
        }
    }

    private void patternYTextbox_PropertyChanged(object? sender, Avalonia.AvaloniaPropertyChangedEventArgs e)
    {
        if (e.Property != TextBlock.TextProperty)
            return;
        using (LockManager.Instance.WriteLock())
        {
            if (grid!.AdvancedY == patternYTextbox!.Text)
                return;
            var gridsCollection = ApplicationController.GetInstance().Context.WEGrids;
            int index = gridsCollection.Grids.IndexOf(grid!);
            CustomGridShape? newGrid = grid!.Clone() as CustomGridShape;
            newGrid!.AdvancedY = patternYTextbox.Text;
            this.WindowContext.ExecuteCommand(new ChangeGridAction(index, newGrid), false);
        }
    }

    private void posSizeNumEdit_ValueChanged(object? sender, Avalonia.Controls.NumericUpDownValueChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The editors hold pixel values, so each one is divided by pixels-per-unit to get grid
            // units. With 10 pixels per unit, posX 50 and sizeX 30 give a start X of 5 and an end
            // X of 8.
            float coordConvert = PlotElement.PixelsPerUnit();
            // Value!.Value throws if an editor is empty, because NumericUpDown.Value is a nullable
            // decimal.
            System.Drawing.PointF newStartPt = new System.Drawing.PointF((float)posXNumEdit!.Value!.Value / coordConvert, (float)posYNumEdit!.Value!.Value / coordConvert);
            // The end point is the start point plus the size, both in grid units.
            System.Drawing.PointF newEndPt = new System.Drawing.PointF(
                (float)sizeXNumEdit!.Value!.Value / coordConvert + newStartPt.X,
                (float)sizeYNumEdit!.Value!.Value / coordConvert+ newStartPt.Y);
            // Returns without a command when both points already match the grid's values.
            if (grid!.StartPt == newStartPt && grid!.StartPt == newStartPt && grid!.EndPt == newEndPt && grid!.EndPt == newEndPt)
                return;
            var gridsCollection = ApplicationController.GetInstance().Context.WEGrids;
            int index = gridsCollection.Grids.IndexOf(grid!);
            var newGrid = grid!.Clone();
            newGrid!.StartPt = newStartPt;
            newGrid!.EndPt = newEndPt;
            this.WindowContext.ExecuteCommand(new ChangeGridAction(index, newGrid), false);
        }
    }

}
