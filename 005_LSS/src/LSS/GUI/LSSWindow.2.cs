/*
 * Base class for the program's windows, built on Avalonia's Window, which ties each window into
 * the shared application context and persists its layout. A derived window calls one of the Init
 * overloads, which gives it a WindowContext and registers it as an opened window. Deinit, run from
 * the Closed handler, undoes that registration and reactivates whichever window is then last
 * opened. Key and pointer presses are caught on the tunnel pass for hotkeys, text box focus
 * handling and KeyboardLearner recording. Window layout is restored on open and saved on close,
 * either through the UniDock dock manager XML or through a separate geometry XML file. Closing
 * runs in two phases: the first Closing event is cancelled while the async OnClosing hook decides.
 * Most handlers run under the LockManager write lock.
 */
global using DALDARELWindow = LSS.GUI.LSSWindow;
namespace LSS.GUI;

using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Input;
using System;
using System.IO;
using System.Reactive.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ReactiveUI;
using Avalonia.Controls.Primitives;
using Avalonia;
using FenbeRa.FileUtils;
using FenbeRa.SystemUtils;
using MsBox.Avalonia;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Serialization;
using Avalonia.Platform;
using LSS.GUI.MainWindow;
using Avalonia.VisualTree;
using Avalonia.Threading;
using keysAlias = Avalonia.Input.Key;
using System.Xml.Linq;
using FenbeRa.Xml;
using SkiaSharp;
using LSS.GUI.Others;
using Avalonia.Layout;
using System.Runtime.InteropServices;
using FenbeRa.GUIUtils;
using Egorozh.ColorPicker;
using NP.Ava.UniDock;

/// <summary>
/// Derived windows supply RootDockGroup and override the virtual hooks (OnOpened, OnClosing,
/// OnLayoutChanged, OnLSSKeyDown and others) that the handlers here call at fixed points.
/// </summary>
public abstract class LSSWindow : Window
{
    public abstract RootDockGroup RootDockGroup { get; }

    /// <summary>
    /// Wires all lifecycle, input and layout handlers once per instance; nothing here touches
    /// WindowContext, which stays unset until a derived class calls Init.
    /// </summary>
    public LSSWindow()
    {
        keysPressed = new List<keysAlias>();
        model = new WindowModel();

        // Only the main window gets a taskbar entry; every other window built on this class is
        // hidden from it.
        if (this is not LSS.GUI.MainWindow.MainWindow)
            ShowInTaskbar = false;

        // Forces a full collection and blocks until pending finalizers have run before the new
        // window is set up; the Closed handler does the same.
        GC.Collect();
        GC.WaitForPendingFinalizers();
        Title = "LED Strip Studio";

        Opened += new EventHandler(LSSWindow_Opened);
        Closing += new EventHandler<WindowClosingEventArgs>(LSSWindow_Closing);
        Closed += new EventHandler(LSSWindow_Closed);

        // DistinctUntilChanged drops repeated values, so OnWindowStateChanged runs only when the
        // state really changes.
        windowStateSub = this.GetObservable(Window.WindowStateProperty)
            .DistinctUntilChanged()
            .Subscribe(OnWindowStateChanged);


        // Used as a debounce: each RequestOfLayoutChangeEvent restarts it, so OnLayoutChanged
        // fires once, 100 ms after the last request. For example, requests at 0, 40 and 90 ms
        // produce a single call at about 190 ms.
        layoutDelayTimer = new DispatcherTimer();
        layoutDelayTimer.Interval = TimeSpan.FromMilliseconds(100);
        layoutDelayTimer.Tick += new EventHandler(OnLayoutDelayTimerTimeout);

        // Tunnel routing runs these handlers before any control inside the window sees the event,
        // so window hotkeys and text box defocusing work even when a child would have handled the
        // input.
        AddHandler<KeyEventArgs>(KeyDownEvent, OnPreviewKeyDown, RoutingStrategies.Tunnel);
        AddHandler<PointerPressedEventArgs>(PointerPressedEvent, OnPreviewClick, RoutingStrategies.Tunnel);


        PositionChanged += new EventHandler<PixelPointEventArgs>(OnPositionEventChanged);
        // The subscription is disposed in Deinit; until then every client size change reaches the
        // OnSizeChanged hook.
        sizeSubscription = this.GetObservable(ClientSizeProperty)
    .Subscribe(OnSizeEventChanged);

    }

    /// <summary>
    /// When a derived window returns false, it skips layout and geometry loading, saving and
    /// ResetWindowLayout.
    /// </summary>
    public virtual bool AllowSavingWindowsGeometries => true;
    

    public delegate void DSaved();
    public virtual event DSaved? Saved;


    public delegate void DSceneSaved(SceneAddress sceneAddress, SceneItem origScene, SceneItem newScene);
    public virtual event DSceneSaved? SceneSaved;

    public virtual bool IsEditingMode => true;

    public bool IsOpened => opened;

    public bool IsClosing => isClosing;

    /// <summary>
    /// Stays false until Opened has run and no debounced layout change is pending; a dock layout
    /// restore starts the timer, so the value turns true only about 100 ms after the last restore.
    /// </summary>
    public bool IsOpenedAndPositionAndSizeInitialized => opened && !layoutDelayTimer.IsEnabled;

    /// <summary>
    /// Set by the key overrides below, so it is true for Control or Meta (Command on macOS).
    /// </summary>
    public bool IsCtrlPressed => isCtrlPressed;

    public bool IsShiftPressed => isShiftPressed;

    public virtual string DefaultTitle => "LED Strip Studio";

    public WindowContext WindowContext => context;

    public WindowModel WindowModel => model;

    /// <summary>
    /// Resolved on every access from the ApplicationController singleton.
    /// </summary>
    public ActionContext AppContext => ApplicationController.GetInstance().Context;

    /// <summary>
    /// The dialog, preview, bank, show and editor accessors all return null here; derived windows
    /// override the ones they actually host.
    /// </summary>
    public virtual LSSDialogWindow? DialogWindow => null;

    public virtual PreviewUC? PreviewUC => null;
    public virtual VideoPreviewUC? VideoPreviewUC => null;

    public virtual BanksUC? BanksUC => null;
    public virtual ShowsUC? ShowsUC => null;

    public virtual DockWidget? MainEditorWindow => null;

    public virtual ParentDockWindow[] ParentDockWindows => new ParentDockWindow[0];


    /// <summary>
    /// One layout file per window type, named after the full type name. For example, a window of
    /// type LSS.GUI.AboutWindow maps to DockingSystemDirectory + "\LSS.GUI.AboutWindow.xml" before
    /// Fix is applied. The geometry file name is derived from this path too.
    /// </summary>
    public string DockingSystemPath => (ApplicationController.GetInstance().Context.Paths.DockingSystemDirectory + @"\" + GetType().ToString() + ".xml").Fix();

    /// <summary>
    /// Same naming as DockingSystemPath, but in the directory of default layouts that
    /// ResetWindowLayout and the restore fallback read.
    /// </summary>
    public string DefaultDockingSystemPath => (ApplicationController.GetInstance().Context.Paths.DefaultDockingSystemDirectory + @"\" + GetType().ToString() + ".xml").Fix();

    /// <summary>
    /// Variant of the default path with an extra part: subName "Edit" gives "&lt;type
    /// name&gt;.Edit.xml" in the default directory.
    /// </summary>
    public string GetDefaultDockingSystemPath(string subName)
    {
        return (ApplicationController.GetInstance().Context.Paths.DefaultDockingSystemDirectory + @"\" + GetType().ToString() + "." + subName + ".xml").Fix();
    }

    /// <summary>
    /// Must run before the window relies on WindowContext. Under the write lock it deactivates the
    /// previously last-opened window, creates the context through the CreateWindowContext hook, and
    /// registers this window with the application context.
    /// </summary>
    protected void Init()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        EZLogger.Info($"{GetType()} Init");

        var prevWindow = ApplicationController.GetInstance().Context.LastOpenedWindow;
        if (prevWindow != null)
            prevWindow.OnDeactivate();

        context = CreateWindowContext();
        context.Init(this, IsEditingMode);

        opened = false;
        // Discards the FileDialogs instance created by the field initializer, so GetFileDialogs
        // returns null after Init.
        fileDialogs = null;

        ignoreHistoryUpdate = false;

        ApplicationController.GetInstance().Context.AddOpenedWindow(this);
    }

    /// <summary>
    /// Same sequence as the parameterless Init, but it attaches a context built by the caller
    /// instead of calling CreateWindowContext.
    /// </summary>
    protected void Init(WindowContext windowContext)
    {
        using var writeLock = LockManager.Instance.WriteLock();

        LSSWindow? prevWindow = ApplicationController.GetInstance().Context.LastOpenedWindow;

        if (prevWindow != null)
            prevWindow.OnDeactivate();

        context = windowContext;
        context.Init(this, IsEditingMode);

        opened = false;
        fileDialogs = null;

        ignoreHistoryUpdate = false;

        ApplicationController.GetInstance().Context.AddOpenedWindow(this);
    }

    /// <summary>
    /// Reverses Init: it stops size notifications, deinitializes the context and unregisters the
    /// window, then activates the window that is now last opened.
    /// </summary>
    protected void Deinit()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        if (sizeSubscription != null)
            sizeSubscription.Dispose(); // важно: отписка


        opened = false;

        historyMenu = null;

        ignoreHistoryUpdate = false;

        if (context != null)
            context.Deinit();


        // The LastOpenedWindow lookup below runs after this removal, so it sees only the windows
        // that remain.
        ApplicationController.GetInstance().Context.RemoveOpenedWindow(this);

        var lastOpenedWindow = ApplicationController.GetInstance().Context.LastOpenedWindow;

        if (lastOpenedWindow != null)
            lastOpenedWindow.OnActivate();

    }

    // ----------------------------------------------------------------------------
    // Events
    // ----------------------------------------------------------------------------
    // Events
    // ----------------------------------------------------------------------------
    // Events
    // ----------------------------------------------------------------------------
    // Events
    // ----------------------------------------------------------------------------



    // Event handler for PositionChanged
    private void OnPositionEventChanged(object? sender, PixelPointEventArgs e)
    {
        // The hook gets the new position first, outside the lock; the binding notifications that
        // follow are made under the lock.
        PixelPoint pos = e.Point;

        OnPositionChanged(new Point(pos.X, pos.Y));

        using (var writeLock = LockManager.Instance.WriteLock())
        {
            if (WindowContext == null ||  AppContext == null)
                return;

            // The main window is skipped, so the primary-screen properties are refreshed only when
            // a secondary window moves.
            if (this == AppContext.MainWindow)
                return;

            WindowContext.RaisePropertyChanged("IsOnPrimaryScreen");
            AppContext.RaisePropertyChanged("IsLastOpenedWindowOnPrimaryScreen");
        }
    }

    // Event handler for ClientSizeChanged
    private void OnSizeEventChanged(Size newSize)
    {
        OnSizeChanged(newSize);
    }
        
    protected virtual void OnPositionChanged(Point pos)
    {
    }

    protected virtual void OnSizeChanged(Size size)
    {
    }

    public virtual void OnUnactivateByOpeningDialogWindow()
    { }

    public virtual void OnActivateByClosingDialogWindow()
    { }



    /// <summary>
    /// Tells bindings that fullscreen-dependent values such as the undo/redo margin and top panel
    /// height may have changed. The application-level top-bar properties are raised only when the
    /// state change happens on the main window.
    /// </summary>
    private void OnWindowStateChanged(WindowState state)
    {
        if (WindowContext != null)
        {
            this.WindowContext.RaisePropertyChanged("IsFullScreen");
            this.WindowContext.RaisePropertyChanged("UndoRedoLeftMargin");

            if (this is MainWindow.MainWindow)
            {
                AppContext.RaisePropertyChanged("IsMainTopBarsVisibleOrFullscreen");
                AppContext.RaisePropertyChanged("IsMainTopBarsHiddenAndFullscreen");
                AppContext.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShown");
                AppContext.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShownAndIsEditMode");
                AppContext.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShownAndIsNotEditMode");
            }
            this.WindowContext.RaisePropertyChanged("TopPanelHeight");
        }
    }

    /// <summary>
    /// On Windows the direction depends on whether a borderless snapshot exists, not on
    /// WindowState. Other systems simply flip between the native FullScreen and Normal states.
    /// </summary>
    public void ToggleFullScreen()
    {
        if (OperatingSystem.IsWindows())
        {
            SetBorderlessFullscreen(!blfs.HasValue);
        }
        else
        {
            if (WindowState == WindowState.FullScreen)
                WindowState = WindowState.Normal;
            else WindowState = WindowState.FullScreen;
        }
    }

    /// <summary>
    /// Centres this window in the primary screen's working area, then clamps its top-left corner
    /// inside that area. With a working area X=0 and width 1920, an 800-wide window gets 0+960-400
    /// = 560. A 2500-wide window gets -290, which clamps to max(0, min(-290, -580)) = 0, the left
    /// edge.
    /// </summary>
    private void MoveWindowToPrimaryCenter()
    {
        const int minWindowWidth = 1;
        const int minWindowHeight = 1;

        var screens = Screens;

        if (screens == null || screens.ScreenCount == 0)
            return;

        /* among all screens the primary one will be chosen regardless its display index*/
        var primaryScreen = screens.Primary;
        if (primaryScreen == null)
            return;

        // The floor of 1 keeps the size positive when Bounds is still zero, for example before the
        // first layout.
        int desiredWindowWidth = Math.Max(minWindowWidth, (int)Math.Round(Bounds.Width));
        int desiredWindowHeight = Math.Max(minWindowHeight, (int)Math.Round(Bounds.Height));

        var workingArea = primaryScreen.WorkingArea;

        int dlgX = workingArea.X
                   + (workingArea.Width / 2)
                   - (desiredWindowWidth / 2);

        int dlgY = workingArea.Y
                   + (workingArea.Height / 2)
                   - (desiredWindowHeight / 2);

        // clamp
        dlgX = Math.Max(workingArea.X,
               Math.Min(dlgX, workingArea.Right - desiredWindowWidth));

        dlgY = Math.Max(workingArea.Y,
               Math.Min(dlgY, workingArea.Bottom - desiredWindowHeight));

        Position = new PixelPoint(dlgX, dlgY);
        // Activate brings the moved window to the front after positioning.
        Activate();
    }

    /// <summary>
    /// Matches the top-row zero by physical key, so it is independent of keyboard layout, or the
    /// numpad zero.
    /// </summary>
    static private bool IsZeroKey(KeyEventArgs e)
    {
        if (e.PhysicalKey == PhysicalKey.Digit0 || e.Key == Key.NumPad0)
            return true;
        return false;
    }

    /// <summary>
    /// Checks in order: the move-to-primary hotkey, the special handling while a text box has the
    /// event, F11, then the OnLSSKeyDown hook, and finally marks Space as handled.
    /// </summary>
    private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
    {
        if (OperatingSystem.IsMacOS())
        {
            // macOS uses Command+Shift+0 through the logical key; Windows uses Alt+Shift+0 through
            // IsZeroKey. The hotkey acts on the last opened window, which may differ from the one
            // receiving the key.
            if (e.Key == Key.D0 && e.KeyModifiers.HasFlag(KeyModifiers.Meta) && (e.KeyModifiers.HasFlag(KeyModifiers.Shift)))
            {
                using (var lockslim = LockManager.Instance.WriteLock())
                {
                    // The main window is never moved; if it is the last opened window, the key
                    // falls through to the normal handling below.
                    if (AppContext.LastOpenedWindow != AppContext.MainWindow)
                    {
                        AppContext.LastOpenedWindow.MoveWindowToPrimaryCenter();
                        e.Handled = true;
                        return;
                    }
                }
            }
        }
        else if (OperatingSystem.IsWindows())
        {
            if (IsZeroKey(e) && e.KeyModifiers.HasFlag(KeyModifiers.Alt) && e.KeyModifiers.HasFlag(KeyModifiers.Shift))
            {
                using (var lockslim = LockManager.Instance.WriteLock())
                {
                    if (AppContext.LastOpenedWindow != AppContext.MainWindow)
                    {
                        AppContext.LastOpenedWindow.MoveWindowToPrimaryCenter();
                        e.Handled = true;
                        return;
                    }
                }
            }
        }

        // This branch always returns, so while a text box is the source, F11, OnLSSKeyDown and the
        // Space suppression never run.
        if (e.Source is TextBox)
        {
            // Exact modifier equality: Ctrl+Z qualifies, Ctrl+Shift+Z does not.
            bool tabcmd = ((e.KeyModifiers == KeyModifiers.Control || e.KeyModifiers == KeyModifiers.Meta) && (e.Key == Key.Z || e.Key == Key.Y));

            // Only Control, not Meta, takes this path, so Command+Z inside a text box is left to
            // the text box itself.
            if (e.KeyModifiers == KeyModifiers.Control && tabcmd)
            {
                e.Handled = true;
                // The key is marked handled so the text box does not apply its own undo. Focus
                // moves to the first TabControl so the text box stops owning the keyboard.
                var allTabControls = this.GetVisualDescendants().OfType<TabControl>().ToList();

                if (allTabControls.Any())
                {
                    var tabc = allTabControls.First();
                    if (!tabc.Focusable) tabc.Focusable = true;
                    tabc.Focus();
                }

                // A synthetic copy of the key is sent through this window's key overrides, so key
                // tracking and any derived override see it as a window-level undo or redo.
                var e2 = new KeyEventArgs() {
                    Key = e.Key,
                    KeyModifiers = e.KeyModifiers,
                    RoutedEvent = KeyDownEvent,
                    Source = this
                };

                this.OnKeyDown(e2);
                // The immediate key-up removes the key from keysPressed again; the real key-up
                // that follows is then not in the list and is ignored.
                this.OnKeyUp(e2);
            }

            return;
        }

        // F11 returns before the hook, so derived windows never receive it.
        if (e.Key == Key.F11)
        {
            ToggleFullScreen();
            return;
        }

        OnLSSKeyDown(e);

        // Marked handled only after the hook, so derived windows can still react to Space while
        // controls below the window no longer process it.
        if (e.Key == Key.Space)
        {
            e.Handled = true;
        }
    }

    /// <summary>
    /// A press outside any text box takes focus away from a focused text box, so keyboard shortcuts
    /// reach the window again.
    /// </summary>
    private void OnPreviewClick(object? sender, PointerPressedEventArgs e)
    {
        var control = e.Source as Control;

        if (IsNotInTextbox(control) && FocusManager.GetFocusedElement() is { } focus)
        {
            if (focus is TextBox)
            {
                FocusManager.ClearFocus();
            }
        }
    }

    /// <summary>
    /// Walks up the visual parents from the pressed control. It returns false if that control or
    /// any ancestor is a TextBox, and true for a null source.
    /// </summary>
    private bool IsNotInTextbox(Control? element)
    {
        while (element != null)
        {
            if (element is TextBox)
                return false; // Клик был по TextBox
            element = element.GetVisualParent<Control>();
        }

        return true; // TextBox не найден при подъеме по дереву
    }

    protected virtual void OnLSSKeyDown(KeyEventArgs e)
    {
    }
    // ----------------------------------------------------------------------------
    // Events
    // ----------------------------------------------------------------------------
    // Events
    // ----------------------------------------------------------------------------
    // Events
    // ----------------------------------------------------------------------------
    // Events
    // ----------------------------------------------------------------------------

    protected virtual WindowContext CreateWindowContext()
    {
        // Override point used only by the parameterless Init; the other overload takes a context
        // built by the caller.
        return new WindowContext();
    }

    protected void ShowAboutWindow()
    {
        var window = new AboutWindow();
        window.OpenDialog(this, true);
    }

    protected void ShowFeedbackWindow()
    {
        var window = new FeedbackWindow();
        window.OpenDialog(this, true);
    }


    /// <summary>
    /// Hides the parent's temporary top panel before showing this window modally. On Windows it
    /// also creates a sync guard that the Closed handler disposes. The ShowDialog task is not
    /// awaited, so this returns while the dialog is still open.
    /// </summary>
    public void OpenDialog(Window? parentWindow, bool useSaving = false)
    {
        LSSWindow? lssWindow = parentWindow as LSSWindow;    
        if (lssWindow != null)
        {
            lssWindow.HideTemporaryTopPanel();
        }


        if (OperatingSystem.IsWindows())
        {
            this.modalDialogSyncGuard = new Win32ModalDialogSyncGuard(this, parentWindow);
        }
            
        this.ShowDialog(parentWindow);
    }

    // ----------------------------------------------------------------------------
    // Key Down, Key Up Event Handling
    // ----------------------------------------------------------------------------
    // Key Down, Key Up Event Handling
    // ----------------------------------------------------------------------------
    // Key Down, Key Up Event Handling
    // ----------------------------------------------------------------------------
    // Key Down, Key Up Event Handling
    // ----------------------------------------------------------------------------

    protected override void OnKeyDown(KeyEventArgs e)
    {
        // The write lock protects the shared modifier flags and keysPressed; the learner is called
        // after the lock is released.
        base.OnKeyDown(e);

        KeyboardLearner? keyboardLearner = null;

        using (var writeLock = LockManager.Instance.WriteLock())
        {
            isCtrlPressed = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
            isShiftPressed = e.KeyModifiers.HasFlag(KeyModifiers.Shift);

            // Auto-repeat sends repeated KeyDown events for a held key. Only the first is
            // recorded, so the learner gets one press per hold.
            if (keysPressed.Contains(e.Key))
                return;

            keysPressed.Add(e.Key);
            keyboardLearner = ApplicationController.GetInstance().ControlMachine.GetController(typeof(KeyboardLearner)) as KeyboardLearner;
        }

        // Keys pressed together with Ctrl, Meta or Shift are not recorded. Plain keys are recorded
        // only when the main window is last opened or the learner is in learning mode.
        if (!isCtrlPressed && !isShiftPressed)
        {
            if (AppContext.LastOpenedWindow == AppContext.MainWindow || keyboardLearner.IsLearning)
            {
                keyboardLearner.RecordKeyPress(e.Key);
            }
        }
    }


    protected override void OnKeyUp(KeyEventArgs e)
    {
        base.OnKeyUp(e);

        KeyboardLearner? keyboardLearner = null;

        using (var writeLock = LockManager.Instance.WriteLock())
        {
            isCtrlPressed = e.KeyModifiers.HasFlag(KeyModifiers.Control) || e.KeyModifiers.HasFlag(KeyModifiers.Meta);
            isShiftPressed = e.KeyModifiers.HasFlag(KeyModifiers.Shift);

            // A key-up is acted on only if this window saw the matching key-down. A key released
            // here after being pressed in another window is ignored.
            if (!keysPressed.Contains(e.Key))
                return;

            keysPressed.Remove(e.Key);
            keyboardLearner = ApplicationController.GetInstance().ControlMachine.GetController(typeof(KeyboardLearner)) as KeyboardLearner;
        }

        if (!isCtrlPressed && !isShiftPressed)
        {
            if (AppContext.LastOpenedWindow == AppContext.MainWindow || keyboardLearner.IsLearning)
            {
                keyboardLearner.RecordKeyRelease(e.Key);
            }
        }
    }
    // ----------------------------------------------------------------------------
    // OnEvent
    // ----------------------------------------------------------------------------
    // ----------------------------------------------------------------------------
    // OnEvent
    // ----------------------------------------------------------------------------
    // ----------------------------------------------------------------------------
    // OnEvent
    // ----------------------------------------------------------------------------
    // ----------------------------------------------------------------------------
    // OnEvent
    // ----------------------------------------------------------------------------


    private async void LSSWindow_Opened(object? sender, EventArgs e)
    {
        // A window with a dock manager restores its whole dock layout, including geometry; any
        // other window restores only its saved size and position. Either way, opened is set before
        // the OnOpened hook runs outside the lock.
        using (var writeLock = LockManager.Instance.WriteLock())
        {
            if (DockAttachedProperties.GetTheDockManager(this) != null)
            {
                if (AllowSavingWindowsGeometries)
                    LoadWindowLayout();
            }
            else
            {
                if (AllowSavingWindowsGeometries)
                    LoadWindowGeometries();
            }

            opened = true;
        }
        
        OnOpened();
    }

    public virtual void OnScenePreview(SceneAddress sceneAddr)
    {}

    public virtual void OnSceneChanged(SceneAddress sceneAddr, SceneItem origScene, SceneItem newScene)
    {}

    /// <summary>
    /// Stopping and restarting resets the 100 ms countdown, which gives the debounce described at
    /// the timer.
    /// </summary>
    public void RequestOfLayoutChangeEvent()
    {
        if (layoutDelayTimer.IsEnabled)
            layoutDelayTimer.Stop();
        layoutDelayTimer.Start();
    }

    /// <summary>
    /// Restores from the default layout file without its window geometries, so the window keeps its
    /// current size and position.
    /// </summary>
    public void ResetWindowLayout()
    {
        if (!AllowSavingWindowsGeometries)
            return;

        RestoreDockWindowsFromFile(DefaultDockingSystemPath);
    }

    /// <summary>
    /// Writes the dock manager's layout to this window type's user layout file; a window without a
    /// dock manager saves nothing here.
    /// </summary>
    private void SaveWindowLayout()
    {
        if (!AllowSavingWindowsGeometries)
            return;

        var theDockManager = DockAttachedProperties.GetTheDockManager(this);
        if (theDockManager == null)
            return;

        theDockManager.SaveToFile(DockingSystemPath);
    }

    /// <summary>
    /// Does nothing when there is no dock manager or the file is missing. The title is kept across
    /// the restore so the window's title stays the same. If the restore throws, the default layout
    /// is loaded without geometries. An exception from that second attempt is not caught here.
    /// </summary>
    protected void RestoreDockWindowsFromFile(string path, bool restoreWindowGeometries = false)
    {
        var theDockManager = DockAttachedProperties.GetTheDockManager(this);
        if (theDockManager == null)
            return;

        if (File.Exists(path))
        {
            try
            {
                string oldTitle = Title;

                theDockManager.RestoreFromFile(path, restoreWindowGeometries);
                Title = oldTitle;
                // Starts the debounce, so OnLayoutChanged runs once the restored layout has
                // settled, and IsOpenedAndPositionAndSizeInitialized stays false until then.
                RequestOfLayoutChangeEvent();
            }
            catch
            {
                if (File.Exists(DefaultDockingSystemPath))
                {
                    string oldTitle = Title;
                    theDockManager.RestoreFromFile(DefaultDockingSystemPath, false);
                    Title = oldTitle;

                    RequestOfLayoutChangeEvent();
                }
            }

            // Runs after both the normal and the fallback path. On macOS, floating is turned off
            // for each parent dock window the derived class exposes.
            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                var parentDockWindows = this.ParentDockWindows;

                foreach (var dockWindow in parentDockWindows)
                {
                    dockWindow.CanFloat = false;
                }
            }

            if (OperatingSystem.IsWindows())
            {
                // Brings the borderless mode in line with the restored state: FullScreen takes a
                // snapshot unless one exists, and any other state restores and clears an existing
                // snapshot.
                SetBorderlessFullscreen(WindowState == WindowState.FullScreen);
            }
        }
    }

    /// <summary>
    /// Cuts at the last dot: "a\Type.Name.xml" becomes "a\Type.Name". Input without a dot, or null
    /// or empty input, is returned unchanged.
    /// </summary>
    private static string RemoveSuffixAfterLastDot(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;

        int lastDotIndex = input.LastIndexOf('.');
        if (lastDotIndex == -1)
            return input;

        return input.Substring(0, lastDotIndex);
    }

    /// <summary>
    /// Used for windows without a dock manager. The geometry goes to a sibling file with ".pos"
    /// before the extension: "...\LSS.GUI.AboutWindow.xml" becomes
    /// "...\LSS.GUI.AboutWindow.pos.xml". Any earlier content of that file is replaced.
    /// </summary>
    private void SaveWindowGeometries()
    {
        var path = RemoveSuffixAfterLastDot(DockingSystemPath);
        var ext = Path.GetExtension(DockingSystemPath);

        var fullPath = path + ".pos" + ext;

        var geometry = new WindowGeometry
        {
            Width = Bounds.Width,
            Height = Bounds.Height,
            Left = Position.X,
            Top = Position.Y
        };

        var geometryContainer = new WindowGeometryContainer
        {
            WindowGeometry = geometry

        };
        var serializer = new XmlSerializer(typeof(WindowGeometryContainer));

        using (var writer = new StreamWriter(fullPath))
        {
            serializer.Serialize(writer, geometryContainer);
        }
    }

    /// <summary>
    /// The user's layout is preferred over the default one; both are restored together with window
    /// geometries.
    /// </summary>
    private void LoadWindowLayout()
    {
        if (File.Exists(DockingSystemPath))
        {
            RestoreDockWindowsFromFile(DockingSystemPath, true);
        }
        else if (File.Exists(DefaultDockingSystemPath))
        {
            RestoreDockWindowsFromFile(DefaultDockingSystemPath, true);
        }
    }

    /// <summary>
    /// Reads two sources in turn. First, the ".pos" file written by SaveWindowGeometries. Then the
    /// WindowParams of the dock layout file, whose values, when present and valid, overwrite the
    /// first. On Windows it ends by matching borderless mode to the state.
    /// </summary>
    private void LoadWindowGeometries()
    {
        if (!AllowSavingWindowsGeometries)
            return;

        var path = RemoveSuffixAfterLastDot(DockingSystemPath);
        var ext = Path.GetExtension(DockingSystemPath);

        var fullPath = path + ".pos" + ext;

        if (!File.Exists(fullPath))
            return;

        var serializer = new XmlSerializer(typeof(WindowGeometryContainer));

        using (var reader = new StreamReader(fullPath))
        {
            var geometryContainer = (WindowGeometryContainer)serializer.Deserialize(reader);

            var geometry = geometryContainer?.WindowGeometry;

            if (geometry != null)
            {
                Width = geometryContainer.WindowGeometry.Width;
                Height = geometryContainer.WindowGeometry.Height;

                Position = new PixelPoint((int)geometryContainer.WindowGeometry.Left, (int)geometryContainer.WindowGeometry.Top);
            }
        }

        var xmllf = new XmlLoadFile();

        // Opens the layout file only if its root element is DockManagerParams.
        if (xmllf.Open(DockingSystemPath, "DockManagerParams", new XmlLoadingContext()))
        {
            var rootNode = xmllf.RootNode;

            XmlNode? topLeftNode = null;
            XmlNode? sizeNode = null;

            rootNode = XmlUtils.FindChildNode(rootNode, "WindowsSerializationParams");
            if (rootNode != null)
            {
                rootNode = XmlUtils.FindChildNode(rootNode, "WindowParams");
                if (rootNode != null)
                {
                    topLeftNode = XmlUtils.FindChildNode(rootNode, "TopLeft");
                    sizeNode = XmlUtils.FindChildNode(rootNode, "Size");
                }
            }

            if (topLeftNode != null && sizeNode != null)
            {
                var parseOk = true;

                int positionX = 0;
                int positionY = 0;
                int width = 0;
                int height = 0;

                string text;

                // &= does not short-circuit, so all four reads run. Any missing attribute or
                // unparsable number leaves parseOk false, and none of the values is applied.
                parseOk &= XmlUtils.GetNodeAttribute(topLeftNode, "X", out text) && int.TryParse(text, out positionX);
                parseOk &= XmlUtils.GetNodeAttribute(topLeftNode, "Y", out text) && int.TryParse(text, out positionY);
                parseOk &= XmlUtils.GetNodeAttribute(sizeNode, "X", out text) && int.TryParse(text, out width);
                parseOk &= XmlUtils.GetNodeAttribute(sizeNode, "Y", out text) && int.TryParse(text, out height);

                if (parseOk)
                {
                    // Skipped only when both sizes are zero; a single non-zero value applies the
                    // position and both sizes.
                    if (width != 0 || height != 0)
                    {
                        Position = new PixelPoint(positionX, positionY);
                        this.Width = width;
                        this.Height = height;
                    }
                }
            }

            xmllf.Close();
        }

        if (OperatingSystem.IsWindows())
        {
            SetBorderlessFullscreen(WindowState == WindowState.FullScreen);
        }
    }

    /// <summary>
    /// Calls the base Close; the Closing handler decides whether the close actually happens.
    /// </summary>
    public void Close()
    {
        base.Close();
    }

    private void OnLayoutDelayTimerTimeout(object? sender, EventArgs e)
    {
        // Stopping here makes each restart produce exactly one OnLayoutChanged call.
        layoutDelayTimer.Stop();
        OnLayoutChanged();
    }

    protected virtual void OnLayoutChanged()
    {}

    protected virtual void OnOpened()
    { }

    /// <summary>
    /// Default accepts the close; a derived window returns false to keep the window open, for
    /// example after asking the user.
    /// </summary>
    protected virtual Task<bool> OnClosing()
    {
        return Task.FromResult(true);
    }

    protected virtual void OnClosed()
    { }

    /// <summary>
    /// Called on the final closing pass, just before the layout or geometry is written.
    /// </summary>
    protected virtual void OnBeforeSaveLayout()
    {}

    /// <summary>
    /// Centres a dialog over this window once the dialog is shown. An already visible dialog is
    /// centred through a dispatcher post. Otherwise a one-shot Opened handler removes itself and
    /// then posts the centring.
    /// </summary>
    public void CenterDialogInParent(Window dialogWindow)
    {
        if (dialogWindow.IsVisible)
        {
            Dispatcher.UIThread.Post(() => CenterDialogOnWidget(dialogWindow), DispatcherPriority.Render);
        }
        else
        {
            void OnDialogOpened(object? s, EventArgs e)
            {
                dialogWindow.Opened -= OnDialogOpened;
                Dispatcher.UIThread.Post(() => CenterDialogOnWidget(dialogWindow), DispatcherPriority.Render);
            }

            dialogWindow.Opened += OnDialogOpened;
        }
    }

    /// <summary>
    /// Works in physical pixels, because widths are scaled by RenderScaling to match PointToScreen.
    /// With scale 2, an 800x600 window at screen (100,50) and a 400x300 dialog: dlgX =
    /// 100+(1600-800)/2 = 500 and dlgY = 50+(1200-600)/2 = 350.
    /// </summary>
    private void CenterDialogOnWidget(Window dialogWindow)
    {
        var parentWindow = TopLevel.GetTopLevel(this) as Window;
        if (parentWindow is null)
            return;

        double tabsHeight = 65; /* this code sometimes works incorrectly. So, we will shift the dialog window up */

        // Uses the screen the dialog is on, falling back to the primary screen; with neither,
        // nothing is moved.
        var screen = parentWindow.Screens.ScreenFromWindow(dialogWindow) ?? parentWindow.Screens.Primary;
        if (screen is null) return;

        var workingArea = screen.WorkingArea;
        var rootPos = this.PointToScreen(new Point(0, 0));   // может быть отрицательным!

        double scale = parentWindow.RenderScaling; // напр. 2.0 на macOS Retina

        double widgetW = Bounds.Width  * scale;
        double widgetH = Bounds.Height * scale;

        double dlgW = dialogWindow.Bounds.Width  * scale;
        double dlgH = dialogWindow.Bounds.Height * scale;

        double dlgX = rootPos.X + (widgetW - dlgW) / 2;
        double dlgY = rootPos.Y + (widgetH - dlgH) / 2;

        // Смещение вверх (в физических пикселях!)

        dlgY = Math.Min(dlgY, workingArea.Height - dlgH - tabsHeight);

        // --- 4. Не выходим за границы рабочей области монитора ---
        dlgX = Math.Clamp(dlgX, workingArea.X, workingArea.X + workingArea.Width  - dlgW);

        dialogWindow.Position = new PixelPoint((int)Math.Round(dlgX),
                                               (int)Math.Round(dlgY));
        return;
    }

    /// <summary>
    /// First pass: the close is cancelled and isClosing is set while OnClosing is awaited. A false
    /// result clears isClosing and the window stays open. A true result switches to FinallyClosing
    /// and calls Close again. That re-entrant event takes the else branch, saves the layout or
    /// geometry, and is not cancelled, so the window closes.
    /// </summary>
    private async void LSSWindow_Closing(object? sender, CancelEventArgs e)
    {
        if (closingProcess == ClosingProcess.BeforeClosing)
        {
           
            //suppress until closing completed 
            e.Cancel = true;

            isClosing = true;
     
            bool done = await OnClosing();

            if (!done)
            {
                this.isClosing = false;
                return;
            }

            // Must change before Close is called; otherwise the re-entrant Closing event would
            // cancel again and repeat the first pass.
            closingProcess = ClosingProcess.FinallyClosing;

            Close();


            return;
        }
        else
        {
            OnBeforeSaveLayout();

            using (var writeLock = LockManager.Instance.WriteLock())
            {
                if (AllowSavingWindowsGeometries)
                { 
                    if (DockAttachedProperties.GetTheDockManager(this) != null)
                    {
                        this.SaveWindowLayout();
                    }
                    else
                    {
                        this.SaveWindowGeometries();
                    }
                }
            }
        }
    }

    /// <summary>
    /// Runs OnClosed while the window is still registered and its context still set up, then Deinit
    /// unregisters it. Docked widgets are disposed afterwards, and a forced collection runs as in
    /// the constructor.
    /// </summary>
    private void LSSWindow_Closed(object? sender, EventArgs e)
    {
        using (var writeLock = LockManager.Instance.WriteLock())
        {
            opened = false;

            if (OperatingSystem.IsWindows())
            {
                modalDialogSyncGuard?.Dispose();
                this.modalDialogSyncGuard = null;
            }

            OnClosed();

            Deinit();

            DisposeDockingWindows();

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
    }

    /// <summary>
    /// Null entries in the collected list are skipped.
    /// </summary>
    private void DisposeDockingWindows()
    {
        var allDockWidgets = this.GetAllDockWidgets();

        foreach (var dockWidget in allDockWidgets)
        {
            if (dockWidget == null)
                continue;

            dockWidget.Dispose();
        }
    }

    /// <summary>
    /// Depth-first walk of the visual tree that collects the ParentDockWindow contexts of dock item
    /// presenters.
    /// </summary>
    public virtual List<ParentDockWindow> GetAllDockWidgets()
    {
        var allDockWidgets = new List<ParentDockWindow>();

        GetAllDockWidgets(ref allDockWidgets, this);

        return allDockWidgets;
    }

    private void GetAllDockWidgets(ref List<ParentDockWindow> refAllDockWidgets, Visual parent)
    {
        var children = parent.GetVisualChildren();

        Visual? child = null;

        foreach (var ch in children)
        { 
            child = ch;

            // The walk does not go below a DockItemPresenter. A presenter whose DockContext is not
            // a ParentDockWindow is neither collected nor searched further.
            if (child is DockItemPresenter presenter)
            {
                if (presenter.DockContext is ParentDockWindow)
                {
                    var dockWidget = presenter.DockContext as ParentDockWindow;

                    refAllDockWidgets.Add(dockWidget);
                }
            }
            else if (child != null)
            {
                GetAllDockWidgets(ref refAllDockWidgets, child);
            }
        }
    }
    // ----------------------------------------------------------------------------
    // Methods
    // ----------------------------------------------------------------------------
    // Methods
    // ----------------------------------------------------------------------------
    // Methods
    // ----------------------------------------------------------------------------
    // Methods
    // ----------------------------------------------------------------------------


    public void UpdateMenuSnap()
    {
    }
    // ----------------------------------------------------------------------------
    // Methods
    // ----------------------------------------------------------------------------

    public FileDialogs? GetFileDialogs()
    {
        return fileDialogs;
    }
    //----------------------------------------------------------------------------
    public void UpdateRecentFiles()
    {
    }
    // ----------------------------------------------------------------------------

    private void OnMenuItemTriggered(string action, string parentMenu)
    {
    }
    // ----------------------------------------------------------------------------

    public void Redraw()
    {
        OnRedraw();
    }

    public virtual void UpdateControls()
    {
    }

    protected virtual void OnRedraw()
    {
    }
    // ----------------------------------------------------------------------------  

    protected virtual void OnActivate()
    { }

    protected virtual void OnDeactivate()
    { }

    /// <summary>
    /// Size of the visible history window; half of it (15) is the offset used when mapping a menu
    /// entry back to a history index.
    /// </summary>
    public int GetHistoryMaxCount()
    {
        return 30;
    }

    /// <summary>
    /// Maps the chosen menu entry to a history index, then undoes or redoes one step at a time
    /// until the current command sits at that index. With the current command at index 40: offset =
    /// 40+1-15 = 26, so menu entry 3 means index 29, and eleven undos are run. With the current
    /// command at index 5 the offset of -9 is raised to 0.
    /// </summary>
    public void OnHistoryCommandSelected(MenuItemViewModel action)
    {
        // The flag stays set while the steps run and is cleared before OnHistoryChanged is called.
        ignoreHistoryUpdate = true;

        var history = WindowContext.History;

        int offsetedIndex = history.IndexOf(WindowContext.GetCurrCommand()) + 1 - GetHistoryMaxCount() / 2;
        if (offsetedIndex < 0)
            offsetedIndex = 0;

        int selectedIndex = historyActionGroup.IndexOf(action) + offsetedIndex;

        // Ends up as the direction of the last step taken, or None if the selected entry was
        // already current.
        HistoryChangeType type = HistoryChangeType.None;

        while (true)
        {
            var currCommand = WindowContext.GetCurrCommand();
            var currIndex = history.IndexOf(currCommand);

            if (currIndex == selectedIndex)
            {
                break;
            }
            else if (currIndex < selectedIndex)
            {
                WindowContext.Redo();
                type = HistoryChangeType.Redo;
            }
            else if (selectedIndex < currIndex)
            {
                WindowContext.Undo();
                type = HistoryChangeType.Undo;
            }
        }

        ignoreHistoryUpdate = false;

        OnHistoryChanged(type);
    }

    public void OnHistoryChanged(HistoryChangeType type)
    {
    }

    /// <summary>
    /// Logs the exception and shows its message over this window (for the handlers that cannot
    /// pass it on).
    /// </summary>
    protected async Task DisplayExceptionDialog(Exception exception)
    {
        // The log gets the full exception text, including the stack trace; the dialog shows only
        // the message.
        EZLogger.Error(exception.ToString());
        await MessageBoxManager.GetMessageBoxStandard("Error", exception.Message).ShowWindowDialogAsync(this);
    }

    /// <summary>
    /// The open window of that type, or a new one.
    /// </summary>
    public T GetWindow<T>() where T : Window, new()
    {
        // Returns the first open desktop window that is a T or a subclass of it. Otherwise it
        // builds a new T that is not shown yet.
        if (ApplicationController.GetInstance().Context.Desktop is { } desktop)
        {
            foreach (Window window in desktop.Windows)
            {
                if (window is T found)
                    return found;
            }
        }
        return new T();
    }

    /// <summary>
    /// Clearing lastTabPressed makes the next tab press count as a new tab, which shows the
    /// temporary panel again.
    /// </summary>
    public void HideTemporaryTopPanel()
    {
        WindowContext.IsTemporaryShownTopPanel = false;
        lastTabPressed = null;
    }
    // ----------------------------------------------------------------------------
    protected void OnTopPanelShowButtonPressed()
    {
        // Toggles the pinned state; unpinning also drops any temporary display, so the panel
        // closes fully.
        WindowContext.IsShownTopPanel = !WindowContext.IsShownTopPanel;

        if (!WindowContext.IsShownTopPanel)
            WindowContext.IsTemporaryShownTopPanel = false;

        lastTabPressed = null;
        return;
    }
    // ----------------------------------------------------------------------------
    protected void OnTopPanelTabPressed(TabItem tabItem)
    {
        // Repeated presses on the same tab toggle the temporary panel, and a different tab always
        // shows it. Pressing A, then A, then B gives shown, hidden, shown. While the panel is
        // pinned, only lastTabPressed changes.
        if (lastTabPressed == tabItem)
        {
            if (!WindowContext.IsShownTopPanel)
                WindowContext.IsTemporaryShownTopPanel = !WindowContext.IsTemporaryShownTopPanel;
        }
        else
        {
            lastTabPressed = tabItem;

            if (!WindowContext.IsShownTopPanel)
                WindowContext.IsTemporaryShownTopPanel = true;
        }


        return;
    }
    // ----------------------------------------------------------------------------

    private void OnTabItemPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        using (var writeLock = LockManager.Instance.WriteLock())
        {
            TabItem? tabItem = sender as TabItem;

            if (tabItem != null)
                OnTopPanelTabPressed(tabItem);
        }
    }

    private void OnWindowPointerPressed(object? sender, PointerPressedEventArgs e)
    {
        using (var writeLock = LockManager.Instance.WriteLock())
        {
            if (sender is TabItem)
                return;

            // A bubbled press in the window that no control handled hides the temporary panel.
            this.HideTemporaryTopPanel();
        }
    }

    /// <summary>
    /// Hooks the header tabs up to the top panel: pressing a tab shows the panel for a while
    /// (when it is not pinned), and a press elsewhere in the window that no control handles hides
    /// it again. TabItem handles its own press, so the tabs are hooked with handledEventsToo and
    /// their presses do not reach the window's handler.
    /// </summary>
    protected void InitTopPanel(TabControl? tabControl)
    {
        // A null tab control leaves both the tab and window handlers unhooked.
        if (tabControl == null)
            return;

        // Only entries in Items that are TabItem instances are hooked; data items that are
        // generated into tabs are not.
        foreach (var tabItem in tabControl.Items.OfType<TabItem>())
            tabItem.AddHandler(PointerPressedEvent, OnTabItemPointerPressed, RoutingStrategies.Bubble, true);

        this.AddHandler(PointerPressedEvent, OnWindowPointerPressed, RoutingStrategies.Bubble);
    }

    public bool IsBorderlessFullscreen => blfs is not null;



    /// <summary>
    /// Enabling saves the current window settings in blfs once, then switches to an undecorated,
    /// non-resizable, topmost fullscreen window; enabling again is a no-op. Disabling replays the
    /// snapshot, clears it, and then forces Normal state with full decorations. The closing
    /// notifications match those of OnWindowStateChanged.
    /// </summary>
    public void SetBorderlessFullscreen(bool enable)
    {
        if (enable)
        {
            // The existing snapshot is kept, so a second enable cannot overwrite the settings
            // saved before fullscreen.
            if (blfs.HasValue) return;

            blfs = new(
                Position,
                Width,
                Height,
                CanResize,
                SystemDecorations,
                WindowState,
                Topmost,
                ExtendClientAreaToDecorationsHint,
                ExtendClientAreaChromeHints,
                GetCustomHeaderVisible());

            ExtendClientAreaToDecorationsHint = false;
            ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.PreferSystemChrome;
            SystemDecorations = SystemDecorations.None;
            CanResize = false;
            SetCustomHeaderVisible(false);
            Topmost = true;

            WindowState = WindowState.FullScreen;
        }
        else
        {
            // Without a snapshot there is nothing to restore, and no notifications are raised.
            if (!blfs.HasValue) return;

            var s = blfs.Value;

            // 1) State first (critical on Windows 10)
            WindowState = s.State;

            // 2) Restore others
            Topmost = s.Topmost;
            SystemDecorations = s.Decorations;
            ExtendClientAreaToDecorationsHint = s.ExtendClientAreaToDecorationsHint;
            ExtendClientAreaChromeHints = s.ChromeHints;
            CanResize = s.CanResize;
            SetCustomHeaderVisible(s.CustomHeaderWasVisible);

            // 3) Geometry last (after state/decorations)
            Position = s.Position;
            Width = s.Width;
            Height = s.Height;

            // 4) Clear snapshot
            blfs = null;

            // 5) Force a full style refresh before returning to normal
            WindowState = WindowState.Normal;
            // These two assignments come after the restore, so leaving borderless fullscreen
            // always ends in Normal state with full decorations, whatever the snapshot held.
            SystemDecorations = SystemDecorations.Full;
        }

        WindowContext.RaisePropertyChanged("IsFullScreen");

        if (this is MainWindow.MainWindow)
        {
            AppContext.RaisePropertyChanged("IsMainTopBarsVisibleOrFullscreen");
            AppContext.RaisePropertyChanged("IsMainTopBarsHiddenAndFullscreen");
            AppContext.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShown");
            AppContext.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShownAndIsEditMode");
            AppContext.RaisePropertyChanged("IsMainTopBarsVisibleOrTempShownAndIsNotEditMode");
        }

        WindowContext.RaisePropertyChanged("TopPanelHeight");
    }
    // ----------------------------------------------------------------------------
    public virtual IReadOnlyList<MenuItemViewModel>? HistoryActionGroup => null;

    /// <summary>
    /// Always false, so snapshots record the custom header as hidden.
    /// </summary>
    private bool GetCustomHeaderVisible()
    {
        return false;
    }
    // ----------------------------------------------------------------------------

    private void SetCustomHeaderVisible(bool visible)
    {
    }
    // ----------------------------------------------------------------------------
    public IReadOnlyList<MenuItemViewModel> HistoryMenu
    {
        get { return historyMenuItems; }
        set { historyMenuItems = value; }
    }

    // ----------------------------------------------------------------------------
    // Fields
    // ----------------------------------------------------------------------------

    protected bool isCtrlPressed;
    protected bool isShiftPressed;
    private IReadOnlyList<MenuItemViewModel> historyMenuItems;
    /// <summary>
    /// Replaced with null by both Init overloads.
    /// </summary>
    protected FileDialogs? fileDialogs = new FileDialogs();
    /// <summary>
    /// Set to null by Deinit.
    /// </summary>
    protected MenuItemViewModel? historyMenu = new MenuItemViewModel();
    /// <summary>
    /// OnHistoryCommandSelected finds the chosen entry's position in this list to compute its
    /// history index.
    /// </summary>
    protected List<MenuItemViewModel> historyActionGroup = new List<MenuItemViewModel>();
    protected MenuItemViewModel undoAction;
    protected MenuItemViewModel redoAction;
    protected bool ignoreHistoryUpdate;
    protected WindowModel model;
    private WindowContext context;
    /// <summary>
    /// Set true at the end of the Opened handler; set false by Init, Deinit and the Closed handler.
    /// </summary>
    private bool opened;
    /// <summary>
    /// True only while the first closing pass awaits OnClosing and after it accepts.
    /// </summary>
    private bool isClosing;
    /// <summary>
    /// Created by OpenDialog on Windows and disposed in the Closed handler.
    /// </summary>
    private Win32ModalDialogSyncGuard? modalDialogSyncGuard;
    /// <summary>
    /// Starts at BeforeClosing, the default enum value, so the first Closing event always runs the
    /// OnClosing check.
    /// </summary>
    private ClosingProcess closingProcess;
    /// <summary>
    /// Keys currently held as seen by this window, without duplicates; it filters auto-repeat and
    /// unmatched key-ups.
    /// </summary>
    private List<keysAlias> keysPressed;
    /// <summary>
    /// The tab pressed last, used to tell a repeated press from a new tab.
    /// </summary>
    private TabItem? lastTabPressed;
    private DispatcherTimer layoutDelayTimer;
    private IDisposable? sizeSubscription;
    private IDisposable windowStateSub;
    /// <summary>
    /// Non-null exactly while borderless fullscreen is active; ToggleFullScreen and
    /// IsBorderlessFullscreen read it.
    /// </summary>
    private BorderlessFullscreenState? blfs;

    /// <summary>
    /// Window settings captured on entering borderless fullscreen and restored on leaving it.
    /// </summary>
    public readonly record struct BorderlessFullscreenState(
        PixelPoint Position,
        double Width,
        double Height,
        bool CanResize,
        SystemDecorations Decorations,
        WindowState State,
        bool Topmost,
        bool ExtendClientAreaToDecorationsHint,
        ExtendClientAreaChromeHints ChromeHints,
        bool CustomHeaderWasVisible);

    /// <summary>
    /// Phases of the two-pass close handled in the Closing handler.
    /// </summary>
    private enum ClosingProcess
    {
        BeforeClosing,
        FinallyClosing
    }
}
