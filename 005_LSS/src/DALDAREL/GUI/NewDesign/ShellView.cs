/*
 * Abstract Avalonia user-control base for shell views. Subclasses can override the virtual
 * Refresh, while OwnerWindow and WindowContext both return null.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;

namespace DALDAREL.GUI.NewDesign
{
    public abstract class ShellView : UserControl
    {
        public Window OwnerWindow => null;

        /// <summary>
        /// Refreshes children of shell view.
        /// </summary>
        public virtual void Refresh()
        {

        }

        public void RefreshAllDockWidgets()
        {
        }

        public WindowContext2 WindowContext => null;
    }
}
