/*
 * Shows and edits a ChannelMapping: an ordered list of output channels plus a trash list of
 * channels that can be pulled back in. Assigning an address (a StripRef) picks where the mapping
 * comes from, based on the address Kind, and stores it in OutputChannels. Arrow clicks, the mouse
 * wheel and drag-and-drop between the channel panel and the trash panel edit the mapping. Each
 * edit is made on the object returned by SaveState and handed to WindowContext.ExecuteCommand as a
 * ColorMappingChangeAction; the live mapping is never changed here. Every access to the mapping is
 * wrapped in the shared LockManager write lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using LSS;
using FenbeRa.GUIUtils;
using NP.Utilities;
using Avalonia.Controls;
using DynamicData;
using ReactiveUI;

namespace LSS.GUI.Mapping
{
    public partial class OutputChannelsUC : ChildWidget
    {
        #region OutputChannels

        /// <summary>
        /// The Avalonia setter takes the shared write lock and then forwards to the CLR property,
        /// so bindings and code go through the same path.
        /// </summary>
        public static readonly DirectProperty<OutputChannelsUC, ChannelMapping>
            OutputChannelsProperty =
                AvaloniaProperty.RegisterDirect<OutputChannelsUC, ChannelMapping>(nameof(OutputChannels),
                    o => o.OutputChannels, (o, v) =>
                    {
                        using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                        o.OutputChannels = v;
                    });

        /// <summary>
        /// The mapping being shown. It is null until an address resolves to a mapping, and is set
        /// back to null when the address list becomes empty.
        /// </summary>
        ChannelMapping outputChannels = null;

        public ChannelMapping OutputChannels
        {
            get => outputChannels;
            set
            {
                using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                // Assigning the instance already held returns early, so no change notification is
                // raised.
                if (ReferenceEquals(outputChannels, value))
                    return;
                this.SetAndRaise(OutputChannelsProperty, ref outputChannels, value);
            }
        }

        #endregion

        #region OutputChannelsAddresses

        public static readonly DirectProperty<OutputChannelsUC, IAvaloniaList<StripRef>>
            OutputChannelsAddressesProperty =
                AvaloniaProperty.RegisterDirect<OutputChannelsUC, IAvaloniaList<StripRef>>(nameof(OutputChannelsAddresses),
                    o => o.OutputChannelsAddresses, (o, v) =>
                    {
                        using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                        o.OutputChannelsAddresses = v;
                    });

        /// <summary>
        /// Starts as an empty list, so the OutputChannelsAddress getter returns
        /// StripRef.CreateDefault() until an address is assigned.
        /// </summary>
        private IAvaloniaList<StripRef> outputChannelsAddresses = new AvaloniaList<StripRef>();

        public IAvaloniaList<StripRef> OutputChannelsAddresses
        {
            get => outputChannelsAddresses;
            // Only the first address in the list decides which mapping is loaded. Any further
            // entries are kept and passed on to ColorMappingChangeAction, but they are not read
            // here.
            set
            {
                using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                this.SetAndRaise(OutputChannelsAddressesProperty, ref outputChannelsAddresses, value);
                if (outputChannelsAddresses.Count == 0)
                {
                    OutputChannels = null;
                    return;
                }
                var address = outputChannelsAddresses[0];
                // An LSS-mapping address ignores the address details and uses the ColorMapping of
                // the "LSSSPISettings" singleton.
                if (address.Kind == StripRef.AddressKind.WELSSMapping)
                {
                    var lssSPISettings = ApplicationController.GetInstance().Context.WESingletons.Get("LSSSPISettings") as SettingsObject;
                    OutputChannels = lssSPISettings.ColorMapping;
                }
                else if (address.Kind == StripRef.AddressKind.WEEthernet ||
                         address.Kind == StripRef.AddressKind.WESerial)
                {
                    // Ethernet and serial addresses are looked up in the currently selected
                    // mapping.
                    OutputChannels = AppContext.SelectedMapping.GetOutputChannels(address);
                }
                else if (address.Kind == StripRef.AddressKind.WEArtNet)
                {
                    // An Art-Net address is resolved through the Art-Net connection, using the
                    // address's PathMode to find the strip. Kinds not handled by any branch leave
                    // OutputChannels as it was.
                    var conn = AppContext.WEArtNet;
                    var packet = conn.GetStrip(address.PathMode);
                    OutputChannels = packet.GetOutputChannels();
                }
            }
        }

        #endregion

        #region OutputChannelsAddress

        public static readonly DirectProperty<OutputChannelsUC, StripRef> OutputChannelsAddressProperty =
            AvaloniaProperty.RegisterDirect<OutputChannelsUC, StripRef>(nameof(OutputChannelsAddress),
                o => o.OutputChannelsAddress, (o, v) =>
                {
                    using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                    o.OutputChannelsAddress = v;
                });

        /// <summary>
        /// Single-address view of OutputChannelsAddresses. The getter returns the first entry, or
        /// StripRef.CreateDefault() when the list is empty.
        /// </summary>
        public StripRef OutputChannelsAddress
        {
            get
            {
                if (outputChannelsAddresses.Count == 0)
                    return StripRef.CreateDefault();
                return outputChannelsAddresses[0];
            }
            set
            {
                using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
                // The value is wrapped in a new one-element list, which replaces the whole address
                // list and raises OutputChannelsAddressesProperty. The mapping is then resolved by
                // the same Kind dispatch as the list setter.
                var list = new AvaloniaList<StripRef>();
                list.Add(value);
                this.SetAndRaise(OutputChannelsAddressesProperty, ref outputChannelsAddresses, list);
                if (outputChannelsAddresses.Count == 0)
                {
                    OutputChannels = null;
                    return;
                }
                var address = outputChannelsAddresses[0];
                if (address.Kind == StripRef.AddressKind.WELSSMapping)
                {
                    var lssSPISettings = ApplicationController.GetInstance().Context.WESingletons.Get("LSSSPISettings") as SettingsObject;
                    OutputChannels = lssSPISettings.ColorMapping;
                }
                else if (address.Kind == StripRef.AddressKind.WEEthernet ||
                         address.Kind == StripRef.AddressKind.WESerial)
                {
                    OutputChannels = AppContext.SelectedMapping.GetOutputChannels(address);
                }
                else if (address.Kind == StripRef.AddressKind.WEArtNet)
                {
                    var conn = AppContext.WEArtNet;
                    var packet = conn.GetStrip(address.PathMode);
                    OutputChannels = packet.GetOutputChannels();
                }
            }
        }

        #endregion

        public OutputChannelsUC()
        {
            InitializeComponent();
            // Drop and DragOver are handled for both Direct and Bubble routing. This lets drag
            // events raised on an individual channel item reach the panel handler.
            this.channelsSubPanel.AddHandler(DragDrop.DropEvent, channelsSubPanel_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            this.channelsSubPanel.AddHandler(DragDrop.DragOverEvent, channelsSubPanel_DragOver,
                RoutingStrategies.Direct |
                RoutingStrategies.Bubble);

            this.trashSubPanel.AddHandler(DragDrop.DropEvent, trashSubPanel_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            this.trashSubPanel.AddHandler(DragDrop.DragOverEvent, trashSubPanel_DragOver,
                RoutingStrategies.Direct |
                RoutingStrategies.Bubble);
        }

        /// <summary>
        /// The press that may start a drag. It is set on press and cleared once a drag starts, so
        /// one press starts at most one drag.
        /// </summary>
        private PointerPressedEventArgs pressedEventArg = null;

        private void colorSegment_OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            pressedEventArg = e;
        }

        private void arrowUp_OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            // An arrow click changes the value by 1. The wheel changes it by 10.
            IncreaseValue(sender as StyledElement, 1);
        }

        private void arrowDown_OnPointerPressed(object sender, PointerPressedEventArgs e)
        {
            DecreaseValue(sender as StyledElement, 1);
        }

        private void item_PointerWheelChanged(object sender, PointerWheelEventArgs e)
        {
            if (sender is StyledElement)
            {
                // Scrolling up adds 10 and scrolling down subtracts 10. A zero Y delta does
                // nothing.
                if (0 < e.Delta.Y)
                {
                    IncreaseValue(sender as StyledElement, 10);
                }
                else if (e.Delta.Y < 0)
                {
                    DecreaseValue(sender as StyledElement, 10);
                }
            }
        }

        private void IncreaseValue(StyledElement sender, int step)
        {
            using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
            // Maps the clicked element to its Channel. Returns early if the element is not inside
            // either panel.
            var item = GetColorItemByGUIItem(sender);
            if (item == null)
                return;
            var oc = this.outputChannels.SaveState();
            EditableColorChannel vItem = null;
            // The item's index in the live lists is used to pick the matching entry in the saved
            // state, so this relies on SaveState keeping the same order. If the item appears in
            // both lists, the trash index wins because that lookup runs second.
            var pos = this.outputChannels.Channels.IndexOf(item);
            if (pos != -1)
            {
                vItem = oc.Channels[pos] as EditableColorChannel;
            }
            pos = this.outputChannels.Trash.IndexOf(item);
            if (pos != -1)
            {
                vItem = oc.Trash[pos] as EditableColorChannel;
            }
            if (vItem == null)
                return;
            // The value is clamped to 255. For example, 250 + 10 = 260 becomes 255. A value
            // already at 255 returns without issuing a command.
            if (255 <= vItem.Value)
                return;
            if (255 <= vItem.Value + step)
            {
                vItem.Value = 255;
            }
            else
            {
                vItem.Value += step;
            }
            this.WindowContext.ExecuteCommand(new ColorMappingChangeAction(this.outputChannelsAddresses as AvaloniaList<StripRef>, oc), false);
        }

        private void DecreaseValue(StyledElement sender, int step)
        {
            using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
            var item = GetColorItemByGUIItem(sender);
            if (item == null)
                return;
            var oc = this.outputChannels.SaveState();
            EditableColorChannel vItem = null;
            var pos = this.outputChannels.Channels.IndexOf(item);
            if (pos != -1)
            {
                vItem = oc.Channels[pos] as EditableColorChannel;
            }
            pos = this.outputChannels.Trash.IndexOf(item);
            if (pos != -1)
            {
                vItem = oc.Trash[pos] as EditableColorChannel;
            }
            if (vItem == null)
                return;
            // The value is clamped at 0. For example, 5 - 10 = -5 becomes 0. There is no early
            // return at 0, so a command is still issued in that case.
            if (vItem.Value - step < 0)
            {
                vItem.Value = 0;
            }
            else
            {
                vItem.Value -= step;
            }
            this.WindowContext.ExecuteCommand(new ColorMappingChangeAction(this.outputChannelsAddresses as AvaloniaList<StripRef>, oc), false);
        }

        private void colorSegment_OnPointerMoved(object sender, PointerEventArgs e)
        {
            var isLeftPointerPressed = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;
            // A drag only starts while the left button is held after a recorded press.
            if (!isLeftPointerPressed || pressedEventArg == null) return;
            var point = FenbeRa.GUIUtils.GUIUtils.GetPosition(e, this);
            var prevPoint = FenbeRa.GUIUtils.GUIUtils.GetPosition(pressedEventArg, this);
            // Movement shorter than WindowContext.MouseSensitivity from the press point is treated
            // as a click, not a drag.
            if (FenbeRa.GUIUtils.GUIUtils.Distance(point, prevPoint) < this.WindowContext.MouseSensitivity)
            {
                return;
            }
            var dragData = new DataObject();
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                var item = GetColorItemByGUIItem(sender as StyledElement);
                if (item == null) return;
                var posChannel = this.outputChannels.Channels.IndexOf(item);
                var posTrash = this.outputChannels.Trash.IndexOf(item);
                if (posChannel != -1)
                {
                    // The drag payload is plain text, "colorMappingPos:N" or
                    // "trashColorMappingPos:N". The two drop handlers parse it back. N is the
                    // item's index in Channels or Trash.
                    dragData.Set(DataFormats.Text, $"colorMappingPos:{posChannel}");
                }
                else if (posTrash != -1)
                {
                    dragData.Set(DataFormats.Text, $"trashColorMappingPos:{posTrash}");
                }
                else
                    return;
            }
            this.pressedEventArg = null;
            DragDrop.DoDragDrop(e, dragData, DragDropEffects.Move);
        }

        private void channelsSubPanel_Drop(object sender, DragEventArgs e)
        {
            // Removes the drag-over highlight from the channel panel before the drop is processed.
            this.channelsPanel.Classes.Clear();
            using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
            if (e.Data.Contains(DataFormats.Text))
            {
                string tag = e.Data.GetText();
                string[] tags = tag.Split(":");
                if (tags.Length == 2)
                {
                    if (tags[0] == "colorMappingPos")
                    {
                        if (int.TryParse(tags[1], out var posFrom))
                        {
                            var point = e.GetPosition(channelsSubPanel);
                            // Converts the drop X position into a column index: 2 units of offset,
                            // then 20 units per column. For example, X=47 gives (47-2)/20 = 2.
                            // With 3 channels, X=100 gives 4, which is clamped to the last index,
                            // 2.
                            int posTo = ((int)point.X - 2) / 20;
                            if (this.outputChannels.Channels.Count <= posTo)
                            {
                                posTo = this.outputChannels.Channels.Count - 1;
                            }
                            var cp = this.outputChannels.SaveState();
                            // Dragging within the channel panel swaps the source and target
                            // positions in the saved copy. It does not insert.
                            cp.SwapChannels(posFrom, posTo);
                            this.WindowContext.ExecuteCommand(new ColorMappingChangeAction(this.outputChannelsAddresses as AvaloniaList<StripRef>, cp), true);
                        }
                    }
                    else if (tags[0] == "trashColorMappingPos")
                    {
                        if (int.TryParse(tags[1], out var posFrom))
                        {
                            // An item pulled from the trash is added only while the channel count
                            // is below MaxChannels. Otherwise the drop is ignored.
                            if (this.outputChannels.Channels.Count < this.OutputChannels.MaxChannels)
                            {
                                var cp = this.outputChannels.SaveState();
                                var item = cp.Trash[posFrom];
                                // An EditableColorChannel is copied, so the trash entry stays
                                // available. Any other channel is removed and then appended.
                                if (item is EditableColorChannel vItem)
                                {
                                    var n = vItem.Copy();
                                    cp.AppendChannel(n);
                                }
                                else
                                {
                                    cp.RemoveChannel(item);
                                    cp.AppendChannel(item);
                                }
                                this.WindowContext.ExecuteCommand(new ColorMappingChangeAction(this.outputChannelsAddresses as AvaloniaList<StripRef>, cp), true);
                            }
                        }
                    }
                }
            }
        }

        private void trashSubPanel_Drop(object sender, DragEventArgs e)
        {
            this.trashPanel.Classes.Clear();
            using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
            if (e.Data.Contains(DataFormats.Text))
            {
                string tag = e.Data.GetText();
                string[] tags = tag.Split(":");
                // Only drops carrying a "colorMappingPos" payload are accepted on the trash. A
                // trash-to-trash drag is ignored.
                if (tags.Length == 2 && tags[0] == "colorMappingPos")
                {
                    if (tags[0] == "colorMappingPos" && int.TryParse(tags[1], out var posFrom))
                    {
                        var cp = this.outputChannels.SaveState();
                        var item = cp.Channels[posFrom];
                        // Nothing changes unless the saved mapping holds more than one channel.
                        if (1 < cp.Channels.Count)
                        {
                            // An EditableColorChannel is removed from the mapping. Any other
                            // channel is passed to AppendTrash.
                            if (item is EditableColorChannel)
                            {
                                cp.RemoveChannel(item);
                            }
                            else
                            {
                                cp.AppendTrash(item);
                            }
                            this.WindowContext.ExecuteCommand(new ColorMappingChangeAction(
                                this.outputChannelsAddresses as AvaloniaList<StripRef>, cp), true);
                        }
                    }
                }
            }
        }

        private void trashSubPanel_DragOver(object sender, DragEventArgs e)
        {
            // The trash panel loses its highlight first, and gets it back only if the pointer is
            // over one of the trash items.
            this.trashPanel.Classes.Clear();
            var all = new List<Border>();
            // Collects item borders from the trash panel's visual tree. Each border's Grid child
            // is highlighted when the pointer is inside that border and cleared otherwise.
            GetAllItemsControlItems(ref all, this.trashSubPanel);
            foreach (var border in all)
            {
                var dChild = border.Child as Grid;
                if (FenbeRa.GUIUtils.GUIUtils.MousePointIsInsideRect(e, border))
                {
                    this.trashPanel.Classes.Clear();
                    this.trashPanel.Classes.Add("dragOver");
                    dChild.Classes.Clear();
                    dChild.Classes.Add("dragOver");
                }
                else
                {
                    dChild.Classes.Clear();
                }
            }
        }

        /// <summary>
        /// Walks up the parents until reaching a direct child of the channel panel or the trash
        /// panel. That child's index among the panel's logical children is used as the index into
        /// Channels or Trash. This relies on the panels listing their children in the same order as
        /// those lists. Returns null when neither panel is an ancestor.
        /// </summary>
        public Channel GetColorItemByGUIItem(StyledElement element)
        {
            if (element == null)
                return null;
            StyledElement e = element;
            while (e != null && e.Parent != this.channelsSubPanel && e.Parent != trashSubPanel)
            {
                e = e.Parent;
            }
            if (e == null)
                return null;
            if (e.Parent == this.channelsSubPanel)
            {
                int pos = e.Parent.GetLogicalChildren().IndexOf(e);
                return this.outputChannels.Channels[pos];
            }
            else if (e.Parent == this.trashSubPanel)
            {
                int pos = e.Parent.GetLogicalChildren().IndexOf(e);
                return this.outputChannels.Trash[pos];
            }
            return null;
        }

        /// <summary>
        /// Clear all Items GUI.
        /// </summary>
        public void ClearGUIItems()
        {
            // Resets the first logical child of each item, a Border, to the single class
            // "colorRGB". That exact class string is what GetAllItemsControlItems looks for.
            var c = this.channelsSubPanel;
            var e = c.GetLogicalChildren();
            foreach (var el in e)
            {
                var border = el.LogicalChildren[0] as Border;
                border.Classes.Clear();
                border.Classes.Add("colorRGB");
            }
            var t = this.trashSubPanel;
            e = t.GetLogicalChildren();
            foreach (var el in e)
            {
                var border = el.LogicalChildren[0] as Border;
                border.Classes.Clear();
                border.Classes.Add("colorRGB");
            }
        }

        /// <summary>
        /// Recursive depth-first search of the visual tree. A Border is collected only when its
        /// joined class list is exactly "colorRGB", so a border with any extra class is skipped.
        /// The search does not go below a matched border.
        /// </summary>
        void GetAllItemsControlItems(ref List<Border> refAllItems, Visual control)
        {
            var allIC = control.GetVisualChildren();
            foreach (var ic in allIC)
            {
                Visual visual = ic;
                if (visual is Border border
                    && StrUtils.CollectionToStr(border.Classes, ", ") == "colorRGB")
                {
                    refAllItems.Add(border);
                    continue;
                }

                if (visual != null)
                {
                    GetAllItemsControlItems(ref refAllItems, visual);
                }
            }
        }

        private void channelsSubPanel_DragOver(object sender, DragEventArgs e)
        {
            using var _readLock = FenbeRa.SystemUtils.LockManager.Instance.WriteLock();
            var mousePos = FenbeRa.GUIUtils.GUIUtils.GetPosition(e, this.channelsSubPanel);
            // The channel panel is highlighted only when the pointer is more than 4 units inside
            // every edge. For example, with a width of 200, X must lie strictly between 4 and 196.
            // Highlighting it also clears the trash panel's highlight.
            int delta = 4;
            if (delta < mousePos.X && mousePos.X < this.channelsSubPanel.Bounds.Width - delta
                                && delta < mousePos.Y && mousePos.Y < this.channelsSubPanel.Bounds.Height - delta
            )
            {
                this.trashPanel.Classes.Clear();
                this.channelsPanel.Classes.Clear();
                this.channelsPanel.Classes.Add("dragOver");
            }
            else
            {
                this.channelsPanel.Classes.Clear();
            }

            var all = new List<Border>();
            // The same per-item highlighting as in the trash handler, applied to the channel
            // items.
            GetAllItemsControlItems(ref all, this.channelsSubPanel);
            foreach (var border in all)
            {
                var dChild = border.Child as Grid;
                if (FenbeRa.GUIUtils.GUIUtils.MousePointIsInsideRect(e, border))
                {
                    dChild.Classes.Clear();
                    dChild.Classes.Add("dragOver");
                }
                else
                {
                    dChild.Classes.Clear();
                }
            }
        }
    }
}
