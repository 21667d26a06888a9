/*
 * Lists the application's shows for the SD card window and turns pointer input on them into
 * selection commands and drag operations. The constructor rebuilds every show's preview under the
 * shared write lock before the controls are created. A left press on a show's border changes the
 * selection through composite commands run on the window context: Ctrl or Meta toggles one show,
 * Shift extends a range, and a plain press selects a single show. The handler also records the
 * press. A later move with the button still down, once it is past the mouse sensitivity distance,
 * starts a copy drag that carries the selected shows' indices as JSON text.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using FenbeRa.GUIUtils;

using System.Collections.Generic;
using LSS.Data;
using Avalonia.Media.Imaging;
using System.Linq;
using Avalonia.Interactivity;
using Avalonia.Input.Raw;
using System.Text.Json;
using FenbeRa.SystemUtils;

namespace LSS.GUI.SDCards;

public partial class SDCardsShowsUC : DockWidget
{
    private bool showIsSettingNow = false;

    /// <summary>
    /// Sender of the last left press that reached a show; it is cleared when a drag starts.
    /// </summary>
    private object? pressedEventSender = null;

    /// <summary>
    /// Arguments of that press, which show_PointerMoved uses as the drag origin; while it is null,
    /// moves are ignored.
    /// </summary>
    private PointerPressedEventArgs? pressedEventArg = null;
    public SDCardsShowsUC()
    {
        WEShows shows;

        // The write lock covers the whole loop, so every show's preview is cleared and re-rendered
        // as one step before InitializeComponent builds the list.
        using (LockManager.Instance.WriteLock())
        {
            shows = ApplicationController.GetInstance().Context.WEShows;

            foreach (Show show in
                shows.Shows
                )
            {
                show.ClearPreviewImage();
                show.RenderPreview(true);
            }
        }

        InitializeComponent();
    }

    public SDCardWindow SDCardWindow
    {
        get
        {
            // This is null when the parent window is not an SDCardWindow, and SDCardWindowModel
            // below then throws.
            return ParentWindow as SDCardWindow;
        }
    }

    public SDCardWindowModel SDCardWindowModel
    {
        get
        {
            return this.SDCardWindow.SDCardWindowModel;
        }
    }

    private void show_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        WEShows shows;

        // This using declaration keeps the write lock until the handler returns, including while
        // commands execute.
        using var x = LockManager.Instance.WriteLock();

        shows = ApplicationController.GetInstance().Context.WEShows;

        var point = e.GetCurrentPoint(this);

        var props = point.Properties;

        if (props.IsLeftButtonPressed)
        {
            // Only presses on a Border whose parent is a ListBoxItem are handled; other presses
            // return without recording anything, so they cannot start a drag.
            ListBoxItem? selectedBorder = ((sender as Border)?.Parent as ListBoxItem);
            if (selectedBorder is null)
                return;
            KeyModifiers keyModifiers = e.KeyModifiers;
            if (((selectedBorder as ListBoxItem)!.DataContext as Show) is Show show)
            {
                int index = shows.IndexOf(show);
                
                if (keyModifiers.HasFlag(KeyModifiers.Control) ||
                    keyModifiers.HasFlag(KeyModifiers.Meta))
                {
                    if (!selectedBorder.IsSelected)
                    {
                        selectedBorder.IsSelected = true;
                    }
                    else
                    {
                        selectedBorder.IsSelected = false;
                    }

                    // The model's SelectedShows decides which command runs, not the item's
                    // IsSelected flag that was just flipped.
                    if (SDCardWindowModel.SelectedShows.Contains(show))
                    {
                        this.WindowContext.ExecuteCommand(
                            new CompositeCommand(
                                new BeginGroupCommand(),
                                new SceneDeselectPart(),
                                new UnSelectShow(index),
                                true,
                                "Unselect show")
                                ,
                            false);
                    }
                    else
                    {
                        this.WindowContext.ExecuteCommand(
                            new CompositeCommand(
                                new BeginGroupCommand(),
                                new SceneDeselectPart(),
                                new SelectShowsAction(index),
                                true,
                                "Select show")
                                ,
                            false);
                    }
                }
                else if (keyModifiers.HasFlag(KeyModifiers.Shift) &&
                    this.SDCardWindowModel.SelectedShows.Count > 0)
                {
                    // Finds the lowest and highest index among the currently selected shows.
                    int minIndex = int.MaxValue;
                    int maxIndex = int.MinValue;
                    foreach (var inactScene2 in this.SDCardWindowModel.SelectedShows)
                    {
                        int selecSceneId = shows.IndexOf(inactScene2);

                        if (selecSceneId < minIndex)
                            minIndex = selecSceneId;
                        if (maxIndex < selecSceneId)
                            maxIndex = selecSceneId;
                    }
                    int newIndex = shows.IndexOf(show);

                    List<int> sceneIds = new List<int>();

                    // Example: with shows 2 and 5 selected, clicking 0 adds 0, 1, 3 and 4.
                    // Clicking 7 takes the else branch, from 3 to 7, and adds 3, 4, 6 and 7.
                    if (newIndex < maxIndex)
                    {
                        for (int i = newIndex; i < maxIndex; i++)
                        {
                            var tempShow = shows.Shows[i];
                            int id = shows.IndexOf(tempShow);
                            if (!this.SDCardWindowModel.SelectedShows.Contains(tempShow))
                            {
                                sceneIds.Add(id);
                            }
                        }
                    }
                    else
                    {
                        for (int i = minIndex + 1; i <= newIndex; i++)
                        {
                            var tempShow = shows.Shows[i];
                            int id = shows.IndexOf(tempShow);
                            if (!this.SDCardWindowModel.SelectedShows.Contains(tempShow))
                            {
                                sceneIds.Add(id);
                            }
                        }
                    }


                    // Only indices that were not already selected are passed, so the existing
                    // selection is extended rather than replaced.
                    this.WindowContext.ExecuteCommand(
                        new CompositeCommand(
                            new SceneDeselectPart(),
                            new SelectShowsAction(sceneIds),
                            true,
                            "Select shows") ,
                        false);
                }
                else
                {
                    // Pressing a show that is already selected leaves the selection as it is. That
                    // way a press on one of several selected shows can go on to drag all of them.
                    if (!this.SDCardWindowModel.SelectedShows.Contains(show))
                    {
                        this.WindowContext.ExecuteCommand(
                            new CompositeCommand(
                                new BeginGroupCommand(),
                                new SceneDeselectPart(),
                                new UnselectShowsAction(),
                                new SelectShowsAction(index),
                                true,
                                "Select shows")
                                ,
                                false);
                    }
                }

                // Stores the press so show_PointerMoved can measure how far the pointer has
                // travelled from it. Marking the event handled keeps the press from being
                // processed further by other handlers.
                pressedEventSender = sender;
                pressedEventArg = e;
                e.Handled = true;
            }
        }
    }
    private void show_PointerMoved(object? sender, PointerEventArgs e)
    {
        // Moves without the left button held, or with no recorded press on a show, do nothing.
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed ||
            pressedEventArg == null
            )
            return;

        WEShows shows = ApplicationController.GetInstance().Context.WEShows;

        var pos = GUIUtils.GetPosition(e, this);

        var pos2 = GUIUtils.GetPosition(pressedEventArg, this);

        // Movement shorter than MouseSensitivity counts as part of a click, not as a drag.
        if (GUIUtils.Distance(pos, pos2) < this.WindowContext.MouseSensitivity)
            return;

        SDCardWindowModel SDCardWindowModel =
            this.SDCardWindowModel;

        DataObject dragData = new DataObject();

        using (LockManager.Instance.WriteLock())
        {
            // Returning here leaves the recorded press in place, so later moves try again.
            if (!SDCardWindowModel.IsSomeShowSelected)
                return;

            List<int> showsIds = new List<int>();

            // The indices come from the list box's SelectedItems, not from the model's
            // SelectedShows.
            foreach (Show show in
                this.showsListBox.SelectedItems)
            {
                int index = shows.IndexOf(show);
                showsIds.Add(index);
            }

            // With shows 0 and 3 selected, the text payload is [0,3].
            dragData.Set(DataFormats.Text, JsonSerializer.Serialize<List<int>>(showsIds));
        }

        // The press is cleared before the drag begins, so one press starts at most one drag.
        pressedEventSender = null;
        pressedEventArg = null;

        DragDrop.DoDragDrop(e, dragData, DragDropEffects.Copy);
    }

    private void SceneWindow_Saved(
        SceneAddress sceneAddr,
        SceneItem origScene,
        SceneItem newScene)
    {
        using (LockManager.Instance.WriteLock())
        {
            // Forwards the saved scene change to the parent window while holding the write lock.
            this.ParentWindow.OnSceneChanged(
                sceneAddr, origScene, newScene);
        }
    }
}
