/*
 * Open and Shutdown pair, reachable under both the IActionManager and IResettable aliases.
 */
global using IActionManager = IConnectionLifecycle;
global using IResettable = IConnectionLifecycle;
internal interface IConnectionLifecycle
{
    void Open();

    void Shutdown();
}
