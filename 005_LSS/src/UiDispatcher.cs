using System;

public static class UiDispatcher
{
    /// <summary>After the completion of all pending events Post() will be executed in the Avalonia's work thread.</summary>
    /// <param name="action">Actions for execution</param>
    /// <param name="parameter">Arguments for actions</param>
    public static void PostWithWriteLock(Action<object> action, object parameter)
    {
        // Without a synchronization context the action is dropped, not run inline.
        if (ApplicationHost.GetInstance().SynchronizationContext == null)
            return;
        // The write lock is taken on the UI thread when the posted action runs, not by the caller.
        ApplicationHost.GetInstance().SynchronizationContext.Post((object? state) =>
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.WriteLock())
            {
                action?.Invoke(state);
            }
        }, parameter);
    }

    /// <summary>
    /// This and PostWithReadLockSecond behave the same way: both take a read lock around the
    /// action.
    /// </summary>
    public static void PostWithReadLockFirst(Action<object> action, object parameter)
    {
        if (ApplicationHost.GetInstance().SynchronizationContext == null)
            return;
        ApplicationHost.GetInstance().SynchronizationContext.Post((object? state) =>
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.ReadLock())
            {
                action?.Invoke(state);
            }
        }, parameter);
    }

    public static void PostWithReadLockSecond(Action<object> action, object parameter)
    {
        if (ApplicationHost.GetInstance().SynchronizationContext == null)
            return;
        ApplicationHost.GetInstance().SynchronizationContext.Post((object? state) =>
        {
            using (FenbeRa.SystemUtils.LockManager.Instance.ReadLock())
            {
                action?.Invoke(state);
            }
        }, parameter);
    }

    /// <summary>
    /// Posts to the same synchronization context as the other helpers, but takes no lock.
    /// </summary>
    public static void PostOnBackground(Action<object> action, object parameter)
    {
        if (ApplicationHost.GetInstance().SynchronizationContext == null)
            return;
        ApplicationHost.GetInstance().SynchronizationContext.Post((object? state) =>
        {
            action?.Invoke(state);
        }, parameter);
    }

    // Names the callers of the copy split out to src/Thing.UiDispatcher.cs use (that copy is left
    // out); each posts the same way as its counterpart here.
    public static void PostWrite(Action<object> callback, object state) => PostWithWriteLock(callback, state);

    public static void PostRead(Action<object> callback, object state) => PostWithReadLockFirst(callback, state);

    public static void PostReadLocked(Action<object> callback, object state) => PostWithReadLockSecond(callback, state);

    public static void PostBackground(Action<object> callback, object state) => PostOnBackground(callback, state);

    // The name the files of the ApplicationController set use where the others call
    // PostWithWriteLock (ArtnetLearner.2, BankExporter.2, WorkspaceLoader.2 against their copies).
    public static void Post2(Action<object> callback, object state) => PostWithWriteLock(callback, state);
}
