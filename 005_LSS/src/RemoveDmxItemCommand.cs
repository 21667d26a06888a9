/*
 * Undoable edit that removes one channel slot, found by its address, from a DMX mapping, and puts
 * it back on undo. RememberOrigValue has to run before Execute, so the slot is captured while it
 * still exists in the mapping. InvExecute re-inserts that captured slot at its sorted position.
 * After either direction the mapping's maximum sizes are recomputed, and an active MappingView is
 * refreshed if there is one.
 */
using System.ComponentModel.DataAnnotations;

using LSS;
using LSS.GUI.NewDesign.Mapping;

using FenbeRa.Xml;

public sealed class RemoveDmxItemCommand : CommandBase2
{
    /// <summary>
    /// -1 selects the currently selected mapping; any other value indexes NetMappings, as TargetDMX
    /// shows.
    /// </summary>
    int mappingIndex = -1;

    public override string TypeName => "RemoveDMXItem";

    public override ActionKind ActionType => ActionKind.Edit;

    /// <summary>
    /// Filled only by RememberOrigValue; Clear and Copy leave it as it is.
    /// </summary>
    ChannelSlot2 dmxItemWasHere;

    int dmxItemIndex = -1;

    public RemoveDmxItemCommand() { }

    public RemoveDmxItemCommand(int dmxItemIndex)
    {
        this.dmxItemIndex = dmxItemIndex;
    }

    public RemoveDmxItemCommand(int mappingIndex, int dmxItemIndex)
    {
        this.mappingIndex = mappingIndex;
        this.dmxItemIndex = dmxItemIndex;
    }

    public override string GenerateDescription(MainViewModel window)
    {
        return "Remove DMX item";
    }

    public override void Clear()
    {
        mappingIndex = -1;
        dmxItemIndex = -1;
    }

    public override void Copy(CommandBase2 second)
    {
        Clear();

        // The cast throws InvalidCastException if second is a different command type.
        RemoveDmxItemCommand op = (RemoveDmxItemCommand)second;

        mappingIndex = op.mappingIndex;
        dmxItemIndex = op.dmxItemIndex;
    }

    public override CommandBase2 Clone()
    {
        RemoveDmxItemCommand res = new RemoveDmxItemCommand();

        res.Copy(this);

        return res;
    }

    public override void Execute(MainViewModel window)
    {
        DmxMapping dmx = TargetDMX(window);

        ChannelSlot2 item = dmx.FindByAddress(dmxItemIndex);

        dmx.RemoveItem(item);
        dmx.UpdateMaxSizes();

        MappingView mview = window.NewShellWindow?.ActiveView as MappingView;
        mview?.Refresh();
    }

    public override void InvExecute(MainViewModel window)
    {
        DmxMapping dmx = TargetDMX(window);

        dmx.InsertItemSorted(dmxItemWasHere);
        dmx.UpdateMaxSizes();

        MappingView mview = window.NewShellWindow?.ActiveView as MappingView;
        mview?.Refresh();

    }

    public override void RememberOrigValue(MainViewModel window)
    {
        DmxMapping dmx = TargetDMX(window);

        dmxItemWasHere = dmx.FindByAddress(dmxItemIndex);
    }

    DmxMapping TargetDMX(MainViewModel w)
    {
        if (mappingIndex == -1)
            return w.SelectedMapping.DMX;
        else
            return w.WEMapping.NetMappings[mappingIndex].DmxSection;
    }
}
