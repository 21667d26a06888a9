/// <summary>
/// Point with colour; the one-position constructor leaves all colour bytes and mode at zero.
/// </summary>
public struct Vertex {
    public float X;
    public float Y;

    public byte Red;
    public byte Green;
    public byte Blue;
    public byte Alpha;
    public byte Mode;

    public Vertex(float x, float y) {
        X = x;
        Y = y;
        Red = 0;
        Blue = 0;
        Green = 0;
        Alpha = 0;
        Mode = 0;
    }

    public Vertex(float x, float y, byte red, byte green, byte blue, byte alpha, byte mode) {
        X = x;
        Y = y;
        Red = red;
        Blue = blue;
        Green = green;
        Mode = mode;
        Alpha = alpha;
    }

    // The names the callers of the LED point use (PointSeries, StripPath, LedStrip and a.cs call it
    // PositionedColor, issue 6): the white channel and the brightness are Alpha
    // and Mode (ColorRGBW takes them fourth and fifth, as VertexSample and PixelSample read them).
    public byte White { get => Alpha; set => Alpha = value; }
    public byte Brightness { get => Mode; set => Mode = value; }
    public Vertex Copy() => Duplicate();

    public Vertex Duplicate() {
        return new Vertex(X, Y, Red, Green, Blue, Alpha, Mode);
    }

    public override string ToString() {
        return $"[{X}, {Y}], [{Red}, {Green}, {Blue}, {Alpha}, {Mode}]";
    }
}
