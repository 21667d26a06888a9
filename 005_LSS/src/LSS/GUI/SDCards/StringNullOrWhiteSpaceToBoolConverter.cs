using System;
using System.Globalization;
using Avalonia.Data.Converters;

namespace LSS.GUI.SDCards;

/// <summary>True for a text that is null, empty or white space (an SD card slot with no file shows "Drop here").</summary>
public sealed class StringNullOrWhiteSpaceToBoolConverter : IValueConverter
{
    public object Convert(object? value, Type targetType, object? parameter, CultureInfo culture) => string.IsNullOrWhiteSpace(value as string);

    public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture) => throw new NotSupportedException();
}
