// Stand-in for NP.Ava.UniDock's dock tree (IDockGroup, DockKind, IRemovable), written from the program's callers.
using System;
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

    /// <summary>A node that can be taken out of the layout, telling its listeners when it is.</summary>
    public interface IRemovable
    {
        event Action<IRemovable> RemoveEvent;

        void Remove();
    }
}
