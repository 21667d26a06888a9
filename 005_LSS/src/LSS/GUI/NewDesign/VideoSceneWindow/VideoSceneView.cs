namespace LSS.GUI.NewDesign.VideoSceneWindow;

// ***************************** Video Scene Screen of the shell **********************************
public class VideoSceneView : ShellView
{
}
