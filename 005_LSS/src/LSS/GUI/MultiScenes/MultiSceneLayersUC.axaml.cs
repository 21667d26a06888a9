/*
 * Shows the layers of the multi-scene being edited in a list box and lets the user select, add and
 * reorder them. Selection, renaming, additions and moves are sent as commands through the window
 * or application controller, and each handler holds the shared write lock while it reads or
 * changes the model. Reordering uses a hand-built drag and drop. Pressing an item records the
 * press, and moving past the mouse sensitivity starts a drag that carries
 * "multiSceneLayer:<index>". Drag-over then finds the gap under the pointer and styles the items
 * on either side of it, and drop issues the move. Drag text that parses as a JSON SceneAddress
 * instead adds a duplicate of the matching WEBank entry as a new layer.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media.Immutable;
using Avalonia.VisualTree;
using LSS.Data.Scenes.MultiScenes;
using Avalonia.Data;
using System;
using System.Collections.Generic;
using System.Text.Json;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data;
using System.Runtime.InteropServices;
using Avalonia.Controls.Primitives;
using System.ComponentModel;
using FenbeRa.SystemUtils;
using FenbeRa.GUIUtils;

namespace LSS.GUI.MultiScenes
{
    public partial class MultiSceneLayersUC : DockWidget
    {
        public MultiSceneLayersUC()
        {
            InitializeComponent();

            UpdateControls();

            // Drop and drag-over are handled for both direct and bubbled events, so drops over
            // child visuals of the list box also reach these handlers.
            layersListbox.AddHandler(DragDrop.DropEvent, layersListbox_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            layersListbox.AddHandler(DragDrop.DragOverEvent, layersListbox_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);
            // Drag-leave is only wired up outside macOS; there, drag-over styles are cleared only
            // by the next drag-over or drop.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) == false)
                layersListbox.AddHandler(DragDrop.DragLeaveEvent, layersListbox_DragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }

        public MultiScene MultiScene { get { return MultiSceneWindowModel.MultiScene; } }

        public MultiSceneWindow? MultiSceneWindow { get { return ParentWindow as MultiSceneWindow; } }

        public MultiSceneWindowModel? MultiSceneWindowModel { get { return MultiSceneWindow.MultiSceneWindowModel; } }

        /// <summary>
        /// Pushes the model's selected layer into the list box so the highlight follows selections
        /// made elsewhere.
        /// </summary>
        public override void UpdateControls()
        {
            layersListbox.SelectedItem = MultiSceneWindowModel.SelectedLayer;
        }

        private void nameTextBox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
        {
            // Every property change on the text box arrives here, so anything other than Text is
            // ignored.
            if (e.Property.Name != nameof(TextBox.Text))
                return;

            using var _ = LockManager.Instance.WriteLock();

            // Skips the command when the text already equals the scene name, so setting the box to
            // the current name does not rename.
            if (AppContext.SceneForEdit.Name == nameTextbox.Text)
                return;

            WindowContext.ExecuteCommand(new RenameSceneCommand(nameTextbox.Text), explicitRemember: false);
        }

        private void layersListbox_OnPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            using var _ = LockManager.Instance.WriteLock();
            // A press on the list box background clears the selection, but only when a layer is
            // selected, so no empty command is issued.
            if (MultiSceneWindowModel.SelectedLayer != null)
                WindowContext.ExecuteCommand(new SelectLayerAction(-1), explicitRemember: false);
        }

        private void layersListboxItem_OnPointerMoved(object? sender, PointerEventArgs e)
        {
            // The drag starts only if an item press was recorded by
            // layersListboxItem_OnPointerPressed and the left button is still held.
            var isLeftButtonPressed = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;
            if (!isLeftButtonPressed)
                return;

            if (pressedEventArg == null)
                return;

            var pos = GUIUtils.GetPosition(e, layersListbox);
            var pressedPos = GUIUtils.GetPosition(pressedEventArg, layersListbox);

            // Moves smaller than WindowContext.MouseSensitivity, measured from the press point in
            // list box coordinates, count as a click and not a drag.
            if (GUIUtils.Distance(pos, pressedPos) < WindowContext.MouseSensitivity)
                return;

            var parentListBoxItem = FindParenByType((StyledElement)pressedEventSender, typeof(ListBoxItem)) as ListBoxItem;
            var dragData = new DataObject();

            // The payload carries the layer's index in the model, not the object, so drag-over and
            // drop look the layer up again by that index.
            using (var _ = LockManager.Instance.WriteLock())
            {
                var layerFound = parentListBoxItem.DataContext as SceneLayer;
                var layerIndex = MultiSceneWindowModel.MultiScene.LayerIndexOf(layerFound);
                dragData.Set(DataFormats.Text, $"multiSceneLayer:{layerIndex}");
            }

            // Clearing the stored press means each press starts at most one drag; further moves do
            // nothing until the next press.
            pressedEventSender = null;
            pressedEventArg = null;

            DragDrop.DoDragDrop(e, dragData, DragDropEffects.Move);
        }

        private void layersListbox_DragOver(object? sender, DragEventArgs e)
        {
            // Every drag-over first removes old margin styles and then re-applies only those for
            // the current pointer position.
            e.Handled = true;
            using var _ = LockManager.Instance.WriteLock();
            var multiScene = MultiSceneWindowModel.MultiScene;

            ClearDragOverStyles();

            if (!e.Data.Contains(DataFormats.Text))
                return;

            var text = e.Data.GetText();

            // Text that does not deserialize as a SceneAddress, such as "multiSceneLayer:2",
            // throws, and the catch maps it to None so the layer-move path is tried next.
            var dragType = SceneAddress.None;
            try
            {
                dragType = (SceneAddress)JsonSerializer.Deserialize(text, typeof(SceneAddress));
            }
            catch
            {
                dragType = SceneAddress.None;
            }

            // A bank drop always appends a layer, so the whole list gets the DropHere class and
            // the last layer's container gets a margin class to mark where the new layer will
            // land.
            if (dragType != SceneAddress.None)
            {
                layersListbox.Classes.Clear();
                layersListbox.Classes.Add("DropHere");

                var layers = MultiSceneWindowModel.MultiScene.Layers;

                if (AppContext.PrioritizeTopLayers == false)
                {
                    var itemAt = ItemAt(layers.Count - 1);
                    if (itemAt != null)
                    {
                        itemAt.Classes.Clear();
                        itemAt.Classes.Add("bottomMargin");
                    }
                }
                else
                {
                    var itemAt = ItemAt(layers.Count - 1);
                    if (itemAt != null)
                    {
                        itemAt.Classes.Clear();
                        itemAt.Classes.Add("topMargin");
                    }
                }

                return;
            }

            // Only text of exactly the form "multiSceneLayer:<int>" is treated as a layer move;
            // anything else leaves the list unstyled.
            var arr = text.Split(":");
            if (arr.Length != 2)
                return;

            if (arr[0] != "multiSceneLayer")
                return;

            int fromLayerIndex = -1;
            if (!int.TryParse(arr[1], out fromLayerIndex))
                return;

            var fromLayer = multiScene.Layers[fromLayerIndex];

            // addr is the gap index: 0 is before the first layer and Layers.Count is after the
            // last; -1 means the pointer is not near any gap.
            var addr = GetMarginAddress(e);
            if (addr == -1)
                return;

            // The gap is shown by margin classes on the layers on either side of it. With addr 2
            // in normal order, layer 1 gets bottomMargin and layer 2 gets topMargin. ItemAt
            // returns null outside the layer range, so at addr 0 only layer 0 is styled.
            if (AppContext.PrioritizeTopLayers == false)
            {
                var itemAt = ItemAt(addr - 1);
                if (itemAt != null)
                {
                    itemAt.Classes.Clear();
                    itemAt.Classes.Add("bottomMargin");
                }

                var itemAt1 = ItemAt(addr);
                if (itemAt1 != null)
                {
                    itemAt1.Classes.Clear();
                    itemAt1.Classes.Add("topMargin");
                }
            }
            else
            {
                // With top layers prioritized, the two classes swap sides, so the gap is drawn
                // between the same two layers in the reversed display.
                var itemAt = ItemAt(addr);
                if (itemAt != null)
                {
                    itemAt.Classes.Clear();
                    itemAt.Classes.Add("bottomMargin");
                }

                var itemAt1 = ItemAt(addr - 1);
                if (itemAt1 != null)
                {
                    itemAt1.Classes.Clear();
                    itemAt1.Classes.Add("topMargin");
                }
            }
        }

        private void layersListbox_Drop(object? sender, DragEventArgs e)
        {
            e.Handled = true;
            using var _ = LockManager.Instance.WriteLock();

            ClearDragOverStyles();
            if (!e.Data.Contains(DataFormats.Text))
                return;

            var text = e.Data.GetText();

            var multiScene = MultiSceneWindowModel.MultiScene;

            var dragType = SceneAddress.None;
            try
            {
                dragType = (SceneAddress)JsonSerializer.Deserialize(text, typeof(SceneAddress));
            }
            catch
            {
                dragType = SceneAddress.None;
            }

            if (dragType != SceneAddress.None)
            {
                // Adds a duplicate of the bank entry, so the new layer is independent of the bank,
                // and selects it in the same composite command.
                var bank = ApplicationController.GetInstance().Context.WEBanks.GetWEBank(dragType);

                // Layers.Count is read before the command runs, so it is the index one past the
                // current last layer.
                ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                    new AddSceneLayerCommand(new SceneLayer(bank.Duplicate())),
                    new SelectLayerAction(MultiSceneWindowModel.MultiScene.Layers.Count),
                    true, "Add layer"), ActionKind.None, true, false);

                return;
            }

            var arr = text.Split(":");
            if (arr.Length != 2)
                return;

            if (arr[0] != "multiSceneLayer")
                return;

            int fromLayerIndex = -1;
            if (!int.TryParse(arr[1], out fromLayerIndex))
                return;

            var fromLayer = multiScene.Layers[fromLayerIndex];

            var addr = GetMarginAddress(e);
            // Dropping onto the gap at the dragged layer's own index, or away from any gap, does
            // nothing.
            if (fromLayerIndex == addr || addr == -1)
                return;

            // addr2 is the index the selection is set to after the move. Moving layer 1 to gap 4
            // gives 4 - 1 = 3, because removing layer 1 shifts the later layers up by one. Moving
            // layer 3 to gap 1 keeps 1.
            var addr2 = addr < fromLayerIndex ? addr : addr - 1;

            // The selection is cleared before the move and set afterwards, and all three steps
            // form one remembered command named after the moved scene.
            WindowContext.ExecuteCommand(new CompositeCommand(
                new SelectLayerAction(-1),
                new MoveMultiSceneLayerAction(fromLayerIndex, addr),
                new SelectLayerAction(addr2),
                true, "Move \"" + fromLayer.Scene.Name + "\""), explicitRemember: true);
        }

        private void layersListbox_DragLeave(object? sender, DragEventArgs e)
        {
            e.Handled = true;
            using var _ = LockManager.Instance.WriteLock();
            var multiScene = MultiSceneWindowModel.MultiScene;

            ClearDragOverStyles();

            if (!e.Data.Contains(DataFormats.Text))
                return;

            var text = e.Data.GetText();

            var dragType = SceneAddress.None;
            try
            {
                dragType = (SceneAddress)JsonSerializer.Deserialize(text, typeof(SceneAddress));
            }
            catch
            {
                dragType = SceneAddress.None;
            }

            if (dragType != SceneAddress.None)
                ClearDragOverStyles();
        }

        /// <summary>
        /// Finds which gap between layers the pointer is within three times the mouse sensitivity
        /// of, working on Y relative to each item container. In normal order, an item's top edge is
        /// gap index(layer) and the last container's bottom edge is index + 1. With top layers
        /// prioritized, the bottom edge is gap index and the last container's top edge is index +
        /// 1. For example, with MouseSensitivity 4 the range is ±12, so Y = 5 on layer 2's
        /// container returns 2.
        /// </summary>
        private int GetMarginAddress(DragEventArgs e)
        {
            var stripListBoxItems = GetStripListBoxItems();
            var multiScene = MultiSceneWindowModel.MultiScene;
            var layers = multiScene.Layers;

            var maxDist = WindowContext.MouseSensitivity * 3;

            for (int i = 0; i < stripListBoxItems.Count; i++)
            {
                var item = stripListBoxItems[i];
                var layerFound = item.DataContext as SceneLayer;
                var point = GUIUtils.GetPosition(e, item);

                if (AppContext.PrioritizeTopLayers == false)
                {
                    if (-maxDist <= point.Y && point.Y <= maxDist)
                    {
                        var index = multiScene.LayerIndexOf(layerFound);
                        return index;
                    }

                    // The extra edge is checked only on the last container found in the visual
                    // tree, which adds the gap after it.
                    if (i == stripListBoxItems.Count - 1)
                    {
                        if (-maxDist + item.Bounds.Height <= point.Y && point.Y <= maxDist + item.Bounds.Height)
                        {
                            var index = multiScene.LayerIndexOf(layerFound);
                            return index + 1;
                        }
                    }
                }
                else
                {
                    if (-maxDist <= point.Y - item.Bounds.Height && point.Y - item.Bounds.Height <= maxDist)
                    {
                        var index = multiScene.LayerIndexOf(layerFound);
                        return index;
                    }

                    if (i == stripListBoxItems.Count - 1)
                    {
                        if (-maxDist <= point.Y && point.Y <= maxDist)
                        {
                            var index = multiScene.LayerIndexOf(layerFound);
                            return index + 1;
                        }
                    }
                }
            }

            return -1;
        }

        private void layersListbox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
        {
            using var _ = LockManager.Instance.WriteLock();

            // Selection events can arrive before the control has a window context; those are
            // ignored.
            if (WindowContext == null)
                return;

            // One newly selected layer selects its model index. Any other selection change,
            // including clearing, sends -1 to deselect.
            if (e.AddedItems.Count == 1)
            {
                var found = e.AddedItems[0] as SceneLayer;
                var index = MultiScene.LayerIndexOf(found);
                WindowContext.ExecuteCommand(new SelectLayerAction(index), explicitRemember: false);
            }
            else
                WindowContext.ExecuteCommand(new SelectLayerAction(-1), explicitRemember: false);
        }

        private void layersListboxItem_OnPointerPressed(object? sender, PointerPressedEventArgs args)
        {
            // Only records the press; the drag decision is made later in
            // layersListboxItem_OnPointerMoved.
            pressedEventSender = sender;
            pressedEventArg = args;
        }

        /// <summary>
        /// Set on an item press and cleared once a drag begins. The sender is used to find the
        /// pressed ListBoxItem, and the args give the start point for the distance check.
        /// </summary>
        Object pressedEventSender;
        PointerPressedEventArgs pressedEventArg;

        private void addLayerButton_OnClick(object? sender, RoutedEventArgs args)
        {
            using var _ = LockManager.Instance.WriteLock();

            // The dialog is owned by the application's last opened window, then centered on it
            // after ShowDialog is called.
            var parentLSSWindow = ApplicationController.GetInstance().Context.LastOpenedWindow;
            var alwd = new AddMultiSceneLayeDialog();
            alwd.ClickOk += AddLayerDialog_ClickOk;

            alwd.ShowDialog(parentLSSWindow);
            CenterDialogInParent(alwd);
        }

        private void AddLayerDialog_ClickOk(string type)
        {
            using var _ = LockManager.Instance.WriteLock();

            SceneItem layer = null;
            // The dialog reports the chosen kind as a string: "StripScene" makes a LED strip scene
            // and "VideoScene" a video scene, both named "Scene A".
            if (type == "StripScene")
            {
                layer = new LedStripScene()
                {
                    Name = "Scene A",
                };
            }
            else if (type == "VideoScene")
            {
                layer = new LSS.Data.Scenes.VideoScenes.VideoScene() { Name = "Scene A" };
            }

            // The new scene is duplicated into a SceneLayer and selected at the index one past the
            // current last layer, all as one "Add layer" command.
            ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(
                new AddSceneLayerCommand(new SceneLayer(layer.Duplicate())),
                new SelectLayerAction(MultiSceneWindowModel.MultiScene.Layers.Count),
                true, "Add layer"), ActionKind.None, true, false);
        }

        public void ClearDragOverStyles()
        {
            // Clears every class on each item container and on the list box. This includes
            // DropHere and the margin classes, and any other classes they carry.
            var all = GetStripListBoxItems();
            foreach (var item in all)
                item.Classes.Clear();

            layersListbox.Classes.Clear();
        }

        /// <summary>
        /// Maps a model layer index to its list box container by matching DataContext against the
        /// layer object. Returns null for an out-of-range index or when no container holds that
        /// layer.
        /// </summary>
        private ListBoxItem? ItemAt(int index)
        {
            var layers = MultiSceneWindowModel.MultiScene.Layers;

            var all = GetStripListBoxItems();

            if (index < 0 || layers.Count <= index)
                return null;

            var layer = layers[index];

            foreach (var item in all)
            {
                var layerFound = item.DataContext as SceneLayer;
                if (layer == layerFound)
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Collects the ListBoxItem containers under the list box in visual tree order.
        /// </summary>
        List<ListBoxItem> GetStripListBoxItems()
        {
            var ret = new List<ListBoxItem>();
            GetStripListBoxItems(ref ret, layersListbox);

            return ret;
        }

        void GetStripListBoxItems(ref List<ListBoxItem> refAllItems, Avalonia.Visual control)
        {
            var visual = control as Avalonia.Visual;

            // Recursion stops at a ListBoxItem, so only the outermost items are collected and no
            // visuals inside an item are searched.
            foreach (var child in visual.GetVisualChildren())
            {
                var childVisual = child as Avalonia.Visual;
                if (childVisual is ListBoxItem)
                    refAllItems.Add(childVisual as ListBoxItem);
                else if (childVisual != null)
                    GetStripListBoxItems(ref refAllItems, childVisual);
            }
        }
    }
}
