/*
 * Converts between enum values, their position in Enum.GetValues order, and their
 * DescriptionAttribute text.
 */
using System;
using System.ComponentModel;

namespace FenbeRa.SystemUtils;
public class EnumUtils
{
    public EnumUtils()
    {
    }


    /// <summary>
    /// Returns the zero-based position of enumValue among the enum's values, or -1 if none matches;
    /// the unboxing cast needs an enum whose underlying type is int.
    /// </summary>
    public static int GetEnumValueOrder(int enumValue, Type enumType)
    {
        var a = Enum.GetValues(enumType);

        int i = 0;
        foreach (var obj in Enum.GetValues(enumType))
        {
            if ((int)obj == enumValue)
                return i;
            i++;
        }
        return -1;
    }

    /// <summary>
    /// The reverse lookup: position enumIndex gives the value at that position, and an index out of
    /// range gives -1.
    /// </summary>
    public static int GetEnumValueFromIndex(int enumIndex, Type enumType)
    {
        var a = Enum.GetValues(enumType);

        int i = 0;
        foreach (int obj in Enum.GetValues(enumType))
        {
            if (i == enumIndex)
                return obj;
            i++;
        }
        return -1;
    }

    public static string? GetEnumDescription(Enum value)
    {
        var t = value.GetType();
        // GetName returns null for a value that has no named member, and such a value falls back
        // to ToString.
        var names = Enum.GetName(t, value);

        if (names != null)
        {
            var field = t.GetField(names);
            if (field != null)
            {
                var attribute = Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) as DescriptionAttribute;
                if (attribute != null)
                    return attribute.Description;
            }
        }


        return value.ToString();
    }
}
