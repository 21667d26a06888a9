using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using FenbeRa.GUIUtils;
using LSS.Data;
using LSS.GUI.Tools;
using FenbeRa.SystemUtils;

namespace LSS.GUI.StripScenes;

public partial class SelectionGroupsUC : DockWidget
{
    private object? pressedEventSender;
    private PointerPressedEventArgs? pressedEventArg;

    #region Constructors

    public SelectionGroupsUC()
    {
        this.InitializeComponent();

        this.UpdateControls();

        // drag & drop
        this.selectionGroupsListbox.AddHandler(DragDrop.DropEvent, this.selectionGroupsListbox_Drop);
        this.selectionGroupsListbox.AddHandler(DragDrop.DragOverEvent, this.selectionGroupsListbox_DragOver);

        if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX) == false)
        {
            this.selectionGroupsListbox.AddHandler(DragDrop.DragLeaveEvent, this.selectionGroupsListbox_DragLeave);
        }

    }

    #endregion

    #region Event Handlers

    private void selectionGroupsListboxItem_OnPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        this.pressedEventSender = sender;
        this.pressedEventArg = e;
    }

    private void selectionGroupsListboxItem_OnPointerMoved(object? sender, PointerEventArgs e)
    {
        bool isPressed = e.GetCurrentPoint(this).Properties.IsLeftButtonPressed;
        if (isPressed == false || this.pressedEventArg == null)
        {
            return;
        }

        Point curPoint = GUIUtils.GetPosition(e, this.selectionGroupsListbox);
        Point lastPoint = GUIUtils.GetPosition(this.pressedEventArg, this.selectionGroupsListbox);

        if (GUIUtils.Distance(curPoint, lastPoint) < this.WindowContext.MouseSensitivity)
        {
            return;
        }

        var parentListBoxItem = (ListBoxItem?)FindParenByType((Control)this.pressedEventSender!, typeof(ListBoxItem));
        if (parentListBoxItem == null)
        {
            return;
        }

        var dataObject = new DataObject();

        using (LockManager.Instance.WriteLock())
        {
            var groupVM = parentListBoxItem.DataContext as SelectionGroup;
            int groupIndex = this.AppContext.WESelectionGroups.Groups.IndexOf(groupVM!); 
        
            dataObject.Set(DataFormats.Text, $"selectionGroup:{groupIndex}");
        }

        this.pressedEventSender = null;
        this.pressedEventArg = null;

        DragDrop.DoDragDrop(e, dataObject, DragDropEffects.Move);
    }

    private void selectionGroupsListbox_Drop(object? sender, DragEventArgs e)
    {
        e.Handled = true;

        using (LockManager.Instance.WriteLock())
        {
            this.ClearDragOverStyles();

            if (e.Data.Contains(DataFormats.Text) == false)
            {
                return;
            }

            string dataAsStr = e.Data.GetText()!;

            string[] dataParts = dataAsStr.Split(":");

            if (dataParts.Length != 2)
            {
                return;
            }

            // The data that we are looking for is our custom defined key-value pairs 
            // in the format of selectionGroup:{groupIndex}
            if (dataParts[0] != "selectionGroup")
            {
                return;
            }

            int groupIndex = -1;

            if (!Int32.TryParse(dataParts[1], out groupIndex))
            {
                return;
            }

            var groupToDrop = this.AppContext.WESelectionGroups.Groups[groupIndex];

            int marginAddress = this.GetMarginAddress(e);

            if (groupIndex == marginAddress || marginAddress == -1)
            {
                return;
            }

            int newIndex = marginAddress < groupIndex ? marginAddress : (marginAddress - 1);

            // create an undo command so that this action can be undone
            this.WindowContext.ExecuteCommand(
                new CompositeCommand(
                    new SelectSelectionGroupAction(-1),
                    new MoveGroupOperation(groupIndex, marginAddress),
                    new SelectSelectionGroupAction(newIndex),
                    true,
                    $"Move \"{groupToDrop.Name}\""),
                true);
        }
    }

    private void selectionGroupsListbox_DragOver(object? sender, DragEventArgs e)
    {
        e.Handled = true;

        using (LockManager.Instance.WriteLock())
        {
            this.ClearDragOverStyles();

            if (e.Data.Contains(DataFormats.Text) == false)
            {
                return;
            }

            string dataAsStr = e.Data.GetText()!;

            string[] dataParts = dataAsStr.Split(":");
            if (dataParts.Length != 2)
            {
                return;
            }
    
            // The data that we are looking for is our custom defined key-value pairs 
            // in the format of selectionGroup:{groupIndex}
            if (dataParts[0] != "selectionGroup")
            {
                return;
            }

            int groupIndex = -1;

            if (!Int32.TryParse(dataParts[1], out groupIndex))
            {
                return;
            }

            var groupToDrop = this.AppContext.WESelectionGroups.Groups[groupIndex];

            int marginAddress = this.GetMarginAddress(e);

            if (marginAddress == -1)
            {
                return;
            }

            // set styles for item above
            var aboveItem = this.ItemAt(marginAddress - 1);
            if (aboveItem != null)
            {
                aboveItem.Classes.Clear(); 
                aboveItem.Classes.Add("bottomMargin");
            }

            // set styles for item below
            var belowItem = this.ItemAt(marginAddress);
            if (belowItem != null)
            {
                belowItem.Classes.Clear();
                belowItem.Classes.Add("topMargin");
            }
        }
    }

    private void selectionGroupsListbox_DragLeave(object? sender, DragEventArgs e)
    {
        e.Handled = true;

        using (LockManager.Instance.WriteLock())
        {
            this.ClearDragOverStyles();
        }
    }

    private int GetMarginAddress(DragEventArgs e)
    {
        int i;
        List<ListBoxItem> items = GUIUtils.GetListBoxItems(this.selectionGroupsListbox);

        AvaloniaList<SelectionGroup> groups = this.AppContext.WESelectionGroups.Groups;

        int proximity = this.WindowContext.MouseSensitivity * 3;

        for (i = 0; i < items.Count; i++)
        {
            var item = items[i];
            var vm = item.DataContext as SelectionGroup;

            Point dropPoint = GUIUtils.GetPosition(e, item);

            if (-proximity <= dropPoint.Y && dropPoint.Y <= proximity)
            {
                int index = groups.IndexOf(vm!);
                return index;
            }

            if (i == (items.Count - 1) && -proximity + item.Bounds.Height <= dropPoint.Y && dropPoint.Y <= proximity + item.Bounds.Height)
            {
                int index = groups.IndexOf(vm!);
                return index + 1;
            }
        }

        return -1;
    }
    private void selectionGroupsListbox_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {

            if (e.AddedItems.Count == 1)
            {
                var group = (SelectionGroup)e.AddedItems[0]!;

                WESelectionGroups groups = this.AppContext.WESelectionGroups;

                StripCollection strips = this.AppContext.WEStrips;

                CompositeCommand c = new(
                    new SelectSelectionGroupAction(groups.Groups.IndexOf(group)),
                    new ClearSelectionCommand(),
                    true,
                    $"Select {group.Name}");

                foreach (int stripID in group.StripIDs)
                {
                    var jstrip = strips.GetStripJumpIndex(stripID);
                    c.AddEditCommand(new AddStripOperation(jstrip));
                }

                this.WindowContext.ExecuteCommand(c, false);
            }
            else
            {
                this.WindowContext.ExecuteCommand(
                    new CompositeCommand(
                        new SelectSelectionGroupAction(-1), 
                        new ClearSelectionCommand(), 
                        true,
                        "Unselect selection group"),
                    false);
            }
        }
    }

    private void selectionGroupsListbox_OnPointerPressed(object? sender, PointerPressedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            // The AppContext.SelSelectionGroup will be null if we have clicked on empty space in the list box 
            // and will be SelectionGroup if we have clicked on list box item (which will cause a revert and 
            // then trigger the selection change event) 
            if(this.AppContext.SelSelectionGroup != null)
            {
                this.WindowContext.ExecuteCommand(
                    new CompositeCommand(
                        new ChangeIndexCommand(-1),
                        new CommandTarget(FrameAddress.Empty),
                        new ClearSelectionCommand(),
                        new SelectSelectionGroupAction(-1),
                        true,
                        "Unselect selection group"),
                    false);
            }
        }
    }

    private void addGroupButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        { 
            _ = ApplicationController.GetInstance().Context.SelLibGroupIndex;    
            StripSceneWindow? topWindow = this.AppContext.LastOpenedWindow as StripSceneWindow;
            var dialog = new EditNameDialog("Add Group", 
                                            this.AppContext.WESelectionGroups.GenerateUniqueName("Group"), 
                                            null);
            dialog.NameConfirmed += this.AddGroupDialog_NameChanged;
            dialog.ShowDialog(topWindow);

            this.CenterDialogInParent(dialog);
        }   
    }

    private async void AddGroupDialog_NameChanged(string name)
    {
        using (LockManager.Instance.WriteLock())
        {    
            name = this.AppContext.WESelectionGroups.GenerateUniqueName(name);

            SelectionGroup gp = new SelectionGroup(name, this.AppContext.GetSelectedStripIDs());

            this.WindowContext.ExecuteCommand(
                new CompositeCommand(
                    new AddGroupOperation(gp),
                    new SelectSelectionGroupAction(this.AppContext.WESelectionGroups.Groups.Count),
                    true,
                    $"Add {gp.Name}"),
                true);
        }

        await Task.Delay(TimeSpan.FromMilliseconds(10));

        this.scrollViewer.ScrollToEnd();
    }

    #endregion

    #region Methods

    public override bool IsHelpVisible => true;

    public override void OnHelp()
    {
        const string URL = "docs/stripscene/selectiongroups/index.html";
        GUIUtils.OpenUrl(URL, this.ParentWindow!);
    }

    public void ClearDragOverStyles()
    {
        List<ListBoxItem> items = GUIUtils.GetListBoxItems(this.selectionGroupsListbox);

        foreach (var item in items)
        {
            item.Classes.Clear();
        }
    }

    public override void UpdateControls()
    {
        this.selectionGroupsListbox.SelectedItem = this.AppContext.SelSelectionGroup;
    }

    /// <summary>
    /// Called when the strip-scene window saves. Every change to a selection group goes into the
    /// workspace's WESelectionGroups through a command at once, so nothing is left to write here.
    /// </summary>
    public void Save()
    {
    }

    private ListBoxItem? ItemAt(int index)
    {
        List<ListBoxItem> items = GUIUtils.GetListBoxItems(this.selectionGroupsListbox);

        AvaloniaList<SelectionGroup> groups = this.AppContext.WESelectionGroups.Groups;

        if(index < 0 || groups.Count <= index)
        {
            return null;
        }

        var groupAtIndex = groups[index];

        foreach (var item in items)
        { 
            var vm = item.DataContext as SelectionGroup;

            if((object)groupAtIndex == (object?)vm) 
            {
                return item;
            }
        }

        return null;
    }

    #endregion
}
