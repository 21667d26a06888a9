/*
 * Mutable value type pairing a 2D float position with an RGBW color. It converts implicitly to
 * PointF, and that conversion drops the color.
 */
global using ColoredPoint = PointSample;
using System.Drawing;

using FenbeRa.Performance;

public struct PointSample
{
    public PointF position;
    public ColorRGBW color;

    /// <summary>
    /// Without a color argument the point is transparent.
    /// </summary>
    public PointSample(PointF p)
    {
        position = p;
        color = ColorsRGBW.Transparent;
    }

    public PointSample(PointF p, ColorRGBW c)
    {
        position = p;
        color = c;
    }

    public static implicit operator PointF(PointSample sample)
    {
        return sample.position;
    }

    public float GetX()
    {
        return position.X;
    }

    /// <summary>
    /// As this is a struct, SetX and SetY change only the copy they are called on; a value read
    /// through a property or a list indexer does not update the stored item.
    /// </summary>
    public void SetX(float x)
    {
        position.X = x;
    }

    public float GetY()
    {
        return position.Y;
    }

    public void SetY(float y)
    {
        position.Y = y;
    }

    // The names its callers read the position by (ColoredPoint repeats this struct under another
    // name, issue 6).
    public PointF Position => position;
    public PointF Location => position;

    /// <summary>
    /// Returns a new struct with the same position and color.
    /// </summary>
    public PointSample Copy()
    {
        return new PointSample(position, color);
    }

    public override string ToString()
    {
        return position.ToString() + ", " + color.ToString();
    }
}
