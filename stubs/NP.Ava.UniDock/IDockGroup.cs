// Stand-in for NP.Ava.UniDock's dock tree (IDockGroup, DockKind), written from the program's callers.
using System.Collections.Generic;

namespace NP.Ava.UniDock
{
    /// <summary>A node of the dock tree: a group of panels, or a panel (DockItem).</summary>
    public interface IDockGroup
    {
        string DockId { get; set; }

        /// <summary>The group this node sits in; null when it is not docked anywhere.</summary>
        IDockGroup DockParent { get; set; }

        IList<IDockGroup> DockChildren { get; }

        /// <summary>True while the node is shown in a window.</summary>
        bool IsDockVisible { get; }

        DockManager TheDockManager { get; set; }
    }

    /// <summary>Where a panel dropped on a group goes.</summary>
    public enum DockKind
    {
        Left,
        Top,
        Right,
        Bottom,
        Center
    }
}
