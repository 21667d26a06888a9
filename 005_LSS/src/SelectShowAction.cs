/*
 * Undoable command that changes which show is selected, aliased as ShowSelector project-wide.
 * Execute applies the stored index, and InvExecute applies the index captured by
 * RememberOrigValue. Both then copy the selected show's Repeat setting into the global repeat, and
 * into the player when it is playing that show. A value of -1 means no show is selected.
 */
global using ShowSelector = SelectShowAction;
using LSS.Data;
using FenbeRa.LEDNET3.FrameConstruct;
using System.Collections.Generic;

public sealed class SelectShowAction : CommandBase2
{
    #region Fields

    private int showUsedOrig = -1;

    private int showUsed = -1;

    #endregion

    #region Constructor

    public SelectShowAction()
    {
        // Selection changes are kept out of statistics.
        IncludeInStatistics = false;
    }

    public SelectShowAction(int newShowUsed)
    {
        IncludeInStatistics = false;
        showUsed = newShowUsed;
    }
    #endregion

    #region CommandBase2 members

    public override string TypeName
    {
        get { return "SelectShow"; }
    }

    public override ActionKind ActionType
    {
        get { return ActionKind.Select; }
    }

    public override string GenerateDescription(MainViewModel lssStatistics)
    {
        if (showUsed == -1)
            return "Unselect show";

        var weShows = lssStatistics.Workspace.WEShows;

        // When showUsed is not -1, it must be a valid index into Shows here.
        var show = ((System.Collections.Generic.IReadOnlyList<ScenePreview>)weShows.Shows)[showUsed];
        
        return "Select show " + show.Name;
    }

    public override void Execute(MainViewModel lssStatistics)
    {
        var weShows = lssStatistics.Workspace.WEShows;

        lssStatistics.SelShowIndex = showUsed;

        // The show is read back after the index is set; when SelectedShow is null, the repeat
        // settings stay as they were.
        var show = lssStatistics.SelectedShow;

        if (show != null)
        {
            lssStatistics.GlobalRepeat = show.Repeat;
            if ((lssStatistics.Player != null) && (lssStatistics.Player.Show == show))
                lssStatistics.Player.Repeat = lssStatistics.GlobalRepeat;
        }
    }

    public override void InvExecute(MainViewModel lssStatistics)
    {
        var weShows = lssStatistics.Workspace.WEShows;

        lssStatistics.SelShowIndex = showUsedOrig;

        var show = lssStatistics.SelectedShow;

        if (show != null)
        {
            lssStatistics.GlobalRepeat = show.Repeat;
            if ((lssStatistics.Player != null) && (lssStatistics.Player.Show == show))
                lssStatistics.Player.Repeat = lssStatistics.GlobalRepeat;
        }
    }

    public override void RememberOrigValue(MainViewModel lssStatistics)
    {            
        // Must run before Execute, so undo returns to the selection in effect at that moment.
        showUsedOrig = lssStatistics.SelShowIndex;
    }
    #endregion
}
