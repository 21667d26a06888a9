using System;
using System.Collections.Generic;
using System.Globalization;
using Avalonia.Controls;
using Avalonia.Data.Converters;
using Avalonia.Media;

namespace FenbeRa.GUIUtils;

/// <summary>
/// The background of the dialog's brightness slider: a vertical gradient of the slider's hue and
/// saturation from full value at the top to black at the bottom. Its inputs are the slider's
/// HsvColor and Color, in that order; the HsvColor is used when given, else the Color's.
/// </summary>
public class HsvBrightnessGradientConverter : IMultiValueConverter
{
    public object? Convert(IList<object?> values, Type targetType, object? parameter, CultureInfo culture)
    {
        HsvColor hsv;
        if (values.Count > 0 && values[0] is HsvColor h)
        {
            hsv = h;
        }
        else if (values.Count > 1 && values[1] is Color c)
        {
            hsv = c.ToHsv();
        }
        else
        {
            return null;
        }

        var brush = new LinearGradientBrush
        {
            StartPoint = new Avalonia.RelativePoint(0.5, 0, Avalonia.RelativeUnit.Relative),
            EndPoint = new Avalonia.RelativePoint(0.5, 1, Avalonia.RelativeUnit.Relative),
        };
        brush.GradientStops.Add(new GradientStop(HsvColor.ToRgb(hsv.H, hsv.S, 1.0), 0));
        brush.GradientStops.Add(new GradientStop(HsvColor.ToRgb(hsv.H, hsv.S, 0.0), 1));
        return brush;
    }
}
