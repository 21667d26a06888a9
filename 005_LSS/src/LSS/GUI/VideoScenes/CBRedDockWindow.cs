/*
 * Wraps a CBRedUC as a dock window's content and gives typed access to it through UC.
 */
using LSS.GUI.Tools;

namespace LSS.GUI.VideoScenes;

public class CBRedDockWindow: ParentDockWindow
{
    //********************************************************
    // constructor CBRedDockWindow
    //********************************************************
    public CBRedDockWindow()
    {
        Content = new CBRedUC();
    }
    //********************************************************
	// Property UC
    //********************************************************
    public CBRedUC UC => (CBRedUC)Content!;
} //****** End of Class CBRedDockWindow ******
