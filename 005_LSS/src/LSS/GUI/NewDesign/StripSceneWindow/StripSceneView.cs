namespace LSS.GUI.NewDesign.StripSceneWindow;

// ***************************** Strip Scene Screen of the shell **********************************
public class StripSceneView : ShellView
{
}
