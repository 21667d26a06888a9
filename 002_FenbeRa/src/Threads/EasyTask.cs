/*
 * Runs caller-supplied callbacks on a background task: StartFunc once, then Tick repeatedly with a
 * pause of SleepTime between calls, then EndFunc once the stop flag is seen. All three callbacks
 * receive the same EasyTaskContext, which carries the caller's data, the elapsed loop time and the
 * stop flag that WaitForFinish raises. Start must come before WaitForFinish. A worker that ends by
 * throwing triggers a continuation that writes a dump and logs the thread ID.
 */
using FenbeRa.SystemUtils;
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace FenbeRa.Threads
{
    public class EasyTask
    {
        public DContextFunc StartFunc;
        public DContextFunc Tick;
        public DContextFunc EndFunc;
        private CancellationTokenSource cts;
        private Task task;
        private int _sleepTime = 5;
        private long _timeout = 5000;
        private bool _useCrashHandler = true;
        /// <summary>
        /// One context instance lives for the whole object and its ShouldFinish is never cleared,
        /// so a Start after WaitForFinish runs StartFunc and then EndFunc at the first check, with
        /// no Tick.
        /// </summary>
        private EasyTaskContext my_Context = new EasyTaskContext()
        {
            ShouldFinish = false,
        };

        public EasyTask()
        {
         }

        public int SleepTime { get => _sleepTime; set => _sleepTime = value; }
        public long Timeout { get => _timeout; set => _timeout = value; }
        public bool ShouldFinish => my_Context.ShouldFinish;
        public bool UseCrashHandler { get => _useCrashHandler; set => _useCrashHandler = value; }

        public void Start(object contextData = null)
        {
            my_Context.Data = contextData;
            cts = new CancellationTokenSource();

            if (UseCrashHandler)
            {
                task = Task.Factory.StartNew(Worker_With_CrashHandler, cts.Token,
                    TaskCreationOptions.LongRunning | TaskCreationOptions.AttachedToParent,
                    TaskScheduler.Default);
            }
            else
            {
                task = Task.Factory.StartNew(Worker_Without_CrashHandler, cts.Token,
                    TaskCreationOptions.LongRunning | TaskCreationOptions.AttachedToParent,
                    TaskScheduler.Default);
            }

            // NotOnRanToCompletion together with NotOnCanceled leaves only the faulted case, so
            // this runs only when the worker threw; ExecuteSynchronously runs it on the thread
            // that completed the task.
            task.ContinueWith(t =>
            {
                DebugHelp.MiniDump.MiniDumpToFile("crash");
                EZLogger.Info("WorkerThread crashed " + Thread.CurrentThread.ManagedThreadId);
                throw t.Exception;
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled
               | TaskContinuationOptions.ExecuteSynchronously);
        }

        public bool WaitForFinish()
        {
            my_Context.ShouldFinish = true;

            MeasureDuration duration = new MeasureDuration(true);
            // Polls every SleepTime, so with the defaults of 5 and 5000 there are up to about a
            // thousand checks. A faulted task also counts as completed and yields true. On false
            // the task keeps running.
            while (!task.IsCompleted)
            {
                Thread.Sleep(SleepTime);
                if (duration.MeasuredTime > Timeout)
                {
                    return false;
                }
            }
            return true;
        }

        private void Worker_Common()
        {
            StartFunc?.Invoke(my_Context);

            MeasureDuration duration = new MeasureDuration(true);

            while (true)
            {
                // Set before the exit check so EndFunc sees the final elapsed value; because the
                // exit test comes before Tick, a flag raised before the first pass means Tick
                // never runs.
                my_Context.CTMS = duration.MeasuredTime;
                if (cts.IsCancellationRequested || my_Context.ShouldFinish) //exit loop
                {
                    EndFunc?.Invoke(my_Context);
                    return;
                }
                Tick?.Invoke(my_Context);
                Thread.Sleep(SleepTime);
            }
        }
        private void Worker_With_CrashHandler()
        {
            try
            {
                Worker_Common();
            }
            catch (Exception e)
            {
                EZLogger.Info("WorkerThread has crashed! ThreadId: " + Thread.CurrentThread.ManagedThreadId);
                EZLogger.Error(e.ToString());
                throw e;
            }
        }
        private void Worker_Without_CrashHandler()
        {
            Worker_Common();
        }

        public delegate void DContextFunc(EasyTaskContext context);
    }
}
