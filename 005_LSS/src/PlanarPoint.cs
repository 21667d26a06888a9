/// <summary>
/// Mutable pair of float coordinates, X and Y, defaulting to zero.
/// </summary>
public struct PlanarPoint
{
    public float X;
    public float Y;

    public PlanarPoint()
    {
        X = 0f;
        Y = 0f;
    }

    public PlanarPoint(float x, float y)
    {
        X = x;
        Y = y;
    }
}
