using System;
using FenbeRa.Bezier;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.Mapping;

/// <summary>
/// Action to insert a point into a strip.
/// </summary>
public sealed class AddPointCommand : IEditCommand
{
	/// <summary>
	/// Point 'path'.
	/// </summary>
	PointAddress fPointLink = PointAddress.GetEmpty();
	/// <summary>
	/// Point.
	/// </summary>
	BezierPt fPoint;

	/// <summary>
	/// Create the action (for loading from XML, for example).
	/// </summary>
	public AddPointCommand()
	{
	}

	/// <summary>
	/// Create the action. (Inserting a point to the strip.)
	/// </summary>
	public AddPointCommand( PointAddress pPointLink, BezierPt pPoint)
	{
		// The point index is both the insertion slot and the slot that undo removes.
		fPointLink = pPointLink;
		fPoint = pPoint;
	}

	/// <summary>
	/// Get type name.
	/// </summary>
	public override string TypeName { get { return "InsertStripPoint"; } }

	/// <summary>
	/// Get action type.
	/// </summary>
	public override ActionKind ActionType { get { return ActionKind.Edit; } }

	/// <summary>
	/// Generate action description.
	/// </summary>
	/// <param name="context">The undo/redo context.</param>
	/// <returns>Description.</returns>
	public override string GenerateDescription( ActionContext context)
	{
		return "Insert point";
	}


	/// <summary>
	/// Clear all data.
	/// </summary>
	public override void Clear()
	{
		fPointLink = PointAddress.GetEmpty();
		// After Clear, Execute would fail on the null point until Copy sets it again.
		fPoint = null;
	}

	/// <summary>
	/// Copy from another action.
	/// </summary>
	/// <param name="pAction">The action to copy from.</param>
	public override void Copy( IEditCommand pAction)
	{
		Clear();
		AddPointCommand otherTyped = pAction as AddPointCommand;
		fPointLink = otherTyped.fPointLink;
		fPoint = otherTyped.fPoint;
	}

	/// <summary>
	/// Create a copy of this object.
	/// </summary>
	/// <returns></returns>
	public override IEditCommand Clone()
	{
		AddPointCommand result = new AddPointCommand();
		result.Copy( this);
		return result;
	}

	/// <summary>
	/// Execute the action.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void Execute( ActionContext context)
	{
		// An active mapping view takes priority; otherwise the opened mapping window's strip
		// editor is used.
		MappingView? mv = context.NewShellWindow?.ActiveView as MappingView;
		if ( mv != null)
		{
			LedStrip ml = context.Workspace.GetMappingLayout( fPointLink.IMapping);
			Segment l = context.Workspace.GetLayout( new GridCell(fPointLink.IMapping, fPointLink.ILayout));
			l.Points.Insert( fPointLink.IPoint, fPoint.Clone());
			// The strip is rebuilt after the point list changes and before any redraw.
			ml.Rebuild();
			context.PreviewRenderer.Redraw();
			mv.Refresh();
		}
		else
		{
			MappingWindow? mw = context.FindOpenedWindowByType( typeof(MappingWindow)) as MappingWindow;
			var StripEditorUC = mw.StripEditorDockWindow.UC;
			var Context = StripEditorUC.EditorContext;
				LedStrip ml = context.Workspace.GetMappingLayout( fPointLink.IMapping);
				Segment l = context.Workspace.GetLayout( new GridCell( fPointLink.IMapping, fPointLink.ILayout));
				l.Points.Insert( fPointLink.IPoint, fPoint.Clone());
				ml.Rebuild();
				context.PreviewRenderer.Redraw();
				StripEditorUC.Redraw();

		}
	}

	/// <summary>
	/// Execute the reverse action.
	/// </summary>
	/// <param name="context">The context.</param>
	public override void InvExecute( ActionContext context)
	{
		MappingView? mv = context.NewShellWindow?.ActiveView as MappingView;
		if ( mv != null)
		{
			LedStrip ml = context.Workspace.GetMappingLayout( fPointLink.IMapping);
			Segment l = context.Workspace.GetLayout( new GridCell(fPointLink.IMapping, fPointLink.ILayout));
			// Removal uses the same index, so the point list must be as Execute left it.
			l.Points.RemoveAt( fPointLink.IPoint);
			ml.Rebuild();
			context.PreviewRenderer.Redraw();
			mv.Refresh();
		}
		else
		{
			// This branch needs an opened mapping window for the strip editor redraw.
			MappingWindow mw = context.FindOpenedWindowByType( typeof(MappingWindow)) as MappingWindow;
			var StripEditorUC = mw.StripEditorDockWindow.UC;
			var Context = StripEditorUC.EditorContext;
				LedStrip ml = context.Workspace.GetMappingLayout( fPointLink.IMapping);
				Segment l = context.Workspace.GetLayout( new GridCell( fPointLink.IMapping, fPointLink.ILayout));
				l.Points.RemoveAt( fPointLink.IPoint);
				ml.Rebuild();
				context.PreviewRenderer.Redraw();
				StripEditorUC.Redraw();
		}
	}

}
