/*
 * Multi scene view whose Workspace property always returns null.
 */
namespace LSS.GUI.NewDesign.MultiSceneWindow;

// ***************************** Main Multi Scene Screen **********************************
public class MultiSceneView : ShellView
{
    public MultiSceneWindowModel? Workspace => null;
}
