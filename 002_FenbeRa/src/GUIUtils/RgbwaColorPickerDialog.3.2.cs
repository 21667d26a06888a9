/*
 * Builds a modal color picker window entirely in code and shows it. ShowAsync creates the window,
 * seeds it from a packed 32-bit color, then awaits a boolean dialog result. InitializeComponent
 * registers resources and styles first, then lays out the palette, spectrum, swatch, hex and
 * channel-slider controls. Their bindings name properties such as HsvColor, HexText and Red, so
 * several controls edit the same values.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace FenbeRa.GUIUtils;

/// <summary>
/// Custom RGBWA color picker dialog with RGB (3 sliders), White, Alpha sliders
/// and a hex text field.
/// </summary>
public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
{
    private RgbwaColorPickerDialog()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Shows the color picker. Returns the selected color or null if cancelled.
    /// </summary>
    public static async Task<Color?> ShowAsync(Window owner, uint currentColor)
    {
        var dialog = new RgbwaColorPickerDialog();
        dialog.InitFromColor(Color.FromUInt32(currentColor));
        var result = await dialog.ShowDialog<bool>(owner);
        // Closing without a result yields false, so null is returned instead of SelectedColor.
        return result ? dialog.SelectedColor : null;
    }

    /// <summary>
    /// Resources are added before any FindResource call below, and deferred ones are built on first
    /// lookup. The name scope is attached and completed only after all four names are registered.
    /// </summary>
    private void InitializeComponent()
    {
        var nameScope = new NameScope();

        Width = 480;
        Height = 420;
        CanResize = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Title = "Select Color";

        var navHoverBackground = Color.FromUInt32(0xFF991111);
        var navHoverBorder = Color.FromUInt32(0xFFEE2222);
        var navBorder = Color.FromUInt32(0xFF606060);

        var resources = (ResourceDictionary)Resources;
        resources.Add("AccentGreen", Color.FromUInt32(0xFF33FF33));
        resources.Add("NavHoverBackground", navHoverBackground);
        resources.Add("NavHoverBorder", navHoverBorder);
        resources.Add("NavPressedBackground", Color.FromUInt32(0xFF771010));
        resources.Add("NavBorder", navBorder);
        resources.AddDeferred("DialogBrush", _ => CreateDialogBrush());
        resources.AddDeferred("SwatchBackground", _ => CreateSwatchBackground());
        resources.AddDeferred("PreviewBackground", _ => CreatePreviewBackground());
        resources.AddDeferred("CompactSliderTheme", _ => CreateCompactSliderTheme());

        Styles.Add(new Style(x => x.OfType<ColorSlider>().Class("compact").Template().OfType<Thumb>().Name("SliderThumb"))
        {
            Setters =
            {
                new Setter(Layoutable.WidthProperty, 2d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(1)),
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBlock>().Class("header"))
        {
            Setters =
            {
                new Setter(TextBlock.FontSizeProperty, 14d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 6)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("ok"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 4, 14, 4)),
                new Setter(Layoutable.MarginProperty, new Thickness(8, 0, 0, 0)),
                new Setter(Layoutable.MinWidthProperty, 100d),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("cancel"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 4, 14, 4)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 8, 0)),
                new Setter(Layoutable.MinWidthProperty, 100d),
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBox>().Class("hex"))
        {
            Setters =
            {
                new Setter(TextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TextBox.TextAlignmentProperty, TextAlignment.Center),
                new Setter(TemplatedControl.FontFamilyProperty, new FontFamily("Consolas")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(InputElement.CursorProperty, Cursor.Parse("Ibeam")),
                new Setter(TemplatedControl.TemplateProperty, CreateHexBoxTemplate()),
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBox>().Class("hex").Template().OfType<Border>().Name("HexBorder"))
        {
            Setters =
            {
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
            }
        });
        Styles.Add(new Style(x => x.OfType<TextBox>().Class("hex").Class(":pointerover").Template().OfType<Border>().Name("HexBorder"))
        {
            Setters =
            {
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("swatch"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                new Setter(InputElement.FocusableProperty, false),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.TemplateProperty, CreateSwatchButtonTemplate()),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("swatch").Class(":pointerover").Template().OfType<Border>().Name("SwatchBorder"))
        {
            Setters =
            {
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("swatch").Class(":pressed").Template().OfType<Border>().Name("SwatchBorder"))
        {
            Setters =
            {
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("palette"))
        {
            Setters =
            {
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                new Setter(InputElement.FocusableProperty, false),
                new Setter(InputElement.CursorProperty, new Cursor(StandardCursorType.Hand)),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                new Setter(TemplatedControl.TemplateProperty, CreatePaletteButtonTemplate()),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("palette").Template().OfType<Border>().Name("SwatchBorder"))
        {
            Setters =
            {
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF444444)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("palette").Class(":pointerover"))
        {
            Setters =
            {
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("palette").Class(":pointerover").Template().OfType<Border>().Name("SwatchBorder"))
        {
            Setters =
            {
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("palette").Class(":pressed").Template().OfType<Border>().Name("SwatchBorder"))
        {
            Setters =
            {
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
                new Setter(Border.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("palette").Class("selected").Template().OfType<Border>().Name("SwatchBorder"))
        {
            Setters =
            {
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFAAAAAA)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("palette").Class("active").Template().OfType<Border>().Name("SwatchBorder"))
        {
            Setters =
            {
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFFFFFFF)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("nav"))
        {
            Setters =
            {
                new Setter(Layoutable.HeightProperty, 22d),
                new Setter(Layoutable.MarginProperty, new Thickness(2)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(4, 0, 4, 0)),
                new Setter(TemplatedControl.FontSizeProperty, 12d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
                new Setter(TemplatedControl.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                new Setter(TemplatedControl.BorderBrushProperty, new ImmutableSolidColorBrush(navBorder)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("nav").Class(":pointerover").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BorderBrushProperty, new ImmutableSolidColorBrush(navHoverBorder)),
                new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(navHoverBackground)),
            }
        });
        Styles.Add(new Style(x => x.OfType<Button>().Class("nav").Class(":disabled").Template().OfType<ContentPresenter>())
        {
            Setters =
            {
                new Setter(ContentPresenter.BackgroundProperty, new ImmutableSolidColorBrush(0x00FFFFFF)),
                new Setter(ContentPresenter.BorderBrushProperty, new ImmutableSolidColorBrush(navBorder)),
            }
        });

        var root = new Grid { Margin = new Thickness(8), RowDefinitions = new RowDefinitions("Auto,*") };
        Content = root;

        var tabs = new TabControl();
        Grid.SetRow(tabs, 0);
        tabs.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("SelectedTabIndex") { Mode = BindingMode.TwoWay });
        tabs.Items.Add(new TabItem { Header = "Palette" });
        tabs.Items.Add(new TabItem { Header = "Spectrum" });
        root.Children.Add(tabs);

        var body = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), Margin = new Thickness(0, 6, 0, 6) };
        Grid.SetRow(body, 1);
        root.Children.Add(body);

        var leftBorder = new Border
        {
            Background = new ImmutableSolidColorBrush(0xFF222222),
            CornerRadius = new CornerRadius(6),
            Margin = new Thickness(0, 0, 3, 0),
            Padding = new Thickness(6)
        };
        Grid.SetColumn(leftBorder, 0);
        body.Children.Add(leftBorder);

        var leftGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        leftBorder.Child = leftGrid;

        var paletteGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
        Grid.SetRow(paletteGrid, 1);
        paletteGrid.Bind(Visual.IsVisibleProperty, new Binding("IsPaletteVisible"));
        leftGrid.Children.Add(paletteGrid);

        var paletteItems = new ItemsControl();
        paletteItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("PaletteColors"));
        paletteItems.ItemsPanel = CreatePaletteItemsPanel();
        paletteItems.ItemTemplate = CreatePaletteItemTemplate();
        var paletteScroll = new ScrollViewer { Content = paletteItems };
        Grid.SetRow(paletteScroll, 0);
        paletteGrid.Children.Add(paletteScroll);

        var pagerGrid = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"), Margin = new Thickness(0, 4, 0, 0) };
        Grid.SetRow(pagerGrid, 2);
        paletteGrid.Children.Add(pagerGrid);

        var previousButton = new Button { Content = "<", Width = 20, FontSize = 14 };
        Grid.SetColumn(previousButton, 0);
        previousButton.Classes.Add("nav");
        previousButton.Bind(Button.CommandProperty, FromWindow("PreviousPaletteCommand"));
        pagerGrid.Children.Add(previousButton);

        var nextButton = new Button { Content = ">", Width = 20, FontSize = 14 };
        Grid.SetColumn(nextButton, 1);
        nextButton.Classes.Add("nav");
        nextButton.Bind(Button.CommandProperty, FromWindow("NextPaletteCommand"));
        nextButton.Bind(InputElement.IsEnabledProperty, new Binding("CanGoNext"));
        pagerGrid.Children.Add(nextButton);

        var addButton = new Button { Content = "Add", Width = 50 };
        Grid.SetColumn(addButton, 3);
        addButton.Classes.Add("nav");
        addButton.Bind(Button.CommandProperty, FromWindow("AddToPaletteCommand"));
        addButton.Bind(InputElement.IsEnabledProperty, FromWindow("CanAddToPalette"));
        pagerGrid.Children.Add(addButton);

        var spectrumGrid = new Grid
        {
            Name = "SpectrumGrid",
            RowDefinitions = new RowDefinitions("*"),
            ColumnDefinitions = new ColumnDefinitions("Auto,6,Auto,6,Auto")
        };
        nameScope.Register("SpectrumGrid", spectrumGrid);
        Grid.SetRow(spectrumGrid, 1);
        spectrumGrid.Bind(Visual.IsVisibleProperty, new Binding("IsSpectrumVisible"));
        leftGrid.Children.Add(spectrumGrid);

        var valueSlider = new ColorSlider { Name = "ValueSlider" };
        nameScope.Register("ValueSlider", valueSlider);
        Grid.SetColumn(valueSlider, 0);
        valueSlider.Orientation = Orientation.Vertical;
        valueSlider.ColorModel = ColorModel.Hsva;
        valueSlider.Bind(ColorSlider.HsvColorProperty, new Binding("HsvColor") { Mode = BindingMode.TwoWay });
        valueSlider.ColorComponent = ColorComponent.Component3;
        valueSlider.Minimum = 0;
        valueSlider.Maximum = 1;
        valueSlider.Theme = (ControlTheme?)this.FindResource("CompactSliderTheme");
        spectrumGrid.Children.Add(valueSlider);

        var spectrum = new ColorSpectrum { Width = 160, Height = 160 };
        Grid.SetColumn(spectrum, 2);
        spectrum.Bind(ColorSpectrum.HsvColorProperty, new Binding("HsvColor") { Mode = BindingMode.TwoWay });
        spectrum.Shape = ColorSpectrumShape.Ring;
        spectrum.Components = ColorSpectrumComponents.HueSaturation;
        spectrumGrid.Children.Add(spectrum);

        var alphaColorSlider = new ColorSlider();
        Grid.SetColumn(alphaColorSlider, 4);
        alphaColorSlider.Orientation = Orientation.Vertical;
        alphaColorSlider.Bind(ColorSlider.HsvColorProperty, new Binding("HsvColor") { Mode = BindingMode.TwoWay });
        alphaColorSlider.ColorComponent = ColorComponent.Alpha;
        alphaColorSlider.Minimum = 0;
        alphaColorSlider.Maximum = 1;
        alphaColorSlider.Bind(Visual.IsVisibleProperty, new Binding("ShowAlpha"));
        spectrumGrid.Children.Add(alphaColorSlider);

        var swatchGrid = new Grid
        {
            Height = 34,
            Margin = new Thickness(10, 6, 10, 0),
            ColumnDefinitions = new ColumnDefinitions("*,*,40,*,*")
        };
        Grid.SetRow(swatchGrid, 2);
        leftGrid.Children.Add(swatchGrid);

        swatchGrid.Children.Add(CreateSwatch(0, new CornerRadius(7, 0, 0, 7), new CornerRadius(5, 0, 0, 5), "1", "SwatchColor1"));
        swatchGrid.Children.Add(CreateSwatch(1, new CornerRadius(0), new CornerRadius(0), "2", "SwatchColor2"));

        var previewBorder = new Border
        {
            Margin = new Thickness(0),
            CornerRadius = new CornerRadius(6),
            Background = (IBrush?)this.FindResource("PreviewBackground")
        };
        Grid.SetColumn(previewBorder, 2);
        var previewSwatch = new Border { CornerRadius = new CornerRadius(5) };
        previewSwatch.Bind(Border.BackgroundProperty, new Binding("PreviewBrush"));
        var previewColorBrush = new SolidColorBrush();
        previewColorBrush.Bind(SolidColorBrush.ColorProperty, new Binding("PreviewColor") { DefaultAnchor = new WeakReference(previewSwatch) });
        previewSwatch.Background = previewColorBrush;
        previewBorder.Child = previewSwatch;
        swatchGrid.Children.Add(previewBorder);

        swatchGrid.Children.Add(CreateSwatch(3, new CornerRadius(0), new CornerRadius(0), "3", "SwatchColor3"));
        swatchGrid.Children.Add(CreateSwatch(4, new CornerRadius(0, 7, 7, 0), new CornerRadius(0, 5, 5, 0), "4", "SwatchColor4"));

        var rightGrid = new Grid { Margin = new Thickness(0), RowDefinitions = new RowDefinitions("Auto,*") };
        Grid.SetColumn(rightGrid, 1);
        body.Children.Add(rightGrid);

        var hexPanel = new StackPanel { Orientation = Orientation.Vertical, Margin = new Thickness(0) };
        rightGrid.Children.Add(hexPanel);

        var hexBox = new TextBox { CornerRadius = new CornerRadius(4), Height = 26, BorderThickness = new Thickness(0) };
        hexBox.Classes.Add("hex");
        hexBox.Bind(TextBox.TextProperty, new Binding("HexText") { Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        hexBox.Bind(TemplatedControl.BackgroundProperty, new Binding("PreviewBrush"));
        hexBox.Bind(TemplatedControl.ForegroundProperty, new Binding("HexForeground"));
        hexPanel.Children.Add(hexBox);

        var sliderPanel = new StackPanel { Orientation = Orientation.Vertical };
        Grid.SetRow(sliderPanel, 1);
        rightGrid.Children.Add(sliderPanel);

        sliderPanel.Children.Add(CreateChannelSlider("R", 0xFFFF6666, 0xFFFFFFFF, 0xFF440000, 0xFFCC0000, "Red", 255, 3));
        sliderPanel.Children.Add(CreateChannelSlider("G", 0xFF66FF66, 0xFFFFFFFF, 0xFF004400, 0xFF00BB00, "Green", 255, 3));
        sliderPanel.Children.Add(CreateChannelSlider("B", 0xFF6666FF, 0xFFFFFFFF, 0xFF000044, 0xFF0000CC, "Blue", 255, 3));

        var whiteSlider = CreateChannelSlider("W", 0xFFCCCCCC, 0xFF000000, 0xFF444444, 0xFFEEEEEE, "White", 255, 3);
        whiteSlider.Bind(Visual.IsVisibleProperty, new Binding("IsWhiteVisible"));
        sliderPanel.Children.Add(whiteSlider);

        var alphaSlider = CreateChannelSlider("A", 0xFFFFFF88, 0xFF000000, 0xFF666644, 0xFFFFFF88, "Alpha", 255, 3);
        alphaSlider.Bind(Visual.IsVisibleProperty, new Binding("ShowAlpha"));
        sliderPanel.Children.Add(alphaSlider);

        sliderPanel.Children.Add(CreateChannelSlider("Hue", 0xFFBBAAFF, 0xFFFFFFFF, 0xFF660088, 0xFF00CCFF, "Hue", 360, 2));
        sliderPanel.Children.Add(CreateChannelSlider("S", 0xFF88FFFF, 0xFF000000, 0xFF00AAAA, 0xFFCCFFFF, "Saturation", 255, 3));
        sliderPanel.Children.Add(CreateChannelSlider("V", 0xFFDDDDDD, 0xFF000000, 0xFF555555, 0xFFFFFFFF, "Brightness", 255, 3));

        var footerGrid = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
        Grid.SetRow(footerGrid, 1);
        root.Children.Add(footerGrid);

        var buttonPanel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            HorizontalAlignment = HorizontalAlignment.Right,
            Margin = new Thickness(0, 4, 0, 0)
        };
        Grid.SetRow(buttonPanel, 1);
        footerGrid.Children.Add(buttonPanel);

        var cancelButton = new Button { Content = "Cancel", Name = "CancelButton" };
        cancelButton.Classes.Add("cancel");
        nameScope.Register("CancelButton", cancelButton);
        buttonPanel.Children.Add(cancelButton);

        var okButton = new Button { Content = "OK", Name = "OkButton", IsDefault = true };
        okButton.Classes.Add("ok");
        nameScope.Register("OkButton", okButton);
        buttonPanel.Children.Add(okButton);

        NameScope.SetNameScope(this, nameScope);
        nameScope.Complete();
    }

    private Border CreateSwatch(int column, CornerRadius outerRadius, CornerRadius innerRadius, string parameter, string colorPath)
    {
        var border = new Border
        {
            Margin = new Thickness(0, 4, 0, 4),
            CornerRadius = outerRadius,
            Background = (IBrush?)this.FindResource("SwatchBackground")
        };
        Grid.SetColumn(border, column);

        var button = new Button();
        button.Classes.Add("swatch");
        // The parameter ("1" to "4") lets the one shared command tell the swatches apart.
        button.Bind(Button.CommandProperty, FromWindow("SelectSwatchCommand"));
        button.CommandParameter = parameter;
        button.Margin = new Thickness(0);
        button.BorderThickness = new Thickness(0);
        button.CornerRadius = innerRadius;
        button.HorizontalAlignment = HorizontalAlignment.Stretch;
        button.VerticalAlignment = VerticalAlignment.Stretch;
        button.Padding = new Thickness(0);

        var brush = new SolidColorBrush();
        // A brush is not a control, so the binding is anchored to the button to find its source.
        brush.Bind(SolidColorBrush.ColorProperty, new Binding(colorPath) { DefaultAnchor = new WeakReference(button) });
        button.Background = brush;

        border.Child = button;
        return border;
    }

    private static LSSSlider CreateChannelSlider(string title, uint color, uint textColor, uint leftColor, uint rightColor, string valuePath, double maximum, double margin)
    {
        var slider = new LSSSlider
        {
            Title = title,
            Margin = new Thickness(margin),
            Color = new ImmutableSolidColorBrush(color),
            TextColor = new ImmutableSolidColorBrush(textColor),
            TitleColor = new ImmutableSolidColorBrush(0xFFFFFFFF),
            LeftBackgroundColor = Avalonia.Media.Color.FromUInt32(leftColor),
            RightBackgroundColor = Avalonia.Media.Color.FromUInt32(rightColor)
        };
        // The binding is two-way, so dragging writes the named property. For example, "Hue" ranges
        // up to 360, while R, G and B stop at 255.
        slider.Bind(LSSSlider.ValueProperty, new Binding(valuePath) { Mode = BindingMode.TwoWay });
        slider.Minimum = 0;
        slider.Maximum = maximum;
        return slider;
    }

    /// <summary>
    /// This finds the nearest Window ancestor, so the path reads from this dialog.
    /// </summary>
    private static Binding FromWindow(string path) => new Binding(path)
    {
        RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
    };
}
