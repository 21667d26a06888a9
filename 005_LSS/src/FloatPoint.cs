/// <summary>
/// Holds a pair of single-precision coordinates, defaulting to the origin.
/// </summary>
public struct FloatPoint
{
    public float X;
    public float Y;

    public FloatPoint()
    {
        X = 0f;
        Y = 0f;
    }

    public FloatPoint(float p_x, float p_y)
    {
        X = p_x;
        Y = p_y;
    }
}
