/*
 * Edits the settings of one FixedGrid through an Avalonia control: horizontal and vertical
 * resolution, the active flag and the lock-scaling flag. Each handler takes the write lock, finds
 * the grid's position in the application's grid list, clones the grid, changes one property on the
 * clone and submits a ChangeGridAction for that position. The held grid is never changed by the
 * handlers themselves. Resolution edits pass false to ExecuteCommand, while checkbox changes pass
 * true.
 */
using Avalonia.Controls;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.Grids
{
    public partial class DefaultGridUC : ChildWidget, IGridUC
    {
        /// <summary>
        /// The grid this control edits; the handlers only read it and build their changes on clones
        /// of it.
        /// </summary>
        FixedGrid grid;

        /// <summary>
        /// Leaves grid null, and the Grid setter never replaces a null grid, so a grid can only
        /// come from the other constructor.
        /// </summary>
        public DefaultGridUC()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The grid is stored before InitializeComponent runs.
        /// </summary>
        public DefaultGridUC(FixedGrid grid)
        {
            this.grid = grid;
            InitializeComponent();
        }

        public PlotElement Grid
        {
            get { return grid; }
            set
            {
                // Only a grid that is already set can be swapped for another; a null grid stays
                // null.
                if (grid == null)
                    return;
                // This is a reference comparison, so handing over the same object does nothing.
                // The cast throws if the value is not a FixedGrid.
                if (grid == (PlotElement)(FixedGrid)value)
                    return;
                grid = (FixedGrid)value;
            }
        }

        void horizontalNumEdit_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (!e.NewValue.HasValue)
                    return;

                // The decimal value is truncated toward zero, so 12.7 becomes 12. An unchanged
                // value sends no command.
                if (grid.HorizResolution == (int)e.NewValue.Value)
                    return;

                var stateManager = ApplicationController.GetInstance().Context.WEGrids;

                // The change is addressed by the grid's position in the shared list, which is
                // looked up inside the lock.
                int index = stateManager.Grids.IndexOf(grid);

                // The change goes on a copy, and the command carries that copy.
                FixedGrid newGrid = grid.Clone() as FixedGrid;
                newGrid.HorizResolution = (int)e.NewValue.Value;
                // With lock scaling on, both resolutions take the new value, so setting horizontal
                // to 20 also sets vertical to 20.
                if (newGrid.LockScalling)
                    newGrid.VertResolution = (int)e.NewValue.Value;

                this.WindowContext.ExecuteCommand(
                    new ChangeGridAction(index, newGrid),
                    false
                );
            }
        }

        void verticalNumEdit_ValueChanged(object? sender, NumericUpDownValueChangedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (!e.NewValue.HasValue)
                    return;

                if (grid.VertResolution == (int)e.NewValue.Value)
                    return;

                var stateManager = ApplicationController.GetInstance().Context.WEGrids;

                int index = stateManager.Grids.IndexOf(grid);

                FixedGrid newGrid = grid.Clone() as FixedGrid;
                newGrid.VertResolution = (int)e.NewValue.Value;
                // Mirrors the horizontal handler, so with lock scaling on vertical 15 also makes
                // horizontal 15.
                if (newGrid.LockScalling)
                    newGrid.HorizResolution = (int)e.NewValue.Value;

                this.WindowContext.ExecuteCommand(
                    new ChangeGridAction(index, newGrid),
                    false
                );
            }
        }

        void enableCheckbox_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                var stateManager = ApplicationController.GetInstance().Context.WEGrids;

                int index = stateManager.Grids.IndexOf(grid);

                FixedGrid newGrid = grid.Clone() as FixedGrid;

                // If the grid is already active, no command is sent.
                if (grid.IsActive)
                    return;

                newGrid.IsActive = true;

                this.WindowContext.ExecuteCommand(
                    new ChangeGridAction(index, newGrid),
                    true
                );
            }
        }

        void enableCheckbox_Unchecked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                var stateManager = ApplicationController.GetInstance().Context.WEGrids;

                int index = stateManager.Grids.IndexOf(grid);

                FixedGrid newGrid = grid.Clone() as FixedGrid;

                // If the grid is already inactive, no command is sent.
                if (!grid.IsActive)
                    return;

                newGrid.IsActive = false;

                this.WindowContext.ExecuteCommand(
                    new ChangeGridAction(index, newGrid),
                    true
                );
            }
        }

        void lockScallingCheckbox_Checked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                var stateManager = ApplicationController.GetInstance().Context.WEGrids;

                int index = stateManager.Grids.IndexOf(grid);

                FixedGrid newGrid = grid.Clone() as FixedGrid;

                // If scaling is already locked, no command is sent.
                if (grid.LockScalling)
                    return;

                newGrid.LockScalling = true;

                this.WindowContext.ExecuteCommand(
                    new ChangeGridAction(index, newGrid),
                    true
                );
            }
        }

        void lockScallingCheckbox_Unchecked(object? sender, Avalonia.Interactivity.RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                var stateManager = ApplicationController.GetInstance().Context.WEGrids;

                int index = stateManager.Grids.IndexOf(grid);

                FixedGrid newGrid = grid.Clone() as FixedGrid;

                // If scaling is already unlocked, no command is sent.
                if (!grid.LockScalling)
                    return;

                newGrid.LockScalling = false;

                this.WindowContext.ExecuteCommand(
                    new ChangeGridAction(index, newGrid),
                    true
                );
            }
        }
    }
}
