/*
 * Wraps a ThreadStart so that any exception it throws is caught on the new thread and passed to a
 * shared static handler. The constructor creates the Thread but does not start it, so callers
 * start it through the Thread property.
 */
using System;
using System.Threading;

namespace FenbeRa.SystemUtils;

public class SafeThread
{
    public delegate void DHandleUnhandledException(Object o);

    public static DHandleUnhandledException? HandleUnhandledException;

    private Thread thread;
    private ThreadStart startFunction;

    public SafeThread(ThreadStart StartFunction)
    {
        startFunction = StartFunction;

        thread = new Thread(MainFunction);
    }

    public void MainFunction()
    {
        try
        {
            startFunction();
        }
        catch (Exception ex)
        {
            // With no handler assigned, the caught exception is silently dropped.
            if (HandleUnhandledException is not null)
                HandleUnhandledException(ex);
        }
    }

    public Thread Thread
    {
        get { return thread; }
    }
}
