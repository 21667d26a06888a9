/*
 * Hosts the animation library control as a dockable strip-scene panel, opening its own help page
 * and passing control refreshes down to the nested library.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using LSS.GUI.AnimationLibrary;
using FenbeRa.GUIUtils;
using ReactiveUI;

namespace LSS.GUI.StripScenes;

public partial class StripSceneAnimationLibraryUC : DockWidget
{
    public StripSceneAnimationLibraryUC()
    {
        InitializeComponent();
    }

    public override bool IsHelpVisible => true;

    public AnimationLibraryUC AnimationLibraryUC => animationLibraryUC;

    public override void OnHelp()
    {
        GUIUtils.OpenUrl("docs/stripscene/animationlibrary/index.html", ParentWindow);
    }



    /// <summary>
    /// UpdateControls does nothing here except call the same method on the nested library control.
    /// </summary>
    public override void UpdateControls()
    {
        animationLibraryUC.UpdateControls();
    }
}
