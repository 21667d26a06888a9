/*
 * Two undoable edit commands that change data reached through an ActionContext and then refresh
 * whichever window is present. One command moves a library animation to a new position, possibly
 * in another group. The other removes a selection group by index and can insert a saved copy back.
 * Each command first changes the data, then refreshes the new shell's active view when a shell
 * exists, or otherwise the last opened window.
 */
global using MoveLibAnimAction = MoveAnimationsCommand;
global using RemoveSelectionGroupAction = RemoveSelectionGroupCommand;
global using DoRemoveAt = RemoveSelectionGroupCommand;
using System;
using System.Xml;
using LSS.GUI;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.StripSceneWindow;
using FenbeRa.Xml;

/// <summary>
/// Moves one animation within or between library groups, with Universe used as the group index and
/// Channel as the position.
/// </summary>
[ByteTag(1)]
public sealed class MoveAnimationsCommand : IEditCommand
{
	/// <summary>
	/// Both addresses start as Unassigned and are set only by the constructor or Copy.
	/// </summary>
	private AddressKind source = AddressKind.Unassigned;

	private AddressKind target = AddressKind.Unassigned;

	public MoveAnimationsCommand()
	{
	}

	public MoveAnimationsCommand(AddressKind source, AddressKind target)
	{
		this.source = source;
		this.target = target;
	}

	public override string TypeName
	{
		get
		{
			return "MoveLibAnim";
		}
	}

	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.EditLibrary;
		}
	}

	public override void Clear()
	{
		this.source = AddressKind.Unassigned;
		this.target = AddressKind.Unassigned;
	}

	public override void Copy(IEditCommand action)
	{
		this.Clear();
		MoveAnimationsCommand moveAnimationsCommand = (MoveAnimationsCommand)action;
		this.source = moveAnimationsCommand.source;
		this.target = moveAnimationsCommand.target;
	}

	public override IEditCommand Clone()
	{
		MoveAnimationsCommand moveAnimationsCommand = new MoveAnimationsCommand();
		moveAnimationsCommand.Copy(this);
		return moveAnimationsCommand;
	}

	public override void Execute(ActionContext context)
	{
		// The animation is read before any removal, so it still exists to be reinserted after
		// RemoveAt.
		AnimationLibrary2 library = context.Library;
		AnimationGroup libraryGroup = library.Groups[this.source.Universe];
		LibraryAnimation abstractAnim = libraryGroup.Animations[this.source.Channel];
		AnimationGroup libraryGroup2 = library.Groups[this.target.Universe];
		if (this.target.Universe == this.source.Universe)
		{
			if (this.target.Channel < this.source.Channel)
			{
				libraryGroup.Animations.RemoveAt(this.source.Channel);
				libraryGroup2.Animations.Insert(this.target.Channel, abstractAnim);
			}
			else
			{
				// The target is a slot counted before the removal, and removing first shifts later
				// items down by one. Example: in [A,B,C,D,E], source 1 and target 4 removes B to
				// give [A,C,D,E], then inserts at 3 to give [A,C,D,B,E].
				libraryGroup.Animations.RemoveAt(this.source.Channel);
				libraryGroup2.Animations.Insert(this.target.Channel - 1, abstractAnim);
			}
		}
		else
		{
			// Removal from a different group does not shift the target group's indexes, so the
			// target is used unchanged.
			libraryGroup.Animations.RemoveAt(this.source.Channel);
			libraryGroup2.Animations.Insert(this.target.Channel, abstractAnim);
		}
		// When a new shell exists, only its active view is refreshed and the older window is
		// skipped.
		ShellWindow newShellWindow = context.NewShellWindow;
		if (newShellWindow != null)
		{
			newShellWindow.ActiveView?.Refresh();
			return;
		}
		else
		{
			LSSWindow lastOpenedWindow = context.LastOpenedWindow;
			if (lastOpenedWindow == null)
			{
				return;
			}
			lastOpenedWindow.Redraw();
			return;
		}
	}
}

[ByteTag(1)]
public sealed class RemoveSelectionGroupCommand : IEditCommand
{
	private SelectionGroup removedGroup;

	/// <summary>
	/// A value of -1 means no group index has been assigned.
	/// </summary>
	private int groupIndex = -1;

	public RemoveSelectionGroupCommand()
	{
	}

	public RemoveSelectionGroupCommand(int iSelGroup)
	{
		this.groupIndex = iSelGroup;
	}

	public override string TypeName
	{
		get
		{
			return "RemoveSelectionGroup";
		}
	}

	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Edit;
		}
	}

	/// <summary>
	/// This reads the group's name at groupIndex, so it has to run while the group is still in the
	/// list, before Execute.
	/// </summary>
	public override string GenerateDescription(ActionContext context)
	{
		return "Remove " + context.WESelectionGroups.Groups[this.groupIndex].Name;
	}

	public override void Clear()
	{
		this.groupIndex = -1;
		this.removedGroup = null;
	}

	public override void Copy(IEditCommand action)
	{
		this.Clear();
		RemoveSelectionGroupCommand other = action as RemoveSelectionGroupCommand;
		this.groupIndex = other.groupIndex;
		// The other command must already hold a snapshot from RememberOrigValue, because its
		// removedGroup is cloned here.
		this.removedGroup = other.removedGroup.Clone();
	}

	public override IEditCommand Clone()
	{
		RemoveSelectionGroupCommand removeSelectionGroup = new RemoveSelectionGroupCommand();
		removeSelectionGroup.Copy(this);
		return removeSelectionGroup;
	}

	public override void Execute(ActionContext context)
	{
		context.WESelectionGroups.Groups.RemoveAt(this.groupIndex);
		ShellWindow newShellWindow = context.NewShellWindow;
		if (newShellWindow != null)
		{
			StripSceneView stripSceneView = newShellWindow.ActiveView as StripSceneView;
			if (stripSceneView != null)
			{
				stripSceneView.Refresh();
				return;
			}
		}
		else
		{
			LSSWindow lastOpenedWindow = context.LastOpenedWindow;
			if (lastOpenedWindow != null)
			{
				lastOpenedWindow.UpdateControls();
			}
		}
	}

	public override void InvExecute(ActionContext context)
	{
		// A clone is inserted so the stored snapshot stays untouched and later undo or redo cycles
		// can reuse it.
		context.WESelectionGroups.Groups.Insert(this.groupIndex, this.removedGroup.Clone());
		ShellWindow newShellWindow = context.NewShellWindow;
		if (newShellWindow != null)
		{
			StripSceneView stripSceneView = newShellWindow.ActiveView as StripSceneView;
			if (stripSceneView != null)
			{
				stripSceneView.Refresh();
				return;
			}
		}
		else
		{
			LSSWindow lastOpenedWindow = context.LastOpenedWindow;
			if (lastOpenedWindow != null)
			{
				lastOpenedWindow.UpdateControls();
			}
		}
	}

	/// <summary>
	/// This must run before Execute, while the group is still at groupIndex, so that InvExecute and
	/// Copy have a snapshot to use.
	/// </summary>
	public override void RememberOrigValue(ActionContext context)
	{
		this.removedGroup = context.WESelectionGroups.Groups[this.groupIndex].Clone();
	}
}
