/*
 * Undoable edit that inserts a show: Execute appends a clone of the stored ScenePreview to the
 * workspace show list together with a new MIDI timecode sync entry and a timeline player for its
 * timeline, and InvExecute takes the last show, its sync entry and its player away again.
 */
using LSS;
using FenbeRa;

public sealed partial class InsertShowAction :
CommandBase2
{
    private ScenePreview show_;

    public InsertShowAction(ScenePreview show)
    {
        show_ = show;
    }

    public override string TypeName => "InsertShow";
    public override ActionKind ActionType => ActionKind.Edit;

    public override string GenerateDescription(MainViewModel executor)
    {
        return "Add " + show_.Name;
    }

    public override void Clear()
    {
        show_ = null;
    }

    public override void Copy(CommandBase2 action)
    {
        Clear();

        var otherAction = (InsertShowAction)action;

        show_ = otherAction.show_.Clone();
    }

    public override CommandBase2 Clone()
    {
        var clone = new InsertShowAction();

        clone.Copy(this);

        return clone;
    }

    public override void Execute(MainViewModel executor)
    {
        // Cloning keeps show_ untouched, so each redo inserts a fresh copy.
        var show = show_.Clone();

        executor.Workspace.WEShows.Add(show);
        executor.Workspace.WEControls.MTC.AddSync(new MidiTimecodeSync());
        executor.AddTimelinePlayer(show.Timeline);
    }

    public override void InvExecute(MainViewModel executor)
    {
        // Undo treats the last show as the inserted one and expects sync entries to share the show
        // indices.
        int index = executor.Workspace.WEShows.Count - 1;

        IReadOnlyList<ScenePreview> shows = executor.Workspace.WEShows.Shows;
        var show = shows[index];

        executor.Workspace.WEShows.Remove(index);
        executor.Workspace.WEControls.MTC.RemoveSyncAt(index);
        executor.RemoveTimelinePlayer(show.Timeline);
    }
}
