using System;
using System.Xml;
using Avalonia.Collections;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;
using ReactiveUI;
using MathUtils = FenbeRa.Mathematics.MathUtils;

public static class UiDispatcher
{
    /// <summary>
    /// Post only queues the work, so the callback runs later on the UI context under the write
    /// lock. With no context the call does nothing.
    /// </summary>
    public static void PostWrite(Action<object> callback, object state)
    {
        ApplicationController.GetInstance().SynchronizationContext?.Post(o =>
        {
            using (LockManager.Instance.WriteLock())
            {
                if (callback == null)
                    return;
                callback?.Invoke(o);
            }
        }, state);
    }

    /// <summary>
    /// Same as PostWrite but under the read lock. It returns silently when no UI context exists.
    /// </summary>
    public static void PostRead(Action<object> callback, object state)
    {
        if (ApplicationController.GetInstance().SynchronizationContext == null)
            return; 
        ApplicationController.GetInstance().SynchronizationContext.Post(o =>
        {
            using (LockManager.Instance.ReadLock())
            {
                if (callback == null)
                    return;
                callback?.Invoke(o);
            }
        }, state);
    }
    
    public static void PostReadLocked(Action<object> callback, object state)
    {
        if (ApplicationController.GetInstance().SynchronizationContext == null)
            return; 
        ApplicationController.GetInstance().SynchronizationContext.Post(o =>
        {
            using (LockManager.Instance.ReadLock())
            {
                if (callback == null)
                    return;
                callback?.Invoke(o);
            }
        }, state);
    }

    /// <summary>
    /// No lock is taken around this callback.
    /// </summary>
    public static void PostBackground(Action<object> callback, object state)
    {
        ApplicationController.GetInstance().SynchronizationContext?.Post(o =>
        {
            if (callback == null)
                return;
            callback(o);
        }, Avalonia.Threading.DispatcherPriority.Background);
    }
}
