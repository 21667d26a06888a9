/*
 * Scene commands view; IsStartMode is always false, and UpdateCommandListBinding does nothing.
 */
namespace LSS.GUI.NewDesign.SceneCommands;

public class SceneCommandsView : ShellView
{
    public bool IsStartMode => false;

    public void UpdateCommandListBinding()
    {
    }
}
