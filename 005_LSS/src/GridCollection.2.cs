/*
 * Keeps an ordered list of snapping grids behind one on/off switch and serves as a workspace
 * module. The snap methods walk the list from last to first and stop at the first active grid
 * whose TrySnapToGrid succeeds, so list order sets priority. When the switch is off, they leave
 * coordinates untouched. Add, insert, remove and clear raise a Grids change, Save writes each grid
 * as a "Grid" plugin element, and Load and Copy replace the contents.
 */
using System.Linq;
using System.Reflection;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;

// A list of grids that can be enabled/disabled, saved to a XmlSaveFile
// and loaded from a XmlLoadFile
public sealed class GridCollection : ReactiveObject, IModule
{
    private bool gridsEnabled;
    private AvaloniaList<PlotElement> grids = new AvaloniaList<PlotElement>();

    public GridCollection()
    {
    }

    public string Name
    {
        get { return "Grids"; }
    }

    public AvaloniaList<PlotElement> Grids
    {
        get { return grids; }
    }

    /// <summary>
    /// A real change also raises notifications for GridsEnabledReadonly and GridsEnabledLabel,
    /// since both read the same field. Setting the current value raises none.
    /// </summary>
    public bool GridsEnabled
    {
        get { return gridsEnabled; }
        set
        {
            if (gridsEnabled == value)
                return;

            gridsEnabled = value;
            this.RaisePropertyChanged("GridsEnabled");
            this.RaisePropertyChanged("GridsEnabledReadonly");
            this.RaisePropertyChanged("GridsEnabledLabel");
        }
    }

    public bool GridsEnabledReadonly
    {
        get { return gridsEnabled; }
    }

    public string GridsEnabledLabel
    {
        get { return gridsEnabled ? "Is On" : "Is Off"; }
    }

    public int DefaultGridIndex
    {
        get { return 0; }
    }

    /// <summary>
    /// Returns the first grid, or null when the list is empty.
    /// </summary>
    public PlotElement DefaultGrid
    {
        get
        {
            if (DefaultGridIndex < grids.Count)
                return grids[DefaultGridIndex];
            return null;
        }
    }

    /// <summary>
    /// IModule hooks that have nothing to do for grids.
    /// </summary>
    public void Init()
    {
    }

    public void CloseSoftware()
    {
    }

    public void Preclear()
    {
    }

    // the last added grid that snaps wins
    public void ApplyGrids(ref float x, ref float y, float snapDistance)
    {
        // Inactive grids are passed over without calling TrySnapToGrid.
        if (!gridsEnabled)
            return;

        foreach (PlotElement grid in Enumerable.Reverse(grids))
        {
            if (grid.IsActive && grid.TrySnapToGrid(ref x, ref y, snapDistance))
                return;
        }
    }

    /// <summary>
    /// Tries the point (x, 0) and keeps only the resulting x. The local y is thrown away, so the
    /// caller's y coordinate plays no part.
    /// </summary>
    public void ApplyGridsX(ref float x, float snapDistance)
    {
        if (!gridsEnabled)
            return;

        float y = 0f;
        foreach (PlotElement grid in Enumerable.Reverse(grids))
        {
            if (grid.IsActive && grid.TrySnapToGrid(ref x, ref y, snapDistance))
                return;
        }
    }

    /// <summary>
    /// Mirror of ApplyGridsX: snaps the point (0, y) and keeps only y.
    /// </summary>
    public void ApplyGridsY(ref float y, float snapDistance)
    {
        if (!gridsEnabled)
            return;

        float x = 0f;
        foreach (PlotElement grid in Enumerable.Reverse(grids))
        {
            if (grid.IsActive && grid.TrySnapToGrid(ref x, ref y, snapDistance))
                return;
        }
    }

    // The names the strip editor tools and commands give ApplyGrids (snap a point to the first
    // active grid that takes it, last grid first), ApplyGridsX/Y, AddGrid and RemoveGridAt.
    public void Snap(ref float x, ref float y, float snapDistance) => ApplyGrids(ref x, ref y, snapDistance);
    public void SnapToGrid(ref float x, ref float y, float snapDistance) => ApplyGrids(ref x, ref y, snapDistance);
    public void Trackdown(ref float x, ref float y, float snapDistance) => ApplyGrids(ref x, ref y, snapDistance);
    public void Adjust(ref float x, ref float y, float snapDistance) => ApplyGrids(ref x, ref y, snapDistance);
    public void AlignToGridsEx(ref float x, ref float y, float snapDistance) => ApplyGrids(ref x, ref y, snapDistance);
    public void SetNearestPoints(ref float x, ref float y, float snapDistance) => ApplyGrids(ref x, ref y, snapDistance);
    public void GetNearestPoint(ref float x, ref float y, float snapDistance) => ApplyGrids(ref x, ref y, snapDistance);
    public void DoMagneticForSegmentEndpoint(ref float x, ref float y, float snapDistance) => ApplyGrids(ref x, ref y, snapDistance);
    public void ApplyToActiveGrid(ref float x, ref float y, float snapDistance) => ApplyGrids(ref x, ref y, snapDistance);
    public void ReorderPoints(ref float x, ref float y, float snapDistance) => ApplyGrids(ref x, ref y, snapDistance);
    public void ReorderPointsX(ref float x, float snapDistance) => ApplyGridsX(ref x, snapDistance);
    public void ReorderPointsY(ref float y, float snapDistance) => ApplyGridsY(ref y, snapDistance);
    public void add(PlotElement grid) => AddGrid(grid);
    public void Add(PlotElement grid) => AddGrid(grid);
    public void RemoveGrid(int index) => RemoveGridAt(index);
    // The short names of AddGridAction, RemoveGridAction, MainWindow and WorkspaceLoader.2 (jty
    // where WorkspaceLoader has AddGrid).
    public void jpo(PlotElement grid) => AddGrid(grid);
    public void jty(PlotElement grid) => AddGrid(grid);
    public void jpq(int index) => RemoveGridAt(index);
    public void jpp(int index, PlotElement grid) => InsertGrid(index, grid);

    /// <summary>
    /// Each list edit also raises a change for the Grids property itself, on top of the list's own
    /// collection notifications.
    /// </summary>
    public void AddGrid(PlotElement grid)
    {
        grids.Add(grid);
        this.RaisePropertyChanged("Grids");
    }

    public void InsertGrid(int index, PlotElement grid)
    {
        grids.Insert(index, grid);
        this.RaisePropertyChanged("Grids");
    }

    public void RemoveGridAt(int index)
    {
        grids.RemoveAt(index);
        this.RaisePropertyChanged("Grids");
    }

    public void Clear()
    {
        grids.Clear();
        this.RaisePropertyChanged("Grids");
    }

    public void Save(XmlSaveFile file, XmlElement element)
    {
        foreach (PlotElement grid in grids)
        {
            PluginUtils.SavePlugin("Grid", grid, file, element);
        }
    }

    /// <summary>
    /// Clear runs first, so a node whose children all fail to load leaves the list empty. Child
    /// nodes that TryToLoadPlugin rejects are skipped, and the rest are added in document order
    /// straight to the list, without a Grids property notification.
    /// </summary>
    public void Load(XmlLoadFile file, XmlNode node)
    {
        Clear();
        foreach (XmlNode child in node.ChildNodes)
        {
            if (!PluginUtils.TryToLoadPlugin("Grid", file, child, typeof(PlotElement), Assembly.GetExecutingAssembly(), out IPlugin plugin))
                continue;

            grids.Add((PlotElement)plugin);
        }
    }

    /// <summary>
    /// module must be a GridCollection, because otherwise the as-cast gives null and the loop
    /// throws after this list has already been cleared. Each of its grids is added as grid.Clone(),
    /// in order. Its GridsEnabled value is not taken over.
    /// </summary>
    public void Copy(IModule module)
    {
        Clear();
        GridCollection other = module as GridCollection;
        foreach (PlotElement grid in other.Grids)
        {
            grids.Add(grid.Clone());
        }
    }

    /// <summary>
    /// The main window's question before it closes: whether the workspace the grids belong to
    /// holds unsaved changes (Workspace2.IsChanged).
    /// </summary>
    public System.Threading.Tasks.Task<bool> HaveChangesAsync()
    {
        // Reports false when there is no application context or no workspace.
        return System.Threading.Tasks.Task.FromResult(ApplicationHost.GetInstance().Context?.Workspace?.IsChanged ?? false);
    }
}
