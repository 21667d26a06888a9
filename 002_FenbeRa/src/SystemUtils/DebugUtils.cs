/*
 * Reads method names from the current call stack: frame 1 is the method that called in, frame 2 is
 * that method's own caller, which is reported as "Type::Method".
 */
using System.Collections.Generic;

namespace FenbeRa.SystemUtils;
public static class DebugUtils
{
    public static string GetCurrentMethodName()
    {
        var st = new System.Diagnostics.StackTrace();
        // Frame 0 is this method itself, so frame 1 names whoever called GetCurrentMethodName.
        var sf = st.GetFrame(1);

        return sf.GetMethod().Name;
    }


    // | Stack Traces
    // |   https://stackoverflow.com/questions/171970/how-to-find-the-name-of-the-code-s-current-method
    // |   this.GetType().Name
    public static string GetMyCallingMethod()
    {
        var st = new System.Diagnostics.StackTrace();

        // Get the method that was calling the currently executing method.
        var method = st.GetFrame(2).GetMethod();
        var currentMethodName = method.ReflectedType.Name;
        return $"{method.ReflectedType.Name}::{method.Name}";
    }
}
