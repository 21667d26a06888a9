/*
 * Holds the mapping window's XAML population entry point, its leave-the-mapping flow and its
 * highlight-colour picker, plus two builders for a DockManager and a templated ScrollViewer.
 * OfferSavingMapping and RunHiglightColourDialog share the pattern of touching shared state only
 * inside LockManager write locks and awaiting user dialogs outside them. The saved flag,
 * higlightColorDialog and higlightColorDialogResult are fields shared with other parts of the
 * class; the dialog fields are set for the lifetime of one picker run and cleared afterwards.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Markup.Xaml.XamlIl.Runtime;
using LSS;
using LSS.GUI.Mapping;
using LSS.GUI.StripEditor;
using FenbeRa.GUIUtils;
using FenbeRa.Performance;
using FenbeRa.SystemUtils;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Media;
using MsBox.Avalonia;
using MsBox.Avalonia.Base;
using MsBox.Avalonia.Dto;
using MsBox.Avalonia.Enums;
using NP.Ava.UniDock;

#pragma warning disable 0067, 0414
namespace LSS.GUI.Mapping {
    public partial class MappingWindow : LSSWindow {
        // The window has no .axaml: its constructor's InitializeComponent is the populate step below.
        private void InitializeComponent () => PopulateXaml (this);

        private static void PopulateXaml (MappingWindow window) {
            // When a populateHandler delegate is set it does the whole population and the default
            // Populate call is skipped; otherwise Populate runs with a fresh root service
            // provider.
            if (populateHandler != null) {
                populateHandler (window);
                return;
            }
            Populate (XamlIlRuntimeHelpers.CreateRootServiceProviderV3 (null), window);
        }

        /// <summary>
        /// Returns false only when the user cancels or dismisses the message box; every other path
        /// resets the shared selection state and returns true, including the unsaved case with no
        /// detected changes, where DiscardChanges runs and no dialog is shown.
        /// </summary>
        private async Task<bool> OfferSavingMapping () {
            bool showDialog = false;
            using (LockManager.Instance.WriteLock ()) {
                if (!saved) {
                    if (WindowContext.ChangesDetected)
                        showDialog = true;
                    else
                        DiscardChanges ();
                }
            }
            // The message box is awaited after the first write lock is released, so the lock is
            // not held while the user decides.
            if (showDialog) {
                var result = await ShowMsgBoxOfSceneHasBeenChanged ();
                if (result == ButtonResult.Cancel || result == ButtonResult.None) return false;
                // Answering No leaves saved false but still proceeds to the reset and returns
                // true; only Yes marks the mapping as saved.
                if (result == ButtonResult.Yes) saved = true;
            }
            using (LockManager.Instance.WriteLock ()) {
                // Each command is executed with ActionKind.None and the same two flags, passing -1
                // or an empty or invalid GridCell so that the device, address, DMX item, mapping,
                // strip and segment selections are all reset together under one lock.
                ApplicationController.GetInstance ().Context.NumberOfLEDs = 60;
                ApplicationController.GetInstance ().ExecuteCommand (new DeviceRemoveCommand (GridCell.Empty ()), ActionKind.None, true, false);
                ApplicationController.GetInstance ().ExecuteCommand (new AddressArgument (-1), ActionKind.None, true, false);
                ApplicationController.GetInstance ().ExecuteCommand (new SelectDmxItemAction (-1), ActionKind.None, true, false);
                ApplicationController.GetInstance ().ExecuteCommand (new SelectMappingAction (-1), ActionKind.None, true, false);
                ApplicationController.GetInstance ().ExecuteCommand (new StripIndexArg (-1), ActionKind.None, true, false);
                ApplicationController.GetInstance ().ExecuteCommand (new SelectSegmentCommand (GridCell.Invalid ()), ActionKind.None, true, false);
                ApplicationController.GetInstance ().ExecuteCommand (new ClearSelectionCommand (), ActionKind.None, true, false);
            }
            return true;
        }

        private async void OpenBackground () {
            OnOpenBackground ();
        }

        private async void SelectHighlightColour () {
            OnSelectHighlightColour ();
        }

        private async void RunHiglightColourDialog () {
            using (LockManager.Instance.WriteLock ()) {
                HideTemporaryTopPanel ();
                // The picker is seeded with the current highlight colour and custom colours while
                // the lock is held, so it starts from a consistent snapshot of AppContext.
                higlightColorDialog = new RgbwaColorPickerDialog {
                    Title        = "Highlight color",
                    ColorRGBW    = AppContext.HighlightOutputColorRGBW,
                    CustomColors = AppContext.CustomColors
                };
            }
            // The completion source exists before the dialog is shown, so it is in place whenever
            // the dialog finishes; the await below resumes only once it receives a result.
            higlightColorDialogResult = new TaskCompletionSource<bool> ();
            ShowHighlightColorDialog ();

            var parentBounds = Bounds;
            var pos          = this.PointToScreen (new Point (0, 0));
            // Centres the dialog horizontally over the window and places it 20 pixels below its
            // top; for a window at screen x 100 that is 800 wide and a 400-wide dialog, x = 100 +
            // (800 - 400) / 2 = 300.
            var x            = (int) (pos.X + (parentBounds.Width - higlightColorDialog.Width) / 2);
            var y            = pos.Y + 20;
            higlightColorDialog.Position = new PixelPoint (x, y);

            var isOK = await higlightColorDialogResult.Task;

            bool selectionWasDone = isOK;

            // The picked values are read even on cancel, before the fields are nulled, but are
            // applied to AppContext only when the dialog returned true.
            var pick = higlightColorDialog.ColorRGBW;
            var customColors = higlightColorDialog.CustomColors;
            // Clearing both fields marks that no picker run is in progress.
            higlightColorDialogResult = null;
            higlightColorDialog       = null;

            using (LockManager.Instance.WriteLock ()) {
                if (selectionWasDone) {
                    AppContext.HighlightOutputColorRGBW = pick;
                    AppContext.CustomColors = customColors;
                    // The swatch border is repainted from AppContext rather than from pick, so it
                    // shows the colour as AppContext reports it after the assignment.
                    colorPickerBorder.Background = new SolidColorBrush (AppContext.HighlightOutputColor);
                    
                    // Switch to edit tool automatically after color selection
                    var currentTool = StripEditorDockWindow.UC.EditorContext.Tool;
                    var currentToolType = currentTool.GetType();
                    
                    // Only switch if we're not already using an edit tool
                    if (currentToolType != typeof(SETEdit) && currentToolType != typeof(SETScale)) {
                        // Use SETScale as the default edit tool (this acts as the "edit" tool)
                        SelectEditorTool (typeof(SETScale));
                    }
                }
            }

            //After the dialog close, put the focus onto the Editor, otherwise the checkboxes become unchecked 
            //because they are "lost focus"
            StripEditorDockWindow.UC.Focus ();
        }

        private partial class XamlClosure_31 {
            public static object BuildDockManager (IServiceProvider serviceProvider) {
                // Built with default settings; nothing is configured on it here.
                var dockManager = new DockManager ();
                return dockManager;
            }

            public static object BuildScrollViewer (IServiceProvider serviceProvider) {
                var scrollViewer = new ScrollViewer ();

                ((ISupportInitialize) (scrollViewer)).BeginInit ();

                // Values set at Template priority can be overridden by local values; vertical
                // scrolling appears only when needed, horizontal scrolling is disabled and scroll
                // bars do not auto-hide.
                scrollViewer.SetValue (ScrollViewer.AllowAutoHideProperty, false, BindingPriority.Template);
                scrollViewer.SetValue (ScrollViewer.VerticalScrollBarVisibilityProperty, ScrollBarVisibility.Auto, BindingPriority.Template);
                scrollViewer.SetValue (ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled, BindingPriority.Template);
                // The background follows the Background of the control this template is applied
                // to.
                AvaloniaObjectExtensions.Bind (scrollViewer, TemplatedControl.BackgroundProperty, new TemplateBinding (TemplatedControl.BackgroundProperty).ProvideValue (), null);
                var itemsPresenter = new ItemsPresenter ();
                ((ISupportInitialize) (itemsPresenter)).BeginInit ();

                // The ItemsPresenter is the only content, so the items of the templated control
                // are what scrolls.
                scrollViewer.Content = itemsPresenter;

                ((ISupportInitialize) (itemsPresenter)).EndInit ();

                ((ISupportInitialize) (scrollViewer)).EndInit ();
                return scrollViewer;
            }
        }
    }
}
