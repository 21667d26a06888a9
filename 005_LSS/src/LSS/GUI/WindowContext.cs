/*
 * Keeps the per-window editing state of an Avalonia window and publishes its changes through
 * ReactiveUI property notifications. This state covers the undo/redo command history, the
 * selections in the control-binding editors, the selected MIDI device, MTC show and demo indices,
 * the scene and timeline copy buffers, and the top panel and full-screen layout flags. Commands
 * enter through ExecuteCommand and PrivateExecuteCommand, which append to history, fold a command
 * into a matching previous one, and park unremembered select commands in a side list while the
 * user stands at an undone position. Undo, Redo and UndoAll then move commandIterator over that
 * same list. Init binds the owning window and must run before anything that uses window or
 * history, and Deinit clears history and restores the scene that was selected before the window
 * opened.
 */
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Platform;
using Avalonia.Threading;
using LSS.Data;
using LSS.Data.Scenes.StripScene;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace LSS.GUI {
    /// <summary>
    /// Every setter below compares with the stored value first and raises notifications only on a
    /// real change, so bound views refresh only when something moved.
    /// </summary>
    public class WindowContext : ReactiveObject {
        LSSWindow window;

        /// <summary>
        /// Executed commands in order of execution. After Init or ClearCommands, index 0 holds a
        /// "(Start)" NoOpAction, so commandIterator 0 means nothing is left to undo. Entries after
        /// commandIterator are undone ones that Redo can re-run; a new remembered command cuts them
        /// off.
        /// </summary>
        List<CommandBase2> history = new List<CommandBase2>();
        /// <summary>
        /// Select-type commands run with remember false while commandIterator is behind the end of
        /// history. They execute without touching the redo tail. Undo pops them one at a time, and
        /// Redo drains them. The next command that goes to history appends them after the tail is
        /// cut off.
        /// </summary>
        List<CommandBase2> selectingHistory = new List<CommandBase2>();
        List<CommandBase2> laterProcessingCommands = new List<CommandBase2>();

        int commandIterator; // index of current command in history
        /// <summary>
        /// Stores the remember flag of the last command that reached history. While it is true, the
        /// next command is not folded into the last history entry, so an explicitly remembered step
        /// keeps its own undo entry.
        /// </summary>
        bool lastExecCmdWasImpRemb = false;
        /// <summary>
        /// True while Execute, ExecuteCore, InvExecute or Run of a command is on the stack.
        /// ExecuteCommand drops any command issued in the meantime, so handlers fired by a running
        /// command add no nested history entries.
        /// </summary>
        bool isCommandProcessing;
        /// <summary>
        /// Set only around the inverse and forward calls in Undo and Redo, so code they trigger can
        /// ask IsUndo and IsRedo which direction it is running in.
        /// </summary>
        bool isUndo;
        bool isRedo;

        /// <summary>
        /// Current selections in the binding editors. Each list has Select, SelectOnly and Unselect
        /// overloads below, which raise the matching Selected... and IsSelectedSome... names.
        /// </summary>
        AvaloniaList<KeyBinding> selectedKeyboardCommands = new AvaloniaList<KeyBinding>();
        AvaloniaList<ReactivoTrigger> selectedReactivoCommands = new AvaloniaList<ReactivoTrigger>();

        /// <summary>
        /// Handed to drawing code through GetRedrawContext. Forward execution sets fromRun and Undo
        /// sets fromInvRun on it, and Init replaces it with a fresh instance.
        /// </summary>
        RedrawContext redrawContext = new RedrawContext();

        AvaloniaList<MidiControlItem> selectedMidiNotes = new AvaloniaList<MidiControlItem>();
        AvaloniaList<ControlBinding> selectedMidiSpecialCommands = new AvaloniaList<ControlBinding>();
        AvaloniaList<ControlConditionAction> selectedArtnetSpecialCommands = new AvaloniaList<ControlConditionAction>();
        AvaloniaList<ControlConditionItem> selectedDMXInSpecialCommands = new AvaloniaList<ControlConditionItem>();
        AvaloniaList<CommandEntry> selectedStartupCommands = new AvaloniaList<CommandEntry>();
        AvaloniaList<CommandBinding> selectedSceneCommands = new AvaloniaList<CommandBinding>();

        

        /// <summary>
        /// -1 means no selection. Any other value indexes the matching list under
        /// AppContext.WEControls (MIDI devices, MTC shows, demos), and the Sel... getters read it
        /// without a range check.
        /// </summary>
        int selMIDIDeviceIndex = -1;
        int selMTCShowIndex = -1;
        int selDemoIndex = -1;

        CopyBuffer timelineCopyBuffer = new CopyBuffer();

        /// <summary>
        /// The application's selected scene when this window was initialised, captured only if the
        /// window opened before it was the main window. Deinit selects it again.
        /// </summary>
        Scene origSelectedScene = null;

        /// <summary>
        /// Set when some changes in show were detected.
        /// </summary>
        bool changesDetected = false;

        /// <summary>
        /// Filled by CopyScene with a clone of the source scene; it stays null until the first
        /// copy, which HasCopiedScene reports.
        /// </summary>
        Scene copiedScene;
        TimeGraphEffect copiedTimeGraph;

        /// <summary>
        /// Set at once by DisableMouseEvent and cleared on the UI thread 100 ms after
        /// EnableMouseEvent.
        /// </summary>
        bool disableMouseEvents;

        EffectBase highlightEffect;

        /// <summary>
        /// The persistent top panel state and the temporary one are kept apart, so a temporary show
        /// can be withdrawn (see CopyScene) without changing the persistent setting.
        /// </summary>
        bool isShownTopPanel = false;
        bool isTemporaryShownTopPanel = false;

        int selectedTabIndex = -1;

        /// <summary>
        /// isEditingMode is stored by Init. commandsEnable gates ExecuteCommand only, so Undo and
        /// Redo still work while commands are disabled.
        /// </summary>
        bool isEditingMode = true;
        bool commandsEnable = true;

        /// <summary>
        /// Tests whether the window's centre lies in the primary screen's working area, and answers
        /// true when there is no window, no screen or no primary screen. Width and height are
        /// rounded and kept at least 1. Example: Position (100, 50) with Bounds 800 x 600 gives a
        /// centre of (500, 350), which is then checked against WorkingArea.
        /// </summary>
        public bool IsOnPrimaryScreen {
            get {
                if (window == null) { return true; }

                Screens screens = window.Screens;
                if (screens == null || screens.ScreenCount == 0) { return true; }

                Screen primary = screens.Primary;
                if (primary == null) { return true; }

                int windowWidth = Math.Max(1, (int)Math.Round(window.Bounds.Width));
                int windowHeight = Math.Max(1, (int)Math.Round(window.Bounds.Height));

                int centerX = window.Position.X + windowWidth / 2;
                int centerY = window.Position.Y + windowHeight / 2;

              PixelPoint windowCenter = new PixelPoint(centerX, centerY);

                return primary.WorkingArea.Contains(windowCenter);
            }
        }

        public int MouseSensitive { get { return 20; } }
        public int DrawingPointSize { get { return 10; } }

        public AvaloniaList<MidiControlItem> SelectedMidiNotes { get => selectedMidiNotes; }
        public AvaloniaList<KeyBinding> SelectedKeyboardCommands { get => selectedKeyboardCommands; }
        public AvaloniaList<ReactivoTrigger> SelectedReactivoCommands { get => selectedReactivoCommands; }
        public AvaloniaList<ControlBinding> SelectedMidiSpecialCommands { get => selectedMidiSpecialCommands; }
        public AvaloniaList<ControlConditionAction> SelectedArtnetSpecialCommands { get => selectedArtnetSpecialCommands; }
        public AvaloniaList<ControlConditionItem> SelectedDMXInSpecialCommands { get => selectedDMXInSpecialCommands; }
        public AvaloniaList<CommandEntry> SelectedStartupCommands { get => selectedStartupCommands; }
        public AvaloniaList<CommandBinding> SelectedSceneCommands { get => selectedSceneCommands; }

        /// <summary>
        /// Same test as Count != 0, written differently.
        /// </summary>
        public bool IsSelectedSomeSceneCommands { get => 1 <= selectedSceneCommands.Count; }

        public bool IsSelectedSomeMidiNotes { get => selectedMidiNotes.Count != 0; }
        public bool IsSelectedSomeMidiSpecialCommands { get => selectedMidiSpecialCommands.Count != 0; }
        public bool IsSelectedSomeArtnetSpecialCommands { get => selectedArtnetSpecialCommands.Count != 0; }
        public bool IsSelectedSomeKeyboardCommands { get => selectedKeyboardCommands.Count != 0; }
        public bool IsSelectedSomeReactivoCommands { get => selectedReactivoCommands.Count != 0; }
        public bool IsSelectedSomeDMXInSpecialCommands { get => selectedDMXInSpecialCommands.Count != 0; }
        public bool IsSelectedSomeStartupCommands { get => selectedStartupCommands.Count != 0; }

        /// <summary>
        /// Needs more than one entry because entry 0 is the start sentinel; undone entries still
        /// count.
        /// </summary>
        public bool ContainsExecutedCommands { get => 1 < history.Count; }

        /// <summary>
        /// A real change raises the notification and calls UpdateTitle, which writes window.Title,
        /// so changing the value needs a bound window.
        /// </summary>
        public bool ChangesDetected {
            get => changesDetected;

            set {
                if (changesDetected == value) { return; }

                changesDetected = value;

                this.RaisePropertyChanged("ChangesDetected");

                UpdateTitle();
            }
        }

        /// <summary>
        /// Example: with history [Start, A, B] and commandIterator 2, CanUndo is true and CanRedo
        /// false; after one Undo the iterator is 1 and both are true.
        /// </summary>
        public bool CanUndo { get => 0 < commandIterator; }
        public bool CanRedo { get => commandIterator< history.Count - 1; }

        /// <summary>
        /// Init subscribes to SelLibGroup and SelStripAnim on AppContext and re-raises this name
        /// when either changes, so bound commands re-evaluate.
        /// </summary>
        public bool CanInsertAnimToLibGroup {
            get {
                return ApplicationHost.GetInstance().Context.SelLibGroup != null;
            }
        }

        public CopyBuffer TimelineCopyBuffer { get => timelineCopyBuffer; }

        public TimeGraphEffect CopiedTimeGraph { get => copiedTimeGraph; set => copiedTimeGraph = value; }

        public Scene CopiedScene {get => copiedScene; }

        public bool HasCopiedScene { get => copiedScene != null; }

        /// <summary>
        /// Besides its own names, the setter raises IsHiddenTopPanel and TopPanelHeight, which are
        /// derived from the same field. When the owner is the main window, it also asks AppContext
        /// to re-raise its combined top-bar visibility properties.
        /// </summary>
        public bool IsShownTopPanel {
            get => isShownTopPanel;

            set {
                if (isShownTopPanel == value) { return; }

                isShownTopPanel = value;

                this.RaisePropertyChanged("IsShownTopPanel");
                this.RaisePropertyChanged("IsHiddenTopPanel");

                this.RaisePropertyChanged("TopPanelHeight");
                this.RaisePropertyChanged("TopPanelHeight");

                if (AppContext != null && window != null && window is MainWindow.MainWindow) {
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrFullscreen));
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsHiddenAndFullscreen));
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShown));
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShownAndIsEditMode));
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShownAndIsNotEditMode));
                }

            }
        }

        public bool IsHiddenTopPanel {
            get => !isShownTopPanel;
        }

        /// <summary>
        /// On Windows, full screen is read from the window's IsBorderlessFullscreen flag; on other
        /// systems it is read from WindowState.FullScreen. Both paths answer false when no window
        /// is bound.
        /// </summary>
        public bool IsFullScreen {
            get {
                if (OperatingSystem.IsWindows()) {
                    if (window == null) { return false; }
                    return window.IsBorderlessFullscreen;
                }
                else {
                    if (window == null) { return false; }
                    return window.WindowState == WindowState.FullScreen;
                }

            }
        }
        
        /// <summary>
        /// Returns 70 on macOS while not in full screen, and 0 in every other case.
        /// </summary>
        public double UndoRedoLeftMargin {
            get {
                if (OperatingSystem.IsMacOS()) {
                    if (IsFullScreen) {
                        return 0;
                    }
                    else {
                        return 70;
                    }
                }

                return 0;
            }
        }

        /// <summary>
        /// Yields 0 whenever the owner is the main window and AppContext hides its top bars.
        /// Otherwise it yields 28 + 84 = 112 when the panel is shown and 24 when it is collapsed.
        /// Example: a shown panel on another window gives 112, and a hidden panel on the main
        /// window with its bars visible gives 24.
        /// </summary>
        public int TopPanelHeight {
            get {
                if (IsShownTopPanel) {
                    if (window != null && window is MainWindow.MainWindow && AppContext.IsMainTopBarsVisible == false) {
                        return 0;
                    }
                    else {
                        return 28 + 84;
                    }
                }
                else if(window !=null && window is MainWindow.MainWindow && AppContext.IsMainTopBarsVisible == false) {
                    return 0;
                }

                return 24;
            }
        }

        /// <summary>
        /// Only the main window defers to AppContext; any other window, or no window, reports the
        /// bars as visible.
        /// </summary>
        public bool IsMainTopBarsVisible {
            get {
                if (window == null) { return true; }

                if (window is MainWindow.MainWindow) {
                    return AppContext.IsMainTopBarsVisible;
                }

                return true;
            }
        }

        /// <summary>
        /// Raises TopPanelHeight as well, because the height getter is bound to it in the views.
        /// For the main window, it re-raises the AppContext properties that combine the bars with
        /// the temporary state.
        /// </summary>
        public bool IsTemporaryShownTopPanel {
            get => isTemporaryShownTopPanel;

            set {
                if (isTemporaryShownTopPanel == value) { return; }

                isTemporaryShownTopPanel = value;

                this.RaisePropertyChanged("IsTemporaryShownTopPanel");
                this.RaisePropertyChanged("IsTemporaryHiddenTopPanel");

                this.RaisePropertyChanged("TopPanelHeight");

                if (window != null && window is MainWindow.MainWindow) {
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShown));
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShownAndIsEditMode));
                    AppContext.RaisePropertyChanged(nameof(AppContext.IsMainTopBarsVisibleOrTempShownAndIsNotEditMode));
                }
            }
        }

        public bool IsTemporaryHiddenTopPanel {
            get => !isTemporaryShownTopPanel;
        }

        public bool IsDisableMouseEvents { get => disableMouseEvents; }

        /// <summary>
        /// SelectedTabIndexReadonly mirrors the same field, and the setter raises both names.
        /// </summary>
        public int SelectedTabIndex {
            get => selectedTabIndex;

            set {
                if (selectedTabIndex == value) { return; }

                selectedTabIndex = value;

                this.RaisePropertyChanged("SelectedTabIndex");
                this.RaisePropertyChanged("SelectedTabIndexReadonly");
            }
        }

        public int SelectedTabIndexReadonly { get => selectedTabIndex; }

        /// <summary>
        /// Returns null for -1. Any other index is used directly on MidiDevices, so it must stay
        /// inside that list's range whenever devices are removed.
        /// </summary>
        public MidiDeviceMapping SelMIDIDevice {
            get {
                IAvaloniaList<MidiDeviceMapping> midiDevices = AppContext.WEControls.MIDI.MidiDevices;

                if (selMIDIDeviceIndex == -1) { return null; }
                else { return midiDevices[selMIDIDeviceIndex]; }
            }
        }

        /// <summary>
        /// Also raises SelMIDIDevice and IsSomeMIDIDeviceSelected, which are computed from this
        /// index.
        /// </summary>
        public int SelMIDIDeviceIndex {
            get => selMIDIDeviceIndex;

            set {
                if (selMIDIDeviceIndex == value) { return; }
                selMIDIDeviceIndex = value;

                this.RaisePropertyChanged("SelMIDIDeviceIndex");
                this.RaisePropertyChanged("SelMIDIDeviceIndexReadonly");

                this.RaisePropertyChanged("SelMIDIDevice");
                this.RaisePropertyChanged("IsSomeMIDIDeviceSelected");
            }
        }

        public int SelMIDIDeviceIndexReadonly { get => selMIDIDeviceIndex; }

        public bool IsSomeMIDIDeviceSelected { get => selMIDIDeviceIndex != -1; }

        /// <summary>
        /// Same rule as SelMIDIDevice, applied to AppContext.WEControls.MTC.MTCShows.
        /// </summary>
        public MidiTimecodeSync SelMTCShow {
            get {
                MtcShowGroup mtcManager = AppContext.WEControls.MTC;

                if (selMTCShowIndex == -1) { return null; }
                else { return mtcManager.MTCShows[selMTCShowIndex]; }
            }
        }

        public int SelMTCShowIndex {
            get => selMTCShowIndex;

            set {
                if (selMTCShowIndex == value) { return; }
                selMTCShowIndex = value;
                this.RaisePropertyChanged("SelMTCShowIndex");

                this.RaisePropertyChanged("SelMTCShow");
                this.RaisePropertyChanged("IsSomeMTCShowSelected");
            }
        }

        public bool IsSomeMTCShowSelected { get => selMTCShowIndex != -1; }

        /// <summary>
        /// Same rule as SelMIDIDevice, applied to the Demos list of the demo control.
        /// </summary>
        public DemoSequence SelDemo {
            get {
                DemoControl2 demoControl = AppContext.WEControls.DemoControl;

                if (selDemoIndex == -1) { return null; }
                else { return demoControl.Demos[selDemoIndex]; }
            }
        }

        public int SelDemoIndex {
            get => selDemoIndex;

            set {
                if (selDemoIndex == value) { return; }
                selDemoIndex = value;

                this.RaisePropertyChanged("SelDemoIndex");
                this.RaisePropertyChanged("SelDemo");

                this.RaisePropertyChanged("IsSomeDemoSelected");
            }
        }

        public bool IsSomeDemoSelected { get => selDemoIndex != -1; }

        /// <summary>
        /// Reads the last entry of history, not the one at commandIterator, so after an Undo it
        /// returns the undone command. It is null only when history is empty, as after Deinit.
        /// </summary>
        public CommandBase2 HistoryLastCommand {
            get {
                if (0 == history.Count) { return null; }

                return history[history.Count - 1];
            }
        }

        public bool IsMacOS { get => OperatingSystem.IsMacOS(); }
        public bool IsWindows { get => OperatingSystem.IsWindows(); }


        /// <summary>
        /// Leaves the context unbound; Init has to follow before anything that uses window or
        /// history.
        /// </summary>
        public WindowContext() {
        }

        /// <summary>
        /// Hides the window's temporarily shown top panel first, so a window must be bound. Then it
        /// stores a clone of the scene and raises the copy properties.
        /// </summary>
        public void CopyScene(Scene scene, bool insertCopySuffix) {
            window.HideTemporaryTopPanel();

            copiedScene = scene.Clone();

            this.RaisePropertyChanged("CopiedScene");

            this.RaisePropertyChanged("HasCopiedScene");
        }

        /// <summary>
        /// Binds the window, seeds history with the start sentinel and creates a fresh
        /// RedrawContext. Then it hooks AppContext changes and finally calls the OnInit hook of
        /// derived classes.
        /// </summary>
        public void Init(LSSWindow window, bool isEditingMode) {
            this.window = window;
            this.isEditingMode = isEditingMode;
            history.Add(new NoOpAction("(Start)"));
            redrawContext = new RedrawContext();

            Workspace workspace = ApplicationHost.GetInstance().Context.Workspace;
            LSSWindow prevOpenedWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;

            // The scene is remembered only when the window opened before this one is the main
            // window, so Deinit restores the main window's selection.
            if (prevOpenedWindow != null &&
                prevOpenedWindow.GetType() == typeof(MainWindow.MainWindow)) {
                // Store only MainWindow.MainWindow
                origSelectedScene = ApplicationHost.GetInstance().Context.SelectedScene;
            }

            // These subscriptions let CanInsertAnimToLibGroup, which is computed on each read,
            // notify its bindings when either source changes.
            AppContext.WhenAnyValue(x => x.SelLibGroup).Subscribe(x => {
                this.RaisePropertyChanged("CanInsertAnimToLibGroup");
            });

            AppContext.WhenAnyValue(x => x.SelStripAnim).Subscribe(x => {
                this.RaisePropertyChanged("CanInsertAnimToLibGroup");
            });

            OnInit();
        }

        /// <summary>
        /// OnDeinit runs first, while window and history are still in place. The history and
        /// processing flags are then reset, leaving history completely empty.
        /// </summary>
        public void Deinit() {

            OnDeinit();

            history.Clear();
            selectingHistory.Clear();
            commandIterator = 0;

            isCommandProcessing = false;
            isUndo = false;
            isRedo = false;

            // window is cleared before the application context is queried, so code reading Window
            // or GetWindow from here on gets null.
            LSSWindow thisWindow = window;
            window = null;

            Workspace workspace = ApplicationHost.GetInstance().Context.Workspace;
            LSSWindow currWindow = ApplicationHost.GetInstance().Context.LastOpenedWindow;
            LSSWindow prevWindow = ApplicationHost.GetInstance().Context.PrevLastOpenedWindow;
            // Without both a current and a previous window recorded, nothing further is refreshed
            // or restored.
            if (currWindow == null || prevWindow == null) { return; }

            // The previous window is told to refresh its controls, except when the window being
            // closed is the software settings window.
            if (prevWindow != null && (thisWindow is Others.SoftwareSettingsWindow) == false) { prevWindow.UpdateControls(); }

            // A stored scene whose TypeName is "BlackScene" is not re-selected; any other is
            // selected again with false as the second argument.
            if (origSelectedScene != null && origSelectedScene.TypeName != "BlackScene") {
                ApplicationHost.GetInstance().Context.SelectScene(origSelectedScene, false);
            }
        }

        /// <summary>
        /// Empty hooks for derived window contexts. OnInit runs at the end of Init, and OnDeinit at
        /// the start of Deinit.
        /// </summary>
        protected virtual void OnInit() {
        }

        protected virtual void OnDeinit() {
        }

        public void DisableMouseEvent() {
            disableMouseEvents = true;
        }

        public void EnableMouseEvent() {
            // System.Timers.Timer raises Elapsed on a pool thread and repeats by default, so the
            // handler stops it to fire once and moves the write onto the UI thread through the
            // dispatcher.
            System.Timers.Timer timer = new System.Timers.Timer(100);
            timer.Elapsed += (object? sender, ElapsedEventArgs e) => {
                timer.Stop();
                Dispatcher.UIThread.InvokeAsync(() => { disableMouseEvents = false; });
            };
            timer.Start();
        }

        /// <summary>
        /// Read from the host singleton on every access, not cached.
        /// </summary>
        public MainViewModel AppContext { get { return ApplicationHost.GetInstance().Context; } }
        // The strip editor tools ask their window context for the workspace's strips.
        public LedStripCollection WEStrips => AppContext.WEStrips;

        public int MouseSensitivity { get => 10; }
        public int PointSize { get => 6; }

        /// <summary>
        /// Reference ke svemu vlastnimu LSSWindow ... pro identifikaci.
        /// </summary>
        public LSSWindow Window { get => window; }
        // The File and Tools actions of the main window, run through the context of the window
        // they are called from: the scene, bank and show import and export, and the video render
        // of the selected scene or show (each opens its dialog and returns).
        public Task ExportSceneAsync() { (window as MainWindow.MainWindow)?.DockMenuItemExportScene_OnClick(null, null); return Task.CompletedTask; }
        public Task ExportBankAsync() { (window as MainWindow.MainWindow)?.ExportBankAsync(); return Task.CompletedTask; }
        public Task ExportShowAsync() { (window as MainWindow.MainWindow)?.DockMenuItemExportShow_OnClick(null, null); return Task.CompletedTask; }
        public Task ImportSceneAsync() { (window as MainWindow.MainWindow)?.DockMenuItemImportScene_OnClick(null, null); return Task.CompletedTask; }
        public Task ImportBankAsync() { (window as MainWindow.MainWindow)?.DockMenuItemImportBank_OnClick(null, null); return Task.CompletedTask; }
        public Task ImportShowAsync() { (window as MainWindow.MainWindow)?.DockMenuItemImportShow_OnClick(null, null); return Task.CompletedTask; }
        public Task RenderVideoSceneAsync() { (window as MainWindow.MainWindow)?.OpenVideoRenderModeAnimation_Click(null, null); return Task.CompletedTask; }
        public Task RenderVideoShowAsync() { (window as MainWindow.MainWindow)?.OpenVideoRenderModeShow_Click(null, null); return Task.CompletedTask; }


        public List<CommandBase2> History { get => history; }

        public EffectBase HighlightEffect {
            get => highlightEffect;

            set {
                if (highlightEffect == value) { return; }
                highlightEffect = value;
                this.RaisePropertyChanged("HighlightEffect");
            }
        }

        public LSSWindow GetWindow() {
            return window;
        }

        /// <summary>
        /// Also true while the application host runs a command or the workspace is loading, not
        /// only while this context executes one.
        /// </summary>
        public bool IsCommandProcessing() {
            return isCommandProcessing || ApplicationHost.GetInstance().CommandIsProcessing || AppContext.IsWorkspaceLoading;
        }

        public bool IsUndo() {
            return isUndo;
        }

        public bool IsRedo() {
            return isRedo;
        }

        /// <summary>
        /// Returns the first undone entry, or null when the iterator is at the end. Example:
        /// history [Start, A, B] with iterator 1 gives B.
        /// </summary>
        public CommandBase2 GetNextCommand() {

            if (commandIterator >= history.Count - 1) {
                return null;
            }

            return history[commandIterator + 1];
        }

        /// <summary>
        /// Returns null at iterator 0, so the start sentinel is never handed out as the current
        /// command.
        /// </summary>
        public CommandBase2 GetCurrCommand() {
            if (0 >= commandIterator) {
                return null;
            }

            return history[commandIterator];
        }

        /// <summary>
        /// Returns null when the iterator is 1 or less, since index 0 would be the start sentinel.
        /// </summary>
        public CommandBase2 GetPrevCommand() {
            if (1 >= commandIterator) {
                return null;
            }

            return history[commandIterator - 1];
        }

        /// <summary>
        /// Appends to outCommands without clearing it, and walks the whole history including undone
        /// entries. Entries whose TypeName is "MultiCommand" are searched inside through
        /// CollectCommandsByType. Such an entry is also added itself when type is "MultiCommand".
        /// </summary>
        public void GetCommandsByType(ref List<CommandBase2> outCommands, string type) {
            CommandBase2 command;

            foreach (CommandBase2 cmd in history) {
                command = cmd;
                if (command.TypeName == type) {
                    outCommands.Add(command);
                }

                if (command.TypeName == "MultiCommand") {
                    MultiCommand2 multiCommand = (MultiCommand2)command;
                    multiCommand.CollectCommandsByType(ref outCommands, type);
                }
            }
        }

        /// <summary>
        /// Resets history to the single start sentinel with the iterator on it. Setting
        /// ChangesDetected to false also updates the window title.
        /// </summary>
        public void ClearCommands() {
            history.Clear();
            selectingHistory.Clear();
            history.Add(new NoOpAction("(Start)"));
            commandIterator = 0;
            ChangesDetected = false;
            this.RaisePropertyChanged("CanUndo");
            this.RaisePropertyChanged("CanRedo");
        }

        /// <summary>
        /// Invokuje se tehdy kdyz dojde k nejakemu neocekavanemu selectnuti jineho screne/jeho prvku.
        /// </summary>
        public void Reset() {
            // Clears the MIDI note, keyboard, reactivo, MIDI special and Art-Net special
            // selections. The DMX-in, startup and scene command selections are left as they are.
            selectedMidiNotes.Clear();
            selectedKeyboardCommands.Clear();
            selectedReactivoCommands.Clear();

            selectedMidiSpecialCommands.Clear();
            selectedArtnetSpecialCommands.Clear();
        }

        /// <summary>
        /// Adds without checking for duplicates, so selecting the same note twice puts it in the
        /// list twice.
        /// </summary>
        public void Select(MidiControlItem note) {
            selectedMidiNotes.Add(note);
            this.RaisePropertyChanged("SelectedMidiNotes");
            this.RaisePropertyChanged("IsSelectedSomeMidiNotes");

        }

        public void SelectOnly(MidiControlItem note) {
            selectedMidiNotes.Clear();
            Select(note);
        }

        /// <summary>
        /// The notifications are raised once after all items are added, not once per item.
        /// </summary>
        public void Select(List<MidiControlItem> midiNotes) {
            foreach (MidiControlItem note in midiNotes) {
                selectedMidiNotes.Add(note);
            }
            this.RaisePropertyChanged("SelectedMidiNotes");
            this.RaisePropertyChanged("IsSelectedSomeMidiNotes");
        }

        public void SelectOnly(List<MidiControlItem> midiNotes) {
            selectedMidiNotes.Clear();
            Select(midiNotes);
        }

        /// <summary>
        /// Removes the first matching item. When the item is absent, the list stays unchanged but
        /// the notifications are still raised.
        /// </summary>
        public void Unselect(MidiControlItem note) {
            selectedMidiNotes.Remove(note);
            this.RaisePropertyChanged("SelectedMidiNotes");
            this.RaisePropertyChanged("IsSelectedSomeMidiNotes");
        }

        /// <summary>
        /// Same pattern as the MIDI note overloads, for MIDI special command bindings.
        /// </summary>
        public void Select(ControlBinding scc) {
            selectedMidiSpecialCommands.Add(scc);
            this.RaisePropertyChanged("SelectedMidiSpecialCommands");
            this.RaisePropertyChanged("IsSelectedSomeMidiSpecialCommands");
        }

        public void SelectOnly(ControlBinding scc) {
            selectedMidiSpecialCommands.Clear();
            Select(scc);
        }

        public void Select(List<ControlBinding> midiSpecialCommands) {
            foreach (ControlBinding scc in midiSpecialCommands) {
                selectedMidiSpecialCommands.Add(scc);
            }
            this.RaisePropertyChanged("SelectedMidiSpecialCommands");
            this.RaisePropertyChanged("IsSelectedSomeMidiSpecialCommands");
        }

        public void SelectOnly(List<ControlBinding> midiSpecialCommands) {
            selectedMidiSpecialCommands.Clear();
            Select(midiSpecialCommands);
        }

        public void Unselect(ControlBinding scc) {
            selectedMidiSpecialCommands.Remove(scc);
            this.RaisePropertyChanged("SelectedMidiSpecialCommands");
            this.RaisePropertyChanged("IsSelectedSomeMidiSpecialCommands");
        }

        /// <summary>
        /// Same pattern, for Art-Net condition actions.
        /// </summary>
        public void Select(ControlConditionAction scc) {
            selectedArtnetSpecialCommands.Add(scc);
            this.RaisePropertyChanged("SelectedArtnetSpecialCommands");
            this.RaisePropertyChanged("IsSelectedSomeArtnetSpecialCommands");
        }

        public void SelectOnly(ControlConditionAction scc) {
            selectedArtnetSpecialCommands.Clear();
            Select(scc);
        }

        public void Select(List<ControlConditionAction> midiSpecialCommands) {
            foreach (ControlConditionAction scc in midiSpecialCommands) {
                selectedArtnetSpecialCommands.Add(scc);
            }
            this.RaisePropertyChanged("SelectedArtnetSpecialCommands");
            this.RaisePropertyChanged("IsSelectedSomeArtnetSpecialCommands");
        }

        public void SelectOnly(List<ControlConditionAction> artnetSpecialCommands) {
            selectedArtnetSpecialCommands.Clear();
            Select(artnetSpecialCommands);
        }

        public void Unselect(ControlConditionAction scc) {
            selectedArtnetSpecialCommands.Remove(scc);
            this.RaisePropertyChanged("SelectedArtnetSpecialCommands");
            this.RaisePropertyChanged("IsSelectedSomeArtnetSpecialCommands");
        }

        /// <summary>
        /// Same pattern, for DMX-in condition items.
        /// </summary>
        public void Select(ControlConditionItem scc) {
            selectedDMXInSpecialCommands.Add(scc);
            this.RaisePropertyChanged("SelectedDMXInSpecialCommands");
            this.RaisePropertyChanged("IsSelectedSomeDMXInSpecialCommands");
        }

        public void SelectOnly(ControlConditionItem scc) {
            selectedDMXInSpecialCommands.Clear();
            Select(scc);
        }

        public void Select(List<ControlConditionItem> specialCommands) {
            foreach (ControlConditionItem scc in specialCommands) {
                selectedDMXInSpecialCommands.Add(scc);
            }
            this.RaisePropertyChanged("SelectedDMXInSpecialCommands");
            this.RaisePropertyChanged("IsSelectedSomeDMXInSpecialCommands");
        }

        public void SelectOnly(List<ControlConditionItem> dmxInSpecialCommands) {
            selectedDMXInSpecialCommands.Clear();
            Select(dmxInSpecialCommands);
        }

        public void Unselect(ControlConditionItem scc) {
            selectedDMXInSpecialCommands.Remove(scc);
            this.RaisePropertyChanged("SelectedDMXInSpecialCommands");
            this.RaisePropertyChanged("IsSelectedSomeDMXInSpecialCommands");
        }

        /// <summary>
        /// Same pattern, for keyboard bindings.
        /// </summary>
        public void Select(KeyBinding ev) {
            selectedKeyboardCommands.Add(ev);
            this.RaisePropertyChanged("SelectedKeyboardCommands");
            this.RaisePropertyChanged("IsSelectedSomeKeyboardCommands");
        }

        public void SelectOnly(KeyBinding ev) {
            selectedKeyboardCommands.Clear();
            Select(ev);
        }

        public void Select(List<KeyBinding> keyboardCommands) {
            foreach (KeyBinding ej in keyboardCommands) {
                selectedKeyboardCommands.Add(ej);
            }
            this.RaisePropertyChanged("SelectedKeyboardCommands");
            this.RaisePropertyChanged("IsSelectedSomeKeyboardCommands");
        }

        public void SelectOnly(List<KeyBinding> keyboardCommands) {
            selectedKeyboardCommands.Clear();
            Select(keyboardCommands);
        }

        public void Unselect(KeyBinding ev) {
            selectedKeyboardCommands.Remove(ev);
            this.RaisePropertyChanged("SelectedKeyboardCommands");
            this.RaisePropertyChanged("IsSelectedSomeKeyboardCommands");
        }

        /// <summary>
        /// Same pattern, for reactivo triggers.
        /// </summary>
        public void Select(ReactivoTrigger ev) {
            selectedReactivoCommands.Add(ev);
            this.RaisePropertyChanged("SelectedReactivoCommands");
            this.RaisePropertyChanged("IsSelectedSomeReactivoCommands");
        }

        public void SelectOnly(ReactivoTrigger ev) {
            selectedReactivoCommands.Clear();
            Select(ev);
        }

        public void Select(List<ReactivoTrigger> reactivoCommands) {
            foreach (ReactivoTrigger ej in reactivoCommands) {
                selectedReactivoCommands.Add(ej);
            }
            this.RaisePropertyChanged("SelectedReactivoCommands");
            this.RaisePropertyChanged("IsSelectedSomeReactivoCommands");
        }

        public void SelectOnly(List<ReactivoTrigger> reactivoCommands) {
            selectedReactivoCommands.Clear();
            Select(reactivoCommands);
        }

        public void Unselect(ReactivoTrigger ev) {
            selectedReactivoCommands.Remove(ev);
            this.RaisePropertyChanged("SelectedReactivoCommands");
            this.RaisePropertyChanged("IsSelectedSomeReactivoCommands");
        }

        /// <summary>
        /// Same pattern, for startup command entries.
        /// </summary>
        public void Select(CommandEntry startupCmd) {
            selectedStartupCommands.Add(startupCmd);
            this.RaisePropertyChanged("SelectedStartupCommands");
            this.RaisePropertyChanged("IsSelectedSomeStartupCommands");
        }

        public void SelectOnly(CommandEntry startupCmd) {
            selectedStartupCommands.Clear();
            Select(startupCmd);
        }

        public void Select(List<CommandEntry> commands) {
            foreach (CommandEntry command in commands) {
                selectedStartupCommands.Add(command);
            }
            this.RaisePropertyChanged("SelectedStartupCommands");
            this.RaisePropertyChanged("IsSelectedSomeStartupCommands");
        }

        public void SelectOnly(List<CommandEntry> commands) {
            selectedStartupCommands.Clear();
            Select(commands);
        }

        public void Unselect(CommandEntry startupCmd) {
            selectedStartupCommands.Remove(startupCmd);
            this.RaisePropertyChanged("SelectedStartupCommands");
            this.RaisePropertyChanged("IsSelectedSomeStartupCommands");
        }

        /// <summary>
        /// Same pattern, for scene command bindings.
        /// </summary>
        public void Select(CommandBinding cmd) {
            selectedSceneCommands.Add(cmd);

            this.RaisePropertyChanged("SelectedSceneCommands");
            this.RaisePropertyChanged("IsSelectedSomeSceneCommands");
        }

        public void SelectOnly(CommandBinding cmd) {
            selectedSceneCommands.Clear();
            Select(cmd);
        }

        public void Select(List<CommandBinding> commands) {
            foreach (CommandBinding command in commands) {
                selectedSceneCommands.Add(command);
            }

            this.RaisePropertyChanged("SelectedSceneCommands");
            this.RaisePropertyChanged("IsSelectedSomeSceneCommands");
        }

        public void SelectOnly(List<CommandBinding> commands) {
            selectedSceneCommands.Clear();
            Select(commands);
        }

        public void Unselect(CommandBinding cmd) {
            selectedSceneCommands.Remove(cmd);
            this.RaisePropertyChanged("SelectedSceneCommands");
            this.RaisePropertyChanged("IsSelectedSomeSceneCommands");
        }

        /// <summary>
        /// Parses a hex color with an optional leading '#'. Six digits give an opaque color, and
        /// eight digits put alpha in the top byte. Example: "#34c76e" gives r 0x34, g 0xc7, b 0x6e
        /// and a 0xFF; "#80FF0000" gives a 0x80, r 0xFF, g 0 and b 0.
        /// </summary>
        public static SkiaSharp.SKColor HexToSKColor(string hex) {
            hex = hex.TrimStart('#');

            // uint.Parse throws FormatException on characters that are not hex, and
            // OverflowException on more than eight significant digits.
            uint color = uint.Parse(hex, NumberStyles.HexNumber);

            bool hasAlpha = hex.Length == 8 || hex.Length == 4;

            byte a = hasAlpha ? (byte)(color >> 24) : (byte)0xFF;
            byte r = (byte)(color >> 16);
            byte g = (byte)(color >> 8);
            byte b = (byte)(color >> 0);

            return new SkiaSharp.SKColor(r, g, b, a);
        }

        /// <summary>
        /// SceneEffect gets its own colors and every other effect type shares one pair; the strings
        /// are parsed again on each call.
        /// </summary>
        public SkiaSharp.SKColor GetStyleColor(Type effectType) {
            if (effectType == typeof(SceneEffect)) { return HexToSKColor("#34c76e"); }
            else { return HexToSKColor("#6fb1cb"); }
        }

        public SkiaSharp.SKColor GetStyleBackground(Type effectType) {
            if (effectType == typeof(SceneEffect)) { return HexToSKColor("#14871e"); }
            else { return HexToSKColor("#3f718b"); }
        }

        /// <summary>
        /// Copies every history entry except NoOpAction ones, including any undone entries beyond
        /// commandIterator, into a new MultiCommand2 in history order.
        /// </summary>
        public MultiCommand2 GenerateAllCommandsToOneMultiCommand() {
            CommandBase2 tmpHistoryCommand = null;

            MultiCommand2 multiCommand = new MultiCommand2();

            foreach (CommandBase2 par in history) {
                tmpHistoryCommand = par;

                if (tmpHistoryCommand is NoOpAction) {
                    continue;
                }

                multiCommand.AddCommand(tmpHistoryCommand);
            }

            return multiCommand;
        }

        /// <summary>
        /// This method enables execution of commands
        /// </summary>
        public void EnableCommands() {
            // Only ExecuteCommand checks this flag; Undo, Redo and the history-editing methods
            // ignore it.
            commandsEnable = true;
        }

        /// <summary>
        /// This method disables execution of commands
        /// </summary>
        public void DisableCommands() {
            commandsEnable = false;
        }

        /// <summary>
        /// Invokuje se pro vsechny prikazy ... s je priznan explicitRemember se prikaz vlozi 
        /// do history bez promazani 'apendu'.
        /// </summary>
        /// <param name="command"></param>
        /// <param name="explicitRemember"></param>
        public void ExecuteCommand(CommandBase2 command, bool explicitRemember = true) {
            // Commands issued while disabled or while the workspace loads are dropped, not queued.
            if (!commandsEnable || ApplicationHost.GetInstance().Context.IsWorkspaceLoading) {
                // Discard all commands.
                return;
            }

            // A command issued from inside a running command is ignored here as well, leaving
            // history and the iterator unchanged.
            if (isCommandProcessing) {
                return;
            }

            // The result tells whether an existing entry was replaced or a redo tail was cut off,
            // so the window can remove a row before inserting.
            bool removedLastCommand = PrivateExecuteCommand(command, explicitRemember);

            //HistoryChanged == true pak musime refreshit listbox ... 
            if (explicitRemember || command.ActionType != ActionKind.Edit) {
                window.OnHistoryChanged(
                    removedLastCommand ? HistoryChangeType.InsertCommandAndRemoveLastCommand : HistoryChangeType.InsertCommand
                    );
            }
        }

        /// <summary>
        /// Folds the last two history entries into one undo step, described by the previous entry's
        /// Description, or by the current one's when the previous is empty.
        /// </summary>
        public void MergeTwoLastCommands() {
            EZLogger.Info("MergeTwoLastCommands");

            if (history.Count < 2) {
                return;
            }

            // The iterator is stepped back only when it sits on the last entry. Example: 5 entries
            // with iterator 4 becomes 4 entries with iterator 3, still on the last one.
            if (commandIterator == history.Count - 1) {
                commandIterator--;

                this.RaisePropertyChanged("CanUndo");
                this.RaisePropertyChanged("CanRedo");
            }

            CommandBase2 prevCmd = history[history.Count - 2];
            CommandBase2 currCmd = history[history.Count - 1];

            string prevDescription = prevCmd.Description;
            string currDescription = currCmd.Description;

            MultiCommand2 orgMultiCmd = null;
            MultiCommand2 multiCommand = null;
            // When the previous entry is already a MultiCommand2, the last entry is removed and
            // its sub-commands, or the command itself, are appended to that existing multi command
            // in place.
            if (prevCmd is MultiCommand2) {
                orgMultiCmd = (MultiCommand2)prevCmd;
                multiCommand = new MultiCommand2(prevCmd, currCmd, true, prevDescription != "" ? prevDescription : currDescription);

                history.RemoveAt(history.Count - 1);

                if (currCmd is MultiCommand2) {
                    MultiCommand2 multiCommand2 = (MultiCommand2)currCmd;
                    foreach (CommandBase2 cmd in multiCommand2.Commands) {
                        orgMultiCmd.AddCommand(cmd);
                    }
                }
                else {
                    orgMultiCmd.AddCommand(currCmd);
                }
            }
            else {
                // Otherwise both entries are replaced by a new MultiCommand2 that holds them in
                // order.
                multiCommand = new MultiCommand2(prevCmd, currCmd, true, prevDescription != "" ? prevDescription : currDescription);

                history.RemoveAt(history.Count - 1);
                history.RemoveAt(history.Count - 1);

                history.Add(multiCommand);
            }

            window.OnHistoryChanged(HistoryChangeType.Merge2Commands);
        }

        /// <summary>
        /// Steps the iterator back only when it pointed at the removed last entry; an iterator
        /// further back stays where it is. Example: 4 entries with iterator 3 become 3 entries with
        /// iterator 2.
        /// </summary>
        public void RemoveLastCommand() {
            if (commandIterator == history.Count - 1) {
                commandIterator--;
            }
            history.RemoveAt(history.Count - 1);

            this.RaisePropertyChanged("CanUndo");
            this.RaisePropertyChanged("CanRedo");

            window.OnHistoryChanged(HistoryChangeType.RemoveLastCommand);
        }

        // remove all historical information about undoed commands
        public void RemoveUndoedCommands() {
            EZLogger.Info("RemoveUndoedCommands");

            while (commandIterator < history.Count - 1) {
                history.RemoveAt(history.Count - 1);
            }
        }

        /// <summary>
        /// Returns true when the last history entry was replaced by a matching command, or when
        /// undone entries were discarded. Each path runs EnsureDescription, Execute and ExecuteCore
        /// with isCommandProcessing set and ExecutionOrigin at ExecFwd, then resets both.
        /// </summary>
        bool PrivateExecuteCommand(CommandBase2 command, bool remember) {
            MainViewModel AppModel = ApplicationHost.GetInstance().Context;

            bool resultRemovedLastCommand = false;

            // When true, RememberOrigValue is skipped, so the command keeps the original value it
            // already holds or takes from the entry it replaces.
            bool historyContainsCommand = history.Contains(command);


            // At the end of history, a command of the same TypeName that CompareProperty matches
            // in either direction replaces the last entry. It first takes over that entry's
            // original value, so undo returns to the state before the first of the series. The
            // replacement is skipped when the last entry was added with remember true.
            if (commandIterator == history.Count - 1) {
                if (!lastExecCmdWasImpRemb) {
                    CommandBase2 lastCommand = history.Last();

                    if (lastCommand.TypeName == command.TypeName && (command.CompareProperty(lastCommand) || lastCommand.CompareProperty(command))) {
                        command.CopyOrigValue(lastCommand);
                        historyContainsCommand = true;

                        history.RemoveAt(history.Count - 1);
                        resultRemovedLastCommand = true;
                        commandIterator--;

                        this.RaisePropertyChanged("CanUndo");
                        this.RaisePropertyChanged("CanRedo");
                    }
                }
            }
            else {
                // Behind the end of history, an unremembered select command goes to
                // selectingHistory instead, so the redo tail survives. A matching previous select
                // command is replaced in the same way, and this path returns before history or
                // commandIterator change.
                if (!remember && command.ActionType == ActionKind.Select) {
                    if (selectingHistory.Count != 0) {
                        CommandBase2 lastCommand = selectingHistory.Last();

                        if (lastCommand.TypeName == command.TypeName) {
                            if (command.CompareProperty(lastCommand) || lastCommand.CompareProperty(command)) {
                                command.CopyOrigValue(lastCommand);
                                historyContainsCommand = true;

                                selectingHistory.RemoveAt(selectingHistory.Count - 1);
                            }
                        }
                    }
                    selectingHistory.Add(command);
                    if (!historyContainsCommand) { command.RememberOrigValue(ApplicationHost.GetInstance().Context); }
                    isCommandProcessing = true;
                    AppModel.ExecutionOrigin = ExecutionOrigin.ExecFwd;
                    command.EnsureDescription(ApplicationHost.GetInstance().Context);
                    command.Execute(ApplicationHost.GetInstance().Context);
                    command.ExecuteCore(ApplicationHost.GetInstance().Context);
                    isCommandProcessing = false;
                    AppModel.ExecutionOrigin = ExecutionOrigin.Unknown;
                    return resultRemovedLastCommand;
                }
                else {
                    // Any other command behind the end discards the redo tail and then moves the
                    // parked select commands into history ahead of itself. Example: [Start, A, B]
                    // with iterator 1 and one parked select S becomes [Start, A, S] before the new
                    // command is added.
                    while (history.Count - 1 != commandIterator) {
                        history.RemoveAt(history.Count - 1);
                        resultRemovedLastCommand = true;
                    }
                    foreach (CommandBase2 c in selectingHistory) {
                        history.Add(c);
                    }
                    selectingHistory.Clear();
                }
            }

            // Recorded before the add, so the next call knows whether this entry may be replaced.
            lastExecCmdWasImpRemb = remember;

            history.Add(command);

            // The new command becomes the current one, which leaves nothing to redo.
            commandIterator = history.Count - 1;

            // Only Edit commands mark the show as changed, which also updates the window title.
            if (command.ActionType == ActionKind.Edit) {
                ChangesDetected = true;
            }

            this.RaisePropertyChanged("CanUndo");
            this.RaisePropertyChanged("CanRedo");


            if (!historyContainsCommand) { command.RememberOrigValue(ApplicationHost.GetInstance().Context); }
            isCommandProcessing = true;
            AppModel.ExecutionOrigin = ExecutionOrigin.ExecFwd;
            redrawContext.fromRun = true;
            command.EnsureDescription(ApplicationHost.GetInstance().Context);
            // Only remembered commands are written to the log.
            if (remember) { EZLogger.Info("" + command); }
            command.Execute(ApplicationHost.GetInstance().Context);
            command.ExecuteCore(ApplicationHost.GetInstance().Context);
            isCommandProcessing = false;
            AppModel.ExecutionOrigin = ExecutionOrigin.Unknown;
            return resultRemovedLastCommand;
        }

        /// <summary>
        /// Invokuje se pro vsechny prikazy, ktere zpet vrati.
        /// </summary>
        public void Undo() {
            EZLogger.Info("Undo");

            MainViewModel AppModel = ApplicationHost.GetInstance().Context;

            PrintCommands();

            if (selectingHistory.Count != 0) {
                CommandBase2 resCommand = selectingHistory.Last();
                selectingHistory.RemoveAt(selectingHistory.Count - 1);

                isUndo = true;
                isCommandProcessing = true;
                AppModel.ExecutionOrigin = ExecutionOrigin.BackwExec;
                redrawContext.fromInvRun = true;
                resCommand.InvExecute(AppModel);
                resCommand.Run(AppModel);
                isUndo = false;
                isCommandProcessing = false;
                AppModel.ExecutionOrigin = ExecutionOrigin.Unknown;

                if (resCommand.ActionType == ActionKind.Edit) { ChangesDetected = true; }
            }
            else {
                // At the start sentinel there is nothing to undo; the method returns before
                // notifying the window.
                if (commandIterator == 0) { return; }

                CommandBase2 resCommand = history[commandIterator];

                isUndo = true;
                isCommandProcessing = true;
                AppModel.ExecutionOrigin = ExecutionOrigin.BackwExec;
                redrawContext.fromInvRun = true;
                resCommand.InvExecute(AppModel);
                resCommand.Run(AppModel);
                isUndo = false;
                isCommandProcessing = false;
                AppModel.ExecutionOrigin = ExecutionOrigin.Unknown;

                commandIterator--;

                this.RaisePropertyChanged("CanUndo");
                this.RaisePropertyChanged("CanRedo");

                // Undoing an Edit counts as a change too, so the title shows the edited state
                // again.
                if (resCommand.ActionType == ActionKind.Edit) { ChangesDetected = true; }
            }

            window.OnHistoryChanged(HistoryChangeType.Undo);
        }

        /// <summary>
        /// Invokuje se pro vsechny prikazy, ktere obnovi.
        /// </summary>
        public void Redo() {
            EZLogger.Info("Redo");

            PrintCommands();

            MainViewModel AppModel = ApplicationHost.GetInstance().Context;

            while (selectingHistory.Count != 0) {
                CommandBase2 resCommand = selectingHistory.Last();
                selectingHistory.RemoveAt(selectingHistory.Count - 1);

                isRedo = true;
                isCommandProcessing = true;
                AppModel.ExecutionOrigin = ExecutionOrigin.FwdExec;
                redrawContext.fromInvRun = true;
                resCommand.InvExecute(AppModel);
                resCommand.ExecuteCore(AppModel);
                isRedo = false;
                isCommandProcessing = false;
                AppModel.ExecutionOrigin = ExecutionOrigin.Unknown;

                if (resCommand.ActionType == ActionKind.Edit) { ChangesDetected = true; }
            }

            // With no undone entry left, the method returns here; the window is not notified even
            // if select commands were drained.
            if (commandIterator == history.Count - 1) { return; }

            // Next command for execution of Redo
            commandIterator++;

            this.RaisePropertyChanged("CanUndo");
            this.RaisePropertyChanged("CanRedo");

            CommandBase2 command = history[commandIterator];
            isRedo = true;
            isCommandProcessing = true;
            AppModel.ExecutionOrigin = ExecutionOrigin.FwdExec;
            redrawContext.fromRun = true;
            command.Execute(ApplicationHost.GetInstance().Context);
            command.ExecuteCore(ApplicationHost.GetInstance().Context);
            isRedo = false;
            isCommandProcessing = false;
            AppModel.ExecutionOrigin = ExecutionOrigin.Unknown;

            window.OnHistoryChanged(HistoryChangeType.Redo);

            if (command.ActionType == ActionKind.Edit) { ChangesDetected = true; }
        }

        /// <summary>
        /// Calls Undo until the iterator reaches the start sentinel. Parked select commands are
        /// undone first, because each Undo takes them before touching the iterator.
        /// </summary>
        public void UndoAll() {
            EZLogger.Info("UndoAll");

            while (0 != commandIterator) {
                Undo();
            }
        }

        /// <summary>
        /// Pomocna debug funkce
        /// </summary>
        void PrintCommands() {
            CommandBase2 command = null;

            string strCmdIter = string.Format("{0} ", commandIterator);

            foreach (CommandBase2 parHistory in history) {
                command = parHistory;
                strCmdIter += string.Format("{0}, ", command.TypeName);
            }
        }

        /// <summary>
        /// Appends " - Edited" to the window's DefaultTitle while changes are flagged, and restores
        /// DefaultTitle otherwise; a bound window is required.
        /// </summary>
        public void UpdateTitle() {
            if (ChangesDetected) {
                window.Title = string.Format("{0} - {1}", window.DefaultTitle, "Edited");
            }
            else {
                window.Title = window.DefaultTitle;
            }
        }

        /// <summary>
        /// Returns the instance that command execution marks with fromRun and fromInvRun; Init
        /// replaces it.
        /// </summary>
        public RedrawContext GetRedrawContext() {
            return redrawContext;
        }
    }
}
