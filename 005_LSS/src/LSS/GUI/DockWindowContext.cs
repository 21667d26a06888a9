/*
 * Holds a mutable list of dock item entries inside a ReactiveUI object.
 */
using Avalonia.Controls;
using Avalonia.Threading;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LSS.GUI
{
    public class DockWindowContext : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// A plain field, so adding or replacing entries raises no property-change notification.
        /// </summary>
        public IList<DockItemInfo> dockPath = new List<DockItemInfo>();
    }

}
