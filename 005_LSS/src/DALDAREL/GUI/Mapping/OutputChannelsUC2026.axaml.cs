/*
 * Lets the user edit a ChannelMapping shown as two panels, the active channels and a trash, by
 * stepping channel values with arrows or the mouse wheel and by dragging items within and between
 * the panels. Every edit clones the current OutputChannels, changes the clone and assigns it back,
 * so the property receives a new object. A GUI item is matched to its channel by its index among
 * the logical children of channelsSubPanel or trashSubPanel, which relies on that order matching
 * Channels and Trash. A drag carries a text payload of the form "colorMappingPos:N" or
 * "trashColorMappingPos:N", which the drop handlers parse. The drag-over handlers add "dragOver"
 * classes for highlighting, and the drop handlers clear them.
 */
namespace LSS.GUI.Mapping;

using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;

using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Threading;
using Avalonia;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using Avalonia.Markup.Xaml.MarkupExtensions;
using Avalonia.Markup.Xaml.Converters;
using CommunityToolkit.Mvvm.ComponentModel;
using DynamicData;
using Newtonsoft.Json;
using static FenbeRa.GUIUtils.GUIUtils;
using static NP.Utilities.StrUtils;
using GUIUtils=FenbeRa.GUIUtils.GUIUtils;

using Avalonia.Data;
using System.Xml.Linq;

public partial class OutputChannelsUC2026: ChildWidget
{    
    public OutputChannelsUC2026()
    {
        InitializeComponent();

        // Direct plus Bubble routing lets a drop or drag-over that lands on a child item still
        // reach the panel-level handler.
        channelsSubPanel.AddHandler(DragDrop.DropEvent, channelsSubPanel_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        channelsSubPanel.AddHandler(DragDrop.DragOverEvent, channelsSubPanel_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        trashSubPanel.AddHandler(DragDrop.DropEvent, trashSubPanel_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        trashSubPanel.AddHandler(DragDrop.DragOverEvent, trashSubPanel_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
    }

    #region OutputChannels_Styled_Property
    /// <summary>
    /// The default is null, yet the handlers read OutputChannels without a null check, so it must
    /// be set before the user interacts with the control.
    /// </summary>
    public static readonly StyledProperty<ChannelMapping> OutputChannelsProperty =
            AvaloniaProperty.Register<OutputChannelsUC2026, ChannelMapping>(
            nameof(OutputChannels), defaultValue: null, defaultBindingMode: BindingMode.OneWay);

    public ChannelMapping OutputChannels
    {
        get => GetValue(OutputChannelsProperty);

        set => SetValue(OutputChannelsProperty, value);
    }
    #endregion   

    #region Event_Handlers

    private void colorSegment_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        // The press is kept so the move handler can measure the drag distance from it. It is
        // cleared once a drag starts.
        pressedEventArg = e;
    }

    /// <summary>
    /// Stays null until the first press, and again after each drag starts, which blocks a new drag
    /// until the next press.
    /// </summary>
    [AllowNull]
    private PointerPressedEventArgs pressedEventArg;

    /// <summary>
    /// Each arrow click changes the value by a step of 1, while the wheel uses 10.
    /// </summary>
    private void arrowUp_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not StyledElement guiItem)
        {
            return;
        }
        
        IncreaseValue(guiItem, 1);
    }

    private void arrowDown_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (sender is not StyledElement guiItem)
        {
            return;
        }
                
        DecreaseValue(guiItem, 1);
    }

    private void item_PointerWheelChanged(object? sender, PointerWheelEventArgs e)
    {
        if (sender is not StyledElement guiItem)
        {
            return;
        }

        // A positive wheel delta raises the value by 10 and a negative one lowers it by 10. A zero
        // delta, for example a purely horizontal scroll, changes nothing.
        double to0 = 0;
        if(to0 < e.Delta.Y)
        {
            IncreaseValue(guiItem, 10);
            return;
        }
        
        if (e.Delta.Y < 0)
        {            
            DecreaseValue(guiItem, 10);
        }
    }

    /// <summary>
    /// Finds the channel's index in the current mapping and edits the item at that same index in
    /// the clone, which relies on Clone keeping list order. The result is clamped to 255: a value
    /// of 250 with step 10 gives 260, which is clamped to 255. A value already at 255 returns
    /// before any assignment, so OutputChannels is not replaced.
    /// </summary>
    private void IncreaseValue(StyledElement sender, int step)
    {
        Channel? colorItem = GetColorItemByGUIItem(sender);
        if (colorItem == null)
        {
            return;
        }

        ChannelMapping s = OutputChannels;
        ChannelMapping newOutputChannels = s.Clone();
        
        EditableColorChannel? filedItem = null;
        int pos = s.Channels.IndexOf(colorItem);
        if (pos != -1)
        {
            filedItem = newOutputChannels.Channels[pos] as EditableColorChannel;
        }

        // The Trash lookup runs after the Channels lookup, so if the item appears in both lists
        // the Trash copy is the one edited.
        pos = s.Trash.IndexOf(colorItem);
        if (pos != -1)
        {
            filedItem = newOutputChannels.Trash[pos] as EditableColorChannel;
        }

        // Channels that are not EditableColorChannel fail the cast, and the mapping is left
        // unchanged.
        if (filedItem == null)
        {
            return;
        }
        
        if (filedItem.Value >= 255)
        {
            return;
        }

        if (filedItem.Value + step >= 255)
        {
            filedItem.Value = 255;
        }
        else
        {
            filedItem.Value += step;
        }

        OutputChannels = newOutputChannels;
    }

    /// <summary>
    /// Mirrors IncreaseValue with a floor of 0. For example, a value of 5 with step 10 gives -5,
    /// which is clamped to 0.
    /// </summary>
    private void DecreaseValue(StyledElement sender, int step)
    {
        Channel? colorItem = GetColorItemByGUIItem(sender);
        if (colorItem == null)
        {
            return;
        }

        ChannelMapping s = OutputChannels;
        ChannelMapping newOutputChannels = s.Clone();
        
        EditableColorChannel? filedItem = null;
        int pos = s.Channels.IndexOf(colorItem);
        if (pos != -1)
        {
            filedItem = newOutputChannels.Channels[pos] as EditableColorChannel;
        }

        pos = s.Trash.IndexOf(colorItem);
        if (pos != -1)
        {
            filedItem = newOutputChannels.Trash[pos] as EditableColorChannel;
        }

        if (filedItem == null)
        {
            return;
        }
        
        if (filedItem.Value - step < 0)
        {
            filedItem.Value = 0;
        }
        else
        {
            filedItem.Value -= step;
        }

        OutputChannels = newOutputChannels;
    }

    /// <summary>
    /// Starts a move drag only while the left button is held, after a press has been recorded, and
    /// once the pointer has travelled at least WindowContext.MouseSensitivity from the press point.
    /// </summary>
    private async void colorSegment_OnPointerMoved(object? sender, 
                            PointerEventArgs e)
   {                    
        PointerPoint currentPoint = e.GetCurrentPoint(this);

        bool isLetPressed = currentPoint.Properties.IsLeftButtonPressed;

        if (!isLetPressed)
        {
            return;
        }

        if (pressedEventArg == null)
        {
            return;
        }
        
        Point currentEventPosition = GUIUtils.GetPosition(e, this);
        Point pressedEventPosition = GUIUtils.GetPosition(pressedEventArg, this);
        
        double distance = Distance(currentEventPosition, pressedEventPosition);
        if (distance < WindowContext.MouseSensitivity)
        {
            return;
        }
        
        DataObject dragData = new();
        if (sender is not StyledElement guiItem)
        {
            return;
        }
                
        Channel? sourceItem = GetColorItemByGUIItem(guiItem);
        if (sourceItem == null)
        {
            return;
        }
        
        ChannelMapping o = OutputChannels;

        int colorMapPos = o.Channels.IndexOf(sourceItem);
        int trashPos = o.Trash.IndexOf(sourceItem);

        // The prefix tells the drop handlers which list the index refers to. An item found in
        // neither list starts no drag.
        if (colorMapPos != -1)
        {
            dragData.Set(DataFormats.Text, $"colorMappingPos:{colorMapPos}");
        }
        else if (trashPos != -1)
        {
            dragData.Set(DataFormats.Text, $"trashColorMappingPos:{trashPos}");
        }
        else
        {
            return;
        }

        // Clearing the stored press before the await means further moves during this same press
        // cannot start a second drag.
        pressedEventArg = null;
        
        await DragDrop.DoDragDrop(e, dragData, DragDropEffects.Move);
    }

    /// <summary>
    /// Accepts both payload kinds. A drop from the channels reorders items, and a drop from the
    /// trash adds a channel, while other text is ignored.
    /// </summary>
    private void channelsSubPanel_Drop(object? sender, 
                                            DragEventArgs e)
    {
        channelsPanel.Classes.Clear();
        
        ChannelMapping outputChannels = OutputChannels;

        if (e.Data.Contains(DataFormats.Text))
        {
            string? data = e.Data.GetText();
            if (string.IsNullOrEmpty(data))
            {
                return;
            }

            string[] halfs = data.Split(":");
            if (halfs.Length == 2)
            {
                if (halfs[0] == "colorMappingPos")
                {
                    if (int.TryParse(halfs[1], out int colorMapPos))
                    {
                        Point dropPosition = e.GetPosition(channelsSubPanel);
                        // Turns the drop X into a slot index, assuming items are 20 px wide after
                        // a 2 px margin. For example, X = 45 gives (45 - 2) / 20 = 2. A slot past
                        // the end is clamped to the last index, Count - 1.
                        int pos = ((int)dropPosition.X - 2) / 20;
                        if (outputChannels.Channels.Count <= pos)
                        {
                            pos = outputChannels.Channels.Count - 1;
                        }

                        ChannelMapping newOutputChannels = outputChannels.Clone();

                        newOutputChannels.MoveWithinChannels(colorMapPos, pos);

                        OutputChannels = newOutputChannels;
                        return;
                    }
                    return;
                }

                if (halfs[0] == "trashColorMappingPos")
                {
                    if (int.TryParse(halfs[1], out int trashPos))
                    {
                        Point dropPosition = e.GetPosition(channelsSubPanel);
                        int pos = ((int)dropPosition.X - 2) / 20;

                        // An item from the trash is only added while Channels holds fewer than
                        // MaxChannels entries. Otherwise the drop does nothing.
                        if (outputChannels.Channels.Count
                                                < outputChannels.MaxChannels)
                        {
                            if (outputChannels.Channels.Count < pos)
                            {
                                pos = outputChannels.Channels.Count;
                            }

                            ChannelMapping newOutputChannels
                                    = outputChannels.Clone();

                            Channel sourceItem
                                            = newOutputChannels.Trash[trashPos];

                            // An editable trash item is cloned, and the clone joins the channels
                            // while the original stays in the trash, so it can be dropped again.
                            // Any other item is taken out of the trash and joined.
                            if (sourceItem is EditableColorChannel)
                            {
                                Channel dialItem = sourceItem.Clone();
                                newOutputChannels.JoinChannels(dialItem);
                            }
                            else
                            {
                                newOutputChannels.LeaveTrash(sourceItem);
                                newOutputChannels.JoinChannels(sourceItem);
                            }

                            OutputChannels = newOutputChannels;
                        }
                    }                    
                }
            }
        }
    }


    /// <summary>
    /// Only payloads from the channels panel are handled here. A drop from the trash back onto the
    /// trash does nothing.
    /// </summary>
    private void trashSubPanel_Drop(object? sender, DragEventArgs e)
    {
        trashPanel.Classes.Clear();

        if (e.Data.Contains(DataFormats.Text))
        {
            string? data = e.Data.GetText();
            if (data == null)
            {
                return;
            }

            ChannelMapping outputChannels = OutputChannels;
            
            string[] halfs = data.Split(":");

            if (halfs.Length == 2)
            {
                if (halfs[0] == "colorMappingPos")
                {
                    if (halfs[0] == "colorMappingPos")
                    {
                        if(int.TryParse(halfs[1], out int pos))
                        {
                            ChannelMapping newOutputChannels
                                                        = outputChannels.Clone();

                            Channel sourceItem
                                            = newOutputChannels.Channels[pos];

                            // The guard stops the last remaining channel from leaving the channels
                            // list.
                            if (1 < newOutputChannels.Channels.Count)
                            {
                                if (sourceItem is EditableColorChannel)
                                {
                                    newOutputChannels.LeaveTrash(sourceItem);                                
                                }
                                else
                                {
                                    newOutputChannels.MoveToTrash(sourceItem);
                                }
                                
                                OutputChannels = newOutputChannels;
                            }                            
                        }                        
                    }
                }
            }

        }
    }


    /// <summary>
    /// Highlights the trash panel and the Grid of the item under the pointer, and clears the
    /// highlight from every other item. The panel itself is only highlighted while the pointer is
    /// over one of its items.
    /// </summary>
    private void trashSubPanel_DragOver(object? sender, DragEventArgs e)
    {                        
        trashPanel.Classes.Clear();

        List<Border> allItems = new List<Border>();
        GetAllItemsControlItems(ref allItems, trashSubPanel);
        
        foreach(var border in allItems)
        {            
            if (border.Child is not Grid channelsItemUC)
            {
                continue;
            }

            if (GUIUtils.MousePointIsInsideRect(e, border))
            {
                trashPanel.Classes.Clear();
                trashPanel.Classes.Add("dragOver");

                channelsItemUC.Classes.Clear();
                channelsItemUC.Classes.Add("dragOver");
            }
            else
            {
                channelsItemUC.Classes.Clear();
            }
        }
    }
    #endregion

    #region other_methods
    /// <summary>
    /// Walks up the parent chain until it reaches a direct child of one of the two sub-panels. That
    /// child's position among the panel's logical children is used as the index into Channels or
    /// Trash. An element outside both panels walks up to null, and the method returns null.
    /// </summary>
    public Channel? GetColorItemByGUIItem(StyledElement? element)
    {
        if (element == null)
        {
            return null;
        }
        
        StyledElement? guiItem = element;
        while (guiItem != null && 
                guiItem.Parent != channelsSubPanel && 
                    guiItem.Parent != trashSubPanel)
        {
            guiItem = guiItem.Parent;
        }

        if (guiItem == null)
        {
            return null;
        }
        
        ChannelMapping outputChannels = OutputChannels;
        
        if (guiItem.Parent == channelsSubPanel)
        {
            int pos = guiItem.Parent.GetLogicalChildren().IndexOf(guiItem);
            return outputChannels.Channels[pos];
        }

        if (guiItem.Parent == trashSubPanel)
        {
            int pos = guiItem.Parent.GetLogicalChildren().IndexOf(guiItem);
            return outputChannels.Trash[pos];
        }
        
        return null;
    }
    #endregion

    #region removing_GUI_items
    /// <summary>
    /// Resets the class list of each item's first logical child Border to exactly "colorRGB", first
    /// in the channels panel and then in the trash panel.
    /// </summary>
    public void ClearGUIItems()
    {
        // Channels panel
        StyledElement channelsPanelStyleElement = channelsSubPanel;
        IEnumerable<ILogical> items = channelsPanelStyleElement.GetLogicalChildren();
        foreach (ILogical item in items)
        {
            // An item whose first logical child is not a Border ends the whole method. Later
            // items, including the entire trash panel, are then left as they are.
            if (item.LogicalChildren[0] is not Border guiItem)
            {
                return;
            }

            guiItem.Classes.Clear();
            guiItem.Classes.Add("colorRGB");
        }

        // Trash panel
        StyledElement trashSubPanelStyleElement = trashSubPanel;
        IEnumerable<ILogical> trashItems = trashSubPanelStyleElement.GetLogicalChildren();
        foreach (ILogical trashItem in trashItems)
        {
            if (trashItem.LogicalChildren[0] is not Border guiItem)
            {
                return;
            }

            guiItem.Classes.Clear();
            guiItem.Classes.Add("colorRGB");
        }
    }



    /// <summary>
    /// Recursively searches the visual tree and collects Borders whose classes, joined with ", ",
    /// are exactly "colorRGB". A Border with any extra class is not matched. The search does not
    /// descend into a matched Border, so nested item Borders are not collected twice.
    /// </summary>
    private void GetAllItemsControlItems(ref List<Border> refAllItems,
                                         Visual control)
    {
        foreach (Visual item in control.GetVisualChildren())
        {
            // The drag-over handlers put "dragOver" on the Border's child Grid, not on the Border
            // itself, so highlighted items still match here.
            if (item is Border border &&
                NP.Utilities.StrUtils.CollectionToStr(border.Classes, ", ") == "colorRGB")
            {
                if (item is not Border guiItem)
                {
                    continue;
                }

                refAllItems.Add(guiItem);
                continue;
            }

            if (item != null)
            {
                this.GetAllItemsControlItems(ref refAllItems, item);
            }            
        }
    }
    #endregion


    /// <summary>
    /// Highlights the channels panel only while the pointer is more than 4 px inside its bounds.
    /// For a panel 200 px wide, that means X must lie between 4 and 196. The trash highlight is
    /// cleared at the same time, so only one panel shows as the target.
    /// </summary>
    private void channelsSubPanel_DragOver(object? sender, DragEventArgs e)
    {
        Point dropPosition = GUIUtils.GetPosition(e, channelsSubPanel);

        int offset = 4;
        if ((offset < dropPosition.X) &&
                (dropPosition.X < channelsSubPanel.Bounds.Width - offset) &&
                    (offset < dropPosition.Y) &&
                         (dropPosition.Y < channelsSubPanel.Bounds.Height - offset))
        {
            trashPanel.Classes.Clear();
            channelsPanel.Classes.Clear();
            channelsPanel.Classes.Add("dragOver");
        }
        else
        {
            channelsPanel.Classes.Clear();
        }        

        List<Border> allItems = new List<Border>();
        GetAllItemsControlItems(ref allItems, channelsSubPanel);
        
        // Each item's Grid is highlighted or cleared separately, so exactly the item under the
        // pointer carries "dragOver".
        foreach(var border in allItems)
        {
            if (border.Child is not Grid channelsItemUC)
            {
                continue;
            }

            if (GUIUtils.MousePointIsInsideRect(e, border))
            {
                channelsItemUC.Classes.Clear();
                channelsItemUC.Classes.Add("dragOver");
            }
            else
            {
                channelsItemUC.Classes.Clear();
            }
        }
    }
}
