/// <summary>
/// Structure for a floating point position with an associated color.
/// </summary>
public struct ColoredPoint
{
    public System.Drawing.PointF Position;
    public ColorRGBW Tint;

    /// <summary>
    /// Constructor takes a point as input and uses a transparent color.
    /// </summary>
    /// <param name="point">Floating point position to be used.</param>
    public ColoredPoint(System.Drawing.PointF point) 
    { 
        Position = point; 
        Tint = ColorsRGBW.Transparent;
    }

    /// <summary>
    /// Constructor takes point and color as input.
    /// </summary>
    /// <param name="point">Floating point position to be used.</param>
    /// <param name="backGroundColor">Color to be used.</param>
    public ColoredPoint(System.Drawing.PointF point, ColorRGBW backGroundColor) 
    { 
        Position = point; 
        Tint = backGroundColor;
    }

    /// <summary>
    /// The conversion drops Tint; only the position survives.
    /// </summary>
    public static implicit operator System.Drawing.PointF(ColoredPoint a)
    {
        return a.Position;
    }

    public float GetX() 
    { 
        return (Position.X); 
    }
    
    /// <summary>
    /// Position is a field of a struct, so calling SetX on a copy, such as one read from a list,
    /// leaves the original unchanged.
    /// </summary>
    public void SetX(float x) 
    { 
        Position.X = x; 
    }
    public float GetY() { return (Position.Y); }
    public void SetY(float y) { Position.Y = y; }
    public ColoredPoint Copy() 
    { 
        return (new ColoredPoint(Position, Tint)); 
    }

    /// <summary>
    /// Generates a comma-separated string for the point and the color.
    /// </summary>
    /// <returns>Current states as a comma-separated string.</returns>
    public override string ToString() { return (Position.ToString() + ", " + Tint.ToString()); }
}
