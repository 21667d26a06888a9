/*
 * Shows the layers of the video scene being edited, and lets the user rename the scene, select or
 * unselect a layer, reorder layers by drag and drop, and add a layer through a dialog. A drag
 * begins with a stored item press and starts once the pointer moves far enough. Its payload is the
 * text "videoElement:index". DragOver maps the pointer to a gap index through GetMarginAddress and
 * highlights the two items around that gap, and Drop reads the same payload to issue a move
 * command. Scene edits run through WindowContext.ExecuteCommand while LockManager's write lock is
 * held.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace LSS.GUI.VideoScenes;

public partial class VideoSceneLayersUC : DockWidget
{
    #region Drag start

    // properties used to reconstruct the EventArgs 
    // since it can be used for starting a drag drop
    private object? pressedEventSender;
    /// <summary>
    /// Null when no press is pending: set by the item press handler and reset just before
    /// DoDragDrop, so one press starts at most one drag.
    /// </summary>
    private PointerPressedEventArgs? pressedEventArg;
    #endregion

    /// <summary>
    /// The drag handlers are added for Direct and Bubble routing, so drag events raised on child
    /// items also reach the listbox.
    /// </summary>
    public VideoSceneLayersUC() : base()
    {
        InitializeComponent();

        // Called after InitializeComponent because it writes into the named controls.
        UpdateControls();
        videoElementsListbox.AddHandler(DragDrop.DropEvent, 
            videoElementsListbox_Drop, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        
        videoElementsListbox.AddHandler(DragDrop.DragOverEvent, 
            videoElementsListbox_DragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble);

        // doesn't work on mac
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            videoElementsListbox.AddHandler(DragDrop.DragLeaveEvent, 
                videoElementsListbox_DragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble);
        }
    }

    public override bool IsHelpVisible => true;

    public override void OnHelp()
    {
        string helpId = $"docs/videoscene/layers/index.html";

        LSSWindow? window = ParentWindow;
        
        // The help path is relative, and the parent window is passed with a null-forgiving
        // operator, so this assumes the widget is already hosted.
        GUIUtils.OpenUrl(helpId, window!);
    }
    #region Update
    /// <summary>
    /// Copies the scene name and the selected layer into the controls, then refreshes only the
    /// selected row's item control, found by searching the listbox's visual tree.
    /// </summary>
    public override void UpdateControls()
    {
        if (ParentWindow.IsClosing)
        {
            return;
        }
        nameTextbox.Text = AppContext.VideoSceneForEdit.Name!;
        
        videoElementsListbox.SelectedItem = AppContext.SelVideoElement;
        if (AppContext.SelVideoElement != null)
        {
            VideoElementListItemUC? itemUC = GetListBoxVideoItemUC(videoElementsListbox, AppContext.SelVideoElement);
            if (itemUC != null)
            {
                itemUC.UpdateControls();
            }
        }
    }
    #endregion

    #region event handlers
    
    #region Name textbox
    private void nameTextBox_PropertyChanged(object? sender, AvaloniaPropertyChangedEventArgs e)
    {
        // Every property change arrives here, so anything but Text is ignored.
        if (e.Property.Name != "Text")
        {
            return;
        }
        using (LockManager.Instance.WriteLock())
        {
            // When UpdateControls writes back the name already stored, this check stops a second
            // rename command from being issued.
            if (AppContext.SceneForEdit.Name == nameTextbox.Text)
            {
                return;
            }
            WindowContext.ExecuteCommand(new SetVideoSceneNameAction(nameTextbox.Text), false);
        }
    }
    #endregion

    #region Video Elements Listbox

    private void videoElementsListboxItem_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        pressedEventSender = sender;
        pressedEventArg = e;
    }
    
    /// <summary>
    /// A drag needs the left button held, a stored press, and a move of at least MouseSensitivity
    /// from the press point, with both points measured in listbox coordinates. Example: with
    /// sensitivity 4, a press at (10,10) and a move to (12,12) give a distance of about 2.83, so no
    /// drag starts.
    /// </summary>
    private void videoElementsListboxItem_OnPointerMoved(object? sender, PointerEventArgs e)
    {
        bool p1button = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;
        if (!p1button || pressedEventArg == null)
        {
            return;
        }
        Point dragPosition = GUIUtils.GetPosition(e, videoElementsListbox);
        Point pressedPosition = GUIUtils.GetPosition(pressedEventArg, videoElementsListbox);

        // if not exceeded drag minimum - return
        if (GUIUtils.Distance(dragPosition, pressedPosition) < this.WindowContext.MouseSensitivity)
        {
            return;
        }
        // Walks up from the pressed control to its ListBoxItem, whose DataContext is the dragged
        // SceneElement.
        ListBoxItem? lbItem = (ListBoxItem?) FindParenByType((Control) pressedEventSender!, typeof (ListBoxItem));

        DataObject dragData = new DataObject();

        
        int selItemAddress;

        using (LockManager.Instance.WriteLock())
        {
            VideoScene videoScene = AppContext.VideoSceneForEdit;
            SceneElement videoElement = (lbItem?.DataContext as SceneElement)!;
            // The payload holds the element's index in Elements, not the object, so Drop and
            // DragOver look the element up again by that index.
            selItemAddress = videoScene.Elements.IndexOf(videoElement);
            dragData.Set(DataFormats.Text, $"videoElement:{selItemAddress}");
        }

        pressedEventSender = null;
        pressedEventArg = null;

        _ = DragDrop.DoDragDrop(e, dragData, DragDropEffects.Move);
    }
    /// <summary>
    /// Clears the highlights before any check, so a rejected drop still removes them.
    /// </summary>
    private void videoElementsListbox_Drop(object? sender, DragEventArgs e)
    {
        e.Handled = true;

        using (LockManager.Instance.WriteLock())
        {

            ClearDragOverStyles();

            if (!e.Data.Contains(DataFormats.Text))
            {
                return;
            }

            string data = e.Data.GetText()!;

            string[] strs = data.Split(":");
            if (strs.Length != 2)
            {
                return;
            }

            if (strs[0] != "videoElement")
                return;

            int videoElementAddress = -1;
            if (!int.TryParse(strs[1], out videoElementAddress))
                return;

            VideoScene videoScene = AppContext.VideoSceneForEdit;
            SceneElement videoElement = videoScene.Elements[videoElementAddress];

            int marginAddress = GetMarginAddress(e);

            // The margin address is a gap index, where gap k sits just before element k. Dropping
            // into the element's own gap changes nothing, and -1 means the pointer was not near
            // any gap.
            if (videoElementAddress == marginAddress || marginAddress == -1)
            {
                return;
            }

            // Removing the element first moves later gaps down by one. Example: with elements 0 to
            // 4, dragging 1 into gap 4 leaves it at index 3, while dragging 3 into gap 1 leaves it
            // at index 1. Gap videoElementAddress+1 gives its current index.
            int afterMoveAddress = marginAddress < videoElementAddress
                ? marginAddress
                : marginAddress - 1;

            // The composite carries operand -1 before the move and the element's new index after
            // it, and is labelled with the layer's display name.
            this.WindowContext.ExecuteCommand(
                new CompositeCommand(
                    new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.Unassigned),
                    new AddressEdit(-1L),
                    new ElementIndexOperand(-1),
                    new MoveVideoElementCommand(videoElementAddress, marginAddress),
                    new ElementIndexOperand(afterMoveAddress),
                    true, $"Move \"{videoElement.IG!.DisplayName}\""),
                true
            );
        }
    }

    /// <summary>
    /// Parses the payload the same way as Drop, then marks the two items that border the target
    /// gap.
    /// </summary>
    private void videoElementsListbox_DragOver(object? sender, DragEventArgs e)
    {
        e.Handled = true;

        using (LockManager.Instance.WriteLock())
        {

            ClearDragOverStyles();

            if (!e.Data.Contains(DataFormats.Text))
            {
                return;
            }

            string data = e.Data.GetText()!;

            string[] strs = data.Split(":");
            if (strs.Length != 2)
            {
                return;
            }

            if (strs[0] != "videoElement")
                return;

            int videoElementAddress = -1;

            if (!int.TryParse(strs[1], out videoElementAddress))
                return;

            VideoScene videoScene = AppContext.VideoSceneForEdit;
            SceneElement videoElement = videoScene.Elements[videoElementAddress];

            int marginAddress = GetMarginAddress(e);

            if (marginAddress == -1)
            {
                return;
            }

            // GetMarginAddress puts gap k under item k in this mode, so item k gets bottomMargin
            // and item k-1 gets topMargin. In the other mode the roles swap.
            if (AppContext.PrioritizeTopLayers)
            {
                ListBoxItem? firstItem = ItemAt(marginAddress);
                if (firstItem != null)
                {
                    if (!firstItem.Classes.Contains("bottomMargin"))
                    {
                        // Clearing first leaves each item with a single margin class.
                        firstItem.Classes.Clear();
                        firstItem.Classes.Add("bottomMargin");
                    }
                }

                ListBoxItem? secondItem = ItemAt(marginAddress - 1);
                if (secondItem != null)
                {
                    if (!secondItem.Classes.Contains("topMargin"))
                    {
                        secondItem.Classes.Clear();
                        secondItem.Classes.Add("topMargin");
                    }
                }
            }
            else
            {
                ListBoxItem? firstItem = ItemAt(marginAddress - 1);
                if (firstItem != null)
                {
                    if (!firstItem.Classes.Contains("bottomMargin"))
                    {
                        firstItem.Classes.Clear();
                        firstItem.Classes.Add("bottomMargin");
                    }
                }

                ListBoxItem? secondItem = ItemAt(marginAddress);
                if (secondItem != null)
                {
                    if (!secondItem.Classes.Contains("topMargin"))
                    {
                        secondItem.Classes.Clear();
                        secondItem.Classes.Add("topMargin");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only marks the event handled, and the highlights stay until the next DragOver or Drop clears
    /// them.
    /// </summary>
    private void videoElementsListbox_DragLeave(object? sender, DragEventArgs e)
    {
        e.Handled = true;
    }

    /// <summary>
    /// Compares the pointer with each item's edges, using a tolerance of three times
    /// MouseSensitivity. Item coordinates put Y=0 at the item's top and Y=Height at its bottom. The
    /// first match in list order wins, the result is the element's index in Elements rather than
    /// its list position, and -1 means no edge was near.
    /// </summary>
    private int GetMarginAddress(DragEventArgs e)
    {
        List<ListBoxItem> items = videoElementsListbox.GetListBoxItems();
        VideoScene videoScene = AppContext.VideoSceneForEdit;

        int mouseSensitivity = this.WindowContext.MouseSensitivity * 3;

        for (int i = 0; i < items.Count; i++)
        {
            ListBoxItem item = items[i];
            SceneElement videoElement = (item.DataContext as SceneElement)!;

            Point itemPosition = GUIUtils.GetPosition(e, item);

            if (AppContext.PrioritizeTopLayers)
            {
                // Near the bottom edge of an item gives that item's index. Example: with
                // sensitivity 2 the tolerance is 6, and for a 30-high item with index 5, Y=27
                // gives 27-30=-3, which lies within ±6, so the result is 5.
                if ((-mouseSensitivity <= itemPosition.Y - item.Bounds.Height) &&
                     (itemPosition.Y - item.Bounds.Height <= mouseSensitivity))
                {
                    int curVideoElementAddress = videoScene.Elements.IndexOf(videoElement);
                    return curVideoElementAddress;
                }

                // Only the first listed item adds a gap above itself, at its index plus one.
                if (((i == 0) &&
                     (-mouseSensitivity <= itemPosition.Y) && (itemPosition.Y <= mouseSensitivity)))
                {
                    int curVideoElementAddress = videoScene.Elements.IndexOf(videoElement);
                    return curVideoElementAddress + 1;
                }
            }
            else
            {
                // In this mode the top edge of an item gives its index, and only the last listed
                // item adds a gap below itself, at its index plus one.
                if ((-mouseSensitivity <= itemPosition.Y) && (itemPosition.Y <= mouseSensitivity))
                {
                    int curVideoElementAddress = videoScene.Elements.IndexOf(videoElement);
                    return curVideoElementAddress;
                }

                if ((i == items.Count - 1)
                     && (-mouseSensitivity + item.Bounds.Height <= itemPosition.Y) &&
                     (itemPosition.Y <= mouseSensitivity + item.Bounds.Height))
                {
                    int curVideoElementAddress = videoScene.Elements.IndexOf(videoElement);
                    return curVideoElementAddress + 1;
                }
            }
        }
        return -1;
    }

    /// <summary>
    /// A single added item selects that layer through a command. Any other change clears the
    /// selection, but only if a layer is selected.
    /// </summary>
    private void videoElementsListbox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            if (e.AddedItems.Count == 1)
            {
                SceneElement videoElement = (SceneElement) e.AddedItems[0]!;

                // UpdateControls sets SelectedItem to the already-selected layer, and this return
                // keeps that from issuing a command again.
                if (ApplicationController.GetInstance().Context.SelVideoElement == videoElement)
                {
                    return;
                }

                VideoScene videoScene = AppContext.VideoSceneForEdit;
                int selItemAddress = videoScene.Elements.IndexOf(videoElement);
                this.WindowContext.ExecuteCommand(
                    new CompositeCommand(
                        new ChangeIndexCommand(-1),
                        new CommandTarget(FrameAddress.Unassigned),
                        new AddressEdit(-1L),
                        new ElementIndexOperand(selItemAddress),
                        true, ""),
                    false
                );
                return;
            }
            
            if (ApplicationController.GetInstance().Context.SelVideoElementIndex == -1)
            {
                return;
            }
            this.WindowContext.ExecuteCommand(
                new CompositeCommand(
                    new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.Unassigned),
                    new AddressEdit(-1L),
                    new ElementIndexOperand(-1),
                    true, ""),
                false
            );
        }
    }

    private void videoElementsListbox_OnPointerPressed(object? sender, PointerPressedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {


            // Skipped when nothing is selected, so clicks do not add empty unselect commands.
            if (AppContext.SelVideoElement == null)
            {
                return;
            }

            // Start new command for unselection of layer
            this.WindowContext.ExecuteCommand(
                new CompositeCommand(
                    new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.Unassigned),
                    new AddressEdit(-1L),
                    new ElementIndexOperand(-1),
                    true, ""),
                false
            );
        }
    }
    #endregion
    
    #region Add Video Element button
    private void addVideoElementButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {

            // Assumes the last opened window is a VideoSceneWindow, which becomes the dialog's
            // owner.
            VideoSceneWindow videoSceneWindow = (ApplicationController.GetInstance().Context.LastOpenedWindow as VideoSceneWindow)!;

            // get parent videoSceneSettings window
            VideoSceneSettingsDockWindow? videoSettings = videoSceneWindow.videoSceneSettingsDockWindow;

            AddVideoElementDialog videoElementDialog = new AddVideoElementDialog();
            videoElementDialog.ClickOk += AddVideoElementDialog_ClickOk;
            // ShowDialog's task is not awaited, so centering runs right after the dialog appears.
            // The chosen type arrives later through ClickOk.
            videoElementDialog.ShowDialog(videoSceneWindow);

            CenterDialogInParent(videoElementDialog);
        }
    }

    
    /// <summary>
    /// The dialog reports a type by its simple class name. It is matched against the
    /// TimedSceneElement subclasses in this assembly, and the first match is created through its
    /// parameterless constructor.
    /// </summary>
    private async void AddVideoElementDialog_ClickOk(string type)
    {
        using (LockManager.Instance.WriteLock())
        {
            VideoScene videoScene = AppContext.VideoSceneForEdit;


            Type[] inhTypes = InheritedFinder.FindInheritedTypes(typeof(TimedSceneElement), Assembly.GetExecutingAssembly());
            Type? t = null;
            foreach (var tt in inhTypes)
            {
                string n = tt.ToString();
                // Keeps the text after the last dot, so "A.B.IGText" becomes "IGText".
                n = n.Substring(n.LastIndexOf('.') + 1);
                if (n == type)
                {
                    t = tt;
                    break;
                }
            }
            TimedSceneElement? videoElementElement;

            videoElementElement 
                = (TimedSceneElement?)Activator.CreateInstance(t!);
            // A new text's font stands in the font list, as a loaded text's does (IGText's Load),
            // so its settings view shows the font and its render finds the family.
            if (videoElementElement is LSS.Data.Scenes.VideoScenes.ImageGenerators.IGText text)
                AppContext.GetFontFamily(text.Font.Family.Name);

            // The new generator is wrapped in a SceneElement, which is the unit the layer list
            // holds.
            SceneElement videoElement = new SceneElement
            {
                IG = videoElementElement
            };
            // The closing index operand is the current Count, which is the index a layer receives
            // when it is added at the end of Elements.
            WindowContext.ExecuteCommand(
                new CompositeCommand(
                    new ChangeIndexCommand(-1),
                    new CommandTarget(FrameAddress.Unassigned),
                    new AddressEdit(-1L),
                    new ElementIndexOperand(-1),
                    new AddLayerParameter(videoElement),
                    new ElementIndexOperand(videoScene.Elements.Count),
                    true, "Add layer"),
                true
            );
        }
    }


    #endregion

    #endregion

    #region Helper functions

    /// <summary>
    /// Removes every class from every listed item, not only the margin classes.
    /// </summary>
    private void ClearDragOverStyles()
    {
        List<ListBoxItem> items = videoElementsListbox.GetListBoxItems();
        foreach (ListBoxItem item in items)
        {
            item.Classes.Clear();
        }
    }
    /// <summary>
    /// Maps an element index to the ListBoxItem whose DataContext is that same element. It returns
    /// null for an out-of-range index, including -1 and Count, or when no listed item carries the
    /// element.
    /// </summary>
    private ListBoxItem? ItemAt(int index)
    {
        List<ListBoxItem> items = videoElementsListbox.GetListBoxItems();
        VideoScene videoScene = AppContext.VideoSceneForEdit;

        if (index < 0 || videoScene.Elements.Count <= index)
        {
            return null;
        }
        SceneElement videoElement = videoScene.Elements[index];
        foreach (ListBoxItem item in items)
        {
            SceneElement? videoElement1 = item.DataContext as SceneElement;
            if (videoElement == videoElement1)
            {
                return item;
            }
        }

        return null;
    }
    /// <summary>
    /// Searches the visual tree depth-first and returns the first item control bound to the given
    /// element. It does not search inside an item control bound to a different element.
    /// </summary>
    private VideoElementListItemUC? GetListBoxVideoItemUC(Visual control, SceneElement videoElement)
    {
        IEnumerable<Visual> visuals = control.GetVisualChildren();
        foreach (Visual visual in visuals)
        {
            if (visual is VideoElementListItemUC)
            {
            
                VideoElementListItemUC item = (visual as VideoElementListItemUC)!;
                if (item.VideoElement != videoElement)
                {
                    continue;
                }
                return item;
            }

            else
            {
                VideoElementListItemUC? itemUC = GetListBoxVideoItemUC(visual, videoElement);
                if (itemUC != null)
                {
                    return itemUC;
                }
            }
        }

        return null;
    }

    #endregion

}
