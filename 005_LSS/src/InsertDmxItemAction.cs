/*
 * Undoable edit that inserts one channel slot, in sorted position, into the selected mapping's DMX
 * list; InvExecute removes the same slot. Both directions recompute the DMX maximum sizes and then
 * refresh the mapping UI. The refresh goes to the new shell window's active MappingView if there
 * is one, and otherwise to the controls of the last opened window, which is cast to MappingWindow.
 */
using FenbeRa.Xml;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;

[ByteMarker(1)]
[ByteTag(0)]
public sealed partial class InsertDmxItemAction : CommandBase2
{
    private ChannelSlot2 _range;

    public InsertDmxItemAction(ChannelSlot2 range)
    {
        _range = range;
    }

    public override string TypeName => "InsertDMXItem"; // never localize this
    public override ActionKind ActionType => ActionKind.Edit;

    public override void Clear()
    {
        _range = null;
    }

    /// <summary>
    /// Takes the other command's slot; the cast throws if cmd is not an InsertDmxItemAction.
    /// </summary>
    public override void Copy(CommandBase2 cmd)
    {
        Clear();
        InsertDmxItemAction gbp = (InsertDmxItemAction) cmd;
        _range = gbp._range;
    }

    public override CommandBase2 Clone()
    {
        var cmd = new InsertDmxItemAction();
        cmd.Copy(this);
        return cmd;
    }

    public override void Execute(MainViewModel context)
    {
        var mapping = context.SelectedMapping;
        var dmx = mapping.DMX;

        // UpdateMaxSizes follows each insert or removal so the sizes match the changed item list.
        dmx.InsertItemSorted(_range);
        dmx.UpdateMaxSizes();

        var mWin = context.NewShellWindow;

        if (mWin != null)
        {
            var v = mWin?.ActiveView as MappingView;
            if (v != null)
            {
                v.Refresh();
                return;
            }
        }

        // Reached when there is no new shell window or its active view is not a MappingView; the
        // cast then requires the last opened window to be a MappingWindow.
        var cWin = context.LastOpenedWindow;
        var mappingWindow = (LSS.GUI.Mapping.MappingWindow)cWin;
        mappingWindow.MappingDockWindow.UC.UpdateControls();
    }

    public override void InvExecute(MainViewModel context)
    {
        var mapping = context.SelectedMapping;
        var dmx = mapping.DMX;

        dmx.RemoveItem(_range);
        dmx.UpdateMaxSizes();

        var mWin = context.NewShellWindow;

        if (mWin != null)
        {
            var v = mWin?.ActiveView as MappingView;
            if (v != null)
            {
                v.Refresh();
                return;
            }
        }

        var cWin = context.LastOpenedWindow;
        var mappingWindow = (LSS.GUI.Mapping.MappingWindow)cWin;
        mappingWindow.MappingDockWindow.UC.UpdateControls();
    }
}
