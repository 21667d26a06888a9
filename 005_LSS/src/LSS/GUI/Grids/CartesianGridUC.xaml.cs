/*
 * Edits one Cartesian grid from a panel of checkboxes and numeric fields. Each handler takes the
 * shared write lock, finds the grid's index in the application's grid list, clones the grid,
 * changes one setting on the clone and passes the clone with that index to the window as a
 * ChangeGridAction, so the held grid object is not changed here. Handlers return early when the
 * grid already has the requested value. Checkbox handlers pass true with the command and numeric
 * handlers pass false. Every handler dereferences the grid field, so it must be set through the
 * grid-taking constructor first.
 */
namespace LSS.GUI.Grids;

public partial class CartesianGridUC : ChildWidget, IGridUC {
    public CartesianGridUC() {
        InitializeComponent();
    }

    /// <summary>
    /// Set only by the second constructor or replaced through Grid; stays null after the
    /// parameterless constructor.
    /// </summary>
    CartesianGrid? grid;
    public CartesianGridUC(CartesianGrid grid) {
        this.grid = grid;
        InitializeComponent();
    }


    /// <summary>
    /// The setter only replaces an existing grid: while the field is null it returns without
    /// assigning. A value that is not a CartesianGrid makes the cast throw.
    /// </summary>
    public PlotElement? Grid {
        get => grid;
        set {
            if (grid == null)
                return;

            if (grid == (CartesianGrid) value!)
                return;

            grid = (CartesianGrid) value!;
        }
    }

    /// <summary>
    /// The index and clone are computed before the early-return check, so they are discarded when
    /// the grid's ViewModeIsLine is already set.
    /// </summary>
    private void viewModeCheckbox_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) {
            var context = ApplicationController.GetInstance().Context.WEGrids;
            var ind = context.Grids.IndexOf(grid!);
            var g = grid!.Clone() as CartesianGrid;
            if (grid!.ViewModeIsLine) 
                return;
            g!.ViewMode = GridViewMode.Honeycomb;

            this.WindowContext.ExecuteCommand(
                new ChangeGridAction(ind, g), true
                );

        }
    }

    /// <summary>
    /// Mirrors the checked handler: returns when ViewModeIsLine is not set, otherwise switches the
    /// clone to CartesianWithLe.
    /// </summary>
    private void viewModeCheckbox_Unchecked(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) {
            var context = ApplicationController.GetInstance().Context.WEGrids;
            var ind = context.Grids.IndexOf(grid!);
            var g = grid!.Clone() as CartesianGrid;
            if (!grid!.ViewModeIsLine)
                return;
            g!.ViewMode = GridViewMode.CartesianWithLe;

            this.WindowContext.ExecuteCommand(
                new ChangeGridAction(ind, g), true
                );
        }
    }




    /// <summary>
    /// Both sides are truncated to int before comparing, so a new value of 10.7 against a
    /// resolution of 10 counts as unchanged and issues no command.
    /// </summary>
    private void horizontalNumEdit_ValueChanged(object? sender, Avalonia.Controls.NumericUpDownValueChangedEventArgs e) {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) {
            if ((int) grid!.HorizResolution == (int) e.NewValue!)
                return;

            var context = ApplicationController.GetInstance().Context.WEGrids;
            var ind = context.Grids.IndexOf(grid!);
            var g = grid!.Clone() as CartesianGrid;

            g!.HorizResolution = (int) e.NewValue!;
            // With LockScalling on, both resolutions take the new value, e.g. a horizontal edit to
            // 20 also sets the vertical resolution to 20.
            if(g.LockScalling)
                g.VertResolution = (int)e.NewValue!;

            this.WindowContext.ExecuteCommand(
                new ChangeGridAction(ind, g), false);
        }
    }


    private void verticalNumEdit_ValueChanged(object? sender, Avalonia.Controls.NumericUpDownValueChangedEventArgs e) {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) {
            // Same truncating comparison as the horizontal handler; the lock then copies the value
            // to the horizontal resolution.
            if ((int) grid!.VertResolution == (int) e.NewValue!)
                return;
            var context = ApplicationController.GetInstance().Context.WEGrids;
            var ind = context.Grids.IndexOf(grid!);
            var g = grid!.Clone() as CartesianGrid;
            g!.VertResolution = (int) e.NewValue!;
            if (g.LockScalling)
                g.HorizResolution = (int) e.NewValue!;
            this.WindowContext.ExecuteCommand(
                new ChangeGridAction(ind, g), false
                );
        }
    }

    private void enableCheckbox_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) {
            var context = ApplicationController.GetInstance().Context.WEGrids;
            var ind = context.Grids.IndexOf(grid!);
            var g = grid!.Clone() as CartesianGrid;
            // Returns when the grid is already active, so a checkbox set to match the current
            // state issues no command.
            if (grid!.IsActive)
                return;
            g!.IsActive = true;
            this.WindowContext.ExecuteCommand(
                new ChangeGridAction(ind, g), true
                );
        }
    }

    private void enableCheckbox_Unchecked(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) {
            var context = ApplicationController.GetInstance().Context.WEGrids;
            var ind = context.Grids.IndexOf(grid!);
            var g = grid!.Clone() as CartesianGrid;
            if (!grid!.IsActive)
                return;
            g!.IsActive = false;
            this.WindowContext.ExecuteCommand(
                new ChangeGridAction(ind, g), true
                );
        }
    }


    /// <summary>
    /// Only the flag changes here; resolutions are synced on the next numeric edit, not when the
    /// lock is switched on.
    /// </summary>
    private void lockScallingCheckbox_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) {
            var context = ApplicationController.GetInstance().Context.WEGrids;
            var ind = context.Grids.IndexOf(grid!);
            var g = grid!.Clone() as CartesianGrid;
            if (grid!.LockScalling)
                return;
            g!.LockScalling = true;
            this.WindowContext.ExecuteCommand(
                new ChangeGridAction(ind, g), true
                );
        }
    }

    private void lockScallingCheckbox_Unchecked(object? sender, Avalonia.Interactivity.RoutedEventArgs e) {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) {
            var context = ApplicationController.GetInstance().Context.WEGrids;
            var ind = context.Grids.IndexOf(grid!);
            var g = grid!.Clone() as CartesianGrid;
            if (!grid!.LockScalling)
                return;
            g!.LockScalling = false;
            this.WindowContext.ExecuteCommand(
                new ChangeGridAction(ind, g), true
                );
        }
    }

    /// <summary>
    /// Shared by the position and size fields: all four values are read on each change, so any one
    /// edit rebuilds both points.
    /// </summary>
    private void posSizeNumEdit_ValueChanged(object? sender, Avalonia.Controls.NumericUpDownValueChangedEventArgs e) {
        using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock()) { 
            // Field values are in pixels; dividing by this factor converts them to grid units.
            var v = PlotElement.PixelsPerUnit();
            System.Drawing.PointF pt = new System.Drawing.PointF(
                (float)posXNumEdit.Value! / v, (float)posYNumEdit.Value! / v);

            // The end point is start plus size, e.g. with 50 pixels per unit, posX 100 and sizeX
            // 200 give StartPt.X 2 and EndPt.X 6.
            System.Drawing.PointF ptSz = new System.Drawing.PointF(
                (float)sizeXNumEdit.Value! / v + pt.X, (float)sizeYNumEdit.Value! / v + pt.Y
            );

            // Exact float comparison of all four coordinates decides whether anything changed.
            if (grid!.StartPt.X == pt.X && grid.StartPt.Y == pt.Y && grid.EndPt.X == ptSz.X && grid.EndPt.Y == ptSz.Y)
                return;
            var context = ApplicationController.GetInstance().Context.WEGrids;
            var ind = context.Grids.IndexOf(grid!);
            // The clone is not cast, so only StartPt and EndPt are set on it.
            var g = grid!.Clone();
            g.StartPt = pt;
            g.EndPt = ptSz;

            this.WindowContext.ExecuteCommand(
                new ChangeGridAction(ind, g), false
                );
        }
    }

}
