/*
 * Points a color balance lookup at either an output strip or a channel slot. Each constructor
 * fills at most one of the two fields. GetColorBalanceIndex checks the strip first, then the slot,
 * and returns -1 when neither is set.
 */
using FenbeRa.Xml;

public struct ColorBalanceTarget
{
    public OutputStrip animation;
    public ChannelSlot2 source;

    public ColorBalanceTarget()
    {
        animation = null;
        source = null;
    }

    public ColorBalanceTarget(OutputStrip map)
    {
        animation = null;
        source = null;
        animation = map;
    }

    public ColorBalanceTarget(ChannelSlot2 map)
    {
        animation = null;
        source = null;
        source = map;
    }

    public static ColorBalanceTarget Empty()
    {
        return new ColorBalanceTarget();
    }

    public int GetColorBalanceIndex()
    {
        if (animation != null)
            return animation.ColorBalanceIndex;
        if (source != null)
            return source.ColorBalanceIndex;
        return -1;
    }

    /// <summary>
    /// Compares both fields with the != operator of their types. Two targets are equal only when
    /// they hold the same strip and the same slot, and two empty targets count as equal.
    /// </summary>
    public static bool operator ==(ColorBalanceTarget a, ColorBalanceTarget b)
    {
        if (a.animation != b.animation)
            return false;

        if (a.source != b.source)
            return false;
        return true;
    }

    public static bool operator !=(ColorBalanceTarget a, ColorBalanceTarget b)
    {
        return !(a == b);
    }
}
