/*
 * Observes exceptions, breaks into an attached debugger, and rethrows each exception through the
 * ReactiveUI main-thread scheduler so that it surfaces on the UI thread. OnNext alone writes a
 * minidump report before rethrowing.
 */
global using ObservableExceptionHandler = ExceptionObserver;
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using LSS.ExceptionHandler;
using ReactiveUI;

public sealed partial class ExceptionObserver : IObserver<Exception>
{
    public void OnNext(Exception value)
    {
        if (Debugger.IsAttached)
        {
            Debugger.Break();
        }
        LSSUnhandledExceptionHandler.WriteMiniDumpReport(value);
        // The throw runs inside the scheduled action, so it happens on the main thread and not in
        // the caller's stack.
        RxApp.MainThreadScheduler.Schedule(() => throw value);
    }

    public void OnError(Exception error)
    {
        if (Debugger.IsAttached)
        {
            Debugger.Break();
        }
        RxApp.MainThreadScheduler.Schedule(() => throw error);
    }

    public void OnCompleted()
    {
        if (Debugger.IsAttached)
        {
            Debugger.Break();
        }
        RxApp.MainThreadScheduler.Schedule(ThrowNotImplemented);
    }

    // A completed exception stream is not expected: it surfaces on the UI thread, as the errors do.
    private static void ThrowNotImplemented() => throw new NotImplementedException();
}
