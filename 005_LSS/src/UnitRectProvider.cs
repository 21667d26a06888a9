/*
 * Always reports the rectangle at origin 0,0 with width and height 1.
 */
using Avalonia;

public sealed class UnitRectProvider : IHasRect
{
    public Rect Rect
    {
        get
        {
            return new Rect(0.0, 0.0, 1.0, 1.0);
        }
    }
}
