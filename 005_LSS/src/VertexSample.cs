/*
 * Holds one vertex sample as a value type: a 2D position plus red, green, blue, white and alpha
 * bytes. It can be built directly, converted implicitly from a Vertex, or copied with CopyValue.
 */
#region auxi

public struct VertexSample
{
    public float X;
    public float Y;
    public byte R, G, B, W, Alpha;

    // The name the gradient benchmark writes the alpha by.
    public byte A { get => Alpha; set => Alpha = value; }

    #region construction

    /// <summary>
    /// The color channels, white and alpha all start at zero.
    /// </summary>
    public VertexSample(float x, float y)
    {
        X = x;
        Y = y;
        R = 0;
        G = 0;
        B = 0;
        W = 0;
        Alpha = 0;
    }

    public VertexSample(float x, float y, byte r, byte g, byte b, byte w, byte alpha)
    {
        X = x;
        Y = y;
        R = r;
        G = g;
        B = b;
        W = w;
        Alpha = alpha;
    }

    #endregion

    public static implicit operator VertexSample(Vertex v)
    {
        // The mapping is shifted: the Vertex's Alpha fills the W channel and its Mode fills Alpha.
        return new VertexSample(v.X, v.Y, v.Red, v.Green, v.Blue, v.Alpha, v.Mode);
    }

    public VertexSample CopyValue()
    {
        return new VertexSample(X, Y, R, G, B, W, Alpha);
    }
}

#endregion
