/*
 * Runs every ActionListBase subclass found in the executing assembly inside one periodic loop
 * named Control, with a period of 10. The constructor finds those types by reflection and creates
 * one instance of each. When the loop starts or stops, it starts or stops each instance. On each
 * frame, each instance adds commands to a shared list through ApplyDelta, and the collected
 * commands then run through the application host under the write lock. The lookup methods all
 * return the instance whose type matches exactly, or null.
 */
global using ControlProcessScheduler = ControlProcessManager;
using System;
using System.Reflection;
using System.Collections.Generic;



using FenbeRa.SystemUtils;


public sealed class ControlProcessManager : PeriodicLoop
{

    /// <summary>
    /// Holds one instance per type found in the constructor, in the order the finder returned them.
    /// </summary>
    List<ActionListBase> controlProcesses = new List<ActionListBase>();
  
    public ControlProcessManager()
    {
       
        Assembly assembly = Assembly.GetExecutingAssembly();
        Type[] types;

        // Any exception from GetTypes is written to the console and then ignored, so construction
        // goes on to the finder below.
        try
        {
           
            assembly.GetTypes();
            string s = "";
            Console.WriteLine(s);
        }
        catch (Exception ex)
        {
            
            Console.WriteLine(ex.Message ?? "");
            Console.WriteLine();
           
        }

        types = InheritedFinder.FindInheritedFrom(typeof(ActionListBase), assembly);
                  

        EZLogger.Info($"IControlProcesses found: {types.Length}");

        for (int i = 0; i < types.Length; i++)
        {
            EZLogger.Info($"Create IControlProcess: {types[i].AssemblyQualifiedName}");

            // Activator.CreateInstance needs a public parameterless constructor, and an exception
            // here ends construction of the manager.
            ActionListBase ip = (ActionListBase)Activator.CreateInstance(types[i]);

            this.controlProcesses.Add(ip);               

        }
    }

    public override string Name => "Control";

    public override double Period => 10d;


    public ActionListBase FindProcessOfType(Type p_Type)
    {
        foreach (ActionListBase p in controlProcesses)
        {
            // The check compares exact types, so an instance of a subclass of p_Type does not
            // match.
            if (p.GetType() != p_Type)
                continue;

            return p;
        }

        return null;
    }

    // Names the callers use for FindProcessOfType (the process of exactly that type, or null).
    public ActionListBase FindProcess(Type type) => FindProcessOfType(type);
    public ActionListBase FindService(Type type) => FindProcessOfType(type);
    public ActionListBase Get(Type type) => FindProcessOfType(type);
    public ActionListBase GetAC(Type type) => FindProcessOfType(type);
    public ActionListBase GetChannel(Type type) => FindProcessOfType(type);
    public ActionListBase GetComponent(Type type) => FindProcessOfType(type);
    public ActionListBase GetController(Type type) => FindProcessOfType(type);
    public ActionListBase GetEngine(Type type) => FindProcessOfType(type);
    public ActionListBase GetInputControlProcess(Type type) => FindProcessOfType(type);
    public ActionListBase GetInterface(Type type) => FindProcessOfType(type);
    public ActionListBase GetMachine(Type type) => FindProcessOfType(type);
    public ActionListBase GetModule(Type type) => FindProcessOfType(type);
    public ActionListBase ProcessOfClass(Type type) => FindProcessOfType(type);
    public ActionListBase Retrieve(Type type) => FindProcessOfType(type);

    protected override void OnLoopStarted(long startTicks)
    {
        
        // The list is copied while the lock is held, and the processes are started after it is
        // released, so Start runs without the lock.
        List<ActionListBase> list_copy = new List<ActionListBase>();

        using (LockManager.Instance.WriteLock())
        {
            foreach (var p in controlProcesses)
                list_copy.Add(p);
        }

        for (int i = 0; i < list_copy.Count; i++)
        {
            var p = list_copy[i];
            p.Start();
        }            

    }

    protected override void OnLoopStopped(long startTicks)
    {
        List<ActionListBase> list_copy = new List<ActionListBase>();

        using(LockManager.Instance.WriteLock())
        {
            foreach (var p in controlProcesses)
                list_copy.Add(p);
        }

        for (int i = 0; i < list_copy.Count; i++)
        {
            var p = list_copy[i];
            p.Stop();
        }

    }


    protected override void OnFrame(long startTicks)
    {
        List<ActionListBase> list_copy = new List<ActionListBase>();

        using (LockManager.Instance.WriteLock())
        {
            foreach (var p in controlProcesses)
                list_copy.Add(p);
        }

        List<CommandBase2> nextActions = new List<CommandBase2>();

        for (int i = 0; i < list_copy.Count; i++)
        {
            var p = list_copy[i];
            // All processes append to the same nextActions list, so a later process receives the
            // commands that earlier ones added in the same frame.
            p.ApplyDelta(ref nextActions, startTicks);
        }


        if ( nextActions.Count > 0)
        {
            
            // All commands collected this frame run under one write lock, in the order the
            // processes added them.
            using (LockManager.Instance.WriteLock())
            {
                foreach (CommandBase2 act in nextActions)
                {
                    ApplicationHost.GetInstance().ExecuteCommand(act, ActionKind.None, false, true);
                }
            }
        }


    }
}
