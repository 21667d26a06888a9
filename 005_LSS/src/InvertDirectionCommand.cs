/*
 * Flips the direction of the bezier curves named by a list of BezierPointRef, has each affected
 * LedStrip refresh for its curve, then updates the preview and the visible editor. Execute and
 * InvExecute run the same steps, so undo rests on a second InvertDirection reversing the first.
 * Each takes one of two paths: the shell window's path when its active view is a MappingView, or
 * otherwise the MappingWindow found among the opened windows, whose strip editor control is
 * redrawn at the end.
 */
global using InvertDirectionAction = InvertDirectionCommand;
using System.Collections.Generic;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Shell;

public sealed class InvertDirectionCommand : CommandBase2
{
	private List<BezierPointRef> points = new List<BezierPointRef>();

	public override string TypeName => "InvertDirection";

	public override ActionKind ActionType => ActionKind.Edit;

	public InvertDirectionCommand()
	{
	}

	public InvertDirectionCommand(IEnumerable<BezierPointRef> _points)
	{
		// Copies the references into the command's own list, so later changes to the caller's
		// sequence do not alter what the command inverts.
		foreach (BezierPointRef point in _points)
		{
			points.Add(point);
		}
	}

	public override string GenerateDescription(MainViewModel _Context)
	{
		return "Invert direction";
	}

	public override void Clear()
	{
		points.Clear();
	}

	public override void Copy(CommandBase2 _other)
	{
		Clear();
		// The cast throws InvalidCastException if _other is a different command type.
		InvertDirectionCommand invertDirection = (InvertDirectionCommand)_other;
		foreach (BezierPointRef point in invertDirection.points)
		{
			points.Add(point);
		}
	}

	public override CommandBase2 Clone()
	{
		InvertDirectionCommand obj = new InvertDirectionCommand();
		obj.Copy(this);
		return obj;
	}

	public override void Execute(MainViewModel _data)
	{
		if (_data.NewShellWindow is ShellWindow shellWindow && shellWindow.ActiveView is global::LSS.GUI.NewDesign.Mapping.MappingView mappingView)
		{
			Dictionary<LedBezierCurve, LedStrip> modifiedCurves = new Dictionary<LedBezierCurve, LedStrip>();
			foreach (BezierPointRef point in points)
			{
				LedBezierCurve curve = _data.Workspace.GetCurve(point);
				LedStrip strip = _data.Workspace.GetStrip(point.StripIndex);
				// The curve is inverted once for every point in the list, before the dictionary
				// check; only the strip refresh below is gathered once per curve.
				curve.InvertDirection();
				if (!modifiedCurves.ContainsKey(curve))
				{
					modifiedCurves.Add(curve, strip);
				}
			}
			// Strips refresh after all inversions, then the preview points, then the view, so each
			// redraw sees the final curve directions.
			foreach (LedBezierCurve key in modifiedCurves.Keys)
			{
				LedStrip strip2 = modifiedCurves[key];
				strip2.RefreshForCurve(key);
			}
			_data.PreviewRenderer.UpdatePreviewPoints();
			mappingView.Refresh();
		}
		else
		{
			// Path taken when the shell's active view is not a mapping view; it reads the strip
			// editor from the opened MappingWindow.
			MappingWindow mappingWindow = _data.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
			StripEditorUC uC = mappingWindow.StripEditorDockWindow.UC;
			Dictionary<LedBezierCurve, LedStrip> dictionary = new Dictionary<LedBezierCurve, LedStrip>();
			foreach (BezierPointRef point2 in points)
			{
				LedBezierCurve curve2 = _data.Workspace.GetCurve(point2);
				LedStrip strip3 = _data.Workspace.GetStrip(point2.StripIndex);
				curve2.InvertDirection();
				if (!dictionary.ContainsKey(curve2))
				{
					dictionary.Add(curve2, strip3);
				}
			}
			// Unlike the shell path, this one updates the window's controls before the strips
			// refresh and redraws the strip editor last.
			mappingWindow.UpdateControls();
			foreach (LedBezierCurve key2 in dictionary.Keys)
			{
				LedStrip strip4 = dictionary[key2];
				strip4.RefreshForCurve(key2);
			}
			_data.PreviewRenderer.UpdatePreviewPoints();
			uC.Redraw();
		}
	}

	public override void InvExecute(MainViewModel _data)
	{
		// Same steps as Execute: undo inverts the same curves again.
		if (_data.NewShellWindow is ShellWindow shellWindow && shellWindow.ActiveView is global::LSS.GUI.NewDesign.Mapping.MappingView mappingView)
		{
			Dictionary<LedBezierCurve, LedStrip> modifiedCurves = new Dictionary<LedBezierCurve, LedStrip>();
			foreach (BezierPointRef point in points)
			{
				LedBezierCurve curve = _data.Workspace.GetCurve(point);
				LedStrip strip = _data.Workspace.GetStrip(point.StripIndex);
				curve.InvertDirection();
				if (!modifiedCurves.ContainsKey(curve))
				{
					modifiedCurves.Add(curve, strip);
				}
			}
			foreach (LedBezierCurve key in modifiedCurves.Keys)
			{
				LedStrip strip2 = modifiedCurves[key];
				strip2.RefreshForCurve(key);
			}
			_data.PreviewRenderer.UpdatePreviewPoints();
			mappingView.Refresh();
		}
		else
		{
			MappingWindow mappingWindow = _data.FindOpenedWindowOfType(typeof(MappingWindow)) as MappingWindow;
			StripEditorUC uC = mappingWindow.StripEditorDockWindow.UC;
			Dictionary<LedBezierCurve, LedStrip> dictionary = new Dictionary<LedBezierCurve, LedStrip>();
			foreach (BezierPointRef point2 in points)
			{
				LedBezierCurve curve2 = _data.Workspace.GetCurve(point2);
				LedStrip strip3 = _data.Workspace.GetStrip(point2.StripIndex);
				curve2.InvertDirection();
				if (!dictionary.ContainsKey(curve2))
				{
					dictionary.Add(curve2, strip3);
				}
			}
			mappingWindow.UpdateControls();
			foreach (LedBezierCurve key2 in dictionary.Keys)
			{
				LedStrip strip4 = dictionary[key2];
				strip4.RefreshForCurve(key2);
			}
			_data.PreviewRenderer.UpdatePreviewPoints();
			uC.Redraw();
		}
	}
}
