/*
 * Undoable edit that adds a copy of its stored show to the end of the workspace show list,
 * together with a fresh MTC settings entry and the show's timeline. The inverse removes the last
 * show, its settings entry and its timeline, so it relies on the inserted show still being last
 * when the inverse runs.
 */
using System.Collections.Generic;

public sealed partial class InsertShowAction : IEditCommand
{
	private Show show;

	public InsertShowAction()
	{
	}

	public InsertShowAction(Show show)
	{
		this.show = show;
	}

	public override string TypeName
	{
		get { return "InsertShow"; }
	}

	public override ActionKind ActionType
	{
		get { return ActionKind.Edit; }
	}

	public override string GenerateDescription(ActionContext context)
	{
		return "Add " + show.Name;
	}

	public override void Clear()
	{
		show = null;
	}

	public override void Copy(IEditCommand other)
	{
		Clear();
		InsertShowAction source = (InsertShowAction)other;
		show = source.show.Clone();
	}

	public override IEditCommand Clone()
	{
		InsertShowAction copy = new InsertShowAction();
		copy.Copy(this);
		return copy;
	}

	public override void Execute(ActionContext context)
	{
		// A clone is inserted so the command keeps its own untouched show, and each redo adds a
		// new object.
		Show inserted = show.Clone();
		context.Workspace.WEShows.Add(inserted);
		context.Workspace.WEControls.MTC.AddShowSettings(new MtcShowSettings());
		context.AddTimeline(inserted.Timeline);
	}

	public override void InvExecute(ActionContext context)
	{
		// The inverse removes by position rather than by identity: it takes the final index of the
		// show list, which must be the one Execute appended.
		int index = context.Workspace.WEShows.Count - 1;
		Show removed = ((IReadOnlyList<Show>)context.Workspace.WEShows.Shows)[index];
		context.Workspace.WEShows.Remove(index);
		context.Workspace.WEControls.MTC.RemoveShowSettings(index);
		context.RemoveTimeline(removed.Timeline);
	}
}
