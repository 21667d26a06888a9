/*
 * Runs a subclass's OnFrame on its own thread at the rate given by Period, until Stop is called or
 * the host context reports an exception. runState is shared: the caller's thread writes it in
 * Start and Stop, and the loop thread reads it on every pass. After a normal stop, the loop calls
 * OnLoopStopped and logs frame count, total time, average frame time and frames per second.
 */
global using RenderLoop = PeriodicLoop;
using FenbeRa.SystemUtils;
using ReactiveUI;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;

public abstract class PeriodicLoop : ReactiveObject
{
	public enum LoopState
	{
		Running,
		Paused,
		Stopped
	}

	private Thread loopThread;

	public abstract string Name { get; }

	public abstract double Period { get; }

	protected LoopState runState = LoopState.Stopped;

	public virtual double MinPause => 1.0;

	public Thread Thread => loopThread;

	/// <summary>
	/// Name is read in the base constructor, so a derived override runs before the derived
	/// constructor body and must not rely on fields that body sets. The thread is created only once
	/// and a .NET thread cannot be restarted, so Start works once per instance.
	/// </summary>
	public PeriodicLoop()
	{
		loopThread = new Thread(RunLoop);
		loopThread.Name = Name + " thread";
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
		{
			loopThread.SetApartmentState(ApartmentState.STA);
		}
	}

	public void Start()
	{
		// This is set before the thread starts, because RunLoop exits at once if it sees the
		// initial Stopped state.
		runState = LoopState.Running;
		loopThread.Start();
		using (LockManager.Instance.WriteLock())
		{
			EZLogger.Info(GetType().ToString() + " started");
		}
	}

	public void Stop()
	{
		using (LockManager.Instance.WriteLock())
		{
			runState = LoopState.Stopped;
			EZLogger.Info(GetType().ToString() + " stopped");
		}
		// Waits in 50 ms steps, for as long as the loop thread needs to finish its current frame
		// and exit.
		while (!loopThread.Join(50))
		{
		}
		if (loopThread.ThreadState == System.Threading.ThreadState.Running)
		{
			loopThread.Abort();
			EZLogger.Error("Could not stop render thread");
		}
	}

	protected abstract void OnFrame(long a);

	protected virtual void OnLoopStarted(long a)
	{
	}

	protected virtual void OnLoopStopped(long a)
	{
	}

	private void RunLoop()
	{
		EZLogger.Info(Name + " thread ID " + Thread.CurrentThread.ManagedThreadId);
		PrecisePeriodicTimer precisePeriodicTimer = new PrecisePeriodicTimer(Period);
		long frameCount = 0L;
		long busyTimeMs = 0L;
		long currentTimeMs = MiscSystemUtils.CurrentTimeMs;
		double period = Period;
		OnLoopStarted(currentTimeMs);
		while (true)
		{
			// Leaving through this return skips OnLoopStopped and the statistics below.
			if (ApplicationHost.GetInstance().Context.DetectException)
			{
				return;
			}
			if (runState == LoopState.Paused)
			{
				Thread.Sleep(100);
			}
			else
			{
				long frameStartMs = MiscSystemUtils.CurrentTimeMs;
				// This is measured from the loop's start, not from the previous frame, so OnFrame
				// receives the time since OnLoopStarted.
				long elapsedMs = frameStartMs - currentTimeMs;
				if (runState == LoopState.Stopped)
				{
					break;
				}
				// Period is read again on every frame, so a subclass can change its rate while the
				// loop runs.
				if (Period != period)
				{
					period = Period;
					precisePeriodicTimer.SetPeriodMilliseconds(Period, true);
				}
				OnFrame(elapsedMs);
				busyTimeMs += MiscSystemUtils.CurrentTimeMs - frameStartMs;
				precisePeriodicTimer.WaitForNextTick();
				frameCount++;
			}
		}
		OnLoopStopped(MiscSystemUtils.CurrentTimeMs);
		long totalTimeMs = MiscSystemUtils.CurrentTimeMs - currentTimeMs;
		EZLogger.Info(Name + " frames: " + frameCount);
		EZLogger.Info(Name + " time [ms]: " + totalTimeMs);
		if (frameCount > 0)
		{
			EZLogger.Info(Name + " frame duration [ms]: " + ((float)busyTimeMs / (float)frameCount));
			// Example: 300 frames in 10000 ms gives 30.00. The frameCount guard above keeps the
			// averages from dividing by zero frames.
			string text = Name + " thread fps: " + ((float)frameCount / ((float)totalTimeMs / 1000f)).ToString("0.00");
			EZLogger.Info(text);
			Trace.WriteLine(text);
		}
	}
}
