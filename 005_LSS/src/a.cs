/*
 * Holds several separate pieces of rendering and mapping code, and aliases ColorBalanceCollection
 * to VideoColorBalanceEffect across the project. CanvasState is a mutable bag of seven render
 * values that many alias accessors read and write. EthernetVisualBuilder walks an Ethernet
 * mapping's outputs and turns them into a single-distributor visual representation, with one point
 * strip per output. InsertOutputStripCommand is an undoable edit that inserts a strip clone into
 * an output, or removes one and queues a blackout. StripRange and VideoColorBalanceEffect are a
 * small value record and a plugin wrapper over a colour balance list.
 */
global using ColorBalanceCollection = VideoColorBalanceEffect;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using DynamicData;
using LSS.GUI;
using LSS.GUI.NewDesign.MainWindow;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.SceneCommands;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Scenes;
using FenbeRa.LEDNET3.VisualRepresentation;
using FenbeRa.SystemUtils.Plugins;
using FenbeRa.Xml;
using ReactiveUI;
using SkiaSharp;

/// <summary>
/// Every getter and setter reads or writes a field directly, with no validation or change
/// notification. All the alias members below forward to the same seven fields, so a write under one
/// name shows up under every other name: after SetTime(2.5), both NormalizedCalcTime and
/// GetZoomLevel() return 2.5.
/// </summary>
public sealed class CanvasState
{
    private double zoomLevel;

    private ClipState viewport;

    private ColorAdjustments palette;

    private LayerCollection selection;

    private SKRect bounds;

    private bool isDirty;

    private bool isLocked;

    /// <summary>
    /// Viewport, palette and selection stay null until a caller sets them, so readers must handle
    /// null before the first set.
    /// </summary>
    public CanvasState()
    {
        this.SetZoomLevel(0d);
        this.SetViewport(null);
        this.SetPalette(null);
        this.SetSelection(null);
        this.SetBounds(default(SKRect));
        this.SetIsDirty(false);
        this.SetIsLocked(false);
    }

    public double GetZoomLevel()
    {
        return this.zoomLevel;
    }

    public void SetZoomLevel(double value)
    {
        this.zoomLevel = value;
    }

    public ClipState GetViewport()
    {
        return this.viewport;
    }

    public void SetViewport(ClipState value)
    {
        this.viewport = value;
    }

    public ColorAdjustments GetPalette()
    {
        return this.palette;
    }

    public void SetPalette(ColorAdjustments value)
    {
        this.palette = value;
    }

    public LayerCollection GetSelection()
    {
        return this.selection;
    }

    public void SetSelection(LayerCollection value)
    {
        this.selection = value;
    }

    public SKRect GetBounds()
    {
        return this.bounds;
    }

    public void SetBounds(SKRect value)
    {
        this.bounds = value;
    }

    public bool GetIsDirty()
    {
        return this.isDirty;
    }

    public void SetIsDirty(bool value)
    {
        this.isDirty = value;
    }

    public bool GetIsLocked()
    {
        return this.isLocked;
    }

    public void SetIsLocked(bool value)
    {
        this.isLocked = value;
    }

    // The names its callers use (the render context the image generators and their render jobs
    // take is this class, issue 6): the time, clip state, colour adjustments, strips, bounds and
    // the two mirror flags under their other names.
    public double GetTime() => GetZoomLevel();
    public void SetTime(double value) => SetZoomLevel(value);
    public ClipState GetClip() => GetViewport();
    public void SetClip(ClipState value) => SetViewport(value);
    public ColorAdjustments GetEffect() => GetPalette();
    public void SetEffect(ColorAdjustments value) => SetPalette(value);
    /// <summary>
    /// Writes the selection; there is no matching GetMask, so read it back through GetSelection,
    /// eag or SceneId.
    /// </summary>
    public void SetMask(LayerCollection value) => SetSelection(value);
    public bool GetIsEnabled() => GetIsDirty();
    public void SetIsEnabled(bool value) => SetIsDirty(value);
    public double eaa() => GetZoomLevel();
    public void eab(double value) => SetZoomLevel(value);
    public ClipState eac() => GetViewport();
    public ColorAdjustments eae() => GetPalette();
    public void eaf(ColorAdjustments value) => SetPalette(value);
    public LayerCollection eag() => GetSelection();
    public void eah(LayerCollection value) => SetSelection(value);
    public SKRect eai() => GetBounds();
    public void eaj(SKRect value) => SetBounds(value);
    public bool eak() => GetIsDirty();
    public void eal(bool value) => SetIsDirty(value);
    public bool eam() => GetIsLocked();
    public void ean(bool value) => SetIsLocked(value);
    public double GetProgress() => GetZoomLevel();
    public double GetRelativeTime() => GetZoomLevel();
    public ClipState GetSettings() => GetViewport();
    public ColorAdjustments GetDataSpace() => GetPalette();
    public LayerCollection GetStripGroup() => GetSelection();
    public LayerCollection GetRenderData() => GetSelection();
    public LayerCollection GetLedSnapshot() => GetSelection();
    public ClipState GetRenderTarget() => GetViewport();
    public ColorAdjustments GetRenderLayerMask() => GetPalette();
    public SKRect GetRenderModeInfo() => GetBounds();
    /// <summary>
    /// Returns the whole bounds rectangle, not a number.
    /// </summary>
    public SKRect GetWidth() => GetBounds();
    /// <summary>
    /// IsInvertedX and GetHeight both return isDirty, while IsInvertedY and GetFontSettings both
    /// return isLocked.
    /// </summary>
    public bool IsInvertedX() => GetIsDirty();
    public bool GetHeight() => GetIsDirty();
    public bool IsInvertedY() => GetIsLocked();
    public bool GetFontSettings() => GetIsLocked();
    /// <summary>
    /// Read-only property despite its name; it returns the selection and cannot set it.
    /// </summary>
    public LayerCollection SetInfo => GetSelection();
    public ColorAdjustments SourceInfo => GetPalette();
    public SKRect IsCompositionRenderMode => GetBounds();
    public bool IsPreviewAsEditorRenderMode => GetIsDirty();
    public bool IsPreviewAsIsRenderMode => GetIsLocked();
    public double NormalizedCalcTime { get => GetZoomLevel(); set => SetZoomLevel(value); }
    public ClipState Setup { get => GetViewport(); set => SetViewport(value); }
    public ColorAdjustments Repetition { get => GetPalette(); set => SetPalette(value); }
    public LayerCollection SceneId { get => GetSelection(); set => SetSelection(value); }
    public SKRect CrcRepetition { get => GetBounds(); set => SetBounds(value); }
    public bool CrcPlayCount { get => GetIsDirty(); set => SetIsDirty(value); }
    public bool CrcPreCalcId { get => GetIsLocked(); set => SetIsLocked(value); }
}

/// <summary>
/// The result always has exactly one distributor, with index 0. Its strips come one per LED output,
/// in output order.
/// </summary>
internal sealed class EthernetVisualBuilder
{
    public VREthernet BuildVisualRepresentation(EthernetMapping mapping)
    {
        VREthernet obj = new VREthernet();
        obj.Distributors.Add(this.BuildDistributor(mapping));
        return obj;
    }

    private VRDistr BuildDistributor(EthernetMapping mapping)
    {
        VRDistr v = new VRDistr
        {
            DistrIndex = 0
        };
        // Loops by index because each output's position becomes the StripIndex of the strip built
        // for it.
        for (int i = 0; i < mapping.Outputs.Count; i++)
        {
            LedOutput output = mapping.Outputs[i];
            v.Strips.Add(this.BuildOutputStrip(i, output));
        }
        return v;
    }

    private VRStrip BuildStrip(OutputStrip strip)
    {
        List<Vertex> points = new List<Vertex>();
        // StripIndex is this strip's position within its parent output's strip list, narrowed to
        // ushort.
        VRStrip vrstrip = new VRStrip
        {
            Type = strip.ParentOutput.StripType.Type,
            StripIndex = (ushort)ListEx.IndexOf<OutputStrip>(strip.ParentOutput.Strips, strip)
        };
        LedStrip ledStrip = strip.Strip;
        foreach (PointSeries series in ledStrip.LEDRepresentation.dsp())
        {
            // A closed series is appended in reverse, so stored points a, b, c are added as c, b,
            // a; an open series keeps its stored order.
            if (series.IsClosed())
            {
                for (int i = 0; i < series.GetPoints().Count; i++)
                {
                    points.Add(series.GetPoints()[series.GetPoints().Count - 1 - i]);
                }
            }
            else
            {
                foreach (Vertex point in series.GetPoints())
                {
                    points.Add(point);
                }
            }
        }
        int j = 0;
        int num = points.Count - 1;
        // Both range ends are inclusive: without cutting the whole list is used, with cutting
        // CuttingStart through CuttingEnd.
        if (strip.Cutting)
        {
            j = strip.CuttingStart;
            num = strip.CuttingEnd;
        }
        // Ends past the list are clamped to the last point. With 10 points, cutting 3..20 yields
        // points 3..9, and cutting 12..15 yields only point 9.
        if (j >= points.Count)
        {
            j = points.Count - 1;
        }
        if (num >= points.Count)
        {
            num = points.Count - 1;
        }
        // Empty point lists (count-1 is -1), negative starts and reversed ranges such as 5..2
        // produce null, which the caller skips.
        if (j < 0 || num < 0 || j > num)
        {
            return null;
        }
        while (j <= num)
        {
            Vertex point2 = points[j];
            // Only X and Y are kept from each Vertex.
            vrstrip.Points.Add(new PointF(point2.X, point2.Y));
            j++;
        }
        return vrstrip;
    }

    /// <summary>
    /// Builds each output strip and drops the null ones. It then concatenates their points in strip
    /// order into one strip tagged with the output's index and strip type. An output whose strips
    /// all come back null still yields a strip, just with an empty point list.
    /// </summary>
    private VRStrip BuildOutputStrip(int outputIndex, LedOutput output)
    {
        PointCollector collector = new PointCollector();
        List<VRStrip> list = new List<VRStrip>();
        foreach (OutputStrip outputStrip in (IEnumerable<OutputStrip>)output.Strips)
        {
            VRStrip item;
            if ((item = this.BuildStrip(outputStrip)) != null)
            {
                list.Add(item);
            }
        }
        collector.points = new List<PointF>();
        foreach (VRStrip vrstrip in list)
        {
            List<PointF> points = vrstrip.Points;
            Action<PointF> action;
            // The append delegate is created on first use and reused for the remaining strips.
            if ((action = collector.pointAction) == null)
            {
                action = (collector.pointAction = new Action<PointF>(collector.AddPoint));
            }
            points.ForEach(action);
        }
        return new VRStrip
        {
            Type = output.StripType.Type,
            StripIndex = (ushort)outputIndex,
            Points = collector.points
        };
    }

    /// <summary>
    /// Pairs the target list with a cached delegate that appends into it.
    /// </summary>
    private sealed class PointCollector
    {
        public List<PointF> points;

        public Action<PointF> pointAction;

        internal void AddPoint(PointF point)
        {
            this.points.Add(point);
        }
    }
}

/// <summary>
/// Position.Row selects the output in the selected mapping's Ethernet outputs, and Position.Column
/// selects the strip slot. Execute inserts a clone of the stored strip, so the stored strip itself
/// is never placed in an output and repeated executes each add a fresh copy.
/// </summary>
public sealed class InsertOutputStripCommand : CommandBase2
{
    private OutputStrip strip;

    /// <summary>
    /// Stays empty until the two-argument constructor or Copy sets it.
    /// </summary>
    private GridCell position = GridCell.CreateEmpty();

    public InsertOutputStripCommand()
    {
    }

    public InsertOutputStripCommand(GridCell position, OutputStrip strip)
    {
        this.position = position;
        this.strip = strip;
    }

    public override string TypeName
    {
        get
        {
            return "InsertMEOutputStrip";
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            return ActionKind.Edit;
        }
    }

    public override string GenerateDescription(MainViewModel viewModel)
    {
        return "Insert output strip";
    }

    public override void Clear()
    {
        this.position = GridCell.CreateEmpty();
        this.strip = null;
    }

    /// <summary>
    /// Copy throws InvalidCastException if other is a different command type. The strip reference
    /// is shared with other, not cloned.
    /// </summary>
    public override void Copy(CommandBase2 other)
    {
        this.Clear();
        InsertOutputStripCommand insertOutputStripCommand = (InsertOutputStripCommand)other;
        this.position = insertOutputStripCommand.position;
        this.strip = insertOutputStripCommand.strip;
    }

    /// <summary>
    /// A clone shares the strip reference with this command, which is harmless because Execute only
    /// ever inserts clones of it.
    /// </summary>
    public override CommandBase2 Clone()
    {
        InsertOutputStripCommand insertOutputStripCommand = new InsertOutputStripCommand();
        insertOutputStripCommand.Copy(this);
        return insertOutputStripCommand;
    }

    public override void Execute(MainViewModel viewModel)
    {
        // Assumes a selected mapping exists and Row is in range; otherwise the lookups throw.
        EthernetMapping ethernet = viewModel.SelectedMapping.Ethernet;
        LedOutput output = ethernet.Outputs[this.position.Row];
        // A column of -1 inserts at the front, and any other column inserts at that index.
        if (this.position.Column == -1)
        {
            output.InsertStrip(0, this.strip.Clone());
        }
        else
        {
            output.InsertStrip(this.position.Column, this.strip.Clone());
        }
        // The view is refreshed only when the shell window exists and its active view is a mapping
        // view.
        ShellWindow newShellWindow = viewModel.NewShellWindow;
        if (newShellWindow != null)
        {
            MappingView mappingView = newShellWindow.ActiveView as MappingView;
            if (mappingView != null)
            {
                mappingView.Refresh();
            }
        }
    }

    public override void InvExecute(MainViewModel viewModel)
    {
        EthernetMapping ethernet = viewModel.SelectedMapping.Ethernet;
        LedOutput output = ethernet.Outputs[this.position.Row];
        // With column -1 this path removes the last strip; otherwise it removes the strip at the
        // stored column.
        if (this.position.Column == -1)
        {
            OutputStrip lastStrip = ((IReadOnlyList<OutputStrip>)output.Strips)[((IReadOnlyCollection<OutputStrip>)output.Strips).Count - 1];
            int num = 0;
            foreach (OutputStrip outputStrip in (IEnumerable<OutputStrip>)output.Strips)
            {
                num += outputStrip.LEDsCount;
            }
            // The total LED count is taken while the strip is still present, and the blackout span
            // is the tail that the output shrinks by. With strips of 30, 50 and 20 LEDs, removing
            // the last gives arguments 80 and 100.
            ethernet.QueueBlackout(this.position.Row, num - lastStrip.LEDsCount, num);
            output.RemoveStrip(((IReadOnlyCollection<OutputStrip>)output.Strips).Count - 1);
        }
        else
        {
            OutputStrip insertedStrip = ((IReadOnlyList<OutputStrip>)output.Strips)[this.position.Column];
            int num2 = 0;
            foreach (OutputStrip outputStrip2 in (IEnumerable<OutputStrip>)output.Strips)
            {
                num2 += outputStrip2.LEDsCount;
            }
            // The span is always taken from the end of the output, not from the removed strip's
            // own position. Removing a 30-LED strip from a 100-LED output passes 70 and 100,
            // because later strips shift down and the last 30 positions fall out of use.
            ethernet.QueueBlackout(this.position.Row, num2 - insertedStrip.LEDsCount, num2);
            output.RemoveStrip(this.position.Column);
        }
        viewModel.RenderingMachine.kap(450);
        ShellWindow newShellWindow = viewModel.NewShellWindow;
        if (newShellWindow != null)
        {
            MappingView mappingView = newShellWindow.ActiveView as MappingView;
            if (mappingView != null)
            {
                mappingView.Refresh();
            }
        }
    }
}

/// <summary>
/// Index, start and end of -1 with an empty label mean unset. No check keeps start at or below end.
/// </summary>
public struct StripRange
{
    public int index;

    public string label;

    public int start;

    public int end;

    /// <summary>
    /// new StripRange() runs this constructor, but default(StripRange) and fresh array elements
    /// skip it and hold zeros and a null label.
    /// </summary>
    public StripRange()
    {
        this.index = -1;
        this.label = "";
        this.start = -1;
        this.end = -1;
        this.Reset();
    }

    /// <summary>
    /// Every field is first assigned its unset value and then overwritten with the arguments, which
    /// are stored unchecked.
    /// </summary>
    public StripRange(int index, string label, int start, int end)
    {
        this.index = -1;
        this.label = "";
        this.start = -1;
        this.end = -1;
        this.index = index;
        this.label = label;
        this.start = start;
        this.end = end;
    }

    private void Reset()
    {
        this.index = -1;
        this.label = "";
        this.start = -1;
        this.end = -1;
    }
}

/// <summary>
/// A plugin wrapper over ColorBalanceList; Start does nothing.
/// </summary>
public sealed class VideoColorBalanceEffect : ColorBalanceList, IPluginController, IPlugin
{
    public string TypeName
    {
        get
        {
            return "VideoColorBalance";
        }
    }

    public void Initialize()
    {
        // Initialize empties the inherited colorBalances list.
        this.colorBalances.Clear();
    }

    public void Start()
    {
    }

    public IPluginController Duplicate()
    {
        VideoColorBalanceEffect videoColorBalance = new VideoColorBalanceEffect();
        // The new instance's contents come from the inherited CopyFrom, so how deep the copy goes
        // depends on that method.
        videoColorBalance.CopyFrom(this);
        return videoColorBalance;
    }
}
