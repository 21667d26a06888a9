/*
 * Applies one color mapping to a set of selected targets as an undoable edit, and restores what
 * each target had before. Each target is a StripRef whose Kind picks the destination: the SPI
 * settings singleton for the show, a DMX output by index, or Ethernet strips addressed by device
 * and strip. RememberOrigValue must run before InvExecute, because InvExecute looks up a cloned
 * snapshot for every concrete target it touches. Both methods build their dictionary keys the same
 * way. ExecuteCore and ExecuteOnce only refresh whichever mapping view is showing.
 */
using FenbeRa;
using System;
using System.Collections.Generic;

//
// Changing the color mapping for the selected units - show, LED strips or DMX.
//
public sealed class ColorMappingChangeAction : IEditCommand
{
    /// <summary>
    /// Targets of the change. Kind selects the branch in Execute, InvExecute and RememberOrigValue.
    /// DMXUnit targets use Index, and EthUnit targets use Address, whose StripInd of -1 stands for
    /// every strip of device DevInd. Any other Kind is ignored by all three methods.
    /// </summary>
    List<StripRef> _mappingElems = new List<StripRef>();
    /*
    The color mapping object is a single object we combine
    changes for all the mapping elements selected in the UC.
    */
    ChannelMapping _colorMapping = new ChannelMapping();

    /// <summary>
    /// Snapshots of the values before the change, filled only by RememberOrigValue and read by
    /// InvExecute. Keys are per concrete target, so one whole-device Ethernet selection expands
    /// into one key per strip of that device.
    /// </summary>
    Dictionary<StripRef, ChannelMapping> _elemToColorMapping = new Dictionary<StripRef, ChannelMapping>();


    /// <summary>
    /// Leaves all collections empty. Clone relies on this constructor and then fills the new object
    /// through Copy.
    /// </summary>
    public ColorMappingChangeAction()
    {
    }
    /// <summary>
    /// Single-target form that wraps the target in a one-element list and defers to the list
    /// constructor.
    /// </summary>
    public ColorMappingChangeAction(
        StripRef mappingInfo,
        ChannelMapping colorMapping) : this(new List<StripRef> { mappingInfo }, colorMapping)
    {
    }

    public ColorMappingChangeAction(
        IList<StripRef> mappingInfos,
        ChannelMapping colorMapping)
    {
        // The targets are copied item by item into this object's own list, so adding to or
        // removing from the caller's list afterwards does not change which targets this command
        // touches.
        foreach (var mappingElem in mappingInfos)
        {
            _mappingElems.Add(mappingElem);
        }

        _colorMapping = colorMapping;
    }

    public override String TypeName
    {
        get { return "ChangeEthernetColorMapping"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Edit; }
    }

    public override String GenerateDescription(ActionContext env)
    {
        return "Change color mapping";
    }

    /// <summary>
    /// Empties the target list and the snapshots, and clears the contents of the mapping object
    /// itself rather than replacing it.
    /// </summary>
    public override void Clear()
    {
        _mappingElems.Clear();
        _colorMapping.Clear();
        _elemToColorMapping.Clear();
    }

    /// <summary>
    /// Makes this command equal to another one by clearing first and then refilling, so nothing
    /// from the old state survives. The cast throws if otherBase is not a ColorMappingChangeAction.
    /// </summary>
    public override void Copy(IEditCommand otherBase)
    {
        Clear();

        var other = (ColorMappingChangeAction)otherBase;

        foreach (var mappingElem in other._mappingElems)
        {
            _mappingElems.Add(mappingElem);
        }

        // The new mapping is copied into this object's own _colorMapping instead of sharing the
        // other command's instance.
        _colorMapping.Copy(other._colorMapping);

        // Each snapshot is cloned, so undoing through this copy cannot alter the other command's
        // stored originals.
        foreach (var elem in other._elemToColorMapping.Keys)
        {
            var elClrMapping = other._elemToColorMapping[elem];

            _elemToColorMapping.Add(elem, elClrMapping.Clone());
        }
    }

    /// <summary>
    /// Duplicate that holds the same targets, mapping and snapshots, built with the empty
    /// constructor followed by Copy.
    /// </summary>
    public override IEditCommand Clone()
    {
        var newOne = new ColorMappingChangeAction();

        newOne.Copy(this);

        return newOne;
    }

    /// <summary>
    /// Writes the same _colorMapping contents into every target. When several targets are selected,
    /// they all end up with identical channel mappings.
    /// </summary>
    public override void Execute(ActionContext env)
    {

        foreach (var mappingElem in _mappingElems)
        {
            if (mappingElem.Kind == StripRef.AddressKind.Show)
            {
                // The show mapping lives in a global settings singleton, not in
                // env.SelectedMapping, so it is reached through the application controller.
                var singletons = ApplicationController.GetInstance().Context.WESingletons;

                var spiSettings = singletons.GetSingleton("LSSSPISettings") as SettingsObject;

                var showKey = new StripRef(StripRef.AddressKind.Show);

                spiSettings.ColorMapping.Copy(_colorMapping);
            }
            else if (mappingElem.Kind == StripRef.AddressKind.DMXUnit)
            {
                var mapping = env.SelectedMapping;

                // Index picks the DMX output directly, so it must be a valid position in
                // mapping.DMX.Items.
                DmxOutput dmxUnit = mapping.DMX.Items[mappingElem.Index];

                dmxUnit.OutputChannels.Copy(_colorMapping);

            }
            else if (mappingElem.Kind == StripRef.AddressKind.EthUnit)
            {
                var mapping = env.SelectedMapping;

                EthernetMapping ethUnit = mapping.Ethernet;

                // StripInd of -1 means the whole Ethernet device. Any other value addresses one
                // strip through GetUnit.
                if (mappingElem.Address.StripInd != -1)
                {
                    OutputStrip elemUnit =
                        ethUnit.GetUnit(mappingElem.Address);

                    elemUnit.OutputChannels.Copy(_colorMapping);

                }
                else
                {

                    EthernetOutput2 output = ethUnit.Outputs[mappingElem.Address.DevInd];

                    // Every strip of the device gets the mapping. For example, a device with 3
                    // strips has strips 0, 1 and 2 overwritten.
                    for (int stripSeqInd = 0; stripSeqInd < output.Strips.Count; stripSeqInd++)
                    {
                        OutputStrip elemUnit =
                            output.Strips[stripSeqInd];

                        elemUnit.OutputChannels.Copy(_colorMapping);
                    }

                }

            }

        }
    }

    /// <summary>
    /// Undo. It copies each stored snapshot back onto its target. A target with no snapshot, for
    /// example because RememberOrigValue was never called, makes the dictionary indexer throw
    /// KeyNotFoundException.
    /// </summary>
    public override void InvExecute(ActionContext env)
    {
        foreach (var mappingElem in _mappingElems)
        {
            if (mappingElem.Kind == StripRef.AddressKind.Show)
            {
                var singletons = ApplicationController.GetInstance().Context.WESingletons;

                var spiSettings = singletons.GetSingleton("LSSSPISettings") as SettingsObject;

                var showKey = new StripRef(StripRef.AddressKind.Show);

                // There is a single show key, so every Show target restores the same snapshot.
                ChannelMapping orMapping = _elemToColorMapping[showKey];

                spiSettings.ColorMapping.Copy(orMapping);
            }
            else if (mappingElem.Kind == StripRef.AddressKind.DMXUnit)
            {
                var mapping = env.SelectedMapping;

                DmxOutput dmxUnit = mapping.DMX.Items[mappingElem.Index];

                // The key is rebuilt from Kind and Index exactly as RememberOrigValue stored it.
                // The lookup depends on the two StripRef values matching as dictionary keys.
                var dmxKey = new StripRef(StripRef.AddressKind.DMXUnit, mappingElem.Index);


                ChannelMapping orClrMapping = _elemToColorMapping[dmxKey];

                dmxUnit.OutputChannels.Copy(orClrMapping);

            }
            else if (mappingElem.Kind == StripRef.AddressKind.EthUnit)
            {
                var mapping = env.SelectedMapping;

                EthernetMapping ethUnit = mapping.Ethernet;

                if (mappingElem.Address.StripInd != -1)
                {

                    // Built from the same Address that RememberOrigValue used for a single-strip
                    // target.
                    var ethKey = new StripRef(
                        StripRef.AddressKind.EthUnit,
                        mappingElem.Address);  // the element that was changed

                    ChannelMapping orClrMapping = _elemToColorMapping[ethKey];

                    OutputStrip elemUnit =
                        ethUnit.GetUnit(mappingElem.Address);

                    elemUnit.OutputChannels.Copy(orClrMapping);

                }
                else
                {
                    // The current strip count of the device drives the loop. If strips were added
                    // after the snapshot, their keys are absent and the lookup throws.
                    EthernetOutput2 output = ethUnit.Outputs[mappingElem.Address.DevInd];

                    for (int stripSeqInd = 0; stripSeqInd < output.Strips.Count; stripSeqInd++)
                    {
                        // Per-strip key for a whole-device selection: device DevInd with strip
                        // position stripSeqInd, matching the keys stored by RememberOrigValue.
                        var ethKey = new StripRef(StripRef.AddressKind.EthUnit,
                            new GridCell(mappingElem.Address.DevInd, stripSeqInd));

                        OutputStrip elemUnit =
                            output.Strips[stripSeqInd];

                        ChannelMapping orClrMapp = _elemToColorMapping[ethKey];

                        elemUnit.OutputChannels.Copy(orClrMapp);

                    }
                }

            }

        }

    }

    /// <summary>
    /// The refresh after Execute and InvExecute. The new-design mapping view takes precedence. Otherwise only a MappingWindow that was opened
    /// last is refreshed; any other window is left alone.
    /// </summary>
    public override void ExecuteCore(ActionContext env)
    {
        LSS.GUI.NewDesign.Mapping.MappingView view = env.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;

        if (view != null)
        {
            view.Refresh();
            return;
        }

        LSS.GUI.LSSWindow lastWindow = env.LastOpenedWindow;

        // The exact type is compared, so a window whose type derives from MappingWindow is not
        // refreshed.
        if (lastWindow == null || lastWindow.GetType() != typeof(LSS.GUI.Mapping.MappingWindow))
            return;

        var mappingWindow = (LSS.GUI.Mapping.MappingWindow)lastWindow;

        // Each sub-control is refreshed only if it exists, since either the Ethernet or the DMX
        // part may be absent.
        if (mappingWindow.MappingDockWindow.UC.EthernetUC != null)
            mappingWindow.MappingDockWindow.UC.EthernetUC.UpdateControls();

        if (mappingWindow.MappingDockWindow.UC.DMXUC != null)
            mappingWindow.MappingDockWindow.UC.DMXUC.UpdateControls();
    }

    /// <summary>
    /// Same refresh as ExecuteCore, for the single run after an undo.
    /// </summary>
    public override void ExecuteOnce(ActionContext env)
    {
        LSS.GUI.NewDesign.Mapping.MappingView view = env.NewShellWindow?.ActiveView as LSS.GUI.NewDesign.Mapping.MappingView;

        if (view != null)
        {
            view.Refresh();
            return;
        }

        LSS.GUI.LSSWindow lastWindow = env.LastOpenedWindow;

        if (lastWindow == null || lastWindow.GetType() != typeof(LSS.GUI.Mapping.MappingWindow))
            return;

        var mappingWindow = (LSS.GUI.Mapping.MappingWindow)lastWindow;

        if (mappingWindow.MappingDockWindow.UC.EthernetUC != null)
            mappingWindow.MappingDockWindow.UC.EthernetUC.UpdateControls();

        if (mappingWindow.MappingDockWindow.UC.DMXUC != null)
            mappingWindow.MappingDockWindow.UC.DMXUC.UpdateControls();
    }

    /// <summary>
    /// Snapshots the current mapping of every target before Execute overwrites it. Existing
    /// snapshots are discarded first, so calling this again replaces them rather than adding to
    /// them.
    /// </summary>
    public override void RememberOrigValue(ActionContext env)
    {
        _elemToColorMapping.Clear();

        foreach (var mappingElem in _mappingElems)
        {
            if (mappingElem.Kind == StripRef.AddressKind.Show)
            {
                var singletons = ApplicationController.GetInstance().Context.WESingletons;

                var spiSettings = singletons.GetSingleton("LSSSPISettings") as SettingsObject;

                var showKey = new StripRef(StripRef.AddressKind.Show);

                // A clone is stored, so the later Copy into spiSettings.ColorMapping in Execute
                // does not change the saved original.
                _elemToColorMapping.Add(showKey, spiSettings.ColorMapping.Clone());
            }
            else if (mappingElem.Kind == StripRef.AddressKind.DMXUnit)
            {
                var mapping = env.SelectedMapping;

                DmxOutput dmxUnit = mapping.DMX.Items[mappingElem.Index];

                // Dictionary.Add throws on a key that is already present. Two selected targets
                // that resolve to the same key, such as two Show entries or the same DMX index
                // twice, therefore stop this method with an ArgumentException.
                _elemToColorMapping.Add(
                    new StripRef(StripRef.AddressKind.DMXUnit, mappingElem.Index),
                    dmxUnit.OutputChannels.Clone());
            }
            else if (mappingElem.Kind == StripRef.AddressKind.EthUnit)
            {
                var mapping = env.SelectedMapping;

                EthernetMapping ethUnit = mapping.Ethernet;

                if (mappingElem.Address.StripInd != -1)
                {
                    OutputStrip elemUnit =
                        ethUnit.GetUnit(mappingElem.Address);

                    var ethKey = new StripRef(
                        StripRef.AddressKind.EthUnit,
                        mappingElem.Address);

                    _elemToColorMapping.Add(ethKey, elemUnit.OutputChannels.Clone());
                }
                else
                {

                    EthernetOutput2 output = ethUnit.Outputs[mappingElem.Address.DevInd];

                    for (int stripSeqInd = 0; stripSeqInd < output.Strips.Count; stripSeqInd++)
                    {
                        OutputStrip elemUnit =
                            output.Strips[stripSeqInd];

                        // A whole-device selection stores one snapshot per strip. For DevInd 2
                        // with 3 strips, the keys are cells (2,0), (2,1) and (2,2).
                        var ethKey = new StripRef(
                            StripRef.AddressKind.EthUnit,
                            new GridCell(mappingElem.Address.DevInd, stripSeqInd));

                        _elemToColorMapping.Add(ethKey, elemUnit.OutputChannels.Clone());
                    }
                }

            }

        }
    }
    /// <summary>
    /// Always returns false, so this command never reports an equal property to any other command.
    /// </summary>
    public override bool CompareProperty(IEditCommand otherBase)
    {
        return false;
    }
}
