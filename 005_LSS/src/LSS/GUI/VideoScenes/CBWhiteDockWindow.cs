/*
 * Hosts a new CBWhiteUC as this dock window's content and exposes it, typed, through UC.
 */
using Avalonia.Controls;


namespace LSS.GUI.VideoScenes
{
    public class CBWhiteDockWindow : ParentDockWindow
    {
        public CBWhiteDockWindow()
        {
            Content = new CBWhiteUC();
        }

        public CBWhiteUC UC => (CBWhiteUC)Content!;
    }
}
