/*
 * Undoable toggle of one scene element's InvertY flag, also reachable under the two alias names
 * declared here. Execute and InvExecute do the same flip, because flipping twice restores the
 * flag, so no original value needs storing. After each flip the scene configuration is rebuilt and
 * the visible view is refreshed.
 */
global using ChangeInvertYESCommand = InvertYAction;
global using InvertYElementAction = InvertYAction;
using System;



public sealed class InvertYAction : CommandBase2
{
    /// <summary>
    /// Stays -1 from the parameterless constructor until Copy sets it; Execute and InvExecute need
    /// a valid index into scene.Elements.
    /// </summary>
    private int elementIndex = -1;
    public InvertYAction()
    {

    }
    public InvertYAction(int a)
    {
        elementIndex = a;
    }

    public override String TypeName => "InvertYForVideoElement";
    public override ActionKind ActionType => ActionKind.Edit;
    public override String GenerateDescription(MainViewModel main)
    {
        return "Invert X";
    }
    public override void Clear()
    {
        elementIndex = -1;
    }
    public override void Copy(CommandBase2 a)
    {
        Clear();
        InvertYAction b = (InvertYAction)a;
        elementIndex = b.elementIndex;
    }
    public override CommandBase2 Clone()
    {
        var result = new InvertYAction();
        result.Copy(this);
        return result;
    }

    public override void Execute(MainViewModel main)
    {
        var scene = main.VideoSceneForEdit;
        SceneElement element = scene.Elements[elementIndex];
        element.InvertY = !element.InvertY;
        // Rebuilt after the flip, so the rebuild sees the new flag value.
        scene.ForceConfigurationRebuild();

        // With a shell window, only an active VideoSceneView is refreshed; without one, the last
        // opened window, if any, updates its controls.
        var shellWindow = main.NewShellWindow;
        if (shellWindow != null)
        {
            var videoScene = shellWindow.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView;
            if (videoScene != null)
            {
                videoScene.Refresh();
            }
        }
        else
        {
            main.LastOpenedWindow?.UpdateControls();
        }
    }

    public override void InvExecute(MainViewModel main)
    {
        var scene = main.VideoSceneForEdit;
        SceneElement element = scene.Elements[elementIndex];
        element.InvertY = !element.InvertY;
        scene.ForceConfigurationRebuild();

        var shellWindow = main.NewShellWindow;
        if (shellWindow != null)
        {
            var videoScene = shellWindow.ActiveView as LSS.GUI.NewDesign.VideoSceneWindow.VideoSceneView;
            if (videoScene != null)
            {
                videoScene.Refresh();
            }
        }
        else
        {
            main.LastOpenedWindow?.UpdateControls();
        }
    }
    /// <summary>
    /// Compares type names only, so actions on different elements also match.
    /// </summary>
    public override bool CompareProperty(CommandBase2 a)
    {
        CommandBase2 b = a;
        var result = b.TypeName == TypeName;
        return result;
    }
}
