/*
 * Maps a fixed set of four Ethernet outputs, each holding a list of strips, into one RGBW frame
 * and sends it through the parent NetMapping. ApplyEffect first sets every point of the given
 * groups to full value, then lets the RgbwOutputBuilder fill the shared frame. It then blacks out
 * the queued LED ranges and exports the raw bytes as image data. Each blackout request lasts for
 * five sends, and Clear, Reset, Disconnect and Initialize all drop the queue. Strips are addressed
 * by GridCell (output index and strip column), and Save and Load store the outputs as ordered
 * Output elements.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.LEDNET3;
using FenbeRa.LEDNET3.FrameConstruct;
using FenbeRa.Performance;
using FenbeRa.Xml;
using ReactiveUI;

public sealed class EthernetMapping : ConnectableNode
{
    /// <summary>
    /// Pending blackout ranges. ApplyEffect ages them on every send and removes each one once its
    /// frames run out.
    /// </summary>
    private readonly List<BlackoutRequest> _blackoutRequests;

    private NetMapping _parent;

    private readonly AvaloniaList<EthernetOutput2> _outputs;

    private readonly RgbwOutputBuilder _outputBuilder;

    /// <summary>
    /// The one frame that every send builds into, blacks out and exports; it is kept between calls.
    /// </summary>
    private readonly RGBWFrame _frame;

    private readonly ByteArray _buffer;

    /// <summary>
    /// Passed by ref to ToArrayNoCreate on each send, then handed to SendPacket.
    /// </summary>
    private byte[] _rawData;

    public EthernetMapping()
    {
        _blackoutRequests = new List<BlackoutRequest>();
        _outputs = new AvaloniaList<EthernetOutput2>();
        _outputBuilder = new RgbwOutputBuilder();
        _frame = new RGBWFrame();
        _buffer = new ByteArray();
        // Every new mapping starts with exactly GetOutputCount (4) outputs. Clear and CopyFrom
        // index them by that count, not by the list's size.
        for (int i = 0; i < GetOutputCount(); i++)
        {
            EthernetOutput2 output = new EthernetOutput2();
            output.StripType = StripType.GetStrip((StripType.AvTypes)2);
            AddOutput(output);
        }
    }

    public static int GetOutputCount()
    {
        return 4;
    }

    public override string TypeName => "MappingEthernet";

    public override string DisplayName => "Ethernet";

    public override bool IsConnected => _parent.IsConnected;

    public AvaloniaList<EthernetOutput2> Outputs => _outputs;

    /// <summary>
    /// True only when no output has any strips, so a mapping with only empty outputs counts as
    /// empty.
    /// </summary>
    public override bool IsEmpty
    {
        get
        {
            foreach (EthernetOutput2 output in _outputs)
            {
                if (output.Strips.Count != 0)
                {
                    return false;
                }
            }
            return true;
        }
    }

    public override NetMapping Parent
    {
        get => _parent;
        set
        {
            // Setting the same reference again returns early, so no Parent change is raised.
            if (ReferenceEquals(_parent, value))
            {
                return;
            }
            _parent = value;
            this.RaisePropertyChanged("Parent");
        }
    }

    public override void Clear()
    {
        // Drops the pending blackouts and resets the four outputs. Their strips are cleared
        // through Reset, not removed from the list.
        OnStart();
        for (int i = 0; i < GetOutputCount(); i++)
        {
            _outputs[i].Reset();
        }
        this.RaisePropertyChanged("Outputs");
    }

    public override void CopyFrom(ConnectableNode node)
    {
        EthernetMapping other = node as EthernetMapping;
        // The target is cleared first, so each output ends up as a copy of the output at the same
        // index in the source.
        Clear();
        for (int i = 0; i < GetOutputCount(); i++)
        {
            _outputs[i].CopyFrom(other._outputs[i]);
        }
    }

    public override ConnectableNode Clone()
    {
        // The new mapping already has its four default outputs, which CopyFrom overwrites. The
        // copy shares this mapping's parent reference.
        EthernetMapping copy = new EthernetMapping();
        copy.CopyFrom(this);
        copy.Parent = _parent;
        return copy;
    }

    public override bool IsEqualTo(ConnectableNode node)
    {
        EthernetMapping other = (EthernetMapping)node;
        // Outputs are compared pairwise by position with IsSameAs, so the same outputs in a
        // different order are not equal.
        if (_outputs.Count != other._outputs.Count)
        {
            return false;
        }
        for (int i = 0; i < _outputs.Count; i++)
        {
            if (!_outputs[i].IsSameAs(other._outputs[i]))
            {
                return false;
            }
        }
        return true;
    }

    public override void Reset()
    {
        OnStart();
    }

    public override void Disconnect()
    {
        OnStart();
    }

    public void MoveOutput(EthernetOutput2 output, int index)
    {
        int currentIndex = _outputs.IndexOf(output);
        // Removing the output first shifts every later item down one place, so a forward move
        // inserts at index - 1. For [A,B,C,D], moving A to 3 gives [B,C,A,D], and moving D to 1
        // gives [A,D,B,C].
        if (currentIndex < index)
        {
            _outputs.RemoveAt(currentIndex);
            _outputs.Insert(index - 1, output);
        }
        else
        {
            _outputs.RemoveAt(currentIndex);
            _outputs.Insert(index, output);
        }
        output.ParentMappingEthernet = this;
        this.RaisePropertyChanged("Outputs");
        // Every output's Title is refreshed because a move can change the position of several
        // outputs.
        foreach (EthernetOutput2 item in _outputs)
        {
            item.RaisePropertyChanged("Title");
        }
    }

    private void AddOutput(EthernetOutput2 output)
    {
        _outputs.Add(output);
        output.ParentMappingEthernet = this;
        this.RaisePropertyChanged("Outputs");
    }

    /// <summary>
    /// Matches by reference, not by value. It returns the first hit, scanning outputs in order and
    /// then strips, or GridCell.Invalid() if there is none.
    /// </summary>
    public GridCell FindStripLocation(OutputStrip strip)
    {
        for (int outputIndex = 0; outputIndex < _outputs.Count; outputIndex++)
        {
            EthernetOutput2 output = _outputs[outputIndex];
            for (int stripIndex = 0; stripIndex < output.Strips.Count; stripIndex++)
            {
                if (ReferenceEquals(output.Strips[stripIndex], strip))
                {
                    GridCell address = new GridCell();
                    address.OutputIndex = outputIndex;
                    address.Column = stripIndex;
                    return address;
                }
            }
        }
        return GridCell.Invalid();
    }

    public OutputStrip GetStripAt(GridCell address)
    {
        // Gives null for the invalid address or a column of -1.
        if (address == GridCell.Invalid() || address.Column == -1)
        {
            return null;
        }
        EthernetOutput2 output = _outputs[address.OutputIndex];
        IAvaloniaReadOnlyList<OutputStrip> strips = output.Strips;
        // A column equal to the strip count, one past the last strip, also gives null.
        if (address.Column == strips.Count)
        {
            return null;
        }
        return strips[address.Column];
    }

    // The callers' names for GetStripAt and FindStripLocation.
    public OutputStrip StripAt(GridCell address) => GetStripAt(address);
    public OutputStrip GetOutputStrip(GridCell address) => GetStripAt(address);
    public OutputStrip GetUnit(GridCell address) => GetStripAt(address);
    public GridCell GetAddressOf(OutputStrip strip) => FindStripLocation(strip);
    public GridCell GetAddrOfOutputStrip(OutputStrip strip) => FindStripLocation(strip);

    public void CountOutputLeds(int outputIndex)
    {
        AvaloniaList<EthernetOutput2> outputs = ApplicationController.GetInstance().Context.SelectedMapping.Ethernet.Outputs;
        EthernetOutput2 output = outputs[outputIndex];
        int ledCount = 0;
        foreach (OutputStrip strip in output.Strips)
        {
            ledCount += strip.LEDsCount;
        }
    }

    /// <summary>
    /// Looks up the output in the application's selected mapping, but queues the request on this
    /// instance.
    /// </summary>
    public void AddBlackoutRequest(int outputIndex, int startLed, int ledCount)
    {
        AvaloniaList<EthernetOutput2> outputs = ApplicationController.GetInstance().Context.SelectedMapping.Ethernet.Outputs;
        EthernetOutput2 output = outputs[outputIndex];
        int totalLeds = 0;
        foreach (OutputStrip strip in output.Strips)
        {
            totalLeds += strip.LEDsCount;
        }
        _blackoutRequests.Add(new BlackoutRequest(_frame, outputIndex, startLed, ledCount));
    }

    // The callers' names for AddBlackoutRequest (the LED range an output no longer drives).
    public void QueueBlackout(int outputIndex, int startLed, int ledCount) => AddBlackoutRequest(outputIndex, startLed, ledCount);
    public void EnanchOutput(int outputIndex, int startLed, int ledCount) => AddBlackoutRequest(outputIndex, startLed, ledCount);
    public void InsertApaCurve(int outputIndex, int startLed, int ledCount) => AddBlackoutRequest(outputIndex, startLed, ledCount);
    public void SetOutputAssignedLEDs(int outputIndex, int startLed, int ledCount) => AddBlackoutRequest(outputIndex, startLed, ledCount);

    public override void ApplyEffect(LedStripSet strips, IList<LedStrip> groups, EthernetDevice device, bool flag)
    {
        // _parent is tested first because IsConnected reads _parent.IsConnected.
        if (_parent == null || !IsConnected)
        {
            return;
        }
        // Before the frame is built, every point of every pixel group in the given groups is set
        // to 255 red, green, blue and mode.
        foreach (LedStrip group in groups)
        {
            foreach (PixelGroup2 pixels in group.LEDRepresentation.GetPixelGroups())
            {
                List<Vertex> points = pixels.GetPoints();
                for (int i = 0; i < points.Count; i++)
                {
                    Vertex point = points[i];
                    point.Red = 255;
                    point.Green = 255;
                    point.Blue = 255;
                    point.Mode = 255;
                    // The changed point is written back by index so the change reaches the list
                    // even when Vertex is a value type.
                    points[i] = point;
                }
            }
        }
        try
        {
            FrameState state = new FrameState();
            state.SetStrips(groups);
            state.SetLedController(strips);
            state.SetHasChanges(true);
            state.SetRgbwFrame(_frame);
            state.SetSelectedIndex(device != null ? device.GetLinkState() : 4);
            // The builder fills _frame from this mapping's outputs and the state; the blackouts
            // below then overwrite parts of it.
            _outputBuilder.BuildRgbwFrame(this, state, flag);
            // The loop runs backwards so that RemoveAt does not shift requests not yet visited.
            for (int i = _blackoutRequests.Count - 1; 0 <= i; i--)
            {
                BlackoutRequest request = _blackoutRequests[i];
                // A new request returns true on five sends and is blacked out on each of them. On
                // the sixth send it returns false and is removed without being applied.
                if (!request.TryConsumeFrame())
                {
                    _blackoutRequests.RemoveAt(i);
                }
                else
                {
                    RGBWFrameTools.MakeBlackForOutputLeds(_frame, request.GetOutput(), request.GetStartLed(), request.GetLedCount());
                }
            }
            // Export runs after the blackouts so the sent bytes include them.
            _frame.ExportRawRGBW().ToArrayNoCreate(ref _rawData);
            _parent.SendPacket(OutputProtocol.DeviceCommandKind.ImageData, _rawData);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Only builds the frame, with the flag false. It neither sends it nor applies blackouts.
    /// </summary>
    public void SendFrame(FrameState state)
    {
        _outputBuilder.BuildRgbwFrame(this, state, false);
    }

    public void ClearBlackouts()
    {
        _blackoutRequests.Clear();
    }

    /// <summary>
    /// Starts the mapping afresh: the pending blackouts are dropped (the outputs keep their strips).
    /// </summary>
    public override void Initialize() => ClearBlackouts();

    // Clear, Reset and Disconnect's name for Initialize.
    private void OnStart() => Initialize();

    /// <summary>
    /// Writes one Output child per output, in list order; Load relies on that order.
    /// </summary>
    public override void Save(XmlSaveFile file, XmlElement element)
    {
        foreach (EthernetOutput2 output in _outputs)
        {
            XmlElement outputElement = file.XmlDoc.CreateElement("Output");
            output.SaveXml(file, outputElement);
            element.AppendChild(outputElement);
        }
    }

    /// <summary>
    /// Clears first, so outputs without a matching element stay reset. Children not named Output
    /// are skipped.
    /// </summary>
    public override bool Load(XmlLoadFile file, XmlNode node)
    {
        Clear();
        int index = 0;
        foreach (XmlNode child in node.ChildNodes)
        {
            if (child.Name != "Output")
            {
                continue;
            }
            // The nth Output element loads into output n. The first failed load returns false, and
            // later outputs are left untouched.
            if (!_outputs[index].LoadXml(file, child))
            {
                return false;
            }
            index++;
        }
        return true;
    }

    /// <summary>
    /// A blackout of ledCount LEDs from startLed on one output, kept for a fixed number of sends.
    /// The -1 field defaults are always replaced by the constructor.
    /// </summary>
    private sealed class BlackoutRequest
    {
        private int _output = -1;

        private int _startLed = -1;

        private int _ledCount = -1;

        private int _framesLeft;

        public BlackoutRequest(RGBWFrame frame, int output, int startLed, int ledCount)
        {
            _output = output;
            _startLed = startLed;
            _ledCount = ledCount;
            // Five sends per request.
            _framesLeft = 5;
        }

        public int GetOutput()
        {
            return _output;
        }

        public int GetStartLed()
        {
            return _startLed;
        }

        public int GetLedCount()
        {
            return _ledCount;
        }

        /// <summary>
        /// Counts one send down and reports whether the request still applies; at zero it stays
        /// false.
        /// </summary>
        public bool TryConsumeFrame()
        {
            if (_framesLeft > 0)
            {
                _framesLeft--;
                return true;
            }
            return false;
        }
    }
}
