/*
 * Highlights drop targets while outputs and strips are dragged inside the outputs list box, and
 * turns a dropped output into one composite command. Each hit test first gathers the realized
 * ListBoxItem containers from the list box's logical tree, sorted by Bounds.Y. It then measures
 * the pointer against each container's top or bottom edge, within a band of twice the window's
 * mouse sensitivity, or against the container's full height. The resulting output index or
 * GridCell is mapped back to a container by matching DataContext against the selected mapping's
 * Ethernet model, and that container's style classes are replaced with a marker class.
 */
using Avalonia.Controls;
using Avalonia.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using Avalonia.LogicalTree;
using Avalonia.Layout;
using Avalonia.Controls.Primitives;
using FenbeRa.GUIUtils;
using Avalonia;
using DynamicData;

namespace LSS.GUI.Mapping
{
    public partial class EthernetUC : ChildWidget
    {
        /// <summary>
        /// Marks an insertion gap between strips. The strip above the gap gets subBottomMargin and
        /// the strip at the gap gets subTopMargin. A gap after an output's last strip also flags
        /// that output with dragOver. When no edge matches, it falls back to flagging the output
        /// under the pointer.
        /// </summary>
        void DragOverStrip(DragEventArgs e)
        {
            EthernetMapping eth = AppContext.SelectedMapping.Ethernet;

            bool handled = false;

            GridCell addr = GetStripDestAddr(e);
            if (addr != GridCell.Invalid())
            {

                // stripIndex > 0 means a strip sits above the gap; for address (1, 2), the strip
                // at (1, 1) gets the bottom marker.
                if (addr.outputIndex != -1 && addr.stripIndex > 0)
                {
                    var tmpAddr = new GridCell()
                    {
                        outputIndex = addr.outputIndex,
                        stripIndex = addr.stripIndex - 1
                    };

                    ListBoxItem item = OutputStripListItemAt(tmpAddr);
                    if (item != null)
                    {
                        item.Classes.Clear();
                        item.Classes.Add("subBottomMargin");

                        var strip = eth.GetStripAt(tmpAddr);
                        // When the strip above the gap is its output's last strip, the gap is the
                        // output's end, so the output container is flagged too.
                        if (ListEx.IndexOf(strip.ParentOutput.Strips, strip) == strip.ParentOutput.Strips.Count - 1)
                        {
                            item = OutputListItemAt(tmpAddr.outputIndex);
                            item.Classes.Clear();
                            item.Classes.Add("dragOver");
                        }
                        handled = true;
                    }
                }

                ListBoxItem stripItem = OutputStripListItemAt(addr);
                if (stripItem != null)
                {
                    // An address with a -1 index does not name a single strip cell, so the
                    // container is flagged as a whole.
                    if (addr.outputIndex != -1 && addr.stripIndex != -1)
                    {
                        stripItem.Classes.Clear();
                        stripItem.Classes.Add("subTopMargin");
                    }
                    else
                    {
                        stripItem.Classes.Clear();
                        stripItem.Classes.Add("dragOver");
                    }
                    handled = true;
                }
            }

            // Edge markers take priority; the body hit test runs only when no edge container was
            // styled.
            if (handled) return;

            GridCell destAddr = GetDestAddr(e);
            if (destAddr != GridCell.Invalid())
            {
                // A pointer over a strip body that is not near any edge sets no marker.
                if (destAddr.outputIndex != -1 && destAddr.stripIndex != -1)
                    return;

                var item = OutputListItemAt(destAddr.outputIndex);
                if (item != null)
                {
                    item.Classes.Clear();
                    item.Classes.Add("dragOver");
                    return;
                }
            }
        }

        

        /// <summary>
        /// Marks the gap an output would be dropped into: the output above gets bottomMargin and
        /// the output at the destination index gets topMargin. With dest_index -1, both lookups are
        /// out of range and nothing changes. With dest_index equal to the output count, only the
        /// bottom marker is applied.
        /// </summary>
        void DragOverOutput(DragEventArgs e)
        {
            int dest_index = GetDestOutputAddr(e);

            var item = OutputListItemAt(dest_index - 1);
            if (item != null)
            {
                item.Classes.Clear();
                item.Classes.Add("bottomMargin");
            }

            var item2 = OutputListItemAt(dest_index);
            if (item2 != null)
            {
                item2.Classes.Clear();
                item2.Classes.Add("topMargin");
            }
        }
        void DropOutput(DragEventArgs e, int outputIndex)
        {
            int dest_index = GetDestOutputAddr(e);

            var item = OutputListItemAt(dest_index - 1);
            // The drop proceeds if either neighbour of the gap exists, which fails when
            // GetDestOutputAddr returned -1.
            if (item == null)
            {
                var item2 = OutputListItemAt(dest_index);
                if (item2 == null) return;
            }
            // The steps run as one composite command labelled "Move output". The last
            // AddressArgument subtracts one when moving downward, because gap indices from
            // GetDestOutputAddr are counted with the source still in place. Moving output 1 to gap
            // 4 passes 3, while moving output 4 to gap 1 passes 1.
            WindowContext.ExecuteCommand(new CompositeCommand(
                new StripIndexArg(-1),
                new SelectSegmentCommand(GridCell.Invalid()),
                new ClearSelectionCommand(),
                new AddressArgument(-1),
                new DeviceRemoveCommand(GridCell.Invalid()),
                new MoveArgument(outputIndex, dest_index),
                new AddressArgument(outputIndex < dest_index ? dest_index - 1 : dest_index),
                true, "Move output"
                ),
                false
                );
        }

        /// <summary>
        /// Returns the container showing output index, or null when index is outside the outputs
        /// list or no realized container has that output as its DataContext.
        /// </summary>
        ListBoxItem OutputListItemAt(int index)
        {
            EthernetMapping eth = AppContext.SelectedMapping.Ethernet;
            var items = GetOutputListboxItems();

            if (index < 0 || eth.Outputs.Count <= index) return null;

            EthernetOutput2 output = eth.Outputs[index];
            foreach(var item in items)
            {
                if(item.DataContext is EthernetOutput2 outputCtx)
                {
                    if (output == outputCtx)
                        return item;
                }
            }
            return null;
        }
        /// <summary>
        /// Same lookup for a strip; a cell for which GetStripAt returns null yields null.
        /// </summary>
        ListBoxItem OutputStripListItemAt(GridCell addr)
        {
            OutputStrip strip = AppContext.SelectedMapping.Ethernet.GetStripAt(addr);
            if (strip == null) return null;

            var items = GetMEStripListboxItems();
            foreach (var item in items)
            {
                if (item.DataContext is OutputStrip stripCtx)
                {
                    if (strip == stripCtx)
                        return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns every ListBoxItem under the outputs list box, output and strip containers alike,
        /// ordered by Bounds.Y.
        /// </summary>
        List<ListBoxItem> GetMEStripListboxItems()
        {
            List<ListBoxItem> allitems = new();
            GetMEStripListboxItems(ref allitems);
            return allitems;
        }
        void GetMEStripListboxItems(ref List<ListBoxItem> refAllItems)
        {
            foreach (var t in outputsListbox.GetLogicalDescendants())
            {
                if (t is ListBoxItem item)
                {
                    int i;
                    // Insertion sort: the new item goes before the first entry with a strictly
                    // greater Y, so items with equal Y keep their traversal order.
                    for (i = 0; i < refAllItems.Count; i++)
                    {
                        var item2 = refAllItems[i];
                        if (item.Bounds.Y < item2.Bounds.Y)
                            break;
                    }
                    refAllItems.Insert(i, item);
                }
            }
        }

        List<ListBoxItem> GetOutputListboxItems()
        {
            List<ListBoxItem> allitems = new();
            GetOutputListboxItems(ref allitems);
            return allitems;
        }
        /// <summary>
        /// Works like the strip variant but keeps only containers whose DataContext is an
        /// EthernetOutput2.
        /// </summary>
        void GetOutputListboxItems(ref List<ListBoxItem> refAllItems)
        {
            foreach (var t in outputsListbox.GetLogicalDescendants())
            {
                if (t is ListBoxItem item)
                {
                    if (item.DataContext is EthernetOutput2)
                    {
                        int i;
                        for (i = 0; i < refAllItems.Count; i++)
                        {
                            var item2 = refAllItems[i];
                            if (item.Bounds.Y < item2.Bounds.Y)
                                break;
                        }
                        refAllItems.Insert(i, item);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the index of the first output whose top edge is within m of the pointer. If the
        /// pointer is instead within m of the last container's bottom edge, it returns that
        /// output's index plus one. Otherwise it returns -1.
        /// </summary>
        int GetDestOutputAddr(DragEventArgs e)
        {
            var items = GetOutputListboxItems();

            EthernetMapping eth = AppContext.SelectedMapping.Ethernet;
            // Example: a sensitivity of 3 gives m = 6, so a pointer Y from -6 to 6 relative to an
            // output container selects that output's index.
            int m = WindowContext.MouseSensitivity * 2;

            for (int i = 0; i < items.Count; i++)
            {
                ListBoxItem item = items[i];
                if (item.DataContext is EthernetOutput2 output)
                {
                    var pos = GUIUtils.GetPosition(e, item);
                    if (-m <= pos.Y && pos.Y <= m)
                    {
                        int index = eth.Outputs.IndexOf(output);
                        return index;
                    }
                    else if (i == items.Count - 1)
                    {
                        // Only the final container checks its bottom edge; if that is output 4, a
                        // pointer just below it yields gap 5.
                        if (-m + item.Bounds.Height <= pos.Y &&
                            pos.Y <= m + item.Bounds.Height)
                        {
                            int index = eth.Outputs.IndexOf(output);
                            return index + 1;
                        }
                    }
                }
            }
            return -1;
        }


        /// <summary>
        /// Body hit test using the half-open range [0, Height). It returns (outputIndex, -1) for an
        /// output container under the pointer, else the address of the strip container under it,
        /// else GridCell.Invalid(). Output containers are checked first, so they win over strip
        /// containers that also contain the pointer.
        /// </summary>
        GridCell GetDestAddr(DragEventArgs e)
        {
            var Items = GetMEStripListboxItems();

            GridCell addr;

            EthernetMapping eth = AppContext.SelectedMapping.Ethernet;

            foreach (ListBoxItem item in Items)
            {
                if (item.DataContext is EthernetOutput2)
                {
                    var output = item.DataContext as EthernetOutput2;

                    var pos = GUIUtils.GetPosition(e, item);
                    if (0.0 <= pos.Y && pos.Y < item.Bounds.Height)
                    {
                        int index = eth.Outputs.IndexOf(output);
                        addr = new GridCell(index, -1);
                        return addr;
                    }
                }
            }

            foreach (ListBoxItem item in Items)
            {
                if (item.DataContext is OutputStrip)
                {
                    var strip = item.DataContext as OutputStrip;

                    var pos = GUIUtils.GetPosition(e, item);
                    if (0.0 <= pos.Y && pos.Y < item.Bounds.Height)
                    {
                        var result = AppContext.SelectedMapping.Ethernet.GetAddressOf(strip);
                        addr = result;
                        return addr;
                    }
                }
            }
            return GridCell.Invalid();
        }

        /// <summary>
        /// Edge hit test for strip drops over all containers in Y order; the first container whose
        /// edge band matches decides the result.
        /// </summary>
        GridCell GetStripDestAddr(DragEventArgs e)
        {
            var Items = GetMEStripListboxItems();

            EthernetMapping eth = AppContext.SelectedMapping.Ethernet;

            int m = WindowContext.MouseSensitivity * 2;

            foreach (ListBoxItem item in Items)
            {
                var strip = item.DataContext as OutputStrip;
                var pos = GUIUtils.GetPosition(e, item);

                // strip is null for output containers, so only strip containers take the
                // end-of-output check.
                if (strip != null && strip.ParentOutput != null)
                {
                    var strips = strip.ParentOutput.Strips;

                    int ind = ListEx.IndexOf(strips, strip);
                    // For an output's last strip, a pointer within m of its bottom edge targets
                    // the slot after it: address (2, 3) becomes (2, 4).
                    if (ind == strips.Count - 1)
                    {
                        if (-m + item.Bounds.Height <= pos.Y && pos.Y <= m + item.Bounds.Height)
                        {
                            var addr = eth.GetAddressOf(strip);
                            if (addr == GridCell.Invalid())
                                return GridCell.Invalid();
                            addr.stripIndex++;

                            return addr;
                        }
                    }
                }

                // Top-edge band: the drop goes before this container, so its own address is
                // returned.
                if (-m <= pos.Y && pos.Y <= m)
                {
                    var addr = eth.GetAddressOf(strip);
                    return addr;
                }
                else if (item == Items.Last())
                {
                    // Checks the bottom edge of the final container in Y order when the
                    // end-of-output check above did not match.
                    if (-m + item.Bounds.Height <= pos.Y && pos.Y <= m + item.Bounds.Height)
                    {
                        var addr = eth.GetAddressOf(strip);

                        if (addr == GridCell.Invalid())
                            return GridCell.Invalid();

                        // Which index advances depends on whether outputIndex is set: (2, 3)
                        // becomes (3, 3), and (-1, 3) becomes (-1, 4).
                        if (addr.outputIndex != -1)
                            addr.outputIndex++;
                        else
                            addr.stripIndex++;

                        return addr;
                    }
                }
            }
            return GridCell.Invalid();
        }
    }
}
