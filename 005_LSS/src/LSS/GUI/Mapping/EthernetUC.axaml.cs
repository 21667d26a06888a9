/*
 * Code-behind for an Avalonia control that edits the Ethernet mapping of the selected mapping: its
 * outputs, the strips on each output, their strip type and their color balance. Every user action
 * (button click, selection change, combo box change, drag and drop) takes the LockManager write
 * lock, builds one CompositeCommand and hands it to WindowContext.ExecuteCommand, so handlers
 * never change the model directly. Dragging starts in the pointer handlers, which save the press
 * and then put a text payload, "meOutput:{i}" or "meOutputStrip:{o};{c}", into the drag data. The
 * drop handler on outputsListbox parses that payload, or a JSON DraggedStrips list dragged in from
 * elsewhere, and routes it to DropOutput, DropOutputStrip or DropStrips. Strip moves and
 * strip-type changes also build commands that resize each affected strip's channel map to the
 * output's color count.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using Avalonia.Layout;
using System.CodeDom.Compiler;
using Avalonia.Markup.Xaml;
using FenbeRa.SystemUtils;
using FenbeRa;
using Avalonia.Media;
using FenbeRa.GUIUtils;
using FenbeRa.LEDNET3;
using Avalonia.Collections;
using Avalonia.Controls.Shapes;
using LSS.GUI.VideoScenes;
using System.ComponentModel;
using Avalonia.Media.Immutable;

namespace LSS.GUI.Mapping;

public partial class EthernetUC : ChildWidget
{
    /// <summary>
    /// s_counter is shared by all instances and counts how many have been constructed; index keeps
    /// this instance's position in that sequence.
    /// </summary>
    private static int s_counter = 0;
    private int index;
    private int counter = 0;

    public EthernetUC()
    {
        // Post-increment, so the first instance gets index 0 and the second gets index 1.
        index = s_counter++;

        InitializeComponent();

        // Both the Direct and Bubble strategies are registered, so drag events raised on nested
        // list items bubble up to these listbox handlers as well as events raised on the listbox
        // itself.
        outputsListbox.AddHandler(DragDrop.DragOverEvent, outputsListbox_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        outputsListbox.AddHandler(DragDrop.DropEvent, outputsListbox_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    /// <summary>
    /// Collects one channel-map resize command for each strip of a single output. Strips whose
    /// MaxChannels already equals newSize give null and are left out, so the result may contain no
    /// commands at all.
    /// </summary>
    private CompositeCommand GenCmdSetMaxSizeForColorMap(EthernetMapping ethernet, EthernetOutput2 output, int newSize)
    {
        var compCmd = new CompositeCommand();

        foreach (var strip in output.Strips)
        {
            var subCmd = GenCmdSetMaxSizeForColorMap(ethernet, strip, newSize);

            if (subCmd == null) continue;

            compCmd.AddCommand(subCmd);
        }

        return compCmd;
    }

    /// <summary>
    /// Does the same as the single-output overload, but across several outputs, flattening every
    /// strip's resize command into one CompositeCommand.
    /// </summary>
    private CompositeCommand GenCmdSetMaxSizeForColorMap(EthernetMapping ethernet, IList<EthernetOutput2> outputs, int newSize)
    {
        EthernetOutput2? output = null;
        CompositeCommand compCmd = new CompositeCommand();

        foreach (var output2 in outputs)
        {
            output = output2;

            foreach (var strip in output.Strips)
            {
                var subCmd = GenCmdSetMaxSizeForColorMap(ethernet, strip, newSize);

                if (subCmd != null)
                    compCmd.AddCommand(subCmd);
            }
        }

        return compCmd;
    }

    /// <summary>
    /// Turns output objects into their positions in ethernet.Outputs first, because
    /// SetStripTypeCommand addresses an output by index rather than by reference. It then adds one
    /// command per index that sets the new type value.
    /// </summary>
    private CompositeCommand GenCmdSetStripTypes(EthernetMapping ethernet, IList<EthernetOutput2> outputs, StripType stripType)
    {
        EthernetOutput2? output = null;
        List<int> outputIndexes = new List<int>();

        foreach (var output2 in outputs)
        {
            output = output2;
            var index = ethernet.Outputs.IndexOf(output);
            outputIndexes.Add(index);
        }

        var compCmd = new CompositeCommand();

        foreach (var index in outputIndexes)
        {
            var outputSetStripTypeCmd = new SetStripTypeCommand(index, stripType.Type);
            compCmd.AddCommand(outputSetStripTypeCmd);
        }

        return compCmd;
    }


    /// <summary>
    /// Builds an action that grows or shrinks a strip's channel map until it holds exactly newSize
    /// channels. It returns null when MaxChannels already matches, and callers use that null to
    /// skip the strip.
    /// </summary>
    private IEditCommand? GenCmdSetMaxSizeForColorMap(EthernetMapping ethernet, OutputStrip outputStrip, int newSize)
    {
        // No change is needed, so no command is made. This keeps empty actions out of the
        // composite.
        if (outputStrip.OutputChannels.MaxChannels == newSize) return null;

        var outAddr = ethernet.GetAddrOfOutputStrip(outputStrip);

        // Every edit below is made on the object returned by Clone, and that object is passed to
        // the ColorMappingChangeAction. The strip's own map is therefore only replaced when the
        // command runs.
        var cm = outputStrip.OutputChannels.Clone();

        // Growing: each pass restores the first channel in Trash that is not an
        // EditableColorChannel, adding one channel per pass. For example, with 2 channels and
        // newSize 4, two channels are restored.
        while (cm.Channels.Count < newSize)
        {
            foreach (var ch in cm.Trash)
            {
                if (ch is EditableColorChannel) continue;

                cm.RestoreChannel(ch);

                break;
            }
        }

        // Shrinking: each pass scans from the last channel down to index 1, skipping
        // EditableColorChannel entries, and removes the first channel it finds. For example, 4
        // channels with newSize 3 loses the last non-editable channel.
        while (newSize < cm.Channels.Count)
        {
            for (var i = cm.Channels.Count - 1; 0 < i; i--)
            {
                var ch = cm.Channels[i];

                if (ch is EditableColorChannel) continue;

                cm.RemoveChannel(ch);

                break;
            }
        }

        // MaxChannels is set only after the channel count has been adjusted, so the map's count
        // and its limit agree.
        cm.MaxChannels = newSize;

        var cmd = new ColorMappingChangeAction(new StripRef(StripRef.AddressKind.OutputStrip, outAddr), cm);

        return cmd;
    }


    /// <summary>
    /// Handles a new pick in the strip-type combo box. It changes the strip type of the target
    /// outputs and resizes their strips' channel maps to the new type's ColorCount, as one command.
    /// </summary>
    private void stripTypeCombobox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using var l = LockManager.Instance.WriteLock();

        if (e.AddedItems.Count != 1) return;

        if (e.AddedItems[0] is not StripType stripType) return;

        EthernetOutput2? output = null;
        List<EthernetOutput2> outputs = new List<EthernetOutput2>();

        // When one or more outputs are selected, all of them are changed, and the primary
        // selection is used for the unchanged-type check below.
        if (AppContext.SelectedMEOutput != null)
        {
            foreach (var o in AppContext.SelectedMEOutputs)
                outputs.Add(o);

            output = AppContext.SelectedMEOutput;
        }
        else
        {
            // With no output selected, a selected strip stands in for its parent output, but only
            // when that output holds exactly one strip.
            var stripEx = AppContext.SelMEOutputStrip;

            if (stripEx != null && stripEx.ParentOutput.Strips.Count == 1)
            {
                output = stripEx.ParentOutput;

                outputs.Add(output);
            }
        }

        // If the picked type equals the current type of the primary output, nothing is issued.
        if (stripType.Type == output!.StripType.Type) return;

        var cmdStripType = GenCmdSetStripTypes(AppContext.SelectedMapping.Ethernet, outputs, stripType);

        var cmdSetMaxSizeColorMap = GenCmdSetMaxSizeForColorMap(AppContext.SelectedMapping.Ethernet, outputs, stripType.ColorCount);

        // The type change and the channel-map resize are combined into one composite named "Change
        // strip type", so they are executed together.
        WindowContext.ExecuteCommand(new CompositeCommand(cmdStripType, cmdSetMaxSizeColorMap, true, "Change strip type"), true);
    }

    /// <summary>
    /// Appends a new OutputStrip that refers to the strip currently selected in the workspace, by
    /// its Id, to the first selected output.
    /// </summary>
    private void insertOutputStripButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var l = LockManager.Instance.WriteLock();

        var compCmd = new CompositeCommand();
        var outputs = AppContext.SelectedMapping.Ethernet.Outputs;
        var selOutput = AppContext.SelectedMEOutput!;
        var stripIndex = selOutput.Strips.Count;

        var newStrip = new OutputStrip { StripID = AppContext.SelectedStrip.Id };
        // Only OutputIndex is set on this address. Column keeps whatever default GridCell gives
        // it.
        var addr = new GridCell { OutputIndex = AppContext.SelMEOutputIndexes[0] };

        WindowContext.ExecuteCommand(new CompositeCommand(compCmd,
                                       new InsertStripCommand(addr, newStrip),
                                       true, "Insert " + AppContext.SelectedStrip.Name + " to mapping"), false);
    }

    /// <summary>
    /// Removes the output strip currently selected in the mapping, and then resets the strip index,
    /// segment and selection state in the same composite.
    /// </summary>
    private void removeSelOutputStripButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var l = LockManager.Instance.WriteLock();

        var stripAddr = AppContext.SelMEOutputStripAddr;

        // GridCell.None() marks that no output strip is selected, so the button does nothing.
        if (stripAddr == GridCell.None()) return;

        WindowContext.ExecuteCommand(new CompositeCommand(new DeviceRemoveCommand(GridCell.None()),
                       new RemoveStripCommand(stripAddr),
                       new StripIndexArg(-1),
                       new SelectSegmentCommand(GridCell.Invalid()),
                       new ClearSelectionCommand(),
                       true, ""), false);
    }

    /// <summary>
    /// Builds the list 0..Count-1 of every output index and passes it to an AddressArgument. For
    /// example, three outputs give [0, 1, 2].
    /// </summary>
    private void selectAllOutputsButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var l = LockManager.Instance.WriteLock();

        var outputs = AppContext.SelectedMapping.Ethernet.Outputs;

        var indexes = new List<int>();

        for (int i = 0; i < outputs.Count; i++)
        {
            indexes.Add(i);
        }

        WindowContext.ExecuteCommand(new CompositeCommand(new DeviceRemoveCommand(GridCell.None()),
                                       new AddressArgument(indexes),
                                       true, ""), false);
    }

    /// <summary>
    /// Handles a remove button placed inside a strip row. It walks up from the button to the
    /// enclosing ListBoxItem, whose DataContext is the OutputStrip to remove.
    /// </summary>
    private void removeOutputStripButton_OnClick(object? sender, RoutedEventArgs e)
    {
        using var l = LockManager.Instance.WriteLock();

        // The casts and the ! operators require that the sender is a Control inside a ListBoxItem.
        var listBoxItem = (ListBoxItem)ChildWidget.FindParenByType((Control)sender!, typeof(ListBoxItem))!;
        var strip = listBoxItem.DataContext as OutputStrip;
        var stripAddr = AppContext.SelectedMapping.Ethernet.GetAddrOfOutputStrip(strip);

        WindowContext.ExecuteCommand(new CompositeCommand(new DeviceRemoveCommand(GridCell.None()),
                       new RemoveStripCommand(stripAddr),
                       new StripIndexArg(-1),
                       new SelectSegmentCommand(GridCell.Invalid()),
                       new ClearSelectionCommand(),
                       true, ""), false);
    }

    /// <summary>
    /// Opens the color balance dialog on the workspace's color balances, positioned at the location
    /// found for the selected output strip. Edits come back through the Saved event.
    /// </summary>
    private void colorBalanceButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var l = LockManager.Instance.WriteLock();

        var colorBalances = AppContext.WEMapping.ColorBalances;

        // The dialog is opened over the context's PrevLastOpenedWindow and is then centred on its
        // parent.
        ColorBalanceWindow colorBalancesWindow = new ColorBalanceWindow(colorBalances, AppContext.Workspace.FindLocation(new ColorBalanceRef(AppContext.SelMEOutputStrip)));

        colorBalancesWindow.Saved += colorBalancesWindow_Saved;
        colorBalancesWindow.OpenDialog(ApplicationController.GetInstance().Context.PrevLastOpenedWindow, true);

        CenterDialogInParent(colorBalancesWindow);
    }

    /// <summary>
    /// Runs the command produced by the dialog under the write lock, in the same way as the other
    /// edits in this control.
    /// </summary>
    private void colorBalancesWindow_Saved(IEditCommand cmd)
    {
        using var l = LockManager.Instance.WriteLock();

        WindowContext.ExecuteCommand(cmd, true);
    }

    /// <summary>
    /// Reports whether selIndexes and the context's SelMEOutputIndexes hold the same indexes,
    /// ignoring order. Each list's items are removed from a copy of the other list, and the two
    /// lists match only if both copies end up empty.
    /// </summary>
    bool IsSMEOutputIndexesSelected(List<int> selIndexes)
    {
        List<int> a;
        List<int> b;

        a = new List<int>();
        b = new List<int>();

        foreach (var index in selIndexes)
            a.Add(index);

        var meOutputIndexes = ApplicationController.GetInstance().Context.SelMEOutputIndexes;

        foreach (var index in meOutputIndexes)
            b.Add(index);

        // List.Remove drops only the first match, so each item in selIndexes cancels at most one
        // entry of b.
        foreach (var item in selIndexes)
        {
            if (b.Contains(item))
            {
                b.Remove(item);
            }
        }

        foreach (var item in meOutputIndexes)
        {
            if (a.Contains(item))
            {
                a.Remove(item);
            }
        }

        // For example, [2, 0] against [0, 2] empties both copies and gives true. [0, 2] against
        // [0, 3] leaves 3 in b and gives false.
        return a.Count == 0 && b.Count == 0;
    }

    /// <summary>
    /// Turns a change of rows in the outputs list into a command that sets the selected output
    /// indexes to the new set of rows.
    /// </summary>
    private void outputsListbox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using var l = LockManager.Instance.WriteLock();

        // Selection changes that happen while a command is being processed are ignored, so a
        // command that updates the list does not cause another command from here.
        if (WindowContext.IsCommandProcessing()) return;

        // SelectionChanged is a bubbling routed event. A change whose items are not all
        // EthernetOutput2 (for example, from a nested strip list) is not handled here.
        foreach (var o in e.RemovedItems)
        {
            if (o is EthernetOutput2) continue;

            return;
        }

        foreach (var o in e.AddedItems)
        {
            if (o is EthernetOutput2) continue;

            return;
        }

        // The new selection is worked out as: current indexes, minus the removed rows, plus the
        // added rows, with rows mapped back to their positions in Outputs.
        var selIndexes = new List<int>();

        foreach (var i in AppContext.SelMEOutputIndexes)
        {
            selIndexes.Add(i);
        }

        foreach (var o in e.RemovedItems)
        {
            var output = o as EthernetOutput2;
            var index = AppContext.SelectedMapping.Ethernet.Outputs.IndexOf(output);

            selIndexes.Remove(index);
        }

        foreach (var o in e.AddedItems)
        {
            var output = o as EthernetOutput2;
            var index = AppContext.SelectedMapping.Ethernet.Outputs.IndexOf(output);

            selIndexes.Add(index);
        }

        // If the result equals the current selection, no command is issued.
        if (IsSMEOutputIndexesSelected(selIndexes)) return;

        WindowContext.ExecuteCommand(new CompositeCommand(new DeviceRemoveCommand(GridCell.None()),
                                       new StripIndexArg(-1),
                                       new SelectSegmentCommand(GridCell.Invalid()),
                                       new ClearSelectionCommand(),
                                       new AddressArgument(selIndexes),
                                       true, "Select output"), false);
    }

    /// <summary>
    /// Handles selection in a strip list nested inside an output row. Selecting a strip makes it
    /// the selected mapping strip, and deselecting every strip clears that selection.
    /// </summary>
    private void meStripsListBox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using var l = LockManager.Instance.WriteLock();

        if (e.AddedItems.Count >= 1)
        {
            // Only the first added item is used, and it must be an OutputStrip.
            if (e.AddedItems[0] is not OutputStrip) return;

            var outStrip = e.AddedItems[0] as OutputStrip;
            var outStripAddr = AppContext.SelectedMapping.Ethernet.GetAddrOfOutputStrip(outStrip);

            if (AppContext.SelMEOutputStripAddr == outStripAddr) return;

            // wIndex is the position in the workspace LEDStrips of the strip whose Id this output
            // strip refers to. It is passed to AddStripOperation.
            var wIndex = AppContext.WEStrips.LEDStrips.IndexOf(AppContext.WEStrips.GetStrip(outStrip!.StripID));

            WindowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1),
                                               new SelectSegmentCommand(GridCell.Invalid()),
                                               new ClearSelectionCommand(),
                                               new AddressArgument(-1),
                                               new DeviceRemoveCommand(outStripAddr),
                                               new AddStripOperation(wIndex),
                                               true, "Select output strip"), false);
        }
        else
        {
            // Nothing is selected already, so there is nothing to clear.
            if (AppContext.SelMEOutputStripAddr == GridCell.None()) return;

            WindowContext.ExecuteCommand(new CompositeCommand(new DeviceRemoveCommand(GridCell.None()),
                                               new StripIndexArg(-1),
                                               new SelectSegmentCommand(GridCell.Invalid()),
                                               new ClearSelectionCommand(),
                                               true, "Unselect output strip"), false);
        }

        // The event is marked handled so it stops bubbling up to outputsListbox_SelectionChanged.
        e.Handled = true;
    }

    /// <summary>
    /// Handles a drop on the outputs list. It clears the drag highlights first, then decides
    /// between three kinds of payload: a JSON DraggedStrips list with strip indexes,
    /// "meOutput:{index}", or "meOutputStrip:{output};{column}".
    /// </summary>
    private void outputsListbox_Drop(object? sender, DragEventArgs e)
    {
        using var l = LockManager.Instance.WriteLock();

        ClearDragOverStyles();

        if (AppContext.SelectedMapping == null) return;

        if (!e.Data.Contains(DataFormats.Text)) return;

        var ethernet = AppContext.SelectedMapping.Ethernet;
        var data = e.Data.GetText();

        // The text is first read as DraggedStrips. A non-empty DigitalStripIndexes means strips
        // dragged in, and the other formats are not checked.
        var dropData = (DraggedStrips)GUIUtils.DeserializeJson(data, typeof(DraggedStrips))!;

        if (dropData.DigitalStripIndexes.Count != 0)
        {
            DropStrips(e, dropData.DigitalStripIndexes);
            return;
        }

        // The remaining formats are "kind:value". Text with any other number of colons is ignored.
        var val = data.Split(":");

        if (val.Length != 2) return;

        if (val[0] == "meOutput")
        {
            if (int.TryParse(val[1], out int outputIndex))
            {
                DropOutput(e, outputIndex);
                return;
            }
        }
        else if (val[0] == "meOutputStrip")
        {
            // The value part has the form "output;column". Either part failing to parse cancels
            // the drop.
            var addrStr = val[1].Split(";");
            var outIndex = 0;

            if (!int.TryParse(addrStr[0], out outIndex)) return;

            var stripIndex = 0;

            if (!int.TryParse(addrStr[1], out stripIndex)) return;

            DropOutputStrip(e, outIndex, stripIndex);
            return;
        }
    }

    /// <summary>
    /// Sets the drag effect and the highlight while hovering, using the same payload decoding as
    /// the drop handler. Strips dragged in are copied, while outputs and output strips are moved.
    /// </summary>
    private void outputsListbox_DragOver(object? sender, DragEventArgs e)
    {
        using var l = LockManager.Instance.WriteLock();

        if (AppContext.SelectedMapping == null) return;

        if (!e.Data.Contains(DataFormats.Text)) return;

        var data = e.Data.GetText();

        var dropData = (DraggedStrips)GUIUtils.DeserializeJson(data, typeof(DraggedStrips))!;

        // Highlights are cleared before each new highlight, so only the target currently under the
        // pointer is marked.
        if (dropData.DigitalStripIndexes.Count != 0)
        {
            e.DragEffects = DragDropEffects.Copy;
            ClearDragOverStyles();
            DragOverStrip(e);
            return;
        }

        var val = data.Split(":");

        if (val.Length != 2) return;

        // An output dragged within the list is shown as a move and highlighted as an output
        // target.
        if (val[0] == "meOutput")
        {
            e.DragEffects = DragDropEffects.Move;
            ClearDragOverStyles();
            DragOverOutput(e);
        }
        else if (val[0] == "meOutputStrip")
        {
            e.DragEffects = DragDropEffects.Move;

            ClearDragOverStyles();
            DragOverStrip(e);
        }
    }

    /// <summary>
    /// Inserts one new OutputStrip for each dropped workspace strip index. They go either at the
    /// strip-level target under the pointer or, failing that, at the end of the output row under
    /// the pointer.
    /// </summary>
    private void DropStrips(DragEventArgs e, List<int> stripIndexes)
    {
        var ethernet = AppContext.SelectedMapping.Ethernet;
        var ledStrips = AppContext.WEStrips.LEDStrips;
        var destAddr = GetStripDestAddr(e);

        // A strip-level target was found. If it has no output the drop is ignored, and a Column of
        // -1 means append after the output's last strip.
        if (destAddr != GridCell.None())
        {
            if (destAddr.OutputIndex == -1) return;

            var output = ethernet.Outputs[destAddr.OutputIndex];

            // For example, on an output with 3 strips, Column -1 becomes 3, which is the end of
            // the row.
            if (destAddr.Column == -1)
                destAddr.Column = output.Strips.Count;

            CompositeCommand insertStripCompCmd = new CompositeCommand();

            var addr = destAddr;

            foreach (var stripIndex in stripIndexes)
            {
                var ledStrip = ledStrips[stripIndex];

                var newStrip = new OutputStrip { StripID = ledStrip.Id };

                // Each new strip's channel limit comes from the bytes per color of the target
                // output's strip type, and SetDefault then fills in its channels.
                newStrip.OutputChannels.MaxChannels = StripType.GetBytesPerColor(output.StripType.Type);
                newStrip.OutputChannels.SetDefault();

                insertStripCompCmd.AddCommand(new InsertStripCommand(addr, newStrip));


                // Column advances by one per dropped strip. For example, starting at column 2 with
                // three strips, the counter ends at 5.
                addr.Column++;
            }


            WindowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1),
                                                   new SelectSegmentCommand(GridCell.Invalid()),
                                                   new ClearSelectionCommand(),
                                                   new DeviceRemoveCommand(GridCell.None()),
                                                   insertStripCompCmd,
                                                   new DeviceRemoveCommand(destAddr),
                                                   new AddStripOperation(stripIndexes),
                                                   true, "Insert strips to mapping"), false);
        }
        else
        {
            // Fallback when no strip-level target exists: only a drop on an output row itself
            // (Column -1) is handled, and it appends at the end of that row.
            var destIndex = GetDestAddr(e);

            if (destIndex.OutputIndex != -1 && destIndex.Column == -1)
            {
                var output = ethernet.Outputs[destIndex.OutputIndex];

                destIndex.Column = output.Strips.Count;

                CompositeCommand insertStripCompCmd = new CompositeCommand();

                var addr = destIndex;

                foreach (var stripIndex in stripIndexes)
                {
                    var ledStrip = ledStrips[stripIndex];

                    var newStrip = new OutputStrip { StripID = ledStrip.Id };

                    newStrip.OutputChannels.MaxChannels = StripType.GetBytesPerColor(output.StripType.Type);
                    newStrip.OutputChannels.SetDefault();

                    insertStripCompCmd.AddCommand(new InsertStripCommand(addr, newStrip));

                    addr.Column++;
                }

                WindowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1),
                                                   new SelectSegmentCommand(GridCell.Invalid()),
                                                   new ClearSelectionCommand(),
                                                   new DeviceRemoveCommand(GridCell.None()),
                                                   insertStripCompCmd,
                                                   new DeviceRemoveCommand(destIndex),
                                                   new AddStripOperation(stripIndexes),
                                                   true, "Insert strips to mapping"), false);
            }
        }
    }

    /// <summary>
    /// Moves an existing output strip, given as output and column, to the strip or output under the
    /// pointer. The composite removes the strip from its source and then inserts the same strip
    /// object at the destination.
    /// </summary>
    private void DropOutputStrip(DragEventArgs e, int groupIndex, int stripIndex)
    {
        var ethernet = AppContext.SelectedMapping.Ethernet;

        var srcAddr = new GridCell { OutputIndex = groupIndex, Column = stripIndex };
        var outputStrip = ethernet.GetOutputStrip(srcAddr);
        var destAddr = GetStripDestAddr(e);

        // Dropping a strip onto its own position does nothing.
        if (srcAddr == destAddr) return;

        if (destAddr != GridCell.None())
        {
            // Column -1 means append, so it is replaced by the target output's current strip
            // count.
            if (destAddr.OutputIndex != -1 && destAddr.Column == -1)
            {
                var output = ethernet.Outputs[destAddr.OutputIndex];

                destAddr.Column = output.Strips.Count;
            }

            if (destAddr.OutputIndex == -1 || destAddr.Column == -1) return;

            var srcAddr2 = srcAddr;
            // Removal happens before insertion, so a later strip on the same output moves left by
            // one. For example, moving column 1 to column 4 of output 0 inserts at column 3, the
            // new position of the strip that was at 4.
            if (srcAddr2.OutputIndex == destAddr.OutputIndex
                && stripIndex < destAddr.Column)
            {
                destAddr.Column--;
            }

            var destOutput = ethernet.Outputs[destAddr.OutputIndex];

            // Every strip on the destination output, including the moved one when it stays on the
            // same output, is resized to that output's color count. The resize comes before the
            // remove and insert in the composite.
            var setMaxSizeCmd = GenCmdSetMaxSizeForColorMap(ethernet, destOutput, destOutput.StripType.ColorCount);

            if (setMaxSizeCmd != null)
                WindowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1),
                                                       new SelectSegmentCommand(GridCell.Invalid()),
                                                       new ClearSelectionCommand(),
                                                       new DeviceRemoveCommand(GridCell.None()),
                                                       setMaxSizeCmd,
                                                       new RemoveStripCommand(srcAddr2),
                                                       new InsertStripCommand(destAddr, outputStrip),
                                                       new DeviceRemoveCommand(destAddr),
                                                       new AddStripOperation(stripIndex),
                                                       true, "Move strip"), false);
            else
                WindowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1),
                                                           new SelectSegmentCommand(GridCell.Invalid()),
                                                           new ClearSelectionCommand(),
                                                           new DeviceRemoveCommand(GridCell.None()),
                                                           new RemoveStripCommand(srcAddr2),
                                                           new InsertStripCommand(destAddr, outputStrip),
                                                           new DeviceRemoveCommand(destAddr),
                                                           new AddStripOperation(stripIndex),
                                                           true, "Move strip"), false);
        }
        else
        {
            // Fallback when no strip-level target exists: only a drop on an output row itself is
            // handled.
            var destAddr2 = GetDestAddr(e);

            if (srcAddr == destAddr2) return;

            // The strip goes at the end of the target output's row.
            if (destAddr2.OutputIndex != -1 && destAddr2.Column == -1)
            {
                var output = ethernet.Outputs[destAddr2.OutputIndex];

                destAddr2.Column = output.Strips.Count;


                // When moving within the same output, the count was taken before the removal. For
                // example, with 3 strips the end column becomes 2, because only 2 remain after the
                // source strip is removed.
                var srcAddr2 = srcAddr;
                if (srcAddr2.OutputIndex == destAddr2.OutputIndex
                    && destAddr2.Column != -1)
                {
                    destAddr2.Column--;
                }

                // Here only the moved strip is resized to the target output's ColorCount. A null
                // result means its size already matches, and the resize step is left out.
                var setMaxSizeCmd = GenCmdSetMaxSizeForColorMap(ethernet, outputStrip, output.StripType.ColorCount);

                if (setMaxSizeCmd != null)
                    WindowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1),
                                                           new SelectSegmentCommand(GridCell.Invalid()),
                                                           new ClearSelectionCommand(),
                                                           new DeviceRemoveCommand(GridCell.None()),
                                                           setMaxSizeCmd,
                                                           new RemoveStripCommand(srcAddr2),
                                                           new InsertStripCommand(destAddr2, outputStrip),
                                                           new DeviceRemoveCommand(destAddr2),
                                                           new AddStripOperation(stripIndex),
                                                           true, "Move strip"), false);
                else
                    WindowContext.ExecuteCommand(new CompositeCommand(new StripIndexArg(-1),
                                                           new SelectSegmentCommand(GridCell.Invalid()),
                                                           new ClearSelectionCommand(),
                                                           new DeviceRemoveCommand(GridCell.None()),
                                                           new RemoveStripCommand(srcAddr2),
                                                           new InsertStripCommand(destAddr2, outputStrip),
                                                           new DeviceRemoveCommand(destAddr2),
                                                           new AddStripOperation(stripIndex),
                                                           true, "Move strip"), false);


                return;
            }
        }
    }

    /// <summary>
    /// Remembers the sender and the press event, so the move handler can measure how far the
    /// pointer has travelled since the press.
    /// </summary>
    private void strip_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        pressedEventSender = sender;
        pressedEventArg = e;
    }

    /// <summary>
    /// Starts a drag of an output row or a strip row once the left button is held and the pointer
    /// has moved at least MouseSensitivity away from where it was pressed.
    /// </summary>
    private void strip_OnPointerMoved(object? sender, PointerEventArgs e)
    {
        var isPressed = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;

        if (!isPressed || pressedEventArg == null) return;

        var p = GUIUtils.GetPosition(e, outputsListbox);

        var pp = GUIUtils.GetPosition(pressedEventArg, outputsListbox);

        // Short movements below the sensitivity threshold stay clicks and do not start a drag.
        if (GUIUtils.Distance(p, pp) < this.WindowContext.MouseSensitivity) return;

        var listItem = (ListBoxItem)ChildWidget.FindParenByType((Control)pressedEventSender!, typeof(ListBoxItem))!;

        var dragData = new DataObject();

        // The lock is held only while the payload is read from the model, and it is released
        // before the drag begins.
        using (var l = LockManager.Instance.WriteLock())
        {
            if (listItem.DataContext is EthernetOutput2)
            {
                var output = listItem.DataContext as EthernetOutput2;

                var outputIndex = AppContext.SelectedMapping.Ethernet.Outputs.IndexOf(output);

                dragData.Set(DataFormats.Text, $"meOutput:{outputIndex}");
            }
            else if (listItem.DataContext is OutputStrip)
            {
                var outputStrip = listItem.DataContext as OutputStrip;

                var outputStripAddr = AppContext.SelectedMapping.Ethernet.GetAddrOfOutputStrip(outputStrip);

                dragData.Set(DataFormats.Text, $"meOutputStrip:{outputStripAddr.OutputIndex};{outputStripAddr.Column}");
            }
        }

        // The stored press is cleared before dragging, so one press starts at most one drag.
        pressedEventSender = null;
        pressedEventArg = null;
        DragDrop.DoDragDrop(e, dragData, DragDropEffects.Move);
    }

    private void strip_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        pressedEventSender = null;
        pressedEventArg = null;
    }

    /// <summary>
    /// Removes every style class, not only the drag highlight classes, from each strip list item
    /// and from the outputs list.
    /// </summary>
    private void ClearDragOverStyles()
    {
        var items = GetMEStripListboxItems();

        foreach (var item in items)
        {
            item.Classes.Clear();
        }
        outputsListbox.Classes.Clear();
    }

#pragma warning disable 8618, 0169
    /// <summary>
    /// The press sender and event are kept between pressed, moved and released events. Releasing
    /// the button clears them.
    /// </summary>
    private object? pressedEventSender;
    private Avalonia.Input.PointerPressedEventArgs? pressedEventArg;
#pragma warning restore 8618, 0169
}
