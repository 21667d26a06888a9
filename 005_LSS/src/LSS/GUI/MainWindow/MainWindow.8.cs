/*
 * Keeps the main window's menu and toolbar commands, builds the window, and offers static helpers
 * that find and dismiss a crash dialog. The constructor creates the model, makes a RelayCommand
 * for each click handler, sets itself as DataContext and then loads the XAML, so bindings can
 * reach the Command properties. That order matters because the dock-window properties read fields
 * that only exist once the markup has loaded. The three crash-dialog helpers share one test: a
 * desktop window counts as a crash dialog when its type name contains "MsBox" or its Title is
 * exactly "Application crashed".
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.VisualTree;
using LSS.GUI.MidiMappingWindow;
using LSS.GUI.MIDIPiano;
using LSS.GUI.RenderSceneWindow;
using LSS.GUI.RenderShowWindow;
using LSS.GUI.SoftwareSettingsWindow;
using LSS.GUI.WorkspaceSettingsWindow;
using FenbeRa.Github;
using FenbeRa.SystemUtils;
using Microsoft.VisualBasic;
using NP.Ava.UniDock;
using System;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;


using System.Windows.Input;



namespace LSS.GUI.MainWindow
{
    using FenbeRa.Common;
    using FenbeRa.Common.ControlProxies;
    using FenbeRa.Common.ControlProxies.Streams;
    using FenbeRa.Common.ControlProxies.Streams.IQ_Messages;
    using FenbeRa.Common.ControlProxies.Streams.IQ_Messages.IQ_Get;
    using FenbeRa.Common.ControlProxies.Streams.IQ_Messages.IQ_Result;
    using FenbeRa.Common.ControlProxies.Streams.IQ_Messages.IQ_Set;
    using FenbeRa.Common.JSONProxies;
    using FenbeRa.ComputerMouseKeyboard;
    using FenbeRa.PortAudio;
    using FenbeRa.PortAudio.PortAudio;
    using FenbeRa.SystemUtils;
    using MsBox.Avalonia;
    using MsBox.Avalonia.Enums;
    using NP.Ava.UniDock;
    using NP.Ava.Visuals.Behaviors;
    using NP.Utilities;
    using Spectra.Forms;
    using System;
    using System.Collections.Concurrent;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.WebSockets;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using FenbeRa.Common.JSONProxies.JSONGetRequests;
    using FenbeRa.Common.ControlProxies.Streams.IQ_Messages.IQ_Event;
    using FenbeRa.Api;
    using Avalonia.Styling;
    using FenbeRa.Midi;
    using Avalonia.Controls.Presenters;
    using Avalonia.Controls.Primitives;
    using Avalonia.Markup.Xaml;
    using System.Windows.Input;

    /// <summary>
    /// Main Application Window.
    /// </summary>
    public partial class MainWindow : LSSWindow
    {
        #region Private Fields

        /// <summary>
        /// Each command is readonly and set once in the constructor, then exposed unchanged by a
        /// matching public property. Bindings read these properties after DataContext is set, so
        /// each field must be assigned before that point.
        /// </summary>
        private readonly ICommand newClickCommand;
        private readonly ICommand openClickCommand;
        private readonly ICommand saveClickCommand;
        private readonly ICommand saveAsClickCommand;
        private readonly ICommand importLssClickCommand;
        private readonly ICommand exportLssClickCommand;
        private readonly ICommand undoClickCommand;
        private readonly ICommand redoClickCommand;
        private readonly ICommand cutSceneClickCommand;
        private readonly ICommand copySceneClickCommand;
        private readonly ICommand pasteSceneClickCommand;
        private readonly ICommand addBankClickCommand;
        private readonly ICommand renameBankClickCommand;
        private readonly ICommand removeBankClickCommand;
        private readonly ICommand addStripSceneClickCommand;
        private readonly ICommand addVideoSceneClickCommand;
        private readonly ICommand addMultiSceneClickCommand;
        private readonly ICommand removeSceneClickCommand;
        private readonly ICommand editSceneClickCommand;
        private readonly ICommand playPauseShowClickCommand;
        private readonly ICommand playFromShowClickCommand;
        private readonly ICommand stopShowClickCommand;
        private readonly ICommand addShowClickCommand;
        private readonly ICommand renameShowClickCommand;
        private readonly ICommand removeShowClickCommand;
        private readonly ICommand mappingClickCommand;
        private readonly ICommand controlsClickCommand;
        private readonly ICommand sceneStartCommandsClickCommand;
        private readonly ICommand sceneEndCommandsClickCommand;
        private readonly ICommand startupCommandsClickCommand;
        private readonly ICommand workspaceSettingsClickCommand;
        private readonly ICommand softwareSettingsClickCommand;
        private readonly ICommand lssSpiSettingsClickCommand;
        private readonly ICommand backgroundClickCommand;
        private readonly ICommand foregroundClickCommand;
        private readonly ICommand exportToSDCardCommand;
        private readonly ICommand exportSceneClickCommand;
        private readonly ICommand exportBankClickCommand;
        private readonly ICommand exportShowClickCommand;
        private readonly ICommand importSceneClickCommand;
        private readonly ICommand importBankClickCommand;
        private readonly ICommand importShowClickCommand;
        private readonly ICommand renderVideoSceneClickCommand;
        private readonly ICommand renderVideoShowClickCommand;
        private readonly ICommand removeUnusedScenesButtonCommand;
        private readonly ICommand resetClickCommand;
        private readonly ICommand layout1ClickCommand;
        private readonly ICommand layout2ClickCommand;
        private readonly ICommand layout3ClickCommand;
        private readonly ICommand fullscreenLSSCommand;
        private readonly ICommand editModeCommand;
        private readonly ICommand aboutClickCommand;
        private readonly ICommand helpClickCommand;
        private readonly ICommand feedbackClickCommand;

        /// <summary>
        /// Native menu entry and submenu for recently opened files; they are not readonly, so they
        /// can be set after construction.
        /// </summary>
        private Avalonia.Controls.NativeMenuItem openRecentNativeItem;
        private Avalonia.Controls.NativeMenu openRecentNativeSubMenu;

        /// <summary>
        /// Kept as a long, the same type as Stopwatch.ElapsedMilliseconds, so it can be compared
        /// with the stopwatch below without a cast.
        /// </summary>
        private const long redrawPreviewMinDelay = 50L;

        /// <summary>
        /// Position and size both start at zero until the class stores real values.
        /// </summary>
        private PixelPoint origPosition = new PixelPoint(0, 0);
        private Size origSize = new Size(0d, 0d);
        private Stopwatch redrawPreviewStopwatch = new Stopwatch();
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, not the UI thread, so any
        /// handler that touches Avalonia controls has to dispatch back to the UI thread.
        /// </summary>
        private System.Timers.Timer redrawPreviewTimer = new System.Timers.Timer();

        #endregion Private Fields

        #region Public Methods

        /// <summary>
        /// Gets whether the Crash Dialog is open.
        /// </summary>
        /// <returns>True if the Crash Dialog is open, false otherwise.</returns>
        public static bool IsCrashDialogOpen()
        {
            // Holds the window being checked. It returns false when there is no classic desktop
            // lifetime, and true at the first window that matches either crash-dialog test.
            Window? window = null;
            var desktop = ApplicationController.GetInstance().Context.Desktop;

            if (desktop == null)
            {
                return false;
            }

            foreach (var w in desktop.Windows)
            {
                // Copies the loop variable so the null-conditional check below can test it.
                window = w;

                // A window whose runtime type name contains "MsBox" counts as a dialog here even
                // if it is not a crash report.
                if (window?.GetType().Name.Contains("MsBox") == true)
                {
                    return true;
                }

                // Second test, for a crash dialog recognised by its exact title rather than by its
                // type.
                if (window.Title == "Application crashed")
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Gets whether the Crash Dialog is open and in the foreground.
        /// </summary>
        /// <returns>True if the Crash Dialog is open and in the foreground, false otherwise.</returns>
        public static bool IsCrashDialogInForeground()
        {
            // result is only assigned on the zero-handle path and in the catch. Every other path
            // returns directly.
            bool result;
            IntPtr activeWin;
            IClassicDesktopStyleApplicationLifetime desktop;

            try
            {
                // Win32 call that returns the system-wide foreground window, which may belong to
                // another process. It can also be zero, for example while activation is moving
                // between windows.
                activeWin = GetForegroundWindow();

                // With no foreground window, no crash dialog can be in front, so the answer is
                // false without walking the window list.
                if (activeWin == IntPtr.Zero)
                {
                    result = false;
                }
                else
                {
                    // For each candidate dialog, its native handle is compared with the foreground
                    // handle. The first match returns true.
                    desktop = ApplicationController.GetInstance().Context.Desktop;

                    if (desktop != null)
                    {
                        foreach (var w in desktop.Windows)
                        {
                            if (w.GetType().Name.Contains("MsBox") || w.Title == "Application crashed")
                            {
                                // TryGetPlatformHandle can return null, for example for a window
                                // with no native handle yet, so null is checked before reading
                                // Handle.
                                var handle = w.TryGetPlatformHandle();

                                if (handle != null && handle.Handle == activeWin)
                                {
                                    return true;
                                }
                            }
                        }
                    }

                    // If we didn't find it via the window object, fall back to window text check
                    if (GetWindowText(activeWin, new StringBuilder(256), 256).ToString() == "Application crashed")
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch
            {
                // Any exception counts as "not in the foreground". On a platform without
                // user32.dll, the P/Invoke call throws and ends up here.
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Closes the currently open Crash Dialog.
        /// </summary>
        public static void CloseCurrentCrashDialog()
        {
            // Only the first window that passes the crash-dialog test is handled, even if several
            // are open. Nothing happens when there is no desktop lifetime or no match.
            Window? window = null;
            var desktop = ApplicationController.GetInstance().Context.Desktop;

            // Find the crash dialog window
            if (desktop == null)
            {
                return;
            }

            foreach (var w in desktop.Windows)
            {
                if (w.GetType().Name.Contains("MsBox") || w.Title == "Application crashed")
                {
                    window = w;
                    break;
                }
            }

            if (window != null)
            {
                // Collects every Button in the dialog's visual tree, in traversal order, so
                // buttons[0] below is the first button met in that walk.
                var buttons = window.GetVisualDescendants()
                                    .OfType<Button>()
                                    .ToList();

                foreach (var button in buttons)
                {
                    // Identify the "No" button by its content or by its name
                    if (button.Content?.ToString() == "No" ||
                        button.Name?.Contains("noButton") == true ||
                        button.Name?.Contains("NoButton") == true)
                    {
                        // Raising ClickEvent runs the button's Click handlers as a user click
                        // would. The method stops after the first button that matches by content
                        // "No" or by a name containing noButton or NoButton.
                        button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                        return;
                    }
                }

                // If we couldn't specifically find the No button, click the first button
                if (buttons.Count > 0)
                {
                    // Fallback when no button looks like "No": the first button in traversal order
                    // is clicked instead, whatever it does.
                    buttons[0].RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
                else
                {
                    // If we can't find any buttons, try closing the window directly
                    window.Close();
                }
            }
        }

        #endregion Public Methods
        #region Interop

        /// <summary>
        /// Win32 imports used only by IsCrashDialogInForeground. They exist only on Windows, and
        /// that method's catch absorbs failures elsewhere.
        /// </summary>
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();

        /// <summary>
        /// CharSet.Unicode binds to the wide-character version, so the StringBuilder receives
        /// UTF-16 text. cch is the buffer size in characters.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        static extern int GetWindowText(IntPtr hWnd, StringBuilder lpString, int cch);

        #endregion Interop

        #region Public Constructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public MainWindow()
        {
            // Texture servers start before the model, controls or timeline presenter are created.
            ApplicationController.GetInstance().InitializeTextureServers();

            // model is declared outside this file. MainWindowModel casts it back, so it must hold
            // a MainWindowModel or that property throws InvalidCastException.
            model = new MainWindowModel();

            Init();
            // Copies the application-level top-panel flag into this window's context before the
            // controls are built.
            WindowContext.IsShownTopPanel = AppContext.IsTopPanelForMainWindowShown;

            // Each RelayCommand wraps one click handler. Readonly fields can only be assigned here
            // in the constructor.
            newClickCommand = new RelayCommand(OnNewClick);
            openClickCommand = new RelayCommand(OnOpenClick);
            saveClickCommand = new RelayCommand(OnSaveClick);
            saveAsClickCommand = new RelayCommand(OnSaveAsClick);
            exportLssClickCommand = new RelayCommand(OnExportLSSClick);
            importLssClickCommand = new RelayCommand(OnImportLSSClick);

            undoClickCommand = new RelayCommand(OnUndoClick);
            redoClickCommand = new RelayCommand(OnRedoClick);
            cutSceneClickCommand = new RelayCommand(OnCutSceneClick);
            copySceneClickCommand = new RelayCommand(OnCopySceneClick);
            pasteSceneClickCommand = new RelayCommand(OnPasteSceneClick);
            addBankClickCommand = new RelayCommand(OnAddBankClick);
            renameBankClickCommand = new RelayCommand(OnRenameBankClick);
            removeBankClickCommand = new RelayCommand(OnRemoveBankClick);
            addStripSceneClickCommand = new RelayCommand(OnAddStripSceneClick);
            addVideoSceneClickCommand = new RelayCommand(OnAddVideoSceneClick);
            addMultiSceneClickCommand = new RelayCommand(OnAddMultiSceneClick);
            removeSceneClickCommand = new RelayCommand(OnRemoveSceneClick);
            editSceneClickCommand = new RelayCommand(OnEditSceneClick);

            playPauseShowClickCommand = new RelayCommand(OnPlayPauseShowClick);
            playFromShowClickCommand = new RelayCommand(OnPlayFromShowClick);
            stopShowClickCommand = new RelayCommand(OnStopShowClick);
            addShowClickCommand = new RelayCommand(OnAddShowClick);
            renameShowClickCommand = new RelayCommand(OnRenameShowClick);
            removeShowClickCommand = new RelayCommand(OnRemoveShowClick);

            mappingClickCommand = new RelayCommand(OnMappingClick);
            controlsClickCommand = new RelayCommand(OnControlsClick);
            sceneStartCommandsClickCommand = new RelayCommand(SceneStartCommandsClick);
            sceneEndCommandsClickCommand = new RelayCommand(SceneEndCommandsClick);
            startupCommandsClickCommand = new RelayCommand(OnStartupCommandsClick);
            workspaceSettingsClickCommand = new RelayCommand(OnWorkspaceSettingsClick);
            softwareSettingsClickCommand = new RelayCommand(OnSoftwareSettingsClick);
            lssSpiSettingsClickCommand = new RelayCommand(OnLssSpiSettingsClick);
            backgroundClickCommand = new RelayCommand(OnBackgroundClick);
            foregroundClickCommand = new RelayCommand(OnForegroundClick);
            exportToSDCardCommand = new RelayCommand(OnExportToSDCardClick);

            exportSceneClickCommand = new RelayCommand(OnExportSceneClick);
            exportBankClickCommand = new RelayCommand(OnExportBankClick);
            exportShowClickCommand = new RelayCommand(OnExportShowClick);

            importSceneClickCommand = new RelayCommand(OnImportSceneClick);
            importBankClickCommand = new RelayCommand(OnImportBankClick);
            importShowClickCommand = new RelayCommand(OnImportShowClick);
            renderVideoSceneClickCommand = new RelayCommand(OnRenderVideoSceneClick);
            renderVideoShowClickCommand = new RelayCommand(OnRenderVideoShowClick);
            removeUnusedScenesButtonCommand = new RelayCommand(OnRemoveUnusedScenesButtonClick);
            resetClickCommand = new RelayCommand(OnResetClick);

            layout1ClickCommand = new RelayCommand(OnLayout1Click);
            layout2ClickCommand = new RelayCommand(OnLayout2Click);
            layout3ClickCommand = new RelayCommand(OnLayout3Click);
            // Fullscreen and edit mode use toggle methods, so running the same command twice
            // returns to the starting state.
            fullscreenLSSCommand = new RelayCommand(ToggleFullScreen);
            editModeCommand = new RelayCommand(ToggleEditMode);
            aboutClickCommand = new RelayCommand(OnAboutClick);
            helpClickCommand = new RelayCommand(OnHelpClick);
            feedbackClickCommand = new RelayCommand(OnFeedbackClick);
            // The window is its own DataContext, so XAML bindings such as NewCommand resolve
            // against these properties. It is set before InitializeComponent so the commands are
            // ready when the markup binds.
            DataContext = this;

            // Runs CloseOtherWindows when this window starts closing.
            Closing += CloseOtherWindows;


            // Loads the XAML and fills the named controls, such as previewDockWindow,
            // banksDockWindow and headerTabControl. The override properties below return
            // null-derived failures if read before this call.
            InitializeComponent(true, true);


            // Add the timeline presenter
            ApplicationController.GetInstance().RenderingMachine.Context.GetHandles().Add(new TimelinePresenter());

            // Both calls come after InitializeComponent because they use loaded controls.
            // InitTopPanel receives the headerTabControl from the markup.
            UpdateControls();
            InitTopPanel(headerTabControl);

            // The log write happens under LockManager's write lock. The using block disposes the
            // lock and releases it even if logging throws.
            using (LockManager.Instance.WriteLock())
            {
                EZLogger.Info("MainWindow initialisation was completed");
            }
        }
        #endregion Public Constructors

        #region Public Properties

        /// <summary>
        /// Gets the default title, including the workspace path when one is set.
        /// </summary>
        public override string DefaultTitle
        {
            get
            {
                // An empty workspace path gives the plain name. For example, a path of
                // "D:\Shows\Club" gives "LED Strip Studio - D:\Shows\Club". A null path is not
                // equal to "", and concatenation turns it into nothing after the dash.
                if (AppContext.Paths.WorkspacePath != "")
                {
                    return "LED Strip Studio - " + AppContext.Paths.WorkspacePath;
                }

                return "LED Strip Studio";
            }
        }

        /// <summary>
        /// Gets the root dock group.
        /// </summary>
        public override RootDockGroup RootDockGroup => rootDockGroup;

        /// <summary>
        /// Gets the preview control.
        /// </summary>
        public override PreviewUC PreviewUC => previewDockWindow.PreviewUC;

        /// <summary>
        /// Gets the video preview control.
        /// </summary>
        public override VideoPreviewUC VideoPreviewUC => videoPreviewDockWindow.VideoPreviewUC;

        /// <summary>
        /// Gets the banks control.
        /// </summary>
        public override BanksUC BanksUC => banksDockWindow.BanksUC;

        /// <summary>
        /// Gets the shows control.
        /// </summary>
        public override ShowsUC ShowsUC => showsDockWindow.ShowsUC;

        /// <summary>
        /// Gets the model of this window.
        /// </summary>
        public MainWindowModel MainWindowModel => (MainWindowModel)model;

        /// <summary>
        /// Gets whether the preview is redrawn regularly.
        /// </summary>
        public bool IsRegularRedrawing
        {
            get
            {
                // Cases: with no active timeline the preview always redraws regularly. With a
                // timeline but no player it does not. Otherwise it follows the player's IsPlaying.
                if (MainWindowModel.ActiveTimelineUC == null)
                {
                    return true;
                }

                if (AppContext.Player == null)
                {
                    return false;
                }

                // Read on every access, so the result changes as soon as playback starts or stops,
                // with no cached value.
                return AppContext.Player.IsPlaying;
            }
        }

        /// <summary>
        /// Gets the dock windows of this window.
        /// </summary>
        public override ParentDockWindow[] ParentDockWindows => new ParentDockWindow[]
        {
            banksDockWindow,
            previewDockWindow,
            videoPreviewDockWindow,
            liveSettingsDockWindow,
            showsDockWindow
        };

        /// <summary>
        /// Gets the New command.
        /// </summary>
        public ICommand NewCommand => newClickCommand;
        /// <summary>
        /// Gets the Open command.
        /// </summary>
        public ICommand OpenCommand => openClickCommand;
        /// <summary>
        /// Gets the Save command.
        /// </summary>
        public ICommand SaveCommand => saveClickCommand;
        /// <summary>
        /// Gets the Save As command.
        /// </summary>
        public ICommand SaveAsCommand => saveAsClickCommand;
        /// <summary>
        /// Gets the Import LSS command.
        /// </summary>
        public ICommand ImportLSSCommand => importLssClickCommand;
        /// <summary>
        /// Gets the Export LSS command.
        /// </summary>
        public ICommand ExportLSSCommand => exportLssClickCommand;
        /// <summary>
        /// Gets the Undo command.
        /// </summary>
        public ICommand UndoCommand => undoClickCommand;
        /// <summary>
        /// Gets the Redo command.
        /// </summary>
        public ICommand RedoCommand => redoClickCommand;
        /// <summary>
        /// Gets the Cut Scene command.
        /// </summary>
        public ICommand CutSceneCommand => cutSceneClickCommand;
        /// <summary>
        /// Gets the Copy Scene command.
        /// </summary>
        public ICommand CopySceneCommand => copySceneClickCommand;
        /// <summary>
        /// Gets the Paste Scene command.
        /// </summary>
        public ICommand PasteSceneCommand => pasteSceneClickCommand;
        /// <summary>
        /// Gets the Add Bank command.
        /// </summary>
        public ICommand AddBankCommand => addBankClickCommand;
        /// <summary>
        /// Gets the Rename Bank command.
        /// </summary>
        public ICommand RenameBankCommand => renameBankClickCommand;

        #endregion Public Properties
    }
}
