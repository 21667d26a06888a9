global using CopyableItem = SceneCopy;
public sealed class SceneCopy : SceneData
{
    public SceneCopy Duplicate()
    {
        // Gives a typed copy, filled through the base Copy.
        var c = new SceneCopy();
        c.Copy(this);
        return c;
    }
}
