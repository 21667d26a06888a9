/*
 * Stores a channel and number pair as a reactive object, persists both as XML attributes and packs
 * them into one integer with the channel in the high byte. The setters raise change notifications
 * for both the property and its read-only mirror. The constructors and CopyFrom write the fields
 * directly and raise no notifications.
 */
using ReactiveUI;
using System.Xml;
using FenbeRa.Xml;

public sealed class ChannelAddress : ReactiveObject
{
    private int channelValue;
    private int numberValue;

    public ChannelAddress()
    {
        channelValue = 0;
        numberValue = 0;
    }

    /// <summary>
    /// The channel is taken from bits 8 to 15 of the number, while the number itself is kept
    /// unmasked; for example, 773 (0x0305) gives channel 3 and number 773.
    /// </summary>
    public ChannelAddress(int number)
    {
        channelValue = (int)((ushort)number) >> 8;
        numberValue = number;
    }

    public ChannelAddress(int channel, int number)
    {
        channelValue = channel;
        numberValue = number;
    }

    public int Channel
    {
        get
        {
            return channelValue;
        }
        set
        {
            this.RaiseAndSetIfChanged<ChannelAddress, int>(ref channelValue, value, nameof(Channel));
            this.RaisePropertyChanged("ChannelReadonly");
        }
    }

    public int Number
    {
        get
        {
            return numberValue;
        }
        set
        {
            this.RaiseAndSetIfChanged<ChannelAddress, int>(ref numberValue, value, nameof(Number));
            this.RaisePropertyChanged("NumberReadonly");
        }
    }

    public int ChannelReadonly => channelValue;

    public int NumberReadonly => numberValue;

    public ChannelAddress Duplicate()
    {
        ChannelAddress copy = new ChannelAddress();
        copy.CopyFrom(this);

        return copy;
    }

    public void CopyFrom(ChannelAddress other)
    {
        channelValue = other.channelValue;
        numberValue = other.numberValue;
    }

    public void SaveToXml(XmlSaveFile fileX, XmlElement nodeX)
    {
        XmlUtils.AppendAttribute(fileX.XmlDoc, nodeX, "Channel", channelValue.ToString());
        XmlUtils.AppendAttribute(fileX.XmlDoc, nodeX, "Number", numberValue.ToString());
    }

    public void LoadFromXml(XmlLoadFile fileX, XmlNode nodeX)
    {
        // Both attributes are read with 0 and 65535 passed as bounds.
        XmlUtils.GetInt32Attribute(nodeX, "Channel", 0, 65535, out channelValue);
        XmlUtils.GetInt32Attribute(nodeX, "Number", 0, 65535, out numberValue);
    }

    /// <summary>
    /// Shifts the channel left by 8 and ORs in the number, each first truncated to 16 bits. Channel
    /// 3 with number 5 gives 0x0305, which is 773. A number above 255 overlaps the channel bits.
    /// </summary>
    public int ToCombinedValue()
    {
        return (int)(((ushort)channelValue) << 8) | ((ushort)numberValue);
    }

    /// <summary>
    /// Compares by value, not by reference: two nulls are equal, a single null is unequal, and
    /// otherwise both channel and number must match. The casts to object keep the null checks from
    /// recursing into this operator.
    /// </summary>
    public static bool operator ==(ChannelAddress a, ChannelAddress b)
    {
        if ((object)a == null && (object)b == null)
        {
            return true;
        }

        if ((object)a == null)
        {
            return false;
        }

        if ((object)b == null)
        {
            return false;
        }

        return a.channelValue == b.channelValue && a.numberValue == b.numberValue;
    }

    public static bool operator !=(ChannelAddress a, ChannelAddress b)
    {
        return !(a == b);
    }
}
