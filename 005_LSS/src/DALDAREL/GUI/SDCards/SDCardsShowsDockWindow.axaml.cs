/*
 * Dock window whose content is a new SDCardsShowsUC created in the constructor.
 */
#pragma warning disable CS1591

namespace LSS.GUI.SDCards
{
    public class SDCardsShowsDockWindow : ParentDockWindow
    {
        public SDCardsShowsDockWindow()
        {
            this.Content = new SDCardsShowsUC();
        }

        public SDCardsBanksUC UC => (SDCardsBanksUC)Content;
    }//end class SDCardsShowsDockWindow
}
