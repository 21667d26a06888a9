/*
 * Shows the scenes of one scene bank in a list box and turns pointer and drag-and-drop input into
 * undoable scene commands. A left press on a scene selects it and is stored in pressedEventArg.
 * Once the pointer moves far enough, scene_PointerMoved starts a drag carrying the selected
 * scene's address as JSON text. The drag handlers route that text to the reorder methods, which
 * highlight the target item through dragOverItem and move the scene on drop. Files dropped from
 * outside are imported as a video batch or as new image scenes. Most handlers take the LockManager
 * write lock before touching application state.
 */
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
using LSS.Data.Scenes.MultiScenes;
using LSS.Data.Scenes.VideoScenes;
using LSS.Data.Scenes.VideoScenes.ImageGenerators;
using LSS.GUI.StripScenes;
using LSS.GUI.VideoScenes;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;

namespace LSS.GUI.MainWindow;

public partial class BankUC : ChildWidget
{
  /// <summary>
  /// The item that currently carries the "lssDragOver" style class. Only SetDragOverItem changes
  /// it, so at most one item is highlighted at a time.
  /// </summary>
  private ListBoxItem? dragOverItem;

  /// <summary>
  /// Tracks mouse movements when left button is pressed, but mouse is not dragging yet.
  /// </summary>
  private PointerPressedEventArgs? pressedEventArg;
  /// <summary>
  /// Together with the next field, caches the last drag text and the key parsed from it, so
  /// repeated DragOver events for the same drag skip JSON parsing. Text that fails to parse is
  /// cached as Unset.
  /// </summary>
  private SceneKey _scenesReorderLastAddr = SceneKey.Unset;
  private string? _scenesReorderLastDragText;
  /// <summary>
  /// Direct property so Bank can be bound; reads and writes go through the Bank accessor.
  /// </summary>
  public static readonly DirectProperty<BankUC, SceneBank?> BankProperty = AvaloniaProperty.RegisterDirect<BankUC, SceneBank?>(
    nameof(Bank), o => o.Bank,
    (o, v) => o.Bank = v);
  private SceneBank? bank;

  /// <summary>
  /// In design mode a sample bank with three strip scenes is built before InitializeComponent.
  /// </summary>
  public BankUC() {
    using (LockManager.Instance.WriteLock()) {
      if (Design.IsDesignMode) {
        bank = new SceneBank { Name = "Bank 1" };
        for (var i = 1; i <= 3; i++)
          bank.AddScene(new StripScene2 { Name = "Scene " + i });
      }

      InitializeComponent();
    }

    // handledEventsToo is true, so these handlers still run when a child has already marked the
    // drag event handled.
    AddHandler(DragDrop.DragOverEvent, OnDragOver, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
    AddHandler(DragDrop.DropEvent, OnDrop, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
    AddHandler(DragDrop.DragLeaveEvent, OnDragLeave, RoutingStrategies.Direct | RoutingStrategies.Bubble, true);
  }

  public MainWindow MainWindow => (MainWindow)ParentWindow!;

  public SceneBank? Bank {
    get => bank;
    set {
      // Assigning the same bank returns early and raises no change notification.
      if (bank == value) return;
      SetAndRaise(BankProperty, ref bank, value);
    }
  }

  /// <summary>
  /// Scene reordering is tried first, with the sender and then with the list box found above the
  /// event source. File checks run only when neither reorder call marked the event handled.
  /// </summary>
  private void OnDragOver(object? sender, DragEventArgs e) {
    // Some Avalonia builds use a single tunneled DragOver event, while others may
    // deliver child/parent passes through BubbleEvent. Handle reorder in the known
    // listbox source directly too, so scene drops do not depend on RoutedEvent equality.
    if (sender is ListBox sourceBankScenesListBox && sourceBankScenesListBox.ItemsSource == bank?.Scenes) {
      scenesReorder_DragOver(sourceBankScenesListBox, e);
      if (e.Handled) return;
    }

    var bankScenesListBox = GetBankScenesListBoxFromEvent(e);
    if (bankScenesListBox != null) {
      scenesReorder_DragOver(bankScenesListBox, e);
      if (e.Handled) return;
    }

    if (e.Data.Contains(DataFormats.Files)) {
      var files = e.Data.GetFileNames();
      if (files != null)
        foreach (var f in files) {
          // Lowercased, so ".MP4" counts as video. A file with no extension gets an empty string
          // and falls into the None branch.
          var ext = Path.GetExtension(f)?.ToLower();

          if (ext is ".avi" or ".mp4" or ".mov" or ".mpg" or ".mjpeg") {
            e.DragEffects = DragDropEffects.Copy;
          }
          else if (ext is ".bmp" or ".jpg" or ".jpeg" or ".png") {
            e.DragEffects = DragDropEffects.Copy;
          }
          else {
            // One unsupported file rejects the whole set. A mix such as a.mp4 plus b.png still
            // shows Copy here, but OnDrop ignores that mix.
            e.DragEffects = DragDropEffects.None;
            break;
          }
        }
    }
  }

  private async void OnDrop(object? sender, DragEventArgs e) {
    if (sender is ListBox sourceBankScenesListBox && sourceBankScenesListBox.ItemsSource == bank?.Scenes) {
      scenesReorder_Drop(sourceBankScenesListBox, e);
      if (e.Handled) return;
    }

    var bankScenesListBox = GetBankScenesListBoxFromEvent(e);
    if (bankScenesListBox != null) {
      scenesReorder_Drop(bankScenesListBox, e);
      if (e.Handled) return;
    }

    if (e.Data.Contains(DataFormats.Files)) {
      using (LockManager.Instance.WriteLock()) {
        // A null file list returns without any change.
        var files = e.Data.GetFileNames()?.ToList();
        if (files == null) return;

        var videoExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
          { ".avi", ".mp4", ".mov", ".mpg", ".mjpeg" };
        var imageExtensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
          { ".bmp", ".jpg", ".jpeg", ".png" };

        // Extensions keep their dot and the sets ignore case. An empty file list makes both All
        // checks true, so the video branch runs with an empty list.
        var fileExtensions = files.Select(f => Path.GetExtension(f)).ToList();
        bool allVideos = fileExtensions.All(ext => videoExtensions.Contains(ext));
        bool allImages = fileExtensions.All(ext => imageExtensions.Contains(ext));

        if (!allVideos && !allImages) {
          return;
        }

        if (allVideos) {
          List<string> validFiles = new List<string>(files);
          // Videos go to the task machine as one batch action; no scenes are created here.
          ApplicationHost.GetInstance().TaskMachine.Execute(new MjpegBatchAction(validFiles));
        } else if (allImages) {
          // New scenes are appended to the selected bank: with 4 scenes there, the first image
          // goes to index 4, the next to 5, and so on.
          SceneKey sceneAddr = new SceneKey(
            (AppContext.SelectedBank.Scenes.Count), AppContext.SelBankIndex);

          var cmd = new MultiCommand2();

          // Keeps the first new index for the selection and for the second pass below.
          SceneKey sa = sceneAddr;

          foreach (var filePath in files) {
            var sceneName = Path.GetFileNameWithoutExtension(filePath);

            // For each file, a nested command inserts a VideoScene named after the file, adds one
            // image element, and sets that element's image path at element index 0.
            cmd.AddCommand(new MultiCommand2(
              new InsertSceneAction(sceneAddr, new VideoScene() {
                Name = sceneName,
              }),
              new AddVideoElementAction(sceneAddr,
                new SceneElement() {
                  ImageGenerator = new IGImages()
                }),
              new SetImagePathCommand(sceneAddr, 0, filePath),
              true, "")
            );

            sceneAddr.SceneIndex += 1;
          }

          // All inserts and the selection of the first new scene run as a single command labelled
          // "Insert images".
          ApplicationHost.GetInstance().ExecuteCommand(
            new MultiCommand2(cmd, new SelectSceneAction3(sa.SceneIndex, 0, false, true, false), true, "Insert images"),
            ActionKind.None, true, false);

          // Resets to the first new index so the aspect-ratio pass visits the same scenes in the
          // same order.
          sceneAddr = sa;

          foreach (var filePath in files) {
            WindowContext.ExecuteCommand(
              LSS.GUI.VideoScenes.IGUC.GenerateCommandForApplyingImageAspectRatio(sceneAddr, 0), true);
            WindowContext.MergeTwoLastCommands(); // To avoid intermediate undo steps
            sceneAddr.SceneIndex += 1;
          }
        }
      }
    }
  }

  /// <summary>
  /// Only a leave event whose sender is this bank's list box clears the highlight.
  /// </summary>
  private void OnDragLeave(object? sender, DragEventArgs e) {
    if (sender is ListBox sourceBankScenesListBox && sourceBankScenesListBox.ItemsSource == bank?.Scenes) {
      scenesReorder_DragLeave(sourceBankScenesListBox, e);
    }
  }

  /// <summary>
  /// Walks up the visual tree from the event source to the list box bound to this bank's Scenes.
  /// Returns null when the event started outside it.
  /// </summary>
  private ListBox? GetBankScenesListBoxFromEvent(DragEventArgs e) {
    var item = e.Source as Control;
    if (item == null) return null;
    while (item != null) {
      if (item is ListBox listBox && listBox.ItemsSource == bank?.Scenes) return listBox;

      item = item.GetVisualParent<Control>();
    }

    return null;
  }

  /// <summary>
  /// Tries "Scene 1", "Scene 2", and so on against the selected bank. With "Scene 1" and "Scene 3"
  /// present, it returns "Scene 2". SelectedBank must not be null.
  /// </summary>
  public string GenerateUniqueSceneName() {
    var i = 1;
    string sceneName = "";
    while (true) {
      sceneName = "Scene " + i;
      var exists = false;
      foreach (var scene2 in AppContext.SelectedBank!.Scenes)
        if (scene2.Name == sceneName) {
          exists = true;
          break;
        }

      if (!exists) break;

      i++;
    }

    return sceneName;
  }

  public override void UpdateControls() {
  }


  /// <summary>
  /// In edit mode, a press on the control's background stops playback and clears the selection in
  /// one command.
  /// </summary>
  protected override void OnPointerPressed(PointerPressedEventArgs e) {
    base.OnPointerPressed(e);

    using (LockManager.Instance.WriteLock()) {
      if (!AppContext.EditMode) return;

      // Unselect scene (when user clicks outside scenes)
      var cmd = new MultiCommand2(
        SceneCommandFactory.CreateStopPlaybackCommands(),
        new SelectSceneAction3(-1, 0, false, true, false),
        true, "Unselect scene");

      WindowContext.ExecuteCommand(cmd, false);
    }
  }

  /// <summary>
  /// Same unselect command as OnPointerPressed, but without the edit-mode check.
  /// </summary>
  private void offScene_PointerPressed(object? sender, PointerPressedEventArgs e) {
    using (LockManager.Instance.WriteLock()) {
      // clear any selected scene
      WindowContext.ExecuteCommand(
        new MultiCommand2(
          SceneCommandFactory.CreateStopPlaybackCommands(),
          new SelectSceneAction3(-1, 0, false, true, false),
          true, "Unselect scene"), false);
    }
  }

  /// <summary>
  /// Handle Scene Click/Right click event.
  /// Open edit window for selected scene on right click.
  /// Remembers pointed when pressed to handle drag operation
  /// </summary>
  internal void scene_PointerPressed(object? sender, PointerPressedEventArgs e) {
    // A right press opens the editor, in edit mode only. A left press on the Off scene or outside
    // any item unselects the current scene. A left press on a real scene selects it and may arm a
    // drag.
    using (LockManager.Instance.WriteLock()) {
      var p = e.GetCurrentPoint(this);

      // Handle right mouse click
      if (p.Properties.IsRightButtonPressed) {
        // Open scene editor only in edit Mode
        if (!AppContext.EditMode)
          return;

        var scene = GetScene(sender as Visual);
        OpenSceneWindow(scene);
        return;
      }

      p = e.GetCurrentPoint(this);
      if (p.Properties.IsLeftButtonPressed) {
        var scene = GetScene(sender as Visual);

        if (scene == null || scene == OffScene.GetInstance()) {
          if (AppContext.SelectedScene != null) {
            // Unselect scene if user clicks the 'Off' scene
            WindowContext.ExecuteCommand(new UnselectScene(), false);
            pressedEventArg = e;
            return;
          }
        }
        else {
          // Scene and bank indices locate the scene for the selection command.
          var sceneIndex = bank!.IndexOfScene(scene);
          var bankIndex = AppContext.Workspace.WEBanks.Banks.IndexOf(bank);

          // The command is issued only for a different scene or a different bank, so clicking the
          // selected scene again does not stop playback.
          if (AppContext.SelectedScene != scene || AppContext.SelectedScene.Bank != bank) {
            // Select scene
            var cmd = new MultiCommand2(SceneCommandFactory.CreateStopPlaybackCommands(),
              new SelectSceneAction3(sceneIndex, bankIndex, false, true, false),
              true, "Select " + scene.Name);

            WindowContext.ExecuteCommand(cmd, false);
          }

          // Only these scene types store the press, so any other scene type can be selected but
          // not dragged.
          if (scene is StripScene2 ||
              scene is VideoScene ||
              scene is PixelScene ||
              scene is MultiScene
             ) // Keep information for start handling drag-and-drop
            pressedEventArg = e;
        }
      }
    }
  }

  /// <summary>
  /// A drag starts only in edit mode, with the left button held, after a stored press, and once the
  /// pointer has moved at least MouseSensitivity from that press.
  /// </summary>
  private void scene_PointerMoved(object? sender, PointerEventArgs e) {
    DataObject? dragData = null;
    using (LockManager.Instance.WriteLock()) {
      if (!AppContext.EditMode) return;

      var p = e.GetCurrentPoint(this);
      if (!p.Properties.IsLeftButtonPressed ||
          pressedEventArg == null) return;

      var pCurr = GUIUtils.GetPosition(e, this);
      var pPressed = GUIUtils.GetPosition(pressedEventArg, this);
      if (GUIUtils.Distance(pCurr, pPressed) < WindowContext.MouseSensitivity) return;

      dragData = new DataObject();

      using (LockManager.Instance.WriteLock()) {
        // Save active scene index to dragData
        var app = ApplicationHost.GetInstance();
        // Returning here leaves the whole method, so no drag starts even though dragData was
        // created.
        if (!app.Context.IsSomeSceneSelected) return;
        var sceneAddr = app.Context.SelSceneAddress;
        // The payload is the currently selected scene's address, which the press handler has just
        // set to the pressed scene.
        dragData.Set(DataFormats.Text, JsonSerializer.Serialize(sceneAddr));
      }
    }

    if (dragData != null) {
      // Cleared before starting, so further moves need a new press. DoDragDrop is called after the
      // lock is released.
      pressedEventArg = null;
      DragDrop.DoDragDrop(e, dragData, DragDropEffects.Copy | DragDropEffects.Move);
    }
  }

  private void scenesReorder_DragOver(object? sender, DragEventArgs e) {
    if (!AppContext.EditMode) return;

    if (sender is not Control listBox) return;

    var p = e.GetPosition(listBox);
    // Outside the list box bounds the highlight is removed.
    if (p.X < 0 || p.Y < 0 || p.X > listBox.Bounds.Width || p.Y > listBox.Bounds.Height) {
      SetDragOverItem(null);
      return;
    }

    if (!e.Data.Contains(DataFormats.Text))
      return;
    string? txtData = e.Data.GetText();

    if (string.IsNullOrEmpty(txtData))
      return;

    SceneKey sceneAddr = SceneKey.Unset;

    if (_scenesReorderLastDragText == txtData) {
      sceneAddr = _scenesReorderLastAddr;
    }
    else {
      try {
        sceneAddr = JsonSerializer.Deserialize<SceneKey>(txtData)!;
      }
      catch {
        sceneAddr = SceneKey.Unset;
      }

      _scenesReorderLastDragText = txtData;
      _scenesReorderLastAddr = sceneAddr;
    }

    if (sceneAddr == SceneKey.Unset) return;

    var bankIndex = AppContext.Workspace.WEBanks.Banks.IndexOf(bank);

    // Only scenes from this bank are accepted; a scene address from another bank leaves the event
    // unhandled.
    if (sceneAddr.BankIndex != bankIndex) return;

    var hitVisual = listBox.InputHitTest(p) as Visual;
    var item = GetListBoxItem(hitVisual);
    SetDragOverItem(item);

    // Handled with Move, so OnDragOver skips its file checks.
    e.DragEffects = DragDropEffects.Move;
    e.Handled = true;
  }

  private void scenesReorder_DragLeave(object? sender, DragEventArgs e) {
    SetDragOverItem(null);
  }

  /// <summary>
  /// Re-parses the payload, then moves the dragged scene onto the item under the pointer. The
  /// finally block clears the highlight on every exit, including the early returns.
  /// </summary>
  private void scenesReorder_Drop(object? sender, DragEventArgs e) {
    try {
      using (LockManager.Instance.WriteLock()) {
        if (!AppContext.EditMode) return;

        if (!e.Data.Contains(DataFormats.Text)) return;

        SceneKey sa = SceneKey.Unset;
        try {
          sa = JsonSerializer.Deserialize<SceneKey>(e.Data.GetText()!)!;
        }
        catch {
          sa = SceneKey.Unset;
        }

        if (sa == SceneKey.Unset)
          return;

        var bankIndex = AppContext.Workspace.WEBanks.Banks.IndexOf(bank);
        if (sa.BankIndex != bankIndex) return;

        var scene = bank!.Scenes[sa.SceneIndex];
        if (scene == null || scene == OffScene.GetInstance()) return;

        if (sender is not Control listBox) return;

        var p = e.GetPosition(listBox);
        var hitVisual = listBox.InputHitTest(p) as Visual;
        var item = GetListBoxItem(hitVisual!);
        var data = item?.DataContext as Scene;

        if (data == null || data == OffScene.GetInstance()) return;

        // Move scene drag-n-drop
        var dragIndex = bank.IndexOfScene(scene);
        var targetIndex = bank.IndexOfScene(data);

        // An unknown scene or a drop on the same scene does nothing.
        if (dragIndex == -1 || targetIndex == -1 ||
            dragIndex == targetIndex) return;

        // Dragging index 1 onto 3 passes destination 4, while dragging 3 onto 1 passes 1.
        // Selection is cleared first, and targetIndex is selected last, within one "Move scene"
        // command.
        WindowContext.ExecuteCommand(
          new MultiCommand2(
            new SelectSceneAction3(SceneKey.Unset, false, true, false),
            new MoveSceneCommand(new SceneKey(dragIndex, bankIndex),
              new SceneKey(dragIndex < targetIndex ? targetIndex + 1 : targetIndex, bankIndex)),
            new SelectSceneAction3(new SceneKey(targetIndex, bankIndex), false, true, false),
            true, "Move scene"), true);

        e.Handled = true;
      }
    }
    finally {
      SetDragOverItem(null);
    }
  }

  /// <summary>
  /// Opens the editor for the item that contains the button, without an edit-mode check.
  /// </summary>
  private void editButton_OnClick(object? sender, RoutedEventArgs args) {
    using (LockManager.Instance.WriteLock()) {
      Scene? scene = GetScene(sender as Visual);
      OpenSceneWindow(scene!);
    }
  }

  /// <summary>
  /// Stops playback, removes the scene's dependent entries, clears the selection, refreshes, then
  /// removes the scene, all as one undoable command. The key uses AppContext.SelBankIndex rather
  /// than this control's bank index.
  /// </summary>
  private void deleteButton_OnClick(object? sender, RoutedEventArgs args) {
    using (LockManager.Instance.WriteLock()) {
      Scene? scene = GetScene(sender as Visual);
      var num = bank!.IndexOfScene(scene!);
      var cmd = new MultiCommand2(
        SceneCommandFactory.CreateStopPlaybackCommands(),
        SceneCommandFactory.CreateRemoveSceneCommands(new SceneKey(num, AppContext.SelBankIndex)),
        new SelectSceneAction3(-1, 0, false, true, false),
        SceneCommandFactory.CreateShowUpdateCommands(new SceneKey(num, AppContext.SelBankIndex)),
        new RemoveSceneCommand(num),
        true, "Remove " + bank.Scenes[num].Name);

      WindowContext.ExecuteCommand(cmd, true);
    }
  }

  /// <summary>
  /// Selects the scene first if it is not already selected, then opens the dialog for its type.
  /// Scene types without a matching branch, such as PixelScene, open nothing. SceneSaved is
  /// subscribed after OpenDialog returns.
  /// </summary>
  private void OpenSceneWindow(Scene scene) {
    var num = bank!.IndexOfScene(scene);
    if (AppContext.SelectedScene != scene) {
      var cmd = new MultiCommand2(SceneCommandFactory.CreateStopPlaybackCommands(),
        new SelectSceneAction3(num, 0, false, true, false),
        true, "Select " + scene.Name);

      WindowContext.ExecuteCommand(cmd, false);
    }

    var window = ParentWindow!;

    if (scene is StripScene2) {
      var strip = scene as StripScene2;
      var stripSceneWindow = new StripSceneWindow(strip!);
      stripSceneWindow.OpenDialog(window, true);
      stripSceneWindow.SceneSaved += SceneWindow_Saved;
    }
    else if (scene is VideoScene) {
      var vscene = scene as VideoScene;
      var videoSceneWindow = new VideoSceneWindow(vscene!);
      videoSceneWindow.OpenDialog(window, true);
      videoSceneWindow.SceneSaved += SceneWindow_Saved;
    }
    else if (scene is MultiScene) {
      var mscene = scene as MultiScene;
      var multiSceneWindow = new LSS.GUI.MultiScenes.MultiSceneWindow(mscene!, "Multi scene");
      multiSceneWindow.OpenDialog(window, true);
      multiSceneWindow.SceneSaved += SceneWindow_Saved;
    }
  }

  /// <summary>
  /// Passes the saved scene to the main opened window under the write lock.
  /// </summary>
  private void SceneWindow_Saved(SceneKey sceneAddress, Scene origScene, Scene newScene) {
    using (LockManager.Instance.WriteLock()) {
      ApplicationHost.GetInstance().Context.MainOpenedWindow.OnSceneChanged(sceneAddress, origScene, newScene);
    }
  }

  /// <summary>
  /// Walks the logical Parent chain to the nearest ListBoxItem. Returns null when there is none or
  /// when its DataContext is not a Scene.
  /// </summary>
  private Scene? GetScene(StyledElement item) {
    while (item != null && item is not ListBoxItem) {
      item = item.Parent!;
    }

    if (item is not ListBoxItem litem) return null;

    var data = litem.DataContext as Scene;
    return data;
  }

  /// <summary>
  /// Same walk as GetScene, but returns the item itself.
  /// </summary>
  private ListBoxItem? GetListBoxItem(StyledElement item) {
    while (item != null && item is not ListBoxItem) {
      item = item.Parent!;
    }

    return item as ListBoxItem;
  }

  /// <summary>
  /// Moves the style class from the old item to the new one; passing the current item does nothing.
  /// </summary>
  private void SetDragOverItem(ListBoxItem? item) {
    if (dragOverItem == item)
      return;

    if (dragOverItem != null)
      dragOverItem.Classes.Remove("lssDragOver");

    dragOverItem = item;

    if (dragOverItem != null)
      dragOverItem.Classes.Add("lssDragOver");
  }
}
