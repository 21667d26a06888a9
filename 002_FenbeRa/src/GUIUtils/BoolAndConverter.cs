/*
 * Logical AND for multi-bindings: it returns true only when the list is non-empty and every value
 * is a bool equal to true. A non-bool value, such as an unset binding, counts as false.
 */
using Avalonia.Data.Converters;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace FenbeRa.GUIUtils;

public sealed class BoolAndConverter : IMultiValueConverter
{
    public object Convert(IList<object> values, Type targetType, object parameter, CultureInfo culture)
    {
        if (values == null || values.Count == 0)
        {
            return false;
        }

        foreach (var value in values)
        {
            if (value is bool b)
            { 
                if (!b) 
                    return false;
            }
            else
                return false;
        }

        return true;
    }
}
