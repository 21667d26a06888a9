/*
 * Undoable edit that inserts a copy of an output strip into one Ethernet output port of the
 * selected mapping, at the strip position held in a GridCell, or at the front when that position
 * is -1. Execute inserts the strip, and InvExecute removes one after requesting a blackout for an
 * LED span. Both refresh the mapping view when it is the active view.
 */
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class InsertStripCommand : IEditCommand
{
    #region Constructor
    public InsertStripCommand() { }
    public InsertStripCommand(GridCell portIndex, OutputStrip outputStrip)
    {
        _portIndex = portIndex;
        _outputStrip = outputStrip;
    }
    #endregion // Constructor

    #region Properties
    public override string TypeName
    {
        get { return "InsertMEOutputStrip"; }
    }
    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }
    #endregion // Properties

    #region Methods
    public override string GenerateDescription(ActionContext context)
    {
        return "Insert output strip";
    }
    public override void Clear()
    {
        _portIndex = GridCell.CreateEmpty();            
        _outputStrip = null;
    }
    /// <summary>
    /// Copies the port cell and the same OutputStrip reference, so a clone shares the strip object;
    /// Execute inserts that object's Clone() result rather than the object itself.
    /// </summary>
    public override void Copy(IEditCommand other)
    {
        Clear();

        InsertStripCommand actionTyped = (InsertStripCommand)other;

        _portIndex = actionTyped._portIndex;            
        _outputStrip = actionTyped._outputStrip;
    }
    public override IEditCommand Clone()
    {
        InsertStripCommand result = new InsertStripCommand();
        result.Copy(this);
        return result;
    }
    public override void Execute(ActionContext context)
    {
        EthernetMapping ethernetMapping = context.SelectedMapping.Ethernet;
        EthernetOutput2 port = ethernetMapping.Outputs[_portIndex.Port];

        if (_portIndex.Strip == -1)
        {
            port.InsertStrip(0, _outputStrip.Clone());
        }
        else
        {
            port.InsertStrip(_portIndex.Strip, _outputStrip.Clone());
        }

        LSS.GUI.NewDesign.Shell.ShellWindow sw = context.NewShellWindow;

        if (sw != null)
        {
            LSS.GUI.NewDesign.Mapping.MappingView mappingView = sw.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
            if (mappingView != null)
            {
                mappingView.Refresh();
            }
        }
    }
    public override void InvExecute(ActionContext context)
    {
        EthernetMapping ethernetMapping = context.SelectedMapping.Ethernet;
        EthernetOutput2 port = ethernetMapping.Outputs[_portIndex.Port];
        int newLEDsCount;
        int numLeds;

        // For Strip -1 the last strip is removed. The blackout span runs from the total LED count
        // minus that strip's count up to the total. Example: strips of 100, 50 and 30 LEDs give
        // 180 in total and a span of 150 to 180.
        if (_portIndex.Strip == -1)
        {
            OutputStrip lastStrip = port.Strips[port.Strips.Count - 1];

            numLeds = 0;
            foreach (OutputStrip stip in port.Strips)
            {
                numLeds += stip.LEDsCount;
            }

            ethernetMapping.AddBlackoutRequest(_portIndex.Port, numLeds - lastStrip.LEDsCount, numLeds);

            port.RemoveStrip(port.Strips.Count - 1);
        }
        else
        {
            // The span has the removed strip's length and ends at the port's total, so removing
            // the 50-LED strip from 100, 50, 30 requests 130 to 180.
            OutputStrip strip = port.Strips[_portIndex.Strip];

            newLEDsCount = 0;
            foreach (OutputStrip stip in port.Strips)
            {
                newLEDsCount += stip.LEDsCount;
            }

            ethernetMapping.AddBlackoutRequest(_portIndex.Port, newLEDsCount - strip.LEDsCount, newLEDsCount);
            port.RemoveStrip(_portIndex.Strip);
        }

        // Removal happens before this wait, and the view refresh after it.
        context.RenderingMachine.WaitForRenderingToComplete(450);

        LSS.GUI.NewDesign.Shell.ShellWindow sw = context.NewShellWindow;

        if (sw != null)
        {
            LSS.GUI.NewDesign.Mapping.MappingView mappingView = sw.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;
            if (mappingView != null)
            {
                mappingView.Refresh();
            }
        }
    }
    #endregion // Methods

    #region Private Data Members
    private GridCell _portIndex = GridCell.CreateEmpty();
    private OutputStrip _outputStrip = null;
    #endregion // Private Data Members
}
