/// <summary>
///     Channel slot.
/// </summary>
public struct ChannelSlot
{
    /// <summary>
    ///     Handle.
    /// </summary>
    public ShowHandle Handle;
    /// <summary>
    ///     Index.
    /// </summary>
    public int Index;

    /// <summary>
    /// Gives the default slot an empty handle and an index of -1; the static Empty instance is
    /// built with this constructor.
    /// </summary>
    public ChannelSlot()
    {
        Handle = ShowHandle.Empty;
        Index = -1;
        Handle.ResetHandle();
        Index = -1;
    }

    public ChannelSlot(ShowHandle handle, int index)
    {
        Handle = ShowHandle.Empty;
        Index = -1;
        Handle = handle;
        Index = index;
    }

    /// <summary>
    ///     Empty.
    /// </summary>
    public static ChannelSlot Empty = new ChannelSlot();

    /// <summary>
    ///     Reset.
    /// </summary>
    public void Reset()
    {
        // Reset and Release perform the same steps, putting the slot back into its Empty shape.
        Handle.ResetHandle();
        Index = -1;
    }

    /// <summary>
    ///     Release.
    /// </summary>
    public void Release()
    {
        Handle.ResetHandle();
        Index = -1;
    }

    public static bool operator ==(ChannelSlot a, ChannelSlot b)
    {
        // Two slots are equal only when both the handles (compared with ShowHandle's == operator)
        // and the indexes match. The same handle at a different index counts as a different slot.
        if (a.Handle == b.Handle &&
            a.Index == b.Index)
            return true;
        return false;
    }

    public static bool operator !=(ChannelSlot a, ChannelSlot b)
    {
        return !(a == b);
    }
}
