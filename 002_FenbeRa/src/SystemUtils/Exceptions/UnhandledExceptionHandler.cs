/*
 * Routes unhandled application-domain exceptions and unobserved task faults into one callback,
 * logging each with its stack frames. Init should run on the GUI thread and is given the thread to
 * treat as main. An exception reported on any other thread is stored in a single pending slot and
 * also passed to the callback there. OnIdleFromGuiThread, attached to an idle event, later drains
 * that slot and calls the callback again on the main thread.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace FenbeRa.SystemUtils.Exceptions
{
	public class UnhandledExceptionHandler
	{
		public UnhandledExceptionHandler()
		{
		}

		/// <summary>
		/// Runs only if the task faults. It forces a full collection and waits for finalizers,
		/// since a faulted task whose exception was never read reports it through
		/// TaskScheduler.UnobservedTaskException when finalized.
		/// </summary>
		public static void SetThrowExceptionAtEnd(System.Threading.Tasks.Task task)
		{
			task.ContinueWith(delegate
			{
				GC.Collect();
				GC.WaitForPendingFinalizers();
			},
			TaskContinuationOptions.OnlyOnFaulted);
		}

		public delegate void DHandleException(Exception e);

		/// <summary>
		/// Compared by reference in HandleException to decide whether an exception must wait for
		/// the idle handler.
		/// </summary>
		private Thread theMainThread;
		/// <summary>
		/// The single pending slot: a second child-thread exception arriving before the next idle
		/// overwrites the first.
		/// </summary>
		private Exception theCurrentException;
		private Exception childThreadException;
		private DHandleException mHandleExceptionFunc;

		/// <summary>
		/// Inicjalizuje obiekt, ktory zalapie wszystkie nie obsluzone wyjatki i przekaze je do funkcji
		/// handleExceptionFunc. Wyjatki sa przekazane do funkcji handleExceptionFunc w watku na ktorym
		/// zaincijalizowany jest ten obiekt.
		/// !!! Obiekt UnhandledExceptionHandler nalezy inicajlizowac na watku glownym (GUI) !!!
		/// Wyjatki przkazywane sa z inchych watkow do watku na ktorym zainicajlizowany jest ten obiekt.
		/// </summary>
		/// <param name="mainThread">watek na ktorym zostanie zainicjalizowany obiekt</param>
		/// <param name="handleExceptionFunc">delegat do funkcji obslugi wyjatkow.</param>
		public void Init(Thread mainThread, DHandleException handleExceptionFunc)
		{
			EZLogger.Info("UnhandledExceptionHandler Initialized, thread id: " + mainThread.ManagedThreadId.ToString());

			this.theMainThread = mainThread;
			// Each call to Init adds another pair of subscriptions, so calling it twice makes
			// every event reach the callback twice.
			AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(currentDomain_UnhandledException);
			TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
			this.mHandleExceptionFunc = handleExceptionFunc;
		}

		public Exception ChildThreadException
		{
			get { return childThreadException; }
		}

		public void OnIdleFromGuiThread(object sender, EventArgs e)
		{
			if (this.theCurrentException == null)
				return;

			EZLogger.Error("UnhandledExceptionHandler.OnIdleFromGuiThread : Exception! ThreadID: " + Thread.CurrentThread.ManagedThreadId.ToString());
			EZLogger.Error(this.theCurrentException.ToString());
			this.childThreadException = this.theCurrentException;
			// The slot is cleared before the callback runs, so an exception stored during the
			// callback stays pending for the next idle.
			this.theCurrentException = null;
			HandleException(childThreadException);
		}

		private void currentDomain_UnhandledException(System.Object sender, UnhandledExceptionEventArgs e)
		{
			Trace.WriteLine("currentDomain_UnhandledException");
			EZLogger.Error("UnhandledExceptionHandler.currentDomain_UnhandledException IsTerminating: " + e.IsTerminating.ToString() + " NO EXCEPTION. ThreadID: " + Thread.CurrentThread.ManagedThreadId.ToString());
			EZLogger.Error(e.ExceptionObject.ToString());
			PrintStackFrame((Exception)e.ExceptionObject);

			HandleException((Exception)e.ExceptionObject);
		}

		private void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
		{
			Trace.WriteLine("TaskScheduler_UnobservedTaskException");
			EZLogger.Error("UnhandledExceptionHandler.TaskScheduler_UnobservedTaskException: NO EXCEPTION. ThreadID: " + Thread.CurrentThread.ManagedThreadId.ToString());
			if (e.Exception != null)
			{
				EZLogger.Error("Exception:");
				EZLogger.Error(e.Exception.ToString());
				PrintStackFrame(e.Exception);
			}

			HandleException(e.Exception);
		}

		void PrintStackFrame(Exception e)
		{
			// Passing true requests file names and line numbers where symbols allow; each frame
			// becomes a line like "Frame 1> ...".
			System.Diagnostics.StackTrace st = new System.Diagnostics.StackTrace(e, true);

			System.Diagnostics.StackFrame[] frames = st.GetFrames();
			System.Text.StringBuilder traceMessage = new System.Text.StringBuilder("Stack Trace:");
			traceMessage.AppendLine();

			// Iterate over the frames extracting the information you need
			for (int i = 0; i < frames.Length; i++)
				traceMessage.AppendLine("Frame " + (i + 1).ToString() + "> " + frames[i].ToString());

			EZLogger.Error(traceMessage.ToString());
		}

		private void HandleException(Exception e)
		{
			// On a child thread the callback below still runs at once, so the exception reaches it
			// twice: now, and again from OnIdleFromGuiThread.
			if (Thread.CurrentThread != this.theMainThread)
			{
				EZLogger.Error("Exception in child thread ID: " + Thread.CurrentThread.ManagedThreadId.ToString() + ", Exception: " + e.ToString());
				this.theCurrentException = e;
			}

			if (this.mHandleExceptionFunc != null)
				this.mHandleExceptionFunc(e);
		}
	}
}
