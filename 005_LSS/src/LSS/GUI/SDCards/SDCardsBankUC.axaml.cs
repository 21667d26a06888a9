/*
 * Displays the scenes of one SceneBank in a list and turns pointer input on it into selection
 * commands and drag-and-drop. Assigning Bank refreshes each scene's preview. Pressing a scene
 * issues select or unselect commands through WindowContext according to Ctrl/Meta, Shift or a
 * plain click, and records the press. A later move with the left button held, once past the mouse
 * sensitivity distance, uses that recorded press to start a move drag carrying the selected
 * scenes' addresses as JSON text. The handlers share these fields and take the LockManager write
 * lock while reading or changing bank and selection state.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Collections.Generic;
using Avalonia.Markup.Xaml;
using System;
using ReactiveUI;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using System.Linq;
using System.Text.Json;

namespace LSS.GUI.SDCards;

public partial class SDCardsBankUC : ChildWidget
{
    /// <summary>
    /// True only while the Bank setter runs, covering the property change notification and the
    /// preview refresh.
    /// </summary>
    bool bankIsSettingNow = false;
    SceneBank bank;
    /// <summary>
    /// Direct property so Bank can be bound; its setter goes through the Bank property under the
    /// write lock.
    /// </summary>
    public static readonly DirectProperty<SDCardsBankUC, SceneBank> BankProperty =
        AvaloniaProperty.RegisterDirect<SDCardsBankUC, SceneBank>(
            nameof(Bank),
            o => o.Bank,
            (o, v) =>
            {
                using (LockManager.Instance.WriteLock())
                    o.Bank = v;
            }
        );
    public SceneBank Bank
    {
        get => bank;
        set
        {
            using var _ = LockManager.Instance.WriteLock();

            // The same instance returns early, so no change notification and no preview refresh
            // happen.
            if (bank == value)
                return;

            bankIsSettingNow = true;
            SetAndRaise(BankProperty, ref bank, value);

            if (bank is not null)
            {
                // Each scene's previews are rebuilt for the new bank, and existing images are
                // cleared first; a null bank skips this.
                foreach (var s in bank.Scenes)
                {
                    if (s.PreviewImage is not null)
                        s.ClearPreviews();
                    s.UpdateScenePreview(false);
                }
            }
            bankIsSettingNow = false;
        }
    }

    public SDCardsBankUC()
    {
        using var _ = LockManager.Instance.WriteLock();

        InitializeComponent();
    }
    public SDCardWindow? SDCardWindow => ParentWindow as SDCardWindow;
    /// <summary>
    /// Requires the control to sit inside an SDCardWindow; otherwise the null-forgiving access
    /// throws.
    /// </summary>
    public SDCardWindowModel SDCardWindowModel => SDCardWindow!.SDCardWindowModel;

    /// <summary>
    /// The last left-button press on a scene, kept so scene_PointerMoved can measure the drag
    /// distance from it; cleared when a drag starts.
    /// </summary>
    object? pressedEventSender;
    PointerPressedEventArgs? pressedEventArg = null;

    void scene_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        using var _ = LockManager.Instance.WriteLock();


        PointerPoint ev = e.GetCurrentPoint(this);
        PointerPointProperties p = ev.Properties;

        if (p.IsLeftButtonPressed)
        {
            // The sender is expected to be a Border directly inside a ListBoxItem whose
            // DataContext is the SceneItem.
            var slbi = ((sender as Border)!.Parent as ListBoxItem)!;

            var km = e.KeyModifiers;

            SceneItem scene = (slbi.DataContext as SceneItem)!;

            var swm = SDCardWindowModel;

            int curIndex = swm.SelectedBankIndex;
            int sceneIndex = bank!.IndexOfScene(scene);

            // Ctrl or Meta toggles just this scene, adding it to or removing it from the current
            // selection.
            if (km.HasFlag(KeyModifiers.Control) || km.HasFlag(KeyModifiers.Meta))
            {
                if (!slbi.IsSelected)
                    slbi.IsSelected = true;
                else
                    slbi.IsSelected = false;

                if(swm.SelectedScenes.Contains(scene))
                {
                    WindowContext.ExecuteCommand(
                        new CompositeCommand(new BeginGroupCommand(), new UnselectShowsAction(), new SceneIndexSelector(sceneIndex), true, "Unselect scene"),
                        false);
                } else
                {
                    WindowContext.ExecuteCommand(
                        new CompositeCommand(new BeginGroupCommand(), new UnselectShowsAction(), new SceneIndexList(sceneIndex), true, "Select scene"),
                        false);
                }

            } else if (km.HasFlag(KeyModifiers.Shift) && swm.SelectedScenes.Count > 0)
            {
                // Shift extends the selection from the selected range to the clicked scene, adding
                // only scenes not yet selected. For example, with 2 and 5 selected, clicking 0
                // gives min 2 and max 5 and adds 0, 1, 3, 4; clicking 7 adds 3, 4, 6, 7.
                int minIndex = int.MaxValue;
                int maxIndex = int.MinValue;
                foreach (var sc in swm.SelectedScenes)
                {
                    var ind = bank.IndexOfScene(sc);
                    if (ind < minIndex)
                        minIndex = ind;

                    if (maxIndex < ind)
                        maxIndex = ind;
                }

                int curInd = bank.IndexOfScene(scene);

                List<int> inds = new List<int>();

                if (curInd < maxIndex)
                {
                    for(int i=curInd;i<maxIndex;i++)
                    {
                        var sc = bank.Scenes[i];

                        var ind = bank.IndexOfScene(sc);
                        if (!swm.SelectedScenes.Contains(bank.Scenes[i]))
                            inds.Add(ind);
                    }
                } else
                {
                    for(int i=minIndex+1;i<=curInd;i++)
                    {
                        var sc = bank.Scenes[i];

                        var ind = bank.IndexOfScene(sc);
                        if (!swm.SelectedScenes.Contains(bank.Scenes[i]))
                            inds.Add(ind);
                    }
                }

                // Unlike the plain-click branch, no SceneDeselectPart is included here.
                WindowContext.ExecuteCommand(
                    new CompositeCommand(new UnselectShowsAction(), new SceneIndexList(inds), true, "Select scenes"), false);

            } else if (!swm.SelectedScenes.Contains(scene))
            {
                // A plain click on an unselected scene runs SceneDeselectPart before selecting it.
                // Clicking an already selected scene issues no command, so a multi-selection is
                // kept for a following drag.
                WindowContext.ExecuteCommand(
                    new CompositeCommand(new BeginGroupCommand(), new SceneDeselectPart(), new UnselectShowsAction(), new SceneIndexList(sceneIndex), true, "Select scene"),
                    false);
            }

            pressedEventSender = sender;
            pressedEventArg = e;

            // Marked handled so the press stops routing to parent controls.
            e.Handled = true;
        }
    }

    void scene_PointerMoved(object? sender, PointerEventArgs e)
    {
        bool pressed = e
            .GetCurrentPoint(this)
            .Properties
            .IsLeftButtonPressed;

        // Nothing happens until a left-button press on a scene has been recorded.
        if (!pressed || pressedEventArg is null)
            return;

        Point currentPos = GUIUtils.GetPosition(e, this);
        Point pressedEventPos = GUIUtils.GetPosition(pressedEventArg!, this);
        // Movements shorter than WindowContext.MouseSensitivity from the press point are treated
        // as jitter, not a drag.
        if (GUIUtils.Distance(currentPos, pressedEventPos) < WindowContext.MouseSensitivity)
            return;


        SDCardWindowModel swm = SDCardWindowModel;

        DataObject dataObject = new();

        using (LockManager.Instance.WriteLock())
        {
            int oldSceneInd = swm.SelectedBankIndex;

            // With no scene selected, no drag starts and the recorded press is kept.
            if (!swm.IsSomeSceneSelected)
                return;

            var sceneIndices = new List<SceneAddress>();
            // Each selected item becomes a SceneAddress of its index in this bank and the selected
            // bank index; the list is serialized to JSON as the drag's text payload.
            foreach(SceneItem sc in scenesListBox.SelectedItems)
            {
                int sceneIndex = bank!.IndexOfScene(sc);
                sceneIndices.Add(new(sceneIndex, swm.SelectedBankIndex));
            }

            dataObject.Set(DataFormats.Text, JsonSerializer.Serialize(sceneIndices));
        }

        // Clearing the recorded press means one press starts at most one drag.
        pressedEventSender = null;
        pressedEventArg = null;

        DragDrop.DoDragDrop(e, dataObject, DragDropEffects.Move);
    }

    void SceneWindow_Saved(SceneAddress sceneAddr, SceneItem origScene, SceneItem newScene)
    {
        using var _ = LockManager.Instance.WriteLock();

        // Forwards a saved scene edit to the parent window with its address, the original scene
        // and the new scene.
        ParentWindow!.OnSceneChanged(sceneAddr, origScene, newScene);
    }
}
