public struct ChannelAddress2
{
    public ChannelKind Channel = default;
    public SceneAddress Mode = SceneAddress.Any;
    public int Index = -1;

    public ChannelAddress2()
    {
    }

    public ChannelAddress2(ChannelKind channel, int index)
    {
        Channel = channel;
        Index = index;
    }

    public ChannelAddress2(SceneAddress mode, ChannelKind channel, int index)
    {
        Mode = mode;
        Channel = channel;
        Index = index;
    }

    /// <summary>
    /// Equal to a default-constructed address except for Mode, which here is default rather than
    /// SceneAddress.Any, so the two compare as unequal unless Any is the default value.
    /// </summary>
    public static ChannelAddress2 Empty = new(default(ChannelKind), -1);

    /// <summary>
    /// All three fields must match. Mode Any is compared as a plain value, not as a wildcard.
    /// </summary>
    public static bool operator ==(ChannelAddress2 left, ChannelAddress2 right)
    {
        if (left.Channel != right.Channel) return false;
        if (!(left.Mode == right.Mode)) return false;

        return left.Index == right.Index;
    }

    public static bool operator !=(ChannelAddress2 left, ChannelAddress2 right)
    {
        return !(left == right);
    }
}
