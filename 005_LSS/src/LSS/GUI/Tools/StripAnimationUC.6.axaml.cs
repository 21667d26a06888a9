/*
 * Builds the strip animation editor's visual tree in code: a frames canvas, start/end/current
 * position editors, a bordered palette panel with per-point settings, a time offset, a color style
 * picker and invert buttons. BuildLayout creates each control, registers the named ones in a new
 * NameScope stored on the control, attaches the control's handlers and places the control in a
 * grid row. The named-control properties look their controls up in that scope by name, so they
 * only resolve once BuildLayout has registered them. Digital-only and analog-only parts, and the
 * pickers' custom colors, are bound by element name to the control itself through the same scope.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
using FenbeRa.GUIUtils;
using FenbeRa.Performance;
using System;
using ToolTip = Avalonia.Controls.ToolTip;

namespace LSS.GUI.Tools;

public partial class StripAnimationUC : ChildWidget
{
    #region Layout

    // The named controls of the tree built below, found in its name scope (kept from the start of
    // BuildLayout, so the handlers that the editors' start values fire already reach them).
    private INameScope layoutNameScope = new NameScope();
    /// <summary>
    /// Each property looks its control up on every read instead of caching it. The string must
    /// match the name registered in BuildLayout exactly, including the spelling transisionComboBox.
    /// An unregistered name makes the property return null despite the ! operator.
    /// </summary>
    private StripAnimationFramesCanvas stripAnimFramesCanvas => (StripAnimationFramesCanvas)layoutNameScope.Find("stripAnimFramesCanvas")!;
    private StripAnimationPaletteCanvas stripAnimPaletteCanvas => (StripAnimationPaletteCanvas)layoutNameScope.Find("stripAnimPaletteCanvas")!;
    private NumericUpDown startPosNumericUpDown => (NumericUpDown)layoutNameScope.Find("startPosNumericUpDown")!;
    private NumericUpDown endPosNumericUpDown => (NumericUpDown)layoutNameScope.Find("endPosNumericUpDown")!;
    private NumericUpDown framePosNumericUpDown => (NumericUpDown)layoutNameScope.Find("framePosNumericUpDown")!;
    private NumericUpDown colorPosNumericUpDown => (NumericUpDown)layoutNameScope.Find("colorPosNumericUpDown")!;
    private ColorPicker colorPickerButton => (ColorPicker)layoutNameScope.Find("colorPickerButton")!;
    private ComboBox transisionComboBox => (ComboBox)layoutNameScope.Find("transisionComboBox")!;
    private NumericUpDown repeatNumericUpDown => (NumericUpDown)layoutNameScope.Find("repeatNumericUpDown")!;
    private NumericUpDown palettePosNumericUpDown => (NumericUpDown)layoutNameScope.Find("palettePosNumericUpDown")!;
    private NumericUpDown brightnessNumericUpDown => (NumericUpDown)layoutNameScope.Find("brightnessNumericUpDown")!;
    private NumericUpDown timeOffsetNumericUpDown => (NumericUpDown)layoutNameScope.Find("timeOffsetNumericUpDown")!;
    private ColorPicker recolorAllPickerButton => (ColorPicker)layoutNameScope.Find("recolorAllPickerButton")!;

    /// <summary>
    /// The control's own name in the scope; CreateSelfBinding uses it as ElementName, so a path
    /// such as Animation.IsDigital is read from this control.
    /// </summary>
    private const string SelfName = "selfUC";

    // The control has no .axaml: its constructor's InitializeComponent is the tree built below.
    private void InitializeComponent(bool loadXaml = true) => BuildLayout(null, this);

    // The window hosting this control (ChildWidget's ParentWindow), as the handlers above name it.
    private LSSWindow ParentToolWindow => ParentWindow;

    private static void BuildLayout(IServiceProvider serviceProvider, StripAnimationUC control)
    {
        var nameScope = new NameScope();
        control.layoutNameScope = nameScope;

        // Registering the control under SelfName is what lets every self binding below find it as
        // its source.
        control.Name = SelfName;
        nameScope.Register(SelfName, control);
        // Fixes every Label inside this control at 95 wide; since CreateLabeledRow puts a Label in
        // an Auto column, all labeled rows start their editors at the same x.
        control.Styles.Add(new Style(x => x.OfType<Label>())
        {
            Setters = { new Setter(Layoutable.WidthProperty, 95d) }
        });

        // Frames canvas
        var framesCanvas = new StripAnimationFramesCanvas { Name = "stripAnimFramesCanvas" };
        nameScope.Register("stripAnimFramesCanvas", framesCanvas);
        // Row 0 of rootGrid, built at the end of this method.
        Grid.SetRow(framesCanvas, 0);
        framesCanvas.Height = 50d;
        framesCanvas.PointerEntered += control.OnFramesCanvasPointerEnter;
        framesCanvas.PointerExited += control.OnFramesCanvasPointerLeave;
        // Shown only while the control's Animation.IsDigital is true.
        BindVisibility(framesCanvas, nameScope, "Animation.IsDigital");
        framesCanvas.ContextMenu = new ContextMenu
        {
            Items =
            {
                CreateMenuItem("Cut", control.OnCutFrameClick),
                CreateMenuItem("Copy", control.OnCopyFrameClick),
                CreateMenuItem("Paste", control.OnPasteFrameClick),
                new Separator(),
                CreateMenuItem("Delete", control.OnDeleteFrameClick),
                new Separator(),
                CreateMenuItem("Default Animation", control.OnDefaultAnimationClick),
                CreateMenuItem("Repeat for All", control.RepeatForAll_OnClick)
            }
        };

        // Section markers and current position
        var startPosEdit = CreateNumericUpDown(nameScope, "startPosNumericUpDown",
            control.startPosNumericUpDown_ValueChanged, 0xFFA25100, 0m);
        Grid.SetColumn(startPosEdit, 0);
        startPosEdit.Margin = new Thickness(2d, 4d, 2d, 2d);
        ToolTip.SetTip(startPosEdit, "Used palette section start");

        var endPosEdit = CreateNumericUpDown(nameScope, "endPosNumericUpDown",
            control.endPosNumericUpDown_ValueChanged, 0xFFA25100, 0m);
        Grid.SetColumn(endPosEdit, 1);
        endPosEdit.Margin = new Thickness(4d, 2d, 2d, 2d);
        ToolTip.SetTip(endPosEdit, "Used palette section end");

        var framePosEdit = CreateNumericUpDown(nameScope, "framePosNumericUpDown",
            control.framePosNumericUpDown_ValueChanged, 0xFF777777, 0m);
        Grid.SetColumn(framePosEdit, 2);
        framePosEdit.Margin = new Thickness(4d, 2d, 2d, 2d);
        ToolTip.SetTip(framePosEdit, "Current position");

        // Three equal star columns, so the start, end and current position editors share the width
        // evenly.
        var positionsGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*,*"),
            Children = { startPosEdit, endPosEdit, framePosEdit }
        };
        Grid.SetRow(positionsGrid, 1);
        BindVisibility(positionsGrid, nameScope, "Animation.IsDigital");

        // Palette header
        var startText = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            FontSize = 8d,
            Text = "Start"
        };
        Grid.SetColumn(startText, 0);
        var endText = new TextBlock
        {
            Foreground = new ImmutableSolidColorBrush(0xFFFFFFFF),
            FontSize = 8d,
            Text = "End"
        };
        Grid.SetColumn(endText, 2);
        // Auto, star, Auto with the texts in columns 0 and 2 pushes Start to the left edge and End
        // to the right edge above the palette canvas.
        var paletteHeader = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*,Auto"),
            Children = { startText, endText }
        };
        // Row 0 of paletteGrid, not of rootGrid; the rows below count inside paletteGrid too.
        Grid.SetRow(paletteHeader, 0);

        // Palette canvas
        var paletteCanvas = new StripAnimationPaletteCanvas { Name = "stripAnimPaletteCanvas" };
        nameScope.Register("stripAnimPaletteCanvas", paletteCanvas);
        Grid.SetRow(paletteCanvas, 1);
        paletteCanvas.Height = 34d;
        paletteCanvas.PointerEntered += control.OnPaletteCanvasPointerEnter;
        paletteCanvas.PointerExited += control.OnPaletteCanvasPointerLeave;
        paletteCanvas.ContextMenu = new ContextMenu
        {
            Items =
            {
                CreateMenuItem("Cut", control.OnCutPointClick),
                CreateMenuItem("Copy", control.OnCopyPointClick),
                CreateMenuItem("Paste", control.OnPastePointClick),
                new Separator(),
                CreateMenuItem("Delete", control.OnDeletePointClick),
                new Separator()
            }
        };

        // Palette point settings
        var colorPosEdit = CreateNumericUpDown(nameScope, "colorPosNumericUpDown",
            control.colorPosNumericUpDown_ValueChanged, 0xFFA088A0, 0m);
        // Whole-number steps for the selected point's position, matching the "0" format set by the
        // helper.
        colorPosEdit.Increment = 1m;
        var colorPosRow = CreateLabeledRow(2, "Current Position", colorPosEdit);

        var colorPicker = CreateColorPicker(nameScope, "colorPickerButton",
            "Select color of selected palette point", "Palette point color");
        // The picker's routed events for click, color change and discarded changes each go to
        // their own handler on the control.
        colorPicker.AddHandler(ColorPicker.ClickEvent,
            new EventHandler<RoutedEventArgs>(control.colorPickerButton_OnClick));
        colorPicker.AddHandler(ColorPicker.ColorChangedEvent,
            new EventHandler<RoutedEventArgs>(control.colorPickerButton_ColorChanged));
        colorPicker.AddHandler(ColorPicker.DiscardChangesEvent,
            new EventHandler<RoutedEventArgs>(control.colorPickerButton_DiscardChanges));
        var colorRow = CreateLabeledRow(3, "Color", colorPicker);

        var transitionComboBox = new ComboBox { Name = "transisionComboBox" };
        nameScope.Register("transisionComboBox", transitionComboBox);
        transitionComboBox.SelectionChanged += control.transisionComboBox_SelectionChanged;
        transitionComboBox.HorizontalAlignment = HorizontalAlignment.Stretch;
        // Insertion order fixes each entry's index in the combo box: Fade 0, Morph 1, Constant 2.
        transitionComboBox.Items.Add(new ComboBoxItem { Content = "Fade" });
        transitionComboBox.Items.Add(new ComboBoxItem { Content = "Morph" });
        transitionComboBox.Items.Add(new ComboBoxItem { Content = "Constant" });
        var transitionRow = CreateLabeledRow(4, "Transition", transitionComboBox);
        BindVisibility(transitionRow, nameScope, "Animation.IsDigital");

        // Starts at 1; the format set here replaces the helper's "0", so with the 0.05 step one
        // click up from 1 shows "1.05". The range stays 0–100.
        var repeatEdit = CreateNumericUpDown(nameScope, "repeatNumericUpDown",
            control.repeatNumericUpDown_ValueChanged, 0xFF1A9000, 1m);
        repeatEdit.Classes.Add("selectAllOnDoubleClick");
        repeatEdit.FormatString = "0.00";
        repeatEdit.Increment = 0.05m;
        var repeatRow = CreateLabeledRow(5, "Repeat", repeatEdit);
        BindVisibility(repeatRow, nameScope, "Animation.IsDigital");

        var palettePosEdit = CreateNumericUpDown(nameScope, "palettePosNumericUpDown",
            control.palettePosNumericUpDown_ValueChanged, 0xFF07119C, 0m);
        var palettePosRow = CreateLabeledRow(6, "Position", palettePosEdit);
        BindVisibility(palettePosRow, nameScope, "Animation.IsDigital");

        // Starts at 100, the top of the helper's range.
        var brightnessEdit = CreateNumericUpDown(nameScope, "brightnessNumericUpDown",
            control.brightnessNumericUpDown_ValueChanged, 0xFF777777, 100m);
        var brightnessRow = CreateLabeledRow(7, "Brightness", brightnessEdit);
        BindVisibility(brightnessRow, nameScope, "Animation.IsDigital");

        // Eight Auto rows, one for each child's row index 0–7 set above.
        var paletteGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto"),
            Children =
            {
                paletteHeader, paletteCanvas, colorPosRow, colorRow,
                transitionRow, repeatRow, palettePosRow, brightnessRow
            }
        };

        // Wraps the palette panel in a dark frame with rounded corners and places it in row 2 of
        // rootGrid.
        var paletteBorder = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFF444444),
            BorderThickness = new Thickness(1d),
            BorderBrush = new ImmutableSolidColorBrush(0xFF666666),
            CornerRadius = new CornerRadius(2d),
            Padding = new Thickness(4d),
            Margin = new Thickness(0d, 4d, 0d, 4d),
            Child = paletteGrid
        };
        Grid.SetRow(paletteBorder, 2);

        // Time offset
        var timeOffsetEdit = CreateNumericUpDown(nameScope, "timeOffsetNumericUpDown",
            control.timeOffsetNumericUpDown_ValueChanged, 0xFFB39300, 0m);
        // Row 3 here is a row of rootGrid, unlike the palette rows, whose indexes count inside
        // paletteGrid.
        var timeOffsetRow = CreateLabeledRow(3, "Time Offset", timeOffsetEdit);

        // Color style of all frames
        var recolorAllPicker = CreateColorPicker(nameScope, "recolorAllPickerButton",
            "Set color of all frames", "Color Style");
        recolorAllPicker.AddHandler(ColorPicker.ClickEvent,
            new EventHandler<RoutedEventArgs>(control.recolorAllPickerButton_OnClick));
        // A color change on this picker is routed to RecolorAll_OnClick, not to a handler named
        // after the picker.
        recolorAllPicker.AddHandler(ColorPicker.ColorChangedEvent,
            new EventHandler<RoutedEventArgs>(control.RecolorAll_OnClick));
        recolorAllPicker.AddHandler(ColorPicker.DiscardChangesEvent,
            new EventHandler<RoutedEventArgs>(control.recolorAllPickerButton_DiscardChanges));
        var colorStyleRow = CreateLabeledRow(4, "Color Style", recolorAllPicker);

        // Invert buttons for digital strips
        var invertDirectionButton = CreateButton("Invert Direction", control.InvertDirection_OnClick,
            new Thickness(2d, 2d, 4d, 2d));
        // Column 0 of the two-column grid, next to Invert Animation in column 1.
        Grid.SetColumn(invertDirectionButton, 0);
        BindVisibility(invertDirectionButton, nameScope, "Animation.IsDigital");

        var invertAnimationButton = CreateButton("Invert Animation", control.InvertAnimation_OnClick,
            new Thickness(4d, 2d, 2d, 2d));
        Grid.SetColumn(invertAnimationButton, 1);

        var digitalInvertGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Children = { invertDirectionButton, invertAnimationButton }
        };
        Grid.SetRow(digitalInvertGrid, 5);
        BindVisibility(digitalInvertGrid, nameScope, "Animation.IsDigital");

        // Invert button for analog strips
        var analogInvertButton = CreateButton("Invert Animation", control.InvertDirection_OnClick,
            new Thickness(4d, 2d, 2d, 2d));
        Grid.SetColumn(analogInvertButton, 0);

        var analogInvertGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("*,*"),
            Children = { analogInvertButton }
        };
        // Row 6 of rootGrid; this grid shows only while Animation.IsAnalog is true, while the grid
        // in row 5 follows Animation.IsDigital.
        Grid.SetRow(analogInvertGrid, 6);
        BindVisibility(analogInvertGrid, nameScope, "Animation.IsAnalog");

        // Children take rows 0–6 from the Grid.SetRow calls: frames canvas, positions, palette
        // frame, time offset, color style, digital invert buttons and analog invert button.
        var rootGrid = new Grid
        {
            RowDefinitions = new RowDefinitions("Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto,Auto"),
            Margin = new Thickness(4d),
            Children =
            {
                framesCanvas, positionsGrid, paletteBorder, timeOffsetRow,
                colorStyleRow, digitalInvertGrid, analogInvertGrid
            }
        };
        control.Content = rootGrid;

        // Attaching the scope to the control lets name lookups from inside this tree reach the
        // registrations made above.
        NameScope.SetNameScope(control, nameScope);
        // Marks the scope complete once every name has been registered.
        nameScope.Complete();
    }

    /// <summary>
    /// Builds a binding whose source is the control registered under SelfName. The name is looked
    /// up in the given scope, which the binding holds only through a weak reference and so does not
    /// keep alive.
    /// </summary>
    private static Binding CreateSelfBinding(INameScope nameScope, string path,
        BindingMode mode = BindingMode.Default)
    {
        return new Binding(path, mode)
        {
            ElementName = SelfName,
            NameScope = new WeakReference<INameScope>(nameScope)
        };
    }

    private static void BindVisibility(Control target, INameScope nameScope, string path)
    {
        // Ties the target's IsVisible to a property path on the control, so the part hides or
        // shows as that property changes.
        target.Bind(Visual.IsVisibleProperty, CreateSelfBinding(nameScope, path));
    }

    /// <summary>
    /// Plain menu item whose Click goes straight to the given handler.
    /// </summary>
    private static MenuItem CreateMenuItem(string header, EventHandler<RoutedEventArgs> onClick)
    {
        var menuItem = new MenuItem { Header = header };
        menuItem.Click += onClick;
        return menuItem;
    }

    /// <summary>
    /// Wraps a Label (95 wide through the control's style) in column 0 and the editor in column 1,
    /// which takes the rest of the width. The row index is applied to the returned grid and counts
    /// within whichever parent grid it is added to.
    /// </summary>
    private static Grid CreateLabeledRow(int row, string label, Control editor)
    {
        var labelControl = new Label { Content = label };
        Grid.SetColumn(labelControl, 0);
        Grid.SetColumn(editor, 1);

        var grid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitions("Auto,*"),
            Children = { labelControl, editor }
        };
        Grid.SetRow(grid, row);
        return grid;
    }

    /// <summary>
    /// Registers the editor under its name and attaches the handler before setting the start value,
    /// so setting that value can already raise ValueChanged. At that point the control's
    /// layoutNameScope already holds this scope. The start values used here (0, 1 and 100) lie
    /// inside the 0–100 range set afterwards, so that range leaves them as they are.
    /// </summary>
    private static NumericUpDown CreateNumericUpDown(INameScope nameScope, string name,
        EventHandler<NumericUpDownValueChangedEventArgs> onValueChanged, uint background, decimal value)
    {
        var numericUpDown = new NumericUpDown { Name = name };
        nameScope.Register(name, numericUpDown);
        numericUpDown.ValueChanged += onValueChanged;
        numericUpDown.Background = new ImmutableSolidColorBrush(background);
        numericUpDown.Value = value;
        numericUpDown.Minimum = 0m;
        numericUpDown.Maximum = 100m;
        numericUpDown.FormatString = "0";
        NumberEditBehavior.SetHandleWheelWhenNotFocused(numericUpDown, true);
        return numericUpDown;
    }

    /// <summary>
    /// Both pickers built here bind CustomColors two-way to the same AppContext.CustomColors path
    /// on this control, so they read and write one shared list of custom colors.
    /// </summary>
    private static ColorPicker CreateColorPicker(INameScope nameScope, string name, string toolTip, string title)
    {
        var picker = new ColorPicker { Name = name };
        nameScope.Register(name, picker);
        ToolTip.SetTip(picker, toolTip);
        picker.Title = title;
        picker.Bind(ColorPicker.CustomColorsProperty,
            CreateSelfBinding(nameScope, "AppContext.CustomColors", BindingMode.TwoWay));
        return picker;
    }

    /// <summary>
    /// Builds a button with the "standard" style class that stretches across its cell, with the
    /// given margin and click handler.
    /// </summary>
    private static Button CreateButton(string content, EventHandler<RoutedEventArgs> onClick, Thickness margin)
    {
        var button = new Button();
        button.Classes.Add("standard");
        button.Click += onClick;
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.Margin = margin;
        button.Content = content;
        return button;
    }

    #endregion
}
