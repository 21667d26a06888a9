/*
 * Classifies reflection types: numeric means a TypeCode from SByte through Decimal, and enumerable
 * means implementing IEnumerable, except for string.
 */
using System;

namespace FenbeRa.SystemUtils;

public static class TypeUtils
{
    public static bool IsNumericType(Type t)
    {
        var tc = Type.GetTypeCode(t);
        if (tc is >= TypeCode.SByte and <= TypeCode.Decimal)
        {
            return true;
        }

        return false;
    }

    public static bool IsEnumerableType(Type type)
    {
        return type != typeof(string) && type.GetInterface("IEnumerable") != null;
    }
}
