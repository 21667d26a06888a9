using System.Collections.Generic;
using System.Text.Json;
using System;

/// <summary>
/// Process-wide registry of named callbacks, with one dictionary per delegate signature. The same
/// name can be registered in several dictionaries at once.
/// </summary>
public sealed class CommandRouter {
    private readonly Dictionary<string, Action> actionsDictionary = new Dictionary<string, Action>();
    private readonly Dictionary<string, Action<Dictionary<string, object>>> actionsDictionaryWithParams = new Dictionary<string, Action<Dictionary<string, object>>>();
    private readonly Dictionary<string, Func<Dictionary<string, object>>> resultActionsDictionary = new Dictionary<string, Func<Dictionary<string, object>>>();
    private readonly Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>>> resultActionsDictionaryWithParams = new Dictionary<string, Func<Dictionary<string, object>, Dictionary<string, object>>>();

    private CommandRouter() {

    }

    /// <summary>
    /// Lazy&lt;T&gt; defaults to thread-safe creation, so only one instance is ever built.
    /// </summary>
    private static readonly Lazy<CommandRouter> instance = new Lazy<CommandRouter>(() => new CommandRouter());

    public static CommandRouter GetInstance() {
        return instance.Value;
    }

    /// <summary>
    /// Registration only happens while ApplicationController.IsBusy() is true; otherwise it is
    /// silently ignored. Registering an existing name replaces the delegate of the same signature.
    /// </summary>
    public void Register(string actionName, Action action) {
        if (!ApplicationController.IsBusy())
            return;
        actionsDictionary[actionName] = action;
    }

    public void Register(string actionName, Action<Dictionary<string, object>> action) {
        if (!ApplicationController.IsBusy())
            return;
        actionsDictionaryWithParams[actionName] = action;
    }

    public void Register(string actionName, Func<Dictionary<string, object>> action) {
        if (!ApplicationController.IsBusy())
            return;
        resultActionsDictionary[actionName] = action;
    }

    public void Register(string actionName, Func<Dictionary<string, object>, Dictionary<string, object>> action) {
        if (!ApplicationController.IsBusy())
            return;
        resultActionsDictionaryWithParams[actionName] = action;
    }

    /// <summary>
    /// Returns false both when the name is unknown and when the action throws. The exception is
    /// swallowed.
    /// </summary>
    public bool TryInvoke(string actionName) {
        if (actionsDictionary.TryGetValue(actionName, out var action)) {
            try {
                action();
                return true;
            } catch (Exception) {
                return false;
            }
        }
        return false;
    }

    public bool TryInvoke(string actionName, Dictionary<string, object> parameters) {
        if (actionsDictionaryWithParams.TryGetValue(actionName, out var action)) {
            try {
                action(parameters);
                return true;
            } catch (Exception) {
                return false;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns null for an unknown name or a thrown exception, and also when the action itself
    /// returns null.
    /// </summary>
    public Dictionary<string, object>? InvokeWithResult(string actionName) {
        if (resultActionsDictionary.TryGetValue(actionName, out var action)) {
            try {
                var result = action();
                return result;
            } catch (Exception) {
                return null;
            }
        }
        return null;
    }

    public Dictionary<string, object>? InvokeWithResult(string actionName, Dictionary<string, object> parameters) {
        if (resultActionsDictionaryWithParams.TryGetValue(actionName, out var action)) {
            try {
                var result = action(parameters);
                return result;
            } catch (Exception) {
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// The HashSet makes a name registered under several signatures appear only once.
    /// </summary>
    public IEnumerable<string> GetRegisteredNames() {
        var toReturn = new HashSet<string>(actionsDictionary.Keys);
        toReturn.UnionWith(actionsDictionaryWithParams.Keys);
        toReturn.UnionWith(resultActionsDictionary.Keys);
        toReturn.UnionWith(resultActionsDictionaryWithParams.Keys);
        return toReturn;
    }

    /// <summary>
    /// Removes the name from all four dictionaries; unknown names are ignored.
    /// </summary>
    public void Unregister(string actionName) {
        actionsDictionary.Remove(actionName);
        actionsDictionaryWithParams.Remove(actionName);
        resultActionsDictionary.Remove(actionName);
        resultActionsDictionaryWithParams.Remove(actionName);
    }
}
