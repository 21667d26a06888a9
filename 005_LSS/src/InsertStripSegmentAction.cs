using Avalonia.Collections;
using LSS.GUI.Mapping;
using LSS.GUI.NewDesign.Mapping;
using LSS.GUI.NewDesign.Shell;
using System.Linq;

/// <summary>
/// Undoable edit that inserts a copy of a stored segment into a workspace strip and removes it
/// again on undo; the grid cell's Row selects the strip and its Column is the index in that strip's
/// Segments. Execute and InvExecute each take one of two UI paths: the new shell's active
/// MappingView when there is one, otherwise the MappingWindow's strip editor. Both paths call jop
/// on the strip and gof on the preview renderer before redrawing. On undo, RemoveDevices adjusts
/// the ethernet outputs that carry the strip before the segment is taken out.
/// </summary>
public sealed class InsertStripSegmentAction : IEditCommand
{
	/// <summary>
	/// Starts invalid, so a default-constructed action holds no position until Copy fills it in.
	/// </summary>
	private GridCell stripSegmentRef = GridCell.Invalid();

	private Segment stripSegment;

	public InsertStripSegmentAction()
	{
	}

	public InsertStripSegmentAction(GridCell seRef, Segment segment)
	{
		stripSegmentRef = seRef;
		stripSegment = segment;
	}

	public override string TypeName => "InsertStripSegment";

	public override ActionKind ActionType => ActionKind.Edit;

	public override string GenerateDescription(ActionContext context)
	{
		return "Insert segment";
	}

	public override void Clear()
	{
		stripSegmentRef = GridCell.Invalid();
		stripSegment = null;
	}

	public override void Copy(IEditCommand other)
	{
		Clear();
		InsertStripSegmentAction source = (InsertStripSegmentAction)other;
		stripSegmentRef = source.stripSegmentRef;
		// Deep-copies the segment so a clone never shares it with its source; the source must
		// still hold a segment, because Clear sets it to null.
		stripSegment = source.stripSegment.CreateCopy();
	}

	public override IEditCommand Clone()
	{
		InsertStripSegmentAction insertStripSegment = new InsertStripSegmentAction();
		insertStripSegment.Copy(this);
		return insertStripSegment;
	}

	public override void Execute(ActionContext context)
	{
		MappingView mappingView;
		if (context.NewShellWindow is ShellWindow shellWindow)
		{
			mappingView = shellWindow.ActiveView as MappingView;
			if (mappingView != null)
			{
				LedStrip strip = context.Workspace.hij(stripSegmentRef.Row);
				// Inserts a fresh copy on every run, so repeated redo never places the stored
				// instance itself in the strip.
				strip.Segments.Insert(stripSegmentRef.Column, stripSegment.CreateCopy());
				strip.jop();
				context.PreviewRenderer.gof();
				mappingView.Refresh();
				return;
			}
		}
		// Reached when there is no new shell window or its active view is not a MappingView.
		MappingWindow mappingWindow = context.hxi(typeof(MappingWindow)) as MappingWindow;
		StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;
		_ = stripEditor.EditorContext;
		LedStrip strip2 = context.Workspace.hij(stripSegmentRef.Row);
		strip2.Segments.Insert(stripSegmentRef.Column, stripSegment.CreateCopy());
		strip2.jop();
		context.PreviewRenderer.gof();
		stripEditor.Redraw();
	}

	public override void InvExecute(ActionContext context)
	{
		MappingView mappingView;
		if (context.NewShellWindow is ShellWindow shellWindow)
		{
			mappingView = shellWindow.ActiveView as MappingView;
			if (mappingView != null)
			{
				LedStrip strip = context.Workspace.hij(stripSegmentRef.Row);
				// The LED count is read before RemoveAt, because after removal this index refers
				// to another segment or to none.
				int ledCount = strip.Segments[stripSegmentRef.Column].NumOfLEDs;
				RemoveDevices(context, strip, ledCount);
				strip.Segments.RemoveAt(stripSegmentRef.Column);
				strip.jop();
				context.PreviewRenderer.gof();
				mappingView.Refresh();
				return;
			}
		}
		MappingWindow mappingWindow = context.hxi(typeof(MappingWindow)) as MappingWindow;
		StripEditorUC stripEditor = mappingWindow.StripEditorDockWindow.UC;
		_ = stripEditor.EditorContext;
		LedStrip strip2 = context.Workspace.hij(stripSegmentRef.Row);
		int ledCount2 = strip2.Segments[stripSegmentRef.Column].NumOfLEDs;
		RemoveDevices(context, strip2, ledCount2);
		strip2.Segments.RemoveAt(stripSegmentRef.Column);
		strip2.jop();
		context.PreviewRenderer.gof();
		stripEditor.Redraw();
	}

	/// <summary>
	/// For each connected net mapping, finds every output whose strip list contains the target
	/// strip, sums LEDsCount over all strips on that output, and passes the output index, total
	/// minus ledCount and total to fjb. Example: strips of 100 and 50 LEDs and a segment of 20 give
	/// fjb(i, 130, 150). It is called before the segment is removed.
	/// </summary>
	private void RemoveDevices(ActionContext context, LedStrip targetStrip, int ledCount)
	{
		foreach (NetMapping netMapping in context.WEMapping.NetMappings)
		{
			if (netMapping.IsDisconnected)
			{
				continue;
			}
			AvaloniaList<EthernetOutput2> outputs = netMapping.Ethernet.Outputs;
			for (int i = 0; i < outputs.Count; i++)
			{
				EthernetOutput2 output = outputs[i];
				if (output.Strips.Cast<OutputStrip>().Any((OutputStrip outputStrip) => outputStrip.Strip == targetStrip))
				{
					int num = 0;
					foreach (OutputStrip strip in output.Strips)
					{
						num += strip.LEDsCount;
					}
					netMapping.Ethernet.fjb(i, num - ledCount, num);
				}
			}
		}
	}
}
