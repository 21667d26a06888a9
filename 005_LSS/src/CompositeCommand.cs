using System;
using System.Collections.Generic;

    /// <summary>
    /// encapsulates a multiple commands to be done/undone at once
    /// </summary>
    public sealed class CompositeCommand : IEditCommand
    {
        /// <summary>
        /// Children in execution order. Execute walks them front to back, and the index-based
        /// methods pair them by position.
        /// </summary>
        List<IEditCommand> commands = new List<IEditCommand>();        
        /// <summary>
        /// Picks the undo order in InvExecute. It starts false and Clear resets it to false, so
        /// undo runs front to back unless this flag is set.
        /// </summary>
        bool invertCommands = false;
        /// <summary>
        /// True means the next Execute captures each child's original value before running it. It
        /// starts true so the first Execute captures values, and Execute then clears it so a redo
        /// does not overwrite them.
        /// </summary>
        bool remembered = true;
        /// <summary>
        /// A non-empty value short-circuits GenerateDescription. Clear resets it and Copy carries
        /// it over.
        /// </summary>
        string cachedDescription = "";

		public override string TypeName
		{
			get { return "MultiCommand"; }
		}

        /// <summary>
        /// Returns the highest ActionKind among the direct children, by enum order. An empty
        /// composite reports None.
        /// </summary>
        public override ActionKind ActionType
        {
            get 
            { 
                IEditCommand selectedCommand = default;
                ActionKind actionType = ActionKind.None;

                foreach (var command in commands)
                {
                    selectedCommand = command;

                    if (actionType < selectedCommand.ActionType)
                    {
                        actionType = selectedCommand.ActionType;
                    }
                }

                return actionType;
            }
        }
        public static void Placeholder(FrameTransform refCouldBeOPt, long value)
        {
        }
        /// <summary>
        /// Describes the composite by its earliest nested Edit command, or by its earliest Select
        /// command if there is no edit. Returns "" if it has neither.
        /// </summary>
        public override string GenerateDescription(ActionContext undoRedoInfo)
        {
            // Check to see if we need to generate a cached Description
            if (cachedDescription != "")
                return cachedDescription;

            IEditCommand first_edit = null;
            var command_list = new List<IEditCommand>();            
            // Flattens nested composites in pre-order, so each composite appears just before its
            // own children.
            CollectCommands(ref command_list);
            
            // Find the first edit command, searching the list in reverse order.            
            for (int i = command_list.Count - 1; 0 <= i; i--)
            {
                IEditCommand command = command_list[i];
                // Nested composites are already expanded in command_list, so they are skipped
                // rather than described.
                if (command.TypeName == "MultiCommand")
                    continue;
                
                if (command.ActionType == ActionKind.Edit)
                    first_edit = command;
            }

            // Check to see if there are no edit commands
            if (first_edit == null)
            {
                // At this point, we are looking for select commands in reverse order
                for (int i = command_list.Count - 1; 0 <= i; i--)
                {
                    IEditCommand command = command_list[i];
                    // Skip multi-commands
                    if (command.TypeName == "MultiCommand")
                        continue;
                    if (command.ActionType == ActionKind.Select)
                        first_edit = command;
                }
            }
            
            // Check to see if the list does not contain any edit or select commands.
            if (first_edit == null)                
                
                return ""; 
            else
                // Retrieve the first edit command
                return first_edit.GenerateDescription(undoRedoInfo);
        }

        /// <summary>
        /// Appends into the caller's list, so the result accumulates across calls. A child whose
        /// TypeName is "MultiCommand" is assumed to be a CompositeCommand by the cast below.
        /// </summary>
        public void CollectCommands(ref List<IEditCommand> commandList)
        {
            foreach (IEditCommand command in commands)
            {
                commandList.Add(command);

                if (command.TypeName != "MultiCommand")
                    continue;

                CompositeCommand multiCommand = (CompositeCommand)command;
                multiCommand.CollectCommands(ref commandList);
            }
        }
        /// <summary>
        /// Nested composites are searched recursively. Passing "MultiCommand" collects the nested
        /// composites themselves as well as descending into them.
        /// </summary>
        public void CollectCommandsOfType(ref List<IEditCommand> commandList, string TypeName)
        {
            foreach (IEditCommand command in commands)
            {
                if (command.TypeName == TypeName)
                    commandList.Add(command);
                if (command.TypeName == "MultiCommand")
                {
                    CompositeCommand multiCommand = (CompositeCommand)command;
                    multiCommand.CollectCommandsOfType(ref commandList, TypeName);
                }
            }
        }

        /// <summary>
        /// Only the flags and the description cache are reset. The child list is kept.
        /// </summary>
        public override void Clear()
        {
            this.invertCommands = false;
            this.remembered = true;
            this.cachedDescription = "";
        }

		public override void Copy(IEditCommand sourceCommand)
		{
			this.Clear();
			// sourceCommand must be a CompositeCommand, or the cast throws.
			CompositeCommand multiCommand = (CompositeCommand)sourceCommand;
			this.invertCommands = multiCommand.invertCommands;
			this.cachedDescription = multiCommand.cachedDescription;
            this.remembered = multiCommand.remembered;

			// Now clone each command
			foreach (IEditCommand command in multiCommand.Commands)
			{
				// Children are cloned, so the copy does not share child commands with the source.
				this.commands.Add(command.Clone());
			}
		}

		public override IEditCommand Clone()
		{
			CompositeCommand multiCommand = new CompositeCommand();
			multiCommand.Copy(this);

			return multiCommand;
		}

		/// <summary>
		/// Children run front to back. A child's original value is captured right before it
		/// executes, so it sees the effects of the earlier children.
		/// </summary>
		public override void Execute(ActionContext undoRedoInfo)
		{
            for (int i = 0; i < this.commands.Count; i++)
            {
                IEditCommand command = this.commands[i];
			    // Execute each command
                if (remembered)
				    command.RememberOrigValue(undoRedoInfo);
                
                command.Execute(undoRedoInfo);
            }
            // Later calls, such as a redo, skip the capture and keep the values from the first
            // run.
            this.remembered = false;
		}

		/// <summary>
		/// With invertCommands false, children are undone in the same order they were executed.
		/// </summary>
		public override void InvExecute(ActionContext undoRedoInfo)
		{

			// Check if invert flag is set
			if (this.invertCommands)
			{
				// Each command must be 'undone' in reverse order
				for (int i = this.commands.Count - 1; i >= 0; i--)
				{
					this.commands[i].InvExecute(undoRedoInfo);
				}
			}
			else
			{
				for (int i = 0; i < this.commands.Count; i++)
				{
					this.commands[i].InvExecute(undoRedoInfo);
				}
			}
		}

        public override void ExecuteCore(ActionContext undoRedoInfo)
        {
            foreach (IEditCommand command in this.commands)
            {
                command.ExecuteCore(undoRedoInfo);
            }
        }

        public override void ExecuteOnce(ActionContext undoRedoInfo)
        {

						foreach (IEditCommand command in this.commands)
			{
                command.ExecuteOnce(undoRedoInfo);
			}
		}

		public override void RememberOrigValue(ActionContext undoRedoInfo)
		{
			// Iterate over each command
			foreach (IEditCommand command in this.commands)
			{
				// Only nested composites are visited here, and they just set their own flag. Leaf
				// children capture their values on the next Execute because remembered becomes
				// true.
				if (command is CompositeCommand)
					command.RememberOrigValue(undoRedoInfo);
			}
			this.remembered = true;
		}

		// Copy the original values to the 'target' command only if the properties match.
		public override bool CopyOrigValue(IEditCommand cmd)
		{
			// CompareProperty guarantees equal child counts when both are composites, so indexing
			// the target's list by this list's count stays in range.
			if (CompareProperty(cmd))
			{
				// Check if command that we are copying to, is the same type as this command
				if (cmd.TypeName == this.TypeName)
				{
					// If these commands are the same type, we can cast to a CompositeCommand.
					CompositeCommand multiCommand = (CompositeCommand)cmd;
                    
                    bool resultOrigValue = true;
				    // Iterate over each command
                    for (int i = 0; i < this.commands.Count; i++)
				    {
                        IEditCommand thisCommand = this.commands[i];
                        IEditCommand targetCommand = multiCommand.commands[i];
                        // Every pair is visited, even after one fails. The result is true only if
                        // all children copied.
                        resultOrigValue &= thisCommand.CopyOrigValue(targetCommand);
                    }
                    return resultOrigValue;
				}
				// Commands must match type for CompositeCommand.
				return false;
			}
			// Commands must match property.
			return false;
		}

		/// <summary>
		/// Against another composite, both the count and each positional pair must match. Against
		/// any other command, a single matching child is enough.
		/// </summary>
		public override bool CompareProperty(IEditCommand cmd)
		{
			// Check if command type are the same
			if (cmd.TypeName == this.TypeName)
			{
                CompositeCommand multiCommand = (CompositeCommand)cmd;
                if (multiCommand.commands.Count != this.commands.Count)
                    // Number of commands do not match.
                    return false;

                bool resultCompareProperty = true;
				// Iterate over each command
                for (int i = 0; i < this.commands.Count; i++)
			    {
                    IEditCommand thisCommand = this.commands[i];
                    IEditCommand targetCommand = multiCommand.commands[i];
                    resultCompareProperty &= thisCommand.CompareProperty(targetCommand);
                }
                return resultCompareProperty;
			}
			// If combine command is not of the same type, check each command for matching property.
			foreach (IEditCommand cmd1 in this.commands)
			{
				if (cmd1.CompareProperty(cmd))
					// At least one command matches property.
					return true;
			}
			// No matching command.
			return false;
		}

		public override bool IsOfType(Type aType)
		{
			if (this.GetType() == aType)
				return false;

			foreach (IEditCommand command in this.commands)
			{
				if (command.IsOfType(aType))
					return true;
			}
			return false;
		}

		/// <summary>
		/// The cached description is not invalidated here.
		/// </summary>
		public void AddCommand(IEditCommand command)
		{
			this.commands.Add(command);
		}

		public void SetCommand(int index, IEditCommand command)
		{
			this.commands[index] = command;
		}

		public List<IEditCommand> Commands => this.commands;

		public override string ToString()
		{
			if (this.commands.Count == 0)
				return "MultiCommand (0)";

			return $"MultiCommand({this.commands.Count}): {this.cachedDescription}";
		}
	}
