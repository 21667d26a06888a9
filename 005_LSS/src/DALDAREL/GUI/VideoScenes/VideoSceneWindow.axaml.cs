/*
 * Hosts the editor window for a video scene, where layers can be cut, copied, pasted and deleted,
 * edits undone and redone, and the scene saved or reverted. Toolbar buttons, bound commands and
 * keyboard shortcuts all funnel into the same handlers, which edit through the window context's
 * command queue so each change can be undone. The layer clipboard is held in the window itself,
 * and most edits take the shared write lock first. A clone of the scene taken at construction
 * allows reverting on close and gives the SceneSaved listeners the scene as it was before editing.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.VisualTree;
using DynamicData;
using LSS.Data.Scenes.VideoScenes;
using LSS.GUI.AnimationLibrary;
using LSS.GUI.Tools;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using NP.Ava.UniDock;
using NP.Utilities;
using ReactiveUI;

namespace LSS.GUI.VideoScenes;

public partial class VideoSceneWindow : DALDARELWindow
  {
    #region Private Fields

    /// <summary>
    /// Backing delegates for the overridden Saved and SceneSaved events, kept here so OnClosed can
    /// raise them directly.
    /// </summary>
    private DSaved? savedHandler;
    private DSceneSaved? sceneSavedHandler;

    private readonly System.Windows.Input.ICommand saveAndCloseCommand;
    private readonly System.Windows.Input.ICommand saveCommand;
    private readonly System.Windows.Input.ICommand undoCommand;
    private readonly System.Windows.Input.ICommand redoCommand;
    private readonly System.Windows.Input.ICommand cutLayerCommand;
    private readonly System.Windows.Input.ICommand copyLayerCommand;
    private readonly System.Windows.Input.ICommand pasteLayerCommand;
    private readonly System.Windows.Input.ICommand deleteLayerCommand;
    private readonly System.Windows.Input.ICommand resetCommand;
    private readonly System.Windows.Input.ICommand layout1Command;
    private readonly System.Windows.Input.ICommand layout2Command;
    private readonly System.Windows.Input.ICommand layout3Command;
    private readonly System.Windows.Input.ICommand layout4Command;
    private readonly System.Windows.Input.ICommand helpCommand;
    private readonly System.Windows.Input.ICommand aboutCommand;

    /// <summary>
    /// Window-local layer clipboard; it is set by cut and copy, read by paste, and its being
    /// non-null enables the paste button.
    /// </summary>
    private SceneElement? copiedLayer;
    /// <summary>
    /// Snapshot of the scene taken when the window opened; Revert copies it back and OnClosed
    /// passes it to SceneSaved as the pre-edit state. It stays null with the parameterless
    /// constructor, which turns off both.
    /// </summary>
    private VideoScene? origScene;
    /// <summary>
    /// Must be true for OnClosed to notify listeners; IsSceneChangedAfterSaving also reads it.
    /// </summary>
    private bool saved;

    #endregion

    #region Public Events

    /// <summary>
    /// The add and remove accessors route subscriptions into savedHandler, so the window raises the
    /// event from its own code.
    /// </summary>
    public override event DSaved? Saved
    {
      add => savedHandler += value;
      remove => savedHandler -= value;
    }

    public override event DSceneSaved? SceneSaved
    {
      add => sceneSavedHandler += value;
      remove => sceneSavedHandler -= value;
    }

    #endregion

    #region Public Properties

    public override string DefaultTitle => "Video Scene";

    public override RootDockGroup RootDockGroup => rootDockGroup;

    public System.Windows.Input.ICommand SaveAndCloseCommand => saveAndCloseCommand;

    public System.Windows.Input.ICommand SaveCommand => saveCommand;

    public System.Windows.Input.ICommand UndoCommand => undoCommand;

    public System.Windows.Input.ICommand RedoCommand => redoCommand;

    public System.Windows.Input.ICommand CutLayerCommand => cutLayerCommand;

    public System.Windows.Input.ICommand CopyLayerCommand => copyLayerCommand;

    public System.Windows.Input.ICommand PasteLayerCommand => pasteLayerCommand;

    public System.Windows.Input.ICommand DeleteLayerCommand => deleteLayerCommand;

    public System.Windows.Input.ICommand ResetCommand => resetCommand;

    public System.Windows.Input.ICommand Layout1Command => layout1Command;

    public System.Windows.Input.ICommand Layout2Command => layout2Command;

    public System.Windows.Input.ICommand Layout3Command => layout3Command;

    public System.Windows.Input.ICommand Layout4Command => layout4Command;

    public System.Windows.Input.ICommand HelpCommand => helpCommand;

    public System.Windows.Input.ICommand AboutCommand => aboutCommand;

    /// <summary>
    /// The three side panels the dock layout manages. The editor panel is not among them.
    /// </summary>
    public override ParentDockWindow[] ParentDockWindows => [
        videoSceneLayersDockWindow,
        videoSceneSettingsDockWindow,
        videoAdjustmentsDockWindow
    ];

    /// <summary>
    /// Gives direct access to the settings panel's user control; OnDelete, OnCut, OnCopy and
    /// OnPaste use the same control to find its strip animation.
    /// </summary>
    public VideoSceneSettingsUC LayerSettings => videoSceneSettingsDockWindow.UC;

    #endregion

    #region Public Constructors

    /// <summary>
    /// Constructor without a parameter.
    /// </summary>
    public VideoSceneWindow()
    {
      Title = DefaultTitle;
      // Init runs before WindowContext is touched on the next lines.
      Init();

      WindowContext.SelectedTabIndex = -1;
      WindowContext.IsShownTopPanel = AppContext.IsTopPanelForVideoSceneWindowShown;

      saveAndCloseCommand = new RelayCommand(OnSaveAndClose);
      saveCommand = new RelayCommand(OnSave);
      undoCommand = new RelayCommand(OnUndo);
      redoCommand = new RelayCommand(OnRedo);
      cutLayerCommand = new RelayCommand(OnCut);
      copyLayerCommand = new RelayCommand(OnCopy);
      pasteLayerCommand = new RelayCommand(OnPaste);
      deleteLayerCommand = new RelayCommand(OnDelete);
      resetCommand = new RelayCommand(OnReset);
      layout1Command = new RelayCommand(OnLayout1);
      layout2Command = new RelayCommand(OnLayout2);
      layout3Command = new RelayCommand(OnLayout3);
      helpCommand = new RelayCommand(OnHelpClick);
      aboutCommand = new RelayCommand(OnAboutClick);

      // The window is its own data context, so the XAML bindings resolve to the command
      // properties. The commands are created above so they already exist when InitializeComponent
      // builds those bindings.
      DataContext = this;
      InitializeComponent();

      InitTopPanel(headerTabControl);

      // Clones the default rendering context, marks the clone visible and installs it as the new
      // default, leaving the earlier shared instance unchanged.
      var renderingContext = AppContext.RenderingMachine.DefaultRC.CloneState();
      renderingContext.isVisible = true;
      AppContext.RenderingMachine.DefaultRC = renderingContext;
    }

    public VideoSceneWindow(VideoScene scene)
    {
      Title = DefaultTitle;
      Init();

      WindowContext.SelectedTabIndex = -1;
      WindowContext.IsShownTopPanel = AppContext.IsTopPanelForVideoSceneWindowShown;

      // The clone is taken before the scene becomes the edit target, so later edits to the live
      // scene do not reach this snapshot.
      origScene = scene.CloneTyped() as VideoScene;

      // The scene itself, not the clone, is registered for editing, so every edit changes the
      // caller's object in place.
      ApplicationHost.GetInstance().Context.SceneForEdit = scene;

      saveAndCloseCommand = new RelayCommand(OnSaveAndClose);
      saveCommand = new RelayCommand(OnSave);
      undoCommand = new RelayCommand(OnUndo);
      redoCommand = new RelayCommand(OnRedo);
      cutLayerCommand = new RelayCommand(OnCut);
      copyLayerCommand = new RelayCommand(OnCopy);
      pasteLayerCommand = new RelayCommand(OnPaste);
      deleteLayerCommand = new RelayCommand(OnDelete);
      resetCommand = new RelayCommand(OnReset);
      layout1Command = new RelayCommand(OnLayout1);
      layout2Command = new RelayCommand(OnLayout2);
      layout3Command = new RelayCommand(OnLayout3);
      helpCommand = new RelayCommand(OnHelpClick);
      aboutCommand = new RelayCommand(OnAboutClick);

      DataContext = this;
      InitializeComponent();
      // Runs after InitializeComponent, because the adjustments panel control only exists once the
      // XAML has loaded.
      videoAdjustmentsDockWindow.UC.VideoAdjustments = scene.SceneColorSettings;

      InitTopPanel(headerTabControl);

      var renderingContext = AppContext.RenderingMachine.DefaultRC.CloneState();
      renderingContext.isVisible = true;
      AppContext.RenderingMachine.DefaultRC = renderingContext;
    }

    #endregion

    #region Protected Methods

    /// <summary>
    /// Returning false keeps the window open, and returning true lets it close (LSSWindow closes
    /// the window once OnClosing answers true).
    /// </summary>
    protected override async Task<bool> OnClosing()
    {
      // Show msg box and keep the window open if the scene is changed and not saved 
      // and the user selects cancel.
      if (await ShowMsgBoxOfSceneHasBeenChanged() is ButtonResult.Cancel)
        return false;

      // Closing goes ahead whenever the message-box helper answers anything other than Cancel.
      return true;
    }

    /// <summary>
    /// A saved scene drops its old previews, so they are made again from the edited scene, and the
    /// window's listeners (the bank, the timeline, a multi scene's layer) get the scene before and
    /// after the edit. Editing then returns to the multi scene this window was opened from, or
    /// leaves no scene under edit.
    /// </summary>
    protected override void OnClosed()
    {
      // Returns early without raising any events when the window did not save or no scene is under
      // edit.
      var scene = AppContext.SceneForEdit;
      if (!saved || scene == null)
        return;

      scene.ClearPreviews();
      // When the previous window is a multi scene window, editing falls back to its multi scene.
      // For any other window the cast gives null and no scene stays under edit.
      AppContext.SceneForEdit = (AppContext.PrevLastOpenedWindow as LSS.GUI.MultiScenes.MultiSceneWindow)?.MultiScene;

      // Saved fires whether or not a snapshot exists, but SceneSaved needs origScene, so it fires
      // only for windows opened with the scene constructor.
      savedHandler?.Invoke();
      if (origScene != null)
        sceneSavedHandler?.Invoke(AppContext.Workspace.GetSceneAddress(scene), origScene, scene);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// True while the scene holds edits that were not saved: the window has not saved it and its
    /// context has recorded changes.
    /// </summary>
    private bool IsSceneChangedAfterSaving => !saved && WindowContext.ChangesDetected;

    /// <summary>
    /// Puts the scene under edit back to the copy taken when the window opened.
    /// </summary>
    private void Revert()
    {
      // Does nothing when no snapshot was taken. Otherwise the live scene takes the snapshot's
      // contents in place, so holders of the same object see the revert too.
      if (origScene != null)
        AppContext.SceneForEdit?.CopyFrom(origScene);
    }

    /// <summary>
    /// When the scene has no unsaved changes it answers No right away. Otherwise it reverts the
    /// scene to the snapshot and also answers No, so OnClosing lets the window close.
    /// </summary>
    private async Task<ButtonResult> ShowMsgBoxOfSceneHasBeenChanged()
    {
      if (IsSceneChangedAfterSaving is false)
        return ButtonResult.No;

      var result = ButtonResult.No;

      Revert();

      return result;
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      base.OnKeyDown(e);
      // The write lock is held for the whole key handler, so every shortcut below runs under it.
      using var l = LockManager.Instance.WriteLock();

      Key key = e.Key;
      // Control or Meta counts as the shortcut modifier, so both Ctrl and the Command key on macOS
      // trigger the shortcuts.
      bool isModifierPressed = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control
          || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;

      if (isModifierPressed && key == Key.S)
      {
        OnSave();
        e.Handled = true;
        return;
      }
      else if (isModifierPressed && key == Key.Y)
      {
        // Ctrl+Y and Ctrl+Z call WindowContext directly instead of going through OnRedo and
        // OnUndo, so the temporary top panel stays as it is.
        WindowContext.Redo();
        e.Handled = true;
        return;
      }
      else if (isModifierPressed && key == Key.Z)
      {
        WindowContext.Undo();
        e.Handled = true;
        return;
      }
      else if (isModifierPressed && key == Key.X)
      {
        // The cut, copy and paste shortcuts return without setting Handled, so the key event keeps
        // propagating.
        OnCut();
        return;
      }
      else if (isModifierPressed && key == Key.C)
      {
        OnCopy();
        return;
      }
      else if (isModifierPressed && key == Key.V)
      {
        OnPaste();
        return;
      }
      else if (key == Key.Delete)
      {
        // Delete needs no modifier. OnDelete decides whether it applies to a strip frame or to the
        // selected layer.
        OnDelete();
        return;
      }
    }

    public override void UpdateControls()
    {
      // Enable/disable paste button
      pasteButton.IsEnabled = copiedLayer != null;

      // Update AnimationLibraryUC
      AnimationLibraryUC.EditLibAnimDialog?.UpdateControls();

      // The editor is redrawn before its controls are updated, so it reflects the current scene
      // state first.
      videoSceneSettingsDockWindow.UC.UpdateControls();
      videoSceneLayersDockWindow.UC.UpdateControls();
      videoSceneEditorDockWindow.UC.Redraw();
      videoSceneEditorDockWindow.UC.UpdateControls();
    }

    private void OnSaveAndClose()
    {
      // Closing afterwards runs OnClosing and OnClosed as with any other close.
      Save();
      Close();
    }

    private void saveAndCloseButton_OnClick(object? sender, RoutedEventArgs args)
    {
      OnSaveAndClose();
    }

    private void OnSave()
    {
      // The lock covers only hiding the panel; Save runs after it has been released.
      using (LockManager.Instance.WriteLock())
      {
        HideTemporaryTopPanel();
      }

      Save();
    }

    private void saveButton_OnClick(object? sender, RoutedEventArgs args)
    {
      OnSave();
    }

    private void OnUndo()
    {
      using (LockManager.Instance.WriteLock())
      {
        HideTemporaryTopPanel();
        WindowContext.Undo();
      }
    }

    private void undoButton_OnClick(object? sender, RoutedEventArgs args)
    {
      OnUndo();
    }

    private void OnRedo()
    {
      using (LockManager.Instance.WriteLock())
      {
        HideTemporaryTopPanel();
        WindowContext.Redo();
      }
    }

    private void redoButton_OnClick(object? sender, RoutedEventArgs args)
    {
      OnRedo();
    }

    private void OnDeleteLayer()
    {
      using (LockManager.Instance.WriteLock())
      {
        HideTemporaryTopPanel();

        // An index of -1 means no layer is selected, so there is nothing to remove.
        if (ApplicationHost.GetInstance().Context.SelVideoElementIndex == -1)
          return;

        // Clears the animation point, frame, preview time and layer selection before removing the
        // layer, all as one undoable command. The removal index is read while this command is
        // being built, before the deselect step runs.
        WindowContext.ExecuteCommand(
          new MultiCommand2(
            new SelectAnimPointAction(-1),
            new SelectAnimFrameAction(StripFrameKey.Unassigned),
            new SetGlobalPreviewTimeAction(-1L),
            new SelectVideoElementAction(-1),
            new RemoveVideoElementAction(ApplicationHost.GetInstance().Context.SelVideoElementIndex),
            true,
            "Add layer"),
          true);
      }
    }

    private void OnDelete()
    {
      // When the settings panel is hovered, Delete acts only on a focused strip frame. If no frame
      // has focus the key does nothing, and the layer is not deleted either.
      if (videoSceneSettingsDockWindow.UC.IsHovered == true)
      {
        var stripAnimation = videoSceneSettingsDockWindow.UC.FindDescendantOfType<StripAnimationUC>();

        if (stripAnimation is not null && stripAnimation.IsAnyFrameFocused)
        {
          stripAnimation.OnDeleteClick();
          return;
        }
      }
      else
      {
        OnDeleteLayer();
      }
    }

    private void deleteButton_OnClick(object? sender, RoutedEventArgs args)
    {
      OnDeleteLayer();
    }

    /// <summary>
    /// When the settings panel is hovered, cut goes to its strip animation if it has one, and
    /// otherwise does nothing. When the panel is not hovered, the selected layer is cut.
    /// </summary>
    private void OnCut()
    {
      if (videoSceneSettingsDockWindow.UC.IsHovered == true)
      {
        var stripAnimation = videoSceneSettingsDockWindow.UC.FindDescendantOfType<StripAnimationUC>();

        if (stripAnimation is not null)
        {
          stripAnimation.OnCutClick();
          return;
        }
      }
      else
      {
        OnCutLayer();
      }
    }

    private void OnCutLayer()
    {
      using (LockManager.Instance.WriteLock())
      {
        HideTemporaryTopPanel();

        // Check if a video element is selected.
        if (AppContext.SelVideoElement == null)
          return;

        // The clone is taken before the removal command runs, so the clipboard keeps a separate
        // copy of the layer after it leaves the scene.
        var selVideoElement = AppContext.SelVideoElement.CloneElement();

        copiedLayer = selVideoElement;

        // Same deselect-then-remove sequence as deleting, but recorded as a single undoable cut.
        WindowContext.ExecuteCommand(
          new MultiCommand2(
            new SelectAnimPointAction(-1),
            new SelectAnimFrameAction(StripFrameKey.Unassigned),
            new SetGlobalPreviewTimeAction(-1L),
            new SelectVideoElementAction(-1),
            new RemoveVideoElementAction(ApplicationHost.GetInstance().Context.SelVideoElementIndex),
            true,
            "Cut layer"),
          true);
      }
    }

    /// <summary>
    /// Follows the same hover routing as OnCut, sending the copy to the strip animation or to the
    /// selected layer.
    /// </summary>
    private void OnCopy()
    {
      if (videoSceneSettingsDockWindow.UC.IsHovered == true)
      {
        var stripAnimation = videoSceneSettingsDockWindow.UC.FindDescendantOfType<StripAnimationUC>();

        if (stripAnimation is not null)
        {
          stripAnimation.OnCopyClick();
          return;
        }
      }
      else
      {
        OnCopyLayer();
      }
    }

    private void OnCopyLayer()
    {
      using (LockManager.Instance.WriteLock())
      {
        HideTemporaryTopPanel();

        // Check if a video element is selected.
        if (AppContext.SelVideoElement == null)
          return;

        // Copy the selected layer.
        var selVideoElement = AppContext.SelVideoElement.CloneElement();

        // Copying changes no scene data, so no command is recorded. UpdateControls is still called
        // so the paste button becomes enabled.
        copiedLayer = selVideoElement;

        UpdateControls();
      }
    }

    private void copyButton_OnClick(object? sender, RoutedEventArgs args)
    {
      OnCopyLayer();
    }

    /// <summary>
    /// Follows the same hover routing as OnCut, sending the paste to the strip animation or to the
    /// layer clipboard.
    /// </summary>
    private void OnPaste()
    {
      if (videoSceneSettingsDockWindow.UC.IsHovered == true)
      {
        var stripAnimation = videoSceneSettingsDockWindow.UC.FindDescendantOfType<StripAnimationUC>();

        if (stripAnimation is not null)
        {
          stripAnimation.OnPasteClick();
          return;
        }
      }
      else
      {
        OnPasteLayer();
      }
    }

    private void OnPasteLayer()
    {
      using (LockManager.Instance.WriteLock())
      {
        HideTemporaryTopPanel();

        // Check if a video element has been copied.
        if (copiedLayer == null)
          return;

        // The element count is read before the command executes. With 3 layers, for example, the
        // later select step targets index 3, the slot just past the old last layer.
        var videoScene = AppContext.VideoSceneForEdit;

        // Each paste inserts a fresh clone of copiedLayer, so the same clipboard layer can be
        // pasted several times without the copies sharing one object.
        WindowContext.ExecuteCommand(
          new MultiCommand2(
            new SelectAnimPointAction(-1),
            new SelectAnimFrameAction(StripFrameKey.Unassigned),
            new SetGlobalPreviewTimeAction(-1L),
            new SelectVideoElementAction(-1),
            new AddVideoElementAction(copiedLayer.CloneElement()),
            new SelectVideoElementAction(videoScene.Elements.Count),
            true,
            "Add layer"),
          true);
      }
    }

    private void pasteButton_OnClick(object? sender, RoutedEventArgs args)
    {
      OnPasteLayer();
    }

    /// <summary>
    /// Restores the default dock layout, hiding the temporary top panel first while the write lock
    /// is held.
    /// </summary>
    private void OnReset()
    {
      using (LockManager.Instance.WriteLock())
      {
        HideTemporaryTopPanel();
        ResetWindowLayout();
      }
    }

    #endregion
  }
