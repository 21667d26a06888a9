/*
 * Hosts a CBGreenUC as the content of a dock window and gives typed access to it through UC.
 */
using LSS.GUI.Tools;

namespace LSS.GUI.VideoScenes;

public class CBGreenDockWindow: ParentDockWindow
{
    //********************************************************
    // constructor CBGreenDockWindow
    //********************************************************
    public CBGreenDockWindow()
    {
        Content = new CBGreenUC();
    }
    //********************************************************
	// Property UC
    //********************************************************
    public CBGreenUC UC
    {
        // The cast throws if Content was later set to another type.
        get => (CBGreenUC)Content!;
    }
} //****** End of Class CBGreenDockWindow ******
