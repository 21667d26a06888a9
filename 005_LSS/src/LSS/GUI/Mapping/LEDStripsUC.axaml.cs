/*
 * Lists the LED strips of the current mapping and turns pointer gestures on the list into undoable
 * selection, removal and reordering commands. A left press selects a strip alone, toggles it with
 * Control or Meta, or selects a contiguous range with Shift, and each of these commands first
 * clears point and segment selection. The press also stores its sender and arguments so that a
 * later move beyond the mouse sensitivity starts a drag carrying the pressed index and the
 * selected digital and analog indexes as JSON text; release clears them. Drag-over marks the gap
 * under the pointer with margin style classes on the neighbouring rows, and drop moves the pressed
 * strip into that gap.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using LSS;
using LSS.GUI;
using System.Collections.Generic;
using System.Linq;
using FenbeRa.SystemUtils;
using FenbeRa.GUIUtils;

namespace LSS.GUI.Mapping;

public partial class LEDStripsUC : DockWidget
{
    #region Constructor

    public LEDStripsUC()
    {
        InitializeComponent(true);
        // Registered for both Direct and Bubble so the list box gets drag events raised on itself
        // and those bubbling up from its rows.
        stripsListBox.AddHandler(DragDrop.DropEvent, stripsListBox_Drop, Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble);
        stripsListBox.AddHandler(DragDrop.DragOverEvent, stripsListBox_DragOver, Avalonia.Interactivity.RoutingStrategies.Direct | Avalonia.Interactivity.RoutingStrategies.Bubble);
    }

    #endregion

    #region Help

    /// <inheritdoc/>
    public override bool IsHelpVisible
    {
        get => true;
    }

    /// <inheritdoc/>
    public override void OnHelp()
    {
        string helpId = "docs/mapping/drawing/index.html#led-strip-list";
        GUIUtils.OpenUrl(helpId, ParentWindow);
    }

    #endregion

    #region Events

    private void ledStrip_OnRemove(object? sender, RoutedEventArgs e)
    {
        using DisposableLock2 mappingSharedLock = LockManager.Instance.WriteLock();
        // The remove button sits inside a row template, so the handler walks up to the enclosing
        // ListBoxItem and takes the strip from its DataContext.
        ListBoxItem? listBoxItem = (ListBoxItem?)FindParenByType((Control?)sender, typeof(ListBoxItem));
        LedStrip? deletedStrip = listBoxItem!.DataContext as LedStrip;
        RemoveStrips(new List<LedStrip> { deletedStrip! });
    }

    /// <summary>
    /// Removes the strips with every output and DMX entry that refers to them, as one command.
    /// </summary>
    public void RemoveStrips(List<LedStrip> deletedStrips)
    {
        // An empty list returns before any command is built, so no empty step is executed.
        if (deletedStrips.Count == 0)
            return;
        NetMappingManager mapping = AppContext.WEMapping!;
        MultiCommand2 stripRemoveCompound = new MultiCommand2();
        for (int i = 0; i < mapping.NetMappings.Count; i++)
        {
            NetworkDevice nMap = mapping.NetMappings[i];
            for (int j = 0; j < nMap.Ethernet.Outputs.Count; j++)
            {
                LedOutput eOut = nMap.Ethernet.Outputs[j];
                // Strips are visited from the last index down, so the removal commands for one
                // output are queued with descending positions and, when run in that order, an
                // earlier removal does not shift the position of a later one.
                for (int k = eOut.Strips.Count - 1; k >= 0; k--)
                {
                    OutputStrip strip = eOut.Strips[k];
                    if (deletedStrips.Contains(strip.Strip))
                        stripRemoveCompound.AddCommand(new RemoveMappingCommand(i, new GridCell(j, k)));
                }
            }
            // DMX items are also walked backwards, but each is removed by its address rather than
            // by its position.
            for (int j = nMap.DmxSection.Items.Count - 1; j >= 0; j--)
            {
                ChannelSlot2 strip = nMap.DmxSection.Items[j];
                if (deletedStrips.Contains(strip.Strip))
                    stripRemoveCompound.AddCommand(new RemoveDmxItemCommand(i, strip.Address));
            }
        }

        // The strips themselves are queued after every output and DMX reference to them.
        foreach (LedStrip deletedStrip in deletedStrips)
            stripRemoveCompound.AddCommand(new RemoveStripAction(deletedStrip.Id));

        // Selection of points, segments, strips and output strips is cleared in the same compound
        // ahead of the removal, so no selection is left pointing at a removed strip.
        WindowContext.ExecuteCommand(new MultiCommand2(
            new SelectStripPointsAction(-1),
            new SelectStripSegmentAction(BezierPointRef.Invalid()),
            new UnselectAllStripsAction(),
            new SelectMEOutputStripAction(GridCell.CreateEmpty()),
            stripRemoveCompound,
            true, ""
            ), true);
    }

    private void listBoxStrip_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        using DisposableLock2 mappingSharedLock = LockManager.Instance.WriteLock();
        MainViewModel? context = AppContext;
        // A command is issued only when some strip is selected, so a click with nothing selected
        // adds no step.
        if (context!.IsSomeStripSelected)
        {
            WindowContext.ExecuteCommand(new MultiCommand2(
                new SelectStripPointsAction(-1),
                new SelectStripSegmentAction(BezierPointRef.Invalid()),
                new UnselectAllStripsAction(),
                true, "Unselect strips"), true);
        }
    }

    private void strip_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // The press is recorded before the button check and again at the end, so even a non-left
        // press replaces the pending one; the move handler still ignores it unless the left button
        // is down.
        pressedEventSender = sender;
        pressedEventArg = e;
        using DisposableLock2 mappingSharedLock = LockManager.Instance.WriteLock();
        MainViewModel? context = AppContext;
        PointerPoint properties = e.GetCurrentPoint(this);
        if (!properties.Properties.IsLeftButtonPressed)
            return;

        KeyModifiers keyModifiers = e.KeyModifiers;
        // Unlike the remove handler, this expects the sender to be a Grid whose direct Parent is
        // the row.
        ListBoxItem? listBoxItem = (sender as Grid)!.Parent as ListBoxItem;
        LedStrip? pressedStrip = listBoxItem!.DataContext as LedStrip;
        AvaloniaList<LedStrip> strips = context!.WEStrips.LEDStrips;
        int pressedIndex = strips.IndexOf(pressedStrip!);
        // Control or Meta toggles: the row's IsSelected is flipped directly, and the command
        // selects or unselects according to whether the strip is already in SelectedStrips.
        if ((keyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (keyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta)
        {
            if (!listBoxItem.IsSelected)
                listBoxItem.IsSelected = true;
            else
                listBoxItem.IsSelected = false;

            if (context.SelectedStrips.Contains(pressedStrip))
            {
                WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectStripPointsAction(-1),
                    new SelectStripSegmentAction(BezierPointRef.Invalid()),
                    new UnselectStripCommand(pressedIndex),
                    true, string.Format("Unselect strip {0}", pressedStrip!.Name)),
                    false);
            }
            else 
            {
                WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectStripPointsAction(-1),
                    new SelectStripSegmentAction(BezierPointRef.Invalid()),
                    new SelectStripAction(pressedIndex),
                    true, string.Format("Select strip {0}", pressedStrip!.Name)),
                    false);
            }
        }
        else if ((keyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift && context.SelectedStrips.Count != 0)
        {
            //strip selection by Shift key.

            //Get first selected strip and last selected strip.
            int minIndex = int.MaxValue;
            // For Shift, the range runs between the clicked strip and the far end of the current
            // selection.
            int maxIndex = int.MinValue;
            foreach (int index in context.SelStripIndexes)
            {
                if (index < minIndex)
                    minIndex = index;
                if (maxIndex < index)
                    maxIndex = index;
            }

            int index2 = strips.IndexOf(pressedStrip!);
            List<int> addresses = new List<int>();
            // With indexes 2 and 5 selected, clicking 3 gives 3..5, clicking 0 gives 0..5, and
            // clicking 7 gives 2..7; the whole selection is then replaced by that range.
            if (index2 < maxIndex)
            {
                for (int i = index2; i <= maxIndex; i++)
                    addresses.Add(i);
            }
            else
            {
                for (int i = minIndex; i <= index2; i++)
                    addresses.Add(i);
            }

            WindowContext.ExecuteCommand(new MultiCommand2(
                new SelectStripPointsAction(-1),
                new SelectStripSegmentAction(BezierPointRef.Invalid()),
                new UnselectAllStripsAction(),
                new SelectStripAction(addresses),
                true, "Select strips"), false);
        }
        else if (!context.SelStripIndexes.Contains(pressedIndex))
        {
            WindowContext.ExecuteCommand(new MultiCommand2(
                new SelectStripPointsAction(-1),
                new SelectStripSegmentAction(BezierPointRef.Invalid()),
                new UnselectAllStripsAction(),
                new SelectStripAction(pressedIndex),
                true, "Select strip " + pressedStrip!.Name
                ), false);
        }

        pressedEventSender = sender;
        pressedEventArg = e;
        // Marking the press handled stops it routing on to the ordinary handlers of ancestors; the
        // early return for a non-left button leaves it unhandled.
        e.Handled = true;
    }

    /// <summary>
    /// The pending press that a move may turn into a drag; null when there is none.
    /// </summary>
    object pressedEventSender = null;
    PointerPressedEventArgs pressedEventArg = null;

    private void strip_OnPointerMoved(object? sender, PointerEventArgs e)
    {
        PointerPoint properties = e.GetCurrentPoint(this);
        bool leftButtonPressed = properties.Properties.IsLeftButtonPressed;
        if (!leftButtonPressed)
        {
            return;
        }

        // No pending press means the button was released or a drag already started from it.
        if (pressedEventArg == null)
        {
            return;
        }

        var pos = GUIUtils.GetPosition(e, stripsListBox);
        var pos2 = GUIUtils.GetPosition(pressedEventArg, stripsListBox);
        // Movement below MouseSensitivity from the press point counts as jitter and does not start
        // a drag.
        if (GUIUtils.Distance(pos, pos2) < WindowContext.MouseSensitivity)
        {
            return;
        }

        ListBoxItem? listBoxItem = (ListBoxItem?)FindParenByType((Control?)pressedEventSender, typeof(ListBoxItem));
        DraggedStrips dStrips = new DraggedStrips();
        using (DisposableLock2 mappingSharedLock = LockManager.Instance.WriteLock())
        {
            LedStrip? strip = listBoxItem!.DataContext as LedStrip;
            var strips = AppContext.WEStrips.LEDStrips;
            // StripIndex is the pressed strip, which after a Control toggle may not be among the
            // selected indexes.
            dStrips.StripIndex = strips.IndexOf(strip!);
            foreach (int index in AppContext.SelStripIndexes)
            {
                LedStrip strip2 = strips[index];
                // Selected strips are split by IsDigital and IsAnalog; one that is neither is left
                // out of the payload.
                if (strip2.IsDigital)
                    dStrips.DigitalStripIndexes.Add(index);
                else if (strip2.IsAnalog)
                    dStrips.AnalogStripIndexes.Add(index);
            }
        }

        var data = new DataObject();
        {
            string json = System.Text.Json.JsonSerializer.Serialize(dStrips);
            data.Set(DataFormats.Text, json);
            // The press is cleared before DoDragDrop so further moves cannot start a second drag
            // from it.
            pressedEventSender = null;
            pressedEventArg = null;
            DragDrop.DoDragDrop(e, data, DragDropEffects.Copy | DragDropEffects.Move);
        }
    }

    private void strip_OnPointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        pressedEventSender = null;
        pressedEventArg = null;
    }

    private void stripsListBox_Drop(object? sender, DragEventArgs e)
    {
        // Margin styles are removed first so they disappear even when the drop is rejected.
        ClearDragOverStyles();
        if (!e.Data.Contains(DataFormats.Text))
            return;
        using DisposableLock2 mappingSharedLock = LockManager.Instance.WriteLock();
        string? json = e.Data.GetText();

        DraggedStrips dStrips = (DraggedStrips)GUIUtils.DeserializeJson(json!, typeof(DraggedStrips))!;
        // StripIndex is -1 when the pressed strip was not found in the list.
        if (dStrips!.StripIndex == -1)
            return;
        var strips = AppContext.WEStrips.LEDStrips;
        LedStrip strip = strips[dStrips.StripIndex];
        var index = GetMarginAddress(e);
        if (dStrips.StripIndex == index || index == -1)
            return;
        // The gap index counts positions before removal; moving strip 2 to gap 5 places it at 4
        // once the strips after it shift up, while moving strip 5 to gap 2 places it at 2.
        int toIndex = index < dStrips.StripIndex ? index : index - 1;
        WindowContext.ExecuteCommand(new MultiCommand2(
            new SelectStripPointsAction(-1),
            new SelectStripSegmentAction(BezierPointRef.Invalid()),
            new UnselectAllStripsAction(),
            new MoveStripAction(dStrips.StripIndex, index),
            new UnselectAllStripsAction(),
            new SelectStripAction(toIndex),
            true, ""), true);
    }

    private void stripsListBox_DragOver(object? sender, DragEventArgs e)
    {
        using DisposableLock2 mappingSharedLock = LockManager.Instance.WriteLock();
        ClearDragOverStyles();
        // The effect is set to Move before any check, so it stays Move even when the data is not
        // strip text.
        e.DragEffects = DragDropEffects.Move;
        if (!e.Data.Contains(DataFormats.Text))
            return;

        string? json = e.Data.GetText();
        DraggedStrips dStrips = (DraggedStrips)GUIUtils.DeserializeJson(json!, typeof(DraggedStrips))!;
        if (dStrips!.StripIndex == -1)
            return;
        // A gap of -1 makes both lookups below return null, so nothing is styled.
        var index = GetMarginAddress(e);
        //Set TopMargin
        var prevItem = ItemAt(index - 1);
        // The row above the gap gets a bottom margin and the row below gets a top margin; at the
        // gap after the last strip only the last row is styled.
        if (prevItem != null)
        {
            prevItem.Classes.Clear();
            prevItem.Classes.Add("bottomMargin");
        }

        var curItem = ItemAt(index);
        if (curItem != null)
        {
            curItem.Classes.Clear();
            curItem.Classes.Add("topMargin");
        }
    }

    #endregion

    #region Methods

    /// <summary>
    /// The gap between rows that the pointer is over: the index of the strip below it, the strip
    /// count under the last row, or -1 when the pointer is near no gap.
    /// </summary>
    private int GetMarginAddress(DragEventArgs e)
    {
        List<ListBoxItem> items = GetStripListBoxItems();
        var strips = AppContext.WEStrips.LEDStrips;
        // The band is three times the mouse sensitivity on each side of an edge; with a
        // sensitivity of 4 it spans 12 pixels above and below.
        int proximity = WindowContext.MouseSensitivity * 3;
        for (int i = 0; i < items.Count; i++)
        {
            // Rows come in visual-tree order, so the strip index is looked up through the row's
            // DataContext instead of being taken from the loop counter.
            int index = strips.IndexOf((LedStrip)items[i].DataContext!);
            Point dropPoint = GUIUtils.GetPosition(e, items[i]);
            // A pointer near the top edge of a row means the gap before that strip.
            if (-proximity <= dropPoint.Y && dropPoint.Y <= proximity)
                return index;
            // Only the last row collected also checks its bottom edge, giving the gap after that
            // strip.
            if (i == items.Count - 1 && -proximity + items[i].Bounds.Height <= dropPoint.Y && dropPoint.Y <= proximity + items[i].Bounds.Height)
                return index + 1;
        }
        return -1;
    }

    /// <summary>
    /// The list row that shows the strip at the index, or null when there is none.
    /// </summary>
    private ListBoxItem? ItemAt(int index)
    {
        var strips = AppContext.WEStrips.LEDStrips;
        if (index < 0 || strips.Count <= index)
            return null;
        // Rows are matched to the strip by reference equality of their DataContext.
        return GetStripListBoxItems().FirstOrDefault(item => item.DataContext == strips[index]);
    }

    void ClearDragOverStyles()
    {
        List<ListBoxItem> items = GetStripListBoxItems();
        foreach (ListBoxItem item in items)
        {
            // Clear removes every class on the row, not only the margin classes.
            item.Classes.Clear();
        }
    }

    private List<ListBoxItem> GetStripListBoxItems()
    {
        List<ListBoxItem> allItems = new List<ListBoxItem>();
        GetStripListBoxItems(ref allItems, stripsListBox);
        return allItems;
    }

    /// <summary>
    /// Descends the visual tree depth first, collecting each ListBoxItem it meets without looking
    /// inside it, so rows come back in traversal order.
    /// </summary>
    private void GetStripListBoxItems(ref List<ListBoxItem> refAllItems, Visual control)
    {
        var childrenItems = control.GetVisualChildren();
        foreach (var childItem in childrenItems)
        {
            Visual? item2 = childItem;
            if (item2 is ListBoxItem)
            {
                refAllItems.Add(item2 as ListBoxItem);
            }
            else if (item2 != null) 
            {
                GetStripListBoxItems(ref refAllItems, item2);
            }
        }
    }
    #endregion
}
