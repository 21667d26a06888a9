/*
 * Runs OnFrame on a dedicated thread every Period milliseconds, paced by PrecisePeriodicTimer, and
 * logs frame count, run time, mean frame time and fps when the loop ends. Start sets Running and
 * starts the thread; Stop sets Stopped under the write lock and then blocks in 50 ms joins until
 * the thread ends. The loop also quits when the application context flags DetectException, and
 * sleeps in 100 ms steps while Paused.
 */
using FenbeRa.SystemUtils;
using ReactiveUI;
using System.Diagnostics;
using System.Threading;

#nullable enable

public abstract partial class RenderLoop : ReactiveObject
{
	private Thread thread;

	public abstract string? Name { get; }
	public virtual double MinPause => 1;
	public abstract double Period { get; }

	public Thread? Thread => thread;
	/// --------------------------------------------------------------------
	public void Start()
	{
		runState = RunState.Running;
		// The thread is created once in the constructor, so Start works once per instance; a
		// second Thread.Start throws.
		thread.Start();
		using (LockManager.Instance.WriteLock())
		{
			EZLogger.Info(GetType() + " started");
		}
	}
	public void Stop()
	{
		using (LockManager.Instance.WriteLock())
		{
			runState = RunState.Stopped;
			EZLogger.Info(GetType() + " stopped");
		}

		// wait
		while (!thread.Join(50)) ;
		if (thread.ThreadState == System.Threading.ThreadState.Running)
		{
			thread.Abort();
			EZLogger.Error("Could not stop render thread");
		}
	}
	/// --------------------------------------------------------------------


	protected RunState runState = RunState.Stopped;
	public RenderLoop()
	{
		thread = new Thread(FunctionalityThread);
		// Name is read here during base construction, before a subclass constructor body runs, so
		// an override must not depend on fields that constructor sets.
		thread.Name = Name + " thread";
		if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
		{
			// Called only on Windows, because .NET throws for SetApartmentState on other
			// platforms.
			thread.SetApartmentState(ApartmentState.STA);
		}
	}
	// thread execution
	private void FunctionalityThread()
	{
		EZLogger.Info(Name + " thread ID " + System.Threading.Thread.CurrentThread.ManagedThreadId);
		var timer = new PrecisePeriodicTimer(Period);

		long itersCnt = 0;
		long iterTime = 0;
		long startTime = MiscSystemUtils.CurrentTimeMs;
		double interval = Period;

		OnStarting(startTime);
		while (true)
		{
			// This return skips OnStopped and the statistics logged after the loop.
			if (ApplicationController.GetInstance().Context.DetectException)
			{
				return;
			}
			if (runState == RunState.Paused)
			{
				System.Threading.Thread.Sleep(100);
				continue;
			}
			// timing
			long innerTime = MiscSystemUtils.CurrentTimeMs;
			// OnFrame receives milliseconds since the loop began, not wall-clock time.
			long timeElapsedMs = innerTime - startTime;
			if (runState == RunState.Stopped)
				break;
			// Period is re-read every frame, so a subclass may change it while running and the
			// timer follows.
			if (Period != interval) 
			{
				interval = Period;
				timer.SetPeriodMilliseconds(Period,true);
			}

			// processing
			OnFrame(timeElapsedMs);

			// next frame
			long deltaTime = MiscSystemUtils.CurrentTimeMs - innerTime;
			// iterTime counts only OnFrame work, not the wait, so the logged frame duration is
			// processing time while fps includes waiting; for example, 600 frames in 10000 ms logs
			// 60.00.
			iterTime += deltaTime;
			timer.WaitForNextTick();
			itersCnt++;
		}

		OnStopped(MiscSystemUtils.CurrentTimeMs);

		long totalTimeMs = MiscSystemUtils.CurrentTimeMs - startTime;

		EZLogger.Info(Name + " frames: " + itersCnt);
		EZLogger.Info(Name + " time [ms]: " + totalTimeMs);

		if (itersCnt > 0)
		{
			EZLogger.Info(Name + " frame duration [ms]: " + ((float)iterTime / (float)itersCnt));

			string info = Name+ " thread fps: " + (itersCnt / (totalTimeMs / 1000.0f)).ToString("0.00");
			EZLogger.Info(info);
			Trace.WriteLine(info);
		}
	}

	//////////////////////////////////////////////////////////////////////
	// inner methods - to be defined in child classes
	/// <summary>
	/// invoked from thread method before loop begins
	/// </summary>
	protected virtual void OnStarting(long startTime) { }

	/// <summary>
	/// invoked when thread loop is exited
	/// </summary>
	protected virtual void OnStopped(long endTime) { }

	/// <summary>
	/// invoked in every thread iteration
	/// </summary>
	protected abstract void OnFrame(long timeMs);
	//////////////////////////////////////////////////////////////////////
}
