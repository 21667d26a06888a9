/*
 * Dock window hosting a new SDCardUC, reachable through the typed UC property.
 */
#pragma warning disable CS1591

namespace LSS.GUI.SDCards
{
    public class SDCardsDockWindow : ParentDockWindow
    {
        public SDCardsDockWindow()
        {
            this.Content = new SDCardUC();
        }

        public SDCardUC UC => (SDCardUC)Content;
    }//end class SDCardsDockWindow
}
