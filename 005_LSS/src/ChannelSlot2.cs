/*
 * Describes one DMX output slot: a start address, the id of the strip it drives, a chosen
 * colour-balance preset and a ChannelSetup listing its output channels. Property setters raise
 * change notifications only when the value changes, and they also announce the derived
 * VisibleAddress and ColorBalance. SaveXml and LoadXml store the three numbers as attributes plus
 * a Channels child element. Clone and CopyFrom copy the numbers and the channel list. DmxOutput is
 * made a global alias for this class.
 */
global using DmxOutput = ChannelSlot2;
using ReactiveUI;
using FenbeRa.Xml;
using System.Xml;

public sealed class ChannelSlot2 : ReactiveObject
{
    /// <summary>
    /// Zero-based start address; VisibleAddress shows it plus one, so address 0 appears as 1.
    /// </summary>
    private int m_StripPos;
    /// <summary>
    /// Holds the strip id that AnalogStripIndex and the StripID attribute expose.
    /// </summary>
    private int m_StripSize;
    private int m_ADs_Selected;

    public ChannelSlot2() : this(0,0)
    {
        Init();
    }

    /// <summary>
    /// Field initializers run before any constructor body, so Init can always use this setup.
    /// </summary>
    private ChannelSetup mStrip = new ChannelSetup();

    public ChannelSlot2(int ssize)
    {
        m_StripPos = 0;
        m_StripSize = ssize;
        Init();
    }

    public ChannelSlot2(int ssize, int pos)
    {
        m_StripPos = pos;
        m_StripSize = ssize;
        Init();
    }

    /// <summary>
    /// Starts from the default channel set, then moves a PlaceholderScene channel, if one is
    /// present, to the trash.
    /// </summary>
    private void Init()
    {
        mStrip.Reset();
        mStrip.AddDefaultChannels();
        if (mStrip.ContainsChannelType(typeof(PlaceholderScene)))
        {
            mStrip.MoveToTrash(mStrip.FindChannel(typeof(PlaceholderScene)));
        }

    }

    public int MaxSize
    {
        get => mStrip.MaxChannels;
        set
        {
            if (mStrip.MaxChannels != value)
            {
                mStrip.MaxChannels = value;
                this.RaisePropertyChanged("MaxSize");
            }
        }
    }

    public int Size => mStrip.ChannelsCount;

    public int Address
    {
        get => m_StripPos;
        set
        {
            if (m_StripPos != value)
            {
                m_StripPos = value;
                this.RaisePropertyChanged("Address");
                this.RaisePropertyChanged("VisibleAddress");
            }
        }
    }

    public ChannelSetup OutputChannels => mStrip;

    public int VisibleAddress => m_StripPos + 1;

    public int AnalogStripIndex => m_StripSize;

    /// <summary>
    /// The strip this output drives: AnalogStripIndex holds its id, as the DMX channel views read it.
    /// </summary>
    public LedStrip Strip => ApplicationHost.GetInstance().Context.WEStrips.FindStripById(AnalogStripIndex);

    public int ColorBalanceIndex
    {
        get => m_ADs_Selected;
        set
        {
            if (m_ADs_Selected != value)
            {
                m_ADs_Selected = value;
                this.RaisePropertyChanged("ColorBalanceIndex");
                this.RaisePropertyChanged("ColorBalance");
            }
        }
    }

    public ColorBalancePreset ColorBalance
    {
        get
        {
            var sh = ApplicationHost.GetInstance().Context.WEMapping.ColorBalances.Items;
            // Looks the preset up by position in the application-wide colour-balance list on every
            // read, so it follows changes to that list.
            return sh[m_ADs_Selected];
        }
    }

    public void Reset()
    {
        // -1 marks the id and address as unset; LoadXml and CopyFrom call Reset first and then
        // overwrite these values.
        m_StripSize = -1;
        m_ADs_Selected = 0;
        m_StripPos = -1;
        mStrip.Reset();
    }

    /// <summary>
    /// Compares content: same address, strip id and colour-balance index, and channels that
    /// HasSameChannels judges equal.
    /// </summary>
    public bool IsSameSlot(ChannelSlot2 ref_ss)
    {
        if (m_StripPos != ref_ss.m_StripPos)
        {
            return false;
        }
        if (m_StripSize != ref_ss.m_StripSize)
        {
            return false;
        }
        if (m_ADs_Selected != ref_ss.m_ADs_Selected)
        {
            return false;
        }
        if (!mStrip.HasSameChannels(ref_ss.mStrip))
        {
            return false;
        }

        return true;
    }

    public void SaveXml(XmlSaveFile pr, XmlElement Item)
    {
        XmlUtils.AppendAttribute(pr.XmlDoc, Item, "Address", Address.ToString());
        XmlUtils.AppendAttribute(pr.XmlDoc, Item, "StripID", AnalogStripIndex.ToString());
        XmlUtils.AppendAttribute(pr.XmlDoc, Item, "SelectedColorBalance", ColorBalanceIndex.ToString());

        XmlElement xmlElement = pr.XmlDoc.CreateElement("Channels");
        mStrip.Save(pr, xmlElement);
        Item.AppendChild(xmlElement);
    }

    public void CopyFrom(ChannelSlot2 src)
    {
        Reset();
        m_StripSize = src.m_StripSize;
        m_ADs_Selected = src.m_ADs_Selected;
        // Goes through the Address setter so listeners see the change; the other two fields are
        // set directly without notifications.
        Address = src.m_StripPos;
        mStrip.CopyFrom(src.mStrip);
    }

    public ChannelSlot2 Clone()
    {
        // Whatever Init set up in the constructor is replaced by CopyFrom.
        ChannelSlot2 newSet = new ChannelSlot2(m_StripSize, m_StripPos);
        newSet.CopyFrom(this);

        return newSet;
    }

    public bool LoadXml(XmlLoadFile pr, System.Xml.XmlNode Item)
    {
        Reset();
        // Each attribute must be present and within 0..int.MaxValue. The first failure returns
        // false and leaves the slot partly loaded.
        if (!XmlUtils.GetInt32Attribute(Item, "Address", 0, int.MaxValue, out m_StripPos))
        {
            return false;
        }
        if (!XmlUtils.GetInt32Attribute(Item, "StripID", 0, int.MaxValue, out m_StripSize))
        {
            return false;
        }
        if (!XmlUtils.GetInt32Attribute(Item, "SelectedColorBalance", 0, int.MaxValue, out m_ADs_Selected))
        {
            return false;
        }

        // Only the first Channels child that loads successfully counts; loading fails when no such
        // child loads.
        int num6 = 0;
        foreach (System.Xml.XmlNode xc in Item.ChildNodes)
        {
            if (xc.Name == "Channels" && mStrip.Load(pr, xc))
            {
                num6++;
                break;
            }
        }

        return num6 >= 1;
    }
}
