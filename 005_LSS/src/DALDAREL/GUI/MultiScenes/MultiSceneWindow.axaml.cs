/*
 * Hosts the editor window for one multi scene. The constructor keeps the live scene and a clone of
 * it as it arrived, makes the live scene the application's scene under edit, and binds each
 * command and its matching click handler to the same private handler. Save writes nothing; it only
 * sets a flag that the close path reads. OnClosing lets a saved window close at once and otherwise
 * asks the user first, while OnClosed raises Saved and SceneSaved only when the flag is set. Most
 * handlers take the shared LockManager write lock and hide the temporary top panel before they
 * undo, redo, restore a dock layout or open help.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Threading;
using LSS.Data.Scenes;
using LSS.Data.Scenes.MultiScenes;
using NP.Ava.UniDock;
using Avalonia.Input;
using FenbeRa.SystemUtils;
using LSS.GUI.Scenes;
using FenbeRa.GUIUtils;
using System.Runtime.CompilerServices;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using MsBox.Avalonia.Models;
using MsBox.Avalonia;

namespace LSS.GUI.MultiScenes;

public partial class MultiSceneWindow : DALDARELWindow
{
    /// <summary>
    /// Raised only from OnClosed after a save; SceneSaved carries the scene's workspace address,
    /// the pre-edit clone and the edited scene.
    /// </summary>
    public override event DSaved Saved;
    public override event DSceneSaved SceneSaved;
    public override string DefaultTitle => "Multi Scene";

    public override RootDockGroup RootDockGroup => rootDockGroup;
    public ICommand SaveAndCloseCommand { get; }
    public ICommand SaveCommand { get; }
    public ICommand UndoCommand { get; }
    public ICommand RedoCommand { get; }
    public ICommand ResetCommand { get; }
    public ICommand Layout1Command { get; }
    public ICommand Layout2Command { get; }
    public ICommand HelpCommand { get; }
    public ICommand AboutCommand { get; }

    public MultiScene MultiScene => multiScene;
    public MultiSceneBanksUC MutliSceneBanksUC => multiSceneBanksDockWindow.UC;
    /// <summary>
    /// The as cast yields null if WindowModel holds a model of another type.
    /// </summary>
    public MultiSceneWindowModel MultiSceneWindowModel => WindowModel as MultiSceneWindowModel;


    /// <summary>
    /// The scene passed in by the caller; it is handed to the window model and sent as the new
    /// scene in SceneSaved.
    /// </summary>
    MultiScene multiScene;


    /// <summary>
    /// Copy taken in the constructor and sent as the old scene in SceneSaved.
    /// </summary>
    MultiScene origScene;

    /// <summary>
    /// Set by Save and never cleared in this class; once true, closing skips the prompt and
    /// OnClosed raises the save events.
    /// </summary>
    private bool saved;

    string title;

    /// <summary>
    /// Opens the multi scene (a bank's multi scene, or the foreground or background layers) for
    /// editing under the given title; the scene as it was is kept to revert to.
    /// </summary>
    public MultiSceneWindow(MultiScene scene, string title)
    {
        this.title = title;
        Title = title;
        multiScene = scene;
        // The clone is taken before the model and Init run, so it holds the scene exactly as it
        // was passed in.
        origScene = (MultiScene)scene.CloneTyped();
        model = new MultiSceneWindowModel(scene);
        Init();

        // Panel visibility follows the application-wide flag that showTopPanelButton_OnClick
        // toggles, so a new window opens the way the last one was left.
        WindowContext.IsShownTopPanel = AppContext.IsTopPanelForMultiSceneWindowShown;
        ApplicationController.GetInstance().Context.SceneForEdit = scene;

        SaveAndCloseCommand = new RelayCommand(OnSaveAndClose);
        SaveCommand = new RelayCommand(OnSave);
        UndoCommand = new RelayCommand(OnUndo);
        RedoCommand = new RelayCommand(OnRedo);
        ResetCommand = new RelayCommand(OnReset);
        Layout1Command = new RelayCommand(OnLayout1);
        Layout2Command = new RelayCommand(OnLayout2);
        HelpCommand = new RelayCommand(OnHelpClick);
        AboutCommand = new RelayCommand(OnAboutClick);

        // The command properties are already assigned here, before the tree is built and bound to
        // the window.
        DataContext = this;
        InitializeComponent();
        // headerTabControl is looked up by name, so this call has to come after
        // InitializeComponent has built the tree.
        InitTopPanel(headerTabControl);
    }

    // The window has no .axaml: its tree is built in code (MultiSceneWindow.2.axaml.cs), and its
    // named parts are found in the name scope that build leaves on the window.
    private void InitializeComponent() => BuildWindowContent(null!, this);
    private RootDockGroup rootDockGroup => this.FindControl<RootDockGroup>("rootDockGroup")!;
    private TabControl headerTabControl => this.FindControl<TabControl>("headerTabControl")!;
    private MutliSceneBanksDockWindow multiSceneBanksDockWindow => this.FindControl<MutliSceneBanksDockWindow>("multiSceneBanksDockWindow")!;
    private MultiSceneLayersDockWindow multiSceneLayersDockWindow => this.FindControl<MultiSceneLayersDockWindow>("multiSceneLayersDockWindow")!;

    /// <summary>
    /// Returning false keeps the window open; returning true lets it close.
    /// </summary>
    protected override async Task<bool> OnClosing()
    {
        if (saved)
            return true;


        var result = await ShowMsgBoxOfSceneHasBeenChanged();

        if (result == ButtonResult.Cancel)
            return false;

        // Every answer except Cancel, "No" included, reaches this call, so the flag is set and
        // OnClosed raises the save events.
        Save();

        return true;
    }

    async Task<ButtonResult> ShowMsgBoxOfSceneHasBeenChanged()
    {
        ButtonDefinition defCancel = new("Cancel", isCancel: true);
        ButtonDefinition definitionNo = new("No");
        // The box offers only two buttons, with "No" first.
        ButtonDefinition[] definitions = [definitionNo, defCancel];

        MsBoxCustomParams par = new()
        {
            ButtonDefinitions = definitions,
            Icon = MsBox.Avalonia.Enums.Icon.Question,
            ShowInCenter = true,
            Topmost = true,
            ContentMessage = "Scene has been changed! Save?",
            ContentTitle = "Multi Scene",
            WindowIcon = new WindowIcon("resources/Images/Logo.ico"),

            WindowStartupLocation = WindowStartupLocation.CenterOwner


        };


        var mainWindow = AppContext.MainWindow;

        var box = MessageBoxManager.GetMessageBoxCustom(par);

        // When a main window exists, the box is moved to the screen that holds the mouse pointer.
        if (mainWindow != null)
        {
            FenbeRa.GUIUtils.GUIUtils.CenterWindowOnScreenWhereIsTheMousePointer(box);
        }


        // The custom box answers with the pressed button's name; closing it counts as Cancel.
        var result = await box.ShowAsync();
        return result == definitionNo.Name ? ButtonResult.No : ButtonResult.Cancel;


    }

    /// <summary>
    /// A saved multi scene drops its old previews and the window's listeners get the scene before
    /// and after the edit; no scene is left under edit.
    /// </summary>
    protected override void OnClosed()
    {
        if (!saved)
            return;

        multiScene.ClearPreviews();
        ApplicationController.GetInstance().Context.SceneForEdit = null;

        Saved?.Invoke();
        SceneSaved?.Invoke(AppContext.Workspace.GetSceneAddress(multiScene), origScene, multiScene);
    }

    public override void OnSceneChanged(SceneAddress sceneAddr, SceneItem origScene, SceneItem newScene)
    {

        // The scene just reported as changed loses its previews, and this window's scene is set
        // again as the one under edit.
        newScene.ClearPreviews();


        ApplicationController.GetInstance().Context.SceneForEdit = multiScene;


    }

    public override void UpdateControls()
    {
        // Only the window opened last refreshes its dock panels; any other open editor window
        // returns at once.
        if (this != ApplicationController.GetInstance().Context.LastOpenedWindow)
            return;

        multiSceneLayersDockWindow.UC.UpdateControls();
        multiSceneBanksDockWindow.UC.UpdateControls();

    }


    /// <summary>
    /// Saving before Close means OnClosing finds the flag set and closes without asking.
    /// </summary>
    private void OnSaveAndClose()
    {
        Save();

        Close();
    }
    private void saveAndCloseButton_OnClick(object sender, RoutedEventArgs args)
    {

        OnSaveAndClose();
    }

    private void OnSave()
    {
        Save();
    }
    private void saveButton_OnClick(object sender, RoutedEventArgs args)
    {
        // Only hiding the panel runs under the lock; the save runs after the lock is released.
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
        }

        OnSave();
    }

    private void OnUndo()
    {


        // Hiding the panel and stepping the undo history happen under one write lock.
        using (LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();
            WindowContext.Undo();
        }
    }
    private void undoButton_OnClick(object sender, RoutedEventArgs args)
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
    private void redoButton_OnClick(object sender, RoutedEventArgs args)
    {

        OnRedo();
    }

    private void OnReset()
    {
        using (LockManager.Instance.WriteLock())
        {

            HideTemporaryTopPanel();

            ResetWindowLayout();

        }
    }
    private void resetWindowLayoutButton_OnClick(object sender, RoutedEventArgs args)
    {

        OnReset();
    }

    private void OnLayout1()
    {

        using (LockManager.Instance.WriteLock())
        {

            HideTemporaryTopPanel();

            var theDockManager = DockAttachedProperties.GetTheDockManager(this);
            // The two layout handlers differ only in the layout name passed to
            // GetDefaultDockingSystemPath.
            var path = GetDefaultDockingSystemPath("layout1");

            RestoreDockWindowsFromFile(path, false);
        }
    }
    private void windowLayoutButton1_OnClick(object sender, RoutedEventArgs args)
    {

        OnLayout1();
    }

    private void OnLayout2()
    {

        using (LockManager.Instance.WriteLock())
        {

            HideTemporaryTopPanel();

            var theDockManager = DockAttachedProperties.GetTheDockManager(this);
            var path = GetDefaultDockingSystemPath("layout2");

            RestoreDockWindowsFromFile(path, false);
        }
    }

    private void windowLayoutButton2_OnClick(object sender, RoutedEventArgs args)
    {

        OnLayout2();
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // The base handler runs first, outside the lock.
        base.OnKeyDown(e);

        using (LockManager.Instance.WriteLock())
        {

            Key key = e.Key;

            // Meta covers the Command key, so the shortcuts also work on macOS.
            bool isCtrlOrCmdPressed = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
            if (isCtrlOrCmdPressed && key == Key.S)
            {
                OnSave();

                e.Handled = true;
            }
            else
            if (isCtrlOrCmdPressed && key == Key.Y)
            {
                // Unlike the toolbar commands, the shortcuts undo and redo without hiding the
                // temporary top panel; keys other than S, Y and Z stay unhandled.
                WindowContext!.Redo();
                e.Handled = true;
            }
            else
            if (isCtrlOrCmdPressed && key == Key.Z)
            {
                WindowContext!.Undo();
                e.Handled = true;
            }
        }
    }

    private void OnAboutClick()
    {
        using (LockManager.Instance.WriteLock())
        {

            HideTemporaryTopPanel();

            ShowAboutWindow();
        }
    }
    private void aboutButton_OnClick(object sender, RoutedEventArgs args)
    {

        OnAboutClick();
    }

    private void OnHelpClick()
    {

        using (LockManager.Instance.WriteLock())
        {

            HideTemporaryTopPanel();

            // This is a reference comparison: only the application's own foreground or background
            // layer objects open the layers help, and every other multi scene gets the multiscene
            // help.
            if (multiScene == ApplicationController.GetInstance().Context.WELayers.Foreground || multiScene == ApplicationController.GetInstance().Context.WELayers.Background)
            {
                string path = "docs/layers/index.html";

                GUIUtils.OpenUrl(path, this);
                // Returning from inside the using block still releases the write lock.
                return;
            }

            GUIUtils.OpenUrl("docs/multiscene/index.html", this);
        }
    }
    private void helpButton_OnClick(object sender, RoutedEventArgs args)
    {

        OnHelpClick();
    }

    /// <summary>
    /// Nothing is written here; setting the flag is the only effect.
    /// </summary>
    void Save()
    {
        saved = true;
    }

    private void showTopPanelButton_OnClick(object sender, RoutedEventArgs args)
    {

        using (LockManager.Instance.WriteLock())
        {

            // The flag is application-wide and read by the constructor, so the choice carries over
            // to windows opened later.
            AppContext.IsTopPanelForMultiSceneWindowShown = !AppContext.IsTopPanelForMultiSceneWindowShown;

            OnTopPanelShowButtonPressed();
        }
    }
}
