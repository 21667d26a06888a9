/*
 * Makes CopyableItem a project-wide alias; Duplicate builds a fresh SceneCopy filled through the
 * inherited Copy method.
 */
global using CopyableItem = SceneCopy;
public sealed class SceneCopy : SceneData
{
    public SceneCopy()
    {
    }

    public SceneCopy(int dmxAddress, bool isEnabled, IEditCommand command) : base(dmxAddress, isEnabled, command)
    {
    }

    public SceneCopy Duplicate()
    {
        var c = new SceneCopy();
        c.Copy(this);
        return c;
    }
}
