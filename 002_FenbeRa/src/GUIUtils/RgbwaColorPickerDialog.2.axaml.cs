/*
 * Builds, in code, the resources the dialog's templates look up by key: a brightness-gradient
 * converter, two checkerboard brushes and a control theme for ColorSlider. AddTemplateResources
 * creates a single converter instance and stores it in the window's Resources, and also passes it
 * to the slider theme, so both use the same object. The theme's template draws a rounded
 * background whose brush the converter computes from the slider's HsvColor and Color. On top of
 * that background sits a Track with a round thumb.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Markup.Xaml;
using Avalonia.Markup.Xaml.Templates;
using Avalonia.Media;
using Avalonia.Media.Immutable;
using Avalonia.Styling;
#pragma warning disable CS8618

namespace FenbeRa.GUIUtils;

public partial class RgbwaColorPickerDialog : Window, INotifyPropertyChanged
{
    /// <summary>
    /// These keys name the entries that AddTemplateResources writes into this window's Resources
    /// dictionary.
    /// </summary>
    private const string BrightnessGradientConverterKey = "HsvBrightnessGradientConverter";
    private const string CheckerboardBrushKey = "CheckerboardBrush";
    private const string AlternateCheckerboardBrushKey = "AlternateCheckerboardBrush";
    private const string ColorSliderThemeKey = "RoundColorSliderTheme";

    private void AddTemplateResources()
    {
        var converter = new HsvBrightnessGradientConverter();
        Resources[BrightnessGradientConverterKey] = converter;
        // The two brushes differ only in which quadrants are dark. The first darkens the top-left
        // and bottom-right 10x10 squares of each 20x20 tile, and the alternate darkens top-right
        // and bottom-left, giving the inverse pattern.
        Resources[CheckerboardBrushKey] = CreateCheckerboardBrush(
            new Rect(0, 0, 10, 10),
            new Rect(10, 10, 10, 10));
        Resources[AlternateCheckerboardBrushKey] = CreateCheckerboardBrush(
            new Rect(10, 0, 10, 10),
            new Rect(0, 10, 10, 10));
        // The converter instance stored above is handed to the theme, so the slider backgrounds
        // use the same object as the resource entry.
        Resources[ColorSliderThemeKey] = CreateColorSliderTheme((IMultiValueConverter)converter);
    }

    private static DrawingBrush CreateCheckerboardBrush(Rect firstDarkSquare, Rect secondDarkSquare)
    {
        // Absolute units fix the tile at 20x20. Using it as both source and destination, with
        // Stretch.None, repeats the drawing unscaled.
        var tile = new RelativeRect(0, 0, 20, 20, RelativeUnit.Absolute);

        var darkSquares = new GeometryGroup();
        darkSquares.Children.Add(new RectangleGeometry { Rect = firstDarkSquare });
        darkSquares.Children.Add(new RectangleGeometry { Rect = secondDarkSquare });

        var drawing = new DrawingGroup();
        // The light fill covers the whole tile and is added first. The dark squares, added next,
        // paint over two of its quadrants; reversing the order would hide them.
        drawing.Children.Add(new GeometryDrawing
        {
            Brush = new ImmutableSolidColorBrush(0xFFCFCFCF),
            Geometry = new RectangleGeometry { Rect = new Rect(0, 0, 20, 20) }
        });
        drawing.Children.Add(new GeometryDrawing
        {
            Brush = new ImmutableSolidColorBrush(0xFF9F9F9F),
            Geometry = darkSquares
        });

        return new DrawingBrush
        {
            TileMode = TileMode.Tile,
            Stretch = Stretch.None,
            SourceRect = tile,
            DestinationRect = tile,
            Drawing = drawing
        };
    }

    private static ControlTheme CreateColorSliderTheme(IMultiValueConverter converter)
    {
        // The template builds a fresh visual tree for each slider it is applied to. Registering
        // names in the scope lets name lookups on the templated control find these parts.
        var template = new FuncControlTemplate<ColorSlider>((slider, scope) =>
        {
            var grid = new Grid();

            var background = new Border
            {
                Name = "SliderBackground",
                CornerRadius = new CornerRadius(10),
                Width = 20,
                Margin = new Thickness(0)
            };
            scope.Register(background.Name, background);

            // The converter receives the values in the order they are added here, HsvColor first
            // and then Color, both read from the templated slider.
            var backgroundBinding = new MultiBinding { Converter = converter };
            backgroundBinding.Bindings.Add(new Binding("HsvColor")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
            });
            backgroundBinding.Bindings.Add(new Binding("Color")
            {
                RelativeSource = new RelativeSource(RelativeSourceMode.TemplatedParent)
            });
            background.Bind(Border.BackgroundProperty, backgroundBinding);
            grid.Children.Add(background);

            // PART_Track is the template part name Avalonia's Slider looks for to wire up its
            // track.
            var track = new Track { Name = "PART_Track" };
            scope.Register(track.Name, track);
            // These template bindings keep the track's enabled state, range, value and orientation
            // in step with the slider that owns the template.
            track.Bind(InputElement.IsEnabledProperty, new TemplateBinding(InputElement.IsEnabledProperty));
            track.Bind(Track.MinimumProperty, new TemplateBinding(RangeBase.MinimumProperty));
            track.Bind(Track.MaximumProperty, new TemplateBinding(RangeBase.MaximumProperty));
            track.Bind(Track.ValueProperty, new TemplateBinding(RangeBase.ValueProperty));
            track.Bind(Track.OrientationProperty, new TemplateBinding(Slider.OrientationProperty));
            // A 20x20 thumb with corner radius 10 is a circle the same width as the background. It
            // has a white ring and a translucent dark fill.
            track.Thumb = new Thumb
            {
                Width = 20,
                Height = 20,
                Template = new FuncControlTemplate<Thumb>((_, _) => new Border
                {
                    Width = 20,
                    Height = 20,
                    CornerRadius = new CornerRadius(10),
                    BorderThickness = new Thickness(2),
                    BorderBrush = new ImmutableSolidColorBrush(0xFFFFFFFF),
                    Background = new ImmutableSolidColorBrush(0x40000000)
                })
            };
            grid.Children.Add(track);

            return grid;
        });

        // The theme applies to ColorSlider, and its one setter supplies the template built above.
        return new ControlTheme(typeof(ColorSlider))
        {
            Setters =
            {
                new Setter(TemplatedControl.TemplateProperty, template)
            }
        };
    }
}
