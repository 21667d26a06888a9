/*
 * Code-behind for the mapping window, which hosts six dockable panels and routes the window's menu
 * and toolbar actions to them. The constructor sets up the title, top panel and save-and-close
 * command, then binds the window to itself. Saving takes the global write lock, sets the saved
 * flag and copies strip data from the mapping workspace into the SD-card workspace. Clipboard
 * actions go to the strip editor's EditorContext. Strip selection and strip creation run through
 * WindowContext.ExecuteCommand as command objects. The shape toolbar buttons pick an editor tool
 * by its type.
 */
using FenbeRa;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using static System.Net.Mime.MediaTypeNames;
using Avalonia.Platform;

using FenbeRa.GUIUtils;
using Avalonia;
using Stream = System.IO.Stream;
using Avalonia.Layout;
using Avalonia.Media.Transformation;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.ApplicationLifetimes;
using NP.Ava.UniDock;
using Avalonia.Threading;
using System.Linq;
using FenbeRa.SystemUtils;
using LSS.GUI.StripEditor;

namespace LSS.GUI.Mapping
{
    public partial class MappingWindow : LSSWindow
    {
        public override RootDockGroup RootDockGroup { get => rootDockGroup; }

        /// <summary>
        /// SaveAndCloseCommand is a get-only auto-property, so it can only be assigned here. It is
        /// set before DataContext and InitializeComponent so that bindings already find it on their
        /// first evaluation.
        /// </summary>
        public MappingWindow()
        {
            Title = DefaultTitle;
            Init();
            WindowContext.IsShownTopPanel = AppContext.IsTopPanelForMappingWindowShown;
            SaveAndCloseCommand = new RelayCommand(OnSaveAndClose);
            DataContext = this;
            InitializeComponent();
        }

        public override string DefaultTitle => "Mapping";

        public StripEditorDockWindow StripEditorDockWindow => stripEditorDockWindow;
        public MappingDockWindow MappingDockWindow => mappingDockWindow;
        public ArtNetDockWindow ArtNetDockWindow => artNetDockWindow;
        public LEDStripsDockWindow LEDStripsDockWindow => ledStripsDockWindow;
        public LEDStripsSettingsDockWindow LEDStripsSettingsDockWindow => ledStripsSettingsDockWindow;
        public LSS.DevExamples.GUI.Examples.ExampleDockWindow ExampleDockWindow => exampleDockWindow;

        /// <summary>
        /// Returns a new array on each read, holding the same six dock windows that the properties
        /// above expose.
        /// </summary>
        public override ParentDockWindow[] ParentDockWindows => [
            ledStripsDockWindow, ledStripsSettingsDockWindow, stripEditorDockWindow,
            mappingDockWindow, artNetDockWindow, exampleDockWindow];

        public System.Windows.Input.ICommand SaveAndCloseCommand { get; }

        // Set once the mapping is saved: closing then neither prompts nor discards.
        private bool saved;

        /// <summary>
        /// Whether the window may close is left entirely to Yes(); its task result is what the base
        /// window receives.
        /// </summary>
        protected override System.Threading.Tasks.Task<bool> OnClosing() => Yes();

        private void OnSave()
        {
            // Setting the flag and copying the strips both happen under one write lock, so no
            // other lock holder sees one without the other.
            using (LockManager.Instance.WriteLock())
            {
                saved = true;
                // The SD cards get one device slot per saved controller, as Workspace2.CopyFrom gives them.
                AppContext.WESDCards.CloneStripsFromDcards(AppContext.WEMapping);
            }
        }

        private void saveButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args) => OnSave();

        private void OnSaveAndClose()
        {
            // Save runs first so the saved flag is already set when Close starts the closing
            // logic.
            OnSave();
            Close();
        }

        // The mapping is edited in place through this window's commands; undoing them all restores it.
        private void DiscardChanges() => WindowContext.UndoAll();

        // The editor draws the workspace's background image (WEViews.BackgroundPath) once it is shown.
        private void OnOpenBackground() => StripEditorDockWindow.UC.Redraw();

        private void OnCopy() => StripEditorDockWindow.UC.EditorContext.CopySelected();

        private void OnPaste() => StripEditorDockWindow.UC.EditorContext.StartPasting();

        /// <summary>
        /// Copy and removal share one write lock, so the selection cannot change between being
        /// copied and being removed.
        /// </summary>
        private void OnCut()
        {
            using (LockManager.Instance.WriteLock())
            {
                OnCopy();
                StripEditorDockWindow.UC.EditorContext.RemoveSelectedSegments();
            }
        }

        /// <summary>
        /// Selected indexes become strip objects before anything is removed. For example, indexes
        /// {0, 2} give the strips at positions 0 and 2, and ToList fixes that list so later index
        /// shifts cannot affect it.
        /// </summary>
        private void OnDeleteStrips() =>
            LEDStripsDockWindow.UC.RemoveStrips(AppContext.SelStripIndexes.Select(i => AppContext.WEStrips.LEDStrips[i]).ToList());

        /// <summary>
        /// Unselect-all and select-every-index are wrapped in a single MultiCommand2. With 3 strips
        /// the range is [0, 1, 2]; with no strips it is empty, so only the unselect takes effect.
        /// </summary>
        private void OnSelectAllStrips() =>
            WindowContext.ExecuteCommand(new MultiCommand2(new UnselectAllStripsAction(),
                new SelectStripAction(Enumerable.Range(0, AppContext.WEStrips.LEDStrips.Count).ToList()), true, "Select all strips"), true);

        private void OnUnselectStrips() => WindowContext.ExecuteCommand(new UnselectAllStripsAction(), true);

        private void OnAddDigitalStrip() => AddStrip(false);

        private void OnAddAnalogStrip() => AddStrip(true);

        /// <summary>
        /// The id and unique name are taken from the strips workspace at call time, so each added
        /// strip gets fresh values. Only isAnalog differs between the digital and analog menu
        /// entries.
        /// </summary>
        private void AddStrip(bool isAnalog) =>
            WindowContext.ExecuteCommand(new AddStripAction(AppContext.WEStrips.NextFreeId(), AppContext.WEStrips.GenerateUniqueName(), isAnalog), true);

        /// <summary>
        /// Each toolbar button passes a tool type, not an instance, to SelectEditorTool.
        /// </summary>
        private void addPointsButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args) => SelectEditorTool(typeof(SETAdd));
        private void addCircleButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args) => SelectEditorTool(typeof(SETAddCircle));
        private void addRectangleButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args) => SelectEditorTool(typeof(SETAddRectangle));
        private void addHorizontalLinesButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args) => SelectEditorTool(typeof(SETAddHorizLines));
        private void addVerticalLinesButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args) => SelectEditorTool(typeof(SETAddVertLines));
        private void addPolygonButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args) => SelectEditorTool(typeof(SETAddPolygon));
        private void moveButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args) => SelectEditorTool(typeof(SETEdit));
        private void resizeButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args) => SelectEditorTool(typeof(SETScale));
        private void rotateButton_OnClick(object? sender, Avalonia.Interactivity.RoutedEventArgs args) => SelectEditorTool(typeof(SETRotate));
    }
}
