using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using LSS.Commands.Controls;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.Data.Scenes.MultiScenes;
using LSS.GUI.MultiScenes;
using LSS.GUI.StripScenes;
using LSS.GUI.VideoScenes;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow;

public partial class BankUC : ChildWidget
{
    private SceneBank? bank;
    private ListBoxItem? dragOverItem;
    private PointerPressedEventArgs? pressedEventArg;

    // Caching the last-parsed drag text lets us skip the JSON parse when the payload is
    // unchanged frame-to-frame; the parse + validation runs again on drop.
    private string? _scenesReorderLastDragText;
    private SceneAddress _scenesReorderLastAddr = SceneAddress.Unset;

    public BankUC()
    {
        using(LockManager.Instance.WriteLock())
        {
            // Populate dummy scenes in the designer so the scene tiles render.
            if (Design.IsDesignMode)
            {
                // Design-time data only. At run time the Bank property supplies the scenes.
                bank = new SceneBank() { Name = "Bank 1"};
                for (int i = 1; i <= 3; i++)
                    bank.AddScene(new LedStripScene() {Name = "Scene " + i});
            }

            InitializeComponent();
        }

        // handledEventsToo is true so these handlers still run after a child control has marked
        // the drag event handled.
        AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
        AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
        AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
    }

    public static readonly DirectProperty<BankUC, SceneBank?> BankProperty =
                AvaloniaProperty.RegisterDirect<BankUC, SceneBank?>(
                    nameof(Bank),
                    o => o.Bank,
                    (o, v) => o.Bank = v
                );

    public MainWindow? MainWindow => (MainWindow?)ParentWindow;

    public SceneBank? Bank
    {
        get => bank;
        set => SetAndRaise(BankProperty, ref bank, value);
    }

    /// <summary>
    /// Accept drops of known media file types onto the bank UC.
    /// Drop onto the bank itself (not only existing cells).
    /// </summary>
    private void OnDragOver(object? sender, DragEventArgs e)
    {
        // Bank reordering drag over a scene list
        if (sender is ListBox listBox && listBox.ItemsSource == bank?.Scenes)
        {
            scenesReorder_DragOver(listBox, e);
            if (e.Handled) return;
        }

        // Fallback for events whose source is an element nested inside the scene ListBox rather
        // than the ListBox itself.
        var sceneListBox = GetBankScenesListBoxFromEvent(e);
        if (sceneListBox != null)
        {
            scenesReorder_DragOver(sceneListBox, e);
            if (e.Handled) return;
        }

        if (e.Data.Contains(DataFormats.Files))
        {
            var fileNames = e.Data.GetFileNames();

            if (fileNames != null)
            {
                // Every file must have a known extension. One unknown file sets None and stops the
                // loop. An empty list leaves DragEffects unchanged.
                foreach (var filePath in fileNames)
                {
                    var ext = Path.GetExtension(filePath)?.ToLower();

                    if (ext == ".avi" || ext == ".mp4" || ext == ".mov" || ext == ".mpg" || ext == ".mjpeg")
                    {
                        e.DragEffects = DragDropEffects.Copy;
                    }
                    else if (ext == ".bmp" || ext == ".jpg" || ext == ".jpeg" || ext == ".png")
                    {
                        e.DragEffects = DragDropEffects.Copy;
                    }
                    else
                    {
                        e.DragEffects = DragDropEffects.None;
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Ingest file drop: either only video files or only still images.
    /// Videos are handed to an import task; each image becomes its own VideoScene
    /// appended to the selected bank. Mixed drops are ignored.
    /// </summary>
    private async void OnDrop(object? sender, DragEventArgs e)
    {
        // Bank reordering drop on a scene list
        if (sender is ListBox listBoxSender && listBoxSender.ItemsSource == bank?.Scenes)
        {
            scenesReorder_Drop(listBoxSender, e);
            if (e.Handled) return;
        }

        var targetListBox = GetBankScenesListBoxFromEvent(e);
        if (targetListBox != null)
        {
            scenesReorder_Drop(targetListBox, e);
            if (e.Handled) return;
        }

        // Text-only drags that no reorder handler accepted end here.
        if (!e.Data.Contains(DataFormats.Files)) return;

        using (LockManager.Instance.WriteLock())
        {
            // OrdinalIgnoreCase matches the ToLower check in OnDragOver, so ".MP4" is accepted in
            // both places. A file without an extension yields "" and fails both sets.
            HashSet<string> videoExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                ".avi", ".mp4", ".mov", ".mpg", ".mjpeg"
            };
            HashSet<string> imageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
            {
                ".bmp", ".jpg", ".jpeg", ".png"
            };

            IEnumerable<string>? files = e.Data.GetFileNames();
            if (files == null) return;

            List<string> list = files.ToList();
            List<string> exts = list.Select(f => Path.GetExtension(f)).ToList();

            // All is true on an empty list, so an empty file list counts as all videos and is
            // queued for import.
            bool allAreVideos = exts.All(videoExtensions.Contains);
            bool allAreImages = exts.All(imageExtensions.Contains);

            // Mixed drops are rejected here, even though OnDragOver accepts them, because it
            // checks each file only against both lists together.
            if (!allAreVideos && !allAreImages) return;

            if (allAreVideos)
            {
                List<string> filesListAll = new List<string>(list);
                ApplicationController.GetInstance().TaskMachine.Enqueue(new ImportFilesTask(filesListAll));
            }
            else if (allAreImages)
            {
                // Images are appended after the last scene of AppContext.SelectedBank, one index
                // per file. With 5 scenes and 3 images, the new scenes get indices 5, 6 and 7.
                SceneAddress insertAt = new SceneAddress(AppContext.SelectedBank.Scenes.Count, AppContext.SelBankIndex);
                CompositeCommand addScenesCommand = new CompositeCommand();
                SceneAddress sceneAddress = insertAt;

                foreach (string file in list)
                {
                    string sceneName = Path.GetFileNameWithoutExtension(file);
                    addScenesCommand.AddCommand(new CompositeCommand(
                            new InsertSceneCommand(sceneAddress,
                                new VideoScene() { Name = sceneName}),
                            new AddLayerParameter(sceneAddress,
                                new SceneElement() { Generator = new IGImages() }),
                            new ImageBackgroundCommand(sceneAddress, 0, file),
                            true, ""));
                    // Each per-image command receives the address as it is at construction, so the
                    // index must advance only after the command is built.
                    sceneAddress.SceneIndex++;
                }

                // The selector lands on insertAt, the first inserted image, not the last.
                ApplicationController.GetInstance().ExecuteCommand(new CompositeCommand(addScenesCommand,
                        new SceneSelector(insertAt.SceneIndex, 0, false, true, false),
                        true, "Insert images"),
                    ActionKind.None, true, false);

                // Restart at the first inserted index. The aspect ratio is applied only after the
                // whole insert command has run, so every scene exists with the index 0 that
                // ImageBackgroundCommand used.
                sceneAddress = insertAt;
                foreach (var file in list)
                {
                    this.WindowContext.ExecuteCommand(IGUC.GenerateCommandForApplyingImageAspectRatio(sceneAddress, 0),
                        true);
                    // fold aspect ratio apply into the same undo step as the image insert
                    this.WindowContext.MergeTwoLastCommands();
                    // Each merge folds the newest aspect-ratio command into the step before it.
                    // For 3 images, the insert and all three ratio commands end up as one undo
                    // step.
                    sceneAddress.SceneIndex++;
                }
            }
        }
    }

    private void OnDragLeave(object? sender, DragEventArgs e)
    {
        if (sender is ListBox listBox && listBox.ItemsSource == bank?.Scenes)
        {
            scenesReorder_DragLeave(listBox, e);
        }
    }

    /// <summary>
    /// Walk the visual tree upward from the event source and, if the control is
    /// (or is a descendant of) a ListBox whose ItemsSource is this bank's Scenes
    /// collection, return that ListBox; otherwise null.
    /// </summary>
    private ListBox? GetBankScenesListBoxFromEvent(DragEventArgs e)
    {
        var current = e.Source as Control;

        while (current != null)
        {
            if (current is ListBox listBox
                && listBox.ItemsSource == bank?.Scenes)
            {
                return listBox;
            }

            // Walks visual parents, unlike GetScene, which walks logical parents.
            current = current.GetVisualParent() as Control;
        }

        return null;
    }

    /// <summary>
    /// Generate the first "Scene N" name not yet used in the selected bank.
    /// </summary>
    public string GenerateUniqueSceneName()
    {
        // Returns the lowest free number. With "Scene 1" and "Scene 3" present, the result is
        // "Scene 2". It checks the selected bank, not this control's bank.
        int i = 1;
        string sceneName = "";
        while(true)
        {
            sceneName = "Scene " + i;
            bool found = false;
            foreach (SceneItem scene in AppContext.SelectedBank.Scenes)
            {
                if (scene.Name == sceneName)
                {
                    found = true;
                    break;
                }
            }

            if (!found) break; 
            i++;
        }
        
        return sceneName;
    }

    public override void UpdateControls()
    {
        // Nothing to do for banks
    }

    /// <summary>
    /// Clear the scene selection when the bank area is clicked in edit mode.
    /// </summary>
    /// <param name="e"></param>
    protected override void OnPointerPressed(PointerPressedEventArgs e)
    {
        base.OnPointerPressed(e);

        using (LockManager.Instance.WriteLock())
        {
            if (!AppContext.EditMode)
                return;

            // Deselect any selected scene within the selected bank.
            this.WindowContext.ExecuteCommand(
                 new CompositeCommand(CommandFactory.CreateUnselectBankScene(),
                     new SceneSelector(-1, 0, false, true, false),
                    true, "Unselect scene"), false);
        }
    }

    private void offScene_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            this.WindowContext.ExecuteCommand(
                 new CompositeCommand(CommandFactory.CreateUnselectBankScene(),
                    new SceneSelector(-1, 0, false, true, false),
                    true, "Unselect scene"), false);
        }
    }

    internal void scene_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        using (LockManager.Instance.WriteLock())
        {
            PointerPoint p = e.GetCurrentPoint(this);
            // A right press opens the editor only in edit mode. Outside edit mode it does nothing.
            if (p.Properties.IsRightButtonPressed)
            {
                if (!AppContext.EditMode)
                    return;

                SceneItem? rscene = GetScene(sender as Visual);
                OpenSceneWindow(rscene);
                return;
            }

            p = e.GetCurrentPoint(this);
            if (p.Properties.IsLeftButtonPressed)
            {
                SceneItem? scene = GetScene(sender as Visual);

                // A press on empty space or the Off tile only deselects, and only when something
                // is selected. Otherwise it does nothing.
                if (scene == null || scene == OffScene.GetInstance())
                {
                    if (AppContext.SelectedScene != null)
                    {
                        // Deselect any selected scene within the selected bank.
                        this.WindowContext.ExecuteCommand(new UnselectScene(), false);
                        pressedEventArg = e;
                        return;
                    }
                }
                else
                {
                    int address = bank!.IndexOfScene(scene);
                    int bankIndex = AppContext.Workspace!.WEBanks!.Banks.IndexOf(bank);

                    // Selection is issued again when the same scene object is selected in another
                    // bank.
                    if (AppContext.SelectedScene != scene || AppContext.SelectedScene.Bank != bank)
                    {
                        this.WindowContext.ExecuteCommand(
                            new CompositeCommand(CommandFactory.CreateUnselectBankScene(),
                                new SceneSelector(address, bankIndex, false, true, false),
                                true, "Select " + scene.Name), false);
                    }

                    // Remember the press so a drag can be initiated later.
                    if (scene is LedStripScene || scene is VideoScene || scene is PlaybackScene || scene is MultiScene)
                    {
                        // PlaybackScene tiles can be dragged, although OpenSceneWindow opens no
                        // editor for them.
                        pressedEventArg = e;
                    }
                }
            }
        }
    }

    private void scene_PointerMoved(object? sender, PointerEventArgs e)
    {
        PointerPoint p;
        DataObject? dataObject = null;
        using (LockManager.Instance.WriteLock())
        {
            // Drag reordering starts only in edit mode. Outside it, the press is still recorded
            // but never turns into a drag.
            if (!AppContext.EditMode)
                return;

            p = e.GetCurrentPoint(this);
            // A drag needs a press remembered by scene_PointerPressed. Clearing it below ensures
            // one press starts at most one drag.
            if (!p.Properties.IsLeftButtonPressed ||
                pressedEventArg == null)
                return;

            // It seems that the pointer position is relative to the MainWindow, not to the BankUC.
            // It was not picking up the right scene when the window was resized.
            var point = GUIUtils.GetPosition(e, this);
            var origPoint = GUIUtils.GetPosition(pressedEventArg, this);

            // Small movements below MouseSensitivity stay clicks.
            if (GUIUtils.Distance(point, origPoint) < this.WindowContext.MouseSensitivity) return;

            dataObject = new DataObject();

            using (LockManager.Instance.WriteLock())
            {
                if (!ApplicationController.GetInstance().Context.IsSomeSceneSelected)
                    return;

                // The payload is the selected scene's address, which scene_PointerPressed has just
                // set to the pressed tile. The drop handlers compare its BankIndex with their own
                // bank.
                SceneAddress address = ApplicationController.GetInstance().Context.SelSceneAddress;
                dataObject.Set(DataFormats.Text, System.Text.Json.JsonSerializer.Serialize(address));
            }
        }

        if (dataObject != null)
        {
            // Cleared before the drag starts, so moves during the drag cannot start a second one.
            pressedEventArg = null;
            // The drag starts after the lock is released. The drag-over and drop handlers take the
            // lock again themselves.
            DragDrop.DoDragDrop(e, dataObject, DragDropEffects.Move | DragDropEffects.Copy);
        }
    }

    /// <summary>
    /// Highlight the scene item under a scene-reorder drag.
    /// </summary>
    private void scenesReorder_DragOver(object? sender, DragEventArgs e)
    {
        // In non-edit mode scene drop reordering is disabled.
        if (!AppContext.EditMode)
            return;

        var targetControl = sender as Control;

        if (targetControl == null)
            return;

        // Validate the drag position manually; return if out of bounds
        Point p = e.GetPosition(targetControl);
        var bounds = targetControl.Bounds;

        // Outside the bounds, the highlight is cleared without marking the event handled, so
        // OnDragOver goes on to the file check.
        if (p.X < 0 || p.Y < 0 || p.X > bounds.Width || p.Y > bounds.Height)
        {
            SetDragOverItem(null);
            return;
        }

        // Accept reorder drags only for this bank.
        if (!e.Data.Contains(DataFormats.Text))
            return;

        var textVal = e.Data.GetText();

        if (string.IsNullOrEmpty(textVal))
            return;

        // Avalonia fires DragOver at a high rate during a drag — often many times per
        // pixel of movement. The text payload (our JSON address) is constant for the
        // entire drag, so parse it only the first time we see this drag; reuse the
        // result for the rest of the same drag. The remaining per-frame work is just
        // a hit-test and a SetDragOverItem call (which early-outs when the target
        // hasn't changed). Drop still revalidates the address, so this is safe.
        SceneAddress addr;

        // The cache key is the whole payload text, so a later drag of the same scene reuses the
        // parsed address too.
        if (_scenesReorderLastDragText == textVal)
        {
            addr = _scenesReorderLastAddr;
        }
        else
        {
            try
            {
                addr = JsonSerializer.Deserialize<SceneAddress>(textVal);
            }
            catch
            {
                addr = SceneAddress.Unset;
            }

            // A payload that failed to parse is cached as Unset as well, so later frames reject it
            // without parsing it again.
            _scenesReorderLastDragText = textVal;
            _scenesReorderLastAddr = addr;
        }

        if (addr == SceneAddress.Unset)
        {
            return;
        }

        // The bank check runs on every frame because the cached address doesn't depend on which
        // bank is under the pointer.
        int address = AppContext.Workspace!.WEBanks!.Banks.IndexOf(bank!);
        if (addr.BankIndex != address)
        {
            return;
        }

        // Hit-test the topmost sub-item under the pointer and highlight the enclosing
        // ListBoxItem.
        var hit = targetControl.InputHitTest(p) as Visual;
        var targetItem = GetListBoxItem(hit);

        SetDragOverItem(targetItem);
        // Handled is set only once a reorder drag is accepted. Any other drag falls through to the
        // file handling in OnDragOver.
        e.DragEffects = DragDropEffects.Move;
        e.Handled = true;
    }

    private void scenesReorder_DragLeave(object? sender, DragEventArgs e)
    {
        SetDragOverItem(null);
    }

    /// <summary>
    /// Reorder scene within the bank. Dragging scene by itself
    /// does not do anything. It is a drop on a list
    /// within the same bank containing at least one scene.
    /// </summary>
    private void scenesReorder_Drop(object? sender, DragEventArgs e)
    {
        try
        {
            using (LockManager.Instance.WriteLock())
            {
                if (!AppContext.EditMode)
                    return;

                if (!e.Data.Contains(DataFormats.Text))
                    return;

                SceneAddress addr = SceneAddress.Unset;
                try
                {
                    // The payload is parsed again on drop rather than taken from the DragOver
                    // cache.
                    addr = JsonSerializer.Deserialize<SceneAddress>(e.Data.GetText()!);
                }
                catch
                {
                    addr = SceneAddress.Unset;
                }

                if (addr == SceneAddress.Unset)
                {
                    return;
                }

                // Guard: the drag originated in a different bank (or a non-bank widget) — bail out.
                int address = AppContext.Workspace!.WEBanks!.Banks.IndexOf(bank!);
                // Rejects payloads from another bank, and any payload when this bank is not in the
                // workspace list, because IndexOf then yields -1.
                if (addr.BankIndex != address)
                {
                    return;
                }

                SceneItem? sceneFrom = bank!.Scenes[addr.SceneIndex];
                if (sceneFrom == null || sceneFrom == OffScene.GetInstance())
                    return;

                var control = sender as Control;
                if (control == null)
                    return;

                // Resolve the drop target with InputHitTest + GetListBoxItem (walk-up from
                // the exact visual under the pointer) rather than ListBox.SelectedItem,
                // which only reflects the currently selected item.
                Point point = e.GetPosition(control);
                var hit = control.InputHitTest(point) as Visual;
                var targetItem = GetListBoxItem(hit);
                SceneItem? sceneTo = targetItem?.DataContext as SceneItem;
                // The Off tile is never a valid source or target for a move.
                if (sceneTo == null || sceneTo == OffScene.GetInstance())
                    return;

                // Indices here are positions within this bank. When moving forward the move target
                // is one past destGlobal, because the selector that follows expects the scene to
                // sit at destGlobal afterwards. With scenes 0 to 4, dragging 1 onto 3 moves to 4
                // and then selects 3, while dragging 3 onto 1 moves to 1 and selects 1.
                int sourceGlobal = bank!.IndexOfScene(sceneFrom);
                int destGlobal = bank!.IndexOfScene(sceneTo);

                // A drop on the dragged tile itself does nothing and adds no undo step.
                if (sourceGlobal == -1 || destGlobal == -1 || sourceGlobal == destGlobal)
                    return;

                // Unselect, move the scene and select it at its new position,
                // all as a single undo step.
                this.WindowContext.ExecuteCommand(
                    new CompositeCommand(
                        // unselect
                        new SceneSelector(SceneAddress.Unset, false, true, false),
                        // move
                        new MoveSceneAction(new SceneAddress(sourceGlobal, address), new SceneAddress(sourceGlobal < destGlobal ? destGlobal + 1 : destGlobal, address)),
                        // select moved scene
                        new SceneSelector(new SceneAddress(destGlobal, address), false, true, false),
                        true, "Move scene"),
                    true);

                // Stop propagation so the outer drop handlers don't process this drop again.
                e.Handled = true;
            }
        }
        finally
        {
            // Runs on every path, including the early returns, so no tile keeps the drag highlight
            // after a drop.
            SetDragOverItem(null);
        }
    }

    private void editButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            SceneItem? scene = GetScene(sender as Visual);

            if (scene == null) return;

            OpenSceneWindow(scene);
        }
    }

    private void deleteButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using (LockManager.Instance.WriteLock())
        {
            SceneItem? scene = GetScene(sender as Visual);

            int address = bank!.IndexOfScene(scene!);

            // The scene name is read while the command is built, before removal, so the undo label
            // keeps the removed scene's name.
            this.WindowContext.ExecuteCommand(
                new CompositeCommand(
                        CommandFactory.CreateUnselectBankScene(),
                        CommandFactory.CreateUnselectBankSceneWithOff(new SceneAddress(address, AppContext.SelBankIndex)),
                        new SceneSelector(-1, 0, false, true, false),
                        CommandFactory.CreateSelectBankSceneWithOff(new SceneAddress(address, AppContext.SelBankIndex)),
                        new SceneIndexCommand(address),
                        true, "Remove " + bank.Scenes[address].Name), true);
        }
    }
    
    private void OpenSceneWindow(SceneItem? scene)
    {
        int address = bank!.IndexOfScene(scene!);

        // Select scene
        if (AppContext.SelectedScene != scene)
        {
            this.WindowContext.ExecuteCommand(
                new CompositeCommand(CommandFactory.CreateUnselectBankScene(), new SceneSelector(address, 0, false, true, false), true, "Select " + scene!.Name),
                false);
        }

        var mainWindow = this.ParentWindow;

        // Only strip, video and multi scenes open an editor. Any other scene kind is only
        // selected.
        if (scene is LedStripScene strip)
        {
            var stripWindow = new StripSceneWindow(strip);
            stripWindow.OpenDialog(mainWindow!, true);
            stripWindow.SceneSaved += SceneWindow_Saved;
        }
        else if (scene is VideoScene vScene)
        {
            var videoWindow = new VideoSceneWindow(vScene);
            videoWindow.OpenDialog(mainWindow!, true);
            videoWindow.SceneSaved += SceneWindow_Saved;
        }
        else if (scene is MultiScene mScene)
        {
            var multiSceneWindow = new MultiSceneWindow(mScene, "Multi scene");
            multiSceneWindow.OpenDialog(mainWindow!, true);
            multiSceneWindow.SceneSaved += SceneWindow_Saved;
        }
    }

    private void SceneWindow_Saved(SceneAddress sceneAddress, SceneItem origScene, SceneItem newScene)
    {
        using (LockManager.Instance.WriteLock())
        {
            ApplicationController.GetInstance().Context.MainOpenedWindow.OnSceneChanged(sceneAddress, origScene, newScene);
        }
    }

    private SceneItem? GetScene(StyledElement? item)
    {
        while (item != null && item is not ListBoxItem)
        {
            // Climbs logical parents until a ListBoxItem. Returns null if the element isn't inside
            // one.
            item = item.Parent;
        }

        var lbItem = item as ListBoxItem;

        if (lbItem == null)
            return null;

        SceneItem? scene = lbItem.DataContext as SceneItem;

        return scene;
    }

    /// <summary>
    /// Walk the visual tree upward from the given visual and return the first
    /// ListBoxItem encountered (or null). Used with InputHitTest to locate the
    /// item actually under a drag pointer, rather than relying on ListBox.SelectedItem
    /// which only tracks the already-focused item.
    /// </summary>
    private ListBoxItem? GetListBoxItem(StyledElement? item)
    {
        // InputHitTest returns the innermost visual under the pointer, so the walk climbs to the
        // enclosing item.
        while (item != null && item is not ListBoxItem)
        {
            item = item.Parent;
        }

        return item as ListBoxItem;
    }

    /// <summary>
    /// Swap which ListBoxItem carries the "lssDragOver" highlight class. Setting the
    /// same item back-to-back is a no-op; passing null clears the current highlight.
    /// </summary>
    private void SetDragOverItem(ListBoxItem? item)
    {
        // DragOver calls this on every frame, so the same item returns early without touching
        // Classes.
        if (ReferenceEquals(dragOverItem, item))
            return;

        if (dragOverItem != null)
            dragOverItem.Classes.Remove("lssDragOver");

        dragOverItem = item;

        if (dragOverItem != null)
            dragOverItem.Classes.Add("lssDragOver");
    }
}
