/*
 * Undoable edit command that holds one annotation element, hands it to WEGrids.jpo on Execute and,
 * on undo, calls WEGrids.jpq with the index of the last entry in Grids instead of using the stored
 * element. After either step it refreshes the mapping display. It uses the active MappingView of
 * the new shell window if there is one, and otherwise a legacy MappingWindow if one is open. Copy
 * and Clone share the same element reference rather than duplicating it.
 */
global using GridItemCommand = AddGridAction;
using System;
using LSS.GUI;
using LSS.Data;
using FenbeRa.Xml;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using LSS.GUI.Mapping;

// ==============================================================================
/// <summary>
/// Action for adding a grid.
/// </summary>
[ByteMarker((byte)1)]
[ByteTag((byte)0)]
public sealed partial class AddGridAction :
	CommandBase2
{
	// ==============================================================================
	AnnotationElement grid;

	// ==============================================================================
	public AddGridAction() { }

	public AddGridAction(AnnotationElement grid)
	{
		// The element is kept by reference, so later changes made to it are seen when Execute
		// runs.
		this.grid = grid;
	}


	// ==============================================================================
	public override ActionKind ActionType
	{
		get
		{
			return ActionKind.Edit;
		}
	}

	public override string TypeName
	{
		get
		{
			return "AddGrid";
		}
	}

	// ==============================================================================
	public override string GenerateDescription(MainViewModel wEditor)
	{
		return "Add grid";
	}


	// ==============================================================================
	public override void Clear()
	{
		this.grid = null;
	}


	// ==============================================================================
	public override void Copy(CommandBase2 srcObj)
	{
		// Clear runs first, then a hard cast, so passing any other command type throws
		// InvalidCastException. The grid reference is shared, not cloned.
		Clear();

		AddGridAction src = (AddGridAction)srcObj;
		this.grid = src.grid;
	}


	// ==============================================================================
	public override CommandBase2 Clone()
	{
		AddGridAction cmdUndo = new AddGridAction();
		cmdUndo.Copy(this);
		return cmdUndo;
	}


	// ==============================================================================
	public override void Execute(MainViewModel wEditor)
	{
		wEditor.WEGrids.jpo(this.grid);
		var shellWindow = wEditor.NewShellWindow;

		// The shell's MappingView takes precedence and returns early. If there is a shell but its
		// active view is something else, control falls through to the legacy window lookup.
		if (shellWindow != null)
		{
			var mappingView = shellWindow.ActiveView as MappingView;

			if (mappingView != null)
			{
				mappingView.Refresh();
				return;
			}
		}

		MappingWindow mappingWindow = wEditor.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;

		if (mappingWindow != null)
		{
			// -- Note that this technically isn't necessary since the editor is tied to the strip
			//    file and once the strip file updates the editor will change.
			StripEditorUC uc = mappingWindow.StripEditorDockWindow.UC;

			mappingWindow.UpdateControls();
			uc.Redraw();
		}
	}


	// ==============================================================================
	public override void InvExecute(MainViewModel wEditor)
	{
		// This works purely by position, using the last index of Grids at undo time. With an empty
		// list it passes -1.
		wEditor.WEGrids.jpq(wEditor.WEGrids.Grids.Count - 1);

		var shellWindow = wEditor.NewShellWindow;

		if (shellWindow != null)
		{
			var mappingView = shellWindow.ActiveView as MappingView;

			if (mappingView != null)
			{
				mappingView.Refresh();
				return;
			}
		}

		MappingWindow mappingWindow = wEditor.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;

		if (mappingWindow != null)
		{
			// -- Note that this technically isn't necessary since the editor is tied to the strip
			//    file and once the strip file updates the editor will change.
			StripEditorUC uc = mappingWindow.StripEditorDockWindow.UC;

			mappingWindow.UpdateControls();
			uc.Redraw();
		}
	}
}
