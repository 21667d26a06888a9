// Stand-in for NP.Ava.Visuals' BoolConverters, written from the program's callers.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Avalonia.Data.Converters;

namespace NP.Ava.Visuals.Converters
{
    public static class BoolConverters
    {
        /// <summary>True when every value is true.</summary>
        public static readonly IMultiValueConverter And = new AndConverter();

        /// <summary>The opposite of a bool.</summary>
        public static readonly IValueConverter Not = new NotConverter();

        private sealed class AndConverter : IMultiValueConverter
        {
            public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture) =>
                values.All(v => v is bool b && b);
        }

        private sealed class NotConverter : IValueConverter
        {
            public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
                !(value is bool b && b);

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
                !(value is bool b && b);
        }
    }
}
