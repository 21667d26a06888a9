/*
 * Handles the mapping window's toolbar and panel events. Each click handler calls an On method
 * that takes the write lock from LockManager and hides the temporary top panel. That method then
 * either calls the strip editor's edit context directly or submits a command through
 * WindowContext.ExecuteCommand, often grouping several actions into one MultiCommand2. Handlers
 * that change strips or grids usually end by returning focus to StripEditorDockWindow.UC.
 * Selection state is read from AppContext (selected strip, selected segment addresses, selected
 * grid index) and the header tab index from WindowContext, and the tab and grid handlers compare
 * against these to skip redundant commands.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Egorozh.ColorPicker;
using LSS.GUI.StripEditor;
using FenbeRa.GUIUtils;
using FenbeRa.SystemUtils;
using NP.Ava.UniDock;
using NP.Utilities;
using ReactiveUI;

namespace LSS.GUI.Mapping;

public partial class MappingWindow : LSSWindow
{
    /// <summary>
    /// Chooses what Delete removes by the active tool's exact runtime type: selected points for
    /// SETEdit, selected segments for the drawing and transform tools, and the selected grid for
    /// the grid tools. Because exact type equality is used, a subclass of a listed tool matches no
    /// branch and nothing is removed. This method takes no lock itself; the delete button calls it
    /// while holding the write lock.
    /// </summary>
    private void OnDeleteSegmentsOrPoints()
    {
        var strip = AppContext.SelectedStrip;

        // With no strip selected nothing is removed, not even a grid, because the grid branch also
        // sits below this check.
        if (strip == null)
            return;

        var editContext = StripEditorDockWindow.UC.EditorContext;
        var viewType = editContext.Tool.GetType();

        if (viewType == typeof(SETEdit))
        {
            editContext.RemoveSelectedPoints();
            StripEditorDockWindow.UC.Focus();
        }
        else if (viewType == typeof(SETAdd) ||
                 viewType == typeof(SETAddCircle) ||
                 viewType == typeof(SETAddRectangle) ||
                 viewType == typeof(SETAddPolygon) ||
                 viewType == typeof(SETAddHorizLines) ||
                 viewType == typeof(SETAddVertLines) ||
                 viewType == typeof(SETPaste) ||
                 viewType == typeof(SETScale) ||
                 viewType == typeof(SETRotate))
        {
            editContext.RemoveSelectedSegments();
            StripEditorDockWindow.UC.Focus();
        }
        else if (viewType == typeof(SETAddCartesianGrid) ||
                 viewType == typeof(SETAddCustomGrid) ||
                 viewType == typeof(SETAddHorizLines) ||
                 viewType == typeof(SETAddVertLines) ||
                 viewType == typeof(SETAddPolarGrid) ||
                 viewType == typeof(SETResizeGrid))
        {
            // OnDeleteGrid takes the write lock again and does nothing when no grid is selected or
            // the default grid is selected.
            OnDeleteGrid();
        }
    }
    
    /// <summary>
    /// The write lock is held across hiding the panel and the deletion, so both happen as one
    /// locked step.
    /// </summary>
    private void deleteButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();
        OnDeleteSegmentsOrPoints();
    }
    
    /// <summary>
    /// Mirrors the selected segments horizontally about the vertical centre line of the rectangle
    /// that SETool.GetRectOfCurves computes from AppContext.GetCurveGroups().
    /// </summary>
    private void OnInvertX()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        _ = AppContext.Workspace;

        var addresses = AppContext.SelSegAddresses;

        var rect = SETool.GetRectOfCurves(AppContext.GetCurveGroups());

        // Centre of the rectangle: for X = 10 and Width = 40, xCoord = 10 + 40 / 2 = 30.
        float xCoord = (float)(rect.X + rect.Width / 2); 

        // Submitted as a command through WindowContext, whereas delete and centre call the edit
        // context directly.
        WindowContext.ExecuteCommand(new FlipXCommand(addresses, xCoord), true);
        StripEditorDockWindow.UC.Focus();
    }

    private void invertX_OnClick(object? sender, RoutedEventArgs args)
    {
        OnInvertX();
    }
    
    /// <summary>
    /// Same steps as OnInvertX on the other axis: the mirror line is the horizontal centre of the
    /// same rectangle.
    /// </summary>
    private void OnInvertY()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        _ = AppContext.Workspace;

        var addresses = AppContext.SelSegAddresses;

        var rect = SETool.GetRectOfCurves(AppContext.GetCurveGroups());

        // For Y = 0 and Height = 100, yCoord = 0 + 100 / 2 = 50.
        float yCoord = (float)(rect.Y + rect.Height / 2);

        WindowContext.ExecuteCommand(new FlipYAction(addresses, yCoord), true);
        StripEditorDockWindow.UC.Focus();
    }

    private void invertY_OnClick(object? sender, RoutedEventArgs args)
    {
        OnInvertY();
    }
    
    private void invertDirection_OnClick(object? sender, RoutedEventArgs args)
    {
        OnInvertDirection();
    }
    
    /// <summary>
    /// With an empty segment selection no command is submitted, but focus is still returned to the
    /// editor.
    /// </summary>
    private void OnInvertDirection()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();
        
        var addresses = AppContext.SelSegAddresses;
        
        if (addresses.Count != 0)
            WindowContext.ExecuteCommand(new InvertDirectionCommand(addresses), true);
        StripEditorDockWindow.UC.Focus();
    }
    
    /// <summary>
    /// Centring needs a selected strip; without one the method returns before touching the edit
    /// context, and focus is not moved.
    /// </summary>
    private void OnCenter()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        var strip = AppContext.SelectedStrip;

        if (strip == null)
            return;

        var editContext = StripEditorDockWindow.UC.EditorContext;

        editContext.CenterSelectedSegments();
        StripEditorDockWindow.UC.Focus();
    }
    
    private void centerButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnCenter();
    }
    
    private void linear_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLineTypeLine();
    }
    
    /// <summary>
    /// Converts the selected points to straight line segments. All three segment-type toggle
    /// buttons are unchecked whichever was clicked, and ResetOnSegmentPoint runs before the
    /// conversion. OnLineTypeCurved and OnLineTypeSmooth repeat these steps with a different
    /// SegmentType.
    /// </summary>
    private void OnLineTypeLine()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        var editContext = StripEditorDockWindow.UC.EditorContext;

        linearButton.IsChecked = false;
        curveButton.IsChecked = false;
        smoothButton.IsChecked = false;

        editContext.ResetOnSegmentPoint();

        editContext.ConvertSelectedPointsType(FenbeRa.Bezier.BezierPt.SegmentType.Line);
        StripEditorDockWindow.UC.Focus();
    }
    
    /// <summary>
    /// Same sequence as OnLineTypeLine, converting to SegmentType.Curve.
    /// </summary>
    private void OnLineTypeCurved()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();
        
        var editContext = StripEditorDockWindow.UC.EditorContext;
        
        linearButton.IsChecked = false;
        curveButton.IsChecked = false;
        smoothButton.IsChecked = false;

        editContext.ResetOnSegmentPoint();

        editContext.ConvertSelectedPointsType(FenbeRa.Bezier.BezierPt.SegmentType.Curve);
        StripEditorDockWindow.UC.Focus();
    }
    
    private void curved_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLineTypeCurved();
    }
    
    /// <summary>
    /// Same sequence as OnLineTypeLine, converting to SegmentType.Smooth.
    /// </summary>
    private void OnLineTypeSmooth()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();
        
        var editContext = StripEditorDockWindow.UC.EditorContext;

        linearButton.IsChecked = false;
        curveButton.IsChecked = false;
        smoothButton.IsChecked = false;

        editContext.ResetOnSegmentPoint();

        editContext.ConvertSelectedPointsType(FenbeRa.Bezier.BezierPt.SegmentType.Smooth);
        StripEditorDockWindow.UC.Focus();
    }
    
    private void smooth_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLineTypeSmooth();
    }

    /// <summary>
    /// Opens a colour picker seeded with the current highlight colour and applies each colour
    /// change live while it is open. Once it closes, the dialog's final colour is written again.
    /// The dialog is built and shown inside the write lock, but the await comes after the lock's
    /// using block ends, so the assignments after closing run without the lock.
    /// </summary>
    private async void OnSelectHighlightColour()
    {
        bool isLocked = true;
        ColorPickerWindow dialog;

        using (var writeLock = LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();

            colorPickerBorder.Background = new SolidColorBrush(AppContext.HighlightOutputColor, 1);

            // The marker gates the OnColorChange handler. It reads true while the dialog is open,
            // and the Closed handler sets it to false, so changes raised after closing are ignored
            // by the live handler.
            var lockMarker = new LockMarker(() => isLocked);

            // The picker is seeded in HSV plus alpha, so the current colour is converted into hue,
            // saturation, value and an alpha scaled from the byte A. The OK and Cancel commands
            // are passed as null.
            dialog =
                new ColorPickerWindow(OKCommand : null, CancelCommand: null)
                {
                    Context =
                    {
                        H = (float) AppContext.HighlightOutputColor.ToHue(),
                        S = (float) AppContext.HighlightOutputColor.ToSaturation(),
                        V = (float) AppContext.HighlightOutputColor.ToValue(),
                        A = (float)AppContext.HighlightOutputColor.A / 256.0f,
                        Format = PickerFormat.RGB
                    },
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    CanResize = false,
                    ShowActivated = true,
                    Owner = this
                };

            // Positioned explicitly over this window as well as through CenterOwner.
            dialog.PositionInMiddleOf(this);

            dialog.Context.OnColorChange += a =>
            {
                if(!lockMarker.IsLocked)
                    return;

                AppContext.HighlightOutputColorRGBW = new FenbeRa.Performance.ColorRGBW(a);
                colorPickerBorder.Background = new SolidColorBrush(a, 1);
                // GC.KeepAlive keeps lockMarker reachable up to this point in the handler.
                GC.KeepAlive(lockMarker);
                };

            dialog.Closed += (_, _) =>
            {
                lockMarker.IsLocked = false;
            };

            // Show, not ShowDialog, so the call returns at once and this window stays usable while
            // the picker is open.
            dialog.Show();
        }

        // Resumes once the picker has closed. The dialog's final colour then replaces whatever the
        // live handler last wrote.
        await dialog.WaitForCloseAsync();
        AppContext.HighlightOutputColorRGBW = new FenbeRa.Performance.ColorRGBW(dialog.Context.Color);
        colorPickerBorder.Background = new SolidColorBrush(dialog.Context.Color, 1);

        StripEditorDockWindow.UC.Focus();
    }

    /// <summary>
    /// Builds the same live-updating picker as OnSelectHighlightColour but with the default
    /// constructor, and returns right after showing it. Here the highlight changes only through the
    /// OnColorChange handler while the dialog is open, and closing only clears the marker.
    /// </summary>
    async void ShowHighlightColorDialog()
    {
        bool isLocked = true;

        using (var writeLock = LockManager.Instance.WriteLock())
        {
            HideTemporaryTopPanel();

            colorPickerBorder.Background = new SolidColorBrush(AppContext.HighlightOutputColor, 1);

            var lockMarker = new LockMarker(() => isLocked);

            var dialog =
                new ColorPickerWindow()
                {
                    Context =
                    {
                        H = (float) AppContext.HighlightOutputColor.ToHue(),
                        S = (float) AppContext.HighlightOutputColor.ToSaturation(),
                        V = (float) AppContext.HighlightOutputColor.ToValue(),
                        A = (float)AppContext.HighlightOutputColor.A / 256.0f,
                        Format = PickerFormat.RGB
                    },
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    CanResize = false,
                    ShowActivated = true,
                    Owner = this
                };

            dialog.PositionInMiddleOf(this);

            dialog.Context.OnColorChange += a =>
            {
                if(!lockMarker.IsLocked)
                    return;

                AppContext.HighlightOutputColorRGBW = new FenbeRa.Performance.ColorRGBW(a);
                colorPickerBorder.Background = new SolidColorBrush(a, 1);
                GC.KeepAlive(lockMarker);
                };

            dialog.Closed += (_, _) =>
            {
                lockMarker.IsLocked = false;
            };

            dialog.Show();
        }
    }

    /// <summary>
    /// Starts OnSelectHighlightColour without awaiting it. That method runs until its first await,
    /// so this handler returns while the picker is still open.
    /// </summary>
    private async void highlightColorPickerButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnSelectHighlightColour();
    }

    
    /// <summary>
    /// Resets the highlight to a fixed ColorRGBW value, then refreshes the swatch from
    /// AppContext.HighlightOutputColor, so the swatch shows the colour as AppContext reports it
    /// rather than the raw arguments.
    /// </summary>
    private void OnClearHighlightColour()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();
        
        AppContext.HighlightOutputColorRGBW = new FenbeRa.Performance.ColorRGBW(0, 0, 0, 0, 255);
        colorPickerBorder.Background = new SolidColorBrush(AppContext.HighlightOutputColor, 1);
        StripEditorDockWindow.UC.Focus();
    }
    
    private void clearHighlightColorButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnClearHighlightColour();
    }

    private void gridOnOff_OnClick(object? sender, RoutedEventArgs args)
    {
        OnToggleGrid();
    }
    
    /// <summary>
    /// Toggles grids by reading GridsEnabled and submitting the opposite command, so the button
    /// keeps no on/off state of its own.
    /// </summary>
    private void OnToggleGrid()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        if (AppContext.WEGrids.GridsEnabled)
            WindowContext.ExecuteCommand(new TurnOffGridsAction(), true);
        else
            WindowContext.ExecuteCommand(new TurnOnGridsAction(), true);

        StripEditorDockWindow.UC.Focus();
    }

    /// <summary>
    /// Marking the pointer press handled stops the routed event from bubbling to ancestor controls.
    /// </summary>
    private void selGridCombobox_PointerPressed(object sender, PointerPressedEventArgs e)
    {
        e.Handled = true;
    }

    /// <summary>
    /// Removes the selected grid as one named command: deselect with -1, remove by index, then
    /// select the default grid. DefaultGridIndex is read when the command is built, before the
    /// removal runs. For example, with default 0 and selection 2, grid 2 is removed and grid 0
    /// becomes selected.
    /// </summary>
    private void OnDeleteGrid()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        int delIndex = AppContext.SelGridIndex;
        if (delIndex == -1)
            return;

        if (delIndex == AppContext.WEGrids.DefaultGridIndex)
            return;

        WindowContext.ExecuteCommand(new MultiCommand2(
                new SelectGridAction(-1),
                new RemoveGridAction(delIndex),
                new SelectGridAction(AppContext.WEGrids.DefaultGridIndex),
                true, string.Format("Remove grid")),
            true);
        
        StripEditorDockWindow.UC.Focus();
    }
    
    /// <summary>
    /// Only switches the editor to the SETAddCartesianGrid tool; no grid is added in this method.
    /// The polar and custom grid handlers below work the same way with their own tool types.
    /// </summary>
    private void OnAddCartesianGrid()
    { 
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        SelectEditorTool(typeof(SETAddCartesianGrid));
    }
    
    private void addCartesianGridButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnAddCartesianGrid();
    }
    
    private void OnAddPolarGrid()
    { 
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        SelectEditorTool(typeof(SETAddPolarGrid));
    }
    
    private void addPolarGridButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnAddPolarGrid();
    }
    
    private void OnAddCustomGrid()
    { 
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        SelectEditorTool(typeof(SETAddCustomGrid));
    }

    private void addCustomGridButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnAddCustomGrid();
    }
    
    /// <summary>
    /// Grid editing is done by selecting the SETResizeGrid tool, the same tool the grid tab
    /// switches to.
    /// </summary>
    private void OnEditGrid()
    { 
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        SelectEditorTool(typeof(SETResizeGrid));
    }

    private void editGridButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnEditGrid();
    }
    
    
    
    /// <summary>
    /// ResetWindowLayout runs inside the write lock, after hiding the panel, like the other toolbar
    /// actions.
    /// </summary>
    private void OnReset()
    { 
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        ResetWindowLayout();
    }

    private void resetWindowLayoutButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnReset();
    }
    
    /// <summary>
    /// Restores the dock windows from the file that GetDefaultDockingSystemPath resolves for the
    /// name layout1. OnLayout2 does the same for layout2.
    /// </summary>
    private void OnLayout1()
    { 
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        DockAttachedProperties.GetTheDockManager(this);

        string? newLayoutFile = GetDefaultDockingSystemPath("layout1");
        RestoreDockWindowsFromFile(newLayoutFile, false);
    }

    private void windowLayoutButton1_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout1();
    }
    
    private void OnLayout2()
    { 
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        DockAttachedProperties.GetTheDockManager(this);

        string? newLayoutFile = GetDefaultDockingSystemPath("layout2");
        RestoreDockWindowsFromFile(newLayoutFile, false);
    }

    private void windowLayoutButton2_OnClick(object? sender, RoutedEventArgs args)
    {
        OnLayout2();
    }


    /// <summary>
    /// Switches between the header tabs; going by the command names, index 0 is strip editor mode
    /// and index 1 is grid editor mode. Moving from 1 to 0 deselects the grid and picks SETAdd.
    /// Moving from 0 to 1 clears point and segment selection, picks SETResizeGrid and selects the
    /// default grid. Each switch is one MultiCommand2; any other change only records the new tab
    /// index.
    /// </summary>
    private void headerTabControl_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        using var writeLock = LockManager.Instance.WriteLock();

        if (headerTabControl == null)
            return; // may happen during initialization

        int currSelectedIndex = headerTabControl.SelectedIndex;

        if (currSelectedIndex == -1)
            return;

        // Returning on an unchanged index means no command is submitted when the control already
        // matches WindowContext.SelectedTabIndex.
        if (currSelectedIndex == WindowContext.SelectedTabIndex)
            return;

        if (currSelectedIndex == 0 && WindowContext.SelectedTabIndex == 1)
        {
            WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectGridAction(-1),
                    new SelectHeaderTabAction(currSelectedIndex),
                    new SelectEditorTool(typeof(SETAdd)),
                    true, 
                    string.Format("Strip editor mode")),
                true);
        }
        else if (currSelectedIndex == 1 && WindowContext.SelectedTabIndex == 0)
        {
            WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectStripPointsAction(-1),
                    new SelectStripSegmentAction(BezierPointRef.Invalid()),
                    new SelectHeaderTabAction(currSelectedIndex),
                    new SelectEditorTool(typeof(SETResizeGrid)),
                    new SelectGridAction(AppContext.WEGrids.DefaultGridIndex),
                    true, 
                    string.Format("Grid editor mode")),
                true);
        }
        else
        {
            WindowContext.ExecuteCommand(new SelectHeaderTabAction(currSelectedIndex), true);
        }
    }

    /// <summary>
    /// Copies the list box selection into AppContext. An empty AddedItems means deselection, which
    /// is skipped if nothing is selected already. Choosing the grid that is already selected also
    /// submits nothing. These commands pass false as ExecuteCommand's second argument, unlike the
    /// toolbar commands.
    /// </summary>
    private void gridsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        using var writeLock = LockManager.Instance.WriteLock();

        if (e.AddedItems.Count == 0)
        {
            if (AppContext.SelGrid == null)
                return;
            WindowContext.ExecuteCommand(new SelectGridAction(-1), false);
        }
        else
        {
            var newGrid = (AnnotationElement)e.AddedItems[0];

            // SelectGridAction takes the grid's position in WEGrids.Grids; for example, the third
            // grid in the list gives 2.
            int newSelectedIndex = AppContext.WEGrids.Grids.IndexOf(newGrid);

            if (AppContext.SelGrid == newGrid)
                return;

            WindowContext.ExecuteCommand(new SelectGridAction(newSelectedIndex), false);
            StripEditorDockWindow.UC.Focus();
        }
    }

    /// <summary>
    /// Removes the grid whose row's delete button was clicked. It walks up from the button to its
    /// ListBoxItem and reads the grid from that item's DataContext. A missing grid or the default
    /// grid is ignored.
    /// </summary>
    private void deleteGridButton_OnRemove(object? sender, RoutedEventArgs e)
    {
        using var writeLock = LockManager.Instance.WriteLock();

        ListBoxItem? parent = (ListBoxItem)DockWidget.FindParenByType((Control)sender!, typeof(ListBoxItem))!;

        AnnotationElement? removeGrid = ((ListBoxItem)parent!).DataContext as AnnotationElement;

        HideTemporaryTopPanel();

        if (removeGrid == null)
            return;

        if (removeGrid == AppContext.WEGrids.DefaultGrid)
            return;

        // oldIndex is captured before any command runs. For example, with selection 3, removing
        // index 1 deselects, removes grid 1, then selects 2, which is the same grid at its new
        // index.
        int oldIndex = AppContext.SelGridIndex;

        int removingIndex = AppContext.WEGrids.Grids.IndexOf(removeGrid);

        // When the selected grid itself is removed, the selection moves to the default grid before
        // the removal, using DefaultGridIndex as read at that moment.
        if (removingIndex == AppContext.SelGridIndex)
        {
            // We are removing the selected one - change to default
            
            WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectGridAction(AppContext.WEGrids.DefaultGridIndex),
                    new RemoveGridAction(removingIndex),
                    true, string.Format("Remove grid")), true);
        }
        else if (removingIndex < AppContext.SelGridIndex)
        {
            // We are removing a grid that is before the selection one
            // The selection index must be changed back
            
            WindowContext.ExecuteCommand(new MultiCommand2(
                    new SelectGridAction(-1),
                    new RemoveGridAction(removingIndex),
                    new SelectGridAction(oldIndex - 1),
                    true, string.Format("Remove grid")), true);
        }
        else
        {
            // We are removing a grid that is after the selected one - no need to change selection

            WindowContext.ExecuteCommand(new MultiCommand2(
                    new RemoveGridAction(removingIndex),
                    true, string.Format("Remove grid")), true);
        }
    }

    /// <summary>
    /// Shows the about window under the write lock after hiding the temporary panel.
    /// </summary>
    private void OnAboutClick()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        ShowAboutWindow();
    }

    private void aboutButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnAboutClick();
    }

    /// <summary>
    /// Opens the help page through GUIUtils.OpenUrl with a relative path and this window as the
    /// second argument.
    /// </summary>
    private void OnHelpClick()
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        string url = "docs/mapping/index.html";
        GUIUtils.OpenUrl(url, this);
    }

    private void helpButton_OnClick(object? sender, RoutedEventArgs args)
    {
        OnHelpClick();
    }

    /// <summary>
    /// The drawing, grid and background help buttons follow the same pattern as OnHelpClick, each
    /// opening a different page under the mapping docs.
    /// </summary>
    private void toolsButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        string url = "docs/mapping/drawing/index.html";
        GUIUtils.OpenUrl(url, this);
    }

    private void helpGridButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        string url = "docs/mapping/grid/index.html";
        GUIUtils.OpenUrl(url, this);
    }

    private void backgroundButton_OnClick(object? sender, RoutedEventArgs args)
    {
        using var writeLock = LockManager.Instance.WriteLock();

        HideTemporaryTopPanel();

        string url = "docs/mapping/background/index.html";
        GUIUtils.OpenUrl(url, this);
    }
}
