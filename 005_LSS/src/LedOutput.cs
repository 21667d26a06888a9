/*
 * Represents one output of an Ethernet mapping: an ordered list of LED strips sharing one strip
 * type, an optional cutting window and an inversion flag. It turns a LightState into the colour
 * array for that output. GetColors appends every strip's colours to a reused buffer. It then cuts
 * the buffer to [CuttingStart, CuttingEnd) when cutting is on and reverses it when inverted. The
 * result is returned in a cached array. Strip edits keep each strip's ParentOutput and channel
 * count in step with the strip type and raise change notifications for bound properties. The class
 * can also copy, compare, save and load its settings as XML.
 */
global using EthernetOutput2 = LedOutput;
using System;
using System.Linq;
using Avalonia.Collections;
using ReactiveUI;
using FenbeRa.LEDNET3;
using FenbeRa.Mathematics;
using FenbeRa.Performance;
using FenbeRa.Xml;
using static FenbeRa.Mathematics.MathUtils;

public sealed class LedOutput : ReactiveObject
{
    private StripType.AvTypes _stripType = StripType.AvTypes.Undefined;
    private readonly AvaloniaList<OutputStrip> _strips = [];


    private bool _isValid;
    private int _currentChannelOffset;
    private int _currentChannelLength;
    private bool _inverted;
    /// <summary>
    /// The array GetColors returns, reallocated only when the needed length changes; callers get
    /// the same instance each time, so its contents change with the next call.
    /// </summary>
    private ColorRGBW[]? _cachedColors;
    /// <summary>
    /// Scratch buffer that receives every strip's colours; it is cleared at the start of every
    /// GetColors call.
    /// </summary>
    private readonly IncreasingArray<ColorRGBW> _concatenatedArray = new();

    public string Title => $"Output {Index + 1}";

    /// <summary>
    /// Position in the parent mapping's Outputs list, so index 0 gives the title "Output 1";
    /// requires ParentMappingEthernet to be set.
    /// </summary>
    public int Index => ParentMappingEthernet.Outputs.IndexOf(this);

    /// <summary>
    /// Nullable so that a null coming from a binding leaves the flag unchanged.
    /// </summary>
    public bool? IsInverted { get => _inverted; set { if (value is null) return; _inverted = value.Value; } }

    public bool IsEmpty => _strips.Count == 0;

    /// <summary>
    /// Type of all current strips stored in this output
    /// </summary>
    public StripType StripType { get => StripType.GetStrip(_stripType); 
        // IsOverSize and IsNotOverSize are raised too, because they depend on the type's
        // MaxLedsCount.
        set { _stripType = value.Type; this.RaisePropertyChanged(nameof(StripType)); this.RaisePropertyChanged(nameof(TypeStr)); this.RaisePropertyChanged(nameof(IsOverSize)); this.RaisePropertyChanged(nameof(IsNotOverSize)); } }

    public StripType StripTypeReadonly => StripType.GetStrip(_stripType);

    public string TypeStr => StripType.Title;


    public IAvaloniaReadOnlyList<OutputStrip> Strips => _strips;

    public EthernetMapping ParentMappingEthernet { get; internal set; }

    /// <summary>
    /// Compares the type, the strips pairwise in order through IsEquivalentTo, the cutting settings
    /// and inversion; the parent mapping and the colour cache are not compared.
    /// </summary>
    public bool MatchesSettings(LedOutput output)
    {
        if (_stripType != output._stripType)
            return false;

        if (_strips.Count != output._strips.Count)
            return false;

        for (int i = 0; i < output._strips.Count; i++)
        {
            OutputStrip strip = _strips[i];
            OutputStrip stripOther = output._strips[i];

            if (!strip.IsEquivalentTo(stripOther))
                return false;
        }

        if (_isValid != output._isValid)
            return false;

        if (_currentChannelOffset != output._currentChannelOffset)
            return false;

        if (_currentChannelLength != output._currentChannelLength)
            return false;

        if (_inverted != output._inverted)
            return false;

        return true;
    }

    /// <summary>
    /// Adds strip to this output
    /// </summary>
    public void AddStrip(OutputStrip strip)
    {
        strip.ParentOutput = this;
        _strips.Add(strip);
        // Each strip's channel count follows the bytes per colour of this output's strip type.
        strip.OutputChannels.MaxChannels = StripType.GetBytesPerColor(StripType.Type);

        this.RaisePropertyChanged(nameof(Strips));
        this.RaisePropertyChanged(nameof(IsEmpty));
        this.RaisePropertyChanged(nameof(LEDsCount));

        this.RaisePropertyChanged(nameof(IsOverSize));
        this.RaisePropertyChanged(nameof(IsNotOverSize));
    }

    /// <summary>
    /// Adds strip to this output
    /// </summary>
    public void InsertStrip(int index, OutputStrip strip)
    { 
        strip.ParentOutput = this;
        _strips.Insert(index, strip);
        strip.OutputChannels.MaxChannels = StripType.GetBytesPerColor(StripType.Type);

        this.RaisePropertyChanged(nameof(Strips));
        this.RaisePropertyChanged(nameof(IsEmpty));
        this.RaisePropertyChanged(nameof(LEDsCount));

        this.RaisePropertyChanged(nameof(IsOverSize));
        this.RaisePropertyChanged(nameof(IsNotOverSize));
    }

    /// <summary>
    /// Remove strip from array
    /// </summary>
    public void RemoveStrip(int index)
    {
        // An out-of-range index throws here, before any strip or notification changes.
        OutputStrip strip = _strips[index];
        strip.ParentOutput = null;
        _strips.RemoveAt(index);

        this.RaisePropertyChanged(nameof(Strips));
        this.RaisePropertyChanged(nameof(IsEmpty));

        this.RaisePropertyChanged(nameof(LEDsCount));
        this.RaisePropertyChanged(nameof(IsOverSize));
        this.RaisePropertyChanged(nameof(IsNotOverSize));
    }



    /// <summary>
    /// CuttingEnd is an end index, not a length: GetColors takes CuttingEnd minus CuttingStart
    /// colours, starting at CuttingStart.
    /// </summary>
    public bool Cutting { get => _isValid; set => _isValid = value; }
    public int CuttingStart { get => _currentChannelOffset; set => _currentChannelOffset = value; }
    public int CuttingEnd { get => _currentChannelLength; set => _currentChannelLength = value; }

    public int LEDsCount { get { int leds = 0; foreach (OutputStrip s in Strips) leds += s.LEDsCount; return leds; } }

    /// <summary>
    /// An output is over size only when its total LED count exceeds the type's maximum; equal
    /// counts are allowed.
    /// </summary>
    public bool IsOverSize { get => StripType.MaxLedsCount < LEDsCount; }
    public bool IsNotOverSize { get => !IsOverSize; }



    /// <summary>
    /// Makes output empty
    /// </summary>
    public void ResetState()
    {
        // Raises no change notifications, unlike the strip edit methods.
        _stripType = StripType.AvTypes.Undefined;

        _isValid = false;
        _currentChannelOffset = 0;
        _currentChannelLength = 0;
        _inverted = false;

        _strips.Clear();
    }

    /// <summary>
    /// Copy output
    /// </summary>
    public void CopyFrom(LedOutput output)
    {
        ResetState();

        _stripType = output._stripType;

        _isValid = output._isValid;
        _currentChannelOffset = output._currentChannelOffset;
        _currentChannelLength = output._currentChannelLength;
        _inverted = output._inverted;

        // Strips are cloned, so the copy shares no strip instances with the source, and each clone
        // is reparented to this output.
        foreach (OutputStrip s in output._strips)
        {
            OutputStrip s2 = s.Clone();
            _strips.Add(s2);
            s2.ParentOutput = this;
        }
    }

    /// <summary>
    /// Clones output
    /// </summary>
    public LedOutput Duplicate()
    {
        var output = new LedOutput();
        output.CopyFrom(this);
        return output;
    }

    // The name the RGBW output builder (Stream.cs) takes the output's colours by.
    public ColorRGBW[] ActivePrograms(LightState state) => GetColors(state);

    /// <summary>
    /// Strips are handled in list order, so a strip's colours start right after those of the strips
    /// before it.
    /// </summary>
    public ColorRGBW[] GetColors(LightState state)
    {
        _concatenatedArray.Clear();



        foreach (var strip in Strips)
        {
            int stripID = strip.StripID;

            // A strip whose ID the state does not know adds no colours, so the colours of later
            // strips shift toward the start.
            if (state.FindById(stripID) == null)
                continue;

            ColorFrame effects = state.GetFrame().GetStripArrayEffectFromID(stripID);

            // Without a frame, the strip adds default colours for each of its LEDs so the
            // following strips keep their positions.
            if (effects == null)
            {
                for (int k = 0; k < strip.LEDsCount; k++)
                {
                    _concatenatedArray.Add(new ColorRGBW());
                }

                continue;
            }

            foreach (var region in effects.GetStrips())
            {
                // Colour balance is applied to the region's colours before they are copied into
                // the buffer.
                strip.ApplyColorBalance(region.GetColors());
                // Marks where this region starts, so MapColors touches only the slice this region
                // just added.
                int offset = _concatenatedArray.Count;

                region.AddColorsTo(_concatenatedArray);

                // Channel mapping runs only while the state is enabled; otherwise the balanced
                // colours stay unmapped.
                if (state.GetIsEnabled())
                {
                    strip.OutputChannels.MapColors(_concatenatedArray.Items, offset, region.GetColors().Length);
                }
            }
        }

        if (_isValid)
        {
            // Both bounds are clamped to [0, Count]. Example: with 100 colours, start 10 and end
            // 150, end becomes 100 and 90 colours are copied from index 10. When end is not above
            // start, null is returned instead of an array.
            PutToRange(ref _currentChannelOffset, 0, _concatenatedArray.Count);
            PutToRange(ref _currentChannelLength, 0, _concatenatedArray.Count);
            if (_currentChannelLength - _currentChannelOffset <= 0)
                return null;

            int currLength = _currentChannelLength - _currentChannelOffset;

            if (_cachedColors == null || _cachedColors.Length != currLength)
                _cachedColors = new ColorRGBW[currLength];

            Array.Copy(_concatenatedArray.Items, _currentChannelOffset, _cachedColors, 0, currLength);
        }
        else
        {
            // Without cutting, the whole buffer is returned; ToArray allocates only when the size
            // changed, otherwise the existing array is overwritten.
            if (_cachedColors == null || _cachedColors.Length != _concatenatedArray.Count)
                _cachedColors = _concatenatedArray.ToArray();
            else
                Array.Copy(_concatenatedArray.Items, _cachedColors, _cachedColors.Length);
        }


        // Invert set of leds if inverted flag is enabled
        if (_inverted)
            ReverseColors(ref _cachedColors, _cachedColors.Length);



        return _cachedColors;

    }

    /// <summary>
    /// Swaps pairs from both ends inward; for an odd length the middle stays put. Example: length 5
    /// swaps 0 with 4 and 1 with 3.
    /// </summary>
    protected void ReverseColors(ref ColorRGBW[] colors, int length)
    {
        for (int i = 0; i < length / 2; i++)
        {
            ColorRGBW pomColorRGBW = colors[i];
            colors[i] = colors[length - i - 1];
            colors[length - i - 1] = pomColorRGBW;
        }
    }

    /// <summary>
    /// Write struct to Xml
    /// </summary>
    public void SaveToXml(XmlSaveFile xml, System.Xml.XmlElement element)
    {
        // Only inversion, type and strips are written; the cutting settings are not saved, and
        // loading leaves them at their reset values.
        XmlUtils.AppendAttribute(xml.XmlDoc, element, "Inverted", _inverted.ToString());
        XmlUtils.AppendAttribute(xml.XmlDoc, element, "Type", ((int)_stripType).ToString());

        var stripsNode = xml.XmlDoc.CreateElement("Strips");
        foreach (OutputStrip strip in Strips)
        {
            var stripNode = xml.XmlDoc.CreateElement("Strip");
            strip.Save(xml, stripNode);
            stripsNode.AppendChild(stripNode);
        }
        element.AppendChild(stripsNode);
    }

    /// <summary>
    /// Read struct from Xml
    /// </summary>
    public bool LoadFromXml(XmlLoadFile xml, System.Xml.XmlNode node)
    {
        // Resetting first means an attribute failure returns before any strip is added.
        ResetState();

        // Type must be a non-negative integer; the cast to AvTypes does not check it against the
        // enum members.
        if (!XmlUtils.GetInt32Attribute(node, "Type", 0, int.MaxValue, out int type))
            return false;
        _stripType = (StripType.AvTypes)type;

        if (!XmlUtils.GetBoolAttribute(node, "Inverted", out _inverted))
            return false;



        int iterator = 0;
        foreach (System.Xml.XmlNode subNode in node.ChildNodes)
        {
            if (subNode.Name == "Strips")
            {
                foreach (System.Xml.XmlNode subSubNode in subNode.ChildNodes)
                {
                    var newStrip = new OutputStrip();
                    // A strip element that fails to load is skipped and the remaining ones are
                    // still read.
                    if (newStrip.Load(xml, subSubNode))
                    {
                        newStrip.ParentOutput = this;
                        _strips.Add(newStrip);
                    }

                        
                }
                // Counts Strips elements, so loading succeeds when at least one is present, even
                // if it is empty.
                iterator++;

            }
        }

        foreach (OutputStrip strip in _strips)
        {
            // Resyncs each loaded strip's channel count with the type just read.
            int newMaxChannels = StripType.GetBytesPerColor(StripType.Type);

            if (newMaxChannels != strip.OutputChannels.MaxChannels)
            {
                strip.OutputChannels.MaxChannels = newMaxChannels;
            }
        }

        return iterator >= 1;
    }

    // Names the EthernetOutput2 callers use (joined from src/EthernetOutput2.cs).
    public bool IsSameAs(EthernetOutput2 other) => MatchesSettings(other);
    /// <summary>
    /// These members forward unchanged to the methods above.
    /// </summary>
    public void Reset() => ResetState();
    public EthernetOutput2 Clone() => Duplicate();
    public void SaveXml(XmlSaveFile file, System.Xml.XmlElement element) => SaveToXml(file, element);
    public bool LoadXml(XmlLoadFile file, System.Xml.XmlNode node) => LoadFromXml(file, node);
}
