/*
 * Groups child commands into one undoable step. Execute runs the children in list order, and the
 * first time it runs, each child records its original values just before it executes. InvExecute
 * undoes the children either in that same order or back to front. The rememberOrigValues flag
 * links the two: it starts true, is cleared after the first Execute so a redo keeps the first
 * snapshot, and is set again by RememberOrigValue. Matching and copying originals between two
 * groups, building the description and searching by type all recurse into nested groups, which are
 * recognised by their TypeName.
 */
global using CompositeCommand = MultiCommand2;
using System;
using System.Collections.Generic;

[ByteMarker(1)]
[ByteTag(0)]
public sealed class MultiCommand2 : CommandBase2
{
    public override string TypeName => "MultiCommand";

    /// <summary>
    /// Clear leaves the child list alone, so the list must exist before Clear runs. A new group
    /// starts empty, with forward undo, no description, and originals to be recorded on the first
    /// Execute.
    /// </summary>
    public MultiCommand2()
    {
        commands = new List<CommandBase2>();
        Clear();
    }

    /// <summary>
    /// The form the callers build it by: the child commands in execution order (one by one or as
    /// a list), then whether undo runs them back to front, then the description
    /// (new MultiCommand2(a, b, true, "Add group")).
    /// </summary>
    public MultiCommand2(params object[] args) : this()
    {
        // Arguments are read in order and unknown kinds are skipped. A later bool or string
        // overwrites an earlier one, while every command or list is appended, so (a, [b, c], d)
        // gives children a, b, c, d.
        foreach (object arg in args)
        {
            if (arg is CommandBase2 command)
            {
                commands.Add(command);
            }
            else if (arg is IEnumerable<CommandBase2> list)
            {
                commands.AddRange(list);
            }
            else if (arg is bool reverse)
            {
                reverseUndo = reverse;
            }
            else if (arg is string text)
            {
                description = text;
            }
        }
    }

    public override ActionKind ActionType
    {
        get
        {
            // Takes the highest ActionKind among the direct children by enum order, starting from
            // None, so an empty group reports None. A nested group contributes its own maximum,
            // worked out the same way.
            ActionKind commandActionType = ActionKind.None;
            foreach (CommandBase2 command in commands)
            {
                if (commandActionType < command.ActionType)
                {
                    commandActionType = command.ActionType;
                }
            }

            return commandActionType;
        }
    }

    public static void ApplyValue(SessionState state, long value)
    {
    }

    public override string GenerateDescription(MainViewModel viewModel)
    {
        if (description != "")
        {
            return description;
        }

        // Flattens the whole tree depth-first; entries that are nested groups are excluded below
        // by their TypeName.
        List<CommandBase2> list = new List<CommandBase2>();
        CollectCommands(ref list);
        CommandBase2 commandBase = null;
        // Scanning from the end and overwriting on each match leaves the first match in list
        // order. For [select s, edit e1, edit e2] the loop picks e2, then e1, and returns e1's
        // description.
        for (int i = list.Count - 1; i >= 0; i--)
        {
            CommandBase2 item = list[i];
            if (item.TypeName != "MultiCommand" && item.ActionType == ActionKind.Edit)
            {
                commandBase = item;
            }
        }

        // Select commands are considered only when no edit was found; with neither, the result is
        // empty.
        if (commandBase is null)
        {
            for (int j = list.Count - 1; j >= 0; j--)
            {
                CommandBase2 item2 = list[j];
                if (item2.TypeName != "MultiCommand" && item2.ActionType == ActionKind.Select)
                {
                    commandBase = item2;
                }
            }
        }

        if (commandBase is null)
        {
            return "";
        }

        return commandBase.GenerateDescription(viewModel);
    }

    /// <summary>
    /// Appends in pre-order: each child is added before its own children, so a nested group appears
    /// in the list followed by its contents. The list is extended, not reset, so callers pass in an
    /// empty one.
    /// </summary>
    public void CollectCommands(ref List<CommandBase2> list)
    {
        foreach (CommandBase2 command in commands)
        {
            list.Add(command);
            if (command.TypeName != "MultiCommand")
            {
                continue;
            }

            MultiCommand2 multiCommand = (MultiCommand2)command;
            multiCommand.CollectCommands(ref list);
        }
    }

    /// <summary>
    /// Unlike CollectCommands, adds only children whose TypeName equals typeName, but it still
    /// descends into every nested group. Asking for "MultiCommand" returns the nested groups
    /// themselves.
    /// </summary>
    public void CollectCommandsByType(ref List<CommandBase2> list, string typeName)
    {
        foreach (CommandBase2 command in commands)
        {
            if (command.TypeName == typeName)
            {
                list.Add(command);
            }

            if (command.TypeName == "MultiCommand")
            {
                MultiCommand2 multiCommand = (MultiCommand2)command;
                multiCommand.CollectCommandsByType(ref list, typeName);
            }
        }
    }

    public override void Clear()
    {
        reverseUndo = false;
        rememberOrigValues = true;
        description = "";
    }

    /// <summary>
    /// Appends clones of the other group's children without emptying this group's list first. Clone
    /// calls it on a fresh instance, so there the result holds exactly the source's children as
    /// independent copies. The cast throws if command is not a MultiCommand2.
    /// </summary>
    public override void Copy(CommandBase2 command)
    {
        Clear();
        MultiCommand2 multiCommand = (MultiCommand2)command;
        reverseUndo = multiCommand.reverseUndo;
        description = multiCommand.description;
        rememberOrigValues = multiCommand.rememberOrigValues;
        foreach (CommandBase2 command2 in multiCommand.Commands)
        {
            commands.Add(command2.Clone());
        }
    }

    public override CommandBase2 Clone()
    {
        MultiCommand2 multiCommand = new MultiCommand2();
        multiCommand.Copy(this);
        return multiCommand;
    }

    /// <summary>
    /// Each child records its original values immediately before it executes. It therefore captures
    /// the state left by the children before it, which is what its own undo has to return to.
    /// </summary>
    public override void Execute(MainViewModel viewModel)
    {
        for (int i = 0; i < commands.Count; i++)
        {
            CommandBase2 commandBase = commands[i];
            if (rememberOrigValues)
            {
                commandBase.RememberOrigValue(viewModel);
            }

            commandBase.Execute(viewModel);
        }

        // Later runs of Execute (redo) skip recording, so the values captured the first time stay
        // the undo target.
        rememberOrigValues = false;
    }

    /// <summary>
    /// Neither records values nor touches rememberOrigValues. With reverseUndo false, the children
    /// are undone in the same order they were run.
    /// </summary>
    public override void InvExecute(MainViewModel viewModel)
    {
        if (reverseUndo)
        {
            for (int i = commands.Count - 1; i >= 0; i--)
            {
                commands[i].InvExecute(viewModel);
            }
        }
        else
        {
            for (int j = 0; j < commands.Count; j++)
            {
                commands[j].InvExecute(viewModel);
            }
        }
    }

    public override void ExecuteCore(MainViewModel viewModel)
    {
        foreach (CommandBase2 command in commands)
        {
            command.ExecuteCore(viewModel);
        }
    }

    public override void Run(MainViewModel viewModel)
    {
        foreach (CommandBase2 command in commands)
        {
            command.Run(viewModel);
        }
    }

    /// <summary>
    /// Only nested groups are told directly. Plain children record their values at the next
    /// Execute, because setting the flag makes that run call RememberOrigValue on each of them just
    /// before it executes.
    /// </summary>
    public override void RememberOrigValue(MainViewModel viewModel)
    {
        foreach (CommandBase2 command in commands)
        {
            if (command is MultiCommand2)
            {
                command.RememberOrigValue(viewModel);
            }
        }

        rememberOrigValues = true;
    }

    /// <summary>
    /// Goes ahead only after CompareProperty succeeds; for two groups that means equal child
    /// counts, so the index is valid for both lists. Every pair is copied, even after one fails,
    /// and the result is true only if all succeed. A match through a single child, where the other
    /// command is not a group, still returns false.
    /// </summary>
    public override bool CopyOrigValue(CommandBase2 command)
    {
        if (!CompareProperty(command))
        {
            return false;
        }

        if (command.TypeName == TypeName)
        {
            MultiCommand2 multiCommand = (MultiCommand2)command;
            bool flag = true;
            for (int i = 0; i < multiCommand.commands.Count; i++)
            {
                CommandBase2 commandBase = commands[i];
                CommandBase2 command2 = multiCommand.commands[i];
                flag &= commandBase.CopyOrigValue(command2);
            }

            return flag;
        }

        return false;
    }

    /// <summary>
    /// Two groups match only when they have the same number of children and each pair at the same
    /// index matches. A non-group command matches when any direct child matches it, and a nested
    /// group in that position applies the same rule.
    /// </summary>
    public override bool CompareProperty(CommandBase2 command)
    {
        if (command.TypeName == TypeName)
        {
            MultiCommand2 multiCommand = (MultiCommand2)command;
            if (multiCommand.commands.Count != commands.Count)
            {
                return false;
            }

            bool flag = true;
            for (int i = 0; i < multiCommand.commands.Count; i++)
            {
                CommandBase2 commandBase = commands[i];
                CommandBase2 command2 = multiCommand.commands[i];
                flag &= commandBase.CompareProperty(command2);
            }

            return flag;
        }

        foreach (CommandBase2 command3 in commands)
        {
            if (command3.CompareProperty(command))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A group never reports its own class, so asking for MultiCommand2 always gives false. For any
    /// other type, the answer is true when any child, searched recursively, reports it.
    /// </summary>
    public override bool IsObjectType(Type type)
    {
        if (GetType() == type)
        {
            return false;
        }

        foreach (CommandBase2 command in commands)
        {
            if (command.IsObjectType(type))
            {
                return true;
            }
        }

        return false;
    }

    public void AddCommand(CommandBase2 command)
    {
        commands.Add(command);
    }

    // The callers' names of AddCommand (each appends one child command; the cartesian grid tool
    // builds deselect, add, select as the polar grid tool does with Add).
    public void Add(CommandBase2 command) => AddCommand(command);

    /// <summary>
    /// Appends at the end, the same as AddCommand; nothing is placed first.
    /// </summary>
    public void AddCommandDoFirst(CommandBase2 command) => AddCommand(command);

    // The name the strip scene window's animation import calls EnsureDescription by, with the
    // context the description is made from.
    public void SetContext(MainViewModel context) => EnsureDescription(context);

    public void AppendAction(CommandBase2 command) => AddCommand(command);

    public void AddEditCommand(CommandBase2 command) => AddCommand(command);

    /// <summary>
    /// Replaces a child in place. index must be from 0 to Count - 1, or the List indexer throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public void SetCommandAt(int index, CommandBase2 command)
    {
        commands[index] = command;
    }

    /// <summary>
    /// Returns the live list, so adding or removing through it changes this group directly.
    /// </summary>
    public List<CommandBase2> Commands => commands;

    /// <summary>
    /// The description part is empty when none was set, even when GenerateDescription could derive
    /// one.
    /// </summary>
    public override string ToString()
    {
        if (commands.Count == 0)
        {
            return "MultiCommand (0)";
        }

        return string.Format("MultiCommand({0}): {1}", commands.Count, description);
    }

    private List<CommandBase2> commands;

    private bool reverseUndo;

    /// <summary>
    /// True means the next Execute asks each child to record its original values before running it.
    /// </summary>
    private bool rememberOrigValues;

    private string description;
}
