/*
 * Aliased as IHasRect: anything that exposes a read-only Avalonia Rect.
 */
global using IHasRect = ITimelineItem;
using Avalonia;

public interface ITimelineItem
{
    Rect Rect { get; }
}
