/*
 * Dock window that creates a SelectionGroupsUC as its content and returns it through a typed
 * property.
 */
using Avalonia.Layout;
using FenbeRa;
using Spectra;

namespace LSS.GUI.StripScenes
{
    public class SelectionGroupsDockWindow : ParentDockWindow
    {
        public SelectionGroupsDockWindow()
        {
            Content = new SelectionGroupsUC();
        }

        public SelectionGroupsUC UC
        {
            get
            {
                // The explicit cast throws if Content is later replaced by something other than a
                // SelectionGroupsUC.
                return (SelectionGroupsUC)Content;
            }
        }
    }
}
