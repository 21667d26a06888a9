/// <summary>
/// Single shared ScenePreview named Off, reached only through GetInstance.
/// </summary>
public sealed class OffOption : ScenePreview
{
    private static readonly OffOption instance = new OffOption();
    private OffOption()
    {
        Name = "Off";
    }

    public static OffOption GetInstance()
    {
        return instance;
    }
}
