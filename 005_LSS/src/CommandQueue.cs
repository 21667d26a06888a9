/*
 * Loads scripted commands from an XML file and plays them back one at a time on a timer. Each
 * command is either an edit command executed against the application context or a runnable task
 * passed to the task machine, and each carries a delay before the next one runs. XML element names
 * are matched by reflection to concrete IEditCommand or RunnableTask types in the executing
 * assembly. The file also defines InsertExampleGroupAction, an edit command that passes an example
 * group to the workspace examples and, to undo, passes the last group's index.
 */
global using StatusIndicator = CommandQueue;
global using InsertExampleGroupCommand = InsertExampleGroupAction;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using ReactiveUI;
using LSS.Commands.Controls.Artnets;
using FenbeRa.SystemUtils;
using FenbeRa.Xml;

/// <summary>
/// Singleton created lazily by GetInstance; Commands exposes the live list, not a copy.
/// </summary>
public sealed class CommandQueue : ReactiveObject
{
    private static  CommandQueue instance = null;
         
	private List<QueuedAction> commands = new List<QueuedAction>();
    private CommandQueue()
    {
    }

    public static CommandQueue GetInstance()
    {
        
		if (instance == null)
            
			instance = new CommandQueue();

		return instance;
    }

    // The names the MainWindow.4/MainWindow.axaml.cs callers use for GetInstance, StartProcessing and LoadCommands.
    public static CommandQueue ida() => GetInstance();
    public void idb() => StartProcessing();
    public void Start(string fileName) => LoadCommands(fileName);

    /// <summary>
    /// True once at least one command has been loaded.
    /// </summary>
    public bool IsEnabled
    {
        get 
		{ 
            
			return commands.Count > 0; 
            
		}
        
    }

    public List<QueuedAction> Commands
    { get {  return commands; } }

    /// <summary>
    /// Position of the next command to run; StartProcessing resets it to 0.
    /// </summary>
    private	int		currentIndex = 0;
    private static System.Timers.Timer timer = null;

    /// <summary>
    /// Does nothing when no commands are loaded; otherwise the first command runs about 100 ms
    /// after this call.
    /// </summary>
    public void StartProcessing()
    {
        if (commands.Count == 0)
            return;

        currentIndex = 0;

        timer = new System.Timers.Timer(100);
        
		timer.Elapsed += OnTimerElapsed;
        timer.AutoReset = true;
        timer.Start();
    }

	/// <summary>
	/// While DetectException is set, the handler returns before stopping the timer, so with
	/// AutoReset it fires again after the current interval and retries the same command.
	/// </summary>
	private void OnTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
	{
		if (ApplicationController.GetInstance().Context.DetectException)
			return;

        // The timer stays stopped while a command runs and is restarted only after one ran;
        // reaching the end of the list, or an entry with neither Action nor Target, leaves it
        // stopped, which ends playback.
        timer.Stop();

		// Check to see if there are more test commands
        if (commands.Count <= currentIndex)
            return;

        QueuedAction command = commands[currentIndex];

        // We will execute 1 test command now
        currentIndex++;

        // actions will be rare and requires WriteLock
        if (command.Action != null)
        {
            using (LockManager.Instance.WriteLock())
                command.Action.Execute(ApplicationController.GetInstance().Context);
        }
        else
        if (command.Target != null)
        {
            using (LockManager.Instance.WriteLock())
                ApplicationController.GetInstance().TaskMachine.ehk(command.Target);
        }
        else
            return;



		// next command in DelayMs from now
		//

        timer.Interval = command.DelayMs;
        // The wait before the next command is the delay of the one just run; for example,
        // unittest_delay="500" on the first command delays the second by 500 ms.
        timer.Start();
    }

    /// <summary>
    /// Appends to any commands already loaded, filling the singleton's list through GetInstance; if
    /// file.Open returns false, nothing is loaded.
    /// </summary>
    public void LoadCommands(string fileName)
    {
        XmlLoadFile file = new XmlLoadFile();

        XmlLoadingContext loadingContext = new XmlLoadingContext();

        if (file.Open(fileName, "commands", loadingContext))
        {
            GetInstance().LoadCommandNodes(file, file.RootNode);
            file.Close();
        }
    }

	private void LoadCommandNodes(XmlLoadFile file, XmlNode node)
	{
        foreach (XmlNode child in node.ChildNodes)
        {
            QueuedAction? command = LoadCommand(file, child);

            if (command != null)
                commands.Add(command.Value);
        }
	}

    /// <summary>
    /// Tries the element name as an edit command first and as a task only if no such type exists or
    /// its Load rejects the node; returns null when neither accepts it, and LoadCommandNodes then
    /// skips the element.
    /// </summary>
    private QueuedAction? LoadCommand(XmlLoadFile file, XmlNode node)
	{
		// Commands may have a unittest_delay attribute, which is the delay after actions are executed
		//

        QueuedAction command = new QueuedAction();

        // The -1 only initialises the out variable; DelayMs is set only when the attribute is
        // present and GetInt32Attribute succeeds.
        int delay = -1;
        if (XmlUtils.GetInt32Attribute(node, "unittest_delay", int.MinValue, int.MaxValue, out delay))
            command.DelayMs = delay;



        IEditCommand action = FindActionByName(node.Name);

		if (action != null)
			if (action.Load(file, node))
			{
                command.Action = action;
				return command;
			}
		


        RunnableTask task = FindTaskByName(node.Name);
		
		if (task != null)
			if (task.LoadXml(file, node))
			{
                command.Target = task;
				return command;
			}



		return null;
	}

	/// <summary>
	/// Matches on the type's simple Name and takes the first match in GetTypes order;
	/// Activator.CreateInstance needs a public parameterless constructor and throws when the type
	/// has none.
	/// </summary>
	public static IEditCommand FindActionByName(string
		name)
	{
		var assembly = Assembly.GetExecutingAssembly();
		var type = assembly.GetTypes().Where(c => c.IsClass && !c.IsAbstract && typeof(IEditCommand).IsAssignableFrom(c))
            .FirstOrDefault(d => d.Name == name);
		return type != null ? (IEditCommand)Activator.CreateInstance(type) : null;
	}

	/// <summary>
	/// Same lookup as FindActionByName, for RunnableTask types.
	/// </summary>
	public static RunnableTask FindTaskByName(string
		name)
	{
		var assembly = Assembly.GetExecutingAssembly();
		var type = assembly.GetTypes().Where(c => c.IsClass && !c.IsAbstract && typeof(RunnableTask).IsAssignableFrom(c))
            .FirstOrDefault(d => d.Name == name);
		return type != null ? (RunnableTask)Activator.CreateInstance(type) : null;
	}
}

/// <summary>
/// Edit command whose TypeName, "InsertExampleGroup", differs from the class name that
/// FindActionByName matches.
/// </summary>
public sealed class InsertExampleGroupAction : IEditCommand
{
    ExampleGroup	exampleGroup = null;

	public InsertExampleGroupAction(ExampleGroup
		group)
	{
		exampleGroup = group
			;
	}

	public override string TypeName
	{
		get { return "InsertExampleGroup"; }
	}

	public override ActionKind ActionType
	{
		get { return ActionKind.Edit; }
	}

	public override string GenerateDescription(ActionContext
		context)
	{
		// For example, a group named Stage gives: Insert example group "Stage".
		return "Insert example group \"" + exampleGroup.Name + "\"";
	}

	public override void Clear()
	{
		exampleGroup = null;
	}

	public override void Copy(IEditCommand
		other)
	{
		Clear();
		// The cast throws InvalidCastException when other is a different command type; the stored
		// group is the result of calling eri() on the source's group.
		var source = (InsertExampleGroupAction)
			other
				;
		exampleGroup = source.
			exampleGroup.eri();
	}

	/// <summary>
	/// Starts from a null group and fills it through Copy, so the clone's group also comes from
	/// eri().
	/// </summary>
	public override IEditCommand Clone()
	{
		var copy = new InsertExampleGroupAction(null);
		copy.Copy(this);
		return copy;
	}

	public override void Execute(ActionContext
		context)
	{
		context.WEExamples.ejp(exampleGroup
			);
	}

	public override void InvExecute(ActionContext
		context)
    {
        // Undo passes the index of the last entry in ExampleGroups, for example 3 when four groups
        // exist.
        context.WEExamples.ejr(context.WEExamples.ExampleGroups.Count - 1);
	}

}
