/*
 * Holds a channel and a number as a reactive pair, with change notifications for both the editable
 * properties and their read-only mirrors. It also converts to and from one packed integer,
 * persists both values as XML attributes and compares by value. The ChannelAddress alias and the
 * extra method names at the end let other callers use this type under the names they expect.
 */
global using ChannelAddress = ChannelNumber;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class ChannelNumber : ReactiveObject
{
    public ChannelNumber()
    {
        _Channel = 0;
        _Number = 0;
    }
    /// <summary>
    /// Splits a packed address: bits 8 to 15 become the channel, while the number keeps the whole
    /// address unmasked; for 0x1234 the channel is 0x12 and the number 0x1234.
    /// </summary>
    public ChannelNumber(int Address)
    {
        _Channel = (Address & 0xFFFF) >> 8;
        _Number = Address;
    }
    public ChannelNumber(int Channel, int Number)
    {
        _Channel = Channel;
        _Number = Number;
    }
    int _Channel;
    public int Channel
    {
        get { return _Channel; }
        set
        {
            // The read-only companion is announced even when RaiseAndSetIfChanged found no change.
            this.RaiseAndSetIfChanged(ref _Channel, value);
            this.RaisePropertyChanged("ChannelReadonly");
        }
    }
    int _Number;
    public int Number
    {
        get { return _Number; }
        set
        {
            this.RaiseAndSetIfChanged(ref _Number, value);
            this.RaisePropertyChanged("NumberReadonly");
        }
    }
    public int ChannelReadonly
    {
        get { return _Channel; }
    }
    public int NumberReadonly
    {
        get { return _Number; }
    }
    public ChannelNumber Copy()
    {
        ChannelNumber retVal = new ChannelNumber();
        retVal.CopyFrom(this);
        return retVal;
    }
    /// <summary>
    /// Assigns the fields directly, so no property-change notification is raised for the copied
    /// values.
    /// </summary>
    public void CopyFrom(ChannelNumber copyFrom)
    {
        this._Channel = copyFrom._Channel;
        this._Number = copyFrom._Number;
    }
    public void SaveAttributes(XmlSaveFile XmlDoc, System.Xml.XmlElement parent)
    {
        XmlUtils.AppendAttribute(XmlDoc.XmlDoc, parent, "Channel", _Channel.ToString());
        XmlUtils.AppendAttribute(XmlDoc.XmlDoc, parent, "Number", _Number.ToString());
    }
    public void LoadAttributes(XmlLoadFile XmlDoc, System.Xml.XmlNode parent)
    {
        // Both attributes are read straight into the fields, limited to 0..0xFFFF, so the setters'
        // notifications do not run.
        XmlUtils.GetInt32Attribute(parent, "Channel", 0, 0xFFFF, out _Channel);
        XmlUtils.GetInt32Attribute(parent, "Number", 0, 0xFFFF, out _Number);
    }
    public int ToCombinedValue()
    {
        // Shifts the channel left by 8 and ORs in the number; channel 0x12 and number 0x34 give
        // 0x1234. A number above 0xFF overlaps the channel bits.
        return ((_Channel & 0xFFFF) << 8) | (_Number & 0xFFFF);
    }

    public static bool operator ==(ChannelNumber a, ChannelNumber b)
    {
        // Two nulls are equal, one null is not, and otherwise both fields must match.
        if (a is null && b is null)
            return true;
        if (a is null || b is null)
            return false;
        return a._Channel == b._Channel && a._Number == b._Number;
    }

    public static bool operator !=(ChannelNumber a, ChannelNumber b)
    {
        return !(a == b);
    }

    // Names the ChannelAddress callers use (joined from src/ChannelAddress.cs).
    public ChannelAddress Duplicate() => Copy();
    public void SaveToXml(XmlSaveFile fileX, System.Xml.XmlElement nodeX) => SaveAttributes(fileX, nodeX);
    public void LoadFromXml(XmlLoadFile fileX, System.Xml.XmlNode nodeX) => LoadAttributes(fileX, nodeX);
    // The names MidiControlBinding saves and loads its address by.
    public void Save(XmlSaveFile fileX, System.Xml.XmlElement nodeX) => SaveAttributes(fileX, nodeX);
    public void Load(XmlLoadFile fileX, System.Xml.XmlNode nodeX) => LoadAttributes(fileX, nodeX);
}
