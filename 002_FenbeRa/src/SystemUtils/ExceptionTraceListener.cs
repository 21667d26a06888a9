/*
 * A trace listener that sends written text to the console and, on either Fail overload, breaks
 * into the debugger without using the message.
 */
using System;
using System.Diagnostics;

namespace FenbeRa.SystemUtils;
public class ExceptionTraceListener : TraceListener
{
    public override void Write(string message)
    {
        Console.Write(message);
    }

    public override void WriteLine(string message)
    {
        Console.WriteLine(message);
    }

    public override void Fail(string message)
    {
        Debugger.Break();
    }

    public override void Fail(string message, string detailMessage)
    {
        Debugger.Break();
    }
}
