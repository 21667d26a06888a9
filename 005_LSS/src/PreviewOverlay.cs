/// <summary>
/// The marks laid over the preview beside the scene: the path of strips shown connected, by its id
/// (-1 for none).
/// </summary>
public sealed class PreviewOverlay
{
    private long connStripsPath = -1;

    public void SetConnStripsPath(long pathId)
    {
        connStripsPath = pathId;
    }
}
