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

    public Vertex Duplicate() {
        return new Vertex(X, Y, Red, Green, Blue, Alpha, Mode);
    }

    public override string ToString() {
        return $"[{X}, {Y}], [{Red}, {Green}, {Blue}, {Alpha}, {Mode}]";
    }
}
