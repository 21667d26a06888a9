
/*
 * Dock window holding a CBSettingsUC, created in the constructor and read back through UC.
 */
namespace LSS.GUI.VideoScenes;

public class CBSettingsDockWindow: ParentDockWindow
{
    //********************************************************
    // constructor CBSettingsDockWindow
    //********************************************************
    public CBSettingsDockWindow()
    {
        // Content is set only here; UC relies on it staying a CBSettingsUC.
        Content = new CBSettingsUC();
    }
    //********************************************************
	// Property UC
    //********************************************************
    public CBSettingsUC UC => (CBSettingsUC)Content!;
} //****** End of Class CBSettingsDockWindow ******
