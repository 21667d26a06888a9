/*
 * Base class for the application's windows. It ties each window into the shared application
 * context: a window registers itself on Init, and on close it unregisters and reactivates
 * whichever window is then last opened. Tunnel-phase key and pointer handlers run before child
 * controls. They handle recentering shortcuts, undo/redo typed inside text boxes, F11 fullscreen
 * and focus clearing, and they pass unmodified key presses and releases to the key command learner
 * module. When the window opens, it restores either a dock layout or a plain position/size file;
 * closing runs in two passes, first awaiting OnClosing and then saving that state. Most shared
 * state is changed under LockManager's global write lock, and derived classes hook in through the
 * virtual On… methods.
 */
using System.ComponentModel;

using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Avalonia.Markup.Xaml;
using Avalonia.Styling;

using NP.Ava.UniDock;
using Microsoft.ApplicationInsights;
using ReactiveUI;
using FenbeRa.GUIUtils.Win32;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive;
using System.Runtime.InteropServices;
using System.Xml;
using FenbeRa.SystemUtils;
using System.Xml.Serialization;
using FenbeRa.Xml;
using FenbeRa.FileUtils;
using Avalonia.Platform;

namespace LSS.GUI
{
    /// <summary>
    /// WindowContext stays null until a derived class calls one of the Init overloads, so handlers
    /// that can fire earlier (position, window state) check it for null before use.
    /// </summary>
    public abstract class LSSWindow : Window
    {
        /// <summary>
        /// Used as the initial title and as the default DefaultTitle.
        /// </summary>
        const string AppName = "LED Strip Studio";
        protected FileDialogs fileDialogs = new FileDialogs();
        /// <summary>
        /// historyActionGroup holds the menu items for the visible slice of undo history;
        /// OnHistoryCommandSelected turns an item's position in this list back into a history
        /// index.
        /// </summary>
        protected MenuItemViewModel historyMenu = new MenuItemViewModel();
        protected List<MenuItemViewModel> historyActionGroup = new List<MenuItemViewModel>();
        protected MenuItemViewModel undoAction;
        protected MenuItemViewModel redoAction;
        /// <summary>
        /// Set while OnHistoryCommandSelected steps through undo/redo, and reset to false by Init
        /// and Deinit.
        /// </summary>
        protected bool ignoreHistoryUpdate;
        /// <summary>
        /// Both flags are recomputed from the modifiers of every key down and key up; Ctrl also
        /// counts as pressed when Meta is held.
        /// </summary>
        protected bool isCtrlPressed;
        protected bool isShiftPressed;

        protected WindowModel model;
        private WindowContext context;

        /// <summary>
        /// Becomes true only after the Opened handler has restored the layout; Init, Deinit and the
        /// Closed handler clear it.
        /// </summary>
        private bool opened = false;

        /// <summary>
        /// Set as soon as closing starts, and cleared again if OnClosing vetoes the close.
        /// </summary>
        bool isClosing = false;

        /// <summary>
        /// Created only on Windows, in OpenDialog, and disposed in the Closed handler.
        /// </summary>
        Win32ModalDialogSyncGuard? modalDialogSyncGuard;


        public abstract RootDockGroup RootDockGroup { get; }

        /// <summary>
        /// Wires window events, the debounce timer and the tunnel-phase input handlers; context
        /// setup is left to Init, which derived classes call.
        /// </summary>
        public LSSWindow()
        {
            // Only the main window shows up in the taskbar; every other LSSWindow is hidden there.
            if(this is not MainWindow.MainWindow)
                this.ShowInTaskbar = false;

            // Forces a blocking full collection and finalizer pass each time a window is
            // constructed.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            this.Title = AppName;

            this.Opened += LSSWindow_Opened;
            this.Closing += LSSWindow_Closing;
            this.Closed += LSSWindow_Closed;
            // DistinctUntilChanged makes OnWindowStateChanged run only when the state actually
            // changes, not on repeated notifications of the same value.
            windowStateSub = this.GetObservable(Window.WindowStateProperty)
                .DistinctUntilChanged()
                .Subscribe(OnWindowStateChanged);

            // Debounce timer for layout changes: RequestOfLayoutChangeEvent restarts it, and 100
            // ms after the last request the tick calls OnLayoutChanged once. For example, three
            // requests 30 ms apart produce one OnLayoutChanged about 100 ms after the third.
            layoutDelayTimer = new DispatcherTimer();
            layoutDelayTimer.Interval = TimeSpan.FromMilliseconds(100);
            layoutDelayTimer.Tick += OnLayoutDelayTimerTimeout;

            this.model = new WindowModel();

            // Tunnel routing lets these handlers see keys and clicks before the focused child
            // control does, so they can intercept shortcuts inside text boxes and stop Space from
            // going further.
            this.AddHandler(KeyDownEvent, this.OnPreviewKeyDown, Avalonia.Interactivity.RoutingStrategies.Tunnel);
            this.AddHandler(InputElement.PointerPressedEvent, this.OnPreviewClick, Avalonia.Interactivity.RoutingStrategies.Tunnel);

            this.PositionChanged += OnPositionEventChanged;

            // Kept so Deinit can dispose it; each new client size is forwarded to the
            // OnSizeChanged hook.
            sizeSubscription = this.GetObservable(Window.ClientSizeProperty).Subscribe(OnSizeEventChanged);

        }

        public delegate void DSaved();

        public delegate void DSceneSaved(SceneKey sceneAddress, Scene origScene, Scene newScene);

        /// <summary>
        /// This class declares these events but never raises them.
        /// </summary>
        public virtual event DSaved? Saved;

        public virtual event DSceneSaved? SceneSaved;

        /// <summary>
        /// Gates both loading (in the Opened handler) and saving (in the closing pass) of dock
        /// layouts and window geometry files.
        /// </summary>
        public virtual bool AllowSavingWindowsGeometries => true;

        /// <summary>
        /// Passed to WindowContext.Init by both Init overloads.
        /// </summary>
        public virtual bool IsEditingMode => true;

        public bool IsOpened => opened;

        public bool IsClosing => isClosing;

        /// <summary>
        /// False while a debounced layout change is still pending, so callers can wait until the
        /// restored position and size have settled.
        /// </summary>
        public bool IsOpenedAndPositionAndSizeInitialized => opened && !layoutDelayTimer.IsEnabled;

        public bool IsCtrlPressed => isCtrlPressed;
        public bool IsShiftPressed => isShiftPressed;

        public virtual string DefaultTitle => AppName;

        public WindowContext WindowContext => context;

        public WindowModel WindowModel => model;

        public MainViewModel AppContext => ApplicationHost.GetInstance().Context;

        public virtual LSSDialogWindow? DialogWindow { get => null; }

        public virtual MainWindow.PreviewUC? PreviewUC { get => null; }
        public virtual MainWindow.VideoPreviewUC? VideoPreviewUC { get => null; }
        public virtual MainWindow.BanksUC? BanksUC { get => null; }
        public virtual MainWindow.ShowsUC? ShowsUC { get => null; }
        public virtual DockWidget? MainEditorWindow { get => null; }

        /// <summary>
        /// Empty by default; after a layout restore on macOS, each window returned here gets
        /// CanFloat turned off.
        /// </summary>
        public virtual ParentDockWindow[] ParentDockWindows
        {
            get => new ParentDockWindow[0];
        }

        /// <summary>
        /// Per-window-type layout file named after the runtime type's full name. For a type
        /// LSS.GUI.X it builds "&lt;DockingSystemDirectory&gt;\LSS.GUI.X.xml" and passes that
        /// through FilePaths.Fix.
        /// </summary>
        public string DockingSystemPath => FilePaths.Fix(ApplicationHost.GetInstance().Context.Paths.DockingSystemDirectory + "\\" + this.GetType().ToString() + ".xml");
        /// <summary>
        /// Fallback layout with the same naming under the default directory; this class only reads
        /// it, when the user file is missing or fails to restore.
        /// </summary>
        public string DefaultDockingSystemPath => FilePaths.Fix(ApplicationHost.GetInstance().Context.Paths.DefaultDockingSystemDirectory + "\\" + this.GetType().ToString() + ".xml");

        /// <summary>
        /// Variant of the default path with an extra segment, e.g. subName "A" gives
        /// "LSS.GUI.X.A.xml".
        /// </summary>
        public string GetDefaultDockingSystemPath(string subName) => FilePaths.Fix(ApplicationHost.GetInstance().Context.Paths.DefaultDockingSystemDirectory + "\\" + this.GetType().ToString() + "." + subName + ".xml");

        /// <summary>
        /// Under the write lock, it deactivates the previously last-opened window, creates this
        /// window's context through the CreateWindowContext factory, and then registers this window
        /// with the application context.
        /// </summary>
        protected void Init()
        {
            using (LockManager.Instance.WriteLock())
            {
                EZLogger.Info($"{this.GetType()} Init");
                LSSWindow? lastOpenedWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;
                if (lastOpenedWindow != null)
                    lastOpenedWindow.OnDeactivate();

                // The virtual factory lets subclasses supply their own WindowContext type; Init
                // must run before anything reads WindowContext.
                context = CreateWindowContext();
                context.Init(this, this.IsEditingMode);
                opened = false;
                fileDialogs = null!;
                this.ignoreHistoryUpdate = false;

                ApplicationHost.GetInstance().Context.RegisterOpenedWindow(this);
            }
        }

        /// <summary>
        /// Same sequence as Init(), but adopts a context supplied by the caller instead of creating
        /// one, and writes no log entry.
        /// </summary>
        protected void Init(WindowContext windowContext)
        {
            using (LockManager.Instance.WriteLock())
            {
                LSSWindow? lastOpenedWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;
                if (lastOpenedWindow != null)
                    lastOpenedWindow.OnDeactivate();

                this.context = windowContext;
                context.Init(this, this.IsEditingMode);
                opened = false;
                fileDialogs = null!;
                this.ignoreHistoryUpdate = false;

                ApplicationHost.GetInstance().Context.RegisterOpenedWindow(this);
            }
        }

        /// <summary>
        /// Undoes Init: it disposes the client-size subscription, deinitialises the context,
        /// unregisters this window, and then activates whichever window the application context now
        /// reports as last opened. The Closed handler calls it.
        /// </summary>
        protected void Deinit()
        {
            using (LockManager.Instance.WriteLock())
            {
                if (sizeSubscription != null)
                    sizeSubscription.Dispose();
                this.opened = false;
                this.ignoreHistoryUpdate = false;
                this.historyMenu = null;
                if (context != null)
                    context.Deinit();

                ApplicationHost.GetInstance().Context.UnregisterOpenedWindow(this);
                LSSWindow? lastOpenedWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;
                if (lastOpenedWindow != null)
                    lastOpenedWindow.OnActivate();
            }
        }
        

        System.IDisposable? sizeSubscription;

        System.IDisposable? windowStateSub;

        /// <summary>
        /// The virtual hook runs first and outside the lock; only then are the primary-screen
        /// properties refreshed.
        /// </summary>
        void OnPositionEventChanged(object? sender, PixelPointEventArgs e)
        {
            OnPositionChanged(new(e.Point.X, e.Point.Y));

            using (LockManager.Instance.WriteLock())
            {
                // PositionChanged can fire before Init has set the context, or while no
                // application context exists.
                if (this.WindowContext is null || AppContext is null) return;

                // The main window is excluded; these notifications concern secondary windows only.
                if (this == AppContext.MainWindow) return;

                this.WindowContext.RaisePropertyChanged(nameof(WindowContext.IsOnPrimaryScreen));
                AppContext.RaisePropertyChanged(nameof(AppContext.IsLastOpenedWindowOnPrimaryScreen));
            }
        }

        void OnSizeEventChanged(Size newSize)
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
        {
        }


        public virtual void OnActivateByClosingDialogWindow()
        {
        }

        /// <summary>
        /// Re-raises every bound property that depends on the window state. The main window also
        /// refreshes the application-level top-bar flags, because fullscreen changes whether those
        /// bars show.
        /// </summary>
        void OnWindowStateChanged(WindowState state)
        {
            if (this.WindowContext is not null)
            {
                this.WindowContext.RaisePropertyChanged(nameof(WindowContext.IsFullScreen));
                this.WindowContext.RaisePropertyChanged(nameof(WindowContext.UndoRedoLeftMargin));
                if (this is MainWindow.MainWindow)
                {
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrFullscreen));
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsHiddenAndFullscreen));
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShown));
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShownAndIsEditMode));
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShownAndIsNotEditMode));
                }
                this.WindowContext.RaisePropertyChanged(nameof(WindowContext.TopPanelHeight));
            }
        }

        /// <summary>
        /// On Windows it switches borderless fullscreen based on whether a saved pre-fullscreen
        /// state exists: no snapshot means enter, a snapshot means leave. Other platforms flip the
        /// native FullScreen state.
        /// </summary>
        public void ToggleFullScreen()
        {
            if (OperatingSystem.IsWindows())
            {
                SetBorderlessFullscreen(!blfs.HasValue);
                return;
            }

            if (WindowState == WindowState.FullScreen)
            {
                WindowState = WindowState.Normal;
            }
            else
            {
                WindowState = WindowState.FullScreen;
            }
        }

        /// <summary>
        /// Centers the window in the primary screen's working area and clamps it so it stays
        /// inside. For an area at (0,0) of 1920×1040 and an 800×600 window: x = 960 − 400 = 560 and
        /// y = 520 − 300 = 220. For a window 2000 wide, x = −40 is clamped to max(0, min(−40, −80))
        /// = 0, so the left edge stays visible.
        /// </summary>
        private void MoveWindowToPrimaryCenter()
        {
            // دسترسی به مانیتورها
            var screens = this.Screens;

            if (screens is null || screens.ScreenCount == 0)
                return;

            // پیدا کردن مانیتور اصلی
            Avalonia.Platform.Screen? primary = screens.Primary;
            if (primary is null)
                return;

            // اطمینان از اینکه Width/Height مقدار منطقی دارند
            int ww = Math.Max(1, (int)Math.Round(this.Bounds.Width));
            int wh = Math.Max(1, (int)Math.Round(this.Bounds.Height));

            var area = primary.WorkingArea;

            // محاسبه موقعیت مرکز در پیکسل‌های نمایشگر
            int x = area.X + area.Width / 2 - ww / 2;
            int y = area.Y + area.Height / 2 - wh / 2;

            // محدودسازی داخل منطقه قابل‌استفاده (جلوگیری از خروج از مانیتور)
            x = Math.Max(area.X, Math.Min(x, area.Right - ww));
            y = Math.Max(area.Y, Math.Min(y, area.Bottom - wh));

            // اعمال موقعیت
            this.Position = new PixelPoint(x, y);

            // فوکوس اپ و پنجره
            this.Activate();
        }


        /// <summary>
        /// Matches either the physical top-row 0 key or numpad 0, so the Windows shortcut works
        /// whatever the keyboard layout maps to the digit.
        /// </summary>
        static bool IsZeroKey(KeyEventArgs e)
        {
            if (e.PhysicalKey == PhysicalKey.Digit0 || e.Key == Key.NumPad0)
                return true;
            return false;
        }

        /// <summary>
        /// Checks run in order: the recenter shortcut, then keys inside a TextBox, then F11, then
        /// the subclass hook, and finally Space is swallowed.
        /// </summary>
        private void OnPreviewKeyDown(object? sender, KeyEventArgs e)
        {
            // Shift+Cmd+0 on macOS and Alt+Shift+0 on Windows pull the last-opened secondary
            // window back to the primary screen's center; when the main window is last opened, the
            // key falls through to normal handling.
            if (OperatingSystem.IsMacOS())
            {
                //Shift + Command + 0
                if (e.Key == Key.D0 && (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta && (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift)
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        if (this.AppContext.LastOpenedWindow != this.AppContext.MainWindow)
                        {
                            this.AppContext.LastOpenedWindow.MoveWindowToPrimaryCenter();
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }
            else if (OperatingSystem.IsWindows())
            {
                //Alt + Shift + 0
                if (IsZeroKey(e) && (e.KeyModifiers & KeyModifiers.Alt) == KeyModifiers.Alt && (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift)
                {
                    using (LockManager.Instance.WriteLock())
                    {
                        if (this.AppContext.LastOpenedWindow != this.AppContext.MainWindow)
                        {
                            this.AppContext.LastOpenedWindow.MoveWindowToPrimaryCenter();
                            e.Handled = true;
                            return;
                        }
                    }
                }
            }


            // When focus is in a TextBox, only Ctrl+Z/Ctrl+Y is taken over; every other key
            // returns here, so F11, OnLSSKeyDown and the Space swallowing never apply while
            // typing. With Meta instead of Control, the condition on the next line is false and
            // the key is left to the TextBox.
            if (e.Source is TextBox)
            {
                bool isUndoRedoPressed = (e.KeyModifiers == KeyModifiers.Control || e.KeyModifiers == KeyModifiers.Meta) && (e.Key == Key.Z || e.Key == Key.Y);
                if (e.KeyModifiers == KeyModifiers.Control && isUndoRedoPressed)
                {
                    e.Handled = true;
                    // Focus moves to the first TabControl in the visual tree, made focusable if
                    // needed, so the TextBox stops receiving the shortcut.
                    List<TabControl> tabControls = this.GetVisualDescendants().OfType<TabControl>().ToList();
                    if (tabControls.Any())
                    {
                        TabControl tabControl = tabControls.First();
                        if (tabControl.Focusable == false)
                        {
                            tabControl.Focusable = true;
                        }
                        tabControl.Focus();
                    }
                    // The shortcut is replayed as a synthetic key event to this window's own
                    // OnKeyDown/OnKeyUp, which feed the key command learner.
                    KeyEventArgs newKeyEventArgs = new KeyEventArgs()
                    {
                        Key = e.Key,
                        KeyModifiers = e.KeyModifiers,
                        RoutedEvent = InputElement.KeyDownEvent,
                        Source = this
                    };
                    // Down then up in sequence: OnKeyDown adds the key to keysPressed and OnKeyUp
                    // removes it again, so the synthetic press leaves no key marked as held.
                    this.OnKeyDown(newKeyEventArgs);
                    this.OnKeyUp(newKeyEventArgs);
                }
                return;
            }

            if (e.Key == Key.F11)
            {

                ToggleFullScreen();
                return;
            }

            OnLSSKeyDown(e);

            // Space is marked handled after the subclass hook has seen it, so it does not go on to
            // the focused child control.
            if (e.Key == Key.Space)
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// A press anywhere outside a TextBox, including in its visual descendants, clears focus if
        /// a TextBox currently holds it.
        /// </summary>
        private void OnPreviewClick(object? sender, PointerPressedEventArgs e)
        {
            var c = e.Source as Control;
            if (IsNotInTextbox(c))
            {
                if (FocusManager != null && FocusManager.GetFocusedElement() is InputElement input)
                {
                    if (input is TextBox)
                    {
                        FocusManager.ClearFocus();

                    }
                }
            }
        }

        /// <summary>
        /// Walks up from the element itself through its visual parents; returns false as soon as
        /// any of them is a TextBox, and true for a null element or when the root is reached.
        /// </summary>
        private bool IsNotInTextbox(Control? element)
        {
            while (element != null)
            {
                if (element is TextBox)
                    return false;
                else
                {
                    element = element.GetVisualParent<Control>();
                }
            }
            return true;
        }

        protected virtual void OnLSSKeyDown(KeyEventArgs e)
        {
        }

        protected virtual WindowContext CreateWindowContext() => new WindowContext();


        protected void ShowAboutWindow()
        {
            LSS.GUI.Others.AboutWindow aboutWindow = new LSS.GUI.Others.AboutWindow();
            aboutWindow.OpenDialog(this, true);
        }

        protected void ShowFeedbackWindow()
        {
            LSS.GUI.Others.FeedbackWindow feedbackWindow = new LSS.GUI.Others.FeedbackWindow();
            feedbackWindow.OpenDialog(this, true);
        }


        /// <summary>
        /// Hides the parent's temporary top panel first, if the parent is an LSSWindow. The
        /// ShowDialog task is not awaited, so this returns as soon as the dialog is shown.
        /// </summary>
        public void OpenDialog(Window parentWindow, bool useSaving)
        {
            LSSWindow? win = parentWindow as LSSWindow;
            if (win != null)
                win.HideTemporaryTopPanel();

            if (OperatingSystem.IsWindows())
                this.modalDialogSyncGuard = new(this, parentWindow);
            
            base.ShowDialog(parentWindow);
        }

        /// <summary>
        /// Key presses that repeat are filtered through keysPressed: while a key stays held, the
        /// repeated KeyDown events return early, so the learner gets one press per physical press.
        /// Only keys without Ctrl/Meta or Shift are recorded, and only while the main window is
        /// last opened or the learner is in learning mode.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            KeyCommandLearner controlMachine = null;

            using (LockManager.Instance.WriteLock())
            {
                isCtrlPressed = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;
                isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                if (this.keysPressed.Contains(e.Key))
                    return;
                this.keysPressed.Add(e.Key);
                
                // The learner is looked up inside the lock but used after it has been released.
                controlMachine = ApplicationHost.GetInstance().ControlMachine.GetModuleI(typeof(KeyCommandLearner)) as KeyCommandLearner;

            }
            if (!isCtrlPressed && !isShiftPressed)
            {
                if (AppContext.LastOpenedWindow == AppContext.MainWindow || controlMachine.IsLearning)
                {
                    controlMachine.RecordKeyPress(e.Key);
                }
            }
        }

        /// <summary>
        /// Mirror of OnKeyDown: a release is recorded only for a key whose press was recorded, so a
        /// key-up without a matching down, for example one that began in another window, is
        /// ignored.
        /// </summary>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            KeyCommandLearner controlMachine = null;
            using (LockManager.Instance.WriteLock())
            {
                isCtrlPressed = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;
                isShiftPressed = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;

                if (!this.keysPressed.Contains(e.Key))
                    return;
                this.keysPressed.Remove(e.Key);
                controlMachine = ApplicationHost.GetInstance().ControlMachine.GetModuleI(typeof(KeyCommandLearner)) as KeyCommandLearner;
            }
            if (!isCtrlPressed && !isShiftPressed)
            {
                if (AppContext.LastOpenedWindow == AppContext.MainWindow || controlMachine.IsLearning)
                {

                    controlMachine.RecordKeyRelease(e.Key);
                }
            }
        }

        /// <summary>
        /// Windows managed by a dock manager restore their full dock layout; other windows restore
        /// only their position and size. opened is set before the OnOpened hook runs outside the
        /// lock.
        /// </summary>
        async void LSSWindow_Opened(object? sender, EventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                if (NP.Ava.UniDock.DockAttachedProperties.GetTheDockManager(this) != null)
                {
                    if (this.AllowSavingWindowsGeometries)
                        LoadWindowLayout();
                }
                else
                {
                    if (this.AllowSavingWindowsGeometries)
                        LoadWindowGeometries();
                }
                opened = true;
            }
            OnOpened();
        }

        public virtual void OnScenePreview(SceneKey sceneAddr)
        {

        }

        public virtual void OnSceneChanged(SceneKey sceneAddr, Scene origScene, Scene newScene)
        {

        }

        #region windows layout

        /// <summary>
        /// Stopping before starting restarts the 100 ms countdown, so only the last of a burst of
        /// requests reaches OnLayoutChanged.
        /// </summary>
        public void RequestOfLayoutChangeEvent()
        {
            if (layoutDelayTimer.IsEnabled)
            {
                layoutDelayTimer.Stop();
            }
            layoutDelayTimer.Start();
        }

        /// <summary>
        /// Reloads the default layout without restoring window geometries, so the window keeps its
        /// current position and size.
        /// </summary>
        public void ResetWindowLayout()
        {
            if (!this.AllowSavingWindowsGeometries)
                return;

            RestoreDockWindowsFromFile(DefaultDockingSystemPath);
        }

        /// <summary>
        /// Does nothing for windows without a dock manager; those are saved through
        /// SaveWindowGeometries instead.
        /// </summary>
        void SaveWindowLayout()
        {
            if (!this.AllowSavingWindowsGeometries)
                return;

            DockManager? dockManager = DockAttachedProperties.GetTheDockManager(this);
            if (dockManager is null)
                return;

            dockManager.SaveToFile(this.DockingSystemPath);
        }

        /// <summary>
        /// A missing file leaves the layout unchanged. If restoring throws, the default layout is
        /// loaded instead without geometries; an exception from that fallback is not caught here.
        /// </summary>
        protected void RestoreDockWindowsFromFile(string path, bool restoreWindowGeometries = false)
        {
            DockManager? dockManager = DockAttachedProperties.GetTheDockManager(this);
            if (dockManager == null)
                return;

            if (File.Exists(path))
            {
                try
                {
                    // failure to restore dock windows header titles
                    string title = this.Title;

                    dockManager.RestoreFromFile(path, restoreWindowGeometries);

                    this.Title = title;

                    RequestOfLayoutChangeEvent();
                }
                catch
                {
                    // استفاده از وضعیت پیش‌فرض در صورت خطا
                    if (File.Exists(DefaultDockingSystemPath))
                    {
                        string title = this.Title;
                        dockManager.RestoreFromFile(DefaultDockingSystemPath, false);
                        this.Title = title;

                        RequestOfLayoutChangeEvent();
                    }
                }

                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    foreach (var parentWindow in this.ParentDockWindows)
                    {
                        parentWindow.CanFloat = false;
                    }
                }

                // If the restored layout left the window in FullScreen, this captures the state
                // and enters borderless mode; otherwise it leaves any active borderless mode.
                if (OperatingSystem.IsWindows())
                    SetBorderlessFullscreen(this.WindowState == WindowState.FullScreen);
            }
        }

        /// <summary>
        /// Cuts at the last dot only: "dir\LSS.GUI.X.xml" gives "dir\LSS.GUI.X", a string without a
        /// dot comes back unchanged, and null or empty input is returned as is.
        /// </summary>
        static string? RemoveSuffixAfterLastDot(string? input)
        {
            if (string.IsNullOrEmpty(input))
                return input;

            var lastDot = input.LastIndexOf('.');
            // ممکن است چند نقطه وجود داشته باشد؛ ملاک آخرین نقطه به بعد است
            return lastDot >= 0 ? input.Substring(0, lastDot) : input;
        }

        /// <summary>
        /// Writes size and position to a ".pos" sibling of the layout file, e.g.
        /// "dir\LSS.GUI.X.xml" becomes "dir\LSS.GUI.X.pos.xml". Width and height come from Bounds,
        /// left and top from Position, and an existing file is overwritten.
        /// </summary>
        void SaveWindowGeometries()
        {
            var newPath = RemoveSuffixAfterLastDot(this.DockingSystemPath);
            var ext = Path.GetExtension(this.DockingSystemPath);

            string fPath = newPath + ".pos" + ext;

            WindowGeometry windowGeometry = new WindowGeometry
            { 
                Width = this.Bounds.Width, 
                Height = this.Bounds.Height, 
                Left = this.Position.X, 
                Top = this.Position.Y 
            };

            WindowGeometryContainer container = new WindowGeometryContainer 
            { 
                WindowGeometry = windowGeometry 
            };
            XmlSerializer serializer = new(typeof(WindowGeometryContainer));
            using var writer = new StreamWriter(fPath);

            serializer.Serialize(writer, container);
        }

        /// <summary>
        /// Prefers the user's saved layout and falls back to the default; both restore window
        /// geometries too.
        /// </summary>
        void LoadWindowLayout()
        {
            if (File.Exists(this.DockingSystemPath))
            {
                RestoreDockWindowsFromFile(this.DockingSystemPath, true);
            }
            else if (File.Exists(this.DefaultDockingSystemPath))
            {
                RestoreDockWindowsFromFile(this.DefaultDockingSystemPath, true);
            }
        }

        /// <summary>
        /// Position and size come from two sources in turn. The ".pos" file is read first; then, if
        /// the layout XML's DockManagerParams/WindowsSerializationParams/WindowParams has TopLeft
        /// and Size nodes, those override it. Without a ".pos" file the method returns early and
        /// neither source is used.
        /// </summary>
        void LoadWindowGeometries()
        {
            WindowGeometryContainer container = null;
            if (!this.AllowSavingWindowsGeometries)
                return;

            var newPath = RemoveSuffixAfterLastDot(this.DockingSystemPath);
            var ext = Path.GetExtension(this.DockingSystemPath);

            string fPath = newPath + ".pos" + ext;
            if (!File.Exists(fPath))
                return;

            XmlSerializer serializer = new(typeof(WindowGeometryContainer));
            using (var reader = new StreamReader(fPath))
            {
                container = (WindowGeometryContainer)serializer.Deserialize(reader);
            }

            WindowGeometry? geometry = container == null ? null : container.WindowGeometry;

            if (geometry != null)
            {
                this.Width = container.WindowGeometry.Width;
                this.Height = container.WindowGeometry.Height;
                this.Position = new PixelPoint((int)(container.WindowGeometry.Left), (int)(container.WindowGeometry.Top));
            }

            // load from docking system file
            XmlLoadFile load = new XmlLoadFile();
            // XmlLoadFile.Open checks the file for the root element name DockManagerParams; when
            // it returns false, the XML override is skipped.
            if (load.Open(this.DockingSystemPath, "DockManagerParams", new XmlLoadingContext()))
            {
                var rootNode = load.RootNode;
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
                    bool readyGet = true;
                    int topLeftX = 0;
                    int topLeftY = 0;
                    int sizeX = 0;
                    int sizeY = 0;
                    string value;
                    readyGet |= XmlUtils.GetNodeAttribute(topLeftNode, "X", out value) && int.TryParse(value, out topLeftX);
                    readyGet |= XmlUtils.GetNodeAttribute(topLeftNode, "Y", out value) && int.TryParse(value, out topLeftY);
                    readyGet |= XmlUtils.GetNodeAttribute(sizeNode, "X", out value) && int.TryParse(value, out sizeX);
                    readyGet |= XmlUtils.GetNodeAttribute(sizeNode, "Y", out value) && int.TryParse(value, out sizeY);
                    if (readyGet)
                    {
                        // The XML values are skipped only when both size values are 0; for
                        // example, Size X=1024, Y=0 still moves the window and sets its height to
                        // 0.
                        if (sizeX != 0 || sizeY != 0)
                        {
                            this.Position = new PixelPoint(topLeftX, topLeftY);
                            this.Width = sizeX;
                            this.Height = sizeY;
                        }
                    }
                }
                load.Close();
            }

            if (OperatingSystem.IsWindows())
                SetBorderlessFullscreen(this.WindowState == WindowState.FullScreen);
        }
        #endregion

        public void Close()
        {
            base.Close();
        }

        /// <summary>
        /// Stopping in the tick makes the timer one-shot, which also turns
        /// IsOpenedAndPositionAndSizeInitialized true before OnLayoutChanged runs.
        /// </summary>
        void OnLayoutDelayTimerTimeout(object? sender, EventArgs e)
        {
            layoutDelayTimer.Stop();
            OnLayoutChanged();
        }

        protected virtual void OnLayoutChanged()
        {
        }

        protected virtual void OnOpened()
        {
        }


        /// <summary>
        /// Closing runs as two passes through the Closing handler: BeforeClosing asks OnClosing,
        /// and FinallyClosing saves state and lets the window close.
        /// </summary>
        enum ClosingProcess
        {
            BeforeClosing,
            FinallyClosing
        }

        ClosingProcess closingProcess = ClosingProcess.BeforeClosing;

        /// <summary>
        /// Return false to keep the window open; the default lets it close.
        /// </summary>
        protected virtual async Task<bool> OnClosing()
        {
            return true;
        }


        protected virtual void OnClosed()
        {
        }
        /// <summary>
        /// for extended classes
        /// </summary>
        protected virtual void OnBeforeSaveLayout()
        {
        }

        /// <summary>
        /// If the dialog is already visible, centering is posted at Render priority right away.
        /// Otherwise a local handler waits for its first Opened event, unsubscribes itself so it
        /// runs only once, and then posts the centering.
        /// </summary>
        public void CenterDialogInParent(Window dialogWindow)
        {
            void OnDialogOpened(object? sender, EventArgs e)
            {
                dialogWindow.Opened -= OnDialogOpened;
                Dispatcher.UIThread.Post(() => CenterDialogOnWidget(dialogWindow), DispatcherPriority.Render);
            }

            if (dialogWindow.IsVisible)
            {
                Dispatcher.UIThread.Post(() => CenterDialogOnWidget(dialogWindow), DispatcherPriority.Render);
                return;
            }
            dialogWindow.Opened += OnDialogOpened;
        }

        /// <summary>
        /// Centers the dialog over this control in physical pixels, using the owner's
        /// RenderScaling. With scaling 1.5, this at screen origin (100,100) with 800×600 DIPs
        /// (1200×900 px), and a 400×300 DIP dialog (600×450 px): x = 100 + 300 = 400 and y = 100 +
        /// 225 = 325. In a 1040 px high area at Y=0, y is capped at 1040 − 450 − 65 = 525, so it
        /// stays 325.
        /// </summary>
        private void CenterDialogOnWidget(Window dialogWindow)
        {
            if (TopLevel.GetTopLevel(this) is not Window owner)
                return;

            const double bottomMargin = 65;
            Screen? screen = owner.Screens.ScreenFromWindow(dialogWindow) ?? owner.Screens.Primary;
            if (screen == null)
                return;

            PixelRect area = screen.WorkingArea;
            PixelPoint origin = this.PointToScreen(new Point(0, 0));
            double scaling = owner.RenderScaling;

            double dialogWidth = dialogWindow.Bounds.Width * scaling;
            double dialogHeight = dialogWindow.Bounds.Height * scaling;
            double width = this.Bounds.Width * scaling;
            double height = this.Bounds.Height * scaling;

            double x = origin.X + (width - dialogWidth) / 2;
            double y = origin.Y + (height - dialogHeight) / 2;

            // The vertical position is only capped so the dialog's bottom stays 65 px above the
            // working area's bottom; it has no lower bound. Horizontally it is clamped into the
            // area on both sides.
            y = Math.Min(y, area.Y + area.Height - dialogHeight - bottomMargin);
            x = Math.Clamp(x, area.X, area.X + area.Width - dialogWidth);

            dialogWindow.Position = new PixelPoint((int)Math.Round(x), (int)Math.Round(y));
        }

        #region closing

        /// <summary>
        /// Keys currently held in this window; used to filter repeated key presses and to pair each
        /// release with its press.
        /// </summary>
        private List<Avalonia.Input.Key> keysPressed = new();
        /// <summary>
        /// The tab last clicked in the top panel; clicking the same tab again toggles the temporary
        /// panel instead of just showing it.
        /// </summary>
        private TabItem lastTabPressed;
        private DispatcherTimer layoutDelayTimer;

        /// <summary>
        /// An async void handler returns to the caller at its first await, so e.Cancel must be set
        /// before awaiting OnClosing. The first pass therefore always cancels. If OnClosing agrees,
        /// it switches to FinallyClosing and calls Close again; that call re-enters this handler in
        /// the else branch, which does not cancel.
        /// </summary>
        private async void LSSWindow_Closing(object? sender, System.ComponentModel.CancelEventArgs e)
        {
            isClosing = true;

            if (closingProcess == ClosingProcess.BeforeClosing)
            {
                e.Cancel = true;

                if (!await OnClosing())
                {
                    // closingProcess stays at BeforeClosing, so the next close attempt asks
                    // OnClosing again.
                    isClosing = false;
                    return;
                }

                closingProcess = ClosingProcess.FinallyClosing;

                this.Close();
            }
            else
            {
                this.OnBeforeSaveLayout();

                using (LockManager.Instance.WriteLock())
                {
                    // Dock-managed windows save their whole layout; other windows save only the
                    // ".pos" geometry file.
                    if (this.AllowSavingWindowsGeometries)
                    {
                        var manager = NP.Ava.UniDock.DockAttachedProperties.GetTheDockManager(this);
                        if (manager != null)
                        {
                            SaveWindowLayout();
                        }
                        else
                        {
                            SaveWindowGeometries();
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Under the write lock, in order: dispose the modal guard, run the OnClosed hook,
        /// deinitialise and unregister the window, dispose its dock windows, then force a full
        /// garbage collection.
        /// </summary>
        private void LSSWindow_Closed(object? sender, EventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                this.opened = false;
                if (OperatingSystem.IsWindows())
                {
                    modalDialogSyncGuard?.Dispose();
                    modalDialogSyncGuard = null;
                }

                OnClosed();
                Deinit();
                DisposeDockingWindows();

                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }

        /// <summary>
        /// Disposes every ParentDockWindow found under this window's visual tree; null entries are
        /// skipped.
        /// </summary>
        private void DisposeDockingWindows()
        {
            ParentDockWindow? last = null;

            List<ParentDockWindow> dockWidgets = GetAllDockWidgets();

            foreach (var current in dockWidgets)
            {
                last = current;
                if (last == null)
                    continue;
                last.Dispose();
            }
        }

        public virtual List<ParentDockWindow> GetAllDockWidgets()
        {
            List<ParentDockWindow> allDockWidgets = new List<ParentDockWindow>();
            GetAllDockWidgets(ref allDockWidgets, this);
            return allDockWidgets;
        }

        /// <summary>
        /// Searches the visual tree depth first. Descent stops at each DockItemPresenter, so
        /// presenters nested inside another presenter are not visited, and a presenter counts only
        /// if its DockContext is a ParentDockWindow.
        /// </summary>
        private void GetAllDockWidgets(ref List<ParentDockWindow> refAllDockWidgets, Visual parent)
        {
            var vc = parent.GetVisualChildren();
            foreach (var child in vc)
            {
                if (child is DockItemPresenter)
                {
                    DockItemPresenter presenter = child as DockItemPresenter;
                    if (presenter.DockContext is ParentDockWindow)
                    {
                        ParentDockWindow parentDockWidget = presenter.DockContext as ParentDockWindow;
                        refAllDockWidgets.Add(parentDockWidget);
                    }
                    continue;
                }
                if (child != null)
                    GetAllDockWidgets(ref refAllDockWidgets, child);
            }
        }

        #endregion


        #region menu

        public void UpdateMenuSnap()
        {
        }

        public FileDialogs GetFileDialogs()
        {
            return fileDialogs;
        }

        public void UpdateRecentFiles()
        {
        }

        private void OnMenuItemTriggered(string action, string parentMenu)
        {
        }
        #endregion
        #region show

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

        protected virtual void OnActivate()
        {
        }

        protected virtual void OnDeactivate()
        {
        }
        #endregion show

        #region history

        /// <summary>
        /// Size of the history slice shown in the menu; half of it, 15, is the number of entries
        /// shown before the current command.
        /// </summary>
        public int GetHistoryMaxCount() => 30;

        /// <summary>
        /// The menu shows history entries starting at offset = index of current command + 1 − 15,
        /// clamped to 0. The target index is the item's menu position plus that offset, and Undo or
        /// Redo is repeated one step at a time until the current command's index equals the target.
        /// Example: current at 20 gives offset 6, so picking menu item 3 targets 9 and takes 11
        /// undos.
        /// </summary>
        public void OnHistoryCommandSelected(MenuItemViewModel action)
        {
            ignoreHistoryUpdate = true;

            int offset = this.WindowContext.History.IndexOf(this.WindowContext.GetCurrCommand()) + 1 - GetHistoryMaxCount() / 2;
            if (offset < 0)
                offset = 0;
            int index = historyActionGroup.IndexOf(action) + offset;

            HistoryChangeType type = HistoryChangeType.None;
            int current;
            while (true)
            {
                CommandBase2? currcommand = this.WindowContext.GetCurrCommand();
                current = this.WindowContext.History!.IndexOf(currcommand);
                if (current == index) break;

                if (current < index)
                {
                    this.WindowContext.Redo();
                    type = HistoryChangeType.Redo;
                }
                else if (index < current)
                {
                    this.WindowContext.Undo();
                    type = HistoryChangeType.Undo;
                }
            }

            ignoreHistoryUpdate = false;

            // Reported once, after all steps, with the direction of the last step; it stays None
            // when the selected entry was already current.
            OnHistoryChanged(type);
        }

        public void OnHistoryChanged(HistoryChangeType type)
        {
        }
        #endregion

        #region visibilityHelpers

        /// <summary>
        /// Resetting lastTabPressed makes the next tab click count as a new tab, so it shows the
        /// panel again rather than toggling it.
        /// </summary>
        public void HideTemporaryTopPanel()
        {
            this.WindowContext.IsTemporaryShownTopPanel = false;
            lastTabPressed = null;
        }

        /// <summary>
        /// Toggles the pinned top panel; unpinning also drops any temporary display so the panel
        /// hides completely.
        /// </summary>
        protected void OnTopPanelShowButtonPressed()
        {
            this.WindowContext.IsShownTopPanel = !this.WindowContext.IsShownTopPanel;
            if (this.WindowContext.IsShownTopPanel==false)
                this.WindowContext.IsTemporaryShownTopPanel = false;
            lastTabPressed = null;
        }

        /// <summary>
        /// Only matters while the panel is not pinned. Clicking a new tab shows the panel
        /// temporarily; clicking the same tab again toggles it, e.g. tab A shows it, A again hides
        /// it, and B shows it again.
        /// </summary>
        protected void OnTopPanelTabPressed(TabItem tabItem)
        {
            if(lastTabPressed == tabItem)
            {
                if(!this.WindowContext.IsShownTopPanel)
                    this.WindowContext.IsTemporaryShownTopPanel = !this.WindowContext.IsTemporaryShownTopPanel;
            }
            else
            {
                lastTabPressed = tabItem;
                if (!this.WindowContext.IsShownTopPanel)
                    this.WindowContext.IsTemporaryShownTopPanel = true;
            }
        }

        private void OnTabItemPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            using var _ = LockManager.Instance.WriteLock();
            var tabItem = sender as TabItem;
            if (tabItem != null)
            {
                OnTopPanelTabPressed(tabItem);
            }
        }

        /// <summary>
        /// A press on anything other than a TabItem hides the temporarily shown top panel.
        /// </summary>
        private void OnWindowPointerPressed(object? sender, PointerPressedEventArgs e)
        {
            using var _ = LockManager.Instance.WriteLock();
            if (!(sender is TabItem))
            {
                HideTemporaryTopPanel();
            }
            return;
        }
        #endregion visibilityHelpers





        #region fullscreen

        // تشخیص ورود/خروج از Fullscreen
        public bool IsBorderlessFullscreen => blfs != null;

        /// <summary>
        /// Entering takes a snapshot of every property it changes into blfs and returns early if a
        /// snapshot already exists, so the pre-fullscreen state is not overwritten. Leaving returns
        /// early without a snapshot, restores the snapshot, clears it and then forces Normal state
        /// and full decorations.
        /// </summary>
        public void SetBorderlessFullscreen(bool enable)
        {
            BorderlessFullscreenState? st;
            if (enable)
            {
                st = blfs;
                if (st != null)
                    return;
                blfs = new BorderlessFullscreenState(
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

                // به‌جای Title/Height دی‌کوریشن، کروم سفارشی را کنار بگذار
                ExtendClientAreaToDecorationsHint = false;
                ExtendClientAreaChromeHints = ExtendClientAreaChromeHints.PreferSystemChrome;
                SystemDecorations = SystemDecorations.None;
                CanResize = false;
                SetCustomHeaderVisible(false);

                // تکمیل حس سفت‌وسخت: رویِ همه پنجره‌ها + تمام‌صفحه IsFullscreen  
                Topmost = true; // OnTopmost 
                WindowState = WindowState.FullScreen; // FullScreen
            }
            else
            {
                st = blfs;
                if (st == null)
                    return;

                var s = blfs.Value;
                WindowState = s.State; // بازگردانی وضعیت قبلی پنجره (فقط اگر واقعاً تغییر لازم باشد)

                Topmost = s.Topmost;// رفتارهای Z-Order 

                // بازگردانی کرومینگ و دکوراسیون‌های قبلی
                SystemDecorations = s.Decorations;
                ExtendClientAreaToDecorationsHint = s.ExtendClientAreaToDecorationsHint;
                ExtendClientAreaChromeHints = s.ChromeHints;

                CanResize = s.CanResize;
                SetCustomHeaderVisible(s.CustomHeaderWasVisible);

                // جای و ابعاد قبلی
                Position = s.Position;
                Width = s.Width;
                Height = s.Height;

                blfs = null;
                WindowState = WindowState.Normal;
                SystemDecorations = SystemDecorations.Full;
            }

            // Raised after both entering and leaving, since bindings on fullscreen, top bars and
            // the top panel height depend on the borderless state as well as on WindowState.
            WindowContext.RaisePropertyChanged(nameof(WindowContext.IsFullScreen));
            //only for main-window:
            if (this is MainWindow.MainWindow)
            {
                AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrFullscreen));
                AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsHiddenAndFullscreen));
                AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShown));
                AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShownAndIsEditMode));
                AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShownAndIsNotEditMode));
            }
            WindowContext.RaisePropertyChanged(nameof(WindowContext.TopPanelHeight));
        }

        
        /// <summary>
        /// Holds the window configuration captured before entering borderless fullscreen,
        /// so that it can be restored when fullscreen is left.
        /// </summary>
        /// <param name="Position">The position of the window in desktop pixel coordinates.</param>
        /// <param name="Width">The width of the window to restore after leaving fullscreen.</param>
        /// <param name="Height">The height of the window to restore after leaving fullscreen.</param>
        /// <param name="CanResize">Indicates whether the window was resizable before entering fullscreen.</param>
        /// <param name="Decorations">The system-defined window decorations to apply when restoring the window.</param>
        /// <param name="State">The window state to restore when exiting fullscreen.</param>
        /// <param name="Topmost">true if the window was above other windows before entering fullscreen; otherwise, false.</param>
        /// <param name="ExtendClientAreaToDecorationsHint">true if the client area extended into the window decorations before entering fullscreen; otherwise, false.</param>
        /// <param name="ChromeHints">The extended client area chrome hints to apply when restoring the window.</param>
        /// <param name="CustomHeaderWasVisible">true if the custom window header was visible before entering fullscreen; otherwise, false.</param>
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

        // حالت ذخیره‌شده‌ی پنجره قبل از فول‌اسکرین/بوردرلس

        BorderlessFullscreenState? blfs;
        #region custom header

        public virtual IReadOnlyList<MenuItemViewModel> HistoryActionGroup => null!;

        // فقط برای رفتار حالت بوردرلس استفاده می‌شود.
        private bool GetCustomHeaderVisible() => false;
        private void SetCustomHeaderVisible(bool visible) { }
        public IReadOnlyList<MenuItemViewModel> HistoryMenu { get; set; }

        #endregion custom header
        #endregion fullscreen
    }
}
