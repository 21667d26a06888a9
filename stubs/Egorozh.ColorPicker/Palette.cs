// Stand-in for the colour picker's palette and channel controls (Solrazo.ColorPicker), written from their
// callers: the first commit's compiled styles (001_CompiledAvaloniaXaml) and the colour dialog.
using System;
using System.Globalization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using Avalonia.Data.Converters;
using Avalonia.Markup.Xaml;
using Avalonia.Media;

namespace Solrazo.ColorPicker
{
    /// <summary>A list of colours shown as swatches (ColorListItem); its look comes from the compiled styles.</summary>
    public class ColorPalette : ListBox
    {
        public static readonly StyledProperty<IDataTemplate> LoadPaletteIconTemplateProperty =
            AvaloniaProperty.Register<ColorPalette, IDataTemplate>(nameof(LoadPaletteIconTemplate));

        public static readonly StyledProperty<IDataTemplate> SavePaletteIconTemplateProperty =
            AvaloniaProperty.Register<ColorPalette, IDataTemplate>(nameof(SavePaletteIconTemplate));

        public static readonly StyledProperty<string> AddColorContextMenuTextProperty =
            AvaloniaProperty.Register<ColorPalette, string>(nameof(AddColorContextMenuText), "Add color");

        public static readonly StyledProperty<string> RemoveColorContextMenuTextProperty =
            AvaloniaProperty.Register<ColorPalette, string>(nameof(RemoveColorContextMenuText), "Remove color");

        public static readonly StyledProperty<string> LoadPaletteContextMenuTextProperty =
            AvaloniaProperty.Register<ColorPalette, string>(nameof(LoadPaletteContextMenuText), "Load palette");

        public static readonly StyledProperty<string> SavePaletteContextMenuTextProperty =
            AvaloniaProperty.Register<ColorPalette, string>(nameof(SavePaletteContextMenuText), "Save palette");

        public IDataTemplate LoadPaletteIconTemplate { get => GetValue(LoadPaletteIconTemplateProperty); set => SetValue(LoadPaletteIconTemplateProperty, value); }
        public IDataTemplate SavePaletteIconTemplate { get => GetValue(SavePaletteIconTemplateProperty); set => SetValue(SavePaletteIconTemplateProperty, value); }
        public string AddColorContextMenuText { get => GetValue(AddColorContextMenuTextProperty); set => SetValue(AddColorContextMenuTextProperty, value); }
        public string RemoveColorContextMenuText { get => GetValue(RemoveColorContextMenuTextProperty); set => SetValue(RemoveColorContextMenuTextProperty, value); }
        public string LoadPaletteContextMenuText { get => GetValue(LoadPaletteContextMenuTextProperty); set => SetValue(LoadPaletteContextMenuTextProperty, value); }
        public string SavePaletteContextMenuText { get => GetValue(SavePaletteContextMenuTextProperty); set => SetValue(SavePaletteContextMenuTextProperty, value); }

        protected override Type StyleKeyOverride => typeof(ColorPalette);

        protected override Control CreateContainerForItemOverride(object item, int index, object recycleKey) => new ColorListItem();

        protected override bool NeedsContainerOverride(object item, int index, out object recycleKey) =>
            NeedsContainer<ColorListItem>(item, out recycleKey);

        protected override void PrepareContainerForItemOverride(Control container, object item, int index)
        {
            base.PrepareContainerForItemOverride(container, item, index);
            if (container is ColorListItem swatch && item is Color color)
                swatch.Background = new SolidColorBrush(color);
        }
    }

    /// <summary>One swatch of a ColorPalette; its Background is its colour.</summary>
    public class ColorListItem : ListBoxItem
    {
        protected override Type StyleKeyOverride => typeof(ColorListItem);
    }

    /// <summary>Gives the value divided by the parameter (a number or its text); the swatch width is the palette width over 10.</summary>
    public class DivideDoubleToDoubleConverter : MarkupExtension, IValueConverter
    {
        public override object ProvideValue(IServiceProvider serviceProvider) => this;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            double divisor = parameter switch
            {
                double d => d,
                string s when double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out var p) => p,
                _ => 1d
            };
            return value is double v && divisor != 0 ? v / divisor : AvaloniaProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            throw new NotSupportedException();
    }

    /// <summary>The channel of an RGBA colour that a control edits.</summary>
    public enum RgbaChannel
    {
        R,
        G,
        B,
        A
    }

    /// <summary>A number box with a label in front of it.</summary>
    public class LabelNumericUpDown : NumericUpDown
    {
        public static readonly StyledProperty<string> LabelProperty =
            AvaloniaProperty.Register<LabelNumericUpDown, string>(nameof(Label));

        public string Label { get => GetValue(LabelProperty); set => SetValue(LabelProperty, value); }

        protected override Type StyleKeyOverride => typeof(NumericUpDown);
    }

    public class RgbaColorNumericUpDown : LabelNumericUpDown
    {
        public static readonly StyledProperty<RgbaChannel> ChannelProperty =
            AvaloniaProperty.Register<RgbaColorNumericUpDown, RgbaChannel>(nameof(Channel));

        public RgbaChannel Channel { get => GetValue(ChannelProperty); set => SetValue(ChannelProperty, value); }
    }

    public class HueColorNumUpDown : LabelNumericUpDown
    {
    }

    public class SaturationColorNumUpDown : LabelNumericUpDown
    {
    }

    public class ValueColorNumUpDown : LabelNumericUpDown
    {
    }

    public class RgbaColorSlider : Slider
    {
        public static readonly StyledProperty<RgbaChannel> ChannelProperty =
            AvaloniaProperty.Register<RgbaColorSlider, RgbaChannel>(nameof(Channel));

        public RgbaChannel Channel { get => GetValue(ChannelProperty); set => SetValue(ChannelProperty, value); }

        protected override Type StyleKeyOverride => typeof(Slider);
    }

    public class HueColorSlider : Slider
    {
        protected override Type StyleKeyOverride => typeof(Slider);
    }

    public class SaturationColorSlider : Slider
    {
        protected override Type StyleKeyOverride => typeof(Slider);
    }

    public class ValueColorSlider : Slider
    {
        protected override Type StyleKeyOverride => typeof(Slider);
    }
}
