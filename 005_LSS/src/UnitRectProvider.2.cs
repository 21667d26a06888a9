/*
 * Supplies a fixed unit rectangle: origin 0,0, width and height 1.
 */
using Avalonia;

public sealed class UnitRectProvider : ITimelineItem
{
    #region Properties
    public Rect Rect
    {
        get { return new Rect(0, 0, 1, 1); }
    }
    #endregion // Properties
}
