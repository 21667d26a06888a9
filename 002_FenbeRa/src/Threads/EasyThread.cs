/*
 * Runs the same start, tick and end callback loop as EasyTask, but on a dedicated Thread.
 * WaitForFinish raises the stop flag and joins the thread, aborting it when it outlives Timeout.
 */
using FenbeRa.SystemUtils;
using System;
using System.Threading;

namespace FenbeRa.Threads
{
    public class EasyThread
    {
        public Action<EasyTaskContext> StartFunc;
        public Action<EasyTaskContext> TickFunc;
        public Action<EasyTaskContext> EndFunc;
        private Thread thread;
        private int _sleepTime = 5;
        private long _timeout = 5000;
        private EasyTaskContext my_Context = new EasyTaskContext()
        {
            ShouldFinish = false,
        };

        public EasyThread()
        {
        }

        public int SleepTime { get => _sleepTime; set => _sleepTime = value; }
        public long Timeout { get => _timeout; set => _timeout = value; }
        public bool ShouldFinish => my_Context.ShouldFinish;

        public void Start(object contextData = null)
        {
            my_Context.Data = contextData;
            thread = new Thread(Worker_With_CrashHandler);
            thread.Start();
        }

        public bool WaitForFinish()
        {
            my_Context.ShouldFinish = true;

            MeasureDuration duration = new MeasureDuration(true);
            bool joined = false;
            // Each pass sleeps 100 and then joins for up to 50, so with Timeout 5000 there are
            // roughly 33 passes; a Timeout of zero or less skips the loop and goes straight to
            // Abort.
            while (duration.MeasuredTime < Timeout)
            {
                Thread.Sleep(100);
                if (thread.Join(50))
                {
                    joined = true;
                    break;
                }
            }
            if (!joined)
            {
                thread.Abort();
            }
            // Clearing the field means another WaitForFinish needs a new Start first; the result
            // is true whether the thread joined or was aborted.
            thread = null;
            return true;
        }

        private void Worker_With_CrashHandler()
        {
            StartFunc?.Invoke(my_Context);

            MeasureDuration duration = new MeasureDuration(true);

            while (true)
            {
                my_Context.CTMS = duration.MeasuredTime;
                // Only the stop flag ends this loop; EndFunc runs after the break.
                if (my_Context.ShouldFinish) //exit loop
                {
                    break;
                }
                TickFunc?.Invoke(my_Context);
                Thread.Sleep(SleepTime);
            }
            EndFunc?.Invoke(my_Context);
        }
    }
}
