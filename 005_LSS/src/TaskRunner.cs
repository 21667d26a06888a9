/*
 * Runs as a periodic loop that owns a list of running tasks and a list of closed ones. Queuing a
 * task starts it at once and appends it. Each frame takes a snapshot under the write lock and asks
 * each task CanStart. Any task that answers false is moved to the closed list after Conclude or
 * Complete is called on it. When the loop stops, every remaining task is moved to the closed list
 * and concluded.
 */
global using TaskMachine = TaskRunner;
using System.Collections.Generic;
using Avalonia.Collections;
using FenbeRa.SystemUtils;


#nullable disable warnings

public sealed class TaskRunner : PeriodicLoop
{
	public TaskRunner()
	{
	}

	public override string Name => "Task";

	public override double Period => 10.0;

	public override double MinPause => 5.0;


	/// <summary>
	/// Returns the first task, in list order, whose type is one of the importer task classes, or
	/// null when none is listed.
	/// </summary>
	public TaskStateBase LoadingImportingTask
	{
		get
		{
			TaskStateBase task = null;

			foreach (var t in _tasks)
			{
				task = t;

				if (task is WorkspaceImporter || task is WorkspacePackageImporter || task is ImportWorkspaceTask || task is SceneImporter || task is BankImporter || task is FileImportTask)
					return task;
			}

			return null;
		}
	}


	public IAvaloniaReadOnlyList<TaskStateBase> Tasks => _tasks;
	public IAvaloniaReadOnlyList<TaskStateBase> ClosedTasks => _closedTasks;

	/// <summary>
	/// Drops both lists without calling Conclude on any task.
	/// </summary>
	public void ClearAll()
	{
		_closedTasks.Clear();
		_tasks.Clear();
	}

	/// <summary>
	/// Starts a new batch of tasks with no finished ones listed, so a window that waits on the
	/// closed list counts only its own (the running ones go on).
	/// </summary>
	public void Load() => _closedTasks.Clear();

	public void EnqueueTask(TaskStateBase task)
	{
		var context = ApplicationHost.GetInstance().Context;

		_closedTasks.Clear();

		// Start runs before the task is listed and outside the write lock, so a Start that throws
		// leaves the task out of both lists.
		task.Start(context);

		_tasks.Add(task);
	}

	// VideoRenderWindow hands its render task over as TryChangeTask, CommandQueue a queued
	// command's Target task as ehk: both are EnqueueTask.
	public void TryChangeTask(TaskStateBase task) => EnqueueTask(task);
	public void ehk(TaskStateBase task) => EnqueueTask(task);

	// The names the task machine's callers queue a task by; each one is EnqueueTask.
	public void Add(TaskStateBase task) => EnqueueTask(task);
	public void AddTask(TaskStateBase task) => EnqueueTask(task);
	public void Enqueue(TaskStateBase task) => EnqueueTask(task);
	public void Put(TaskStateBase task) => EnqueueTask(task);
	public void RunTask(TaskStateBase task) => EnqueueTask(task);
	public void scheduleTask(TaskStateBase task) => EnqueueTask(task);
	public void AddActionToQueue(TaskStateBase task) => EnqueueTask(task);
	public void AccessThreadSafeApi(TaskStateBase task) => EnqueueTask(task);

	//---------------------------------------- Internals

	AvaloniaList<TaskStateBase> _tasks = new AvaloniaList<TaskStateBase>();
	AvaloniaList<TaskStateBase> _closedTasks = new AvaloniaList<TaskStateBase>();


	protected override void OnLoopStarted(long interations)
	{
	}

	protected override void OnLoopStopped(long interations)
	{
		List<TaskStateBase> copy = new List<TaskStateBase>();

		MainViewModel context;

		// The remaining tasks are copied and the list cleared before Conclude is called, all while
		// the write lock is held.
		using (LockManager.Instance.WriteLock())
		{
			context = ApplicationHost.GetInstance().Context;

			foreach (var task in _tasks)
			{
				copy.Add(task);
				_closedTasks.Add(task);
			}

			_tasks.Clear();

			foreach (var task in copy)
				task.Conclude(context);
		}
	}

	protected override void OnFrame(long interations)
	{
		List<TaskStateBase> validCache = new List<TaskStateBase>();
		List<TaskStateBase> validCache_MustResume = new List<TaskStateBase>();
		List<TaskStateBase> tasksToRemove = new List<TaskStateBase>();

		var context = ApplicationHost.GetInstance().Context;
		// Only the snapshot is taken under the lock; CanStart, Complete and Conclude run without
		// it. Tasks answering true stay listed for the next frame.
		using (LockManager.Instance.WriteLock())
		{
			foreach (var task in _tasks)
				validCache.Add(task);
		}

		while (validCache.Count > 0)
		{
			TaskStateBase task = validCache[0];

			bool canStart = task.CanStart(context);

			if (!canStart)
			{
				if (task.IsTerminated)
				{
					task.Conclude(context);
					tasksToRemove.Add(task);
				}
				else
				{
					// An empty Error means Complete. Any other value, including null, takes the
					// Conclude path.
					if (task.Error == "")
						task.Complete(context);
					else
						task.Conclude(context);

					validCache_MustResume.Add(task);
				}
			}

			validCache.RemoveAt(0);
		}

		using (LockManager.Instance.WriteLock())
		{
			// Terminated tasks are added to the closed list before the finished ones, whatever
			// their order in the snapshot.
			foreach (var task in tasksToRemove)
			{
				_closedTasks.Add(task);
				_tasks.Remove(task);
			}

			foreach (var task in validCache_MustResume)
			{
				_closedTasks.Add(task);
				_tasks.Remove(task);
			}
		}
	}
}
