/*
 * Holds one strip's output settings: strip id, colour balance preset index, parent output, cutting
 * range, inversion and channel mapping, with change notifications for bindings. Each editable flag
 * or number has a Readonly mirror over the same field, and its setter notifies both. CopyFrom
 * resets first and then copies the configurable fields, and Clone builds on CopyFrom. LoadXml
 * reads the id and inversion attributes plus child elements, then adds any missing channel types;
 * SaveXml writes the same names back.
 */
using FenbeRa.Performance;
using FenbeRa.Xml;
using ReactiveUI;
using System.Xml;


public sealed partial class OutputStrip : ReactiveObject
{
    /// <summary>
    /// -1 means no strip; LoadXml only accepts 0 and above.
    /// </summary>
    private int stripId = -1;
    /// <summary>
    /// Backs ColorBalanceIndex and the ColorBalance element; 0 or less makes ApplyColorBalance do
    /// nothing.
    /// </summary>
    private int ParentOutputUId = 0;
    private EthernetOutput2? parentOutput;
    private bool cutting;
    private int cuttingStart;
    private int cuttingEnd;
    private bool isInverted;
    private ChannelMapping outputChannels = new();

    private IncreasingArray<ColorRGBW> points = new();
    private ColorRGBW[]? colors;

    public OutputStrip()
    {
    }

    public OutputStrip(int stripId)
    {
        this.stripId = stripId;
    }

    /// <summary>
    /// Falls back to an empty string when the strip name is null.
    /// </summary>
    public string Title => Strip.Name??"";

    public int StripID 
    { 
        get => stripId; 
        set => this.RaiseAndSetIfChanged(ref stripId, value); 
    }

    public int ColorBalanceIndex
    {
        get => ParentOutputUId;
        set
        {
            // Returns early so an unchanged index raises no notifications.
            if (ParentOutputUId == value)
                return;

            ParentOutputUId = value;
            this.RaisePropertyChanged(nameof(ColorBalanceIndex));
            // ColorBalance is computed from the index, so bindings to it must be notified too.
            this.RaisePropertyChanged(nameof(ColorBalance));
        }
    }

    /// <summary>
    /// The preset is looked up by index in the application's balance list on every read.
    /// </summary>
    public ColorBalancePreset ColorBalance => ApplicationController.GetInstance().Context.WEMapping.ColorBalances.Items[ParentOutputUId];

    public ChannelMapping OutputChannels => outputChannels;
    public EthernetOutput2? ParentOutput 
    {
        get => parentOutput;
        set => this.RaiseAndSetIfChanged(ref parentOutput, value);
    }

    public bool Cutting 
    {
        get => cutting;
        set
        {
            if (cutting == value)
                return;

            cutting = value;
            this.RaisePropertyChanged(nameof(Cutting));
            // The Readonly mirror reads the same field, so it is notified alongside.
            this.RaisePropertyChanged(nameof(CuttingReadonly));
        }
    }
    public bool CuttingReadonly => cutting;
    public int CuttingStart
    {
        get => cuttingStart;
        set
        {
            if (cuttingStart == value)
                return;

            cuttingStart = value;
            this.RaisePropertyChanged(nameof(CuttingStart));
            this.RaisePropertyChanged(nameof(CuttingStartReadonly));
        }
    }
    public int CuttingStartReadonly => cuttingStart;
    public int CuttingEnd 
    {
        get => cuttingEnd;
        set
        {
            if (cuttingEnd == value)
                return;

            cuttingEnd = value;
            this.RaisePropertyChanged(nameof(CuttingEnd));
            this.RaisePropertyChanged(nameof(CuttingEndReadonly));
        }
    }
    public int CuttingEndReadonly => cuttingEnd;
    public bool IsInverted
    {
        get => isInverted;
        set
        {
            if (isInverted == value)
                return;

            isInverted = value;
            this.RaisePropertyChanged(nameof(IsInverted));
            this.RaisePropertyChanged(nameof(IsInvertedReadonly));
        }
    }
    public bool IsInvertedReadonly => isInverted;

    /// <summary>
    /// Assigns the fields directly, bypassing the setters, so no change notifications are raised.
    /// </summary>
    public void Reset()
    {
        stripId = -1;
        ParentOutputUId = 0;
        parentOutput = null;
        cutting = false;
        cuttingStart = 0;
        cuttingEnd = 0;
        isInverted = false;
        points.Clear();
        colors = null;

        outputChannels.Reset();
    }
    public void CopyFrom(OutputStrip output)
    {
        // Reset clears parentOutput, points and colors, which are not copied afterwards, so the
        // copy starts without a parent output.
        Reset();
        stripId = output.stripId;
        ParentOutputUId = output.ParentOutputUId;
        cutting = output.cutting;
        cuttingStart = output.cuttingStart;
        cuttingEnd = output.cuttingEnd;
        isInverted = output.isInverted;
        // The mapping is filled through its own CopyFrom; this instance keeps its own
        // outputChannels object.
        outputChannels.CopyFrom(output.outputChannels);
    }

    public OutputStrip Clone()
    {
        var d = new OutputStrip();
        d.CopyFrom(this);
        return d;
    }

    /// <summary>
    /// Compares the strip id, channel configuration, cutting settings and inversion; the balance
    /// index and parent output are not compared.
    /// </summary>
    public bool IsSameAs(OutputStrip output)
    {
        if (StripID != output.StripID)
            return false;
        if (!outputChannels.IsSameConfiguration(output.outputChannels))
            return false;
        if (Cutting != output.Cutting)
            return false;
        if (CuttingStart != output.CuttingStart)
            return false;
        if (CuttingEnd != output.CuttingEnd)
            return false;
        if (IsInverted != output.IsInverted)
            return false;
       
        return true;
    }


    /// <summary>
    /// Reverses the order of the first a_numSizes colors in place.
    /// </summary>
    protected void ReverseColors(ref ColorRGBW[] cs, int a_numSizes)
    {
        // Swaps pairs from both ends up to the midpoint: with a_numSizes 5, indices 0↔4 and 1↔3
        // swap and 2 stays put.
        for (int a = 0; a < a_numSizes / 2; a++)
        {
            ColorRGBW t = cs[a];
            cs[a] = cs[a_numSizes - a - 1];
            cs[a_numSizes - a - 1] = t;
        }
    }

    /// <summary>
    /// Load this data from an xml node.
    /// </summary>
    public bool LoadXml(XmlLoadFile file, XmlNode node)
    {
        // Clears first so values from an earlier load do not survive this one.
        Reset();

        int itemsLoaded = 0;

        // A missing or out-of-range StripID, or a missing Inverted attribute, ends the load with
        // false before any child element is read.
        if (!XmlUtils.GetInt32Attribute(node, "StripID", 0, int.MaxValue, out stripId))
            return false;

        if (!XmlUtils.GetBoolAttribute(node, "Inverted", out isInverted))
            return false;

        // Children may come in any order; each OutputChannels or ColorBalance element that loads
        // successfully counts once.
        foreach (XmlNode n in node.ChildNodes)
        {
            if (n.Name == "OutputChannels")
            {
                if (outputChannels.Load(file, n))
                    itemsLoaded++;
            }
            else if (XmlUtils.TryToLoadInt(n, "ColorBalance", 0, int.MaxValue, ref ParentOutputUId))
                itemsLoaded++;
        }

        // Runs even when no channels loaded, so the mapping always ends up with every required
        // channel type.
        FixupOutputChannels();

        // At least one child must load: a node with only a valid ColorBalance element still
        // succeeds.
        return itemsLoaded >= 1;
    }

    /// <summary>
    /// Save this data as an xmlElement.
    /// </summary>
    public void SaveXml(XmlSaveFile file, XmlElement node)
    {
        // Uses the same names LoadXml reads, so a saved strip loads back; the cutting settings are
        // not written.
        XmlUtils.AppendAttribute(file.XmlDoc, node, "StripID", stripId.ToString());
        XmlUtils.AppendAttribute(file.XmlDoc, node, "Inverted", isInverted.ToString());

        var n = file.XmlDoc.CreateElement("OutputChannels");
        outputChannels.Save(file, n);
        node.AppendChild(n);

        XmlUtils.AppendElement(file.XmlDoc, node, "ColorBalance", ParentOutputUId.ToString());
    }

    public void ApplyColorBalance(ColorRGBW[] colors)
    {
        // An index of 0 or below means no balance, so the colours are left untouched.
        if (ColorBalanceIndex <= 0)
            return;

        ColorBalancePreset curve = ColorBalance;
        if (curve is null)
            return;

        // Each colour is passed by ref, so the caller's array receives the balanced values in
        // place.
        for (int i = 0; i < colors.Length; i++)
            curve.ApplyColorBalance(ref colors[i]);
    }

    private void FixupOutputChannels()
    {
        // For each required type the mapping lacks, adds one default channel, in this fixed order;
        // existing channels are not touched.
        if (!outputChannels.HasChannelTypeAnywhere(typeof(RedChannel)))
            outputChannels.AddChannel(new RedChannel());

        if (!outputChannels.HasChannelTypeAnywhere(typeof(GreenChannel)))
            outputChannels.AddChannel(new GreenChannel());

        if (!outputChannels.HasChannelTypeAnywhere(typeof(BlueSceneType)))
            outputChannels.AddChannel(new BlueSceneType());

        if (!outputChannels.HasChannelTypeAnywhere(typeof(ListItemView)))
            outputChannels.AddChannel(new ListItemView());

        if (!outputChannels.HasChannelTypeAnywhere(typeof(EditableColorChannel)))
            outputChannels.AddChannel(new EditableColorChannel());
    }
}
