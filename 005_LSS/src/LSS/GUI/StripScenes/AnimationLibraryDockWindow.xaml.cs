/*
 * Hosts the strip scene animation library control as a dock window's content and exposes it as its
 * own type.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using FenbeRa.GUIUtils;
using Window = Avalonia.Controls.Window;
using LSS.Data.Scenes.StripScene;

namespace LSS.GUI.StripScenes;

public class AnimationLibraryDockWindow : ParentDockWindow
{
    public AnimationLibraryDockWindow()
    {
        Content = new StripSceneAnimationLibraryUC();
    }

    /// <summary>
    /// The cast relies on Content still being the control set in the constructor.
    /// </summary>
    public StripSceneAnimationLibraryUC LibraryView => (StripSceneAnimationLibraryUC)Content;
}
