/*
 * Process-wide registry of callbacks addressed by string name, reached through GetInstance.
 * Handlers sit in six dictionaries by shape: actions with and without an argument dictionary,
 * functions returning a dictionary with and without arguments, and two further action tables
 * filled by RegisterUi. Invoke searches the action tables in an order set by the active target and
 * runs the hit on the Avalonia UI thread, blocking until it finishes. Query runs functions on the
 * caller's thread and maps exceptions to null. Lookups and changes share one lock, but handlers
 * are called after it is released.
 */
global using CommandRouter = MessageBus;
using Avalonia.Threading;
using System;
using System.Collections.Generic;
using System.Linq;

public sealed class MessageBus
{
    /// <summary>
    /// Only compared with default in the Invoke overloads, to pick the lookup order. It is set and
    /// read without taking lockActions.
    /// </summary>
    ActiveTarget uinContext;

    /// <summary>
    /// Lazy&lt;T&gt; in its default mode builds the single instance on first access, and only once
    /// even with concurrent callers.
    /// </summary>
    private static readonly Lazy<MessageBus> lazy = new Lazy<MessageBus>(() => new MessageBus());

    public static MessageBus GetInstance()
    {
        return lazy.Value;
    }

    readonly object lockActions = new object();

    readonly Dictionary<string, Action> openedRemoteActions = new Dictionary<string, Action>();
    readonly Dictionary<string, Action<Dictionary<string, object>>> openedRemoteActionsDic = new Dictionary<string, Action<Dictionary<string, object>>>();
    readonly Dictionary<string, Func<Dictionary<string, object>>> openedRemoteFuncs = new Dictionary<string, Func<Dictionary<string, object>>>();
    readonly Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>>> openedRemoteFuncsDic = new Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>>>();
    readonly Dictionary<string, Action> openedRemoteActionsInEditor = new Dictionary<string, Action>();
    readonly Dictionary<string, Action<Dictionary<string, object>>> openedRemoteActionsDicInEditor = new Dictionary<string, Action<Dictionary<string, object>>>();
    
    public ActiveTarget GetActiveTarget()
    {
        return uinContext;
    }

    MessageBus() { }

    public void SetActiveTarget(ActiveTarget uiContext)
    {
        this.uinContext = uiContext;
    }

    public void Register(string name, Action action)
    {
        // Before ApplicationHost is initialized, the registration is dropped without notice, so
        // the name stays unknown to Invoke and Query.
        if (!ApplicationHost.IsInitialized())
            return;

        lock (lockActions)
        {
            // Assigning through the indexer replaces an earlier handler of the same name in this
            // table. The same name may still exist in other tables, and the lookup order decides
            // which handler runs.
            openedRemoteActions[name] = action;
        }
    }

    public void Register(string name, Action<Dictionary<string, object>> action)
    {
        if (!ApplicationHost.IsInitialized())
            return;

        lock (lockActions)
        {
            openedRemoteActionsDic[name] = action;
        }
    }

    public void RegisterUi(string name, Action action)
    {
        if (!ApplicationHost.IsInitialized())
            return;

        lock (lockActions)
        {
            openedRemoteActionsInEditor[name] = action;
        }
    }

    public void RegisterUi(string name, Action<Dictionary<string, object>> action)
    {
        if (!ApplicationHost.IsInitialized())
            return;

        lock (lockActions)
        {
            openedRemoteActionsDicInEditor[name] = action;
        }
    }

    public void Register(string name, Func<Dictionary<string, object>> action)
    {
        if (!ApplicationHost.IsInitialized())
            return;

        lock (lockActions)
        {
            openedRemoteFuncs[name] = action;
        }
    }

    public void Register(string name, Func<Dictionary<string, object>, Dictionary<string, object>> action)
    {
        if (!ApplicationHost.IsInitialized())
            return;

        lock (lockActions)
        {
            openedRemoteFuncsDic[name] = action;
        }
    }

    public bool Invoke(string name)
    {
        Action action = null;
        Action<Dictionary<string, object>> action2 = null;

        lock (lockActions)
        {
            // Without an active target, the RegisterUi tables are searched first; otherwise the
            // main tables are. Within each pair, the parameterless table comes before the
            // dictionary one, and the && chain stops at the first hit.
            if(this.GetActiveTarget() == default(ActiveTarget))
            {
                if (!openedRemoteActionsInEditor.TryGetValue(name, out action)
                    && !openedRemoteActionsDicInEditor.TryGetValue(name, out action2)
                    && !openedRemoteActions.TryGetValue(name, out action)
                    && !openedRemoteActionsDic.TryGetValue(name, out action2))
                    return false;
            }
            else
            {
                // first of all action from main app
                if (!openedRemoteActions.TryGetValue(name, out action)
                    && !openedRemoteActionsDic.TryGetValue(name, out action2)
                    && !openedRemoteActionsInEditor.TryGetValue(name, out action)
                    && !openedRemoteActionsDicInEditor.TryGetValue(name, out action2))
                    return false;
            }               
        }

        if (Dispatcher.UIThread.CheckAccess())
        {
            // Each failed TryGetValue set its out variable to null, so exactly one delegate is
            // non-null here. A dictionary action receives null as its argument.
            if (action2 != null)
                action2.Invoke(null);
            else
                action.Invoke();
        }
        else
        {
            // Off the UI thread, the call is posted and Wait blocks until it completes, so Invoke
            // returns true only after the handler has run.
            var dispatcherTask = Dispatcher.UIThread.InvokeAsync(() => { if (action2 != null) action2.Invoke(null); else action.Invoke(); });

            dispatcherTask.Wait();
        }

        return true;
    }

    public bool Invoke(string name, Dictionary<string, object> args)
    {
        Action<Dictionary<string, object>> action = null;
        Action action2= null;

        lock (lockActions)
        {
            if (this.GetActiveTarget() == default(ActiveTarget))
            {
                // Same search as the parameterless overload, but the dictionary tables come first
                // in each pair. A parameterless action found here runs without args.
                if (!openedRemoteActionsDicInEditor.TryGetValue(name, out action)
                    && !openedRemoteActionsInEditor.TryGetValue(name, out action2)
                    && !openedRemoteActionsDic.TryGetValue(name, out action)
                    && !openedRemoteActions.TryGetValue(name, out action2))
                    return false;
            }
            else
            {
                // first of all action from main app
                if (!openedRemoteActionsDic.TryGetValue(name, out action)
                    && !openedRemoteActions.TryGetValue(name, out action2)
                    && !openedRemoteActionsDicInEditor.TryGetValue(name, out action)
                    && !openedRemoteActionsInEditor.TryGetValue(name, out action2))
                    return false;
            }
        }

        if (Dispatcher.UIThread.CheckAccess())
        {
            if (action != null)
                action.Invoke(args);
            else
                action2.Invoke();
        }
        else
        {
            var dispatcherTask = Dispatcher.UIThread.InvokeAsync(() => { if (action != null) action.Invoke(args); else action2.Invoke(); });

            dispatcherTask.Wait();
        }


        return true;
    }

    public Dictionary<string, object> Query(string name)
    {
        Func<Dictionary<string, object>> action;
        Func<Dictionary<string, object>, Dictionary<string, object>> action2 = null;

        lock (lockActions)
        {
            // As Invoke(name) does, a getter registered with arguments is called with none.
            if (!openedRemoteFuncs.TryGetValue(name, out action)
                && !openedRemoteFuncsDic.TryGetValue(name, out action2))
                return null;
        }

        // action is null whenever the first lookup missed, so action2 is used only then. A handler
        // exception gives the same null as an unknown name.
        try
        {
            return action != null ? action() : action2(null);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public Dictionary<string, object> Query(string name, Dictionary<string, object> args)
    {
        Func<Dictionary<string, object>, Dictionary<string, object>> action;

        lock (lockActions)
        {
            // Only functions registered with an argument dictionary are found here. A name
            // registered only without arguments returns null.
            if (!openedRemoteFuncsDic.TryGetValue(name, out action))
                return null;
        }

        try
        {
            return action(args);
        }
        catch (Exception)
        {
            return null;
        }
    }

    public IEnumerable<string> GetRegisteredNames()
    {
        // The set merges names present in several tables. It is filled under the lock, so later
        // registrations don't change the returned collection.
        HashSet<string> sum = new HashSet<string>();

        lock (lockActions)
        {
            sum.UnionWith(openedRemoteActions.Keys);
            sum.UnionWith(openedRemoteActionsDic.Keys);
            sum.UnionWith(openedRemoteFuncs.Keys);
            sum.UnionWith(openedRemoteFuncsDic.Keys);

            sum.UnionWith(openedRemoteActionsInEditor.Keys);
            sum.UnionWith(openedRemoteActionsDicInEditor.Keys);
        }

        return sum;
    }

    public void Unregister(string name)
    {
        // The RegisterUi tables are not touched, so UI handlers under this name stay registered.
        lock(lockActions)
        {
            openedRemoteActions.Remove(name);
            openedRemoteActionsDic.Remove(name);
            openedRemoteFuncs.Remove(name);
            openedRemoteFuncsDic.Remove(name);
        }
    }
}
