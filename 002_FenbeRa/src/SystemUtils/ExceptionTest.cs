/*
 * Logs its own "Type::Method" name, then reads Value of an empty int?, which throws
 * InvalidOperationException.
 */
using System;

namespace FenbeRa.SystemUtils;
public static class ExceptionTest
{
    public static void InvalidOperationExceptionTest()
    {
        EZLogger.LogFunctionNameInfo();
        Nullable<int> I = default(Nullable<int>);
        Console.WriteLine(I.Value);
    }
}
