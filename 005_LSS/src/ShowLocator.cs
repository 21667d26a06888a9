/*
 * Locates a show by a timeline key and a position within it, and the project also uses it under
 * the alias ChannelSlot. A cleared key with position -1 is the reset state produced by the
 * parameterless constructor, Reset, Invalidate and Release.
 */
global using ChannelSlot = ShowLocator;
public struct ShowLocator
{
    public SlotKey timeline;

    public int position;

    public ShowLocator()
    {
        timeline = SlotKey.Empty;
        position = -1;

        timeline.ClearValue();
        position = -1;
    }

    public ShowLocator(SlotKey key, int index)
    {
        timeline = SlotKey.Empty;
        position = -1;

        timeline = key;
        position = index;
    }

    public static ShowLocator Empty = new ShowLocator();

    public void Reset()
    {
        timeline.ClearValue();
        position = -1;
    }

    public void Invalidate()
    {
        timeline.ClearValue();
        position = -1;
    }

    /// <summary>
    /// Two locators are equal only when both the timeline and the position match.
    /// </summary>
    // Names the ChannelSlot callers use (joined from src/ChannelSlot.cs).
    public int Index { get => position; set => position = value; }
    public void Release() => Invalidate();

    /// <summary>
    /// Compares the timeline keys with SlotKey's own == operator, and the positions as plain
    /// integers.
    /// </summary>
    public static bool operator ==(ShowLocator a, ShowLocator b)
    {
        if (a.timeline == b.timeline)
        {
            return a.position == b.position;
        }

        return false;
    }

    public static bool operator !=(ShowLocator a, ShowLocator b)
    {
        return !(a == b);
    }
}
