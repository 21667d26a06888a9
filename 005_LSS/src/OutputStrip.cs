/*
 * Models one strip of an LED output: the LED strip it sends, chosen by ID, plus its colour-balance
 * preset index, cutting range, inversion and channel setup, with change notifications for binding.
 * Each setter raises its own name and, where one exists, the name of the matching read-only
 * mirror. Reset, CopyFrom and Load all begin from defaults. Load reads the XML that Save writes
 * and then makes sure the five channel types exist. ApplyColorBalance and ReverseColors change a
 * colour buffer in place.
 */
using System.Xml;
using FenbeRa.Performance;
using FenbeRa.Xml;
using ReactiveUI;

public sealed partial class OutputStrip : ReactiveObject
{
    /// <summary>
    /// -1 is the value Reset restores. Load accepts only 0 up to int.MaxValue.
    /// </summary>
    private int stripID = -1;

    private readonly ChannelSetup outputChannels = new ChannelSetup();

    private readonly IncreasingArray<ColorRGBW> tmpColorRGBW = new IncreasingArray<ColorRGBW>();

    private ColorRGBW[] tmpColors;

    private int colorBlanceItem;

    /// <summary>
    /// Reset sets this to null and CopyFrom leaves it null, so a copy has no parent output until
    /// one is assigned.
    /// </summary>
    private LedOutput parentNode;

    private bool cutting;

    private int cuttingStart;

    private int cuttingEnd;

    private bool inverted;

    public OutputStrip()
    {
    }

    public OutputStrip(int outIndex)
    {
        stripID = outIndex;
    }

    /// <summary>
    /// An empty string stands in when the strip has no name.
    /// </summary>
    public string Title => Strip.Name ?? "";

    /// <summary>
    /// The workspace strip this output strip sends, found by StripID.
    /// </summary>
    public LedStrip Strip => ApplicationHost.GetInstance().Context.WEStrips.GetLedStrip(stripID);

    /// <summary>
    /// 0 when no strip is found for the ID.
    /// </summary>
    public int LEDsCount => Strip?.NumOfLEDs ?? 0;

    public int StripID
    {
        get => stripID;
        set
        {
            this.RaiseAndSetIfChanged(ref stripID, value, "StripID");
        }
    }

    public int ColorBalanceIndex
    {
        get => colorBlanceItem;
        set
        {
            if (colorBlanceItem != value)
            {
                colorBlanceItem = value;
                this.RaisePropertyChanged("ColorBalanceIndex");
                // ColorBalance is also raised because its value is looked up from this index.
                this.RaisePropertyChanged("ColorBalance");
            }
        }
    }

    /// <summary>
    /// Index 0 is the preset that ApplyColorBalance treats as "no balance".
    /// </summary>
    public ColorBalancePreset ColorBalance => ApplicationHost.GetInstance().Context.WEMapping.ColorBalances.Items[colorBlanceItem];

    public ChannelSetup OutputChannels => outputChannels;

    public LedOutput ParentOutput
    {
        get => parentNode;
        set
        {
            this.RaiseAndSetIfChanged(ref parentNode, value, "ParentOutput");
        }
    }

    public bool Cutting
    {
        get => cutting;
        set
        {
            if (cutting != value)
            {
                cutting = value;
                this.RaisePropertyChanged("Cutting");
                this.RaisePropertyChanged("CuttingReadonly");
            }
        }
    }

    public bool CuttingReadonly => cutting;

    public int CuttingStart
    {
        get => cuttingStart;
        set
        {
            if (cuttingStart != value)
            {
                cuttingStart = value;
                this.RaisePropertyChanged("CuttingStart");
                this.RaisePropertyChanged("CuttingStartReadonly");
            }
        }
    }

    public int CuttingStartReadonly => cuttingStart;

    public int CuttingEnd
    {
        get => cuttingEnd;
        set
        {
            if (cuttingEnd != value)
            {
                cuttingEnd = value;
                this.RaisePropertyChanged("CuttingEnd");
                this.RaisePropertyChanged("CuttingEndReadonly");
            }
        }
    }

    public int CuttingEndReadonly => cuttingEnd;

    public bool IsInverted
    {
        get => inverted;
        set
        {
            if (inverted != value)
            {
                inverted = value;
                this.RaisePropertyChanged("IsInverted");
                this.RaisePropertyChanged("IsInvertedReadonly");
            }
        }
    }

    public bool IsInvertedReadonly => inverted;

    /// <summary>
    /// Fields are set directly, so no property-changed notifications are raised. The temporary
    /// colour buffers are emptied too.
    /// </summary>
    public void Reset()
    {
        stripID = -1;
        colorBlanceItem = 0;
        parentNode = null;
        cutting = false;
        cuttingStart = 0;
        cuttingEnd = 0;
        inverted = false;
        tmpColorRGBW.Clear();
        tmpColors = null;
        outputChannels.Reset();
    }

    /// <summary>
    /// The parent output and the temporary buffers are not copied. Channels are copied through
    /// ChannelSetup.CopyFrom.
    /// </summary>
    public void CopyFrom(OutputStrip src)
    {
        Reset();
        stripID = src.stripID;
        colorBlanceItem = src.colorBlanceItem;
        cutting = src.cutting;
        cuttingStart = src.cuttingStart;
        cuttingEnd = src.cuttingEnd;
        inverted = src.inverted;
        outputChannels.CopyFrom(src.outputChannels);
    }

    public OutputStrip Clone()
    {
        OutputStrip retVal = new OutputStrip();
        retVal.CopyFrom(this);
        return retVal;
    }

    /// <summary>
    /// The colour-balance index and the parent output are not compared, so two strips that differ
    /// only in these are equivalent.
    /// </summary>
    public bool IsEquivalentTo(OutputStrip other)
    {
        if (StripID != other.StripID)
        {
            return false;
        }

        if (!outputChannels.HasSameChannels(other.outputChannels))
        {
            return false;
        }

        if (cutting != other.cutting)
        {
            return false;
        }

        if (cuttingStart != other.cuttingStart)
        {
            return false;
        }

        if (cuttingEnd != other.cuttingEnd)
        {
            return false;
        }

        if (inverted != other.inverted)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Swaps entries in place from both ends toward the middle of the first a_nVals entries. For
    /// a_nVals = 5 it swaps 0↔4 and 1↔3 and leaves 2 alone. For 0 or 1 it does nothing.
    /// </summary>
    protected void ReverseColors(ref ColorRGBW[] a_valsBuff, int a_nVals)
    {
        int i = 0;
        while (i < a_nVals / 2)
        {
            ColorRGBW colorRGBW = a_valsBuff[i];
            a_valsBuff[i] = a_valsBuff[a_nVals - i - 1];
            a_valsBuff[a_nVals - i - 1] = colorRGBW;
            i++;
        }
    }

    /// <summary>
    /// Returns false at once when the StripID or Inverted attribute is missing or invalid, and
    /// HandleChanges is then skipped. Otherwise the result is true only if the OutputChannels
    /// element loaded or a ColorBalance value was read. Cutting settings are not read, so they stay
    /// at their Reset defaults.
    /// </summary>
    public bool Load(XmlLoadFile lf, XmlNode root)
    {
        Reset();
        if (!XmlUtils.GetInt32Attribute(root, "StripID", 0, int.MaxValue, out stripID))
        {
            return false;
        }

        // Counts the child elements that loaded successfully.
        int a = 0;
        if (!XmlUtils.GetBoolAttribute(root, "Inverted", out inverted))
        {
            return false;
        }

        foreach (XmlNode childNode in root.ChildNodes)
        {
            if (childNode.Name == "OutputChannels")
            {
                if (outputChannels.Load(lf, childNode))
                {
                    a++;
                }
            }
            else if (XmlUtils.TryToLoadInt(childNode, "ColorBalance", 0, int.MaxValue, ref colorBlanceItem))
            {
                a++;
            }
        }

        // Runs whatever the count is, so even a partial file ends with the full set of channel
        // types.
        HandleChanges();
        return a >= 1;
    }

    /// <summary>
    /// Writes StripID and Inverted as attributes, and channels and ColorBalance as child elements,
    /// the shapes Load expects. Cutting settings are not written.
    /// </summary>
    public void Save(XmlSaveFile of, XmlElement root)
    {
        XmlUtils.AppendAttribute(of.XmlDoc, root, "StripID", stripID.ToString());
        XmlUtils.AppendAttribute(of.XmlDoc, root, "Inverted", inverted.ToString());
        XmlElement channelsElement = of.XmlDoc.CreateElement("OutputChannels");
        outputChannels.Save(of, channelsElement);
        root.AppendChild(channelsElement);
        XmlUtils.AppendElement(of.XmlDoc, root, "ColorBalance", colorBlanceItem.ToString());
    }

    /// <summary>
    /// Each element of the whole buffer is adjusted, whatever the strip's LED count. Nothing
    /// happens when the index is 0 or the preset is null.
    /// </summary>
    public void ApplyColorBalance(ColorRGBW[] valsBuff)
    {
        if (ColorBalanceIndex > 0)
        {
            ColorBalancePreset colorBalance = ColorBalance;
            if (colorBalance == null)
            {
                return;
            }

            for (int i = 0; i < valsBuff.Length; i++)
            {
                colorBalance.ApplyColorBalance(ref valsBuff[i]);
            }
        }
    }

    /// <summary>
    /// Adds a default instance of each of these five channel types when none is present. Channels
    /// already there are kept unchanged.
    /// </summary>
    private void HandleChanges()
    {
        if (!outputChannels.ContainsAnyChannelType(typeof(RedSwatch)))
        {
            outputChannels.AddChannel(new RedSwatch());
        }

        if (!outputChannels.ContainsAnyChannelType(typeof(GreenItem)))
        {
            outputChannels.AddChannel(new GreenItem());
        }

        if (!outputChannels.ContainsAnyChannelType(typeof(BlueSwatch)))
        {
            outputChannels.AddChannel(new BlueSwatch());
        }

        if (!outputChannels.ContainsAnyChannelType(typeof(PlaceholderScene)))
        {
            outputChannels.AddChannel(new PlaceholderScene());
        }

        if (!outputChannels.ContainsAnyChannelType(typeof(ConstantParameter)))
        {
            outputChannels.AddChannel(new ConstantParameter());
        }
    }
}
