/*
 * Moves the strip found at stripIndex in WEStrips to targetIndex and can undo that move.
 * RememberOrigValue must run before Execute, because both Execute and InvExecute depend on
 * origIndex. Each run passes the strip to eax and then to eaw with an index, calls gof on the
 * preview renderer and refreshes the shell's MappingView if that view is active.
 */
using LSS.Data;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.Mapping;

public sealed class MoveStripAction : IEditCommand
{
    /// <summary>
    /// All three indices start at -1 and return to -1 in Clear.
    /// </summary>
    private int stripIndex = -1;
    private int targetIndex = -1;
    private int origIndex = -1;

    public MoveStripAction() { }


    public MoveStripAction(int From, int To)
    {
        stripIndex = From;
        targetIndex = To;
    }


    public override string TypeName => "MoveStrip";

    public override ActionKind ActionType => ActionKind.Edit;


    /// <summary>
    /// Names whichever strip currently sits at stripIndex.
    /// </summary>
    public override string GenerateDescription(ActionContext sWorkspace)
    {
        StripCollection WE = sWorkspace.WEStrips;
        LedStrip aLEDStrip = WE.LEDStrips[stripIndex];
        return "Move " + aLEDStrip.Name;
    }


    public override void Clear()
    {
        stripIndex = -1;
        targetIndex = -1;
        origIndex = -1;
    }


    /// <summary>
    /// origIndex is copied as well, so a clone made after RememberOrigValue can still undo.
    /// </summary>
    public override void Copy(IEditCommand source)
    {
        Clear();
        MoveStripAction AN = (MoveStripAction)source;
        stripIndex = AN.stripIndex;
        targetIndex = AN.targetIndex;
        origIndex = AN.origIndex;
    }


    public override IEditCommand Clone()
    {
        MoveStripAction AN = new MoveStripAction();
        AN.Copy(this);
        return AN;
    }


    public override void Execute(ActionContext sWorkspace)
    {
        StripCollection WE = sWorkspace.WEStrips;
        var aLEDStrip = WE.LEDStrips[stripIndex];
        WE.eax(aLEDStrip);
        // Adjust target index
        WE.eaw(origIndex < targetIndex ? (targetIndex - 1) : targetIndex, aLEDStrip);
        sWorkspace.PreviewRenderer.gof();

        ShellWindow SW = sWorkspace.NewShellWindow;
        if (SW != null)
        {
            var TW = SW.ActiveView as MappingView;
            if (TW != null)
            {
                TW.Refresh();
            }
        }
    }


    public override void InvExecute(ActionContext sWorkspace)
    {
        StripCollection WE = sWorkspace.WEStrips;
        var aLEDStrip = WE.LEDStrips[stripIndex];
        WE.eax(aLEDStrip);
        // Uses the position captured by RememberOrigValue; if that was never called, -1 is passed.
        WE.eaw(origIndex, aLEDStrip);
        sWorkspace.PreviewRenderer.gof();

        ShellWindow SW = sWorkspace.NewShellWindow;
        if (SW != null)
        {
            var TW = SW.ActiveView as MappingView;
            if (TW != null)
            {
                TW.Refresh();
            }
        }
    }


    public override void RememberOrigValue(ActionContext sWorkspace)
    {
        StripCollection WE = sWorkspace.WEStrips;
        var aLEDStrip = WE.LEDStrips[stripIndex];
        // Looks the strip up and asks for its position, which equals stripIndex unless the same
        // strip appears earlier in the list.
        origIndex = WE.LEDStrips.IndexOf(aLEDStrip);
    }
}
