/// <summary>
/// Stores a point as a float X/Y position with four colour bytes and a mode byte; the two-argument
/// constructor sets all five bytes to zero. The implicit conversion from Vertex maps its White
/// channel to Alpha and its Brightness to Mode. Clone builds a new value from every field.
/// </summary>
public struct PointStyle
{
    public float X;
    public float Y;
    public byte Red;
    public byte Green;
    public byte Blue;
    public byte Alpha;
    public byte Mode;

    public PointStyle(float x, float y)
    {
        X = x;
        Y = y;
        Red = 0;
        Green = 0;
        Blue = 0;
        Alpha = 0;
        Mode = 0;
    }

    public PointStyle(float x, float y, byte red, byte green, byte blue, byte alpha, byte mode)
    {
        X = x;
        Y = y;
        Red = red;
        Green = green;
        Blue = blue;
        Alpha = alpha;
        Mode = mode;
    }

    public static implicit operator PointStyle(Vertex src)
    {
        return new PointStyle(src.X, src.Y, src.Red, src.Green, src.Blue, src.White, src.Brightness);
    }

    public PointStyle Clone()
    {
        return new PointStyle(X, Y, Red, Green, Blue, Alpha, Mode);
    }
}
