/*
 * A user control that lists the scenes of one scene bank and lets the user select a scene and drag
 * it out as a copy. Setting Bank under the global write lock swaps the bank, raises the property
 * change and rebuilds each scene's preview. A left press on a scene item selects it through a
 * command and, for four scene kinds, stores the press. Moving far enough then serializes the
 * selected scene address to JSON text and starts the drag.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using LSS.Data.Scenes;
using LSS.Data.Scenes.MultiScenes;
using LSS.Data.Scenes.VideoScenes;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using System;
using System.Text.Json;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Avalonia.VisualTree;

namespace LSS.GUI.MultiScenes;

public partial class MultiSceneBankUC : ChildWidget
{
    private SceneBank bank;

    /// <summary>
    /// True only while the Bank setter swaps the bank and rebuilds previews.
    /// </summary>
    private bool bankIsSettingNow = false;
    /// <summary>
    /// Set by a left press on a draggable scene; PointerMoved starts a drag only while
    /// pressedEventArg is non-null.
    /// </summary>
    private object? pressedEventSender = null;
    private PointerPressedEventArgs? pressedEventArg = null;

    public static readonly DirectProperty<MultiSceneBankUC, SceneBank> BankProperty =
        AvaloniaProperty.RegisterDirect<MultiSceneBankUC, SceneBank>(
            nameof(Bank),
            o => { return o.Bank; },
            (o, v) => { using (LockManager.Instance.WriteLock()) { 
                o.Bank = v;
                    };  },
            defaultBindingMode: Avalonia.Data.BindingMode.OneWay)
            ;

    public SceneBank Bank
    {
        get => bank;
        set
        {
            using (LockManager.Instance.WriteLock())
            {

                // Assigning the same instance again leaves previews untouched and raises no
                // change.
                if (ReferenceEquals(bank, value))
                    return;

                bankIsSettingNow = true;

                SetAndRaise(BankProperty, ref bank, value);

                if (bank != null)
                {
                    foreach (var s in bank.Scenes)
                    {
                        // An existing preview is cleared before a new one is built.
                        if (s.PreviewImage != null)
                            s.ClearPreviews();
                        s.UpdateScenePreview(false);
                    }
                }

                bankIsSettingNow = false;
            }
        }
    }

    public MultiSceneWindowModel MultiSceneWindowModel => MultiSceneWindow.MultiSceneWindowModel;

    public MultiSceneWindow? MultiSceneWindow => ParentWindow as MultiSceneWindow;

    public MultiSceneBankUC()
    {
        using (LockManager.Instance.WriteLock())
        {
            // Only in the designer: a bank with three LedStripScene items gives the previewer
            // something to show.
            if (Avalonia.Controls.Design.IsDesignMode)
            {
                bank = new SceneBank() { Name = "Bank 1" };
                for (int i = 1; i <= 3; i++)
                    bank.AddScene(new LedStripScene() { Name = "Scene " + i.ToString() });
            }

            InitializeComponent();

        }
    }

    private void scene_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        if (!e.GetCurrentPoint(this).Properties.IsLeftButtonPressed)
            return;

        // Expects the sender to be a Border whose parent ListBoxItem carries the scene as
        // DataContext.
        var pressedScene = (((sender as Border).Parent as ListBoxItem).DataContext) as SceneItem;

        var idx = MultiSceneWindowModel.SelectedBankIndex;

        var sceneIdx = bank.IndexOfScene(pressedScene);

        // The select command runs only when the pressed scene is not already selected.
        if (AppContext.SelectedScene != pressedScene)
            WindowContext.ExecuteCommand(new SelectSceneCommand2(sceneIdx), false);

        // Other scene kinds can still be selected but never start a drag.
        if (pressedScene is LedStripScene || pressedScene is VideoScene ||
            pressedScene is PlaybackScene || pressedScene is MultiScene)

        {
            pressedEventSender = sender;
            pressedEventArg = e;
        }
    }

    private void scene_PointerMoved(object? sender, PointerEventArgs e)
    {
        var pointer = e.GetCurrentPoint(this);

        var isC = pointer.Properties.IsLeftButtonPressed;

        if (!isC || pressedEventArg == null)
            return;

        var position = GUIUtils.GetPosition(e, this);
        var press = GUIUtils.GetPosition(pressedEventArg, this);

        var distance = GUIUtils.Distance(position, press);

        // With a sensitivity of 4, a 3-pixel move is ignored and a 5-pixel move starts the drag.
        if (distance < WindowContext.MouseSensitivity)
            return;

        var window = MultiSceneWindowModel;

        DataObject dataObject = new DataObject();
        SceneAddress addr;

        using (LockManager.Instance.WriteLock())
        {

            var idx = window.SelectedBankIndex;

            // The payload comes from the model's selected scene, not the pressed item; with
            // nothing selected, the stored press stays and no drag starts.
            if (!window.IsSomeSceneSelected)
                return;

            addr = window.SelectedSceneAddress;

            dataObject.Set(DataFormats.Text,
                JsonSerializer.Serialize(addr));
        }

        // We do not need it anymore, next mouse down will record the new one
        pressedEventSender = null;
        pressedEventArg = null;


        DragDrop.DoDragDrop(e, dataObject, DragDropEffects.Copy);
    }

    private void SceneWindow_Saved(SceneAddress sceneAddr, SceneItem origScene, SceneItem newScene)
    {
        using (LockManager.Instance.WriteLock())
        {
            // Saved edits reach the parent window while the write lock is held.
            ParentWindow.OnSceneChanged(sceneAddr, origScene, newScene);
        }
    }
}
