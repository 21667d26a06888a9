/*
 * Value converter that turns a bool into a grid row or column size: true becomes Auto, and false,
 * null or any non-bool becomes zero so the row collapses; it converts one way only.
 */
using Avalonia.Controls;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace DALDAREL.GUI
{
    public class BoolToGridLengthAutoOrZero : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The pattern match means a null or non-bool value falls through to the zero size just
            // as false does.
            if (value is bool isVisible && isVisible)
            {
                return GridLength.Auto;
            }
            return new GridLength(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Binding back from a size to a bool is not supported, so bindings must be one-way.
            throw new NotSupportedException();
        }
    }
}
