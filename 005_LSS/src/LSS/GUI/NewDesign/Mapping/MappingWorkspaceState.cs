/*
 * Holds the selected grid, the selected strip row and the device detail mode as plain fields, with
 * no change notification. SelectGrid leaves SelectedGrid untouched, and StripRows builds a new
 * empty list on every read.
 */
using Avalonia.Collections;

namespace LSS.GUI.NewDesign.Mapping;

public class MappingWorkspaceState
{
    MappingStripRow? selectedStripRow;

    PlotElement? selectedGrid;

    public void SelectGrid(PlotElement grid)
    {
    }

    public PlotElement? SelectedGrid { get => selectedGrid; set => selectedGrid = value; }
    public MappingStripRow? SelectedStripRow { get => selectedStripRow; set => selectedStripRow = value; }

    // The part of the selected device the detail pane shows (SelectDetailModeAction).
    public MappingDeviceDetailMode DeviceDetailMode { get; set; }

    public AvaloniaList<MappingStripRow> StripRows { get => new(); }

}
