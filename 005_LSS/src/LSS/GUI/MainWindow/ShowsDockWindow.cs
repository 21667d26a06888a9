/*
 * A dock window whose content is a ShowsUC; it clears every show tab once the window is left
 * without a dock parent.
 */
namespace LSS.GUI.MainWindow
{
    public class ShowsDockWindow : ParentDockWindow
    {        

        public ShowsDockWindow()
        {
            Content = new ShowsUC();
        }

        public ShowsUC ShowsUC
        {
            get { return (ShowsUC)Content; }
        }

        protected override void OnDockParentChanged()
        {
            // Only a null dock parent triggers the cleanup; a move to another parent keeps the
            // tabs.
            if (this.DockParent != null)
                return;

            if (this.ShowsUC != null)
                this.ShowsUC.RemoveAllShowTabs();
        }
    }
}
