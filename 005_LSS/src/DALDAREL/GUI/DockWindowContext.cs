using System.Collections.Generic;

namespace DALDAREL.GUI
{
    public class DockWindowContext : ReactiveUI.ReactiveObject
    {
        /// <summary>
        /// A plain field, so changes to it raise no property notifications.
        /// </summary>
        public IList<DockItemInfo> dockPath = new List<DockItemInfo>(); // Describes the path to the element
        
    }
}
