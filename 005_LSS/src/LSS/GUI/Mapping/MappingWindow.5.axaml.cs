/*
 * Keeps the mapping window's tool buttons, line-type buttons and selected-grid panel in step with
 * the editor, maps keyboard shortcuts to window actions, and switches editor tools through
 * undoable commands. Shared state is read from AppContext, WindowContext and the strip editor's
 * EditorContext. Edits such as key handling and the top-panel toggle run under LockManager's write
 * lock. SelectEditorTool first queues the selection changes and the tool change as one composite
 * command. Only after that does it activate the new tool and move focus to the editor, and
 * UpdateControls then mirrors the result into the buttons and sibling dock windows.
 */
using System;
using System.Linq;
using Avalonia.Controls;

using LSS.GUI.StripEditor;
using Avalonia.Input;
using Avalonia.Interactivity;
using LSS.GUI.Grids;
using FenbeRa.SystemUtils;
using DynamicData;
using FenbeRa.Bezier;

namespace LSS.GUI.Mapping
{
    public partial class MappingWindow : LSSWindow
    {
        /// <summary>
        /// Reads the current tool, grid selection and averaged control points, then sets each
        /// toggle so it matches that state. It finishes by redrawing the strip editor and
        /// refreshing the other dock windows, so calling it after any state change brings the whole
        /// window up to date.
        /// </summary>
        public override void UpdateControls()
        {


            EditorContext editContext = StripEditorDockWindow.UC.EditorContext;
            Type toolType = editContext.Tool.GetType();

            int tabIndex = WindowContext.SelectedTabIndex;

            // A stored tab index of -1 means no tab is recorded, so the tab control keeps whatever
            // it already shows.
            if (tabIndex != -1)
            {
                headerTabControl.SelectedIndex = tabIndex;
            }


            // Each button compares against the tool's exact runtime type, so at most one of these
            // tool buttons ends up checked, and a subclass of a tool type would check none.
            addPointsButton.IsChecked = toolType == typeof(SETAdd);
            addCircleButton.IsChecked = toolType == typeof(SETAddCircle);
            addRectangleButton.IsChecked = toolType == typeof(SETAddRectangle);
            addHorizontalLinesButton.IsChecked = toolType == typeof(SETAddHorizLines);
            addVerticalLinesButton.IsChecked = toolType == typeof(SETAddVertLines);
            addPolygonButton.IsChecked = toolType == typeof(SETAddPolygon);
            moveButton.IsChecked = toolType == typeof(SETEdit);
            resizeButton.IsChecked = toolType == typeof(SETScale);
            rotateButton.IsChecked = toolType == typeof(SETRotate);
            addCartesianGridButton.IsChecked = toolType == typeof(SETAddCartesianGrid);
            addPolarGridButton.IsChecked = toolType == typeof(SETAddPolarGrid);
            addCustomGridButton.IsChecked = toolType == typeof(SETAddCustomGrid);
            resizeGridButton.IsChecked = toolType == typeof(SETResizeGrid);


            // Line-type toggles start cleared, and the control-point tally below may set one of
            // them again.
            linearButton.IsChecked = false;
            curveButton.IsChecked = false;
            smoothButton.IsChecked = false;


            PlotElement? selGrid = AppContext.SelGrid;
            // The panel is expected to hold a single grid control. Any other child count is
            // treated as no control, and a lone child is cast to IGridUC.
            IGridUC? ucSelGrid = selGridPanel.Children.Count == 1 ? (IGridUC)selGridPanel.Children[0] : null;

            if (selGrid == null)
            {
                if (ucSelGrid != null)
                    selGridPanel.Children.Clear();
            }
            else
            {
                // The control is rebuilt only when the selected grid is a different object from
                // the one the existing control edits. If the grid is the same, the existing
                // control is only refreshed.
                if (ucSelGrid == null || ucSelGrid.Grid != selGrid)
                {
                    if (ucSelGrid != null)
                        selGridPanel.Children.Clear();

                    IGridUC? uc = null;

                    // The editor control is chosen by the grid's exact runtime type, so each grid
                    // class gets its own editor.
                    if (selGrid.GetType() == typeof(FixedGrid))
                        uc = new DefaultGridUC((FixedGrid)selGrid);
                    else if (selGrid.GetType() == typeof(CartesianGrid))
                        uc = new CartesianGridUC((CartesianGrid)selGrid);
                    else if (selGrid.GetType() == typeof(PolarGrid))
                        uc = new PolarGridUC((PolarGrid)selGrid);
                    else if (selGrid.GetType() == typeof(CustomGridShape))
                        uc = new CustomGridUC((CustomGridShape)selGrid);

                    // The new control is filled from its grid before it is attached to the panel.
                    uc.UpdateControls();
                    selGridPanel.Children.Add((UserControl)uc);

                }
                else if (ucSelGrid != null)
                {
                    ucSelGrid.UpdateControls();
                }
            }



            // Control points are collected across the current selection, and an empty or null list
            // leaves every line-type toggle unchecked.
            var controlPoints = AppContext.AverageControlPoints;
            if (controlPoints != null && controlPoints.Count > 0)
            {

                // Only the first selected edit segment is used to find which point to exclude from
                // the tally.
                var editSegment = AppContext.SelectedEditSegments.First();

                int lineCount = 0;
                int curveCount = 0;
                int smoothCount = 0;

                foreach (var p in controlPoints)
                {
                    // The last point of that segment is skipped, so its type never counts toward
                    // the line, curve or smooth totals.
                    if (p == editSegment.Points.Last()) continue;

                    // Points of any type other than these three are ignored.
                    if (p.Type == BezierPt.SegmentType.Line)
                    {
                        lineCount++; continue;
                    }
                    if (p.Type == BezierPt.SegmentType.Curve)
                    {
                        curveCount++; continue;
                    }
                    if (p.Type == BezierPt.SegmentType.Smooth)
                    {
                        smoothCount++; continue;
                    }

                }

                // A toggle lights only when every counted point shares one type. For example, 3
                // lines with 0 curves and 0 smooth checks the linear button, while 2 lines and 1
                // curve is mixed and leaves all three unchecked.
                if (lineCount != 0 && curveCount == 0 && smoothCount == 0)
                {
                    linearButton.IsChecked = true;
                    curveButton.IsChecked = false;
                    smoothButton.IsChecked = false;
                }
                else if (lineCount == 0 && curveCount != 0 && smoothCount == 0)
                {
                    linearButton.IsChecked = false;
                    curveButton.IsChecked = true;
                    smoothButton.IsChecked = false;
                }
                else if (lineCount == 0 && curveCount == 0 && smoothCount != 0)
                {
                    linearButton.IsChecked = false;
                    curveButton.IsChecked = false;
                    smoothButton.IsChecked = true;
                }
                else
                {
                    linearButton.IsChecked = false;
                    curveButton.IsChecked = false;
                    smoothButton.IsChecked = false;
                }
            }
            else
            {
                linearButton.IsChecked = false;
                curveButton.IsChecked = false;
                smoothButton.IsChecked = false;
            }

            // Sibling dock windows are refreshed last, after this window's own state is settled,
            // so they read the updated selection.
            StripEditorDockWindow.UC.Redraw();
            LEDStripsDockWindow.UC.UpdateControls();
            LEDStripsSettingsDockWindow.UC.UpdateControls();
            MappingDockWindow.UC.UpdateControls();
            ArtNetDockWindow.UC.UpdateControls();
        }

        /// <summary>
        /// Handles shortcuts under the write lock, and only the first matching branch runs. The
        /// order matters: Control combinations are tested first, then Shift combinations, and plain
        /// letters last. So Ctrl+Z undoes, Shift+X inverts X, and a bare Z, X or C changes the line
        /// type.
        /// </summary>
        protected override void OnLSSKeyDown(KeyEventArgs e)
        {
            using (LockManager.Instance.WriteLock())
            {
                bool shift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
                // Meta counts as Control, so Command-key combinations act like their Control
                // equivalents.
                bool control = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;
                Key key = e.Key;

                if (control && key == Key.S)
                {
                    OnSave(); e.Handled = true; return;
                }
                else if (control && key == Key.Y)
                {
                    WindowContext.Redo(); e.Handled = true; return;
                }
                else if (control && key == Key.Z)
                {
                    WindowContext.Undo(); e.Handled = true; return;
                }
                else if (control && key == Key.X)
                {
                    OnCut(); e.Handled = true; return;
                }
                else if (control && key == Key.C)
                {
                    OnCopy(); e.Handled = true; return;
                }
                else if (control && key == Key.V)
                {
                    OnPaste(); e.Handled = true; return;
                }
                else if (key == Key.Delete)
                {
                    // Delete removes whole strips when the pointer is over the strip list, and
                    // segments or points otherwise.
                    if (LEDStripsDockWindow.UC.IsHovered) OnDeleteStrips();
                    else OnDeleteSegmentsOrPoints();

                    e.Handled = true; return;
                }
                else if (control && key == Key.A)
                {
                    // Ctrl+A is only acted on over the strip list. The event is not marked handled
                    // even then, so it can still reach other handlers.
                    if (LEDStripsDockWindow.UC.IsHovered)
                    {
                        OnSelectAllStrips(); return;
                    }
                }
                else if (control && key == Key.Q)
                {
                    OnAddDigitalStrip(); e.Handled = true; return;
                }
                else if (control && key == Key.W)
                {
                    OnAddAnalogStrip(); e.Handled = true; return;
                }
                else if (control && key == Key.G)
                {
                    OnToggleGrid(); e.Handled = true; return;
                }
                else if (shift && key == Key.X)
                {
                    OnInvertX(); e.Handled = true; return;
                }
                else if (shift && key == Key.Y)
                {
                    OnInvertY(); e.Handled = true; return;
                }
                else if (shift && key == Key.D)
                {
                    OnInvertDirection(); e.Handled = true; return;
                }
                else if (shift && key == Key.C)
                {
                    OnCenter(); e.Handled = true; return;
                }
                else if (key == Key.F5)
                {
                    SelectEditorTool(typeof(SETAdd)); e.Handled = true; return;
                }
                else if (key == Key.F10)
                {
                    SelectEditorTool(typeof(SETEdit)); e.Handled = true; return;
                }
                else if (!control && key == Key.Z)
                {
                    OnLineTypeLine(); e.Handled = true; return;

                }
                else if (!control && key == Key.X)
                {
                    OnLineTypeCurved(); e.Handled = true; return;

                }
                else if (!control && key == Key.C)
                {
                    OnLineTypeSmooth(); e.Handled = true; return;

                }
                else if (key == Key.Space)
                {
                    // Space toggles between scale and rotate. From any other tool it goes to scale
                    // first.
                    if (StripEditorDockWindow.UC.EditorContext.Tool.GetType() == typeof(SETScale))
                    {
                        SelectEditorTool(typeof(SETRotate));
                    }
                    else
                    {
                        SelectEditorTool(typeof(SETScale));
                    }

                    e.Handled = true; return;
                }
                else if (key == Key.Escape)
                {
                    // Escape is consumed only over the strip list, and is otherwise left
                    // unhandled.
                    if (LEDStripsDockWindow.UC.IsHovered) { OnUnselectStrips(); e.Handled = true; }
                }
               
            }
        }

        /// <summary>
        /// Switches the editor to the given tool type and wraps the selection changes that must go
        /// with it into one command with a readable label. If the type is already the active tool,
        /// nothing is executed, the tool is not re-activated and focus does not move.
        /// </summary>
        public void SelectEditorTool(Type toolType)
        {
            // The name becomes the command's label. A type not listed below keeps the empty
            // string.
            string name = "";
            if (toolType == typeof(SETAdd))
            {
                name = "Tool of inserting points"; ;
            }
            else if (toolType == typeof(SETEdit)) name = "Tool of editing points";
            else if (toolType == typeof(SETScale)) name = "Tool of resizing object";
            else if (toolType == typeof(SETRotate)) name = "Tool of rotating object";
            else if (toolType == typeof(SETAddCircle)) name = "Tool of add circle";
            else if (toolType == typeof(SETAddRectangle)) name = "Tool of add rectangle";
            else if (toolType == typeof(SETAddHorizLines)) name = "Tool of add horizontal lines";
            else if (toolType == typeof(SETAddVertLines)) name = "Tool of add vertical lines";
            else if (toolType == typeof(SETAddPolygon)) name = "Tool of add polygon";
            else if (toolType == typeof(SETAddCartesianGrid)) name = "Tool of add cartesian grid";
            else if (toolType == typeof(SETAddPolarGrid)) name = "Tool of add polar grid";
            else if (toolType == typeof(SETAddCustomGrid)) name = "Tool of add custom grid";
            else if (toolType == typeof(SETResizeGrid)) name = "Tool of rezise grid";

            EditorContext editContext = StripEditorDockWindow.UC.EditorContext;
            Type prevTool = editContext.Tool.GetType();

            if (toolType == prevTool)
                return;

            // The edit tool needs a single strip to work on. If several are selected, the
            // selection is cut down to the first.
            if (toolType == typeof(SETEdit))
            {
                if (AppContext.SelStripIndexes.Count > 1)
                {
                    // The first segment address is captured before the commands below clear the
                    // selection, so it can be selected again afterwards.
                    var addr = AppContext.SelSegAddresses.First();

                    // The order is deliberate: grid and strip index are cleared, then the segment
                    // and selection are cleared, then the first selected strip is added back, then
                    // the saved segment is selected, and the tool is switched last.
                    WindowContext.ExecuteCommand(
                        new CompositeCommand(
                            new SelectGridCommand(-1),
                            new StripIndexArg(-1),
                            new SelectSegmentCommand(GridCell.Invalid()),
                            new ClearSelectionCommand(),
                            new AddStripOperation(AppContext.SelStripIndexes[0]),
                            new SelectSegmentCommand(addr),
                            new SelectEditorAction(typeof(SETEdit)),
                            true,
                            string.Format(name)),
                        true);
                }
                else if (AppContext.SelSegAddresses.Count > 1)
                {

                    // With one strip but several segments selected, only the first segment address
                    // is kept.
                    WindowContext.ExecuteCommand(
                        new CompositeCommand(
                            new SelectGridCommand(-1),
                            new StripIndexArg(-1),
                            new SelectSegmentCommand(AppContext.SelSegAddresses[0]),
                            new SelectEditorAction(typeof(SETEdit)),
                            true,
                            string.Format(name)),
                        true);
                }
                else
                {
                    // With at most one strip and one segment selected, only the grid and strip
                    // index are cleared before switching.
                    WindowContext.ExecuteCommand(
                        new CompositeCommand(
                            new SelectGridCommand(-1),
                            new StripIndexArg(-1),
                            new SelectEditorAction(typeof(SETEdit)),
                            true,
                            string.Format(name)),
                        true);
                }
            }
            else if (toolType == typeof(SETAdd)
                || toolType == typeof(SETAddCircle)
                || toolType == typeof(SETAddRectangle)
                || toolType == typeof(SETAddHorizLines)
                || toolType == typeof(SETAddVertLines)
                || toolType == typeof(SETAddPolygon))
            {
                // The shape-adding tools also collapse a multi-strip selection to the first strip.
                // Unlike the edit tool, they always leave no segment selected.
                if (AppContext.SelStripIndexes.Count > 1)
                {

                    WindowContext.ExecuteCommand(
                        new CompositeCommand(
                            new SelectGridCommand(-1),
                            new StripIndexArg(-1),
                            new SelectSegmentCommand(GridCell.Invalid()),
                            new ClearSelectionCommand(),
                            new AddStripOperation(AppContext.SelStripIndexes[0]),
                            new SelectEditorAction(toolType),
                            true,
                            string.Format(name)),
                        true);
                }
                else
                {
                    WindowContext.ExecuteCommand(
                        new CompositeCommand(
                            new SelectGridCommand(-1),
                            new StripIndexArg(-1),
                            new SelectSegmentCommand(GridCell.Invalid()),
                            new SelectEditorAction(toolType),
                            true,
                            string.Format(name)),
                        true);
                }
            }
            else if (toolType == typeof(SETAddCartesianGrid)
                  || toolType == typeof(SETAddPolarGrid)
                  || toolType == typeof(SETAddCustomGrid)
                  || toolType == typeof(SETResizeGrid))
            {
                // Moving from one of the grid-adding tools to grid resizing only changes the tool,
                // so the grid selected at that moment stays selected.
                if ((prevTool == typeof(SETAddCartesianGrid)
                                    || prevTool == typeof(SETAddPolarGrid)
                                            || prevTool == typeof(SETAddCustomGrid))
                        && toolType == typeof(SETResizeGrid))
                {
                    WindowContext.ExecuteCommand(new CompositeCommand(new SelectEditorAction(toolType), true, string.Format(name)), true);
                }
                else
                {
                    // In every other grid-tool case the strip and segment selection is reset.
                    // After the tool switch, the default grid from WEGrids is selected.
                    WindowContext.ExecuteCommand(
                        new CompositeCommand(
                            new SelectGridCommand(-1),
                            new StripIndexArg(-1),
                            new SelectSegmentCommand(GridCell.Invalid()),
                            new SelectEditorAction(toolType),
                            new SelectGridCommand(ApplicationController.GetInstance().Context.WEGrids.DefaultGridIndex),
                            true,
                            string.Format(name)),
                        true);
                }
            }
            else
            {
                // Tools outside the groups above, such as scale and rotate, change without
                // touching the selection. This is the only call that passes false as the second
                // argument.
                WindowContext.ExecuteCommand(new SelectEditorAction(toolType, name), false);
            }

            // The tool is read again from the editor context after the commands have run, so this
            // activates whichever tool they installed.
            editContext.Tool.Activate();
            // Focus returns to the strip editor so that further key and pointer input goes to the
            // new tool.
            StripEditorDockWindow.UC.Focus();
        }

        private void showTopPanelButton_OnClick(object? sender, RoutedEventArgs args)
        {
            // The flag is flipped and the layout handler is called inside the same write lock, so
            // the handler sees the new value.
            using (LockManager.Instance.WriteLock())
            {
                AppContext.IsTopPanelForMappingWindowShown = !AppContext.IsTopPanelForMappingWindowShown;
               OnTopPanelShowButtonPressed();
            }
        }
    }
}
