/*
 * A dock window that creates a strip-scene editor control as its content and returns that same
 * control, cast back, through UC.
 */
using Avalonia.Controls;
using Avalonia.Markup.Xaml;

namespace LSS.GUI.StripScenes;

public class StripSceneEditorDockWindow : ParentDockWindow
{
    public StripSceneEditorDockWindow()
    {
        Content = new StripSceneEditorUC();
    }

    public StripSceneEditorUC UC =>
               (StripSceneEditorUC)Content;
}
