/*
 * A dock window that creates a ShowsUC as its content and, once it no longer has a dock parent,
 * removes all show tabs from that control.
 */
using Avalonia.Controls;

using Avalonia.Styling;
using NP.Ava.UniDock;

namespace LSS.GUI.MainWindow;

public class ShowsDockWindow : ParentDockWindow
{
    public ShowsDockWindow()
    {
        this.Content = new ShowsUC();
    }

    public ShowsUC ShowsUC => (ShowsUC)this.Content!;

    protected override void OnDockParentChanged()
    {
        if (this.DockParent == null)
        {
            if (this.ShowsUC != null)
            {
                this.ShowsUC.RemoveAllShowTabs();
            }
        }
    }
}
