/*
 * Records where a dock item sits: its parent group, its position in that group, its orientation
 * and its height. The defaults are no parent, index -1, horizontal and one star.
 */
using Avalonia.Data;
using Avalonia.Layout;
using Avalonia.Controls;
using Avalonia.Media;

using ReactiveUI;

using NP.Ava.UniDock;

namespace LSS.GUI
{
    public struct DockItemInfo
    {
        public IDockGroup? parent = null;
        public int index = -1;
        public Orientation orientation = Orientation.Horizontal;

        public GridLength height = new GridLength(1, GridUnitType.Star);
        /// <summary>
        /// Runs the field initializers for new DockItemInfo(), but default(DockItemInfo) bypasses
        /// them and gives index 0.
        /// </summary>
        public DockItemInfo()
        {
        }

        public DockItemInfo(IDockGroup? parent, int index, Orientation orientation, GridLength height)
        {
            this.parent = parent;
            this.index = index;
            this.orientation = orientation;
            this.height = height;
        }
    }

}
