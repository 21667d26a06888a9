/*
 * Control that holds a settable PlotElement grid and refreshes its controls on demand.
 */
namespace LSS.GUI.Grids
{
    public interface IGridUC
    {
        PlotElement Grid { get; set; }

        void UpdateControls();
    }
}
