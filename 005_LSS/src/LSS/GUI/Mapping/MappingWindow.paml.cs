/*
 * Keeps the mapping window's tool buttons, grid settings panel and segment-type buttons in step
 * with the editor state, maps keyboard shortcuts to window actions, and switches the strip
 * editor's active tool through undoable commands. UpdateControls reads the active tool from the
 * strip editor context and the selection from AppContext, then asks the other docked views to
 * refresh. The key handler and the top-panel button handler take the LockManager write lock before
 * they change state. SelectEditorTool bundles selection resets and the tool change into one
 * MultiCommand2, activates the tool, and then gives focus back to the editor.
 */
using System;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using LSS.GUI.Grids;
using LSS.GUI.StripEditor;
using FenbeRa.SystemUtils;
using FenbeRa.Bezier;
using SkiaSharp;

namespace LSS.GUI.Mapping;

public partial class MappingWindow
{
    /// <summary>
    /// Rebuilds the visible control state from the application and window contexts. Tool buttons
    /// are matched on the exact runtime type of the active tool, so a subclass of a listed tool
    /// checks no button.
    /// </summary>
    public override void UpdateControls()
    {
        var context = StripEditorDockWindow.UC.EditorContext;
        var type = context.Tool.GetType();

        // A stored index of -1 leaves the tab control on its current tab.
        var selTabIndex = WindowContext.SelectedTabIndex;
        if (selTabIndex != -1)
        {
            headerTabControl.SelectedIndex = selTabIndex;
        }
        
        addPointsButton.IsChecked = type == typeof(SETAdd);
        addCircleButton.IsChecked = type == typeof(SETAddCircle);
        addRectangleButton.IsChecked = type == typeof(SETAddRectangle);
        addHorizontalLinesButton.IsChecked = type == typeof(SETAddHorizLines);
        addVerticalLinesButton.IsChecked = type == typeof(SETAddVertLines);
        addPolygonButton.IsChecked = type == typeof(SETAddPolygon);
        moveButton.IsChecked = type == typeof(SETEdit);
        resizeButton.IsChecked = type == typeof(SETScale);
        rotateButton.IsChecked = type == typeof(SETRotate);
        addCartesianGridButton.IsChecked = type == typeof(SETAddCartesianGrid);
        addPolarGridButton.IsChecked = type == typeof(SETAddPolarGrid);
        addCustomGridButton.IsChecked = type == typeof(SETAddCustomGrid);
        resizeGridButton.IsChecked = type == typeof(SETResizeGrid);
        // The three segment-type buttons are cleared here and set again below from the selected
        // Bezier points.
        linearButton.IsChecked = false;
        curveButton.IsChecked = false;
        smoothButton.IsChecked = false;

        var selGrid = AppContext.SelGrid;
        // The panel holds at most the single grid control this method adds. Any other child count
        // is treated as having no control.
        var controlOfGrid = selGridPanel.Children.Count == 1 ? (IGridUC)selGridPanel.Children[0] : null;

        if (selGrid == null)
        {
            if (controlOfGrid != null)
            {
                selGridPanel.Children.Clear();
            }
        }
        else
        {
            // A new control is built when there is none or when its Grid differs (by !=) from the
            // selected grid. Otherwise the existing control is kept and refreshed in the else
            // branch.
            if (controlOfGrid == null || controlOfGrid.Grid != selGrid)
            {
                if (controlOfGrid != null)
                {
                    selGridPanel.Children.Clear();
                }

                IGridUC? newControlOfGrid = null;
                // The control class is picked by exact grid type, e.g. a PolarGrid gets a
                // PolarGridUC bound to that grid.
                if (selGrid.GetType() == typeof(DefaultGrid2))
                {
                    newControlOfGrid = new DefaultGridUC((DefaultGrid2)selGrid);
                }
                else if (selGrid.GetType() == typeof(CartesianGridShape))
                {
                    newControlOfGrid = new CartesianGridUC((CartesianGridShape)selGrid);
                }
                else if (selGrid.GetType() == typeof(PolarGrid))
                {
                    newControlOfGrid = new PolarGridUC((PolarGrid)selGrid);
                }
                else if (selGrid.GetType() == typeof(CustomGridShape))
                {
                    newControlOfGrid = new CustomGridUC((CustomGridShape)selGrid);
                }

                // The new control is filled from its grid before it is added to the panel.
                newControlOfGrid.UpdateControls();
                selGridPanel.Children.Add((UserControl)newControlOfGrid);
            }
            else
            {
                if (controlOfGrid != null)
                {
                    controlOfGrid.UpdateControls();
                }
            }
        }

        var selectedBezier = AppContext.SelectedBezier;

        if (selectedBezier != null && selectedBezier.Count != 0)
        {
            var stripEditors = AppContext.StripEditors;
            // The loop compares each selected point with == to the last point of the first strip
            // editor and skips a match, so that point counts toward no segment type.
            LedBezierCurve firstSE = stripEditors.First();

            int linearSegsCount = 0;
            int curveSegsCount = 0;
            int smoothSegsCount = 0;

            foreach (BezierPt point in selectedBezier)
            {
                if (point == firstSE.Points.Last())
                {
                    continue;
                }

                if (point.Type == BezierPt.SegmentType.Linear)
                {
                    linearSegsCount++;
                }
                else if (point.Type == BezierPt.SegmentType.Curve)
                {
                    curveSegsCount++;
                }
                else if (point.Type == BezierPt.SegmentType.Smooth)
                {
                    smoothSegsCount++;
                }
            }

            // A button is checked only when every counted point has the same type. For example, 3
            // linear points and no others checks Linear, while 2 linear plus 1 smooth, or no
            // counted points at all, leaves all three unchecked.
            if (linearSegsCount != 0 && curveSegsCount == 0 && smoothSegsCount == 0)
            {
                linearButton.IsChecked = true;
                curveButton.IsChecked = false;
                smoothButton.IsChecked = false;
            }
            else if (linearSegsCount == 0 && curveSegsCount != 0 && smoothSegsCount == 0)
            {
                linearButton.IsChecked = false;
                curveButton.IsChecked = true;
                smoothButton.IsChecked = false;
            }
            else if (linearSegsCount == 0 && curveSegsCount == 0 && smoothSegsCount != 0)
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

        // The other dock windows are refreshed after this window's own controls, so every view
        // reflects the same context state.
        StripEditorDockWindow.UC.Redraw();
        LEDStripsDockWindow.UC.UpdateControls();
        LEDStripsSettingsDockWindow.UC.UpdateControls();
        MappingDockWindow.MappingView.UpdateControls();
        ArtNetDockWindow.UC.UpdateControls();
    }

    /// <summary>
    /// The branches are tested from top to bottom, so the Control branches win. Control+Shift+X
    /// reaches OnCut, Shift+X alone reaches OnInvertX, and X or Shift+Z without Control reach the
    /// line-type actions.
    /// </summary>
    protected override void OnLSSKeyDown(KeyEventArgs e)
    {
        // The write lock is held for the whole handler, including whatever command the shortcut
        // runs.
        using var _ = LockManager.Instance.WriteLock();
        // Meta is treated the same as Control, so each Control shortcut also works with the Meta
        // modifier.
        bool isControl = (e.KeyModifiers & KeyModifiers.Control) == KeyModifiers.Control || (e.KeyModifiers & KeyModifiers.Meta) == KeyModifiers.Meta;
        bool isShift = (e.KeyModifiers & KeyModifiers.Shift) == KeyModifiers.Shift;
        var key = e.Key;

        if (isControl && key == Key.S)
        {
            OnSave();
            e.Handled = true;
        }
        else if (isControl && key == Key.Y)
        {
            WindowContext.Redo();
            e.Handled = true;
        }
        else if (isControl && key == Key.Z)
        {
            WindowContext.Undo();
            e.Handled = true;
        }
        else if (isControl && key == Key.X)
        {
            OnCut();
            e.Handled = true;
        }
        else if (isControl && key == Key.C)
        {
            OnCopy();
            e.Handled = true;
        }
        else if (isControl && key == Key.V)
        {
            OnPaste();
            e.Handled = true;
        }
        else if (key == Key.Delete)
        {
            // Delete acts on strips while the strip list is hovered, and on the selected segments
            // or points otherwise.
            if (LEDStripsDockWindow.UC.IsHovered)
                OnDeleteStrips();
            else
                OnDeleteSegmentsOrPoints();
            e.Handled = true;
        }
        else if (isControl && key == Key.A)
        {
            // Control+A selects strips only over the strip list, and it leaves e.Handled false in
            // both cases.
            if (LEDStripsDockWindow.UC.IsHovered)
                OnSelectAllStrips();
        }
        else if (isControl && key == Key.Q)
        {
            OnAddDigitalStrip();
            e.Handled = true;
        }
        else if (isControl && key == Key.W)
        {
            OnAddAnalogStrip();
            e.Handled = true;
        }
        else if (isControl && key == Key.G)
        {
            OnToggleGrid();
            e.Handled = true;
        }
        else if (isShift && key == Key.X)
        {
            OnInvertX();
            e.Handled = true;
        }
        else if (isShift && key == Key.Y)
        {
            OnInvertY();
            e.Handled = true;
        }
        else if (isShift && key == Key.D)
        {
            OnInvertDirection();
            e.Handled = true;
        }
        else if (isShift && key == Key.C)
        {
            OnCenter();
            e.Handled = true;
        }
        else if (key == Key.F5)
        {
            SelectEditorTool(typeof(SETAdd));
            e.Handled = true;
        }
        else if (key == Key.F10)
        {
            SelectEditorTool(typeof(SETEdit));
            e.Handled = true;
        }
        else if (!isControl && key == Key.Z)
        {
            OnLineTypeLine();
            e.Handled = true;
        }
        else if (!isControl && key == Key.X)
        {
            OnLineTypeCurved();
            e.Handled = true;
        }
        else if (!isControl && key == Key.C)
        {
            OnLineTypeSmooth();
            e.Handled = true;
        }
        else if (key == Key.Space)
        {
            // Space switches from scale to rotate. From rotate or any other tool it selects scale.
            if (StripEditorDockWindow.UC.EditorContext.Tool.GetType() == typeof(SETScale))
                SelectEditorTool(typeof(SETRotate));
            else
                SelectEditorTool(typeof(SETScale));
            e.Handled = true;
        }
        else if (key == Key.Escape && LEDStripsDockWindow.UC.IsHovered)
        {
            // Escape is handled only while the strip list is hovered. Elsewhere the event stays
            // unhandled.
            OnUnselectStrips();
            e.Handled = true;
        }
    }

    /// <summary>
    /// Switches the strip editor to toolType through WindowContext commands labelled with
    /// actionName. It returns early, recording no command, when that tool is already active.
    /// </summary>
    public void SelectEditorTool(Type toolType)
    {
        // A tool type not listed below keeps an empty action name.
        string actionName = "";

        if (toolType == typeof(SETAdd))
			actionName = "Tool of inserting points";
		else if (toolType == typeof(SETEdit))
			actionName = "Tool of editing points";
		else if (toolType == typeof(SETScale))
			actionName = "Tool of resizing object";
		else if (toolType == typeof(SETRotate))
			actionName = "Tool of rotating object";
		else if (toolType == typeof(SETAddCircle))
			actionName = "Tool of add circle";
		else if(toolType == typeof(SETAddRectangle))
			actionName = "Tool of add rectangle";
		else if(toolType == typeof(SETAddHorizLines))
			actionName = "Tool of add horizontal lines";
		else if(toolType == typeof(SETAddVertLines))
			actionName = "Tool of add vertical lines";
		else if(toolType == typeof(SETAddPolygon))
			actionName = "Tool of add polygon";
		else if(toolType == typeof(SETAddCartesianGrid))
			actionName = "Tool of add cartesian grid";
		else if(toolType == typeof(SETAddPolarGrid))
			actionName = "Tool of add polar grid";
		else if(toolType == typeof(SETAddCustomGrid))
			actionName = "Tool of add custom grid";
		else if(toolType == typeof(SETResizeGrid))
			actionName = "Tool of rezise grid";

		var context = StripEditorDockWindow.UC.EditorContext;
        var type = context.Tool.GetType();
        if (toolType == type)
            return;

        if (toolType == typeof(SETEdit))
        {
            // With several strips selected, the edit tool narrows the selection to the first
            // selected strip and the first selected segment address. All steps sit in one
            // MultiCommand2, so a single undo restores the previous selection and tool.
            if (AppContext.SelStripIndexes.Count > 1)
            {
                var firstSegAddress = AppContext.SelSegAddresses.First();
                WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectGridAction(-1),
                    new SelectStripPointsAction(-1),
                    new SelectStripSegmentAction(BezierPointRef.Invalid()),
                    new UnselectAllStripsAction(),
                    new SelectStripAction(AppContext.SelStripIndexes[0]),
                    new SelectStripSegmentAction(firstSegAddress), new SelectEditorTool(typeof(SETEdit)), true, string.Format(actionName)), true);
            }
            else if (AppContext.SelSegAddresses.Count > 1)
            {
                // With one strip but several segments selected, only the first segment address
                // stays selected.
                WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectGridAction(-1),
                    new SelectStripPointsAction(-1),
                    new SelectStripSegmentAction(AppContext.SelSegAddresses[0]), new SelectEditorTool(typeof(SETEdit)), true, string.Format(actionName)), true);
            }
			else
			{
                // With at most one segment selected, only the grid and point selections are
                // cleared and the segment selection is kept.
                WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectGridAction(-1),
                    new SelectStripPointsAction(-1), new SelectEditorTool(typeof(SETEdit)), true, string.Format(actionName)), true);
            }
        }
        else if (toolType == typeof(SETAdd)
                 || toolType == typeof(SETAddCircle) || toolType == typeof(SETAddRectangle) || toolType == typeof(SETAddHorizLines)
                 || toolType == typeof(SETAddVertLines) || toolType == typeof(SETAddPolygon))
        {
            // The shape-adding tools clear the grid, point and segment selections. When several
            // strips are selected they also keep only the first one.
            if (AppContext.SelStripIndexes.Count > 1)
                WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectGridAction(-1),
                    new SelectStripPointsAction(-1),
                    new SelectStripSegmentAction(BezierPointRef.Invalid()),
                    new UnselectAllStripsAction(),
                    new SelectStripAction(AppContext.SelStripIndexes[0]),
                    new SelectEditorTool(toolType), true, string.Format(actionName)), true);
            else
                WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectGridAction(-1),
                    new SelectStripPointsAction(-1),
                    new SelectStripSegmentAction(BezierPointRef.Invalid()),
                    new SelectEditorTool(toolType), true, string.Format(actionName)), true);
        }
        else if (toolType == typeof(SETAddCartesianGrid) || toolType == typeof(SETAddPolarGrid) || toolType == typeof(SETAddCustomGrid) || toolType == typeof(SETResizeGrid))
        {
            // Going from an add-grid tool to the resize tool changes only the tool, so the current
            // grid selection is kept. Any other change to a grid tool clears the selections and
            // then selects the default grid index after the tool change.
            if ((type == typeof(SETAddCartesianGrid) || type == typeof(SETAddPolarGrid) || type == typeof(SETAddCustomGrid))
                && toolType == typeof(SETResizeGrid))
            {
                WindowContext.ExecuteCommand(new MultiCommand2(new SelectEditorTool(toolType), true, string.Format(actionName)), true);
            }
            else
            {
                WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectGridAction(-1),
                    new SelectStripPointsAction(-1),
                    new SelectStripSegmentAction(BezierPointRef.Invalid()),
                    new SelectEditorTool(toolType), new SelectGridAction(ApplicationHost.GetInstance().Context.WEGrids.DefaultGridIndex), true, string.Format(actionName)), true);
            }
        }
        else
            WindowContext.ExecuteCommand(new SelectEditorTool(toolType, actionName), false);

        // context is the editor context read above, and Activate is called on whichever tool it
        // holds after the command has executed.
        context.Tool.Activate();

        //Make sure we can use keyboard shortcuts.
        StripEditorDockWindow.UC.Focus();
    }

    /// <summary>
    /// Flips the stored top-panel flag under the write lock before OnTopPanelShowButtonPressed
    /// runs, so that call sees the new value.
    /// </summary>
    private void showTopPanelButton_OnClick(object sender, RoutedEventArgs args)
    {
        using var _ = LockManager.Instance.WriteLock();
        AppContext.IsTopPanelForMappingWindowShown = !AppContext.IsTopPanelForMappingWindowShown;
        OnTopPanelShowButtonPressed();
    }
}
