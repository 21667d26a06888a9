/*
 * The LED strip list is maintained here: removing a strip along with the Ethernet and DMX output
 * entries that reference it, selecting strips with plain, Control/Meta and Shift clicks, and
 * reordering strips by drag and drop. A press stores its sender and event args in two fields. A
 * later move past the mouse sensitivity threshold turns them into a JSON DraggedStrips payload and
 * starts a drag, and a release clears them. DragOver reads that payload to mark the insertion gap
 * with margin style classes, and Drop clears the styles and issues a move. Model changes go
 * through WindowContext.ExecuteCommand as CompositeCommands, under LockManager's write lock.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using Avalonia.Markup.Xaml;
using Avalonia.LogicalTree;
using Avalonia.Collections;
using Avalonia.VisualTree;
using Avalonia.Media;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using System.Linq;
using DynamicData;
using DynamicData.Binding;

namespace LSS.GUI.Mapping
{
    public partial class LEDStripsUC : DockWidget
    {
        /// <summary>
        /// Sender of the last strip press, kept so strip_OnPointerMoved can find the ListBoxItem
        /// being dragged; it is cleared on release and when a drag starts.
        /// </summary>
        private object pressedEventSender;
        /// <summary>
        /// Args of the last strip press; null means no drag is pending. Its position is the origin
        /// that the move distance is measured from.
        /// </summary>
        private PointerPressedEventArgs pressedEventArg;

        public LEDStripsUC()
        {
            InitializeComponent();
            // Drag events are routed, so they are attached with AddHandler; because
            // handledEventsToo is false, an element below that marks the event handled keeps these
            // handlers from running.
            stripsListBox.AddHandler(DragDrop.DropEvent, stripsListBox_Drop, handledEventsToo: false);
            stripsListBox.AddHandler(DragDrop.DragOverEvent, stripsListBox_DragOver, handledEventsToo: false);
        }

        /// <summary>
        /// Always true, so help is offered for this widget; OnHelp opens the LED strip list section
        /// of the relative docs page against ParentWindow.
        /// </summary>
        public override bool IsHelpVisible
        {
            get => true;
        }

        public override void OnHelp()
        {
            var url = "docs/mapping/drawing/index.html#led-strip-list" ;
            GUIUtils.OpenUrl(url, ParentWindow);
        }

        /// <summary>
        /// Handles the removal of a LED strip from the user interface and updates the underlying data model
        /// accordingly.
        /// </summary>
        /// <remarks>This method is typically invoked in response to a UI event, such as clicking a
        /// remove button. It locates the parent list box item containing the sender, retrieves the associated strip
        /// object, and removes any corresponding entries from the Ethernet and DMX outputs of the network mappings.
        /// The operation is performed within a write lock to ensure thread safety.</remarks>
        /// <param name="sender">The source of the event, which must be a control associated with a LED strip item. Typically this is a
        /// button or an element within the strip list.</param>
        /// <param name="e">The routed event arguments associated with the remove action.</param>
        private void ledStrip_OnRemove(object sender, RoutedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // The sender sits inside the item template, so the tree is climbed until the
                // ListBoxItem whose DataContext is the strip.
                ListBoxItem listBoxItem = FindParenByType(sender as Control, typeof(ListBoxItem)) as ListBoxItem;
                LedStrip strip = listBoxItem.DataContext as LedStrip;
                MappingContext ledStripsMapping = AppContext.WEMapping;
                CompositeCommand compoundAction = new CompositeCommand();

                for (int i = 0; i < ledStripsMapping.NetMappings.Count; i++)
                {
                    NetMapping netMapping = ledStripsMapping.NetMappings[i];
                    EthernetOutput2 ethernetOutput;

                    for (int j = 0; j < netMapping.Ethernet.Outputs.Count; j++)
                    {
                        ethernetOutput = netMapping.Ethernet.Outputs[j];

                        // Slots are visited from last to first, so matches at 1 and 3 add the
                        // command for 3 before 1; if the composite runs them in that order,
                        // removing one slot does not shift the index of the next.
                        for (int k = ethernetOutput.Strips.Count - 1; 0 <= k; k--)
                        {
                            OutputStrip tmp = ethernetOutput.Strips[k];
                            if (tmp.Strip == strip)
                            {
                                // The address holds the net mapping index i, the Ethernet output j
                                // and the slot k within that output.
                                compoundAction.AddCommand(new RemoveStripCommand(i, new StripAddress(j, k)));
                            }
                        }
                    }

                    var dmxOutput = netMapping.DMX;

                    // DMX items are also scanned backwards but removed by their Address, not by
                    // list position.
                    for (int j = dmxOutput.Items.Count - 1; 0 <= j; j--)
                    {
                        DmxOutput dmxStripOutput = dmxOutput.Items[j];

                        if (dmxStripOutput.Strip == strip)
                        {
                            compoundAction.AddCommand(new RemoveDmxItemCommand(i, dmxStripOutput.Address));
                        }
                    }
                }
                
                // The composite resets the strip index to -1, clears the segment and strip
                // selection and the device address, runs the collected output removals, and only
                // then removes the strip itself by Id. A redraw is requested.
                WindowContext.ExecuteCommand(new CompositeCommand(
                        new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()), new ClearSelectionCommand(), new DeviceRemoveCommand(StripAddress.Invalid()), compoundAction,
                        new RemoveStripAction(strip.Id), true, ""
                        ), handleRedraw: true);
            }
        }

        /// <summary>
        /// Pressing the list outside a strip clears the selection; the check skips issuing a
        /// command when nothing is selected.
        /// </summary>
        private void listBoxStrip_OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                var ac = this.AppContext;

                if (AppContext.IsSomeStripSelected)
                {
                    WindowContext.ExecuteCommand(new CompositeCommand(
                        new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()),
                        new ClearSelectionCommand(), true, "Unselect strips"
                        ), handleRedraw: true);
                }
            }
        }

        private void strip_OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // These are stored for every button; strip_OnPointerMoved only acts while the left
            // button is held.
            pressedEventSender = sender;
            pressedEventArg = e;

            using (LockManager.Instance.WriteLock())
            {
                var ac = AppContext;

                var point = e.GetCurrentPoint(this);
                var properties = point.Properties;

                if(properties.IsLeftButtonPressed)
                {
                    // The sender is the Grid at the root of the item template, and its direct
                    // Parent is taken as the ListBoxItem.
                    ListBoxItem listBoxItem = (sender as Avalonia.Controls.Grid).Parent as ListBoxItem;
                    {
                        var modifiers = e.KeyModifiers;

                        LedStrip strip = listBoxItem.DataContext as LedStrip;
                        AvaloniaList<LedStrip> allStrips = ac.WEStrips.LEDStrips;

                        // The index is -1 if the strip is not in the model list.
                        int index = allStrips.IndexOf(strip);


                        // Control or Meta toggles one strip without touching the rest of the
                        // selection.
                        if (((modifiers & Avalonia.Input.KeyModifiers.Control) == Avalonia.Input.KeyModifiers.Control) ||
                            ((modifiers & Avalonia.Input.KeyModifiers.Meta) == Avalonia.Input.KeyModifiers.Meta)
                            )
                        {
                            // The ListBoxItem's visual selection is flipped directly, while the
                            // model change below is decided by SelectedStrips membership.
                            if (listBoxItem.IsSelected == false)
                                listBoxItem.IsSelected = true;
                            else
                                listBoxItem.IsSelected = false;

                            if (ac.SelectedStrips.Contains(strip))
                                WindowContext.ExecuteCommand(new CompositeCommand(
                                            new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()),
                                            new DeselectStripAction(index), true, $"Unselect strip {strip.Name}"), handleRedraw: false);
                            else
                                WindowContext.ExecuteCommand(new CompositeCommand(
                                            new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()),
                                            new AddStripOperation(index), true, $"Select strip {strip.Name}"), handleRedraw: false);
                        }
                        else if (((modifiers & Avalonia.Input.KeyModifiers.Shift) == Avalonia.Input.KeyModifiers.Shift) && ac.SelectedStrips.Count != 0)
                        {
                            // The bounds of the current selection are found from SelStripIndexes.
                            int minIndex = Int32.MaxValue;
                            int maxIndex = Int32.MinValue;

                            foreach (int selectedLEDStripIndex in ac.SelStripIndexes)
                            {
                                if (selectedLEDStripIndex < minIndex)
                                    minIndex = selectedLEDStripIndex;

                                if (maxIndex < selectedLEDStripIndex)
                                    maxIndex = selectedLEDStripIndex;
                            }

                            int selectedStripIndex = allStrips.IndexOf(strip);

                            List<int> stripsToSelectIndexes = new List<int>();

                            // The range runs from the click to the highest selected index, or from
                            // the lowest one when the click is at or past it. With 2 and 5
                            // selected, clicking 3 gives 3..5, clicking 0 gives 0..5, clicking 7
                            // gives 2..7, and clicking 5 gives 2..5.
                            if (selectedStripIndex < maxIndex)
                            {
                                for (int i = selectedStripIndex; i <= maxIndex; i++)
                                    stripsToSelectIndexes.Add(i);
                            }
                            else
                            {
                                for (int i = minIndex; i <= selectedStripIndex; i++)
                                    stripsToSelectIndexes.Add(i);
                            }

                            // The selection is cleared first, so the range replaces the old
                            // selection rather than adding to it.
                            WindowContext.ExecuteCommand(new CompositeCommand(
                                        new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()), new ClearSelectionCommand(),
                                        new AddStripOperation(stripsToSelectIndexes), true, $"Select strips"
                                        ), handleRedraw: false);

                        }
                        else if (!ac.SelStripIndexes.Contains(index))
                            WindowContext.ExecuteCommand(new CompositeCommand(
                                        new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()),
                                        new ClearSelectionCommand(), new AddStripOperation(index), true, $"Select strip " + strip.Name
                                        ), handleRedraw: false);

                        pressedEventSender = sender;
                        pressedEventArg = e;

                        // Marking the event handled stops it from routing further as a press.
                        e.Handled = true;
                    }
                }
            }
        }

        private void strip_OnPointerMoved(object sender, PointerEventArgs e)
        {
            bool isLeftPressed = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;
            // Hovering, or moving after a release or after a drag has started, does nothing.
            if (!isLeftPressed || pressedEventArg == null)
                return;

            Avalonia.Point pos = GUIUtils.GetPosition(e, stripsListBox);
            Avalonia.Point pressedPos = GUIUtils.GetPosition(pressedEventArg, stripsListBox);

            double dist = GUIUtils.Distance(pos, pressedPos);
            // Small jitters under the window's mouse sensitivity do not count as a drag. For
            // example, with a sensitivity of 4, a 3-pixel move is ignored.
            if (dist < WindowContext.MouseSensitivity)
            {
                return;
            }

            ListBoxItem listBoxItem = FindParenByType(pressedEventSender as Control, typeof(ListBoxItem)) as ListBoxItem;

            string jsonString;

            DraggedStrips stripDragItem = new DraggedStrips();

            using (LockManager.Instance.WriteLock())
            {
                LedStrip strip = listBoxItem.DataContext as LedStrip;
                AvaloniaList<LedStrip> allStrips = AppContext.WEStrips.LEDStrips;

                int index = allStrips.IndexOf(strip);

                // StripIndex is the strip under the pointer, and it is the one Drop moves.
                stripDragItem.StripIndex = index;

                // Selected strips are split by kind; a strip that is neither digital nor analog
                // goes into neither list.
                foreach (int iStrip in AppContext.SelStripIndexes)
                {
                    LedStrip selectedLEDStrip = allStrips[iStrip];
                    if (selectedLEDStrip.IsDigital)
                        stripDragItem.DigitalStripIndexes.Add(iStrip);
                    else if (selectedLEDStrip.IsAnalog)
                        stripDragItem.AnalogStripIndexes.Add(iStrip);
                }

                // The payload is serialized inside the lock so the indexes match one state of the
                // strip list.
                jsonString = System.Text.Json.JsonSerializer.Serialize(stripDragItem);
            }

            DataObject dragData = new DataObject();
            {
                dragData.Set(DataFormats.Text, jsonString);

                // The press is cleared before DoDragDrop, so moves during or after the drag cannot
                // start a second one.
                pressedEventSender = null;
                pressedEventArg = null;

                // Copy and Move are offered, but stripsListBox_DragOver narrows the effect to
                // Move.
                DragDrop.DoDragDrop(e, dragData, DragDropEffects.Copy | DragDropEffects.Move);
            }
        }

        private void strip_OnPointerReleased(object sender, PointerReleasedEventArgs e)
        {
            pressedEventSender = null;
            pressedEventArg = null;
        }

        private void stripsListBox_Drop(object sender, DragEventArgs e)
        {
            // Highlights are cleared before any check, so they vanish even when the drop is
            // rejected.
            ClearDragOverStyles();

            if (!e.Data.Contains(DataFormats.Text))
                return;

            string jsonString;

            using (LockManager.Instance.WriteLock())
            {
                jsonString = e.Data.GetText();

                DraggedStrips stripsDragItem = (DraggedStrips)GUIUtils.DeserializeJson(jsonString, typeof(DraggedStrips));

                // index out of list, ie. they don't match - nothing to do
                if (stripsDragItem.StripIndex == -1)
                    return;

                int index;

                AvaloniaList<LedStrip> allStrips = AppContext.WEStrips.LEDStrips;

                LedStrip stripToBeReplaced = allStrips[stripsDragItem.StripIndex];

                // This is the gap the strip is dropped into; -1 means no gap was found.
                index = GetMarginAddress(e);

                // Dropping a strip onto its own index, or outside any gap, changes nothing.
                if (stripsDragItem.StripIndex == index || index == -1)
                    return;

                // When a strip moves down, its removal shifts the gap up by one. Strip 2 dropped
                // at gap 5 ends at 4, and strip 5 dropped at gap 1 ends at 1.
                var nIndex = index < stripsDragItem.StripIndex ? index : index - 1;

                // After the move the selection is cleared and reset to just the moved strip at its
                // new index.
                WindowContext.ExecuteCommand(new CompositeCommand(
                    new StripIndexArg(-1), new SelectSegmentCommand(GridCell.Invalid()), new ClearSelectionCommand(),
                    new MoveStripAction(stripsDragItem.StripIndex, index), new ClearSelectionCommand(), new AddStripOperation(nIndex), true, ""), handleRedraw: true);
            }
        }

        private void stripsListBox_DragOver(object sender, DragEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                // Masking with Move drops Copy from the allowed effects, even when the payload is
                // rejected below.
                e.DragEffects &= DragDropEffects.Move;
                if (!e.Data.Contains(DataFormats.Text))
                    return;

                // The highlights are cleared and redrawn on every DragOver event, so only the
                // current gap is marked.
                ClearDragOverStyles();

                string jsonString = e.Data.GetText();
                DraggedStrips stripsDragItem = (DraggedStrips)GUIUtils.DeserializeJson(jsonString, typeof(DraggedStrips));

                if (stripsDragItem.StripIndex == -1)
                    return;

                Int32 index = GetMarginAddress(e);

                // The item above the gap gets a bottom margin and the item at the gap a top
                // margin. At gap 0 only the first item is marked, because ItemAt(-1) yields no
                // item.
                ListBoxItem bg = ItemAt(index - 1);

                if(bg != null)
                {
                    // Clear removes every style class on the item, not only the margin classes.
                    bg.Classes.Clear();
                    bg.Classes.Add("bottomMargin");
                }

                ListBoxItem tg = ItemAt(index);

                if(tg != null)
                {
                    tg.Classes.Clear();
                    tg.Classes.Add("topMargin");
                }
            }
        }

        private void ClearDragOverStyles()
        {
            // All style classes are removed from every strip item found in the visual tree.
            List<Avalonia.Controls.ListBoxItem> allItems = GetStripListBoxItems();

            foreach (ListBoxItem item in allItems)
                item.Classes.Clear();
        }

        /// <summary>
        /// Items are collected from the live visual tree, not from the strip model, so only
        /// realized ListBoxItems are returned.
        /// </summary>
        private List<Avalonia.Controls.ListBoxItem> GetStripListBoxItems()
        {
            List<Avalonia.Controls.ListBoxItem> allItems = new List<Avalonia.Controls.ListBoxItem>();

            GetStripListBoxItems(ref allItems, stripsListBox);

            return allItems;
        }

        /// <summary>
        /// This is a depth-first walk in visual order. It does not descend into a ListBoxItem once
        /// one is found, so nested items are skipped.
        /// </summary>
        private void GetStripListBoxItems(ref List<Avalonia.Controls.ListBoxItem> refAllItems, Visual control)
        {
            Visual child;

            var en = control.GetVisualChildren();

            foreach (Visual vchild in en)
            {
                child = vchild as Avalonia.Visual;

                if (child is Avalonia.Controls.ListBoxItem)
                    refAllItems.Add(child as Avalonia.Controls.ListBoxItem);
                else if (child != null)
                    GetStripListBoxItems(ref refAllItems, child);
            }
        }
    }
}
