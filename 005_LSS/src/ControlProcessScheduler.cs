/*
 * Runs the control sources on a render loop named "Control" with a period of 10. The constructor
 * creates one object for each type deriving from ControlSourceBase in this assembly. At each loop
 * hook the list is copied under the global write lock and the sources are then called outside it:
 * Refresh when starting, Validate when stopped, and InsertActions on every frame. The commands
 * gathered during a frame are then executed together through ApplicationController while the write
 * lock is held again.
 */
using System;
using System.Collections.Generic;
using FenbeRa.SystemUtils;

public sealed class ControlProcessScheduler : RenderLoop
{
    private List<ControlSourceBase> controlProcessesTypes = new List<ControlSourceBase>();

    public ControlProcessScheduler()
    {
        // get the assembly that has this class as a type:

        System.Reflection.Assembly asm = System.Reflection.Assembly.GetExecutingAssembly();
        // GetTypes is called only to surface type-loading errors; the message is printed to the
        // console and construction goes on.
        try
        {
            asm.GetTypes();
            Console.WriteLine("");
        }
        catch (Exception ex)
        {
            Console.WriteLine(ex.Message);
            Console.WriteLine();
        }

        System.Type[] ctrlProcessesTypes = InheritedFinder.FindInheritedFrom(typeof(ControlSourceBase), asm);

        EZLogger.Info($"IControlProcesses found: {ctrlProcessesTypes.Length}");


        // create the control processes from the assembly
        for (int i = 0; i < ctrlProcessesTypes.Length; i++)
        {
            EZLogger.Info("Create IControlProcess: " + ctrlProcessesTypes[i].AssemblyQualifiedName);
            // Each control source type needs a public parameterless constructor, or CreateInstance
            // throws and the scheduler cannot be built.
            ControlSourceBase ctrlProc = (ControlSourceBase)System.Activator.CreateInstance(ctrlProcessesTypes[i]);
            this.controlProcessesTypes.Add(ctrlProc);
        }
    }

    public override string Name
    {
        get { return "Control"; }
    }

    public override double Period
    {
        get { return 10; }
    }

    /// <summary>
    /// Matches the exact runtime type, so a subclass of the requested type is not returned; returns
    /// null when nothing matches.
    /// </summary>
    public ControlSourceBase FindProcessByType(Type type)
    {
        foreach (var cp in controlProcessesTypes)
        {
            if (cp.GetType() == type)
                return cp;
        }
        return null;
    }

    protected override void OnStarting(long workerLoopCounter)
    {
        // Sources are copied under the lock and called after it is released, so Refresh runs
        // without the lock held.
        List<ControlSourceBase> copy = new List<ControlSourceBase>();
        
        using (LockManager.Instance.WriteLock())
        {
            foreach (var cp in controlProcessesTypes)
            {
                copy.Add(cp);
            }
        }

        foreach (var cp in copy)
        {
            cp.Refresh();
        }
    }

    protected override void OnStopped(long workerLoopCounter)
    {
        List<ControlSourceBase> copy = new List<ControlSourceBase>();
        
        using (LockManager.Instance.WriteLock())
        {
            foreach (var cp in controlProcessesTypes)
            {
                copy.Add(cp);
            }
        }

        foreach (var cp in copy)
        {
            cp.Validate();
        }
    }

    protected override void OnFrame(long workerLoopCounter)
    {
        List<ControlSourceBase> copy = new List<ControlSourceBase>();
        
        using (LockManager.Instance.WriteLock())
        {
            foreach (var cp in controlProcessesTypes)
            {
                copy.Add(cp);
            }
        }

        // Every source appends to one shared list in list order, and each receives the loop
        // counter for this frame.
        List<IEditCommand> allActionsFromAllDeviceProcesses = new List<IEditCommand>();

        for (int i = 0; i < copy.Count; i++)
        {
            var cp = copy[i];

            cp.InsertActions(ref allActionsFromAllDeviceProcesses, workerLoopCounter);
        }

        // No lock is taken when no commands were produced; otherwise all of the frame's commands
        // run under one write lock, in the order they were collected.
        if (allActionsFromAllDeviceProcesses.Count > 0)
        {
            using (var myLock = LockManager.Instance.WriteLock())
            {
                foreach (var action in allActionsFromAllDeviceProcesses)
                {
                    ApplicationController.GetInstance().ExecuteCommand(action, ActionKind.None, false, true);
                }
            }
        }
    }
}
