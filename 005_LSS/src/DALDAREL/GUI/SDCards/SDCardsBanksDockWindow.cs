/*
 * Dock window whose content is a new SDCardsBanksUC, created at construction.
 */
#pragma warning disable CS1591

namespace LSS.GUI.SDCards
{
    public class SDCardsBanksDockWindow : ParentDockWindow
    {
        public SDCardsBanksDockWindow()
        {
            this.Content = new SDCardsBanksUC();
        }

        /// <summary>
        /// The direct cast throws if Content is replaced by another type.
        /// </summary>
        public SDCardsBanksUC UC => (SDCardsBanksUC)Content;
    }//end class SDCardsBanksDockWindow
}
