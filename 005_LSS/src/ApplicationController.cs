/*
 * Keeps one process-wide controller that owns the action context, the render loop, the ly machine,
 * the task machine, a performance monitor and a texture server registry, and routes edit commands
 * to where they run. Initialize builds these objects and has to run before StartMachines or
 * StopMachines, which call into them; InitializeTextureServers creates the registry separately.
 * Commands of kind Control and EditLibrary (plus BeforeEdit in ExecuteCommand) run directly
 * against the context. Other commands go to an open window's WindowContext, or run directly when
 * no window is available. With UseNewCommandPath off, the work is handed to UiDispatcher instead.
 */
using LSS.GUI;
using LSS.GUI.MainWindow;
using FenbeRa.SystemUtils;
using ReactiveUI;
using Spectra.Capture.TextureShare;
using System.Reflection;

#nullable disable

public sealed class ApplicationController : ReactiveObject
{
    private ActionContext context;
    private RenderLoop2 renderingMachine;
    private ly controlMachine;
    private TaskMachine taskMachine;
    private PerformanceMonitor timingLogger;
    private TextureServerRegistry textureServerManager;
    /// <summary>
    /// Set to true while ExecuteCommand or ExecuteSimpleCommand runs and back to false on normal
    /// return, even when the command was only queued on UiDispatcher and has not run yet.
    /// </summary>
    private bool commandIsProcessing;
    private SynchronizationContext synchronizationContext;
    private static ApplicationController instance = null;
    [ThreadStatic]
    public static readonly bool UseNewCommandPath = true;
    private static bool isBusy;

    /// <summary>
    /// Creates the instance on the first call and returns that same object on later calls.
    /// </summary>
    public static ApplicationController GetInstance()
    {
        if (ApplicationController.instance == null)
            ApplicationController.instance = new ApplicationController();
        return ApplicationController.instance;
    }

    public static bool IsBusy() => ApplicationController.isBusy;

    public static void SetBusy(bool busy) => ApplicationController.isBusy = busy;

    public bool CommandIsProcessing => this.commandIsProcessing;

    public ActionContext Context => this.context;

    public RenderLoop2 RenderingMachine => this.renderingMachine;

    public ly ControlMachine => this.controlMachine;

    public TaskMachine TaskMachine => this.taskMachine;

    public SynchronizationContext SynchronizationContext
    {
        get => this.synchronizationContext;
        set => this.synchronizationContext = value;
    }

    public TextureServerRegistry TextureServerManager => this.textureServerManager;

    public PerformanceMonitor PresenterTimingLogger => this.timingLogger;

    /// <summary>
    /// The context is built first from this controller, the monitor is attached to the render loop
    /// before the other machines exist, and Context.hvj runs once all three machines are created.
    /// </summary>
    public void Initialize()
    {
        this.context = new ActionContext(this);
        InheritedFinder.ApplicationAssembly = Assembly.GetExecutingAssembly();
        this.renderingMachine = new RenderLoop2();
        this.timingLogger = new PerformanceMonitor();
        this.renderingMachine.TimingLogger = this.timingLogger;
        this.controlMachine = new ly();
        this.taskMachine = new TaskMachine();
        this.Context.hvj();
        Loader.QueryWithFlag(false);
    }

    /// <summary>
    /// Does not stop the machines; StopMachines does that separately.
    /// </summary>
    public void Shutdown()
    {
        this.Context.hvk();
        InheritedFinder.ApplicationAssembly = null;
    }

    public void InitializeTextureServers()
    {
        // Stores the calling thread's SynchronizationContext on the singleton, so call this from
        // the thread whose context should be recorded.
        ApplicationController.GetInstance().SynchronizationContext = SynchronizationContext.Current;
        // The registry gets a factory rather than a list; each run of the factory opens a fresh
        // receiver, reads the servers and disposes the receiver.
        this.textureServerManager = new TextureServerRegistry(() =>
        {
            using (ITextureReceiver receiver = TextureShare.CreateReceiver())
                return receiver.GetAvailableServers();
        });
    }

    /// <summary>
    /// Starts the render loop, the ly machine and the task machine in that order; StopMachines
    /// stops them in the same order.
    /// </summary>
    public void StartMachines()
    {
        this.RenderingMachine.Start();
        this.ControlMachine.Start();
        this.taskMachine.Start();
    }

    public void StopMachines()
    {
        this.RenderingMachine.Stop();
        this.ControlMachine.Stop();
        this.taskMachine.Stop();
    }

    /// <summary>
    /// A non-default kind overrides command.ActionType; with default(ActionKind) and a command
    /// whose ActionType is Control, the command runs directly. forceRefresh only reaches window
    /// contexts, and finishOnMainThread only matters when UseNewCommandPath is false.
    /// </summary>
    public void ExecuteCommand(IEditCommand command, ActionKind kind, bool forceRefresh, bool finishOnMainThread)
    {
        this.commandIsProcessing = true;
        if (kind == default(ActionKind))
            kind = command.ActionType;
        if (ApplicationController.UseNewCommandPath)
        {
            // Direct path: the command receives the context through ibg, is logged, executed and
            // refreshed, all on the calling thread before this method returns.
            if (kind == ActionKind.Control || kind == ActionKind.EditLibrary || kind == ActionKind.BeforeEdit)
            {
                command.ibg(ApplicationController.GetInstance().Context);
                EZLogger.Info(command.ToString());
                command.Execute(this.context);
                command.RefreshAfterExecute(this.context);
            }
            else if (this.context.NewMainWindow != null)
            {
                // NewMainWindow takes priority, LastOpenedWindow is tried only when it is null,
                // and the command runs directly only when both are null.
                this.context.NewMainWindow.WindowContext.ExecuteCommand(command, forceRefresh);
            }
            else
            {
                LSSWindow lastOpenedWindow = this.context.LastOpenedWindow;
                if (lastOpenedWindow != null)
                {
                    lastOpenedWindow.WindowContext.ExecuteCommand(command, forceRefresh);
                }
                else
                {
                    command.ibg(ApplicationController.GetInstance().Context);
                    EZLogger.Info(command.ToString());
                    command.Execute(this.context);
                    command.RefreshAfterExecute(this.context);
                }
            }
        }
        else if (kind == ActionKind.Control || kind == ActionKind.EditLibrary || kind == ActionKind.BeforeEdit)
        {
            command.ibg(ApplicationController.GetInstance().Context);
            EZLogger.Info(command.ToString());
            command.Execute(this.context);
            // Execute has already run on this thread; only RefreshAfterExecute is queued, through
            // gja when finishOnMainThread is set and through giz otherwise.
            if (finishOnMainThread)
                UiDispatcher.gja(_ => command.RefreshAfterExecute(this.context), null);
            else
                UiDispatcher.giz(_ => command.RefreshAfterExecute(this.context), null);
        }
        else if (finishOnMainThread)
        {
            // The window lookup sits inside ExecuteInOpenWindow, so NewMainWindow and
            // LastOpenedWindow are read when the queued work runs, not now.
            UiDispatcher.gja(_ => this.ExecuteInOpenWindow(command, forceRefresh), null);
        }
        else
        {
            UiDispatcher.giz(_ => this.ExecuteInOpenWindow(command, forceRefresh), null);
        }
        this.commandIsProcessing = false;
    }

    /// <summary>
    /// Unlike ExecuteCommand, the kind always comes from command.ActionType, BeforeEdit does not
    /// run directly, the only window checked is context.MainWindow, and queued work goes through
    /// giz.
    /// </summary>
    public void ExecuteSimpleCommand(IEditCommand command, bool forceRefresh)
    {
        this.commandIsProcessing = true;
        if (ApplicationController.UseNewCommandPath)
        {
            if (command.ActionType == ActionKind.Control || command.ActionType == ActionKind.EditLibrary)
            {
                command.ibg(ApplicationController.GetInstance().Context);
                EZLogger.Info(command.ToString());
                command.Execute(this.context);
                command.RefreshAfterExecute(this.context);
            }
            else
            {
                MainWindow mainWindow = this.context.MainWindow;
                if (mainWindow != null)
                {
                    mainWindow.WindowContext.ExecuteCommand(command, forceRefresh);
                }
                else
                {
                    command.ibg(ApplicationController.GetInstance().Context);
                    EZLogger.Info(command.ToString());
                    command.Execute(this.context);
                    command.RefreshAfterExecute(this.context);
                }
            }
        }
        else if (command.ActionType == ActionKind.Control || command.ActionType == ActionKind.EditLibrary)
        {
            command.ibg(ApplicationController.GetInstance().Context);
            EZLogger.Info(command.ToString());
            command.Execute(this.context);
            UiDispatcher.giz(_ => command.RefreshAfterExecute(this.context), null);
        }
        else
        {
            UiDispatcher.giz(_ => this.ExecuteInMainWindow(command, forceRefresh), null);
        }
        this.commandIsProcessing = false;
    }

    /// <summary>
    /// Same choice as the window branch of ExecuteCommand's new path, used as the body of queued
    /// work.
    /// </summary>
    private void ExecuteInOpenWindow(IEditCommand command, bool forceRefresh)
    {
        if (this.context.NewMainWindow != null)
        {
            this.context.NewMainWindow.WindowContext.ExecuteCommand(command, forceRefresh);
            return;
        }
        LSSWindow lastOpenedWindow = this.context.LastOpenedWindow;
        if (lastOpenedWindow != null)
        {
            lastOpenedWindow.WindowContext.ExecuteCommand(command, forceRefresh);
            return;
        }
        command.ibg(ApplicationController.GetInstance().Context);
        EZLogger.Info(command.ToString());
        command.Execute(this.context);
        command.RefreshAfterExecute(this.context);
    }

    /// <summary>
    /// Counterpart of ExecuteInOpenWindow for ExecuteSimpleCommand, checking only
    /// context.MainWindow.
    /// </summary>
    private void ExecuteInMainWindow(IEditCommand command, bool forceRefresh)
    {
        MainWindow mainWindow = this.context.MainWindow;
        if (mainWindow != null)
        {
            mainWindow.WindowContext.ExecuteCommand(command, forceRefresh);
            return;
        }
        command.ibg(ApplicationController.GetInstance().Context);
        EZLogger.Info(command.ToString());
        command.Execute(this.context);
        command.RefreshAfterExecute(this.context);
    }
}
