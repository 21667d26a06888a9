using Avalonia.Controls;
using Avalonia.Data.Converters;
using System;
using System.Globalization;

namespace LSS.GUI
{
    public class BoolToGridLengthAutoOrZero : IValueConverter
    {
        /// <summary>
        /// Any input that is not a bool, including null, counts as false and collapses the row or
        /// column to zero.
        /// </summary>
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            bool b = false;
            bool matched = (value is bool);
            if (value is bool tempB)
            b = tempB;
            // logic: If the incoming value is true, return Auto; otherwise 0
            return matched && b
                ? GridLength.Auto           // “size to content”
                : new GridLength(0);        // zero height / width

        }

        /// <summary>
        /// One-way only; binding a value back throws.
        /// </summary>
        public object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
            => throw new NotSupportedException();
    }
}
