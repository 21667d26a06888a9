/*
 * Builds a fixed-size dialog window entirely in code. It first registers color resources, deferred
 * resources and class-based styles. It then lays out a tab strip and a left pane that switches
 * between a palette list and a ring spectrum with vertical sliders, above a row of swatches around
 * a preview. A right pane holds a text box and channel sliders, and a footer holds two buttons.
 * Most controls bind by path to the data context, while commands bind to the enclosing Window, and
 * the named controls are registered in a NameScope that is attached and completed after the whole
 * tree exists.
 */
using System;
using System.ComponentModel;
using System.Windows.Input;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Presenters;
using Avalonia.Controls.Primitives;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
namespace FenbeRa.GUIUtils
{
    public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Resources are added before any FindBrush or FindResource call, because those lookups run
        /// during construction and would return null for keys not yet added.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = new NameScope();

            Width = 480;
            Height = 420;
            CanResize = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            Title = "str_886319254";

            Resources.Add("str_886320775", Color.FromUInt32(0xFF333333));
            Resources.Add("str_886320809", Color.FromUInt32(0xFF991111));
            Resources.Add("str_886320852", Color.FromUInt32(0xFFEE2222));
            Resources.Add("str_886320892", Color.FromUInt32(0xFF771010));
            Resources.Add("str_886320880", Color.FromUInt32(0xFF606060));
            var resources = (ResourceDictionary)Resources;
            resources.AddDeferred("str_886332317", XamlClosure_3.Build_1);
            resources.AddDeferred("str_886332375", XamlClosure_3.Build_2);
            resources.AddDeferred("str_886330195", XamlClosure_3.Build_3);
            resources.AddDeferred("str_886330236", XamlClosure_3.Build_4);

            var handCursor = new Cursor(StandardCursorType.Hand);
            var transparent = new ImmutableSolidColorBrush(0x00FFFFFF);
            var white = new ImmutableSolidColorBrush(0xFFFFFFFF);

            Styles.Add(CreateStyle(x => x.OfType<ColorSlider>().Class("str_886330265").Template().OfType<Thumb>().Name("str_886330249"),
                new Setter(Layoutable.WidthProperty, 2d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(1))));
            Styles.Add(CreateStyle(x => x.OfType<TextBlock>().Class("str_886330298"),
                new Setter(TextBlock.FontSizeProperty, 14d),
                new Setter(TextBlock.FontWeightProperty, FontWeight.SemiBold),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 0, 6))));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886330286"),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 4, 14, 4)),
                new Setter(Layoutable.MarginProperty, new Thickness(8, 0, 0, 0)),
                new Setter(Layoutable.MinWidthProperty, 100d)));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886330336"),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(14, 4, 14, 4)),
                new Setter(Layoutable.MarginProperty, new Thickness(0, 0, 8, 0)),
                new Setter(Layoutable.MinWidthProperty, 100d)));
            Styles.Add(CreateStyle(x => x.OfType<TextBox>().Class("str_886330320"),
                new Setter(TextBox.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(TextBox.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TextBox.TextAlignmentProperty, TextAlignment.Center),
                new Setter(TemplatedControl.FontFamilyProperty, new FontFamily("str_886330368")),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(InputElement.CursorProperty, Cursor.Parse("str_886330351")),
                new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
                {
                    TargetType = typeof(TextBox),
                    Content = (Func<IServiceProvider, object>)XamlClosure_3.Build_7
                })));
            Styles.Add(CreateStyle(x => x.OfType<TextBox>().Class("str_886330320").Template().OfType<Border>().Name("str_886332415"),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, transparent)));
            Styles.Add(CreateStyle(x => x.OfType<TextBox>().Class("str_886330320").Class("str_886320182").Template().OfType<Border>().Name("str_886332415"),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, white)));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886329883"),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(1)),
                new Setter(TemplatedControl.BorderBrushProperty, transparent),
                new Setter(InputElement.FocusableProperty, false),
                new Setter(InputElement.CursorProperty, handCursor),
                new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
                {
                    TargetType = typeof(Button),
                    Content = (Func<IServiceProvider, object>)XamlClosure_3.Build_8
                })));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886329883").Class("str_886320182").Template().OfType<Border>().Name("str_886331926"),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, white)));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886329883").Class("str_886329868").Template().OfType<Border>().Name("str_886331926"),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, white)));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886331954"),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(0)),
                new Setter(TemplatedControl.BorderThicknessProperty, new Thickness(0)),
                new Setter(TemplatedControl.BorderBrushProperty, transparent),
                new Setter(InputElement.FocusableProperty, false),
                new Setter(InputElement.CursorProperty, handCursor),
                new Setter(TemplatedControl.BackgroundProperty, transparent),
                new Setter(TemplatedControl.TemplateProperty, new ControlTemplate
                {
                    TargetType = typeof(Button),
                    Content = (Func<IServiceProvider, object>)XamlClosure_3.Build_9
                })));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886331954").Template().OfType<Border>().Name("str_886331926"),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFF444444))));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886331954").Class("str_886320182"),
                new Setter(TemplatedControl.BackgroundProperty, transparent)));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886331954").Class("str_886320182").Template().OfType<Border>().Name("str_886331926"),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, white),
                new Setter(Border.BackgroundProperty, transparent)));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886331954").Class("str_886329868").Template().OfType<Border>().Name("str_886331926"),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, white),
                new Setter(Border.BackgroundProperty, transparent)));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886331954").Class("str_886332061").Template().OfType<Border>().Name("str_886331926"),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, new ImmutableSolidColorBrush(0xFFAAAAAA))));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886331954").Class("str_886331982").Template().OfType<Border>().Name("str_886331926"),
                new Setter(Border.BorderThicknessProperty, new Thickness(1)),
                new Setter(Border.BorderBrushProperty, white)));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886329915"),
                new Setter(Layoutable.HeightProperty, 22d),
                new Setter(Layoutable.MarginProperty, new Thickness(2)),
                new Setter(Layoutable.HorizontalAlignmentProperty, HorizontalAlignment.Stretch),
                new Setter(ContentControl.HorizontalContentAlignmentProperty, HorizontalAlignment.Center),
                new Setter(ContentControl.VerticalContentAlignmentProperty, VerticalAlignment.Center),
                new Setter(TemplatedControl.PaddingProperty, new Thickness(4, 0, 4, 0)),
                new Setter(TemplatedControl.FontSizeProperty, 12d),
                new Setter(TemplatedControl.CornerRadiusProperty, new CornerRadius(0)),
                new Setter(TemplatedControl.BackgroundProperty, transparent),
                new Setter(TemplatedControl.BorderBrushProperty, FindBrush("str_886320880"))));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886329915").Class("str_886320182").Template().OfType<ContentPresenter>(),
                new Setter(ContentPresenter.BorderBrushProperty, FindBrush("str_886320852")),
                new Setter(ContentPresenter.BackgroundProperty, FindBrush("str_886320809"))));
            Styles.Add(CreateStyle(x => x.OfType<Button>().Class("str_886329915").Class("str_886320217").Template().OfType<ContentPresenter>(),
                new Setter(ContentPresenter.BackgroundProperty, transparent),
                new Setter(ContentPresenter.BorderBrushProperty, FindBrush("str_886320880"))));

            var root = new Grid { Margin = new Thickness(8), RowDefinitions = new RowDefinitions("Auto,*") };
            Content = root;

            var tabs = new TabControl();
            root.Children.Add(tabs);
            Grid.SetRow(tabs, 0);
            tabs.Bind(SelectingItemsControl.SelectedIndexProperty, new Binding("str_886332775") { Mode = BindingMode.TwoWay });
            tabs.Items.Add(new TabItem { Header = "str_886329901" });
            tabs.Items.Add(new TabItem { Header = "str_886329939" });

            var body = new Grid { ColumnDefinitions = new ColumnDefinitions("*,*"), Margin = new Thickness(0, 6, 0, 6) };
            root.Children.Add(body);
            Grid.SetRow(body, 1);

            var pickerBorder = new Border
            {
                Background = new ImmutableSolidColorBrush(0xFF222222),
                CornerRadius = new CornerRadius(6),
                Margin = new Thickness(0, 0, 3, 0),
                Padding = new Thickness(6)
            };
            body.Children.Add(pickerBorder);
            Grid.SetColumn(pickerBorder, 0);

            var pickerGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
            pickerBorder.Child = pickerGrid;

            var paletteGrid = new Grid { RowDefinitions = new RowDefinitions("Auto,*,Auto") };
            pickerGrid.Children.Add(paletteGrid);
            Grid.SetRow(paletteGrid, 1);
            paletteGrid.Bind(IsVisibleProperty, new Binding("str_886332854"));

            var paletteScroll = new ScrollViewer();
            paletteGrid.Children.Add(paletteScroll);
            Grid.SetRow(paletteScroll, 0);
            var paletteItems = new ItemsControl();
            paletteScroll.Content = paletteItems;
            paletteItems.Bind(ItemsControl.ItemsSourceProperty, new Binding("str_886329924"));
            paletteItems.ItemsPanel = new ItemsPanelTemplate { Content = (Func<IServiceProvider, object>)XamlClosure_3.Build_10 };
            paletteItems.ItemTemplate = new DataTemplate { Content = (Func<IServiceProvider, object>)XamlClosure_3.Build_11 };

            var paletteButtons = new Grid { ColumnDefinitions = new ColumnDefinitions("Auto,Auto,*,Auto"), Margin = new Thickness(0, 4, 0, 0) };
            paletteGrid.Children.Add(paletteButtons);
            Grid.SetRow(paletteButtons, 2);

            var firstPaletteButton = CreatePaletteButton("str_886329964", 0, 20);
            firstPaletteButton.FontSize = 14;
            firstPaletteButton.Bind(Button.CommandProperty, CreateWindowBinding("str_886329956"));
            paletteButtons.Children.Add(firstPaletteButton);

            var secondPaletteButton = CreatePaletteButton("str_886315700", 1, 20);
            secondPaletteButton.FontSize = 14;
            secondPaletteButton.Bind(Button.CommandProperty, CreateWindowBinding("str_886330041"));
            secondPaletteButton.Bind(IsEnabledProperty, new Binding("str_886332482"));
            paletteButtons.Children.Add(secondPaletteButton);

            var thirdPaletteButton = CreatePaletteButton("str_886330069", 3, 50);
            thirdPaletteButton.Bind(Button.CommandProperty, CreateWindowBinding("str_886330049"));
            thirdPaletteButton.Bind(IsEnabledProperty, CreateWindowBinding("str_886329627"));
            paletteButtons.Children.Add(thirdPaletteButton);

            var spectrumGrid = new Grid
            {
                Name = "str_886330127",
                RowDefinitions = new RowDefinitions("*"),
                ColumnDefinitions = new ColumnDefinitions("Auto,6,Auto,6,Auto")
            };
            pickerGrid.Children.Add(spectrumGrid);
            nameScope.Register("str_886330127", spectrumGrid);
            Grid.SetRow(spectrumGrid, 1);
            spectrumGrid.Bind(IsVisibleProperty, new Binding("str_886332810"));

            var componentSlider = new ColorSlider { Name = "str_886330167" };
            spectrumGrid.Children.Add(componentSlider);
            Grid.SetColumn(componentSlider, 0);
            nameScope.Register("str_886330167", componentSlider);
            componentSlider.Orientation = Orientation.Vertical;
            componentSlider.ColorModel = ColorModel.Hsva;
            componentSlider.Bind(ColorSlider.HsvColorProperty, new Binding("str_886332338") { Mode = BindingMode.TwoWay });
            componentSlider.ColorComponent = ColorComponent.Component3;
            componentSlider.Minimum = 0;
            componentSlider.Maximum = 1;
            componentSlider.Theme = this.FindResource("str_886330236") as ControlTheme;

            var spectrum = new ColorSpectrum { Width = 160, Height = 160 };
            spectrumGrid.Children.Add(spectrum);
            Grid.SetColumn(spectrum, 2);
            spectrum.Bind(ColorSpectrum.HsvColorProperty, new Binding("str_886332338") { Mode = BindingMode.TwoWay });
            spectrum.Shape = ColorSpectrumShape.Ring;
            spectrum.Components = ColorSpectrumComponents.HueSaturation;

            var alphaSlider = new ColorSlider();
            spectrumGrid.Children.Add(alphaSlider);
            Grid.SetColumn(alphaSlider, 4);
            alphaSlider.Orientation = Orientation.Vertical;
            alphaSlider.Bind(ColorSlider.HsvColorProperty, new Binding("str_886332338") { Mode = BindingMode.TwoWay });
            alphaSlider.ColorComponent = ColorComponent.Alpha;
            alphaSlider.Minimum = 0;
            alphaSlider.Maximum = 1;
            alphaSlider.Bind(IsVisibleProperty, new Binding("str_886332135"));

            var swatchGrid = new Grid
            {
                Height = 34,
                Margin = new Thickness(10, 6, 10, 0),
                ColumnDefinitions = new ColumnDefinitions("*,*,40,*,*")
            };
            pickerGrid.Children.Add(swatchGrid);
            Grid.SetRow(swatchGrid, 2);

            swatchGrid.Children.Add(CreateSwatch(0, new CornerRadius(7, 0, 0, 7), new CornerRadius(5, 0, 0, 5), "str_886329686", "str_886332867"));
            swatchGrid.Children.Add(CreateSwatch(1, new CornerRadius(0), new CornerRadius(0), "str_886329666", "str_886332914"));

            var previewFrame = new Border { Margin = new Thickness(0), CornerRadius = new CornerRadius(6) };
            swatchGrid.Children.Add(previewFrame);
            Grid.SetColumn(previewFrame, 2);
            previewFrame.Background = FindBrush("str_886330195");
            var preview = new Border { CornerRadius = new CornerRadius(5) };
            previewFrame.Child = preview;
            preview.Bind(Border.BackgroundProperty, new Binding("str_886332479"));
            preview.Background = CreateBoundBrush(preview, "str_886319296");

            swatchGrid.Children.Add(CreateSwatch(3, new CornerRadius(0), new CornerRadius(0), "str_886329726", "str_886332901"));
            swatchGrid.Children.Add(CreateSwatch(4, new CornerRadius(0, 7, 7, 0), new CornerRadius(0, 5, 5, 0), "str_886329705", "str_886332428"));

            var editorGrid = new Grid { Margin = new Thickness(0), RowDefinitions = new RowDefinitions("Auto,*") };
            body.Children.Add(editorGrid);
            Grid.SetColumn(editorGrid, 1);

            var colorTextPanel = new StackPanel { Orientation = Orientation.Vertical, Margin = new Thickness(0) };
            editorGrid.Children.Add(colorTextPanel);
            var colorTextBox = new TextBox
            {
                CornerRadius = new CornerRadius(4),
                Height = 26,
                BorderThickness = new Thickness(0)
            };
            colorTextBox.Classes.Add("str_886330320");
            colorTextPanel.Children.Add(colorTextBox);
            colorTextBox.Bind(TextBox.TextProperty, new Binding("str_886332881")
            {
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
            colorTextBox.Bind(TemplatedControl.BackgroundProperty, new Binding("str_886332479"));
            colorTextBox.Bind(TemplatedControl.ForegroundProperty, new Binding("str_886332667"));

            var channelPanel = new StackPanel { Orientation = Orientation.Vertical };
            editorGrid.Children.Add(channelPanel);
            Grid.SetRow(channelPanel, 1);

            channelPanel.Children.Add(CreateChannelSlider("str_886329704", 3, 0xFFFF6666, 0xFFFFFFFF, 0xFF440000, 0xFFCC0000, "str_886332748", 255));
            channelPanel.Children.Add(CreateChannelSlider("str_886329758", 3, 0xFF66DD66, 0xFFFFFFFF, 0xFF004400, 0xFF00BB00, "str_886332740", 255));
            channelPanel.Children.Add(CreateChannelSlider("str_886329738", 3, 0xFF6666FF, 0xFFFFFFFF, 0xFF000044, 0xFF0000CC, "str_886310841", 255));

            var fourthChannel = CreateChannelSlider("str_886329733", 3, 0xFFCCCCCC, 0xFF000000, 0xFF444444, 0xFFEEEEEE, "str_886332756", 255);
            fourthChannel.Bind(IsVisibleProperty, new Binding("str_886332158"));
            channelPanel.Children.Add(fourthChannel);

            var fifthChannel = CreateChannelSlider("str_886329777", 3, 0xFFFFFF88, 0xFF000000, 0xFF666644, 0xFFFFFF88, "str_886310785", 255);
            fifthChannel.Bind(IsVisibleProperty, new Binding("str_886332135"));
            channelPanel.Children.Add(fifthChannel);

            channelPanel.Children.Add(CreateChannelSlider("str_886332796", 2, 0xFFBBAAFF, 0xFFFFFFFF, 0xFF660088, 0xFF00CCFF, "str_886332796", 360));
            channelPanel.Children.Add(CreateChannelSlider("str_886332786", 3, 0xFF88FFFF, 0xFF000000, 0xFF00AAAA, 0xFFCCFFFF, "str_886332551", 255));
            channelPanel.Children.Add(CreateChannelSlider("str_886312735", 3, 0xFFDDDDDD, 0xFF000000, 0xFF555555, 0xFFFFFFFF, "str_886332587", 255));

            var footer = new Grid { RowDefinitions = new RowDefinitions("*,Auto") };
            root.Children.Add(footer);
            Grid.SetRow(footer, 1);

            var buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(0, 4, 0, 0)
            };
            footer.Children.Add(buttonPanel);
            Grid.SetRow(buttonPanel, 1);

            var secondaryButton = new Button { Content = "str_886329773", Name = "str_886332575" };
            secondaryButton.Classes.Add("str_886330336");
            buttonPanel.Children.Add(secondaryButton);
            nameScope.Register("str_886332575", secondaryButton);

            var defaultButton = new Button { Content = "str_886329818", Name = "str_886332523", IsDefault = true };
            defaultButton.Classes.Add("str_886330286");
            buttonPanel.Children.Add(defaultButton);
            nameScope.Register("str_886332523", defaultButton);

            NameScope.SetNameScope(this, nameScope);
            nameScope.Complete();
        }

        private static Style CreateStyle(Func<Selector?, Selector> selector, params Setter[] setters)
        {
            // An empty setters array yields a style with a selector but no setters.
            var style = new Style(selector);
            foreach (var setter in setters)
            {
                style.Setters.Add(setter);
            }
            return style;
        }

        private static Binding CreateWindowBinding(string path)
        {
            // The binding resolves against the nearest Window ancestor rather than the
            // DataContext, so palette and swatch commands reach the dialog itself.
            return new Binding(path)
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.FindAncestor) { AncestorType = typeof(Window) }
            };
        }

        private static SolidColorBrush CreateBoundBrush(Control anchor, string colorPath)
        {
            var brush = new SolidColorBrush();
            // A brush has no data context of its own, so the anchor control supplies one; the weak
            // reference keeps the brush from holding the control alive.
            brush.Bind(SolidColorBrush.ColorProperty, new Binding(colorPath) { DefaultAnchor = new WeakReference(anchor) });
            return brush;
        }

        private IBrush? FindBrush(string key)
        {
            // Raw Color resources, such as the five added with Resources.Add, are wrapped in a
            // brush; a missing key or any other resource type gives null.
            return this.FindResource(key) switch
            {
                IBrush brush => brush,
                Color color => new ImmutableSolidColorBrush(color),
                _ => null
            };
        }

        private static Button CreatePaletteButton(string content, int column, double width)
        {
            var button = new Button { Content = content, Width = width };
            // The caller sets the command and the font size; this only places and classes the
            // button.
            Grid.SetColumn(button, column);
            button.Classes.Add("str_886329915");
            return button;
        }

        /// <summary>
        /// Every swatch button runs one shared command, and its CommandParameter tells them apart.
        /// The outer swatches round only their outer corners, with the border radius 2 larger than
        /// the button's.
        /// </summary>
        private Border CreateSwatch(int column, CornerRadius borderRadius, CornerRadius buttonRadius, string commandParameter, string colorPath)
        {
            var border = new Border { Margin = new Thickness(0, 4, 0, 4), CornerRadius = borderRadius };
            Grid.SetColumn(border, column);
            // This background sits under the button and shows through wherever the bound color is
            // transparent.
            border.Background = FindBrush("str_886332375");

            var button = new Button();
            border.Child = button;
            button.Classes.Add("str_886329883");
            button.Bind(Button.CommandProperty, CreateWindowBinding("str_886329664"));
            button.CommandParameter = commandParameter;
            button.Margin = new Thickness(0);
            button.BorderThickness = new Thickness(0);
            button.CornerRadius = buttonRadius;
            button.HorizontalAlignment = HorizontalAlignment.Stretch;
            button.VerticalAlignment = VerticalAlignment.Stretch;
            button.Padding = new Thickness(0);
            button.Background = CreateBoundBrush(button, colorPath);
            return border;
        }

        private static DALDARELSlider CreateChannelSlider(string title, double margin, uint color, uint textColor, uint leftBackground, uint rightBackground, string valuePath, double maximum)
        {
            var slider = new DALDARELSlider
            {
                Title = title,
                Margin = new Thickness(margin),
                Color = new ImmutableSolidColorBrush(color),
                TextColor = new ImmutableSolidColorBrush(textColor),
                TitleColor = new ImmutableSolidColorBrush(0xFFFFFFFF),
                LeftBackgroundColor = Avalonia.Media.Color.FromUInt32(leftBackground),
                RightBackgroundColor = Avalonia.Media.Color.FromUInt32(rightBackground)
            };
            slider.Bind(DALDARELSlider.ValueProperty, new Binding(valuePath) { Mode = BindingMode.TwoWay });
            slider.Minimum = 0;
            // Most channels use 255 as their maximum; one caller passes 360 instead.
            slider.Maximum = maximum;
            return slider;
        }
    }
}
