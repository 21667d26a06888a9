/*
 * Handles errors routed to ReactiveUI: each callback breaks into an attached debugger and then
 * rethrows on the main-thread scheduler. OnNext first passes the exception to the crash-dump
 * handler, and completion of the stream is rethrown as an InvalidOperationException.
 */
using System;
using System.Reactive.Concurrency;
using LSS.ExceptionHandler;
using ReactiveUI;

public sealed class ObservableExceptionHandler : IObserver<Exception>
{
    public void OnNext(Exception value)
    {
        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
        LSSUnhandledExceptionHandler.WriteCrashDumpAndExit(value);
        RxApp.MainThreadScheduler.Schedule(() => throw value);
    }

    public void OnError(Exception error)
    {
        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
        RxApp.MainThreadScheduler.Schedule(() => throw error);
    }

    public void OnCompleted()
    {
        if (System.Diagnostics.Debugger.IsAttached) System.Diagnostics.Debugger.Break();
        RxApp.MainThreadScheduler.Schedule(() => throw new InvalidOperationException("The exception stream completed."));
    }
}
