/*
 * A dock window that creates a strip-scene settings control as its content and returns that
 * control, cast back, through UC.
 */
namespace LSS.GUI.StripScenes;

using Avalonia.Controls;
using Avalonia.Markup.Xaml;
using FenbeRa.GUIUtils;
using ReactiveUI;


public class StripSceneSettingsDockWindow : ParentDockWindow
{
    public StripSceneSettingsDockWindow()
    {
        Content = new StripSceneSettingsUC();
    }

    public StripSceneSettingsUC UC =>
               (StripSceneSettingsUC)Content;
}
