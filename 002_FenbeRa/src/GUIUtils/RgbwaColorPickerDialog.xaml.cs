/*
 * Builds the static visual pieces for a color picker window: an HSV brightness gradient converter,
 * two tiled checkerboard brushes, and a control theme that gives ColorSlider a rounded gradient
 * track with a circular thumb. The slider template finds the converter by the resource key
 * "HsvBrightnessGradientConverter", so an instance from the converter factory must be registered
 * under that key where the slider can reach it before the template is applied. Both checkerboard
 * variants share one builder and differ only in where their two dark squares sit.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;

namespace FenbeRa.GUIUtils;

public partial class RgbwaColorPickerDialog : Window, System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Returned as object so it can be stored directly as a resource value; the slider template
    /// later casts it back to IMultiValueConverter.
    /// </summary>
    private static object CreateBrightnessGradientConverter()
    {
        return new HsvBrightnessGradientConverter();
    }

    private static DrawingBrush CreateCheckerboardBrush()
    {
        return BuildCheckerboardBrush(StringTable.Get(-1032115237), StringTable.Get(-1032104915));
    }

    private static DrawingBrush CreateAlternateCheckerboardBrush()
    {
        return BuildCheckerboardBrush(StringTable.Get(-1032104897), StringTable.Get(-1032104959));
    }

    /// <summary>
    /// Each tile is an opaque light gray (0xCFCFCF) rectangle with two darker gray (0x9F9F9F)
    /// squares drawn over it. SourceRect and DestinationRect use the same parsed rectangle and
    /// Stretch is None, so the drawing repeats at its own size with no scaling.
    /// </summary>
    private static DrawingBrush BuildCheckerboardBrush(string firstSquare, string secondSquare)
    {
        var tileRect = RelativeRect.Parse(StringTable.Get(-1032115257));
        var brush = new DrawingBrush
        {
            TileMode = TileMode.Tile,
            Stretch = Stretch.None,
            SourceRect = tileRect,
            DestinationRect = tileRect
        };

        var group = new DrawingGroup();
        group.Children.Add(new GeometryDrawing
        {
            Brush = new ImmutableSolidColorBrush(0xFFCFCFCFu),
            Geometry = new RectangleGeometry { Rect = Rect.Parse(StringTable.Get(-1032115255)) }
        });

        var darkSquares = new GeometryDrawing { Brush = new ImmutableSolidColorBrush(0xFF9F9F9Fu) };
        var squares = new GeometryGroup();
        squares.Children.Add(new RectangleGeometry { Rect = Rect.Parse(firstSquare) });
        squares.Children.Add(new RectangleGeometry { Rect = Rect.Parse(secondSquare) });
        darkSquares.Geometry = squares;
        group.Children.Add(darkSquares);

        brush.Drawing = group;
        return brush;
    }

    private static ControlTheme CreateColorSliderTheme()
    {
        var theme = new ControlTheme(typeof(ColorSlider));
        theme.Setters.Add(new Setter(TemplatedControl.TemplateProperty,
            new FuncControlTemplate<ColorSlider>(BuildColorSliderTemplate)));
        return theme;
    }

    /// <summary>
    /// The border and the track share the grid's single cell, so the thumb is drawn on top of the
    /// gradient.
    /// </summary>
    private static Control BuildColorSliderTemplate(ColorSlider slider, INameScope scope)
    {
        var grid = new Grid();

        var trackBorder = new Border();
        grid.Children.Add(trackBorder);
        trackBorder.Name = "Track_Border";
        scope.Register("Track_Border", trackBorder);
        // A corner radius of 10 on a 20-wide border rounds the ends of the track into semicircles.
        trackBorder.SetValue(Border.CornerRadiusProperty, new CornerRadius(10), BindingPriority.Template);
        trackBorder.SetValue(Border.WidthProperty, 20d, BindingPriority.Template);
        trackBorder.SetValue(Border.MarginProperty, new Thickness(0), BindingPriority.Template);

        // The converter receives the slider's S value first and H second, in the order the
        // bindings are added, and recomputes the track background whenever either changes.
        var background = new MultiBinding
        {
            Converter = (IMultiValueConverter)slider.FindResource("HsvBrightnessGradientConverter")
        };
        background.Bindings.Add(new Binding("S") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
        background.Bindings.Add(new Binding("H") { RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent) });
        trackBorder.Bind(Border.BackgroundProperty, background);

        var track = new Track();
        grid.Children.Add(track);
        // The track is registered in the name scope so that the slider can find its template part
        // by that name.
        var trackName = StringTable.Get(-1032115838);
        track.Name = trackName;
        scope.Register(trackName, track);
        track.Bind(InputElement.IsEnabledProperty, new TemplateBinding(InputElement.IsEnabledProperty));
        track.Bind(Track.MinimumProperty, new TemplateBinding(RangeBase.MinimumProperty));
        track.Bind(Track.MaximumProperty, new TemplateBinding(RangeBase.MaximumProperty));
        track.Bind(Track.ValueProperty, new TemplateBinding(RangeBase.ValueProperty));
        track.Bind(Track.OrientationProperty, new TemplateBinding(Slider.OrientationProperty));

        var thumb = new Thumb();
        // Values set at template priority are overridden by local values set on the control.
        track.SetValue(Track.ThumbProperty, thumb, BindingPriority.Template);
        thumb.SetValue(Thumb.WidthProperty, 20d, BindingPriority.Template);
        thumb.SetValue(Thumb.HeightProperty, 20d, BindingPriority.Template);
        thumb.SetValue(TemplatedControl.TemplateProperty,
            (IControlTemplate)new FuncControlTemplate<Thumb>((_, _) => BuildThumbBorder()),
            BindingPriority.Template);

        return grid;
    }

    /// <summary>
    /// With a 20×20 size and a radius of 10 the thumb is a circle: a 2-pixel white ring around
    /// black fill at alpha 0x40, about 25% opacity.
    /// </summary>
    private static Control BuildThumbBorder()
    {
        var border = new Border();
        border.SetValue(Border.WidthProperty, 20d, BindingPriority.Template);
        border.SetValue(Border.HeightProperty, 20d, BindingPriority.Template);
        border.SetValue(Border.CornerRadiusProperty, new CornerRadius(10), BindingPriority.Template);
        border.SetValue(Border.BorderThicknessProperty, new Thickness(2), BindingPriority.Template);
        border.SetValue(Border.BorderBrushProperty, (IBrush)new ImmutableSolidColorBrush(0xFFFFFFFFu), BindingPriority.Template);
        border.SetValue(Border.BackgroundProperty, (IBrush)new ImmutableSolidColorBrush(0x40000000u), BindingPriority.Template);
        return border;
    }
}
