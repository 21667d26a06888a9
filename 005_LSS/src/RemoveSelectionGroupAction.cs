/*
 * Undoable edit command that removes the selection group at a stored index and reinserts a copy of
 * it on undo. RememberOrigValue must run before Execute, since it captures a clone of the group
 * while that group is still in the list. InvExecute and Copy both read that clone. After either
 * step, the shell's active StripSceneView is refreshed, or, when there is no shell window, the
 * last opened window updates its controls.
 */
using System;
using LSS.GUI;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.NewDesign.StripSceneWindow;

// ==============================================================================
/// <summary>
/// Action for removing a selection group.
/// </summary>
[ByteMarker((byte)1)]
[ByteTag((byte)0)]
public sealed class RemoveSelectionGroupAction :
	CommandBase2
{
	// ==============================================================================
	#region Member Variables
	// ==============================================================================
	int _Index = -1;
	/// <summary>
	/// Snapshot of the removed group; it stays null until RememberOrigValue runs.
	/// </summary>
	HotkeyStrip _OrigValue;

	// ==============================================================================
	#endregion


	// ==============================================================================
	#region Constructors
	// ==============================================================================
	public RemoveSelectionGroupAction()
	{
	}

	// ==============================================================================
	public RemoveSelectionGroupAction(int selIndex)
	{
		_Index = selIndex;
	}

	// ==============================================================================
	#endregion


	// ==============================================================================
	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Edit;
		}
	}

	// ==============================================================================
	public override string TypeName
	{
		get
		{
			return "RemoveSelectionGroup";
		}
	}

	// ==============================================================================
	public override string GenerateDescription(MainViewModel wEditor)
	{
		// This reads the live list, so it names the removed group only while that group is still
		// at _Index, that is, before Execute.
		HotkeyStrip selection = wEditor.WESelectionGroups.Groups[_Index];

		return "Remove " + selection.Name;
	}


	// ==============================================================================
	#region Generic Undo Methods
	// ==============================================================================
	public override void Clear()
	{
		_Index = -1;
		_OrigValue = null;
	}


	// ==============================================================================
	public override void Copy(CommandBase2 srcObj)
	{
		Clear();

		RemoveSelectionGroupAction src = srcObj as RemoveSelectionGroupAction;

		this._Index = src._Index;
		// This requires the source's snapshot to be set. The copy gets its own clone, so the two
		// commands never share a group instance.
		this._OrigValue = src._OrigValue.Clone();
	}


	// ==============================================================================
	public override CommandBase2 Clone()
	{
		RemoveSelectionGroupAction cmdUndo = new RemoveSelectionGroupAction();
		cmdUndo.Copy(this);
		return cmdUndo;
	}


	// ==============================================================================
	public override void Execute(MainViewModel wEditor)
	{
		// An index outside the list throws ArgumentOutOfRangeException.
		wEditor.WESelectionGroups.Groups.RemoveAt(_Index);

		var shellWindow = wEditor.NewShellWindow;

		// With a shell window present, the legacy window is never updated, even when the active
		// view is not a StripSceneView.
		if (shellWindow != null)
		{
			var stripSceneView = shellWindow.ActiveView as StripSceneView;

			if (stripSceneView != null)
				stripSceneView.Refresh();
		}
		else
		{
			wEditor.LastOpenedWindow?.UpdateControls();
		}
	}


	// ==============================================================================
	public override void InvExecute(MainViewModel wEditor)
	{
		// A fresh clone is inserted, so repeated undo and redo never put the stored snapshot
		// itself into the list. This keeps the snapshot unchanged for the next undo.
		wEditor.WESelectionGroups.Groups.Insert(_Index, _OrigValue.Clone());

		var shellWindow = wEditor.NewShellWindow;

		if (shellWindow != null)
		{
			var stripSceneView = shellWindow.ActiveView as StripSceneView;

			if (stripSceneView != null)
				stripSceneView.Refresh();
		}
		else
		{
			wEditor.LastOpenedWindow?.UpdateControls();
		}
	}


	// ==============================================================================
	public override void RememberOrigValue(MainViewModel wEditor)
	{
		HotkeyStrip origValue = wEditor.WESelectionGroups.Groups[_Index];
		_OrigValue = origValue.Clone();
	}

	// ==============================================================================
	#endregion
}
