namespace LSS.GUI;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Layout;
using Avalonia.Media;

using ReactiveUI;

using LSS;

using NP.Ava.UniDock;
using NP.Ava.Visuals;
using NP.Ava.Visuals.Behaviors;

/// <summary>
/// Data Structure used by the Dock Item behaviors to assimilate a Data Instance Control back into position after
/// it is docked
/// </summary>
public struct DockItemInfo
{
    public IDockGroup? parent = null;
    public int index = -1;
    public Orientation orientation = Orientation.Horizontal;
    /// <summary>
    /// Height defaults to one star share.
    /// </summary>
    public GridLength height = new GridLength(1, GridUnitType.Star);

    /// <summary>
    /// Needed so new DockItemInfo() runs the field initializers; default(DockItemInfo) and array
    /// slots skip them, giving index 0 and a null parent.
    /// </summary>
    public DockItemInfo() { }

    public DockItemInfo(
        IDockGroup parent,
        int index,
        Orientation orientation,
        GridLength height)
    {
        this.parent = parent;
        this.index = index;
        this.orientation = orientation;
        this.height = height;
    }
}
