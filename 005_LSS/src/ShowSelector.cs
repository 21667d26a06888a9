/*
 * Select command that sets the context's selected show index, where -1 means no show. Undo
 * restores the index saved by RememberOrigValue, which has to run before Execute; otherwise
 * fOrigValue stays -1 and undo unselects.
 */
using FenbeRa.Xml;
using System.Collections.Generic;
using LSS.Data;
using LSS.Localization;
using LSS.Actual;

public sealed class ShowSelector : IEditCommand {
    private int show = -1; 
    // stores the original value to execute the unexecuted command.
    private int fOrigValue = -1;

    public ShowSelector() {
        IncludeInStatistics = false;
    }
    public ShowSelector(int show) {
        IncludeInStatistics = false;
        this.show = show;
    }

    public override string TypeName { get { return "SelectShow"; } }

    public override ActionKind ActionType { get { return ActionKind.Select; } }

    public override string GenerateDescription(ActionContext context) {
        if (show == -1) {
            return "Unselect show";
        }
        var shows = context.Workspace.WEShows;
        // Indexes the show list directly, so show must be a valid index whenever it is not -1.
        var showObj = ((IReadOnlyList<Show>)shows.Shows)[show];

        return "Select show " + showObj.Name;

    }

    public override void Execute(ActionContext context) {
        context.SelShowIndex = show;
    }

    public override void InvExecute(ActionContext context) {
        context.SelShowIndex = fOrigValue;
    }

    public override void RememberOrigValue(ActionContext context) {
        fOrigValue = context.SelShowIndex;
    }
}
