/*
 * Sets up the application's main window: it starts the texture server, creates the model, and
 * wires each menu and toolbar action to a RelayCommand. It then makes the window its own
 * DataContext, builds the XAML tree, and adds a timeline presenter to the rendering session. The
 * overridden properties expose the dock windows and their user controls through the LSSWindow
 * contract. Static helpers find, check the foreground of, and dismiss a crash or message-box
 * window by scanning the desktop's open windows, using user32 calls for the foreground check.
 * Fields at the end hold preview redraw timing and a saved window position and size.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.VisualTree;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Input;

namespace LSS.GUI.MainWindow
{
    public partial class MainWindow : LSSWindow
    {
        /// <summary>
        /// Every command is built before DataContext is set and before InitializeComponent runs.
        /// The command fields are readonly and their properties raise no change notification, so a
        /// binding made earlier would read null and never update.
        /// </summary>
        public MainWindow()
        {

            ApplicationHost.GetInstance().InitTextureServer();


            model = new MainWindowModel();

            #region "Commands"

            Init();
            // Copies the application-wide setting for whether the main window shows its top panel.
            // It runs after Init() and before any control exists.
            WindowContext.IsShownTopPanel = AppContext.IsTopPanelForMainWindowShown;



            newCommand = new RelayCommand(OnNewClick);
            openCommand = new RelayCommand(OnOpenClick);
            saveCommand = new RelayCommand(OnSaveClick);
            saveAsCommand = new RelayCommand(OnSaveAsClick);
            exportLssCommand = new RelayCommand(OnExportLSSClick);
            importLssCommand = new RelayCommand(OnImportLSSClick);


            undoCommand = new RelayCommand(OnUndoClick);
            redoCommand = new RelayCommand(OnRedoClick);
            cutSceneCommand = new RelayCommand(OnCutSceneClick);
            copySceneCommand = new RelayCommand(OnCopySceneClick);
            pasteSceneCommand = new RelayCommand(OnPasteSceneClick);


            addBankCommand = new RelayCommand(OnAddBankClick);
            renameBankCommand = new RelayCommand(OnRenameBankClick);
            removeBankCommand = new RelayCommand(OnRemoveBankClick);

            addStripSceneCommand = new RelayCommand(OnAddStripSceneClick);
            addVideoSceneCommand = new RelayCommand(OnAddVideoSceneClick);
            addMultiSceneCommand = new RelayCommand(OnAddMultiSceneClick);

            removeSceneCommand = new RelayCommand(OnRemoveSceneClick);
            editSceneCommand = new RelayCommand(OnEditSceneClick);


            playPauseShowCommand = new RelayCommand(OnPlayPauseShowClick);
            playFromShowCommand = new RelayCommand(OnPlayFromShowClick);
            stopShowCommand = new RelayCommand(OnStopShowClick);

            addShowCommand = new RelayCommand(OnAddShowClick);
            renameShowCommand = new RelayCommand(OnRenameShowClick);
            removeShowCommand = new RelayCommand(OnRemoveShowClick);


            mappingCommand = new RelayCommand(OnMappingClick);

            controlsCommand = new RelayCommand(OnControlsClick);


            sceneStartCommands = new RelayCommand(SceneStartCommandsClick);
            sceneEndCommands = new RelayCommand(SceneEndCommandsClick);


            startupCommands = new RelayCommand(OnStartupCommandsClick);

            workspaceSettingsCommand = new RelayCommand(OnWorkspaceSettingsClick);
            softwareSettingsCommand = new RelayCommand(OnSoftwareSettingsClick);
            lssSpiSettingsCommand = new RelayCommand(OnLssSpiSettingsClick);
            backgroundCommand = new RelayCommand(OnBackgroundClick);
            foregroundCommand = new RelayCommand(OnForegroundClick);


            exportToSdCardCommand = new RelayCommand(OnExportToSDCardClick);
            exportSceneCommand = new RelayCommand(OnExportSceneClick);
            exportBankCommand = new RelayCommand(OnExportBankClick);
            exportShowCommand = new RelayCommand(OnExportShowClick);

            importSceneCommand = new RelayCommand(OnImportSceneClick);
            importBankCommand = new RelayCommand(OnImportBankClick);
            importShowCommand = new RelayCommand(OnImportShowClick);


            renderVideoSceneCommand = new RelayCommand(OnRenderVideoSceneClick);
            renderVideoShowCommand = new RelayCommand(OnRenderVideoShowClick);


            removeUnusedScenesButtonCommand = new RelayCommand(OnRemoveUnusedScenesButtonClick);

            resetCommand = new RelayCommand(OnResetClick);

            layout1Command = new RelayCommand(OnLayout1Click);
            layout2Command = new RelayCommand(OnLayout2Click);
            layout3Command = new RelayCommand(OnLayout3Click);

            // These two bind the toggle methods directly. Their names don't follow the On...Click
            // pattern the other handlers use.
            fullScreenCommand = new RelayCommand(ToggleFullScreen);
            editModeCommand = new RelayCommand(ToggleEditMode);

            aboutCommand = new RelayCommand(OnAboutClick);
            helpCommand = new RelayCommand(OnHelpClick);
            feedbackCommand = new RelayCommand(OnFeedbackClick);

            #endregion "Commands"



            // The window is its own binding source, so XAML bindings resolve against the command
            // properties declared on this class.
            DataContext = this;

            // Subscribes before the UI is built, so closing at any later point runs
            // CloseOtherWindows.
            Closing += CloseOtherWindows;

            // Named controls used below, such as headerTabControl, and the dock windows behind the
            // overridden properties come from this call. UpdateControls and InitTopPanel must
            // therefore follow it.
            InitializeComponent();

            SessionState app = ApplicationHost.GetInstance().RenderingMachine.Context;

            // Adds a fresh TimelinePresenter to the view windows of the rendering machine's
            // session context. Every MainWindow built adds one more.
            app.GetViewWindows().Add(new TimelinePresenter());
            UpdateControls();

            InitTopPanel(headerTabControl);


            // The completion message is written while holding LockManager's write lock. The lock
            // is released when the using block exits.
            using (LockManager.Instance.WriteLock())
            {
                EZLogger.Info("MainWindow initialisation was completed");
            }
        }



        /// <summary>
        /// Only an exactly empty workspace path gives the bare name. A path such as
        /// "D:\\shows\\club" gives "LED Strip Studio - D:\\shows\\club".
        /// </summary>
        public override string DefaultTitle
        {
            get
            {
                if (AppContext.Paths.WorkspacePath == "")
                {
                    return "LED Strip Studio";
                }
                else
                {
                    return "LED Strip Studio - " + AppContext.Paths.WorkspacePath;
                }
            }
        }

        /// <summary>
        /// These overrides forward to controls hosted inside the named dock windows. They are valid
        /// only after InitializeComponent has created those windows.
        /// </summary>
        public override RootDockGroup RootDockGroup => rootDockGroup;

        public override PreviewUC PreviewUC => previewDockWindow.PreviewUC;

        public override VideoPreviewUC VideoPreviewUC => videoPreviewDockWindow.VideoPreviewUC;

        public override BanksUC BanksUC => banksDockWindow.BanksUC;

        public override ShowsUC ShowsUC => showsDockWindow.ShowsUC;



        /// <summary>
        /// Casts the base-class model field. This works because the constructor assigns a
        /// MainWindowModel to it; any other model type would throw InvalidCastException here.
        /// </summary>
        public MainWindowModel MainWindowModel => (MainWindowModel)model;



        /// <summary>
        /// Each command is assigned once in the constructor and never replaced, so bindings keep
        /// referring to the same object for the window's lifetime.
        /// </summary>
        private readonly ICommand newCommand;
        private readonly ICommand openCommand;
        private readonly ICommand saveCommand;
        private readonly ICommand saveAsCommand;
        private readonly ICommand exportLssCommand;
        private readonly ICommand importLssCommand;

        private readonly ICommand undoCommand;
        private readonly ICommand redoCommand;
        private readonly ICommand cutSceneCommand;
        private readonly ICommand copySceneCommand;
        private readonly ICommand pasteSceneCommand;

        private readonly ICommand addBankCommand;
        private readonly ICommand renameBankCommand;
        private readonly ICommand removeBankCommand;

        private readonly ICommand addStripSceneCommand;
        private readonly ICommand addVideoSceneCommand;
        private readonly ICommand addMultiSceneCommand;

        private readonly ICommand removeSceneCommand;
        private readonly ICommand editSceneCommand;

        private readonly ICommand playPauseShowCommand;
        private readonly ICommand playFromShowCommand;
        private readonly ICommand stopShowCommand;

        private readonly ICommand addShowCommand;
        private readonly ICommand renameShowCommand;
        private readonly ICommand removeShowCommand;

        private readonly ICommand mappingCommand;

        private readonly ICommand controlsCommand;

        private readonly ICommand sceneStartCommands;
        private readonly ICommand sceneEndCommands;

        private readonly ICommand startupCommands;

        private readonly ICommand workspaceSettingsCommand;
        private readonly ICommand softwareSettingsCommand;
        private readonly ICommand lssSpiSettingsCommand;
        private readonly ICommand backgroundCommand;
        private readonly ICommand foregroundCommand;

        private readonly ICommand exportToSdCardCommand;
        private readonly ICommand exportSceneCommand;
        private readonly ICommand exportBankCommand;
        private readonly ICommand exportShowCommand;

        private readonly ICommand importSceneCommand;
        private readonly ICommand importBankCommand;
        private readonly ICommand importShowCommand;


        private readonly ICommand renderVideoSceneCommand;
        private readonly ICommand renderVideoShowCommand;


        private readonly ICommand removeUnusedScenesButtonCommand;

        private readonly ICommand resetCommand;

        private readonly ICommand layout1Command;
        private readonly ICommand layout2Command;
        private readonly ICommand layout3Command;

        private readonly ICommand fullScreenCommand;
        private readonly ICommand editModeCommand;

        private readonly ICommand aboutCommand;
        private readonly ICommand helpCommand;
        private readonly ICommand feedbackCommand;

        /// <summary>
        /// Public accessors for binding. Only the file, undo/redo and cut/copy commands have one in
        /// this listing.
        /// </summary>
        public ICommand NewCommand => newCommand;
        public ICommand OpenCommand => openCommand;
        public ICommand SaveCommand => saveCommand;

        public ICommand SaveAsCommand => saveAsCommand;

        public ICommand ImportLSSCommand => importLssCommand;

        public ICommand ExportLSSCommand => exportLssCommand;

        public ICommand UndoCommand => undoCommand;

        public ICommand RedoCommand => redoCommand;

        public ICommand CutSceneCommand => cutSceneCommand;

        public ICommand CopySceneCommand => copySceneCommand;



        /// <summary>
        /// Builds a new five-element array on each read, always in the order banks, preview, video
        /// preview, live settings, shows. Callers that change the array do not affect the window.
        /// </summary>
        public override ParentDockWindow[] ParentDockWindows
        {
            get
            {
                ParentDockWindow[] result = new ParentDockWindow[5];

                result[0] = banksDockWindow;
                result[1] = previewDockWindow;
                result[2] = videoPreviewDockWindow;
                result[3] = liveSettingsDockWindow;
                result[4] = showsDockWindow;

                return result;
            }
        }




        private NativeMenuItem openRecentNativeItem;

        private NativeMenu openRecentNativeSubMenu;

        /// <summary>
        /// Static, so one value is shared by every MainWindow instance.
        /// </summary>
        private static Action<object> cachedActionHandler;



        /// <summary>
        /// user32 entry points exist only on Windows. IsCrashDialogInForeground relies on its
        /// catch-all to return false where they can't be loaded.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int cch);

        /// <summary>
        /// Returns true as soon as any open desktop window has a type name containing "MsBox" or
        /// the exact title "Application crashed". With no desktop it returns false.
        /// </summary>
        public static bool IsCrashDialogOpen()
        {
            var desktop = ApplicationHost.GetInstance().Context.Desktop;

            if (desktop == null)
            {
                return false;
            }

            foreach (var w in desktop.Windows)
            {

                if (w.GetType().Name.Contains("MsBox") || w.Title == "Application crashed")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// First matches the OS foreground window handle against the platform handles of crash-like
        /// Avalonia windows. Any exception, including a failed native call, is turned into false.
        /// </summary>
        public static bool IsCrashDialogInForeground()
        {
            try
            {
                var foregroundWindow = GetForegroundWindow();

                if (foregroundWindow == IntPtr.Zero)
                {
                    return false;
                }

                var desktop = ApplicationHost.GetInstance().Context.Desktop;

                if (desktop == null)
                {
                    return false;
                }

                foreach (Avalonia.Controls.Window w in desktop.Windows) {

                    if (w.GetType().Name.Contains("MsBox") || w.Title == "Application crashed")
                    {
                        var platformHandle = w.TryGetPlatformHandle();

                        if (platformHandle != null && platformHandle.Handle == foregroundWindow)
                        {
                            return true;
                        }
                    }
                }

                // Fallback for a foreground window that isn't one of the desktop's Avalonia
                // windows: its title is read directly. The 256-character buffer truncates longer
                // titles, so only a short exact match such as "Application crashed" can succeed.
                var windowTitle = new StringBuilder(256);
                GetWindowText(foregroundWindow, windowTitle, 256);

                if (windowTitle.ToString() == "Application crashed") { return true; }

                return false;

            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Acts on the first crash-like window in desktop.Windows order and then returns, so each
        /// call closes at most one dialog.
        /// </summary>
        public static void CloseCurrentCrashDialog()
        {
            var desktop = ApplicationHost.GetInstance().Context.Desktop;

            if (desktop == null)
            {
                return;
            }

            foreach (Avalonia.Controls.Window w in desktop.Windows) {

                // For a message box, a "No" button is preferred, matched by content text or by a
                // name containing noButton or NoButton. Otherwise the first button found in
                // visual-tree order is clicked. A box with no buttons is closed outright.
                if (w.GetType().Name.Contains("MsBox"))
                {
                    var allButtons = w.GetVisualDescendants().OfType<Avalonia.Controls.Button>().ToList();
                    
                    foreach (var button in allButtons) {

                        if (button.Content?.ToString() == "No" || button.Name?.Contains("noButton") == true || button.Name?.Contains("NoButton") == true)
                        {
                            // Raising ClickEvent directly reaches handlers subscribed to Click,
                            // letting the dialog run its own reaction to that choice.
                            button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                            return;
                        }
                    }

                    if (allButtons.Count > 0)
                    {
                        allButtons[0].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }

                    w.Close();
                    return;
                }

                // The titled crash window is closed without any button handling.
                if (w.Title == "Application crashed")
                {
                    w.Close();
                    return;
                }
            }
        }



        private const long redrawPreviewMinDelay = 50;
        /// <summary>
        /// With no active timeline the preview is always redrawn. With an active timeline it is
        /// redrawn only while a player exists and reports IsPlaying; without a player the result is
        /// false.
        /// </summary>
        public bool IsRegularRedrawing
        {
            get
            {
                if (MainWindowModel.ActiveTimelineUC == null)
                    return true;

                if (AppContext.Player != null)
                    return AppContext.Player.IsPlaying;

                return false;
            }
        }

        /// <summary>
        /// Both are created per instance. The timer starts disabled with its default interval, so
        /// nothing fires until other code configures and starts it.
        /// </summary>
        private Stopwatch redrawPreviewStopwatch = new Stopwatch();
        private System.Timers.Timer redrawPreviewTimer = new System.Timers.Timer();
        /// <summary>
        /// Both start at zero until something assigns them.
        /// </summary>
        private PixelPoint origPosition = new PixelPoint(0, 0);
        private Size origSize = new Size(0.0, 0.0);
    }
}
